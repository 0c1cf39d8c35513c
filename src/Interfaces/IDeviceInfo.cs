/*
 * Declares the device-specific services that shared code calls: safe area, status bar and rotation
 * control, push token, device UUID, and a native web view with a close event.
 */
using System;
using System.Threading.Tasks;
using ScuolaMobile.Model;

namespace ScuolaMobile.Interfaces
{

    public interface IDeviceInfo
    {
        SafeArea GetSafeArea();

        void RemoveStatusBar(bool hide);

        void ChangeEnabledRotation(bool isEnabled);

        string PushNotificationDeviceToken();

        string GetDeviceUUID();

        Task LaunchNativeWebViewAsync(string url);

        event EventHandler<EventArgs> NativeWebViewClosed;
    }
}
