/*
 * Entry point: logs startup, installs exception and exit handlers, and allows one instance per
 * Windows user. A second launch broadcasts WM_SHOWME so the running instance can respond, then
 * exits without opening a form.
 */
using System;
using System.Windows.Forms;
using Mitano.Common;


namespace Mitano
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// 

        private static Loggers log = LogManager.GetLoggers();

        /// <summary>
        /// RegisterWindowMessage returns the same id in every process for the same string, so both
        /// instances agree on the message value.
        /// </summary>
        public static readonly int WM_SHOWME = NativeMethods.RegisterWindowMessage("RalraNia");
        
        [STAThread]
        static void Main()
        {
            {
                log.Write();

                // Handlers are attached before any form runs so that failures during startup are
                // logged and shown too.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                Application.EnableVisualStyles();
                // Must run before the first window is created, or WinForms throws.
                Application.SetCompatibleTextRenderingDefault(false);

                // The same name string and per-user scope must be kept, or instances would stop
                // detecting each other.
                if (AppSingleton.IsAlreadyRunning("RalraNia", true))
                {
                    AppSingleton.SwitchTo(WM_SHOWME);
                    return;
                }
                Application.Run(new Form1());
            }
        }

        static void Application_ApplicationExit(object sender, EventArgs e)
        {
            log.Write();
        }

        /// <summary>
        /// Catches unhandled exceptions on the WinForms UI thread; they are logged as severe and
        /// shown to the user.
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            log.Write(LogLevel.Severe, e.Exception);
            ExceptionHandler.Show(e.Exception, "ThreadException");
        }

        /// <summary>
        /// ExceptionObject is not always an Exception, so the log receives null for other values
        /// while the handler still gets the raw object.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            log.Write(LogLevel.Severe, e.ExceptionObject as Exception);
            ExceptionHandler.Show(e.ExceptionObject, "AppDomain", "");
        }
    }
}
