using System;
using System.IO;
using System.Threading;
using Mitano.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mitano.Tests
{
    /// <summary>
    /// Gives each test fresh stand-in data (STUB_DATA) and runs syncs to their end.
    /// </summary>
    public abstract class TestData : IDisposable
    {
        protected readonly string Folder;

        protected TestData()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ralrania-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("STUB_DATA", Folder);
            // A new App resets the static encryption provider that calendars decrypt with.
            new App();
        }

        protected void Seed(string File, string Xml)
        {
            System.IO.File.WriteAllText(Path.Combine(Folder, File), Xml);
        }

        protected string Stored(string File)
        {
            return System.IO.File.ReadAllText(Path.Combine(Folder, File));
        }

        /// <summary>A local time a number of hours from now, as the stand-ins' files write it.</summary>
        protected static string At(double Hours)
        {
            return DateTime.Today.AddHours(12 + Hours).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        protected static string Run(Sync Sync)
        {
            int runs = Sync.History.Count;
            Sync.Start();
            for (int i = 0; i < 600 && Sync.History.Count == runs; i++)
            {
                // A window on this thread gets the worker's completion through its message loop.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(Sync.History.Count > runs, "the sync did not complete");
            return Sync.LastSyncMsg;
        }

        protected static CalendarGoogle Google(string Account, string Password)
        {
            return new CalendarGoogle { Account = Account, Password = Password };
        }

        protected static Sync NewSync(CalendarBase Cal1, CalendarBase Cal2, SyncDirection Direction)
        {
            return new Sync { Cal1 = Cal1, Cal2 = Cal2, Direction = Direction };
        }

        public virtual void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
