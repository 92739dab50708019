/*
 * Holds the configured log destinations and passes each write to every one of them in list order.
 * Wrap puts an InterceptionProxy around an object when a CallLogger is listed, so each call and
 * return on it reaches every logger's DebugCall and DebugReturn. List is a public field so that
 * XmlSerializer can fill it when LogManager loads the configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;

namespace Mitano.Common
{
    public class Loggers : IDisposable
    {
        public List<Logger> List;
        public Loggers()
        {
            List = new List<Logger>();
        }

        // Private version of list always returns a list whether it was deserialized or not
        private List<Logger> getLoggers()
        {
            return List;
        }


        /// <summary>
        /// Returns the object itself when it is already a transparent proxy or when no CallLogger
        /// is in List, so callers must keep using the returned reference. A CallLogger added after
        /// this call has no effect on objects already returned unwrapped.
        /// </summary>
        public MarshalByRefObject Wrap(MarshalByRefObject Object)
        {
            // If we have a proxy already don't proxy it again
            if (RemotingServices.IsTransparentProxy(Object))
                return Object;

            // Only proxy if needed
            bool found = false;
            foreach (Logger logger in List)
            {
                if (logger is CallLogger)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                return Object;

            // Create proxy
            return InterceptionProxy.Intercept(Object, new CallMessageHandler(WritePreMessage), new ReturnMessageHandler(WritePostMessage));
        }

        /// <summary>
        /// sender.instance is the wrapped object and is what each logger reports on. Logger's own
        /// DebugCall and DebugReturn do nothing, so only loggers that override them, such as
        /// CallLogger, write anything.
        /// </summary>
        void WritePreMessage(InterceptionProxy sender, IMethodCallMessage msg)
        {
            foreach (Logger l in List)
                l.DebugCall(sender.instance, msg);
        }
        void WritePostMessage(InterceptionProxy sender, IMethodReturnMessage msg)
        {
            foreach (Logger l in List)
                l.DebugReturn(sender.instance, msg);
        }

        //LEVELS ***************************************************
        public void Write()
        {
            Write(LogLevel.Trace, (Exception)null);
        }

        public void Write(LogLevel Level)
        {
            Write(Level, (Exception)null);
        }

        /// <summary>
        /// Message is null here, so FileLogger's line ends with an empty message before the
        /// exception text.
        /// </summary>
        public void Write(LogLevel Level, Exception Exception)
        {
            foreach (Logger logger in List)
                logger.Write(Level, null, null, Exception);
        }

        public void Write(LogLevel Level, Object Message)
        {
            foreach (Logger logger in List)
                logger.Write(Level, null, Message, null);
        }

        //CATEGORIES ***************************************************
        public void Write(LogCategory Category, Object Message)
        {
            // Category overloads always log at LogLevel.Notice, and FileLogger skips a category
            // that has no bit in common with its Categories.
            foreach (Logger logger in List)
                logger.Write(LogLevel.Notice, Category, Message, null);
        }

        public void Write(LogLevel Level, Object Message, Exception Exception)
        {
            foreach (Logger logger in List)
                logger.Write(Level, null, Message, Exception);
        }
        public void Write(LogCategory Category, Object Message, Exception Exception)
        {
            foreach (Logger logger in List)
                logger.Write(LogLevel.Notice, Category, Message, Exception);
        }

        public void WriteFormat(LogLevel Level, string Format, params object[] Args)
        {
            foreach (Logger logger in List)
                logger.WriteFormat(Level, null, Format, Args);
        }

        public void WriteFormat(LogCategory Category, string Format, params object[] Args)
        {
            foreach (Logger logger in List)
                logger.WriteFormat(LogLevel.Notice, Category, Format, Args);
        }

        /// <summary>
        /// True when any logger's Level is at or above Level, which matches FileLogger's test that
        /// drops a message whose level is above its own.
        /// </summary>
        public bool IncludesLevel(LogLevel Level)
        {
            foreach (Logger logger in List)
                if (logger.Level >= Level)
                    return true;
            return false;
        }

        /// <summary>
        /// Nothing stops a duplicate, and a logger added twice writes each message twice.
        /// </summary>
        public Logger AddLogger(Logger Logger)
        {
            getLoggers().Add(Logger);
            return Logger;
        }

        /// <summary>
        /// Logger.Dispose calls Close, and LogManager calls this at process exit.
        /// </summary>
        public void Dispose()
        {
            foreach (Logger logger in List)
                logger.Dispose();
        }
    }
}
