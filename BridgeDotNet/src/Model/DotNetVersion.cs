/*
 * Probes whether TimeZoneInfo.Local can be read, tracing each step to the shared loggers.
 */
using System;
using BridgeDotNet.Common;

namespace BridgeDotNet.Model {
    public static class DotNetVersion {

        /// <summary>
        /// Fetched once, when the class is first initialized.
        /// </summary>
        private static Loggers log = LogManager.GetLoggers();

        public static bool IsAvailable {
            get {
                try {
                    log.Write(LogLevel.Trace, "DotNetVersion.IsAvailable Checking for .Net 3.5");
                    // Any exception from this probe is caught, and the answer becomes false.
                    TimeZoneInfo t = TimeZoneInfo.Local;
                    log.Write(LogLevel.Trace, "DotNetVersion.IsAvailable Yes");
                    return true;
                }
                catch {
                    log.Write(LogLevel.Trace, "DotNetVersion.IsAvailable No");
                    return false;
                }
            }
        }
    }
}
