/*
 * Android WebView handler that configures the native view once it is connected and adds a focus
 * command on top of the standard WebView commands.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using AndroidX.AppCompat.View.Menu;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui.Handlers;
using ScuolaMobile.Components;
using ScuolaMobile.Extensions;
using ScuolaMobile.Interfaces;
using ScuolaMobile.Models;
using System.Text.Json.Nodes;

namespace ScuolaMobile.Handlers;

public class ExtendedWebViewHandler : WebViewHandler
{
    /// <summary>
    /// Mapper resolves to the inherited WebViewHandler.Mapper, while CommandMapper resolves to this
    /// class's static field, which hides the base one.
    /// </summary>
    public ExtendedWebViewHandler() : base(Mapper, CommandMapper)
    {
    }

    protected override void ConnectHandler(Android.Webkit.WebView platformView)
    {
        // The base call runs first so the settings below are applied to the native view after
        // MAUI's own setup.
        base.ConnectHandler(platformView);


        platformView.Focusable = true;
        platformView.Settings.MediaPlaybackRequiresUserGesture = false;

        // allow javascript
        platformView.Settings.JavaScriptEnabled = true;

        // enable scroll bar
        platformView.HorizontalScrollBarEnabled = true;
        platformView.VerticalScrollBarEnabled = true;

        CookieManager cm = CookieManager.Instance;
        // Third-party cookies are accepted for this WebView; the setting is made per view, not for
        // the whole process.
        cm.SetAcceptThirdPartyCookies(platformView, true);
    }

    private static void MapSetAndroidFocus(ExtendedWebViewHandler handler, ExtendedWebView view, object arg3)
    {
        handler.PlatformView?.RequestFocus();
    }

    /// <summary>
    /// Maps the "SetAndroidFocus" command sent from the cross-platform view to a native focus
    /// request; the other commands, such as EvaluateJavaScriptAsync, come from WebViewHandler.
    /// </summary>
    public static CommandMapper<ExtendedWebView, ExtendedWebViewHandler> CommandMapper = new(WebViewHandler.CommandMapper)
    {
        ["SetAndroidFocus"] = MapSetAndroidFocus
    };
}
