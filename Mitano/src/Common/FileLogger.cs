using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;

namespace Mitano.Common
{
    /// <summary>
    /// Simple file logger.
    /// </summary>
    public class FileLogger : Logger
    {
        /// <summary>
        /// Opened lazily on the first write, so creating a logger never touches the disk.
        /// </summary>
        protected StreamWriter log;
        private List<System.Type> classes;
        private object lockLog = new object();

        /// <summary>Determines the date format used in rolled over log file names.</summary>
        [DefaultValue("yyyy-MM-dd")]
        [XmlAttribute]
        public string DateFormat { get; set; }

        /// <summary>Determines how to rollover the log file to a new file.</summary>
        [XmlAttribute]
        public FileLoggerRollover Rollover { get; set; }

        /// <summary>Determines whether the logger should append or overwrite the log file.</summary>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool Append { get; set; }

        /// <summary>The number of logs to keep on disk (0 = unlimited).</summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int Keep { get; set; }

        /// <summary>Constructs a file logger with a filename set in config.</summary>
        public FileLogger()
        {
            // Append defaults to true, as the DefaultValue attribute says, so a false value is
            // written and read back.
            Append = true;
            Keep = 0;
            DateFormat = "yyyy-MM-dd";
            classes = new List<System.Type>();
        }

        /// <summary>Constructs a file logger. Use Level to specify what to log.</summary>
        /// <param name="Filename">The filename of the log file.</param>
        public FileLogger(string Filename)
            : this()
        {
            LogFile = Filename;
        }

        /// <summary>The (base) filename of the log file.</summary>
        [XmlAttribute]
        public string LogFile { get; set; }

        // Get/gen log file, depending on rollover settings
        private string getFilename()
        {
            return getFilename("");
        }
        private string getFilename(string append)
        {
            if (Rollover == FileLoggerRollover.None)
                return LogFile;

            // Make sure filename contains format
            string name = pattern();
            // A nonempty suffix goes before the extension as "{1}", used when the first-choice
            // file is locked.
            if (append != "")
            {
                int i = name.LastIndexOf('.');
                if (i < 0)
                    name = name + " {1}";
                else
                    name = name.Substring(0, i) + " {1}" + name.Substring(i);
            }

            switch (Rollover)
            {
                case FileLoggerRollover.Date:
                    return String.Format(name, DateTime.Now.ToString(DateFormat), append);
                case FileLoggerRollover.Execution:
                    return String.Format(name, nextNumber(), append);
                default:
                    return LogFile;
            }
        }

        private int nextNumber()
        {
            // For execution rollovers, fetch first available unused number.
            int j = Path.GetFileName(pattern()).IndexOf("{0}");
            int n = 0;
            foreach (string file in matchingFiles())
            {
                string name = Path.GetFileName(file);
                int i = name.LastIndexOf('.');
                int m = 0;
                // File names that don't parse give 0, so a run number is always at least 1, e.g.
                // "run 3.log" and "run 7.log" give 8.
                int.TryParse(name.Substring(j, (i < j ? name.Length : i) - j), out m);
                if (m > n)
                    n = m;
            }
            return n + 1;
        }

        private string[] matchingFiles()
        {
            // Return all files matching the extended wildcard pattern.
            string d = Path.GetDirectoryName(Path.GetFullPath(pattern()));
            string f = Path.GetFileName(pattern().Replace("{0}", "*"));
            // Matching uses the name getFilename fills in, with "{0}" turned into "*"; a bare file
            // name is looked for in the current folder.
            return Directory.GetFiles(d, f);
        }

        /// <summary>
        /// LogFile with "{0}" inserted before the extension when missing, e.g. "app.log" becomes
        /// "app {0}.log", and "app-2024-01-01.log" style names follow from DateFormat.
        /// </summary>
        private string pattern()
        {
            int i = LogFile.LastIndexOf('.');
            if (Rollover == FileLoggerRollover.None || LogFile.IndexOf("{0}") >= 0)
                return LogFile;
            return i < 0 ? LogFile + " {0}" : LogFile.Substring(0, i) + " {0}" + LogFile.Substring(i);
        }

        /// <summary>Opens the log file.</summary>
        /// <remarks>This generally doesn't need to be done manually since the
        /// file logger will open the log when needed and will remember
        /// to close it when the program exits.</remarks>
        /// <exception cref="IOException">When an I/O error occured.</exception>
        public virtual void Open()
        {
            // Open file. If it is locked, try another number.
            int i = 0;
            // Tries up to 1000 names; after that log stays null and writes are dropped silently.
            while (i < 1000)
            {
                try
                {
                    // Retries add "- 1", "- 2" and so on before the extension when the file can't
                    // be opened.
                    string append = i == 0 ? "" : string.Format("- {0}", i);
                    if (Append)
                        log = File.AppendText(getFilename(append));
                    else
                        log = new StreamWriter(getFilename(append));
                }
                catch { i++; continue; }
                break;
            }

            // Remove expired log files. 
            if (Keep > 0)
            {
                string[] files = matchingFiles();
                if (files.Length <= Keep)
                    return;

                // Files are sorted by last write time; two files may share a time.
                DateTime[] times = Array.ConvertAll(files, file => new FileInfo(file).LastWriteTime);
                Array.Sort(times, files);

                // Deletes the oldest files until Keep remain, e.g. 12 files with Keep 10 removes
                // the 2 oldest.
                int deletecount = files.Length - Keep;
                int n = 0;
                foreach (string file in files)
                {
                    if (n >= deletecount)
                        break;
                    n++;
                    try { File.Delete(file); }
                    catch { }
                }
            }
        }

        public override void Close()
        {
            // Shares the lock with writefile, so a write in progress finishes before the stream
            // closes, and a second Close finds it already gone.
            lock (lockLog)
            {
                if (log == null)
                    return;
                // Close log
                log.Flush();
                log.Close();
                log = null;
            }
        }

        private void handleInner(Exception exception)
        {
            writefile("{0} Inner Exception {1}: {2}\n{0} Stack Trace:\n{3}",
                DateTime.Now, exception.GetType().ToString(), exception.Message, exception.StackTrace
                );
            if (exception.InnerException != null)
                handleInner(exception.InnerException);
        }

        private void writefile(string format, params object[] args)
        {
            // Messages written while suspended are dropped, not queued.
            if (LogManager.IsSuspended)
                return;
            lock (lockLog)
            {
                // Reopens after Close, so writing again after Close starts a new file under the
                // rollover rules.
                if (log == null)
                    Open();
                if (log != null)
                {
                    try
                    {
                        // Each line is flushed at once so the file stays complete if the process
                        // ends abruptly.
                        log.WriteLine(format, args);
                        log.Flush();
                    }
                    catch { }
                }
            }
        }

        /// <summary>Writes an object to the file log.</summary>
        /// <param name="Level">The level of the message.</param>
        /// <param name="Category">The category of the message.</param>
        /// <param name="Message">The message to log.</param>
        /// <param name="Exception">The exception to log.</param>
        public override void Write(LogLevel Level, LogCategory Category, Object Message, Exception Exception)
        {
            if (this.Level == LogLevel.Off || Level > this.Level)
                return;
            // A message without category, or with None, always passes; otherwise at least one flag
            // must match Categories.
            if (Category != null && Category.Category != LogCategory.None && (Category.Category & Categories) == 0)
                return;

            string l = Level.ToString();
            if (Category != null && Category.Category > 0)
                l += "-" + Category.ToString();

            // Write message
            if (Exception == null)
                writefile("{0} ({1}) {2} {3}", DateTime.Now, l, fileDetails(), Message);
            else
                writefile("{0} ({1}) {2} {3}\n{0} Exception {4}: {5}\n{0} Stack Trace:\n{6}",
                    DateTime.Now, l, fileDetails(), Message, Exception.GetType().ToString(), Exception.Message, Exception.StackTrace
                    );

            // Write inner exceptions, if any
            if (Exception != null && Exception.InnerException != null)
                handleInner(Exception.InnerException);
        }


        /// <summary>Writes a formatted message to the file log.</summary>
        /// <param name="Level">The level of the message.</param>
        /// <param name="Category">The category of the message.</param>
        /// <param name="Format">The format string.</param>
        /// <param name="Args">The arguments to be used using the format string.</param>
        public override void WriteFormat(LogLevel Level, LogCategory Category, String Format, params object[] Args)
        {
            if (this.Level == LogLevel.Off || Level > this.Level)
                return;
            if (Category != null && Category.Category != LogCategory.None && (Category.Category & Categories) == 0)
                return;

            string Lev = Level.ToString();
            if (Category != null && Category.Category > 0)
                Lev += "-" + Category.ToString();
            writefile("{0} ({1}) {2} {3}", DateTime.Now, Lev, fileDetails(), String.Format(Format, Args));
        }


        // Find location in code that logged message
        private string fileDetails()
        {
            StackTrace st = new StackTrace(true);
            foreach (StackFrame sf in st.GetFrames())
            {
                string filename = Path.GetFileName(sf.GetFileName());
                // Skips frames from the logging files (Logger.cs, Loggers.cs, FileLogger.cs, ...),
                // then reports the first frame that has a source file, which needs debug symbols;
                // with none it returns empty.
                if (filename != null && filename.IndexOf("logger", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    return string.Format("{0}[{1}]:{2}.{3}:",
                        filename, sf.GetFileLineNumber(), sf.GetMethod().DeclaringType.ToString(), sf.GetMethod().Name
                        );
                }
            }
            return "";
        }
    }
}
