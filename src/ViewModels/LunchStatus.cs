/*
 * States of a lunch: started with or without consensus, not started, or did not happen.
 */
namespace LunchCommand.ViewModels
{
    public enum LunchStatus
    {
        StartedWithConsensus,
        StartedWithoutConsensus,
        NotStarted,
        DidNotHappen
    }
}
