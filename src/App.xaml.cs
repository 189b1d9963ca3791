/*
 * Restores a saved license session at startup or, if that fails, asks for a login in a modal
 * window, then opens the main window with the resulting session. One license client and one
 * cancellation source are shared by startup, the background monitor and exit. The monitor
 * revalidates every ten minutes and closes the main window after the first failed check, which
 * shuts the application down.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UpdaterLab.Licensing;

namespace UpCreateFF;

public partial class App : Application
{
    /// <summary>
    /// This single instance is handed to the login window, so a session created there is the one
    /// read back through CurrentSession.
    /// </summary>
    private readonly LicenseClient _licenseClient = new("upcreate-ff", "UpCreateFF");
    private readonly CancellationTokenSource _monitorCancellation = new();

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var restored = await _licenseClient.RestoreAsync();
        if (!restored.Success)
        {
            var login = new LicenseLoginWindow(_licenseClient);
            // ShowDialog returns true only after LoginAsync sets DialogResult on a successful
            // login, so closing the window any other way ends the app.
            if (login.ShowDialog() != true)
            {
                Shutdown();
                return;
            }
        }

        // A null session after a successful restore or login throws here rather than opening the
        // main window without one.
        var main = new MainWindow(_licenseClient.CurrentSession
                                  ?? throw new InvalidOperationException("로그인 세션이 없습니다."));
        MainWindow = main;
        main.Closed += (_, _) => Shutdown();
        main.Show();
        // Not awaited, so startup finishes while the loop keeps running until it is cancelled or a
        // check fails.
        _ = MonitorLicenseAsync();
    }

    private async Task MonitorLicenseAsync()
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(10));
            // The first check runs ten minutes after startup. Cancelling the token makes the wait
            // throw OperationCanceledException, which the empty catch absorbs.
            while (await timer.WaitForNextTickAsync(_monitorCancellation.Token))
            {
                var result = await _licenseClient.ValidateAsync(cancellationToken: _monitorCancellation.Token);
                if (!result.Success)
                {
                    // Closing the main window fires its Closed handler, which calls Shutdown and
                    // so reaches OnExit.
                    await Dispatcher.InvokeAsync(() =>
                    {
                        MessageBox.Show(result.Message, "라이선스 확인", MessageBoxButton.OK, MessageBoxImage.Warning);
                        MainWindow?.Close();
                    });
                    // Stops after the first failure, so no further checks or warnings follow.
                    return;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Cancels before disposing, so a pending wait or validation ends through cancellation and
        // not against a disposed source.
        _monitorCancellation.Cancel();
        _monitorCancellation.Dispose();
        _licenseClient.Dispose();
        base.OnExit(e);
    }
}

internal sealed class LicenseLoginWindow : Window
{
    private const string HomeUrl = "https://license-portal.example/";
    private readonly LicenseClient _client;
    private readonly TextBox _userId = new();
    private readonly PasswordBox _password = new();
    private readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap, Foreground = System.Windows.Media.Brushes.Firebrick };
    private readonly Button _login = new() { Content = "로그인 및 라이선스 확인", Height = 42 };

    public LicenseLoginWindow(LicenseClient client)
    {
        _client = client;
        Title = "UpCreateFF 로그인";
        Width = 430; Height = 420; ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/UpCreateFFIcon-v2.png"));

        var panel = new StackPanel { Margin = new Thickness(38, 28, 38, 20) };
        panel.Children.Add(new TextBlock { Text = "UpCreateFF", FontSize = 27, FontWeight = FontWeights.SemiBold });
        panel.Children.Add(new TextBlock { Text = "UpdaterLab 계정으로 로그인해야 사용할 수 있습니다.", Margin = new Thickness(0, 7, 0, 22) });
        panel.Children.Add(new TextBlock { Text = "아이디" });
        _userId.Margin = new Thickness(0, 5, 0, 12); _userId.Height = 32;
        panel.Children.Add(_userId);
        panel.Children.Add(new TextBlock { Text = "비밀번호" });
        _password.Margin = new Thickness(0, 5, 0, 14); _password.Height = 32;
        panel.Children.Add(_password);
        _login.Click += async (_, _) => await LoginAsync();
        panel.Children.Add(_login);
        _message.Margin = new Thickness(0, 10, 0, 5);
        panel.Children.Add(_message);
        var signup = new Button { Content = "회원가입 · 홈페이지에서 라이선스 구입", Height = 34, Background = System.Windows.Media.Brushes.Transparent, BorderThickness = new Thickness(0), Foreground = System.Windows.Media.Brushes.RoyalBlue };
        signup.Click += (_, _) => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(HomeUrl) { UseShellExecute = true });
        panel.Children.Add(signup);
        Content = panel;

        Loaded += (_, _) => _userId.Focus();
    }

    /// <summary>
    /// The button stays disabled for the whole call, so repeated clicks cannot start overlapping
    /// logins. On failure it is re-enabled and the password is selected for retyping.
    /// </summary>
    private async Task LoginAsync()
    {
        _login.IsEnabled = false;
        _message.Text = "로그인과 라이선스를 확인하고 있습니다.";
        // Only the user ID is trimmed; the password is sent exactly as typed.
        var result = await _client.LoginAsync(_userId.Text.Trim(), _password.Password);
        if (result.Success)
        {
            DialogResult = true;
            Close();
            return;
        }

        _message.Text = result.Message;
        _login.IsEnabled = true;
        _password.SelectAll();
        _password.Focus();
    }
}
