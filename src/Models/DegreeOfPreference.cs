/*
 * Signed willingness scale: -1 will not go, 0 will go, 1 wants to go.
 */
namespace LunchCommand.Models
{
    public enum DegreeOfPreference
    {
        WillNotGo = -1,
        WillGo = 0,
        WantToGo = 1
    }
}
