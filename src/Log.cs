/*
 * Writes timestamped lines to one log file per process run in a Logs folder under the temp path,
 * and sends each line to an attached debugger as well. The first write creates the folder, trims
 * the oldest log files and fixes the file name from the start time; every write, the first
 * included, opens that file in append mode under a single lock. The Info, Warning and Error
 * overloads format their arguments and pass the text to WriteRaw, and every Error call also raises
 * the IsError flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SimStore
{
    /// <summary>
    /// Simple file logger. It uses the same method names for the logging functions as NLog,
    /// so it can be used the same way without depending on the NLog library.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// The member name is printed in each line, so renaming a member changes the log text.
        /// </summary>
        enum LogLevel
        {
            Error,
            Warning,
            Info,
        }

        /// <summary>
        /// Stays null until the first write; Initialize uses it as the sign that setup has already
        /// run.
        /// </summary>
        private static string path = null;
        private const string FileSearchPattern = "SimStore_Log-*.txt";
        /// <summary>
        /// Used for the Date header line; FileFormat uses the same pattern, so file names sort in
        /// time order.
        /// </summary>
        private const string TimeFormat = "{0:yyyyMMdd-HHmmss}";
        private const string FileFormat = "SimStore_Log-{0:yyyyMMdd-HHmmss}.txt";
        private const string LogDirectoryName = "Logs";
        /// <summary>
        /// Counted before the new file is created, so one more than this can exist after startup.
        /// </summary>
        private const int MaxCount = 100;  // never keep more than this amount of log files
        /// <summary>
        /// Started in Initialize, so the milliseconds in each line count from the first write to
        /// this log.
        /// </summary>
        private static System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
        private static DateTime startTime;
        /// <summary>
        /// Serializes the one-time setup and every file write across threads.
        /// </summary>
        private static object lockObject = new object();


        public static string FilePath { get { return path; } }

        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint = "OutputDebugString")]
        private static extern void OutputDebugString(string lpOutputString);

        /// <summary>
        /// Returns true only on the call that performs setup; later calls return false at once,
        /// which WriteRaw uses to write the header just once.
        /// </summary>
        private static bool Initialize()
        {
            if (path != null)
                return false;

            watch.Start();
            startTime = DateTime.Now;

            // The folder is created on first use if it does not exist.
            string folder = System.IO.Path.GetTempPath() + Path.DirectorySeparatorChar + "LaerdalScenarioCloud" + Path.DirectorySeparatorChar + LogDirectoryName;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // remove old logs
            List<string> files = new List<string>(Directory.GetFiles(folder, FileSearchPattern));
            // The yyyyMMdd-HHmmss stamp sorts lexically in time order, so the list runs from
            // oldest to newest.
            files.Sort();
            if (files.Count > MaxCount)
            {
                // With 105 files and MaxCount 100, GetRange(0, 5) picks the five oldest for
                // deletion.
                foreach (var file in files.GetRange(0, files.Count - MaxCount))
                    File.Delete(file);
            }

            // The start time fixes the file name to the second, so two processes starting in the
            // same second get the same name.
            path = folder + Path.DirectorySeparatorChar + string.Format(FileFormat, startTime);

            return true;
        }

        private static void WriteRawLine(StreamWriter writer, LogLevel level, string message)
        {
            // A line reads like [1532 Warning] text, where 1532 is elapsed milliseconds and
            // Warning is the level name.
            string text = string.Format("[{0} {1}] {2}", watch.ElapsedMilliseconds, level, message);
            OutputDebugString(text);
            writer.WriteLine(text);
        }

        private static void WriteRaw(LogLevel requestedLevel, string message)
        {
            try
            {
                lock (lockObject)
                {
                    bool isInit = Initialize();

                    // The file is opened in append mode for each message and closed by the using
                    // block, so no handle stays open between writes.
                    using (StreamWriter writer = new StreamWriter(path, true))
                    {
                        if (isInit)
                        {
                            // These header lines are written only once, just before the first
                            // message.
                            WriteRawLine(writer, LogLevel.Info, "Log started");
                            WriteRawLine(writer, LogLevel.Info, "Date:" + string.Format(TimeFormat, startTime));
                            WriteRawLine(writer, LogLevel.Info, "File:" + path);
                            try
                            {
                                // The entry assembly can be null in some hosts, hence the
                                // null-conditional operators and the swallowed exception.
                                WriteRawLine(writer, LogLevel.Info, "Assembly version:" + System.Reflection.Assembly.GetEntryAssembly()?.GetName()?.Version);
                            }
                            catch { }
                            WriteRawLine(writer, LogLevel.Info, "Value enclosed in square brackets is milliseconds since program start and log level");
                        }

                        WriteRawLine(writer, requestedLevel, message);
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures such as a locked file are printed to the console and otherwise ignored,
                // so WriteRaw never throws to its caller.
                Console.WriteLine(ex);
                // if anything goes wrong, just do not crash the app because of log failure...
            }
        }

        private static string GetExceptionText(Exception ex, string message)
        {
            return message + ": " + ex.ToString();
        }


        #region Public Log methods

        /// <summary>
        /// The single-string overloads write the text as is; the others pass it to string.Format,
        /// which throws for bad placeholders before WriteRaw is reached and outside its catch.
        /// </summary>
        public static void Info(string format)
        {
            WriteRaw(LogLevel.Info, format);
        }
        public static void Info(string format, object arg0)
        {
            Info(string.Format(format, arg0));
        }
        public static void Info(string format, object arg0, object arg1)
        {
            Info(string.Format(format, arg0, arg1));
        }
        public static void Info(string format, object arg0, object arg1, object arg2)
        {
            Info(string.Format(format, arg0, arg1, arg2));
        }
        public static void Info(string format, object arg0, object arg1, object arg2, object arg3)
        {
            Info(string.Format(format, arg0, arg1, arg2, arg3));
        }
        public static void Info(string format, params object[] args)
        {
            Info(string.Format(format, args));
        }


        public static void Info(Exception ex, string message)
        {
            Info(GetExceptionText(ex, message));
        }

        public static void Warning(string format)
        {
            WriteRaw(LogLevel.Warning, format);
        }
        public static void Warning(string format, object arg0)
        {
            Warning(string.Format(format, arg0));
        }
        public static void Warning(string format, object arg0, object arg1)
        {
            Warning(string.Format(format, arg0, arg1));
        }
        public static void Warning(string format, object arg0, object arg1, object arg2)
        {
            Warning(string.Format(format, arg0, arg1, arg2));
        }
        public static void Warning(string format, object arg0, object arg1, object arg2, object arg3)
        {
            Warning(string.Format(format, arg0, arg1, arg2, arg3));
        }
        public static void Warning(string format, params object[] args)
        {
            Warning(string.Format(format, args));
        }

        public static void Warning(Exception ex, string message)
        {
            Warning(GetExceptionText(ex, message));
        }

        /// <summary>
        /// Set by every Error call and not cleared in this class, so it tells whether any error has
        /// been logged since start.
        /// </summary>
        public static bool IsError { get; set; } = false;

        public static void Error(string format)
        {
            Log.IsError = true;
            WriteRaw(LogLevel.Error, format);
        }
        public static void Error(string format, object arg0)
        {
            Error(string.Format(format, arg0));
        }
        public static void Error(string format, object arg0, object arg1)
        {
            Error(string.Format(format, arg0, arg1));
        }
        public static void Error(string format, object arg0, object arg1, object arg2)
        {
            Error(string.Format(format, arg0, arg1, arg2));
        }
        public static void Error(string format, object arg0, object arg1, object arg2, object arg3)
        {
            Error(string.Format(format, arg0, arg1, arg2, arg3));
        }
        public static void Error(string format, params object[] args)
        {
            Error(string.Format(format, args));
        }
        public static void Error(Exception ex, string message)
        {
            Error(GetExceptionText(ex, message));
        }

        #endregion
    }
}
