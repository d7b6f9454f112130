/*
 * Appends timestamped lines to info.log and error.log in a subfolder, named by FolderName, of
 * "LabTech Plugins" under the system temp path. Each Error overload draws a random id, writes a
 * pointer line carrying that id to the info log, and then writes the id, the message and a stack
 * trace to the error log, so the two entries can be matched by hand. Write makes sure the folder
 * exists before every append.
 */
using System;
using System.IO;

namespace DorroZo.Core.Logging
{
    public class ApplicationLogger
    {
        private readonly Random _rnd = new Random();

        public ApplicationLogger(string folderName)
        {
            FolderName = folderName;
        }

        public string FolderName { get; set; }

        public string RootFolderPath => Path.GetTempPath() + "LabTech Plugins/";

        private enum LoggerType
        {
            Error = 0,
            Info = 1
        }

        public void Info(string message, Verbosity verb = Verbosity.All)
        {
            Write(message, LoggerType.Info);
        }

        public void Error(Exception exception, Verbosity verb = Verbosity.All)
        {
            // Next with an exclusive upper bound gives an id from 0 to 10287951, and ids may
            // repeat across calls.
            var errorId = _rnd.Next(10287952);
            Info("*** ERROR - Check Error log for ID " + errorId, Verbosity.All);
            Write(
                $"{Environment.NewLine}{errorId}{Environment.NewLine}{exception.Message}{Environment.NewLine}{exception.StackTrace}",
                LoggerType.Error);
        }

        public void Error(Exception exception, string customMessage)
        {
            var errorId = _rnd.Next(10287952);
            Info("*** ERROR - Check Error log for ID " + errorId, Verbosity.All);
            Write(
                $"{Environment.NewLine}{errorId}{Environment.NewLine}{customMessage}{Environment.NewLine}{exception.Message}{Environment.NewLine}{exception.StackTrace}",
                LoggerType.Error);
        }

        public void Error(string message)
        {

            var errorId = _rnd.Next(10287952);
            Info("*** ERROR - Check Error log for ID " + errorId, Verbosity.All);
            // With no exception available, Environment.StackTrace records the call stack at this
            // point instead.
            Write(
                $"{Environment.NewLine}{errorId}{Environment.NewLine}{message}{Environment.NewLine}{Environment.StackTrace}",
                LoggerType.Error);
        }

        private void Write(string message, LoggerType loggerType)
        {
            if (!Validate()) return;
            // FolderName is read on every write, so changing the property redirects later entries
            // to another subfolder.
            var folderPath = RootFolderPath + FolderName + "/";
            switch (loggerType)
            {
                case LoggerType.Error:
                    File.AppendAllText(folderPath + "error.log", FormatMessage(message, "ERROR"));
                    break;
                case LoggerType.Info:
                    File.AppendAllText(folderPath + "info.log", FormatMessage(message, "INFO"));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(loggerType), loggerType, null);
            }
        }

        private string FormatMessage(string message, string type)
        {
            // Produces "date time [TYPE] :: message" plus a newline, with date and time in the
            // current culture's short-date and long-time formats.
            return DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " [" + type + "] :: " +
                   message + Environment.NewLine;
        }

        private bool Validate()
        {
            // CreateDirectory does nothing if the folder already exists, so calling this before
            // each write is harmless.
            var directory = Directory.CreateDirectory(RootFolderPath + "/" + FolderName);
            return directory.Exists;
        }
    }
}
