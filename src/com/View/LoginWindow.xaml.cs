/*
 * Runs e-mail one-time-code sign-in in two steps: send a code, then verify it and keep the
 * session. SendOtpButton_Click checks the address, asks AuthService to send a code and reveals the
 * code panel. VerifyButton_Click sends the code back, stores the returned session with
 * AuthSessionStore and sets DialogResult so the caller can read AuthenticatedSession. Both use the
 * device ID from DeviceIdService, and SetBusy locks the inputs while a request runs. ShowStatus
 * reports through shared frozen brushes. A refused address is logged for diagnostics and sends the
 * user back to the e-mail box, and a language choice is applied and saved at once.
 */
using MineTec.Services;
using MineTec.com.Models;
using MineTec.com.Services;
using MineTec.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MineTec.com.View
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Set only from a session with a non-blank token; it stays null when sign-in did not
        /// succeed.
        /// </summary>
        public AuthSession? AuthenticatedSession { get; private set; }
        // Frozen brushes, built once and shared by every status message.
        private static readonly Brush InfoBackground = Frozen("#EFF6FF");
        private static readonly Brush InfoBorder = Frozen("#BFDBFE");
        private static readonly Brush InfoText = Frozen("#1E3A8A");
        private static readonly Brush ErrorBackground = Frozen("#FEF2F2");
        private static readonly Brush ErrorBorder = Frozen("#FECACA");
        private static readonly Brush ErrorText = Frozen("#991B1B");

        /// <summary>
        /// Backing field for Diagnostics; it stays null until the property is read or assigned.
        /// </summary>
        private static DiagnosticLogger? _diagnostics;

        // The owning client may reassign this; until then a default logger is made on first use.
        internal static DiagnosticLogger Diagnostics
        {
            // ??= creates the default logger on the first read only; later reads reuse it unless
            // the setter replaces it.
            get => _diagnostics ??= new DiagnosticLogger(
                "https://diagnostics.example/livecaption/diagnostic-log.php",
                () => null);
            set => _diagnostics = value;
        }

        /// <summary>
        /// Chains to the message constructor with null, so the window opens with no status shown.
        /// </summary>
        public LoginWindow()
            : this(null)
        {
        }

        /// <summary>
        /// Treats a stored session with a non-blank token as already signed in: sets
        /// AuthenticatedSession and DialogResult true, then closes, giving the caller the same
        /// result as a verified code; otherwise it returns and leaves the window as it is.
        /// </summary>
        public void SignInWithSavedSession()
        {
            InitializeComponent();

            var savedSession = AuthSessionStore.Load();

            if (savedSession != null &&
                !string.IsNullOrWhiteSpace(savedSession.SessionToken))
            {
                AuthenticatedSession = savedSession;
                DialogResult = true;
                Close();
                return;
            }
        }



        /// <summary>
        /// One AuthService instance serves both the send and the verify step.
        /// </summary>
        private readonly AuthService _authService = new AuthService();

        public LoginWindow(string? message)
        {
            InitializeComponent();
            WindowAppearance.Apply(this, "\uE77B");
            // Preselecting the current language makes the SelectionChanged this triggers return
            // early, so nothing is re-saved.
            UiLanguageBox.SelectedValue = Loc.Instance.Language;
            // When the code panel is showing, Enter verifies the code; otherwise it sends one.
            OtpPanel.IsVisibleChanged += (_, _) =>
            {
                VerifyButton.IsDefault = OtpPanel.IsVisible;
                SendOtpButton.IsDefault = !OtpPanel.IsVisible;
                // Once the code panel shows, Send becomes secondary so Verify reads as the main
                // action.
                SendOtpButton.Style = (Style)FindResource(
                    OtpPanel.IsVisible ? "SecondaryButton" : "PrimaryButton");
            };
            // Land the caret in the e-mail box — otherwise sign-in is "click first, then type".
            Loaded += (_, _) => EmailTextBox.Focus();
            if (!string.IsNullOrEmpty(message))
            {
                // A caller's message is shown as an error as soon as the window opens.
                ShowStatus(message, isError: true);
            }
        }

        private static Brush Frozen(string color)
        {
            // BrushConverter parses the hex string; Freeze makes the brush immutable, which is
            // what lets one static instance be shared by every status.
            var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(color)!;
            brush.Freeze();
            return brush;
        }

        private void ShowStatus(string text, bool isError)
        {
            // Each status replaces the previous one outright; isError only picks which of the two
            // colour sets applies.
            StatusBox.Background = isError ? ErrorBackground : InfoBackground;
            StatusBox.BorderBrush = isError ? ErrorBorder : InfoBorder;
            StatusTextBlock.Foreground = isError ? ErrorText : InfoText;
            StatusTextBlock.Text = text;
        }

        internal static void LogEmailNotAllowed(EmailNotAllowedException ex)
        {
            // Internal diagnostic only — never shown to the user, and never allowed to fail the sign-in.
            try
            {
                // Sends only the endpoint and a fixed error code; neither the address nor the
                // exception message is included.
                Diagnostics.Warning("EMAIL_NOT_ALLOWED", details: new
                {
                    endpoint = ex.Endpoint,
                    error = "email_not_allowed"
                });
            }
            catch { }
        }

        /// <summary>
        /// The address is not allowed to sign in, so the code panel folds and focus moves back
        /// to the e-mail box, which is the actual next step.
        /// </summary>
        private void ShowEmailNotAllowed(EmailNotAllowedException ex)
        {
            LogEmailNotAllowed(ex);
            // The code entered belonged to the refused address, so it is cleared with the panel.
            OtpTextBox.Clear();
            OtpPanel.Visibility = Visibility.Collapsed;
            ShowStatus(ex.Message, isError: true);
            EmailTextBox.Focus();
            // Selecting the refused address lets the next keystroke replace it.
            EmailTextBox.SelectAll();
        }

        private void UiLanguageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores a missing or non-string value and the language already active.
            if (UiLanguageBox.SelectedValue is not string code || code == Loc.Instance.Language) return;
            Loc.Instance.SetLanguage(code);
            // Remembered straight away — the window has no Save button worth waiting for.
            try
            {
                // Load, change, save keeps the other settings; if saving fails, the language still
                // applies for this run.
                var settings = SettingsService.Load();
                settings.UiLanguage = code;
                SettingsService.Save(settings);
            }
            catch { }
        }

        private async void SendOtpButton_Click(object sender, RoutedEventArgs e)
        {
            string email = EmailTextBox.Text.Trim();

            // A minimal check: not blank and containing an @, so "a@b" passes.
            if (string.IsNullOrWhiteSpace(email) || !email.Contains("@"))
            {
                ShowStatus(Loc.T("Login_InvalidEmail"), true);
                EmailTextBox.Focus();
                return;
            }

            // SetBusy(true) disables the inputs and replaces any earlier status with the wait
            // text.
            SetBusy(true);
            try
            {
                string deviceId = DeviceIdService.GetOrCreate();
                await _authService.SendOtpAsync(email, deviceId);

                // Showing the panel fires the IsVisibleChanged handler, which makes Verify the
                // Enter-key default.
                OtpPanel.Visibility = Visibility.Visible;
                ShowStatus(Loc.T("Login_CodeSent"), isError: false);
                // Re-enabled before Focus because a disabled box cannot take focus; the later call
                // in finally changes nothing.
                SetBusy(false);
                OtpTextBox.Focus();
            }
            catch (EmailNotAllowedException authEx)
            {
                // Re-enabled first so ShowEmailNotAllowed can focus and select the e-mail box.
                SetBusy(false);
                ShowEmailNotAllowed(authEx);
            }
            catch (Exception ex)
            {
                // No SetBusy here: finally re-enables the inputs, and SetBusy(false) leaves this
                // error text in place.
                ShowStatus(Describe(ex, "Login_SendFailed"), true);
            }
            finally
            {
                SetBusy(false);
            }
        }

        private async void VerifyButton_Click(object sender, RoutedEventArgs e)
        {
            string email = EmailTextBox.Text.Trim();
            string code = OtpTextBox.Text.Trim();

            // Only the code is checked; the e-mail box stays editable after sending, so its
            // current text is what gets verified.
            if (string.IsNullOrWhiteSpace(code))
            {
                ShowStatus(Loc.T("Login_EnterCode"), true);
                OtpTextBox.Focus();
                return;
            }

            SetBusy(true);
            try
            {
                string deviceId = DeviceIdService.GetOrCreate();
                AuthSession session = await _authService.VerifyOtpAsync(email, code, deviceId);

                // A null session or a blank token counts as failure: nothing is stored and the
                // window stays open.
                if (session == null || string.IsNullOrWhiteSpace(session.SessionToken))
                {
                    ShowStatus(Loc.T("Login_InvalidSession"), true);
                    return;
                }

                // Stored before the result is set, so SignInWithSavedSession's AuthSessionStore.Load
                // can reuse it later.
                AuthSessionStore.Save(session);
                AuthenticatedSession = session;

                // Setting DialogResult on a modal window closes it and makes ShowDialog return
                // true; finally still runs afterwards.
                DialogResult = true;
            }
            catch (EmailNotAllowedException authEx)
            {
                SetBusy(false);
                ShowEmailNotAllowed(authEx);
            }
            catch (Exception ex)
            {
                ShowStatus(Describe(ex, "Login_VerifyFailed"), true);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Pick a wording per failure kind rather than printing a raw .NET exception: a timeout
        /// and a network failure get their own text; anything else shows its message under the
        /// given key.
        /// </summary>
        private static string Describe(Exception ex, string otherKey) =>
            ex is TaskCanceledException or TimeoutException
                ? Loc.T("Login_Timeout")
                : ex is System.Net.Http.HttpRequestException
                    ? Loc.T("Login_Network")
                    : Loc.T(otherKey, ex.Message);

        /// <summary>
        /// Leaving busy never touches the status, so a message shown just before it stays visible.
        /// </summary>
        private void SetBusy(bool busy)
        {
            SendOtpButton.IsEnabled = !busy;
            VerifyButton.IsEnabled = !busy;
            EmailTextBox.IsEnabled = !busy;
            OtpTextBox.IsEnabled = !busy;

            if (busy)
            {
                ShowStatus(Loc.T("Login_Wait"), false);
            }
        }


    }
}
