// Stand-in for the Plugin.FirebasePushNotifications package, which the registry does not serve; the
// push service itself is a server. It holds the members the app calls; the stand-in phone delivers
// notifications, opened notifications and token refreshes through it.
namespace Plugin.FirebasePushNotifications;

public static class CrossFirebasePushNotification
{
    public static FirebasePushNotificationManager Current { get; internal set; } = new();
}

public class FirebasePushNotificationManager
{
    public event EventHandler<FirebasePushNotificationDataEventArgs>? NotificationReceived;
    public event EventHandler<FirebasePushNotificationResponseEventArgs>? NotificationOpened;
    public event EventHandler<FirebasePushNotificationTokenEventArgs>? TokenRefreshed;

    public string Token { get; private set; } = "";

    /// <summary>Registering gives the device a token of its own.</summary>
    public Task RegisterForPushNotificationsAsync()
    {
        if (Token == "")
        {
            Token = Guid.NewGuid().ToString("N");
        }
        return Task.CompletedTask;
    }

    public void HandleTokenRefresh(string token)
    {
        Token = token;
    }

    internal void Receive(IDictionary<string, object> data) => NotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

    internal void Open(IDictionary<string, object> data) => NotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));

    internal void RefreshToken(string token) => TokenRefreshed?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
}

public class FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) : EventArgs
{
    public IDictionary<string, object> Data { get; } = data;
}

public class FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) : EventArgs
{
    public IDictionary<string, object> Data { get; } = data;
}

public class FirebasePushNotificationTokenEventArgs(string token) : EventArgs
{
    public string Token { get; } = token;
}
