using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Reflection;
using System.ComponentModel;

namespace BridgeDotNet.Common {
    #region LogLevel

    /// <summary>
    /// The log level.
    /// </summary>
    public enum LogLevel {
        /// <summary>
        /// No logging.
        /// </summary>
        Off = 0,
        /// <summary>
        /// Logs a message indicating a program bug.
        /// </summary>
        Severe = 1,
		/// <summary>
		///  Logs an error only if it may allow the program to continue.
		/// </summary>
		Error = 2,
        /// <summary>
        /// Logs a warning message due to either a programming issue or an environmental issue.
        /// </summary>
        Warning = 3,
        /// <summary>
        /// Logs messages used for normal operation, where the messages document 
        /// locations in the code that the lead developer considers significant.
        /// </summary>
		Notice = 4,
        /// <summary>
        /// Logs messages used for configuration to document information about the environment or setup.
        /// </summary>
		Information = 5,
        /// <summary>
        /// Logs messages used to track logic flow.
        /// </summary>
		Trace = 6
    }
    #endregion

    #region LogCategory
    /// <summary>
    /// The log category.
    /// </summary>
    /// <remarks>
    ///     The Category value is a bit mask.
    /// </remarks>
    public class LogCategory {
        #region private data
        /// <summary>
        /// No Category.
        /// </summary>
        public const int None = 0;
        #endregion

        #region Public Properties
        /// <summary>
        /// The category.
        /// </summary>
        public int Category { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LogCategory"/> class.
        /// </summary>
        public LogCategory() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogCategory"/> class.
        /// </summary>
        /// <param name="Category">
        /// A <see cref="System.Int32"/>
        /// </param>
        public LogCategory(int Category) {
            this.Category = Category;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Converts the Category to a string.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/>
        /// </returns>
        public static string ToString(int Category) {
            // This always returns "None", whatever category value is passed.
            return "None";
        }

        /// <summary>
        /// Creates a LogCategory.
        /// </summary>
        public static LogCategory Value(int Category) {
            return new LogCategory(Category);
        }

        #endregion
    }
    #endregion

    #region LogManager
    /// <summary><para>Handles saving/load logger configuration.</para>
    /// <para>Also handles wrapping objects that render logs for use</para>
    /// </summary>
    public static class LogManager {
        /// <summary>
        /// The suspend lock.
        /// </summary>
        private static object suspendLock = new object();

        /// <summary>
        /// The suspend count.
        /// </summary>
        private static int suspendCount = 0;

        /// <summary>
        /// The loggers.
        /// </summary>
        private static Loggers loggers;

        /// <summary>
        /// The lock for the first load of the loggers.
        /// </summary>
        private static object loadLock = new object();

        /// <summary>
        /// Gets the loggers.
        /// </summary>
        /// <returns>
        /// A <see cref="Loggers"/>
        /// </returns>
        public static Loggers GetLoggers() {
            // Only the first call loads or creates the loggers and hooks process exit; the lock
            // makes a second thread arriving together wait for that and use its loggers.
            lock (loadLock) {
                if (loggers == null) {
                    // The configuration file is looked for next to the assembly that called this
                    // method, so a different caller assembly can point at a different Loggers.xml.
                    string logger = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + "\\Loggers.xml";
                    if (File.Exists(logger)) {
                        Load(logger);
                    }
                    else {
                        loggers = new Loggers();
                    }
                    // Loggers are disposed at process exit so that each file logger flushes and closes
                    // its stream.
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
                }

                return loggers;
            }
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e) {
            // Loggers can be null here if Load was called from outside and failed partway, so the
            // check guards process exit.
            if (loggers != null) {
                loggers.Dispose();
            }
        }

        /// <summary>
        /// Save the loggers to file.
        /// </summary>
        /// <param name="Filename">
        /// A <see cref="System.String"/>
        /// </param>
        public static void Save(string Filename) {
            using (StreamWriter writer = new StreamWriter(Filename)) {
                XmlSerializer xs = new XmlSerializer(typeof(Loggers));
                // The loggers written out are the current static instance, which may be null if
                // GetLoggers has not yet been called.
                xs.Serialize(writer, loggers);
                writer.Close();
            }
        }

        /// <summary>
        /// Load the loggers from file.
        /// </summary>
        /// <param name="Filename">
        /// A <see cref="System.String"/>
        /// </param>
        public static void Load(string Filename) {
            // Clearing first means that a failed read never leaves the previous configuration in
            // place; the catch below replaces it with an empty list.
            loggers = null;
            try {
                XmlSerializer xs = new XmlSerializer(typeof(Loggers));
                using (StreamReader reader = new StreamReader(Filename)) {
                    loggers = (Loggers)xs.Deserialize(reader);
                    reader.Close();
                }
            }
            catch {
                loggers = new Loggers();
            }
        }

        /// <summary>
        /// Suspends logging.
        /// </summary>
        public static void Suspend() {
            // Suspend and Resume nest: logging stays suspended until each Suspend has a matching
            // Resume.
            lock (suspendLock) {
                suspendCount++;
            }
        }

        /// <summary>
        /// Resumes logging
        /// </summary>
        public static void Resume() {
            lock (suspendLock) {
                // Extra Resume calls are ignored, so the count never goes below zero.
                if (suspendCount > 0) {
                    suspendCount--;
                }
            }
        }

        /// <summary>
        /// Gets whether Logging is suspended.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/>
        /// true if logging is suspended, else false.
        /// </value>
        public static bool IsSuspended {
            get {
                bool suspended;
                lock (suspendLock) {
                    suspended = suspendCount > 0;
                }
                return suspended;
            }
        }
    }
    #endregion

    #region Logger
    /// <summary>
    /// The delegate that handles a method call message.
    /// </summary>
    /// <param name="sender">
    /// A <see cref="InterceptionProxy"/>
    /// </param>
    /// <param name="msg">
    /// A <see cref="IMethodCallMessage"/>
    /// </param>
    public delegate void CallMessageHandler(InterceptionProxy sender, System.Runtime.Remoting.Messaging.IMethodCallMessage msg);

    /// <summary>
    /// The delegate that handles a return message.
    /// </summary>
    /// <param name="sender">
    /// A <see cref="InterceptionProxy"/>
    /// </param>
    /// <param name="msg">
    /// A <see cref="IMethodReturnMessage"/>
    /// </param>
    public delegate void ReturnMessageHandler(InterceptionProxy sender, System.Runtime.Remoting.Messaging.IMethodReturnMessage msg);

    /// <summary>
    /// The logger class that all loggers inherit from.
    /// </summary>
    [XmlInclude(typeof(FileLogger))]
    [XmlInclude(typeof(CallLogger))]
    public abstract class Logger : IDisposable {
        /// <summary>
        /// Handles the write of the log item.
        /// </summary>
        /// <param name="Level">
        /// A <see cref="LogLevel"/>
        /// </param>
        /// <param name="Category">
        /// A <see cref="LogCategory"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="System.Object"/>
        /// </param>
        /// <param name="Exception">
        /// A <see cref="System.Exception"/>
        /// </param>
        public abstract void Write(LogLevel Level, LogCategory Category, object Message, Exception Exception);

        /// <summary>
        /// Handles the write of the log item.
        /// </summary>
        /// <param name="Level">
        /// A <see cref="LogLevel"/>
        /// </param>
        /// <param name="Category">
        /// A <see cref="LogCategory"/>
        /// </param>
        /// <param name="Format">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="Args">
        /// A <see cref="System.Object[]"/>
        /// </param>
        public abstract void WriteFormat(LogLevel Level, LogCategory Category, string Format, params object[] Args);

        /// <summary>
        /// Handles the log of a DEBUG message.
        /// </summary>
        /// <param name="Object">
        /// A <see cref="System.MarshalByRefObject"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="IMethodCallMessage"/>
        /// </param>
        public virtual void DebugCall(System.MarshalByRefObject Object, System.Runtime.Remoting.Messaging.IMethodCallMessage Message) { }

        /// <summary>
        /// Handles the log of a DEBUG return message.
        /// </summary>
        /// <param name="Object">
        /// A <see cref="System.MarshalByRefObject"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="IMethodReturnMessage"/>
        /// </param>
        public virtual void DebugReturn(System.MarshalByRefObject Object, System.Runtime.Remoting.Messaging.IMethodReturnMessage Message) { }

        /// <summary>
        /// Handles the closing of the log.
        /// </summary>
        public virtual void Close() { }

        /// <summary>
        /// Gets the logging level.
        /// </summary>
        /// <value>
        /// A <see cref="LogLevel"/>
        /// </value>
        [XmlAttribute]
        public LogLevel Level { get; set; }

        /// <summary>
        /// Gets the logging category.
        /// </summary>
        /// <value>
        /// A <see cref="System.Int32"/>
        /// </value>
        [XmlAttribute]
        public int Categories { get; set; }

        #region IDisposable Members
        /// <summary>
        /// Required dispose method.
        /// </summary>
        public void Dispose() {
            // Dispose only closes the logger; it can be reopened by a later write.
            this.Close();
        }
        #endregion
    }
    #endregion

    #region Loggers
    /// <summary>
    /// Holds a list of loggers for an application.
    /// </summary>
    public class Loggers : IDisposable {
        /// <summary>
        /// The loggers container in the object.
        /// </summary>
        public List<Logger> List;

        /// <summary>
        /// Initializes a new instance of the <see cref="Loggers"/> class.
        /// </summary>
        public Loggers() {
            List = new List<Logger>();
        }

        private List<Logger> getLoggers() {
            return List;
        }

        /// <summary>
        /// Wraps the object so that logging messages will be dispatched.
        /// </summary>
        /// <param name="Object">
        /// A <see cref="System.MarshalByRefObject"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.MarshalByRefObject"/>
        /// </returns>
        /// <remarks>
        /// If no CallLoggers are in the list, the original object is returned.
        /// </remarks>
        /// 
        public MarshalByRefObject Wrap(MarshalByRefObject Object) {
            // Don't wrap if already wrapped.
            if (RemotingServices.IsTransparentProxy(Object)) {
                return Object;
            }

            // Proxying costs a remoting round trip per call, so objects are wrapped only when at
            // least one CallLogger is configured.
            bool wrap = false;
            foreach (Logger logger in List) {
                if (logger is CallLogger) {
                    wrap = true;
                    break;
                }
            }

            if (!wrap) {
                return Object;
            }

            return InterceptionProxy.Intercept(Object, this.WritePreMessage, this.WritePostMessage);
        }

        /// <summary>
        /// Every logger receives the call, but only CallLogger overrides DebugCall; the base
        /// version does nothing.
        /// </summary>
        private void WritePreMessage(InterceptionProxy sender, System.Runtime.Remoting.Messaging.IMethodCallMessage msg) {
            foreach (Logger logger in List) {
                logger.DebugCall(sender.instance, msg);
            }
        }

        private void WritePostMessage(InterceptionProxy sender, System.Runtime.Remoting.Messaging.IMethodReturnMessage msg) {
            foreach (Logger logger in List) {
                logger.DebugReturn(sender.instance, msg);
            }
        }

        /// <summary>
        /// Handles the LogLevel write members.
        /// </summary>
        /// <param name="Level">
        /// A <see cref="LogLevel"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="System.Object"/>
        /// </param>
        public void Write(LogLevel Level, object Message) {
            foreach (Logger logger in List) {
                logger.Write(Level, null, Message, null);
            }
        }

        /// <summary>
        /// Handles the LogCategory write member.
        /// </summary>
        /// <param name="Category">
        /// A <see cref="LogCategory"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="System.Object"/>
        /// </param>
        public void Write(LogCategory Category, object Message) {
            // Category-only writes are logged at Notice, so a logger whose Level is below Notice
            // drops them.
            foreach (Logger logger in List) {
                logger.Write(LogLevel.Notice, Category, Message, null);
            }
        }

        /// <summary>
        /// Handles the LogLevel write member.
        /// </summary>
        /// <param name="Level">
        /// A <see cref="LogLevel"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="System.Object"/>
        /// </param>
        /// <param name="Exception">
        /// A <see cref="Exception"/>
        /// </param>
        public void Write(LogLevel Level, object Message, Exception Exception) {
            foreach (Logger logger in List) {
                logger.Write(Level, null, Message, Exception);
            }
        }

        /// <summary>
        /// Handles the LogCategory write member.
        /// </summary>
        /// <param name="Category">
        /// A <see cref="LogCategory"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="System.Object"/>
        /// </param>
        /// <param name="Exception">
        /// A <see cref="Exception"/>
        /// </param>
        public void Write(LogCategory Category, object Message, Exception Exception) {
            foreach (Logger logger in List) {
                logger.Write(LogLevel.Notice, Category, Message, Exception);
            }
        }

        /// <summary>
        /// Handles the logging of a message.
        /// </summary>
        /// <param name="Level">
        /// A <see cref="LogLevel"/>
        /// </param>
        /// <param name="Format">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="Args">
        /// A <see cref="System.Object[]"/>
        /// </param>
        public void WriteFormat(LogLevel Level, string Format, params object[] Args) {
            foreach (Logger logger in List) {
                logger.WriteFormat(Level, null, Format, Args);
            }
        }

        /// <summary>
        /// Handles the logging of a message.
        /// </summary>
        /// <param name="Category">
        /// A <see cref="LogCategory"/>
        /// </param>
        /// <param name="Format">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="Args">
        /// A <see cref="System.Object[]"/>
        /// </param>
        public void WriteFormat(LogCategory Category, string Format, params object[] Args) {
            foreach (Logger logger in List) {
                logger.WriteFormat(LogLevel.Notice, Category, Format, Args);
            }
        }

        /// <summary>
        /// Adds a logger to the collection.
        /// </summary>
        /// <param name="Logger">
        /// A <see cref="Logger"/>
        /// </param>
        /// <returns>
        /// A <see cref="Logger"/>
        /// </returns>
        public Logger AddLogger(Logger Logger) {
            // The same logger is returned so that creation and registration can be done in one
            // expression.
            getLoggers().Add(Logger); return Logger;
        }

        /// <summary>
        /// Required IDispose implementation.
        /// </summary>
        public void Dispose() {
            // Disposing a logger only closes its stream; the list is kept.
            foreach (Logger logger in List) {
                logger.Dispose();
            }
        }
    }
    #endregion

    #region FileLogger
    /// <summary>
    /// File rollover settings.
    /// </summary>
    public enum FileLoggerRollover {
        /// <summary>
        /// No rollover.
        /// </summary>
        None,
        /// <summary>
        /// Rollover based on the date.
        /// </summary>
        Date,
        /// <summary>
        /// Rollover based on number of executions.
        /// </summary>
        Execution
    }

    /// <summary>
    /// A logger that can write to a file.
    /// </summary>
    public class FileLogger : Logger {
        /// <summary>
        /// The log file name.
        /// </summary>
        [XmlAttribute]
        public string LogFile { get; set; }

        /// <summary>
        /// The file date format.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("yyyy-MM-dd")]
        public string DateFormat { get; set; }

        /// <summary>
        /// The file rollover type.
        /// </summary>
        [XmlAttribute]
        public FileLoggerRollover Rollover { get; set; }

        /// <summary>
        /// Whether to append to the file.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool Append { get; set; }

        /// <summary>
        /// Temporary store of log file.
        /// </summary>
        protected StreamWriter log = null;

        private List<Type> classes;

        /// <summary>
        /// The number to keep.
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int Keep { get; set; }

        /// <summary>
        /// The log stream lock.
        /// </summary>
        private object lockLog = new object();

        /// <summary>
        /// Creates a new instance of the FileLogger class.
        /// </summary>
        public FileLogger() {
            // Append defaults to true, as DefaultValue says, so a value of false is written and
            // read back.
            Append = true;
            Keep = 0;
            DateFormat = "yyyy-MM-dd";
            classes = new List<Type>();
        }

        /// <summary>
        /// Creates a new instance of the FileLogger class.
        /// </summary>
        /// <param name="Filename">
        /// A <see cref="System.String"/>
        /// </param>
        public FileLogger(string Filename)
            : this() {
            this.LogFile = Filename;
        }

        private string getFilename() {
            return getFilename("");
        }

        private string getFilename(string append) {
            if (this.Rollover == FileLoggerRollover.None) {
                return LogFile;
            }

            string name = pattern();
            // The retry suffix goes in as "{1}" before the extension, so retry 2 gives a name such
            // as "app {0} - 2.log".
            if (append != "") {
                int pos = name.LastIndexOf('.');
                name = pos >= 0 ? name.Substring(0, pos) + " {1}" + name.Substring(pos) : name + " {1}";
            }
            switch (this.Rollover) {
                case FileLoggerRollover.Date:
                    return string.Format(name, DateTime.Now.ToString(DateFormat), append);
                case FileLoggerRollover.Execution:
                    return string.Format(name, nextNumber(), append);
                default:
                    return LogFile;
            }
        }

        /// <summary>
        /// The next number scans existing file names at the "{0}" position of the name getFilename
        /// fills in, which has one even where LogFile has none.
        /// </summary>
        private int nextNumber() {
            int start = Path.GetFileName(pattern()).IndexOf("{0}");
            int num = 0;
            foreach (string file in matchingFiles()) {
                string name = Path.GetFileName(file);
                int pos = name.LastIndexOf('.');
                int n = 0;
                // A file part that does not parse as a number counts as 0. For example, files
                // numbered 3 and 7 give 8.
                int.TryParse(name.Substring(start, (pos < start ? name.Length : pos) - start), out n);
                if (n > num) {
                    num = n;
                }
            }

            return num + 1;
        }

        /// <summary>
        /// Returns the list of matching log files.
        /// </summary>
        private string[] matchingFiles() {
            string path = Path.GetDirectoryName(Path.GetFullPath(pattern()));
            // "{0}" of the name getFilename fills in is replaced by "*" to make the search
            // pattern; a bare file name is looked for in the current folder.
            string search = Path.GetFileName(pattern().Replace("{0}", "*"));
            return Directory.GetFiles(path, search);
        }

        /// <summary>
        /// LogFile with a "{0}" placeholder inserted before the extension where it has none. For
        /// example, "app.log" becomes "app {0}.log", which gives "app 2024-01-31.log" under Date
        /// rollover.
        /// </summary>
        private string pattern() {
            int pos = LogFile.LastIndexOf('.');
            if (this.Rollover == FileLoggerRollover.None || LogFile.IndexOf("{0}") >= 0) {
                return LogFile;
            }
            return pos >= 0 ? LogFile.Substring(0, pos) + " {0}" + LogFile.Substring(pos) : LogFile + " {0}";
        }

        /// <summary>
        /// Opens the log file for writing.
        /// </summary>
        public virtual void Open() {
            // Up to ten attempts are made, each with a new suffix, so that a file locked by
            // another process does not block logging; after ten failures log stays null.
            int retry = 0;
            while (retry < 10) {
                try {
                    string append = retry == 0 ? "" : string.Format("- {0}", retry);
                    if (Append) {
                        log = File.AppendText(getFilename(append));
                    }
                    else {
                        log = new StreamWriter(getFilename(append));
                    }
                }
                catch {
                    retry++;
                    continue;
                }
                break;
            }
            // With Keep greater than 0, the oldest files by last write time are deleted until only
            // Keep remain, and this includes the file just opened.
            if (Keep > 0) {
                string[] files = matchingFiles();
                if (files.Length <= Keep) {
                    // Nothing to tidy up...
                    return;
                }
                // Files are sorted by last write time; two files may share a time.
                DateTime[] times = Array.ConvertAll(files, file => new FileInfo(file).LastWriteTime);
                Array.Sort(times, files);
                int numRemove = files.Length - Keep;
                int i = 0;
                foreach (string file in files) {
                    if (i >= numRemove) {
                        break;
                    }
                    i++;
                    try {
                        System.IO.File.Delete(file);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// The close method.
        /// </summary>
        public override void Close() {
            // The check is inside the lock, so a second caller finds the stream already gone.
            lock (lockLog) {
                if (log == null) {
                    return;
                }
                log.Flush();
                log.Close();
                log = null;
            }
        }

        private void handleInner(Exception exception) {
            // Each inner exception is written with its own timestamp, recursing down to the
            // innermost.
            writefile("{0} Inner Exception {1}: {2}\n{0} Stack Trace:\n{3}"
                , DateTime.Now
                , exception.GetType().ToString()
                , exception.Message
                , exception.StackTrace
            );
            if (exception.InnerException != null) {
                handleInner(exception.InnerException);
            }
        }

        private void writefile(string format, params object[] args) {
            // A suspended write is dropped, not queued.
            if (LogManager.IsSuspended) {
                return;
            }
            lock (lockLog) {
                // The file is opened lazily on the first write under the lock, so a closed logger
                // reopens on its next message.
                if (log == null) {
                    Open();
                }
                // Open can fail all its retries and leave log null, in which case the message is
                // lost.
                if (log != null) {
                    log.WriteLine(format, args);
                    log.Flush();
                }
            }
        }

        /// <summary>
        /// Handles the File Write method.
        /// </summary>
        /// <param name="Level">
        /// A <see cref="LogLevel"/>
        /// </param>
        /// <param name="Category">
        /// A <see cref="LogCategory"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="System.Object"/>
        /// </param>
        /// <param name="Exception">
        /// A <see cref="Exception"/>
        /// </param>
        public override void Write(LogLevel Level, LogCategory Category, object Message, Exception Exception) {
            // Lower LogLevel values are more severe: a message is written only if its level is at
            // or below the configured Level, and Off disables it.
            if (this.Level == LogLevel.Off || Level > this.Level) {
                return;
            }
            // A category of 0 or null always passes; a nonzero category must share at least one
            // bit with Categories.
            if (Category != null && Category.Category != 0 && (Category.Category & this.Categories) == 0) {
                return;
            }

            string lev = Level.ToString();
            if (Category != null && Category.Category > 0) {
                lev += "-" + Category.ToString();
            }

            if (Exception == null) {
                writefile("{0} ({1}) {2}", DateTime.Now, lev, Message);
            }
            else {
                writefile("{0} ({1}) {2}\n{0} Exception {3}: {4}\n{0} Stack Trace:\n{5}"
                    , DateTime.Now
                    , lev
                    , Message
                    , Exception.GetType().ToString()
                    , Exception.Message
                    , Exception.StackTrace
                    );
            }
            if (Exception != null && Exception.InnerException != null) {
                this.handleInner(Exception.InnerException);
            }
        }

        /// <summary>
        /// Handles the Label file write format.
        /// </summary>
        /// <param name="Level">
        /// A <see cref="LogLevel"/>
        /// </param>
        /// <param name="Category">
        /// A <see cref="LogCategory"/>
        /// </param>
        /// <param name="Format">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="Args">
        /// A <see cref="System.Object[]"/>
        /// </param>
        public override void WriteFormat(LogLevel Level, LogCategory Category, string Format, params object[] Args) {
            if (this.Level == LogLevel.Off || Level > this.Level) {
                return;
            }
            if (Category != null && Category.Category != 0 && (Category.Category & this.Categories) == 0) {
                return;
            }
            string lev = Level.ToString();
            if (Category != null && Category.Category > 0) {
                lev += "-" + Category.ToString();
            }
            writefile("{0} ({1}) {2}", DateTime.Now, lev, string.Format(Format, Args));
        }
    }
    #endregion

    #region CallLogger
    /// <summary>
    /// A file logger to write method calls.
    /// </summary>
    public class CallLogger : FileLogger {
        private List<Type> includeTypes;
        private List<Type> excludeTypes;
        private string[] excludeMethods;

        /// <summary>
        /// The maximum length of arguments before being trimmed.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(100)]
        public int MaxArgStringLength { get; set; }

        /// <summary>
        /// Creates an instance of the CallLogger.
        /// </summary>
        public CallLogger() {
            this.Level = LogLevel.Notice;
            this.includeTypes = new List<Type>();
            this.excludeTypes = new List<Type>();
            this.excludeMethods = new string[0];
            this.Append = false;
            this.MaxArgStringLength = 100;
        }

        /// <summary>
        /// Creates an instance of the CallLogger.
        /// </summary>
        /// <param name="Filename">
        /// A <see cref="System.String"/>
        /// </param>
        public CallLogger(string Filename)
            : this() {
            this.LogFile = Filename;
        }

        /// <summary>
        /// Handles the call of a DEBUG message.
        /// </summary>
        /// <param name="Object">
        /// A <see cref="System.MarshalByRefObject"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="IMethodCallMessage"/>
        /// </param>
        public override void DebugCall(System.MarshalByRefObject Object, System.Runtime.Remoting.Messaging.IMethodCallMessage Message) {
            if (Level == LogLevel.Off || LogManager.IsSuspended) {
                return;
            }
            if (this.ignore(Object, Message.MethodName)) {
                return;
            }
            // Calls are written at Trace level, so they appear only when the logger's Level is
            // Trace, even though the constructor sets Notice.
            this.WriteFormat(LogLevel.Trace, null, "(Call  ) {0}.{1}({2})", Object.GetType().ToString(), Message.MethodName, debugArgs(Message));
        }

        private string debugArgs(System.Runtime.Remoting.Messaging.IMethodCallMessage Message) {
            if (Message.ArgCount == 0) {
                return "";
            }
            List<string> args = new List<string>();
            for (int i = 0; i < Message.ArgCount; i++) {
                object arg = Message.GetArg(i);
                if (arg == null) {
                    args.Add(string.Format("{0}=Null", Message.GetArgName(i)));
                }
                else {
                    string a = arg.ToString();
                    // A MaxArgStringLength of 0 or less turns off trimming. For example, with 100,
                    // a 150 character value is shown as 100 characters followed by "...".
                    if (MaxArgStringLength > 0 && !string.IsNullOrEmpty(a) && a.Length > MaxArgStringLength) {
                        a = a.Substring(0, MaxArgStringLength) + "...";
                    }
                    args.Add(string.Format("{0}=\"{1}\"", Message.GetArgName(i), a));
                }
            }
            return string.Join(", ", args.ToArray());
        }

        /// <summary>
        /// Handles the DebugReturn call.
        /// </summary>
        /// <param name="Object">
        /// A <see cref="System.MarshalByRefObject"/>
        /// </param>
        /// <param name="Message">
        /// A <see cref="IMethodReturnMessage"/>
        /// </param>
        public override void DebugReturn(System.MarshalByRefObject Object, System.Runtime.Remoting.Messaging.IMethodReturnMessage Message) {
            if (Level == LogLevel.Off || LogManager.IsSuspended) {
                return;
            }
            if (this.ignore(Object, Message.MethodName)) {
                return;
            }
            if (Message.ReturnValue == null) {
                this.WriteFormat(LogLevel.Trace, null, "(Return) {0}.{1} -> Null", Object.GetType().ToString(), Message.MethodName);
                return;
            }
            // A return value of type void is logged without an arrow.
            if (Message.ReturnValue.GetType() == typeof(void)) {
                this.WriteFormat(LogLevel.Trace, null, "(Return) {0}.{1}", Object.GetType().ToString(), Message.MethodName);
                return;
            }
            this.WriteFormat(LogLevel.Trace, null, "(Return) {0}.{1} -> {2}", Object.GetType().ToString(), Message.MethodName, objectToString(Message.ReturnValue));
        }

        private string objectToString(object o) {
            if (o == null) {
                return "null";
            }
            if (o is bool) {
                return ((bool)o).ToString();
            }
            return o.ToString();
        }

        /// <summary>
        /// The types to include.
        /// </summary>
        /// <remarks>
        /// Comma seperated.
        /// </remarks>
        [XmlAttribute]
        public string IncludeTypes {
            get {
                return typesToString(includeTypes);
            }
            set {
                stringToTypes(value, includeTypes);
            }
        }

        /// <summary>
        /// The types to exclude.
        /// </summary>
        /// <remarks>
        /// Comma seperated.
        /// </remarks>
        [XmlAttribute]
        public string ExcludeTypes {
            get {
                return typesToString(excludeTypes);
            }
            set {
                stringToTypes(value, excludeTypes);
            }
        }

        /// <summary>
        /// The methods to exclude.
        /// </summary>
        /// <remarks>
        /// Comma or semi-column seperated.
        /// Wildcards allowed (eg "ExecuteQuery, ExecuteMake*")
        /// </remarks>
        [XmlAttribute]
        public string ExcludeMethods {
            get {
                return string.Join(", ", this.excludeMethods);
            }
            set {
                // Spaces are removed before splitting on commas and semicolons, so "A, B;C" gives
                // three patterns.
                this.excludeMethods = value.Replace(" ", "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private string typesToString(List<Type> types) {
            string[] entries = new string[types.Count];
            for (int i = 0; i < types.Count; i++) {
                entries[i] = types[i].ToString();
            }
            return string.Join(", ", entries);
        }

        private void stringToTypes(string value, List<Type> types) {
            string[] bits = value.Replace(" ", "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            types.Clear();
            for (int i = 0; i < bits.Length; i++) {
                // Type.GetType returns null for a name it cannot resolve, and that name is left
                // out of the list.
                Type type = Type.GetType(bits[i]);
                if (type != null) {
                    types.Add(type);
                }
            }
        }

        /// <summary>
        /// Checks if a message should be ignored according to the call logger settings.
        /// </summary>
        private bool ignore(object Object, string MethodName) {
            if (this.excludeTypes.Count > 0) {
                foreach (Type type in this.excludeTypes) {
                    // A listed type matches itself and its derived classes.
                    if (Object.GetType() == type || Object.GetType().IsSubclassOf(type)) {
                        return true;
                    }
                }
            }
            if (this.excludeMethods.Length > 0 && this.ignoreMethod(MethodName)) {
                return true;
            }
            // When include types are set, a type must be or derive from one of them or it is ignored;
            // exclusions are checked first and take precedence.
            if (this.includeTypes.Count > 0) {
                foreach (Type type in this.includeTypes) {
                    if (Object.GetType() == type || Object.GetType().IsSubclassOf(type)) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if a method name matches an exclude pattern.
        /// </summary>
        private bool ignoreMethod(string MethodName) {
            foreach (string method in this.excludeMethods) {
                int pos = method.IndexOf('*');
                if (pos >= 0) {
                    // Only a prefix up to the first "*" is matched, ignoring case, so
                    // "Execute*Query" behaves like "Execute*".
                    if (MethodName.StartsWith(method.Substring(0, pos), StringComparison.InvariantCultureIgnoreCase)) {
                        return true;
                    }
                }
                else if (MethodName.Equals(method, StringComparison.InvariantCultureIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }
    }
    #endregion

    #region InterceptionProxy
    /// <summary>
    /// The class that intercepts messages and wraps objects.
    /// </summary>
    public class InterceptionProxy : RealProxy {
        /// <summary>
        /// The instance of the object.
        /// </summary>
        public MarshalByRefObject instance;

        /// <summary>
        /// The call method handler.
        /// </summary>
        private CallMessageHandler pre;

        /// <summary>
        /// The return method handler.
        /// </summary>
        private ReturnMessageHandler post;

        /// <summary>
        /// Intercepts a method.
        /// </summary>
        /// <param name="Target">
        /// A <see cref="MarshalByRefObject"/>
        /// </param>
        /// <param name="Pre">
        /// A <see cref="CallMessageHandler"/>
        /// </param>
        /// <param name="Post">
        /// A <see cref="ReturnMessageHandler"/>
        /// </param>
        /// <returns>
        /// A <see cref="MarshalByRefObject"/>
        /// </returns>
        public static MarshalByRefObject Intercept(MarshalByRefObject Target, CallMessageHandler Pre, ReturnMessageHandler Post) {
            if (Target == null) {
                throw new ArgumentNullException("target");
            }
            // With no handlers there is nothing to intercept, so the target is returned unwrapped.
            if (Pre == null && Post == null) {
                return Target;
            }
            InterceptionProxy proxy = new InterceptionProxy(Target, Pre, Post);
            MarshalByRefObject transparentProxy = (MarshalByRefObject)proxy.GetTransparentProxy();
            if (transparentProxy == null) {
                throw new InvalidOperationException(string.Format("Unable to create a proxy for '{0}'", Target.GetType()));
            }
            return transparentProxy;
        }

        private InterceptionProxy(MarshalByRefObject Target, CallMessageHandler Pre, ReturnMessageHandler Post)
            : base(Target.GetType()) {
            this.instance = Target;
            this.pre = Pre;
            this.post = Post;
        }

        /// <summary>
        /// Handles the Invoke method of the real proxy.
        /// </summary>
        /// <param name="msg">
        /// A <see cref="IMessage"/>
        /// </param>
        /// <returns>
        /// A <see cref="IMessage"/>
        /// </returns>
        public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg) {
            System.Runtime.Remoting.Messaging.IMethodCallMessage m = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
            if (this.pre != null) {
                this.pre(this, m);
            }
            // Exceptions thrown by the target come back inside the return message, so the post
            // handler still runs.
            System.Runtime.Remoting.Messaging.IMessage ret = RemotingServices.ExecuteMessage(this.instance, m);
            System.Runtime.Remoting.Messaging.IMethodReturnMessage r = (System.Runtime.Remoting.Messaging.IMethodReturnMessage)ret;
            if (this.post != null) {
                this.post(this, r);
            }
            return ret;
        }
    }
    #endregion
}
