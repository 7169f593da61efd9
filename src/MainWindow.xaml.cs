/*
 * Hosts the caption overlay. The constructor builds a MainViewModel from the session and sets it
 * as DataContext, then turns its size, remaining-minutes and sign-out signals into window
 * behavior. Global shortcuts are registered once the native handle exists. A window message hook
 * sends them to view-model commands, the lock toggle or the history window. Shared flags guard
 * closing and signing out so that every entry point backs off while either is in progress.
 * Sign-out hides this window behind a login dialog and, on success, replaces it with a fresh
 * MainWindow.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MineTec.com.Models;
using MineTec.com.Services;
using MineTec.com.View;
using MineTec.Localization;
using MineTec.Services;
using MineTec.ViewModels;

namespace MineTec
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set for the whole sign-out sequence and cleared only if that sequence fails before the
        /// old view model is disposed. While set, it blocks closing, hotkeys, settings, history and
        /// the minutes prompt.
        /// </summary>
        private bool _isLoggingOut;
        /// <summary>
        /// Set when the first Closing is intercepted and never cleared, because that path always
        /// ends in Close.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// Lets OnClosing pass a close through. It is set just before each programmatic Close so
        /// the cancel-and-dispose path does not run twice.
        /// </summary>
        private bool _closeApproved;
        /// <summary>
        /// Set by Closed; awaited or deferred work checks it before touching the window.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// Gives one prompt per run-out: it is cleared whenever minutes rise above zero, so a
        /// top-up followed by a new run-out prompts again.
        /// </summary>
        private bool _minutesExhaustedNotified;
        /// <summary>
        /// Non-null only while the modal out-of-minutes prompt is open.
        /// </summary>
        private OutOfMinutesWindow? _outOfMinutesWindow;
        private SettingsWindow? _settingsWindow;
        private HwndSource? _hwndSource;
        /// <summary>
        /// True while locked; hovering then leaves the toolbar hidden.
        /// </summary>
        private bool _locked;
        private HistoryWindow? _historyWindow;
        /// <summary>
        /// Holds only the shortcuts the OS accepted. Unregistering uses it, and SetLocked uses it
        /// to refuse locking when the lock shortcut is missing.
        /// </summary>
        private readonly HashSet<Hotkey> _registeredHotkeys = new();

        // Global shortcuts: Ctrl+Alt with F1, F2, F3, F5, F6.
        private static readonly (Hotkey Kind, uint Vk)[] Hotkeys =
        {
            (Hotkey.Listen, 0x70),
            (Hotkey.Speak, 0x71),
            (Hotkey.Stop, 0x72),
            (Hotkey.Lock, 0x74),
            (Hotkey.History, 0x75),
        };

        /// <summary>
        /// The values double as hotkey ids; HotkeyHook casts wParam back to this enum.
        /// </summary>
        private enum Hotkey
        {
            Listen = 1,
            Speak = 2,
            Stop = 3,
            Lock = 4,
            History = 5,
        }

        public MainWindow(AuthSession authSession)
        {
            InitializeComponent();
            ArgumentNullException.ThrowIfNull(authSession);
            // A blank or whitespace token counts as signed out: the login button is shown, the
            // logout item hidden, and no update check runs on load.
            var loggedIn = !string.IsNullOrWhiteSpace(authSession.SessionToken);
            LoginButton.Visibility = loggedIn ? Visibility.Collapsed : Visibility.Visible;
            LogoutMenuItem.Visibility = loggedIn ? Visibility.Visible : Visibility.Collapsed;

            var vm = new ViewModels.MainViewModel(authSession);
            DataContext = vm;
            BuildLanguageMenu(vm);
            // The view model does not await this async handler; SignOutAsync does its own guarding
            // and error handling.
            vm.SignOutRequired += async message => await SignOutAsync(message);
            vm.VirtualCableRequired += () =>
            {
                if (MessageBox.Show(this, Loc.T("Cable_Prompt"), Loc.T("Cable_PromptTitle"),
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    vm.InstallVirtualCableCommand.Execute(null);
            };

            // Size is taken from the view model once loaded. The minutes check is queued because
            // it can open a modal dialog.
            Loaded += (_, _) =>
            {
                Width = vm.WindowWidth;
                Height = vm.WindowHeight;
                QueueMinutesWarning();
                if (loggedIn) _ = CheckForUpdateAsync(vm);
            };
            // Hotkeys need the native window handle, which exists only from SourceInitialized on.
            SourceInitialized += (_, _) => RegisterHotkeys();

            vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.WindowWidth)) Width = vm.WindowWidth;
                if (e.PropertyName == nameof(MainViewModel.WindowHeight)) Height = vm.WindowHeight;
                // Every change to remaining minutes re-queues the check, which can either reset
                // the prompt or raise it.
                if (e.PropertyName == nameof(MainViewModel.RemainingMinutes)) QueueMinutesWarning();
            };

            Closing += OnClosing;
            // Normal closes release hotkeys here. SignOutAsync releases them earlier, before the
            // replacement window registers the same combinations.
            Closed += (_, _) => { _isClosed = true; UnregisterHotkeys(); };
            // A left-button press that reaches the window starts a drag move.
            MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        /// <summary>
        /// Closes in two phases. The first Closing is cancelled, child windows are closed and the
        /// view model is disposed asynchronously; then Close runs again with _closeApproved set so
        /// it goes through. Repeat requests during disposal or sign-out are cancelled and ignored.
        /// </summary>
        private async void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_closeApproved) return;
            e.Cancel = true;
            if (_isClosing || _isLoggingOut) return;
            _isClosing = true;
            _outOfMinutesWindow?.Close();
            _historyWindow?.Close();

            try
            {
                // A dispose failure still ends in closing; the user only gets a warning that
                // stopping could not be confirmed.
                if (DataContext is MainViewModel vm) await vm.DisposeAsync();
            }
            catch
            {
                MessageBox.Show(this, Loc.T("Main_StopUnconfirmed"), Loc.T("Main_StopUnconfirmedTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                _closeApproved = true;
                Close();
            }
        }

        private void BuildLanguageMenu(ViewModels.MainViewModel vm)
        {
            foreach (var language in Loc.Languages)
            {
                // Tag carries the language code that SyncChecks compares with the active language.
                var item = new MenuItem { Header = language.Name, IsCheckable = true, Tag = language.Code };
                item.Click += (_, _) =>
                {
                    vm.UiLanguage = language.Code;
                    // Save failures are ignored; the selected language stays set on the view
                    // model.
                    try { vm.SaveSettings(); } catch { }
                };
                LanguageMenu.Items.Add(item);
            }

            void SyncChecks()
            {
                foreach (var item in LanguageMenu.Items.OfType<MenuItem>())
                    item.IsChecked = (string?)item.Tag == Loc.Instance.Language;
            }
            SyncChecks();
            // Check marks follow any Loc change, whatever caused it, so only the active language
            // stays checked.
            System.ComponentModel.PropertyChangedEventHandler onLocChanged = (_, _) => SyncChecks();
            Loc.Instance.PropertyChanged += onLocChanged;
            Closed += (_, _) => Loc.Instance.PropertyChanged -= onLocChanged;
        }

        private void QueueMinutesWarning()
        {
            // Deferred through the dispatcher so ShowDialog never starts inside Loaded or a
            // PropertyChanged callback. It is skipped once the dispatcher is shutting down.
            if (!Dispatcher.HasShutdownStarted) Dispatcher.BeginInvoke((Action)CheckMinutesWarning);
        }

        private void CheckMinutesWarning()
        {
            // Returns early unless the window is loaded, visible, not closing and not signing out,
            // and the remaining minutes parse as an invariant-culture number. An unparsable value
            // neither resets nor raises the prompt.
            if (_isClosed || _isClosing || _isLoggingOut || !IsLoaded || !IsVisible ||
                DataContext is not MainViewModel vm ||
                !decimal.TryParse(vm.RemainingMinutes,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var remaining)) return;

            // Example: 12.5 resets the flag. Then 0 or -3 shows the prompt once, and it shows
            // again only after a positive value has reset it.
            if (remaining > 0m)
            {
                _minutesExhaustedNotified = false;
                return;
            }
            if (_minutesExhaustedNotified) return;

            _minutesExhaustedNotified = true;
            // The flag is set even when a prompt is already open, so that open prompt counts as
            // this run-out's notice.
            if (_outOfMinutesWindow is not null) return;
            var prompt = new OutOfMinutesWindow { Owner = this };
            _outOfMinutesWindow = prompt;
            try
            {
                // The guards are checked again because closing or sign-out may have started while
                // the modal prompt was open. Closing the prompt from there makes ShowDialog return
                // false.
                if (prompt.ShowDialog() == true && !_isClosed && !_isClosing && !_isLoggingOut)
                    BuyMinutes_Click(this, new RoutedEventArgs());
            }
            finally
            {
                // Cleared even if the dialog throws, so a later run-out can open a new prompt.
                _outOfMinutesWindow = null;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer down; that exception is ignored.
            try { DragMove(); }
            catch { }
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // On a normal click, opens the button's context menu directly below the button.
            if (sender is Button button && button.ContextMenu is not null)
            {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
            }
        }

        private void Guide_Click(object sender, RoutedEventArgs e) => new GuideWindow { Owner = this }.ShowDialog();

        private void ListenSettings_Click(object sender, RoutedEventArgs e) => ShowSettings(SettingsPage.Listen);
        private void SpeakSettings_Click(object sender, RoutedEventArgs e) => ShowSettings(SettingsPage.Speak);

        private void ShowSettings(SettingsPage page)
        {
            if (_isClosing || _isLoggingOut) return;
            // Only one settings window exists at a time. The same page is reactivated; a different
            // page replaces the open window.
            if (_settingsWindow is { } existing)
            {
                if (existing.Page == page) { existing.Activate(); return; }
                existing.Close();
            }
            (DataContext as MainViewModel)?.RefreshLanguageOrder();
            var window = new SettingsWindow(page) { Owner = this, DataContext = DataContext };
            // Clears the field only while it still points at this window, so an older window's
            // Closed cannot drop a newer one.
            window.Closed += (_, _) => { if (_settingsWindow == window) _settingsWindow = null; };
            _settingsWindow = window;
            window.Show();
        }

        private void BuyMinutes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the purchase page in the default browser through the shell and disposes
                // any returned Process at once.
                Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://www.captions.example/live-transcribe/",
                    UseShellExecute = true,
                    Verb = "open",
                })?.Dispose();
            }
            catch
            {
                MessageBox.Show(this, Loc.T("Site_OpenFailed"), Loc.T("Site_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OpenLogFolder_Click(object sender, RoutedEventArgs e)
        {
            // path and operation record progress so the error message names the failed step and,
            // if it was found, the folder.
            string? path = null;
            var operation = Loc.T("Logs_Op_Locate");
            try
            {
                path = CaptionFileLogger.GetDefaultRootDirectory();
                operation = Loc.T("Logs_Op_Create");
                Directory.CreateDirectory(path);
                operation = Loc.T("Logs_Op_Open");
                Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true, Verb = "open" })?.Dispose();
            }
            catch (Exception ex)
            {
                // Counts as denied: the two security exceptions, or a Win32 error with native code
                // 5. Otherwise a null path means the folder could not even be located.
                var denied = ex is UnauthorizedAccessException or System.Security.SecurityException
                    || (ex is System.ComponentModel.Win32Exception { NativeErrorCode: 5 });
                var guidance = denied ? Loc.T("Logs_Denied")
                    : path is null ? Loc.T("Logs_NoProfile") : Loc.T("Logs_TryPath");
                MessageBox.Show(this,
                    Loc.T("Logs_Error", operation, path ?? Loc.T("Logs_Unavailable"), guidance, ex.GetType().Name, ex.Message),
                    Loc.T("Logs_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            var login = new LoginWindow { Owner = this };
            // Shows a confirmation only when the dialog returns true and carries a session.
            if (login.ShowDialog() == true && login.AuthenticatedSession is not null)
                MessageBox.Show(this, Loc.T("Login_Succeeded"), Loc.T("Login_SucceededTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void Minimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // A locked overlay keeps its toolbar hidden, and MouseLeave hides it in every case.
            if (!_locked) Toolbar.Opacity = 1;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            Toolbar.Opacity = 0;
        }

        /// <summary>
        /// A user-started sign-out begins only after the confirmation dialog returns true.
        /// </summary>
        private async void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isLoggingOut || _isClosing) return;
            var confirm = new LogoutWindow { Owner = this };
            if (confirm.ShowDialog() != true) return;
            await SignOutAsync(null);
        }

        /// <summary>
        /// Stops capture, revokes and clears the stored session, disposes the view model, then
        /// shows a login dialog while this window is hidden. A new sign-in opens a fresh MainWindow
        /// and closes this one; cancelling shuts the app down. A non-null loginMessage is passed to
        /// the login window.
        /// </summary>
        private async Task SignOutAsync(string? loginMessage)
        {
            if (_isLoggingOut || _isClosing) return;
            _isLoggingOut = true;
            _settingsWindow?.Close();
            _historyWindow?.Close();
            // After the old view model is disposed this window cannot resume, so later failures
            // end the app instead of restoring it.
            var oldViewModelDisposed = false;

            try
            {
                if (DataContext is MainViewModel vm) await vm.StopAsync();

                // The session revoked is the one read from the store, not the constructor's.
                var currentSession = AuthSessionStore.Load();
                if (currentSession is not null)
                {
                    // A failed logout call aborts a user-started sign-out. When loginMessage is
                    // set it is swallowed and the sign-out continues.
                    try { await new AuthService().LogoutAsync(currentSession); }
                    catch when (loginMessage is not null) { }
                }
                AuthSessionStore.Clear();

                if (DataContext is MainViewModel oldVm)
                {
                    oldViewModelDisposed = true;
                    await oldVm.DisposeAsync();
                }

                // Keeps the app alive while this window is hidden and the login dialog becomes
                // MainWindow.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                var login = new LoginWindow(loginMessage);
                Application.Current.MainWindow = login;
                Hide();

                if (login.ShowDialog() == true && login.AuthenticatedSession is not null)
                {
                    // Released before the new window registers, because a key combination can be
                    // registered by only one window at a time.
                    UnregisterHotkeys();
                    var next = new MainWindow(login.AuthenticatedSession);
                    Application.Current.MainWindow = next;
                    // Restores normal shutdown once the new window is main; this window then
                    // closes past OnClosing.
                    Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    next.Show();
                    _closeApproved = true;
                    Close();
                }
                else
                {
                    _closeApproved = true;
                    Close();
                    Application.Current.Shutdown();
                }
            }
            catch
            {
                if (oldViewModelDisposed)
                {
                    MessageBox.Show(Loc.T("Logout_ReopenFailed"),
                        Loc.T("Logout_ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                    _closeApproved = true;
                    Close();
                    Application.Current.Shutdown();
                    return;
                }

                // The failure came before disposal, so the old view model is still in place and
                // the window is shown again.
                _isLoggingOut = false;
                Show();
                MessageBox.Show(this, Loc.T("Logout_Failed"), Loc.T("Logout_ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each key may fail on its own. Only accepted keys are recorded, and SetLocked depends on
        /// that record.
        /// </summary>
        private void RegisterHotkeys()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            _hwndSource = HwndSource.FromHwnd(hwnd);
            _hwndSource?.AddHook(HotkeyHook);
            const uint modifiers = 0x0001 | 0x0002 | 0x4000;   // Alt + Ctrl, no auto-repeat
            foreach (var (kind, vk) in Hotkeys)
                if (NativeInput.RegisterHotKey(hwnd, (int)kind, modifiers, vk))
                    _registeredHotkeys.Add(kind);
        }

        private void UnregisterHotkeys()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            foreach (var key in _registeredHotkeys) NativeInput.UnregisterHotKey(hwnd, (int)key);
            _registeredHotkeys.Clear();
            _hwndSource?.RemoveHook(HotkeyHook);
            _hwndSource = null;
        }

        private IntPtr HotkeyHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Other messages, and hotkeys that arrive while closing or signing out, are left
            // unhandled.
            if (msg != NativeInput.WmHotKey || _isClosing || _isLoggingOut || DataContext is not MainViewModel vm)
                return IntPtr.Zero;

            // Every WM_HOTKEY is marked handled, including unknown ids, which the switch ignores.
            handled = true;
            switch ((Hotkey)wParam.ToInt32())
            {
                case Hotkey.Listen:  vm.ToggleListenCommand.Execute(null); break;
                case Hotkey.Speak:   vm.ToggleSpeakCommand.Execute(null); break;
                case Hotkey.Stop:    vm.StopCommand.Execute(null); break;
                case Hotkey.Lock:    SetLocked(!_locked); break;
                case Hotkey.History: ShowHistory(); break;
            }
            return IntPtr.Zero;
        }

        private void Shortcuts_Click(object sender, RoutedEventArgs e)
            => MessageBox.Show(this, Loc.T("Keys_List"), Loc.T("Menu_Shortcuts").Replace("_", ""), MessageBoxButton.OK, MessageBoxImage.Information);

        /// <summary>
        /// The menu item toggles its own check first, and SetLocked may reset it.
        /// </summary>
        private void Lock_Click(object sender, RoutedEventArgs e) => SetLocked(LockMenuItem.IsChecked);

        private void SetLocked(bool locked)
        {
            // Locking without the unlock shortcut would leave no way back.
            if (locked && !_registeredHotkeys.Contains(Hotkey.Lock))
            {
                LockMenuItem.IsChecked = false;
                MessageBox.Show(this, Loc.T("Lock_NoShortcut"),
                    Loc.T("Menu_Lock"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            _locked = locked;
            LockMenuItem.IsChecked = locked;
            NativeInput.SetClickThrough(new WindowInteropHelper(this).Handle, locked);
            // Resizing is disabled while locked and the toolbar is hidden; the status line reports
            // the new state.
            ResizeMode = locked ? ResizeMode.NoResize : ResizeMode.CanResizeWithGrip;
            Toolbar.Opacity = 0;
            if (DataContext is MainViewModel vm) vm.Status = Loc.T(locked ? "St_Locked" : "St_Unlocked");
        }

        private void History_Click(object sender, RoutedEventArgs e) => ShowHistory();

        private void ShowHistory()
        {
            // Only one history window exists: an open one is restored from minimized and brought
            // forward instead of opening a second.
            if (_isClosing || _isLoggingOut || DataContext is not MainViewModel vm) return;
            if (_historyWindow is { } existing)
            {
                if (existing.WindowState == WindowState.Minimized) existing.WindowState = WindowState.Normal;
                existing.Activate();
                return;
            }
            var window = new HistoryWindow(vm) { Owner = this };
            window.Closed += (_, _) => { if (_historyWindow == window) _historyWindow = null; };
            _historyWindow = window;
            window.Show();
        }

        /// <summary>
        /// Only mandatory updates prompt after load; optional ones are offered through
        /// Update_Click.
        /// </summary>
        private async Task CheckForUpdateAsync(MainViewModel vm)
        {
            var update = await vm.CheckForUpdateAsync();
            // The check is awaited, so the window may have closed or begun signing out in the
            // meantime.
            if (update is null || _isClosed || _isClosing || _isLoggingOut) return;
            if (update.Mandatory) OfferUpdate(update);
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm && vm.AvailableUpdate is { } update) OfferUpdate(update);
        }

        private void OfferUpdate(AppUpdate update)
        {
            // Versions are shown with three components, for example 2.4.1 against 2.3.0.
            var body = Loc.T("Update_Prompt", update.Latest.ToString(3), AppUpdate.Current.ToString(3));
            if (update.Notes.Length > 0) body += Environment.NewLine + Environment.NewLine + update.Notes;
            if (MessageBox.Show(this, body, Loc.T("Update_Title"),
                    MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes) return;
            // Declining, or a download address that AppUpdate.IsTrusted rejects, ends without
            // opening anything; a rejected address shows no message.
            if (!AppUpdate.IsTrusted(update.DownloadUrl)) return;
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = update.DownloadUrl.AbsoluteUri,
                    UseShellExecute = true,
                })?.Dispose();
            }
            catch
            {
                MessageBox.Show(this, Loc.T("Site_OpenFailed"), Loc.T("Site_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
