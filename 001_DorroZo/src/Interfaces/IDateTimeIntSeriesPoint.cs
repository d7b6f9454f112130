using System;

namespace DorroZo.Interfaces
{
    /// <summary>
    /// A chart point with a date argument, tied to a client id.
    /// </summary>
    public interface IDateTimeIntSeriesPoint
    {
        DateTime Argument { get; set; }
        int Value { get; set; }
        int ClientId { get; set; }
    }
}
