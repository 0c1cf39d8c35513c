/*
 * Android implementation of IDeviceInfo acting on MainActivity.Instance for most calls: it reports
 * screen insets, toggles the status bar, locks or frees rotation, reads the device id and opens
 * URLs in a browser. GetSafeArea picks an inset source by API level and falls back to
 * MainActivity.Instance.phoneInsets when none is available, passing each pixel value through
 * Utils.PixelsToDp.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using ScuolaMobile.Helpers;
using ScuolaMobile.Interfaces;
using ScuolaMobile.Model;
using System;

namespace ScuolaMobile.Platforms;

public class DeviceInfo : IDeviceInfo
{
    public SafeArea GetSafeArea()
    {
        // Below API 28 no cutout API exists, so the method returns an all-zero SafeArea.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
        {
            DisplayCutout displayCutout = null;
            Insets tempCutout = null;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                displayCutout = MainActivity.Instance.WindowManager.CurrentWindowMetrics.WindowInsets.DisplayCutout;
                if (displayCutout == null)
                {
                    // No cutout object on API 30+: the combined cutout and system bar insets are
                    // used instead.
                    tempCutout = MainActivity.Instance.WindowManager.CurrentWindowMetrics.WindowInsets.GetInsets(WindowInsets.Type.DisplayCutout() | WindowInsets.Type.SystemBars());
                }
            }
            else
            {
                try
                {
                    // Any exception here, such as a null RootWindowInsets, falls back to the
                    // stored phoneInsets.
                    displayCutout = MainActivity.Instance.Window.DecorView.RootWindowInsets.DisplayCutout;
                }
                catch (Exception)
                {
                    displayCutout = MainActivity.Instance.phoneInsets;
                }
            }
            Resources res = MainActivity.Instance.Resources;
            // Nav bar height in pixels, read from the system dimen resource.
            int resourceId = res.GetIdentifier("navigation_bar_height", "dimen", "android");
            int navBarSize = res.GetDimensionPixelSize(resourceId);

            // This branch is reached only on API 30+, where the inset mask already covers the
            // system bars, so NavBar keeps its default of 0.
            if (tempCutout != null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    return new SafeArea(
                        Utils.PixelsToDp(tempCutout.Top),
                        Utils.PixelsToDp(tempCutout.Right),
                        Utils.PixelsToDp(tempCutout.Bottom),
                        Utils.PixelsToDp(tempCutout.Left));
                }
                else
                {
                    return new SafeArea(
                       Utils.PixelsToDp(tempCutout.Top),
                       Utils.PixelsToDp(tempCutout.Right),
                       Utils.PixelsToDp(tempCutout.Bottom),
                       Utils.PixelsToDp(tempCutout.Left),
                       Utils.PixelsToDp(navBarSize));
                }
            }
            else if (displayCutout == null)
            {
                displayCutout = MainActivity.Instance.phoneInsets;
                if (displayCutout == null)
                {
                    return new SafeArea(
                        0,
                        0,
                        0,
                        0,
                        Utils.PixelsToDp(navBarSize));
                }
            }
            return new SafeArea(
               Utils.PixelsToDp(displayCutout.SafeInsetTop),
               Utils.PixelsToDp(displayCutout.SafeInsetRight),
               Utils.PixelsToDp(displayCutout.SafeInsetBottom),
               Utils.PixelsToDp(displayCutout.SafeInsetLeft),
               Utils.PixelsToDp(navBarSize));
        }
        return new SafeArea();
    }



    public void RemoveStatusBar(bool hide)
    {
        if (hide)
        {
            // The Fullscreen window flag hides the status bar; clearing it brings the bar back.
            MainActivity.Instance.Window.AddFlags(WindowManagerFlags.Fullscreen);
        }
        else
        {
            MainActivity.Instance.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }
    }


    public void ChangeEnabledRotation(bool isEnabled)
    {
        if (isEnabled)
        {
            // Sensor lets the screen follow the device orientation; Portrait locks it upright.
            MainActivity.Instance.RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;
        }
        else
        {
            MainActivity.Instance.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
        }
    }

    public string PushNotificationDeviceToken()
    {
        return "";
    }

    public string GetDeviceUUID()
    {
        var context = MainActivity.Instance.ApplicationContext;
        // ANDROID_ID; on Android 8 and later it differs per app signing key and user.
        var uniqueId = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
        return uniqueId;
    }

    public Task LaunchNativeWebViewAsync(string url)
    {
        // SystemPreferred opens the page in the system browser UI, such as Custom Tabs where
        // available, rather than in the app's WebView.
        return Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
    }

    public event EventHandler<EventArgs> NativeWebViewClosed;
}
