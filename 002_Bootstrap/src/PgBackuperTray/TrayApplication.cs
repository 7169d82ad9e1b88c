/*
 * Runs a hidden Windows Forms window whose only visible part is a notification-area icon that
 * shows the state of the PostgreSQLbackupZService service and offers a menu to install, start,
 * stop, restart and remove it. The constructor draws three status icons, builds the menu and
 * creates a shared ServiceController. OnLoad then does the first status read, shows the icon and
 * starts a five-second timer. From then on, UpdateTrayMenu is called by that timer, by
 * right-clicks, through the settings form callback and after each successful action. Service
 * changes run through an elevated command shell, and each handler blocks the UI thread while it
 * waits for that process and, for start and stop, for the target status.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;
using System.IO;
using Localization;

namespace PgBackuperTray
{
    /// <summary>
    /// The form itself stays hidden; it exists to own the tray icon, menu, timer and message loop,
    /// and to keep the process alive when its window would otherwise close.
    /// </summary>
    public class TrayApplication : Form
    {
        /// <summary>
        /// UpdateTrayMenu rewrites this icon's tooltip and image. It starts hidden, and OnLoad
        /// makes it visible only after the first status read.
        /// </summary>
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        /// <summary>
        /// Created once and shared. UpdateTrayMenu calls Refresh before each Status read because
        /// the controller keeps the last value it fetched. WaitForServiceStatus uses its own
        /// controller instead.
        /// </summary>
        private ServiceController serviceController;
        /// <summary>
        /// A single cached settings window, rebuilt only when it has never been made or has been
        /// disposed.
        /// </summary>
        private SettingsForm settingsForm;
        
        /// <summary>
        /// Имя службы PostgreSQLbackupZ
        /// </summary>
        private const string ServiceName = "PostgreSQLbackupZService";
        
        // Icons for different states
        private Icon iconStopped;
        /// <summary>
        /// LoadIcons draws these once, before the tray icon is built, and Dispose releases them.
        /// iconStopped is shown when the service is missing or its status cannot be read.
        /// iconWaiting is shown for any installed state other than Running, including Stopped,
        /// Paused and pending states.
        /// </summary>
        private Icon iconWaiting;
        private Icon iconRunning;
        
        // Refresh timer
        private System.Windows.Forms.Timer refreshTimer;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TrayApplication"/>.
        /// </summary>
        public TrayApplication()
        {
            HideWindow();
            // LoadIcons must run before InitializeTrayIcon, which takes iconStopped as the tray
            // icon's first image; in the reverse order that image would be null.
            LoadIcons();
            InitializeTrayIcon();
        }

        /// <summary>
        /// The form is minimized, kept out of the taskbar and made invisible, so the tray icon is
        /// the only element the user sees.
        /// </summary>
        private void HideWindow()
        {
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            this.Visible = false;
        }

        /// <summary>
        /// Builds the menu with one handler per action, then the NotifyIcon. Its tooltip holds only
        /// the title and version until UpdateTrayMenu appends the status.
        /// </summary>
        private void InitializeTrayIcon()
        {
            // Create context menu
            trayMenu = new ContextMenuStrip();
            trayMenu.Items.Add(StringTable.SettingsMenu(), null, OnSettingsClick);
            trayMenu.Items.Add(StringTable.InstallMenu(), null, OnInstallClick);
            trayMenu.Items.Add(StringTable.StartMenu(), null, OnStartClick);
            trayMenu.Items.Add(StringTable.StopMenu(), null, OnStopClick);
            trayMenu.Items.Add(StringTable.RestartMenu(), null, OnRestartClick);
            trayMenu.Items.Add(StringTable.UninstallMenu(), null, OnUninstallClick);
            trayMenu.Items.Add(StringTable.MenuSeparator());
            trayMenu.Items.Add(StringTable.ExitMenu(), null, OnExitClick);

            // Create tray icon
            trayIcon = new NotifyIcon
            {
                Icon = iconStopped,
                ContextMenuStrip = trayMenu,
                Text = PgBackuperCore.AppInfo.ServiceTitleWithVersion,
                Visible = false // Will be set to true in OnLoad
            };

            // Handle right-click to update menu
            trayIcon.MouseClick += OnTrayIconMouseClick;
            // Handle double-click for quick action
            trayIcon.DoubleClick += OnTrayIconDoubleClick;

            // Initialize service controller
            serviceController = new ServiceController(ServiceName);
        }

        private void OnTrayIconMouseClick(object sender, MouseEventArgs e)
        {
            // Only right-clicks refresh the status, so the tooltip and icon are current as the
            // context menu opens; left-clicks do nothing here.
            if (e.Button == MouseButtons.Right)
            {
                UpdateTrayMenu();
            }
        }

        /// <summary>
        /// Handles double-click on tray icon to open settings
        /// </summary>
        private void OnTrayIconDoubleClick(object sender, EventArgs e)
        {
            OnSettingsClick(sender, e);
        }

        /// <summary>
        /// Leaves the menu items unchanged and rewrites only the tooltip and icon. It first checks
        /// installation against the full service list and returns early if the service is absent.
        /// Otherwise it refreshes the shared controller and maps Running, Stopped and Paused to
        /// their own texts. Any exception, including one from the tooltip length limit, ends in the
        /// catch, which shows the error text with the stopped icon.
        /// </summary>
        private void UpdateTrayMenu()
        {
            try
            {
                if (!IsServiceInstalled())
                {
                    trayIcon.Text = PgBackuperCore.AppInfo.ServiceTitleWithVersion + StringTable.NotInstalledSuffix();
                    // Not installed: the stopped icon is shown, or the system error icon if none
                    // was built, and no status query is made.
                    trayIcon.Icon = iconStopped ?? SystemIcons.Error;
                    return;
                }

                // Refresh discards the cached status so that Status queries the service again;
                // without it, every tick would show the first value read.
                serviceController.Refresh();
                var status = serviceController.Status;

                string statusText;
                switch (status)
                {
                    case ServiceControllerStatus.Running:
                        statusText = StringTable.StatusRunning();
                        break;
                    case ServiceControllerStatus.Stopped:
                        statusText = StringTable.StatusStopped();
                        break;
                    case ServiceControllerStatus.Paused:
                        statusText = StringTable.StatusPaused();
                        break;
                    // Covers StartPending, StopPending, ContinuePending and PausePending.
                    default:
                        statusText = StringTable.StatusChanging();
                        break;
                }

                // NotifyIcon.Text is limited to 63 characters on .NET Framework and throws
                // ArgumentException when longer; that exception lands in the catch below and shows
                // the error text instead.
                trayIcon.Text = string.Format(StringTable.TooltipFormat(), PgBackuperCore.AppInfo.ServiceTitleWithVersion, statusText);

                // Update icon based on status
                if (status == ServiceControllerStatus.Running)
                {
                    // Green triangle = running
                    trayIcon.Icon = iconRunning ?? SystemIcons.Application;
                }
                else
                {
                    // Red square = stopped or other
                    trayIcon.Icon = iconWaiting ?? SystemIcons.Warning;
                }
            }
            catch
            {
                // A failed query says nothing of whether the service is installed.
                trayIcon.Text = string.Format(StringTable.TooltipFormat(), PgBackuperCore.AppInfo.ServiceTitleWithVersion, StringTable.ErrorCaption());
                trayIcon.Icon = iconStopped ?? SystemIcons.Error;
            }
        }
        
        private void OnSettingsClick(object sender, EventArgs e)
        {
            // A closed modeless form is disposed, so IsDisposed triggers a rebuild. Otherwise the
            // same window is reused and brought forward.
            if (settingsForm == null || settingsForm.IsDisposed)
            {
                // UpdateTrayMenu is handed to the settings form as a callback.
                settingsForm = new SettingsForm(UpdateTrayMenu);
            }
            
            settingsForm.Show();
            settingsForm.BringToFront();
            // Restores the window if it was left minimized.
            settingsForm.WindowState = FormWindowState.Normal;
        }
        
        /// <summary>
        /// Checks installation, runs the elevated start command, then blocks for up to 30 seconds
        /// until the service reports Running. If that wait times out, WaitForStatus throws and the
        /// catch shows the start failure message even though the command itself succeeded. A false
        /// result from the command ends the handler without a further message; a cancelled
        /// elevation prompt has already been reported by RunServiceCommandAsAdmin.
        /// </summary>
        private void OnStartClick(object sender, EventArgs e)
        {
            try
            {
                if (!IsServiceInstalled())
                {
                    MessageBox.Show(StringTable.ServiceNotInstalled(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                if (RunServiceCommandAsAdmin(StringTable.StartCommand()))
                {
                    WaitForServiceStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    MessageBox.Show(StringTable.ServiceStarted(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    UpdateTrayMenu();
                }
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(StringTable.StartFailedFormat(), ex.Message);
                MessageBox.Show(errorMessage,
                    StringTable.ErrorCaption(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Refuses if the service already exists. Otherwise it locates the host executable and runs
        /// an elevated service-creation command built from the string table, the program version,
        /// the service name and that path. Only the elevated shell's exit code decides success; its
        /// output is not read. Unlike the other actions, install starts its own process and handles
        /// Win32Exception itself.
        /// </summary>
        private void OnInstallClick(object sender, EventArgs e)
        {
            try
            {
                if (IsServiceInstalled())
                {
                    MessageBox.Show(
                        StringTable.ServiceAlreadyInstalled(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                string binPath = FindServiceExecutable();
                // FindServiceExecutable returns null when none of its candidate paths exists.
                if (string.IsNullOrEmpty(binPath))
                {
                    MessageBox.Show(
                        StringTable.ServiceHostNotFound(),
                        StringTable.ErrorCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }
                
                // The version is joined into the format text before string.Format fills in the
                // service name and executable path.
                string argument = string.Format(StringTable.CreateCommandFormatStart() + PgBackuperCore.AppInfo.Version + StringTable.CreateCommandFormatEnd(), ServiceName, binPath);

                // Start elevated process to create the service
                var psi = new ProcessStartInfo
                {
                    FileName = StringTable.CommandShell(),
                    Arguments = StringTable.ScCommandPrefix() + argument,
                    UseShellExecute = true,
                    Verb = StringTable.RunAsVerb(),
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                // Process.Start can return null when shell execution starts no new process; in
                // that case the handler ends without any message.
                using (var p = Process.Start(psi))
                {
                    if (p != null)
                    {
                        // Blocks the UI thread, refresh timer included, until the elevated shell
                        // exits.
                        p.WaitForExit();
                        if (p.ExitCode == 0)
                        {
                            MessageBox.Show(
                                StringTable.ServiceInstalled(),
                                StringTable.MessageCaption(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);

                            UpdateTrayMenu();
                        }
                        else
                        {
                            MessageBox.Show(
                                StringTable.InstallFailed(),
                                StringTable.ErrorCaption(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception wex)
            {
                // User cancelled UAC or other Win32 error
                if (wex.NativeErrorCode == 1223) // ERROR_CANCELLED
                {
                    MessageBox.Show(StringTable.InstallCancelled(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(string.Format(StringTable.InstallErrorFormat(), wex.Message),
                        StringTable.ErrorCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(StringTable.InstallErrorFormat(), ex.Message),
                    StringTable.ErrorCaption(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Same flow as start, waiting up to 30 seconds for Stopped; a timeout lands in the catch
        /// as a stop failure.
        /// </summary>
        private void OnStopClick(object sender, EventArgs e)
        {
            try
            {
                if (!IsServiceInstalled())
                {
                    MessageBox.Show(StringTable.ServiceNotInstalled(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                if (RunServiceCommandAsAdmin(StringTable.StopCommand()))
                {
                    WaitForServiceStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));

                    MessageBox.Show(StringTable.ServiceStopped(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    UpdateTrayMenu();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(StringTable.StopFailedFormat(), ex.Message),
                    StringTable.ErrorCaption(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Runs stop and start as two separate elevated commands. The stop result only decides
        /// whether to wait for Stopped; the start command is sent regardless. Only the start's
        /// success shows the restarted message and refreshes the tray.
        /// </summary>
        private void OnRestartClick(object sender, EventArgs e)
        {
            try
            {
                if (!IsServiceInstalled())
                {
                    MessageBox.Show(StringTable.ServiceNotInstalled(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // Stop then Start without additional confirmation
                if (RunServiceCommandAsAdmin(StringTable.StopCommand()))
                {
                    WaitForServiceStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }

                if (RunServiceCommandAsAdmin(StringTable.StartCommand()))
                {
                    WaitForServiceStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    MessageBox.Show(StringTable.ServiceRestarted(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    UpdateTrayMenu();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(StringTable.RestartFailedFormat(), ex.Message),
                    StringTable.ErrorCaption(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Asks for confirmation, then runs an elevated stop followed by an elevated delete. The
        /// stop's result is ignored, so a failed or cancelled stop does not keep the delete from
        /// running. Only the delete's exit code decides whether success is shown.
        /// </summary>
        private void OnUninstallClick(object sender, EventArgs e)
        {
            try
            {
                if (!IsServiceInstalled())
                {
                    MessageBox.Show(StringTable.ServiceNotInstalled(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                var result = MessageBox.Show(
                    StringTable.UninstallQuestion(),
                    StringTable.UninstallCaption(),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                // Any answer other than Yes leaves the service untouched.
                if (result == DialogResult.Yes)
                {
                    // First stop the service
                    RunServiceCommandAsAdmin(StringTable.StopCommand());

                    // Then uninstall
                    if (RunServiceCommandAsAdmin(StringTable.DeleteCommand()))
                    {
                        MessageBox.Show(StringTable.ServiceDeleted(),
                            StringTable.MessageCaption(),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);

                        UpdateTrayMenu();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(StringTable.DeleteFailedFormat(), ex.Message),
                    StringTable.ErrorCaption(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        
        private void OnExitClick(object sender, EventArgs e)
        {
            // Application.Exit closes forms with a reason other than UserClosing, so OnFormClosing
            // lets them close and the message loop ends.
            Application.Exit();
        }

        /// <summary>
        /// A close by the user only hides the window, keeping the process and tray icon alive.
        /// Every other close reason, such as Application.Exit or a Windows shutdown, goes through
        /// the base handler.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Minimize to tray instead of closing
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                base.OnFormClosing(e);
            }
        }

        /// <summary>
        /// Releases the tray icon, menu, shared controller, the three drawn icons and the timer.
        /// The null checks matter at least for refreshTimer, which stays null if OnLoad never ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (trayIcon != null)
                    trayIcon.Dispose();

                if (trayMenu != null)
                    trayMenu.Dispose();

                if (serviceController != null)
                    serviceController.Dispose();

                // Дополнительные ресурсы — диспозим, если не null
                if (iconStopped != null)
                    iconStopped.Dispose();
                if (iconWaiting != null)
                    iconWaiting.Dispose();
                if (iconRunning != null)
                    iconRunning.Dispose();

                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Проверяет, установлен ли сервис резервного копирования
        /// </summary>
        /// <returns>True если сервис установлен, иначе false</returns>
        private static bool IsServiceInstalled()
        {
            // Enumerates every installed service and compares names with ordinal, case-sensitive
            // equality. This runs on every refresh tick and before each action.
            var services = ServiceController.GetServices();
            return services.Any(s => s.ServiceName == ServiceName);
        }
        
        /// <summary>
        /// Tries the application's own folder first, then a Release and then a Debug build of the
        /// service project three folders up. GetFullPath resolves the parent-folder segments. The
        /// first path that exists wins, and null means none of them exist.
        /// </summary>
        private static string FindServiceExecutable()
        {
            string currentDir = AppDomain.CurrentDomain.BaseDirectory;
            string[] paths = new[]
            {
                Path.Combine(currentDir, StringTable.ServiceHostExe()),
                Path.GetFullPath(Path.Combine(currentDir, StringTable.ParentFolder(), StringTable.ParentFolder(), StringTable.ParentFolder(), StringTable.ServiceProjectFolder(), StringTable.BinFolder(), StringTable.Release(), StringTable.ServiceHostExe())),
                Path.GetFullPath(Path.Combine(currentDir, StringTable.ParentFolder(), StringTable.ParentFolder(), StringTable.ParentFolder(), StringTable.ServiceProjectFolder(), StringTable.BinFolder(), StringTable.Debug(), StringTable.ServiceHostExe()))
            };

            return paths.FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Runs the elevated command shell with sc arguments built from action and the service
        /// name, waits for it to exit, and reports success only for exit code 0. A null process
        /// counts as failure. A cancelled elevation prompt is reported here and returns false, so
        /// callers treat it like a failed command. Any other Win32Exception is rethrown to the
        /// caller's catch and shown there.
        /// </summary>
        private static bool RunServiceCommandAsAdmin(string action)
        {
            try
            {
                string argument = string.Format(StringTable.ScArgumentsFormat(), action, ServiceName);

                // Use UseShellExecute = true with an elevation verb to request elevation
                var psi = new ProcessStartInfo
                {
                    FileName     = StringTable.CommandShell(),
                    Arguments    = StringTable.ScCommandPrefix() + argument,
                    UseShellExecute = true,
                    Verb         = StringTable.RunAsVerb(),
                    WindowStyle  = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(psi))
                {
                    if (process != null)
                    {
                        process.WaitForExit();
                        return process.ExitCode == 0;
                    }
                    return false;
                }
            }
            catch (System.ComponentModel.Win32Exception w)
            {
                // User cancelled UAC elevation
                if (w.NativeErrorCode == 1223) // ERROR_CANCELLED
                {
                    MessageBox.Show(StringTable.ActionCancelled(),
                        StringTable.MessageCaption(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Uses a fresh controller so the wait does not depend on the shared one's cached status.
        /// WaitForStatus returns once targetStatus is reached. It throws
        /// System.ServiceProcess.TimeoutException when timeout passes, leaving the caller's catch
        /// to report it.
        /// </summary>
        private static void WaitForServiceStatus(ServiceControllerStatus targetStatus, TimeSpan timeout)
        {
            // Create a new ServiceController to monitor status
            using (var sc = new ServiceController(ServiceName))
            {
                sc.WaitForStatus(targetStatus, timeout);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The first status read runs before the icon becomes visible, so the icon never
            // appears with the title-only tooltip; the timer starts last.
            base.OnLoad(e);
            // Set initial menu state
            UpdateTrayMenu();
            // Make tray icon visible now that we are loaded
            trayIcon.Visible = true;
            
            // Start refresh timer for periodic status updates
            StartRefreshTimer();
        }
        
        /// <summary>
        /// Starts a periodic timer to refresh service status and tray icon
        /// </summary>
        private void StartRefreshTimer()
        {
            // This guard keeps a second call from adding a second timer and a second Tick handler.
            if (refreshTimer != null)
                return;
                
            refreshTimer = new System.Windows.Forms.Timer();
            // The Windows Forms timer raises Tick on the UI thread, so a tick never runs in the
            // middle of a menu handler, and no ticks run while a handler is blocking.
            refreshTimer.Interval = 5000; // Refresh every 5 seconds
            refreshTimer.Tick += OnRefreshTimerTick;
            refreshTimer.Start();
        }

        private void LoadIcons()
        {
            // Create icons on first load
            if (iconStopped == null)
                iconStopped = CreateIcon(IconState.Idle);
            
            // Each icon is built only while its field is still null, so a repeated call keeps the
            // existing handles.
            if (iconWaiting == null)
                iconWaiting = CreateIcon(IconState.Error);
            
            if (iconRunning == null)
                iconRunning = CreateIcon(IconState.Running);
        }

        /// <summary>
        /// Builds a 32x32 tray icon for the given state
        /// </summary>
        private static Icon CreateIcon(IconState state)
        {
            // Layers are drawn in order: transparent background, the state shape, then the floppy
            // strips on top. Where the running triangle reaches into the strips' area, the strips
            // cover it. Idle draws only the strips.
            using (var bitmap = new Bitmap(32, 32))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);

                switch (state)
                {
                    case IconState.Error:
                        DrawSquareIcon(g, 32);
                        break;
                    case IconState.Running:
                        DrawTriangleIcon(g, 32);
                        break;
                    case IconState.Idle:
                        break;
                }

                DrawFloppyIcon(g, 32);
                // Icon.FromHandle wraps the HICON that GetHicon creates from the bitmap, and the
                // bitmap is released when the using block ends.
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }

        /// <summary>
        /// Draws two light grey strips in the lower-left corner. With size 32, y = 32 - (4*2 + 2) -
        /// 2 = 20, so the strips sit at x 2 with tops at y 20 and y 26, each 12 by 4. The outline
        /// adds one pixel, so they reach x 14 and y 30, inside the 32-pixel edge.
        /// </summary>
        private static void DrawFloppyIcon(Graphics g, int size)
        {
            // Simple floppy disk design
            int stripWidth = 12;
            int stripHeight = 4;
            int space = 2;
            int x = 2;
            int y = size - (stripHeight * 2 + space) - 2;
            
            using (var brush = new SolidBrush(Color.LightGray))
            using (var pen = new Pen(Color.Gray, 1))
            {
                // Draw two small rectangles (floppy shape)
                g.FillRectangle(brush, x, y, stripWidth, stripHeight);
                g.DrawRectangle(pen, x, y, stripWidth, stripHeight);
                
                g.FillRectangle(brush, x, y + stripHeight + space, stripWidth, stripHeight);
                g.DrawRectangle(pen, x, y + stripHeight + space, stripWidth, stripHeight);
            }
        }

        private static void DrawCircleIcon(Graphics g, int size)
        {
            int diameter = 14;
            int centerX = size / 2 + 4;
            int centerY = size / 2 + 4;
            
            using (var brush = new SolidBrush(Color.LightGray))
            using (var pen = new Pen(Color.Gray, 1))
            {
                // Draw filled circle
                g.FillEllipse(brush, centerX - diameter, centerY - diameter, diameter * 2, diameter * 2);
                g.DrawEllipse(pen, centerX - diameter, centerY - diameter, diameter * 2, diameter * 2);
            }
        }

        /// <summary>
        /// Draws a red square in the upper-right corner. With size 32, leftEdge = 32 - 12 - 4 = 16,
        /// so with its outline it spans x 16 to 28 and y 4 to 16, clear of the floppy strips.
        /// </summary>
        private static void DrawSquareIcon(Graphics g, int size)
        {
            int squareSize = 12;
            int leftEdge = size - squareSize - 4;
            int topEdge = 4;
            
            using (var brush = new SolidBrush(Color.Red))
            using (var pen = new Pen(Color.DarkRed, 1))
            {
                g.FillRectangle(brush, leftEdge, topEdge, squareSize, squareSize);
                g.DrawRectangle(pen, leftEdge, topEdge, squareSize, squareSize);
            }
        }

        /// <summary>
        /// Draws a green filled triangle (▶ play symbol) using GDI+ (32x32)
        /// </summary>
        private static void DrawTriangleIcon(Graphics g, int size)
        {
            // Draw a filled triangle: vertices at (9,6), (9,size-6), (size-6, size/2)
            var pts = new[] { new Point(9, 6), new Point(9, size - 6), new Point(size - 6, size / 2) };
            // With size 32 the points are (9,6), (9,26) and (26,16), giving a right-pointing
            // triangle drawn without an outline.
            using (var brush = new SolidBrush(Color.LimeGreen))
            {
                g.FillPolygon(brush, pts);
            }
        }
        
        /// <summary>
        /// Handles periodic refresh timer tick
        /// </summary>
        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            // Keeps the tooltip and icon current when the service changes outside this program.
            UpdateTrayMenu();
        }

        /// <summary>
        /// Idle draws nothing beyond the floppy strips; Error adds the red square, and Running adds
        /// the green triangle. Error is the state behind iconWaiting.
        /// </summary>
        private enum IconState
        {
            Idle,
            Error,
            Running
        }
    }
}
