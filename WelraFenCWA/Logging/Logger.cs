/*
 * Writes plugin log lines to one file per log type under the temp folder, rotating each file at a
 * size limit, and records errors in a LoggerError that can be inserted through an optional
 * DatabaseEditor. Info and Error both go through Write, which holds a lock shared by all loggers,
 * rotates, then appends the text built by FormatMessage. Error fills the record in steps: it sets
 * the id and messages, its last error write adds version and caller fields, and LogToDatabase then
 * inserts that same object. One record instance is reused across calls on a logger.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using WelraFenCWA.Database;

namespace WelraFenCWA.Logging
{
  public class Logger
  {
    /// <summary>
    /// The lock is static, so every Logger in the process writes to the files one at a time;
    /// RaLogger, which writes the same files, takes it too.
    /// </summary>
    internal static readonly object Locker = new object();
    private readonly string _folderPath;
    private readonly string _fileName;
    private readonly LoggerError _error;

    public bool Verbosity { get; set; }
    private DatabaseEditor LoggerTable { get; set; }
    public long MaxFileSizeBytes { get; set; }

    public string FolderPath { get { return _folderPath; } }

    public Logger(DatabaseEditor loggerTable = null)
    {
      _fileName = Assembly.GetExecutingAssembly().GetName().Name;
      // Files live in the temp path under "VelriRen Automate Plugins" and then the assembly name.
      _folderPath = Path.Combine(Path.GetTempPath(), "VelriRen Automate Plugins", _fileName ?? "");
      _error = new LoggerError();
      LoggerTable = loggerTable;
      Verbosity = false;
      // 1048576 bytes is 1 MiB.
      MaxFileSizeBytes = 1048576;
    }
    public void Info(String message)
    {
      Write(message, LogType.Info);
    }

    /// <summary>
    /// When the server sent a response, its body is logged as the message ahead of the exception,
    /// and the response is disposed afterwards.
    /// </summary>
    public void LogWebException(WebException ex)
    {
      // Without a response (timeout, name resolution, refused connection) the exception is logged
      // without a body.
      if (ex.Response == null)
      {
        Error(ex);
        return;
      }
      using (var response = (HttpWebResponse)ex.Response)
      using (var reader = new StreamReader(response.GetResponseStream() ?? throw new InvalidOperationException("HttpWebResponse is Null")))
      {
        Error(ex, reader.ReadToEnd());
      }
    }

    public void Error(Exception exception, string message = null)
    {
      // Next(999999) gives 0 to 999998 and D6 pads it, e.g. 42 becomes "000042".
      var uid = $"{new Random(DateTime.Now.Millisecond).Next(999999):D6}";
      var innerExceptionMessage = exception.InnerException != null
        ? "Additional Information: " + exception.InnerException?.Message
        : string.Empty;

      var stackTrace = exception.StackTrace != null
        ? exception.StackTrace + Environment.NewLine
        : string.Empty;

      // The padded id is parsed back to a number, so "000042" is stored as 42.
      _error.ErrorId = Convert.ToInt32(uid);
      _error.Message = exception.Message;
      _error.InnerException = exception.InnerException?.Message;
      _error.StackTrace = stackTrace.TrimStart();
      _error.UtcDate = DateTime.UtcNow.ToString("O");

      if (message != null) Write(message, LogType.Error);
      Write(uid, LogType.Error);
      // This write also fills the record's version fields and the calling class.
      Write(stackTrace + exception.Message + Environment.NewLine + innerExceptionMessage, LogType.Error, setError: true);
      // The info log gets a line carrying the same id, so entries there can be matched to the
      // error log.
      Write("ERROR [" + uid + "]", LogType.Info);
      Debug("ERROR [" + uid + "]");
      //Create and Log Error Object
      LogToDatabase();
    }

    /// <summary>
    /// Files are named after the assembly and type, e.g. "&lt;assembly&gt;Error.log", with
    /// "&lt;assembly&gt;Error_old.log" as the only earlier generation. Size is checked before
    /// appending, so a file can exceed the limit by one message. Any I/O failure is wrapped and
    /// rethrown to the caller.
    /// </summary>
    private void Write(String message, LogType loggerType, bool writeTimestamp = true, bool setError = false)
    {
      lock (Locker)
      {
        try
        {
          Directory.CreateDirectory(_folderPath);
          var logFilePath = Path.Combine(_folderPath, _fileName + loggerType + ".log");
          var oldLogFilePath = Path.Combine(_folderPath, _fileName + loggerType + "_old.log");

          if (File.Exists(logFilePath) && new FileInfo(logFilePath).Length > MaxFileSizeBytes)
          {
            if (File.Exists(oldLogFilePath)) File.Delete(oldLogFilePath);
            File.Copy(logFilePath, oldLogFilePath);
            File.WriteAllText(logFilePath, string.Empty);
          }
          File.AppendAllText(logFilePath, FormatMessage(message, writeTimestamp, setError));
        }
        catch (Exception e)
        {
          throw new Exception("Error logging for plugin: " + _fileName, e);
        }
      }
    }

    private String FormatMessage(String message, bool writeTimestamp, bool setError = false)
    {
      // Frame 3 skips FormatMessage, Write and the public method, landing on its caller; via
      // LogWebException that caller is Logger itself. A name with no dot gives IndexOf -1, so it
      // is kept whole.
      var methodName = new StackFrame(3).GetMethod().DeclaringType?.Name;
      methodName = methodName?.Substring(methodName.IndexOf('.') + 1);
      var dateTime = DateTime.Now.ToString("O", CultureInfo.InvariantCulture) ?? "";
      var fullVersion = $"{Assembly.GetExecutingAssembly().GetName().Version}";
      var version = fullVersion.Split('.');

      if (setError)
      {
        // Replaces the UTC stamp set in Error with this local round-trip time.
        _error.UtcDate = dateTime;
        _error.FullVersion = fullVersion;
        _error.MajorRelease = Convert.ToInt32(version[0]);
        _error.MinorRelease = Convert.ToInt32(version[1]);
        _error.MaintenanceRelease = Convert.ToInt32(version[2]);
        _error.BuildRelease = Convert.ToInt32(version[3]);
        _error.Class = methodName;
      }
      

      return !writeTimestamp
        ? Environment.NewLine + "[" + fullVersion + "] " + methodName + " :: " + message 
        : Environment.NewLine +  dateTime + " [" + fullVersion + "] " + methodName + " :: " + message;
    }

    public void Debug(String text, object obj = null)
    {
    }

    private void LogObjectValues(dynamic obj, LogType logtype)
    {
      Write($"Object:   {obj.GetType()}", logtype);
      //log the obj properties using reflection
      foreach (var item in obj.GetType().GetProperties()) {
        string value = $"{item.Name} = {item.GetValue(obj, null)}";
        Write(value.PadLeft(14), logtype, false);
      }
    }

    /// <summary>
    /// With no table the insert is skipped; insert failures are wrapped and rethrown.
    /// </summary>
    private void LogToDatabase()
    {
      try
      {
        LoggerTable?.Insert(_error);
      }
      catch (Exception e)
      {
        throw new Exception("Error logging exception to database", e);
      }
    }

    /// <summary>
    /// The member name becomes part of the log file name.
    /// </summary>
    private enum LogType
    {
      Error,
      Info,
      Debug
    }
  }
}
