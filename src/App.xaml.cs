/*
 * Starts the WPF application by applying the saved UI language and flow direction, then trying to
 * resume a stored session before falling back to a modal login dialog. While dialogs run, the
 * shutdown mode stays explicit, and it switches to main-window close once the main window is
 * shown. Any startup exception shows a localized warning and shuts the app down.
 */
using System;
using System.Windows;
using MineTec.Localization;
using MineTec.com.Services;
using MineTec.com.View;

namespace MineTec;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        Loc.ApplyFlowDirection();
        Loc.Instance.SetLanguage(SettingsService.Load().UiLanguage);

        // While only the login dialog is open, closing it must not end the process before the main
        // window exists.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        com.Models.AuthSession? session = null;
        string? loginMessage = null;
        var stored = AuthSessionStore.Load();

        try
        {
            if (stored != null && !string.IsNullOrWhiteSpace(stored.SessionToken))
            {
                var auth = new AuthService();

                bool ok;
                try
                {
                    // A disallowed email is logged, and its message is passed on to the login
                    // window; the stored session then counts as invalid.
                    ok = await auth.ValidateSessionAsync(stored);
                }
                catch (EmailNotAllowedException ex)
                {
                    LoginWindow.LogEmailNotAllowed(ex);
                    loginMessage = ex.Message;
                    ok = false;
                }

                // A rejected session is cleared, so the next start goes straight to login.
                if (ok)
                    session = stored;
                else
                    AuthSessionStore.Clear();
            }

            if (session == null)
            {
                var login = new LoginWindow(loginMessage);
                // Cancelling, or confirming without a session, ends the app.
                if (login.ShowDialog() == true && login.AuthenticatedSession != null)
                    session = login.AuthenticatedSession;
                else
                {
                    Shutdown();
                    return;
                }
            }

            var main = new MainWindow(session);
            MainWindow = main;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            main.Show();
        }
        catch (Exception ex)
        {
            MessageBox.Show(Loc.T("App_ValidateFailed", ex.Message), Loc.T("App_StartupErrorTitle"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            Shutdown();
        }
    }

    /// <summary>
    /// Skips the stored session and always asks for login, showing the full exception text in
    /// English on failure.
    /// </summary>
    protected void StartWithLogin(StartupEventArgs e)
    {
        base.OnStartup(e);

        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        try
        {
            var login = new LoginWindow();
            if (login.ShowDialog() == true && login.AuthenticatedSession != null)
            {
                var main = new MainWindow(login.AuthenticatedSession);
                MainWindow = main;
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                main.Show();
            }
            else
            {
                Shutdown();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.ToString(), "Application startup error", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }
}
