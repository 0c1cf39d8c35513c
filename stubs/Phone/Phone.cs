// The stand-in phone. It stands in for the Android phone and for MAUI's platform layer on it, which
// cannot be had on plain net10.0: one main thread, a handler for every element, the Essentials, the
// app's IDeviceInfo, alerts answered by the user, and the user's and the network's side of each job
// (taps, navigations of the web views, rotation, network, push notifications, resuming). It draws
// nothing: Report says what happens, and Screen tells what the screen shows.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Platform;
using Plugin.FirebasePushNotifications;
using ScuolaMobile.Components;
using ScuolaMobile.Components.SideMenu;
using ScuolaMobile.Components.TabButton;
using ScuolaMobile.Screens;

namespace Phone;

public sealed class Phone
{
    // MAUI's platform layer fires a tap through this internal method, and so does the phone.
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    readonly PhoneDisplay display = new();
    readonly PhoneConnectivity connectivity = new();
    readonly PhoneDevice device;
    readonly PhoneApps apps;
    readonly FirebasePushNotificationManager push = new();
    readonly Dictionary<WebView, string?> addresses = new();
    bool answerYes = true;
    Window window = null!;
    IMauiContext context = null!;

    /// <summary>What the phone shows or does, a line at a time.</summary>
    public event Action<string>? Reported;

    Phone(string storage, DevicePlatform platform, MauiAppBuilder builder)
    {
        device = new PhoneDevice(display, storage, Report);
        apps = new PhoneApps(Report);
        MainLoop.Instance.Crashed += e => Report($"crash: {e}");

        builder.Services.AddSingleton(this);
        builder.Services.AddSingleton<IDispatcherProvider>(MainLoop.Instance);
        builder.Services.AddSingleton<ITicker>(new LoopTicker());
        builder.Services.AddSingleton<IPreferences>(new FilePreferences(Path.Combine(storage, "preferences.json")));
        builder.Services.AddSingleton<IFileSystem>(new PhoneFileSystem(storage));
        builder.Services.AddSingleton<IConnectivity>(connectivity);
        builder.Services.AddSingleton<IDeviceDisplay>(display);
        builder.Services.AddSingleton<Microsoft.Maui.Devices.IDeviceInfo>(new PhoneModel(platform));
        builder.Services.AddSingleton<IAppInfo>(new PhoneAppInfo());
        builder.Services.AddSingleton<IBrowser>(apps);
        builder.Services.AddSingleton<IEmail>(apps);
        builder.Services.AddSingleton<IPhoneDialer>(apps);
        builder.Services.AddSingleton<ISemanticScreenReader>(apps);
        builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", Alert);
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<Application, PhoneElementHandler>();
            handlers.AddHandler<Window, PhoneElementHandler>();
        });
#pragma warning disable CS0612
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());
#pragma warning restore CS0612
        DependencyService.RegisterSingleton<ScuolaMobile.Interfaces.IDeviceInfo>(device);
        CrossFirebasePushNotification.Current = push;
    }

    /// <summary>
    /// Joins the phone to the app being built (MauiProgram's non-Android branch). Settings:
    /// SCUOLAMOBILE_DATA, the storage folder (a fresh one when unset), and SCUOLAMOBILE_PLATFORM,
    /// Android or iOS.
    /// </summary>
    public static void Register(MauiAppBuilder builder)
    {
        DispatcherProvider.SetCurrent(MainLoop.Instance);
        var storage = Environment.GetEnvironmentVariable("SCUOLAMOBILE_DATA");
        if (string.IsNullOrEmpty(storage))
        {
            storage = Path.Combine(Path.GetTempPath(), "scuolamobile-" + Guid.NewGuid().ToString("N"));
        }
        var platform = Environment.GetEnvironmentVariable("SCUOLAMOBILE_PLATFORM") == "iOS" ? DevicePlatform.iOS : DevicePlatform.Android;
        new Phone(Directory.CreateDirectory(storage).FullName, platform, builder);
    }

    /// <summary>Does what the platform does at launch: creates the application, its window and page, and lays the page out.</summary>
    public static Phone Start(MauiApp mauiApp)
    {
        var phone = mauiApp.Services.GetRequiredService<Phone>();
        MainLoop.Instance.Invoke(() => phone.Launch(mauiApp.Services));
        return phone;
    }

    void Launch(IServiceProvider services)
    {
        context = new MauiContext(services);
        var application = (Application)services.GetRequiredService<IApplication>();
        application.ToHandler(context);
        window = (Window)((IApplication)application).CreateWindow(new ActivationState(context));
        window.ToHandler(context);
        window.DescendantAdded += (_, e) => Connect(e.Element);
        window.ModalPushing += (_, e) => Connect(e.Modal);
        Connect(window.Page!);
        window.Page!.Behaviors.OfType<CommunityToolkit.Maui.Behaviors.StatusBarBehavior>().First().PropertyChanged += (behavior, e) =>
        {
            if (e.PropertyName == "StatusBarStyle")
            {
                Report($"status bar style: {((CommunityToolkit.Maui.Behaviors.StatusBarBehavior)behavior!).StatusBarStyle}");
            }
        };
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        LayOut();
    }

    void LayOut()
    {
        var info = display.MainDisplayInfo;
        ((IView)window.Page!).Arrange(new Rect(0, 0, info.Width / info.Density, info.Height / info.Density));
    }

    /// <summary>Gives a handler to the element and to everything in it, as the platform does when views are added.</summary>
    void Connect(Element element)
    {
        foreach (var visual in ((IVisualTreeElement)element).GetVisualTreeDescendants().OfType<VisualElement>())
        {
            if (visual.Handler != null)
            {
                continue;
            }
            var handler = new PhoneViewHandler();
            handler.SetMauiContext(context);
            visual.Handler = handler;
            if (visual is WebView webView)
            {
                addresses[webView] = (webView.Source as UrlWebViewSource)?.Url;
                ((IWebViewController)webView).EvaluateJavaScriptRequested += script =>
                {
                    if (MainLoop.Instance.IsDispatchRequired)
                    {
                        // Android's WebView refuses a call from any thread but the one that made it.
                        throw new InvalidOperationException("A WebView method was called off the main thread");
                    }
                    Report($"{(PageOf(webView) == window.Page ? "page" : "modal")} <- {script}");
                    return Task.FromResult("null");
                };
            }
        }
    }

    void Report(string line) => Reported?.Invoke(line);

    Task<bool> Alert(Page page, AlertArguments alert)
    {
        var buttons = alert.Accept == null ? alert.Cancel : $"{alert.Accept} / {alert.Cancel}";
        Report($"alert: {alert.Title} | {alert.Message} | {buttons} -> {(answerYes ? alert.Accept ?? alert.Cancel : alert.Cancel)}");
        return Task.FromResult(answerYes);
    }

    static Page? PageOf(Element element) => element as Page ?? (element.Parent == null ? null : PageOf(element.Parent));

    MainPage Main => (MainPage)window.Page!;

    BrowserModal? Modal => window.Navigation.ModalStack.LastOrDefault() as BrowserModal;

    SideMenu? Menu => Find<SideMenu>(Main, _ => true);

    static ExtendedWebView? WebViewOf(Page? page) => page == null ? null : Find<ExtendedWebView>(page, _ => true);

    static T? Find<T>(Element root, Func<T, bool> match) where T : class =>
        ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>().FirstOrDefault(match);

    void Run(Action action) => MainLoop.Instance.Invoke(action);

    // The user's side.

    /// <summary>The main web view, or the open modal's, goes to the address.</summary>
    public void Navigate(string url, bool inModal = false) => Run(() =>
    {
        var webView = WebViewOf(inModal ? Modal : Main);
        if (webView == null)
        {
            Report($"navigate: no {(inModal ? "modal" : "page")} is open");
            return;
        }
        var source = new UrlWebViewSource { Url = url };
        var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
        ((IWebViewController)webView).SendNavigating(navigating);
        if (!navigating.Cancel)
        {
            addresses[webView] = url;
            ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }
    });

    /// <summary>Taps the main page's element with that x:Name.</summary>
    public void Tap(string name) => Run(() => Tap(Main.FindByName<VisualElement>(name), name));

    public void TapTab(int id) => Run(() => Tap(Find<TabButton>(Main, tab => tab.MyId == id), $"tab {id}"));

    public void TapMenu(int actionId) => Run(() =>
        Tap(Menu == null ? null : Find<NavigationItem>(Menu, item => (item.BindingContext as NavigationItem)?.ActionId == actionId)?.Content, $"menu {actionId}"));

    public void TapLogout() => Run(() => Tap(Menu?.FindByName<VisualElement>("LogoutButton"), "logout"));

    public void TapOk() => Run(() => Tap(Find<Button>(Main.FindByName<Element>("VersionErrorAlert"), _ => true), "ok"));

    public void TapClose() => Run(() => Tap(Modal?.FindByName<VisualElement>("CloseButton"), "close"));

    void Tap(VisualElement? element, string what)
    {
        if (element == null || !CanTouch(element))
        {
            Report($"tap: {what} is not on the screen");
        }
        else if (element is Button button)
        {
            button.SendClicked();
        }
        else
        {
            var recognizer = ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().First();
            SendTapped.Invoke(recognizer, [element, null]);
        }
    }

    static bool CanTouch(Element element) => element is not VisualElement visual
        || (visual.IsVisible && !visual.InputTransparent && (visual.Parent == null || CanTouch(visual.Parent)));

    /// <summary>How the alerts that open from now on are answered.</summary>
    public void Answer(bool yes) => answerYes = yes;

    public void Rotate(DisplayOrientation orientation) => Run(() =>
    {
        if (!device.RotationEnabled)
        {
            Report("rotate: the app is locked to portrait");
            return;
        }
        display.Rotate(orientation);
        LayOut();
    });

    public void Network(bool on) => Run(() => connectivity.Set(on ? NetworkAccess.Internet : NetworkAccess.None));

    /// <summary>A push notification arrives while the app is open; data is a JSON object of strings.</summary>
    public void Push(string json) => Run(() => push.Receive(PushData(json)));

    /// <summary>The user opens the app from a push notification.</summary>
    public void PushOpen(string json) => Run(() => push.Open(PushData(json)));

    static IDictionary<string, object> PushData(string json) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(json)!.ToDictionary(pair => pair.Key, pair => (object)pair.Value);

    /// <summary>The push service gives the device a new token.</summary>
    public void Token(string token) => Run(() => push.RefreshToken(token));

    /// <summary>The user comes back to the app, for example from the external browser.</summary>
    public void Resume() => Run(() => ((IWindow)window).Resumed());

    /// <summary>What the screen shows, one "name: value" a line.</summary>
    public string Screen()
    {
        var lines = new List<string>();
        Run(() =>
        {
            string Shown(string name) => Main.FindByName<VisualElement>(name).IsVisible ? "shown" : "hidden";
            string Icon(string name) => (Main.FindByName<Image>(name).Source as FileImageSource)?.File ?? "";
            var menuWrapper = Main.FindByName<VisualElement>("OpenMenuWrapper");
            var banner = Main.FindByName<VisualElement>("NotificationElement");
            var dontShow = Main.FindByName<Image>("NotificationDontShow");
            var webView = WebViewOf(Main);
            lines.Add($"title: {Main.currentTabTitle}");
            lines.Add($"logo: {Shown("TopLogo")}");
            lines.Add($"title bar: {Shown("TopTitle")}");
            lines.Add($"tab: {Find<TabButton>(Main, tab => tab.isSelected)?.MyId.ToString() ?? "none"}");
            lines.Add($"bottom bar: {Main.FindByName<Grid>("PageLayout").RowDefinitions[2].Height.Value}");
            lines.Add($"splash: {(Main.FindByName<VisualElement>("SplashContent").Opacity > 0 ? "shown" : "faded")}");
            lines.Add($"menu button: {(menuWrapper.IsVisible && menuWrapper.Opacity > 0 ? "shown" : "hidden")} {Icon("OpenMenuButton")}");
            lines.Add($"info button: {Shown("OpenInfoWrapper")} {Icon("OpenPageInfoControl")}");
            lines.Add($"back button: {Shown("BackButton")}");
            if (Menu != null)
            {
                var entries = BindableLayout.GetItemsSource(Menu.FindByName<StackLayout>("NavigationList")).Cast<NavigationItem>();
                lines.Add($"side menu: {(Menu.ScaleY > 0 ? "open" : "closed")}");
                lines.Add($"menu entries: {string.Join(", ", entries.Select(item => $"{item.ActionId} {item.Text}"))}");
            }
            lines.Add($"no connection: {Shown("NoConnectionAlert")}");
            lines.Add($"maintenance: {Shown("InManutenzioneAlert")}");
            lines.Add($"old version: {Shown("VersionErrorAlert")}");
            lines.Add($"content stopper: {Shown("ContentStopper")}");
            lines.Add($"banner: {(banner.IsVisible && banner.TranslationY >= 0 ? "shown" : "hidden")}");
            lines.Add($"banner text: {Main.FindByName<Label>("NotificationText").Text.ReplaceLineEndings(" / ")}");
            lines.Add($"don't show again: {(dontShow.IsVisible ? Icon("NotificationDontShow") : "hidden")}");
            lines.Add($"modal: {(Modal == null ? "none" : addresses.GetValueOrDefault(WebViewOf(Modal)!))}");
            lines.Add($"page: {(webView == null ? "none" : addresses.GetValueOrDefault(webView))}");
            lines.Add($"orientation: {display.MainDisplayInfo.Orientation}");
        });
        return string.Join(Environment.NewLine, lines);
    }
}
