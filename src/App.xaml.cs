using ScuolaMobile.Screens;

namespace ScuolaMobile;

public partial class App : Application
{
    /// <summary>
    /// Raised when the app comes back to the foreground, as it does when the user returns from the
    /// external browser.
    /// </summary>
    public event EventHandler<EventArgs>? ClosedExternalBrowser;

    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new MainPage());
    }

    protected override void OnResume()
    {
        base.OnResume();
        ClosedExternalBrowser?.Invoke(this, EventArgs.Empty);
    }
}
