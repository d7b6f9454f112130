namespace DorroZo.Core.Logging
{
    /// <summary>
    /// Logging verbosity levels.
    /// </summary>
    public enum Verbosity
    {
        /// <summary>
        /// Levels rise in order from 0 to 4, so a level compared as greater includes everything
        /// below it.
        /// </summary>
        Off,
        Low, //Exceptions
        Meduim, //Status Messages
        High, //Entry methods
        All //Include class properties
    }
}
