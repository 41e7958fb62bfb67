/*
 * Lets the current thread impersonate a user token and later revert to its own identity. A zero
 * return from either Win32 call becomes a Win32Exception. SetLastError = true on both imports lets
 * Marshal.GetLastWin32Error read the failure code.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ElreVan.Policy.Utilities
{
    public class AdvApi32

    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RevertToSelf();

        public static void ImpersonateUser(IntPtr token)
        {
            if (ImpersonateLoggedOnUser(token) == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static void RevertImpersonation()
        {
            if (RevertToSelf() == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

    }
}
