/*
 * Log detail levels, ordered from Off up to All.
 */
namespace DorroZo.Core.Logging
{
    public enum Verbosity
    {
        Off,
        Low,
        Meduim,
        High,
        All
    }
}
