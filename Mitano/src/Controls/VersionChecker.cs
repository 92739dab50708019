/*
 * Checks a remote XML list for a newer release of the running program and raises
 * AppNewVersionAvailable when one exists. Ready runs after form initialization and starts the
 * check unless in design mode or without a form. The download and comparison run on a
 * BackgroundWorker thread, and the completion handler raises the event with the matching XML
 * element. Any failure is logged and treated as no update.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.ComponentModel;

using Mitano.Common;


namespace Mitano.Controls
{
    /// <summary>
    /// Carries the program's element from the version list, with a Current attribute added that
    /// holds the running Major.Minor.
    /// </summary>
    public class NewVersionEventArgs : EventArgs
    {
        public XmlElement AppXml { get; set; }

        public NewVersionEventArgs(XmlElement AppXml)
        {
            this.AppXml = AppXml;
        }   
    }

    public class VersionChecker : ComponentOnForm
    {
        private  static Loggers log = LogManager.GetLoggers();

        public event VersionCheckerEvent AppNewVersionAvailable;

        public string Url { get; set; }


        public VersionChecker()
        {
            this.Url = "http://updates.example/downloads/Versions.xml?attredirects=0&d=1";
        }

        public override void Ready()
        {
            if (DesignMode || Form == null)
                return;

            CheckForNewVersion();
        }

        public void CheckForNewVersion()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A null Result means no newer version or an error; with no subscriber, nothing is raised.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result == null)
                return;

            if (AppNewVersionAvailable == null)
                return;

            AppNewVersionAvailable(new NewVersionEventArgs((XmlElement)e.Result));
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            XmlDocument xml = new XmlDocument();

            Assembly thisAsm = Assembly.GetExecutingAssembly();

            e.Result = null;

            try
            {
                xml.Load(Url);

                // appName will be something like Mitano.NotesDomino
                string appName = Path.GetFileNameWithoutExtension(thisAsm.Location);

                // The executable's file name without extension names the child of the Mitano root;
                // if no such element exists, this program is not listed and no event follows.
                XmlElement app = xml.SelectSingleNode(string.Format("/Mitano/{0}", appName)) as XmlElement;
                if (app == null)
                    return;

                // thisVer will be something like 2.17
                double thisVer = thisAsm.GetName().Version.Major + (double)thisAsm.GetName().Version.Minor / 100;

                // since thisVer = 2.17, then want .17 avail, not .17.18
                string avail = app.GetAttribute("Version");
                string[] has = avail.Split('.');

                // Only the first two parts count, with the minor part as hundredths: "2.18.3"
                // gives 2 + 18/100 = 2.18, and "2.5" gives 2.05. A missing Version attribute, or
                // one with no dot, makes parsing throw, and the catch logs it.
                double availVer = int.Parse(has[0]) + double.Parse(has[1]) / 100;

                // Equal versions count as current, so no event is raised.
                if (thisVer >= availVer)
                    return;

                app.SetAttribute("Current", String.Format("{0}.{1}", thisAsm.GetName().Version.Major, thisAsm.GetName().Version.Minor));

                e.Result = app;
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, "Checking Version", ex);
            }
        }
    }
}
