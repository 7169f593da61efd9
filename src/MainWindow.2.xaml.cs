/*
 * Wires the main window to a MainViewModel built from the given AuthSession. It keeps the window
 * size, a language menu, an out-of-minutes warning and a single settings window in step with that
 * view model. Closing is intercepted: the first request is cancelled, the view model is disposed
 * asynchronously, and then Close is called again with _closeApproved set so it goes through. The
 * flags _isClosing and _isLoggingOut keep closing, sign-out, warnings and settings from
 * overlapping, and _isClosed stops queued work once the window is gone. Sign-out stops and
 * disposes the view model, clears the stored session and hides this window behind a LoginWindow. A
 * successful login opens a replacement MainWindow; otherwise the application shuts down.
 */
using MineTec.com.Models;
using MineTec.com.Services;
using MineTec.com.View;
using MineTec.Localization;

using MineTec.Services;
using MineTec.ViewModels;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MineTec
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set for the whole of SignOutAsync; it is reset only when sign-out fails before the view
        /// model was disposed.
        /// </summary>
        bool _isLoggingOut;
        /// <summary>
        /// Never reset, so close requests that arrive while disposal is running are cancelled and
        /// ignored.
        /// </summary>
        bool _isClosing;
        /// <summary>
        /// When true, OnClosing lets the close proceed; it is set just before each Close that
        /// should really end the window.
        /// </summary>
        bool _closeApproved;
        bool _isClosed;
        /// <summary>
        /// Records that the zero-minutes warning was raised for the current depletion; cleared once
        /// minutes go above zero, so a later depletion warns again.
        /// </summary>
        bool _minutesExhaustedNotified;
        /// <summary>
        /// Non-null only while the warning dialog is open, so OnClosing can close it.
        /// </summary>
        OutOfMinutesWindow? _outOfMinutesWindow;
        SettingsWindow? _settingsWindow;

        public MainWindow(AuthSession authSession)
        {
            InitializeComponent();

            ArgumentNullException.ThrowIfNull(authSession);
            // A whitespace-only token counts as signed out, which shows the login button and hides
            // the logout item.
            var isAuthenticated = !string.IsNullOrWhiteSpace(authSession.SessionToken);
            LoginButton.Visibility = isAuthenticated ? Visibility.Collapsed : Visibility.Visible;
            LogoutMenuItem.Visibility = isAuthenticated
                ? Visibility.Visible
                : Visibility.Collapsed;
            var vm = new MainViewModel(authSession);
            DataContext = vm;
            BuildLanguageMenu(vm);
            // A sign-out forced by the view model passes its message through to the login window.
            vm.SignOutRequired += async message => await SignOutAsync(message);
            vm.VirtualCableRequired += () =>
            {
                if (MessageBox.Show(this, Loc.T("Cable_Prompt"), Loc.T("Cable_PromptTitle"),
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The install command runs only when the user answers Yes.
                    vm.InstallVirtualCableCommand.Execute(null);
                }
            };

            Loaded += (_, _) =>
            {
                Width = vm.WindowWidth;
                Height = vm.WindowHeight;
                // The first minutes check is queued here because CheckMinutesWarning does nothing
                // until the window is loaded and visible.
                QueueMinutesWarning();
            };

            vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.WindowWidth)) Width = vm.WindowWidth;
                if (e.PropertyName == nameof(MainViewModel.WindowHeight)) Height = vm.WindowHeight;
                if (e.PropertyName == nameof(MainViewModel.RemainingMinutes)) QueueMinutesWarning();
            };

            Closing += OnClosing;
            Closed += (_, _) => _isClosed = true;

            MouseLeftButtonDown += this.OnMouseLeftButtonDown;
        }

        /// <summary>
        /// This handler is async void and returns to WPF at its first await, so e.Cancel must be
        /// set before that await to hold the window open.
        /// </summary>
        private async void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_closeApproved)
            {
                return;
            }

            e.Cancel = true;
            // A duplicate request during disposal, or any close during sign-out, stays cancelled.
            if (_isClosing || _isLoggingOut)
            {
                return;
            }

            _isClosing = true;
            // Closing the warning dialog ends its modal loop so CheckMinutesWarning can unwind.
            _outOfMinutesWindow?.Close();
            try
            {
                if (DataContext is MainViewModel vm)
                {
                    await vm.DisposeAsync();
                }
            }
            catch
            {
                // A failed dispose is reported as a warning, but the window still closes.
                MessageBox.Show(this,
                    Loc.T("Main_StopUnconfirmed"),
                    Loc.T("Main_StopUnconfirmedTitle"), MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            finally
            {
                // Re-entering OnClosing with _closeApproved set lets this second close pass
                // straight through.
                _closeApproved = true;
                Close();
            }
        }

        private void BuildLanguageMenu(MainViewModel vm)
        {
            // One checkable item per supported UI language.
            foreach (var language in Loc.Languages)
            {
                // Tag holds the language code that UpdateChecks compares with
                // Loc.Instance.Language.
                var item = new MenuItem
                {
                    Header = language.Name,
                    IsCheckable = true,
                    Tag = language.Code
                };
                item.Click += (_, _) =>
                {
                    vm.UiLanguage = language.Code;
                    try
                    {
                        vm.SaveSettings();
                    }
                    catch
                    {
                    }
                };
                LanguageMenu.Items.Add(item);
            }

            void UpdateChecks()
            {
                foreach (MenuItem item in LanguageMenu.Items)
                {
                    // The cast holds because every item's Tag was set to a language code above.
                    item.IsChecked = (string)item.Tag == Loc.Instance.Language;
                }
            }

            UpdateChecks();
            // The handler is kept in a variable so the same delegate can be removed on Closed;
            // otherwise the shared Loc.Instance would keep referencing this window.
            System.ComponentModel.PropertyChangedEventHandler onLanguageChanged = (_, _) => UpdateChecks();
            Loc.Instance.PropertyChanged += onLanguageChanged;
            Closed += (_, _) => Loc.Instance.PropertyChanged -= onLanguageChanged;
        }

        /// <summary>
        /// Deferred through BeginInvoke so the check runs after the current Loaded or
        /// property-change handling finishes; skipped once dispatcher shutdown has begun.
        /// </summary>
        private void QueueMinutesWarning()
        {
            if (!Dispatcher.HasShutdownStarted)
            {
                Dispatcher.BeginInvoke((Action)CheckMinutesWarning);
            }
        }

        private void CheckMinutesWarning()
        {
            // A hidden window also skips the check, which covers the time it is hidden behind the
            // login window during sign-out.
            if (_isClosed
                || _isClosing
                || _isLoggingOut
                || !IsLoaded
                || !IsVisible
                || DataContext is not MainViewModel vm)
            {
                return;
            }

            // RemainingMinutes is text parsed with the invariant culture, so "12.5" gives 12.5;
            // unparsable text leaves the notified flag unchanged.
            if (!decimal.TryParse(
                    vm.RemainingMinutes,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var remainingMinutes))
            {
                return;
            }

            // For example, 3.5 clears the flag and returns, while 0 or -2 goes on to warn.
            if (remainingMinutes > 0M)
            {
                _minutesExhaustedNotified = false;
                return;
            }

            if (_minutesExhaustedNotified)
            {
                return;
            }

            _minutesExhaustedNotified = true;
            if (_outOfMinutesWindow is not null)
            {
                return;
            }

            var warning = new OutOfMinutesWindow { Owner = this };
            _outOfMinutesWindow = warning;
            try
            {
                // ShowDialog runs a nested message loop during which the window may start closing
                // or signing out, so those states are checked again before the purchase page is
                // opened.
                if (warning.ShowDialog() == true && !_isClosed && !_isClosing && !_isLoggingOut)
                {
                    BuyMinutes_Click(this, new RoutedEventArgs());
                }
            }
            finally
            {
                // Cleared even if the dialog throws, so a later depletion can show a new dialog.
                _outOfMinutesWindow = null;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any exception from DragMove is ignored, so a press that cannot start a drag does
            // nothing.
            try { this.DragMove(); } catch { }
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Only a Button with a ContextMenu reacts; the menu opens directly below that button.
            if (sender is Button b && b.ContextMenu != null)
            {
                b.ContextMenu.PlacementTarget = b;
                b.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                b.ContextMenu.IsOpen = true;
            }
        }

        private void Guide_Click(object sender, RoutedEventArgs e) =>
            new GuideWindow { Owner = this }.ShowDialog();

        private void ListenSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings(SettingsPage.Listen);
        }

        private void SpeakSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings(SettingsPage.Speak);
        }

        private void ShowSettings(SettingsPage page)
        {
            if (_isClosing || _isLoggingOut)
            {
                return;
            }

            // Keep a single settings window open.
            if (_settingsWindow is { } existing)
            {
                // The same page is only brought forward; a different page replaces the open
                // window.
                if (existing.Page == page)
                {
                    existing.Activate();
                    return;
                }

                existing.Close();
            }

            // The settings window shares this window's view model, so both edit the same state.
            var window = new SettingsWindow(page)
            {
                Owner = this,
                DataContext = DataContext
            };
            window.Closed += (_, _) =>
            {
                // The identity check stops a late Closed from an older window clearing the newer
                // one, for example when switching pages closes the previous window.
                if (ReferenceEquals(_settingsWindow, window))
                {
                    _settingsWindow = null;
                }
            };
            _settingsWindow = window;
            window.Show();
        }

        /// <summary>
        /// Opens the purchase page in the default browser; any failure becomes a warning box.
        /// </summary>
        private void BuyMinutes_Click(object sender, RoutedEventArgs e)
        {
            const string minutesPage = "https://www.captions-shop.example/live-transcribe/";
            try
            {
                // UseShellExecute hands the URL to the default browser.
                using var _ = Process.Start(new ProcessStartInfo
                {
                    FileName = minutesPage,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch
            {
                MessageBox.Show(this,
                    Loc.T("Site_OpenFailed"),
                    Loc.T("Site_Title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        private void OpenLogFolder_Click(object sender, RoutedEventArgs e)
        {
            string? folder = null;
            // The operation text is advanced before each step, so the error names the step that
            // failed: locating, creating or opening the folder.
            string operation = Loc.T("Logs_Op_Locate");
            try
            {
                folder = CaptionFileLogger.GetDefaultRootDirectory();
                operation = Loc.T("Logs_Op_Create");
                Directory.CreateDirectory(folder);
                operation = Loc.T("Logs_Op_Open");
                using var _ = Process.Start(new ProcessStartInfo
                {
                    FileName = folder,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch (Exception ex)
            {
                // Access-denied errors, including Win32 error 5 from opening, get one message; a
                // null folder means locating the path failed; otherwise the user is pointed at the
                // path.
                var cause = ex is UnauthorizedAccessException or System.Security.SecurityException || (ex is System.ComponentModel.Win32Exception opened && opened.NativeErrorCode == 5)
                    ? Loc.T("Logs_Denied")
                    : folder is null
                        ? Loc.T("Logs_NoProfile")
                        : Loc.T("Logs_TryPath");
                MessageBox.Show(this,
                    Loc.T("Logs_Error", operation, folder ?? Loc.T("Logs_Unavailable"), cause, ex.GetType().Name, ex.Message),
                    Loc.T("Logs_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The session from this dialog is only confirmed with a message; this window does not
        /// switch to it.
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            var window = new LoginWindow { Owner = this };
            var signedIn = window.ShowDialog() == true && window.AuthenticatedSession is not null;
            if (signedIn)
            {
                MessageBox.Show(
                    this,
                    Loc.T("Login_Succeeded"),
                    Loc.T("Login_SucceededTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Goes through OnClosing, which disposes the view model first.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e) => this.Close();

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The toolbar is visible only while the mouse is over the window.
            Toolbar.Opacity = 1;
        }

        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Toolbar.Opacity = 0;
        }

        private async void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isLoggingOut || _isClosing)
            {
                return;
            }

            var confirmation = new LogoutWindow { Owner = this };
            // Only an explicit true result from the confirmation proceeds.
            if (confirmation.ShowDialog() != true)
            {
                return;
            }

            await SignOutAsync();
        }

        /// <summary>
        /// With a loginMessage, the sign-out was forced and the message is shown on the login
        /// window.
        /// </summary>
        private async Task SignOutAsync(string? loginMessage = null)
        {
            if (_isLoggingOut || _isClosing)
            {
                return;
            }
            _isLoggingOut = true;
            bool oldViewModelDisposed = false;
            try
            {
                // Stop the translation pipeline and notify the server while the session token
                // is still valid.
                if (DataContext is MainViewModel vm)
                {
                    await vm.StopAsync();
                }

                // The session to revoke is read from the store, not from the view model.
                var session = AuthSessionStore.Load();
                if (session is not null)
                {
                    // Server logout errors are ignored only for a forced sign-out; after a user
                    // logout they reach the outer catch before the store is cleared.
                    try { await new AuthService().LogoutAsync(session); } catch when (loginMessage is not null) { }
                }
                AuthSessionStore.Clear();

                // Dispose the old view model before the next session starts.
                if (DataContext is MainViewModel oldViewModel)
                {
                    // Set before awaiting, so a failure inside DisposeAsync also counts as
                    // disposed and the window is not reshown.
                    oldViewModelDisposed = true;
                    await oldViewModel.DisposeAsync();
                }

                // Keeps the application alive while this window is hidden and the login dialog is
                // the only one showing.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                var login = new LoginWindow(loginMessage);
                Application.Current.MainWindow = login;
                Hide();

                var signedIn = login.ShowDialog() == true;
                if (signedIn && login.AuthenticatedSession is not null)
                {
                    var replacement = new MainWindow(login.AuthenticatedSession);
                    Application.Current.MainWindow = replacement;
                    // Restored so closing the replacement window ends the application again.
                    Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    replacement.Show();
                    // The view model is already disposed, so OnClosing must let this close pass
                    // without disposing again.
                    _closeApproved = true;
                    Close();
                }
                else
                {
                    _closeApproved = true;
                    Close();
                    // Explicit shutdown is needed because the mode is still OnExplicitShutdown.
                    Application.Current.Shutdown();
                }
            }
            catch
            {
                // Once the old view model is disposed this window cannot continue, so the
                // application exits.
                if (oldViewModelDisposed)
                {
                    MessageBox.Show(
                        Loc.T("Logout_ReopenFailed"),
                        Loc.T("Logout_ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                    _closeApproved = true;
                    Close();
                    Application.Current.Shutdown();
                }
                else
                {
                    // Before disposal, the window is restored and the flag reset so the user can
                    // retry.
                    _isLoggingOut = false;
                    Show();
                    MessageBox.Show(this, Loc.T("Logout_Failed"),
                        Loc.T("Logout_ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
