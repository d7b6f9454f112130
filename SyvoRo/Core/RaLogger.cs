using System;
using System.IO;
using System.Reflection;
using System.Net;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace SyvoRo.Core
{
    public class RaLogger
    {
        /// <summary>
        /// Static, so every logger in the process shares one lock and writes never interleave in a
        /// file: the framework's Logger writes the same files and locks on this same object.
        /// </summary>
        private static readonly object Locker = WelraFenCWA.Logging.Logger.Locker;
        private readonly string _folderPath;
        private readonly string _fileName;

        public bool Verbosity { get; set; }

        /// <summary>
        /// Size of file in bytes to rotate file, defaults to 1048576 (1MB) 
        /// </summary>
        public long MaxFileSizeBytes { get; set; }

        /// <summary>
        /// Path that logs are written to.
        /// </summary>
        public string FolderPath => _folderPath;

        public RaLogger()
        {
            _fileName = Assembly.GetExecutingAssembly().GetName().Name;
            // Logs go to the temp folder under VelriRen Automate Plugins\<assembly name>; for
            // an assembly named A the error log is A\AError.log.
            _folderPath = Path.Combine(Path.GetTempPath(), @"VelriRen Automate Plugins",  _fileName ?? string.Empty);
            Verbosity = false; // off by default
            MaxFileSizeBytes = 1048576; // 1MB default
        }

        /// <summary>
        /// Write Information message.
        /// </summary>
        /// <param name="message"></param>
        public void Info(string message)
        {
            Write(message, LogType.Info);
        }

        /// <summary>
        /// Logs a <see cref="WebException"/>
        /// </summary>
        /// <param name="ex"></param>
        public void LogWebException(WebException ex)
        {
            // A WebException with no response (timeout, name resolution, refused connection) is
            // logged without a body.
            if (ex.Response == null)
            {
                Error(ex);
            }
            else
            {
                using (var wr = (HttpWebResponse)ex.Response)
                {
                    // A response with no stream throws here before anything is logged.
                    using (var sr = new StreamReader(wr.GetResponseStream() ?? throw new InvalidOperationException("HttpWebResponse is Null")))
                    {
                        Error(ex, sr.ReadToEnd());
                    }
                }
            }
        }

        /// <summary>
        /// Write Error message.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Error(Exception exception, string message = null)
        {
            // The id is random, seeded by the current millisecond, so two errors in the same
            // millisecond get the same six-digit id, for example 004271.
            string exNum = $"{new Random(DateTime.Now.Millisecond).Next(999999):D6}";
            string exinnerError = exception.InnerException != null
                ? $"Additional Information: {exception.InnerException?.Message}" :
                string.Empty;
            string exStackTrace = exception.StackTrace != null ? exception.StackTrace + Environment.NewLine : string.Empty;

            if (message != null)
                Write(message, LogType.Error);

            // The id is written to the error log and the info log, so an info entry can be matched
            // to its full error entry.
            Write(exNum, LogType.Error);
            Write(exStackTrace + exception.Message + Environment.NewLine + exinnerError, LogType.Error);
            Write("ERROR [" + exNum + "]", LogType.Info);

            Debug("ERROR [" + exNum + "]");
        }

        /// <summary>
        /// Writes messages to logs depending on which methods are called.
        /// </summary>
        /// <param name="message">Text to be written to the file.</param>
        /// <param name="loggerType">Error = 0, Info = 1, Debug = 2</param>
        /// <param name="writeTimestamp">If you want to write a timestamp with our message</param>
        /// <param name="setError"></param>
        private void Write(string message, LogType loggerType, bool writeTimestamp = true, bool setError = false)
        {
            lock (Locker)
            {
                try
                {
                    Directory.CreateDirectory(_folderPath);

                    var fullLogPath = Path.Combine(_folderPath, _fileName + loggerType + ".log");
                    var oldLogPath = Path.Combine(_folderPath, _fileName + loggerType + "_old.log");

                    // Rotation only happens when the file is already over the limit, so a file can
                    // grow past MaxFileSizeBytes by one message.
                    if (File.Exists(fullLogPath) && new FileInfo(fullLogPath).Length > MaxFileSizeBytes)
                    {
                        // At most two files exist per log type, the current and the _old one, so
                        // about twice MaxFileSizeBytes is kept.
                        if (File.Exists(oldLogPath)) File.Delete(oldLogPath);
                        File.Copy(fullLogPath, oldLogPath);
                        File.WriteAllText(fullLogPath, string.Empty);
                    }

                    File.AppendAllText(fullLogPath,
                        FormatMessage(message, writeTimestamp));
                }
                catch (Exception e)
                {
                    // Logging failures are rethrown, so a caller that logs inside a catch block
                    // can itself throw.
                    throw new Exception("Error logging for plugin: " + _fileName, e);
                }
            }
        }

        /// <summary>
        /// Generates a formatted timestamp message prepend to exception being logged
        /// </summary>
        /// <param name="message">Plain English Message</param>
        /// <param name="writeTimestamp"></param>
        /// <returns></returns>
        private string FormatMessage(string message, bool writeTimestamp)
        {
            // Frame 3 skips FormatMessage, Write and the public log method, naming the type that
            // called Info or Error; calling Write from deeper adds frames and names the wrong
            // type.
            var methodName = new StackFrame(3).GetMethod().DeclaringType?.Name;
            // Type names normally have no dot, so IndexOf gives -1 and the whole name is kept.
            methodName = methodName?.Substring(methodName.IndexOf('.') + 1);

            string timestamp = DateTime.Now.ToString("O", CultureInfo.InvariantCulture) ?? "";
            string mVersion = $"{Assembly.GetExecutingAssembly().GetName().Version}";

            // Each entry starts with a new line, so the file never ends with a line break.
            return !writeTimestamp ? $"{Environment.NewLine}[{mVersion}] {methodName} :: {message}" : 
                $"{Environment.NewLine}{timestamp} [{mVersion}] {methodName} :: {message}";
        }

        /// <summary>
        /// Takes an object and writes it's key - value pair to log.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="logtype"></param>
        private void LogObjectValues(dynamic obj, LogType logtype)
        {
            Write($"Object:   {obj.GetType()}", logtype);
            foreach (var o in obj.GetType().GetProperties())
            {
                string line = $"{o.Name} = {o.GetValue(obj, null)}";
                // PadLeft(14) only pads lines shorter than 14 characters; longer ones are written
                // as they are.
                Write(line.PadLeft(14), logtype, false, false);
            }

        }

        /// <summary>
        /// Writes nothing, so debug text passed here is dropped.
        /// </summary>
        public void Debug(string text, object obj = null) { }
        private enum LogType
        {
            /// <summary >
            /// General errors.
            /// </summary >
            Error,
            /// <summary >
            /// Information purposes.
            /// </summary >
            Info,
            /// <summary >
            /// Development debug information.
            /// </summary >
            Debug
        }
    }
}
