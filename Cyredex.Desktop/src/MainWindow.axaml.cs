/*
 * Shows the local web app that LocalServer starts, either in an embedded web view on Windows or in
 * the default browser elsewhere. Creating the window takes the single-instance lock, creates the
 * server and makes the cancellation source. OnOpened starts the server and shows the start address
 * only after the server answers. OnClosed cancels a pending start, stops the server process and
 * releases the lock.
 */
using System.Diagnostics;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Cyredex.Desktop;

public partial class MainWindow : Window
{
    private readonly LocalServer _server = new();
    /// <summary>
    /// The lock is taken when the window is built, so a second launch sees IsFirst false in
    /// OnOpened and shows a message instead of starting another server.
    /// </summary>
    private readonly SingleInstance _instance = SingleInstance.Acquire();
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Jashtë Windows-it (ose me <c>CYREDEX_BROWSER_MODE=1</c>) nuk përdoret pamja
    /// brendapërbrenda: aty aplikacioni hapet në shfletuesin e parazgjedhur.
    /// </summary>
    private static readonly bool BrowserMode = !OperatingSystem.IsWindows()
                                               || Environment.GetEnvironmentVariable("CYREDEX_BROWSER_MODE") == "1";

    public MainWindow()
    {
        InitializeComponent();
        if (BrowserMode)
        {
            // Pamja nuk nevojitet: dritarja mbetet e vogël,
            // vetëm për statusin dhe për të mbyllur programin.
            ((Panel)Web.Parent!).Children.Remove(Web);
            MinWidth = 420;
            MinHeight = 400;
            Width = 520;
            Height = 460;
        }
        else
        {
            // Profili i WebView2 te të dhënat e përdoruesit (jo vendi i instalimit,
            // që mund të jetë vetëm për lexim).
            Web.EnvironmentRequested += (_, e) =>
            {
                if (e is Avalonia.Platform.WindowsWebView2EnvironmentRequestedEventArgs win)
                {
                    win.UserDataFolder = Path.Combine(LocalServer.DataDir, "webview");
                }
            };

            // Dritaret e reja (p.sh. target=_blank) hapen gjithnjë në shfletuesin e parazgjedhur.
            Web.NewWindowRequested += (_, e) =>
            {
                if (e.Request is { } request)
                {
                    OpenExternal(request);
                }
                // Handled is set even when Request is null, so the web view never opens a window
                // of its own.
                e.Handled = true;
            };
            // Lidhjet jashtë origjinës së aplikacionit (127.0.0.1:<port>) hapen në shfletues.
            Web.NavigationStarted += (_, e) =>
            {
                if (e.Request is not { } uri
                    || _server.BaseUri is not { } baseUri
                    || !uri.IsAbsoluteUri
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    || uri.Host == baseUri.Host && uri.Port == baseUri.Port)
                {
                    return;
                }
                e.Cancel = true;
                OpenExternal(uri);
            };
        }
    }

    /// <summary>
    /// async void, so every failure must be caught here. Cancellation only comes from closing the
    /// window, so it is ignored.
    /// </summary>
    protected override async void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        if (!_instance.IsFirst)
        {
            ShowError("Frymëzim është tashmë i hapur në një dritare tjetër.");
            return;
        }
        try
        {
            // Returns once the ping succeeds. It throws if the executable is missing, if the
            // process exits early or if 90 seconds pass, and ShowError puts that message in
            // Status.
            await _server.StartAsync(_cts.Token);
            if (BrowserMode)
            {
                Busy.IsVisible = false;
                Status.Text = "Frymëzim u hap në shfletues. Mos e mbyll këtë dritare derisa të punosh — mund ta minimizosh.";
                BrowserActions.IsVisible = true;
                OpenExternal(_server.StartUri);
            }
            else
            {
                Web.Source = _server.StartUri;
                Web.IsVisible = true;
                Splash.IsVisible = false;
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // Cancelling before Dispose kills the process makes a StartAsync that is still polling end
        // with a cancellation, not with an early-exit error.
        _cts.Cancel();
        _server.Dispose();
        // Closing the lock file lets the next launch become the first instance.
        _instance.Dispose();
        base.OnClosed(e);
    }

    private void OnOpenBrowser(object? sender, RoutedEventArgs e) => OpenExternal(_server.StartUri);

    private void OnQuit(object? sender, RoutedEventArgs e) => Close();

    private void ShowError(string message)
    {
        Busy.IsVisible = false;
        Status.Text = message;
    }

    /// <summary>
    /// Shell execute passes the address to the system's default handler. Failures are ignored, so a
    /// link that cannot open does not crash the window.
    /// </summary>
    private static void OpenExternal(Uri uri)
    {
        try
        {
            Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
        }
        catch
        {
        }
    }
}
