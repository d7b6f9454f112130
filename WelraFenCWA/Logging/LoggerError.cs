/*
 * Holds one error report that Logger fills from an exception, the assembly version and the calling
 * class, then inserts into a database table.
 */
namespace WelraFenCWA.Logging
{
  public class LoggerError
  {
    public string UtcDate { get; set; }

    public string FullVersion { get; set; }

    public int MajorRelease { get; set; }

    public int MinorRelease { get; set; }

    public int MaintenanceRelease { get; set; }

    public int BuildRelease { get; set; }
    
    public string Class { get; set; }

    public string StackTrace { get; set; }

    /// <summary>
    /// Six-digit random id also written to the log files.
    /// </summary>
    public int ErrorId { get; set; }

    public string Message { get; set; }

    public string InnerException { get; set; }
  }
}
