using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;

namespace Mitano.Common
{
    /// <summary>
    /// Logs all method calls and method return calls from any objects referenced by an
    /// InterceptionProxy. The Loggers class can manage InterceptionProxies for classes
    /// depending on the level of detail needed on the logging.
    /// This makes it possible to log arguments and runtime-transients to methods of classes
    /// that are not written to support this from the start.
    /// </summary>
    public class CallLogger : FileLogger
    {
        /// <summary>
        /// An empty include list means every type is traced unless excluded.
        /// </summary>
        private List<System.Type> includeTypes;

        /// <summary>Determines the maximum length of Arguments returned from method calls.
        /// Use this property to control logging if variables are returned.</summary>
        [DefaultValue(100)]
        [XmlAttribute]
        public int MaxArgStringLength { get; set; }

        /// <summary>Constructs a file logger with a filename set in config.</summary>
        public CallLogger()
        {
            // Calls are written at Trace, so with the default Notice level they are filtered out
            // in Write until Level is raised to Trace.
            Level = LogLevel.Notice;
            includeTypes = new System.Collections.Generic.List<Type>();
            excludeTypes = new System.Collections.Generic.List<Type>();
            excludeMethods=new string[0];
            // Overwrites the trace file on each run by default, unlike FileLogger.
            Append = false;
            MaxArgStringLength = 100;
        }
        
        /// <summary>Constructs a Calllogger. Specify filename, plus
        /// use Level to specify what to log.</summary>
        /// <param name="Filename">The filename of the log file.</param>
        public CallLogger(string Filename)
            : this()
        {
            LogFile = Filename;
        }

        #region Log calls and arguments

        public override void DebugCall(MarshalByRefObject Object, IMethodCallMessage Message)
        {
            if (Level==LogLevel.Off||LogManager.IsSuspended)
                return;
            if (ignore(Object, Message.MethodName))
                return;
            WriteFormat(LogLevel.Trace, null, "(Call  ) {0}.{1}({2})",
                Object.GetType().ToString(), Message.MethodName, debugArgs(Message));
        }

        private string debugArgs(IMethodCallMessage Message)
        {
            if (Message.ArgCount == 0)
                return "";
            List<string> l = new List<string>();
            for (int i = 0; i < Message.ArgCount; i++)
            {
                object o=Message.GetArg(i);
                if (o==null)
                    l.Add(string.Format("{0}=Null", Message.GetArgName(i)));
                else
                {
                    string s = Message.GetArg(i).ToString();
                    // Long argument text is cut to MaxArgStringLength chars plus "..."; zero or
                    // less keeps it whole.
                    if (MaxArgStringLength > 0 && !string.IsNullOrEmpty(s) && s.Length > MaxArgStringLength)
                        s = s.Substring(0, MaxArgStringLength) + "...";
                    l.Add(string.Format("{0}=\"{1}\"", Message.GetArgName(i), s));
                }
            }
            return string.Join(", ", l.ToArray());
        }

        public override void DebugReturn(MarshalByRefObject Object, IMethodReturnMessage Message)
        {
            if (Level == LogLevel.Off || LogManager.IsSuspended)
                return;
            if (ignore(Object, Message.MethodName))
                return;
            if (Message.ReturnValue == null)
            {
                WriteFormat(LogLevel.Trace, null, "(Return) {0}.{1} -> Null",
                    Object.GetType().ToString(), Message.MethodName);
            }
            else if (Message.ReturnValue.GetType() == typeof(void))
            {
                WriteFormat(LogLevel.Trace, null, "(Return) {0}.{1}",
                    Object.GetType().ToString(), Message.MethodName);
            }
            else
            {
                WriteFormat(LogLevel.Trace, null, "(Return) {0}.{1} -> {2}",
                    Object.GetType().ToString(), Message.MethodName,
                    objectToString(Message.ReturnValue));
            }
        }
        
        // To display boolean values better
        private string objectToString(object o)
        {
            if (o == null)
                return "null";
            if (o is bool)
                return ((bool)o).ToString();
            return o.ToString();
        }
        #endregion

        #region Determine call Types, exclude methods
        /// <summary>Comma delimited list of class types to log.
        /// Logs call and return from given types that is allowed by include/exclude.
        /// Leave blank for no specific logging for given type.
        /// Leave blank together with exclude to log everything for specific type.</summary>
        [ XmlAttribute ]
        public string IncludeTypes
        {
            get { return typesToString(includeTypes); }
            set { stringToTypes(value,includeTypes); }
        }

        private List<System.Type> excludeTypes;
        /// <summary>Comma delimited list of class types that should not be logged.
        /// Takes precedence before include.</summary>
        [XmlAttribute]
        public string ExcludeTypes
        {
            get { return typesToString(excludeTypes); }
            set { stringToTypes(value, excludeTypes); }
        }

        private string[] excludeMethods;
        /// <summary>Comma delimted list of method names that should not be logged on each object.
        /// * allowed at end to exclude multiple methods. Exclude Thread*,Finalize</summary>
        [XmlAttribute]
        public string ExcludeMethods
        {
            get { return string.Join(", ", excludeMethods); }
            // Spaces are removed and both commas and semicolons separate entries, so "Thread*;
            // Finalize" gives two patterns.
            set { excludeMethods = value.Replace(" ", "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        private string typesToString(List<System.Type> types)
        {
            string[] v = new string[types.Count];
            for (int i = 0; i < types.Count; i++)
                v[i] = types[i].ToString();
            return string.Join(", ", v);
        }
        private void stringToTypes(string value,List<System.Type> types)
        {
            string[] v = value.Replace(" ", "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            types.Clear();
            for (int i = 0; i < v.Length; i++)
            {
                // Type.GetType gives null for a name it cannot resolve, and that name is left out.
                Type t=System.Type.GetType(v[i]);
                if (t != null)
                    types.Add(t);
            }
        }

        /// <summary>
        /// Order matters: excluded types win, then excluded methods, then the include list.
        /// </summary>
        private bool ignore(object Object, string MethodName)
        {
            if (excludeTypes.Count > 0)
            {
                foreach (System.Type st in excludeTypes)
                    if (Object.GetType() == st || Object.GetType().IsSubclassOf(st))
                        return true;
            }
            if (excludeMethods.Length > 0 && ignoreMethod(MethodName))
                return true;
            if(includeTypes.Count > 0)
            {
                foreach (System.Type st in includeTypes)
                    if (Object.GetType() == st || Object.GetType().IsSubclassOf(st))
                        return false;
                return true;
            }
            return false;
        }
        private bool ignoreMethod(string MethodName)
        {
            foreach (string s in excludeMethods)
            {
                // Only the text before "*" is compared, case-insensitively, as a prefix; anything
                // after it is ignored.
                int i = s.IndexOf('*');
                if (i >= 0)
                {
                    if (MethodName.StartsWith(s.Substring(0, i), StringComparison.InvariantCultureIgnoreCase))
                        return true;
                    else
                        continue;
                }
                else if (MethodName.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion
    }
}
