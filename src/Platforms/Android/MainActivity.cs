using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace ScuolaMobile;

/// <summary>
/// Starts locked to portrait; MainPage enables rotation once the splash has faded.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop,
    ScreenOrientation = ScreenOrientation.Portrait,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    public static MainActivity Instance { get; private set; } = null!;

    /// <summary>
    /// The window's display cutout, kept once the window is attached, for DeviceInfo.GetSafeArea.
    /// </summary>
    public DisplayCutout? phoneInsets;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        Instance = this;
        base.OnCreate(savedInstanceState);
    }

    public override void OnAttachedToWindow()
    {
        base.OnAttachedToWindow();
        if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
        {
            phoneInsets = Window?.DecorView.RootWindowInsets?.DisplayCutout;
        }
    }
}
