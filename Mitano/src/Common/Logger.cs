using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;
using System.IO;

namespace Mitano.Common
{
    /// <summary>
    /// Extends the possible values for Level to categories for better filtering.
    /// A logger can be configured to ignore certain categories.
    /// </summary>
    /// <remarks>
    /// Categoties work as bit flags meaning a message can have multiple flags,
    /// and a logger can be set to any combination of flags.
    /// <seealso cref="FileLogger.Categories" />
    /// </remarks>
    public class LogCategory
    {
        /// <summary>No categories assigned.</summary>
        public const int None = 0;

        public int Category { get; set; }

        public LogCategory() { }
        public LogCategory(int Category)
        {
            this.Category = Category;
        }

        /// <summary>
        /// Always returns "None", whatever value is passed.
        /// </summary>
        public static string ToString(int Category)
        {
            return "None";
        }

        public static LogCategory Value(int Category)
        {
            return new LogCategory(Category);
        }
    }

    /// <summary>
    /// Abstract base class representing a log destination. Used by Loggers.
    /// </summary>
    /// <remarks>
    /// Create own implementations of this class for different log destinations.
    /// If you need to remote loggers seperatly you can serialize them into config
    /// files, hence the attributes.
    /// </remarks>
    [XmlInclude(typeof(FileLogger))]
    [XmlInclude(typeof(CallLogger)) ]
    public abstract class Logger : IDisposable
    {
        public abstract void Write(LogLevel Level, LogCategory Category, Object Message, Exception Exception);
        public abstract void WriteFormat(LogLevel Level, LogCategory Category, String Format, params object[] Args);

        /// <summary>
        /// No-op by default; only loggers that trace calls override these.
        /// </summary>
        public virtual void DebugCall(MarshalByRefObject Object, IMethodCallMessage Message) { }
        public virtual void DebugReturn(MarshalByRefObject Object, IMethodReturnMessage Message) { }

        public virtual void Close() { }

        /// <summary>Determines which log level messages will be logged.</summary>
        /// <remarks>The value None means that all messages will be ignored.</remarks>
        [XmlAttribute]
        public LogLevel Level { get; set; }

        /// <summary>Determines which log categories messages will be logged.
        /// If categories are set, messages without category or within at least one
        /// of the selected categories will be logged.</summary>
        /// <remarks>Set to 0 to ignore categories.</remarks>
        [XmlAttribute]
        public int Categories { get; set; }

        /// <summary>
        /// Dispose only calls Close, so subclasses put their cleanup in Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Represents a central point for loggers. Contains a static instance of
    /// this class that contains logging configuration. 
    /// </summary>
    public static class LogManager
    {
        static private int suspendCount = 0;
        static private object suspendLock = new object();
        static private object loadLock = new object();

        private static Loggers loggers;

        /// <summary>
        /// Returns the lgging configuration. It's a combination of all loggers
        /// in LogManager.Loggers
        /// </summary>
        public static Loggers GetLoggers()
        {
            // The configuration is loaded once, on first use, under a lock so two threads arriving
            // together share it; later calls return the same instance until Load replaces it.
            lock (loadLock)
            {
                if (loggers == null)
                {
                    // Loggers.xml is looked for beside the calling assembly, so which folder is read
                    // depends on who calls first.
                    string Loggersconfig = System.IO.Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + "\\Loggers.xml";
                    if (System.IO.File.Exists(Loggersconfig))
                        Load(Loggersconfig);
                    else
                        loggers = new Loggers();

                    // Hooked only when loggers is first created, so the exit handler is added once per
                    // load from null.
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
                }
                return loggers;
            }
        }

        // Close logs at exit
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            if (loggers != null)
                loggers.Dispose();
        }

        /// <summary>Saves all the Loggers to an Xml file.</summary>
        /// <param name="Filename">The filename of the file in which to store the loggers.</param>
        public static void Save(string Filename)
        {
            using (StreamWriter w = new StreamWriter(Filename))
            {
                XmlSerializer s = new XmlSerializer(typeof(Loggers));
                s.Serialize(w, loggers);
                w.Close();
            }
        }

        /// <summary>Loads all loggers from an Xml file.</summary>
        /// <param name="Filename">The filename of the file to be parsed.</param>
        public static void Load(string Filename)
        {
            // On a read or parse failure loggers falls back to an empty set, so callers never see
            // an exception or a null from here.
            loggers = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Loggers));
                using (StreamReader r = new StreamReader(Filename))
                {
                    loggers = (Loggers)serializer.Deserialize(r);
                    r.Close();
                }
            }
            catch
            {
                // ignore any errors if not existing or invalid syntax 
                loggers = new Loggers();
            }
        }

        /// <summary>Suspend file logging to avoid access exceptions on log file.</summary>
        /// <remarks>This can typically occur when multiple logging programs are running.</remarks>
        public static void Suspend()
        {
            // Suspend and Resume nest: each Suspend needs its own Resume before logging starts
            // again.
            lock (suspendLock)
            {
                suspendCount++;
            }
        }
        public static void Resume()
        {
            lock (suspendLock)
            {
                // Extra Resume calls are ignored, so the count never goes below zero.
                if (suspendCount > 0)
                    suspendCount--;
            }
        }

        public static bool IsSuspended
        {
            get
            {
                lock (suspendLock)
                {
                    return (suspendCount > 0);
                }
            }
        }
    }

}
