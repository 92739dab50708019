/*
 * Detects whether another copy of the application is already running by claiming a named system
 * mutex, which can be scoped to the current Windows user, and hands control to that copy by
 * broadcasting a window message. IsAlreadyRunning must be called first; it keeps the mutex in a
 * static field so the name stays claimed for the life of the process. SwitchTo then looks for
 * another process with the same executable name whose token belongs to the same user SID before it
 * broadcasts. It reads each process's owner through native token and SID calls.
 */
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System;

namespace Mitano.Common
{
    public static class AppSingleton
    {
        /// <summary>
        /// Holding the Mutex here keeps the named kernel object alive while this process runs, so
        /// later instances see createdNew as false.
        /// </summary>
        static Mutex mutex;

        static public bool IsAlreadyRunning(string Name, bool PerUser)
        {
            bool createdNew;

            var fullName = Name;
            if (PerUser)
                fullName += " " + WindowsIdentity.GetCurrent().Name.Replace('\\', '_');
            mutex = new Mutex(true, fullName, out createdNew);
            
            // Ownership is released at once because only the name's existence is used as the
            // signal, not mutual exclusion.
            if (createdNew)
            {
                mutex.ReleaseMutex();
            }
            return !createdNew;
        }

        static public void SwitchTo(int MessageId)
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            Process process = Process.GetCurrentProcess();

            if (!SwitchToIfSameUser(MessageId, process, user, process.ProcessName))
                SwitchToIfSameUser(MessageId, process, user, process.ProcessName.Replace(".vshost", ""));  //if not found try without vshost

        }

        private static bool SwitchToIfSameUser(int MessageId, Process process, WindowsIdentity user, string processName)
        {
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                // Skips the current process and any process run by another user, so only a
                // same-user instance triggers the broadcast.
                if (process.Id != p.Id && string.Equals(getSid(p), user.User.Value))
                {
                    NativeMethods.PostMessage((IntPtr)0xffff, MessageId, IntPtr.Zero, IntPtr.Zero);   //first param is @HWND_BROADCAST
                    return true;
                }
            }
            return false;
        }

        private static string getSid(Process Process)
        {
            int TOKEN_QUERY = 8;
            IntPtr tokenHandle = IntPtr.Zero;
            string returnValue = "";

            try
            {
                // Any failure, such as an exception from opening another user's process handle,
                // leaves the empty result, so the caller treats that process as not matching.
                if (NativeMethods.OpenProcessToken(Process.Handle, TOKEN_QUERY, ref tokenHandle))
                {
                    returnValue = ProcessTokenToSid(tokenHandle);
                    NativeMethods.CloseHandle(tokenHandle);
                }
            }
            catch { }
            return returnValue;
        }

        private static string ProcessTokenToSid(IntPtr token)
        {
            NativeMethods.TOKEN_USER tokenUser;

            // Fixed 256-byte buffer; if GetTokenInformation reports failure, nothing is read and
            // the empty string is returned.
            const int bufLength = 256;
            IntPtr tu = Marshal.AllocHGlobal(bufLength);
            bool ok = false;
            string returnValue = "";

            try
            {
                int cb = bufLength;
                ok = NativeMethods.GetTokenInformation(token, NativeMethods.TOKEN_INFORMATION_CLASS.TokenUser, tu, cb, ref cb);

                if (ok)
                {
                    tokenUser = (NativeMethods.TOKEN_USER)Marshal.PtrToStructure(tu, typeof(NativeMethods.TOKEN_USER));
                    NativeMethods.ConvertSidToStringSid(tokenUser.User.Sid, ref returnValue);
                }
            }
            catch { }
            finally
            {
                // Freed in finally so the unmanaged buffer is released even when marshalling or
                // SID conversion throws.
                Marshal.FreeHGlobal(tu);
            }
            return returnValue;
        }
    }
}
