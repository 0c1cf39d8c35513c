// Part of the stand-in phone (see Phone.cs): the phone's services that MAUI's Essentials and the
// app's own ScuolaMobile.Interfaces.IDeviceInfo reach. What the user would see them do is reported.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;
using ScuolaMobile.Model;

namespace Phone;

/// <summary>Preferences kept in one JSON file in the phone's storage folder.</summary>
sealed class FilePreferences(string file) : IPreferences
{
    readonly Dictionary<string, Dictionary<string, string>> stores =
        File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))! : new();

    Dictionary<string, string> Store(string? sharedName)
    {
        var name = sharedName ?? "";
        return stores.TryGetValue(name, out var store) ? store : stores[name] = new();
    }

    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(stores));

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (stores) return Store(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (stores) { Store(sharedName).Remove(key); Save(); }
    }

    public void Clear(string? sharedName = null)
    {
        lock (stores) { Store(sharedName).Clear(); Save(); }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (stores) { Store(sharedName)[key] = Convert.ToString(value, CultureInfo.InvariantCulture)!; Save(); }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (stores)
        {
            return Store(sharedName).TryGetValue(key, out var value)
                ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
        }
    }
}

sealed class PhoneFileSystem(string storage) : IFileSystem
{
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(storage, "cache")).FullName;
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(storage, "files")).FullName;
    /// <summary>
    /// No package files exist in this stub: every name gives false, and opening throws
    /// FileNotFoundException at once, where MAUI opens files bundled with the app.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}

sealed class PhoneConnectivity : IConnectivity
{
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => NetworkAccess == NetworkAccess.Internet ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public void Set(NetworkAccess access)
    {
        NetworkAccess = access;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access, ConnectionProfiles));
    }
}

sealed class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo { get; private set; } = new(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;

    public void Rotate(DisplayOrientation orientation)
    {
        var (shortSide, longSide) = (Math.Min(MainDisplayInfo.Width, MainDisplayInfo.Height), Math.Max(MainDisplayInfo.Width, MainDisplayInfo.Height));
        MainDisplayInfo = orientation == DisplayOrientation.Landscape
            ? new(longSide, shortSide, MainDisplayInfo.Density, orientation, DisplayRotation.Rotation90)
            : new(shortSide, longSide, MainDisplayInfo.Density, orientation, DisplayRotation.Rotation0);
        MainDisplayInfoChanged?.Invoke(this, new DisplayInfoChangedEventArgs(MainDisplayInfo));
    }
}

sealed class PhoneModel(DevicePlatform platform) : Microsoft.Maui.Devices.IDeviceInfo
{
    public string Model => "Stand-in phone";
    public string Manufacturer => "none";
    public string Name => "phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => platform;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

sealed class PhoneAppInfo : IAppInfo
{
    public string PackageName => "com.example.scuolamobile";
    public string Name => "ScuolaMobile";
    public string VersionString => "1.0";
    public Version Version => new(1, 0);
    public string BuildString => "1";
    /// <summary>
    /// Does nothing in this stub, where MAUI's AppInfo opens the system settings page for the app.
    /// </summary>
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>The apps the phone opens for the app (browser, email composer, dialer) and its screen reader.</summary>
sealed class PhoneApps(Action<string> report) : IBrowser, IEmail, IPhoneDialer, ISemanticScreenReader
{
    /// <summary>
    /// Only reports the address and gives true, ignoring the options; MAUI's Browser opens the
    /// address in a browser.
    /// </summary>
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        report($"browser: {uri.OriginalString}");
        return Task.FromResult(true);
    }

    public bool IsComposeSupported => true;

    /// <summary>
    /// Only reports the message, where MAUI's Email opens the device's mail composer with it.
    /// </summary>
    public Task ComposeAsync(EmailMessage? message)
    {
        report($"email: to {string.Join(", ", message?.To ?? [])}, subject {message?.Subject}, body {message?.Body}");
        return Task.CompletedTask;
    }

    public bool IsSupported => true;

    /// <summary>
    /// Only reports the number, where MAUI's PhoneDialer opens the dialer with it.
    /// </summary>
    public void Open(string number) => report($"dialer: {number}");

    public void Announce(string text) => report($"reader: {text}");
}

#pragma warning disable CS0612 // FontSize="Large" still goes through the named size service
sealed class FontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Large => 22,
        NamedSize.Title => 28,
        _ => 16,
    };
}
#pragma warning restore CS0612

/// <summary>The app's own device service: insets, status bar, rotation lock, device id and push token.</summary>
sealed class PhoneDevice(PhoneDisplay display, string storage, Action<string> report) : ScuolaMobile.Interfaces.IDeviceInfo
{
    public bool RotationEnabled { get; private set; }

    public SafeArea GetSafeArea() => display.MainDisplayInfo.Orientation == DisplayOrientation.Landscape
        ? new SafeArea(0, 0, 0, 30, 48)
        : new SafeArea(30, 0, 0, 0, 48);

    public void RemoveStatusBar(bool hide) => report($"status bar: {(hide ? "hidden" : "shown")}");

    public void ChangeEnabledRotation(bool isEnabled)
    {
        RotationEnabled = isEnabled;
        report($"rotation: {(isEnabled ? "enabled" : "locked to portrait")}");
    }

    public string PushNotificationDeviceToken() => Plugin.FirebasePushNotifications.CrossFirebasePushNotification.Current.Token;

    public string GetDeviceUUID()
    {
        var file = Path.Combine(storage, "device-id");
        if (!File.Exists(file))
        {
            File.WriteAllText(file, Guid.NewGuid().ToString());
        }
        return File.ReadAllText(file);
    }

    public Task LaunchNativeWebViewAsync(string url) => Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);

    public event EventHandler<EventArgs>? NativeWebViewClosed;
}
