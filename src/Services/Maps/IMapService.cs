/*
 * Contract for looking up the travel time between two address strings; the result may be null.
 */
using System;

namespace LunchCommand.Services.Maps
{
    public interface IMapService
    {
        TimeSpan? GetTravelTime(string startAddress, string endAddress);
    }
}
