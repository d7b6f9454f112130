using System;
using DorroZo.Interfaces;

[assembly: CLSCompliant(true)]
namespace DorroZo.Interfaces
{
    public interface IDateTimeIntSeriesPoint
    {
        System.DateTime Argument { get; set; }

        int Value { get; set; }

        int ClientId { get; set; }
    }
    
    /// <summary>
    ///     This interface defines properties and methods that all <see cref="T.DevExpress.XtraCharts.SeriesPoint" />
    ///     value points should implement.
    /// </summary>
    public interface IStringIntSeriesPoint
    {
        System.String Argument { get; set; }
        int Value { get; set; }
        int ClientId { get; set; }
        /// <summary>
        /// These version parts are read-only, so a point's version can't be changed once built.
        /// </summary>
        int vMaj { get; }
        int vMin { get; }
        int vBuild { get; }
        int vQB { get; }
    }

}
