/*
 * Starts a single-instance tray application. Main holds a named mutex for the whole run and exits
 * quietly if another instance already owns it. It then requires a minimum framework release read
 * from the registry before starting the tray message loop. If the release is too low, the user may
 * open a download page, and the program exits either way.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Localization;
using PgBackuperTray;

namespace Bootstrap {
    static class Launcher {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            // Create a named mutex for single instance
            bool createdNew;
            // The mutex stays owned until this using block ends, after Application.Run returns, so
            // any later launch sees createdNew false for the whole session.
            using (Mutex mutex = new Mutex(true, StringTable.SingleInstanceMutexName(), out createdNew)) {
                if (!createdNew) {
                    // Another instance is already running
                    return;
                }

                // Check .NET Framework 4.8 requirement
                if (!CheckFrameworkVersion()) {
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new TrayApplication());
            }
        }

        static bool CheckFrameworkVersion() {
            if (GetInstalledFrameworkRelease() >= 528040) return true;
            if (MessageBox.Show(StringTable.FrameworkRequiredQuestion(), StringTable.FrameworkRequiredCaption(), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes) {
                try {
                    Process.Start(new ProcessStartInfo(StringTable.FrameworkDownloadUrl()) { UseShellExecute = true });
                }
                catch {
                }
            }
            // Returns false even after the download page opens, so Main exits instead of running
            // on an older framework.
            return false;
        }

        static int GetInstalledFrameworkRelease() {
            // Takes the larger value from the 32-bit and 64-bit registry views. For example, 0 in
            // one view and a positive release in the other yields the positive value.
            return Math.Max(Math.Max(0, ReadReleaseValue(Microsoft.Win32.RegistryView.Registry32, StringTable.FrameworkSetupRegistryKey())), ReadReleaseValue(Microsoft.Win32.RegistryView.Registry64, StringTable.FrameworkSetupRegistryKey()));
        }

        static int ReadReleaseValue(Microsoft.Win32.RegistryView view, string subKeyPath) {
            try {
                using (Microsoft.Win32.RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, view)) {
                    using (Microsoft.Win32.RegistryKey key = baseKey.OpenSubKey(subKeyPath)) {
                        if (key == null) return 0;
                        object value = key.GetValue(StringTable.Release());
                        // Missing keys and non-integer values give 0, and any exception while
                        // opening keys is swallowed and also yields 0.
                        if (value is int) return (int)value;
                    }
                }
            } catch { }
            return 0;
        }
    }
}
