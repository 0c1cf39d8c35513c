using CommunityToolkit.Maui;
#if ANDROID
using Plugin.FirebasePushNotifications;
using ScuolaMobile.Components;
using ScuolaMobile.Handlers;
#endif

namespace ScuolaMobile;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit();
#if ANDROID
        builder.UseFirebasePushNotifications();
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<ExtendedWebView, ExtendedWebViewHandler>();
            handlers.AddHandler<ScrollView, CustomScrollViewHandler>();
            handlers.AddHandler<CollectionView, CustomCollectionViewHandler>();
        });
        DependencyService.RegisterSingleton<Interfaces.IDeviceInfo>(new Platforms.DeviceInfo());
#else
        // The stand-in phone from stubs/Phone: see the README.
        global::Phone.Phone.Register(builder);
#endif
        return builder.Build();
    }
}
