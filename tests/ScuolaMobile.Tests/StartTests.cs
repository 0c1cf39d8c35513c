/*
 * Tests app start-up and the command bridge. It checks the first screen, how the first-start flag
 * in preferences controls clearing the list of read banners, and that commands joined in one
 * address run in order. It also checks how ExtendedWebView splits a percent-encoded command
 * address into commands and parameters.
 */
using ScuolaMobile.Components;
using ScuolaMobile.Models;

namespace ScuolaMobile.Tests;

public class StartTests
{
    [Fact]
    public void Start_opens_the_portal_behind_the_splash_and_clears_read_banners_only_on_a_first_start()
    {
        var storage = Running.NewStorage();
        var app = new Running(storage);
        app.Shows("page: https://school-portal.example/", "splash: shown", "menu button: hidden menu_icon",
            "info button: hidden white_info", "tab: 0", "title: Pasto del giorno");
        // Marks a banner as read, so the next start shows whether the list was kept.
        CustomNotificationManager.addNotificationoToReaded("Letto");

        new Running(storage);
        Assert.True(CustomNotificationManager.checkIfNotificationWasAlreadyRead("Letto"));

        // Storage left by a version that never marked its first start.
        Preferences.Default.Remove("first_start", "ScuolaMobile");
        // Without the first_start key in the ScuolaMobile preferences, the start counts as a first
        // start and empties the read list.
        new Running(storage);
        Assert.False(CustomNotificationManager.checkIfNotificationWasAlreadyRead("Letto"));
    }

    [Fact]
    public void Commands_from_the_page_run_in_order_with_their_params_and_the_navigation_is_cancelled()
    {
        var app = new Running();
        app.Command("showAlert:A1|Titolo|Testo|Ok§appInManutenzione:true");

        app.Reports("page <- window.alertClosed(\"A1\")");
        // The alert is the first line reported, and the web view stays on the portal, so the
        // command address itself is not followed.
        Assert.Equal("alert: Titolo | Testo | Ok -> Ok", app.Lines[0]);
        app.Shows("maintenance: shown", "page: https://school-portal.example/");
    }

    [Fact]
    public void The_bridge_decodes_the_address_and_keeps_empty_and_bare_commands_apart()
    {
        var webView = new ExtendedWebView();
        List<CSCommand>? commands = null;
        webView.WebViewCSCommand += (_, e) => commands = e.Commands;

        // %7C and %C2%A7 decode to | and §; the empty segment between two § is dropped, and a
        // command with nothing after its colon, or no colon, has null params.
        Assert.True(webView.ProcessCommandFromJS("FROMJAVASCRIPT:a:1%7C2%C2%A7%C2%A7isClosingAngularDialog§c:"));
        Assert.Equal(["a", "isClosingAngularDialog", "c"], commands!.Select(c => c.Command));
        Assert.Equal(["1", "2"], commands![0].Params!);
        Assert.Null(commands[1].Params);
        Assert.Null(commands[2].Params);

        commands = null;
        // A prefix with no commands returns false and raises no event.
        Assert.False(webView.ProcessCommandFromJS("fromJavascript:"));
        Assert.Null(commands);
    }
}
