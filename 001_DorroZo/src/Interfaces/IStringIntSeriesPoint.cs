namespace DorroZo.Interfaces
{
    /// <summary>
    /// A chart point with a string argument, plus four read-only version numbers.
    /// </summary>
    public interface IStringIntSeriesPoint
    {
        string Argument { get; set; }
        int Value { get; set; }
        int ClientId { get; set; }
        /// <summary>
        /// Read-only, so these can only come from the implementation.
        /// </summary>
        int vMaj { get; }
        int vMin { get; }
        int vBuild { get; }
        int vQB { get; }
    }
}
