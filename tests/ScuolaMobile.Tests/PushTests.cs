/*
 * Checks push notifications. The token is reported to the page on refresh and again when the phone
 * renews it. A received push builds a banner whose tap navigates to its event, and a push that
 * opened the app is delivered once the page asks. On iOS the event fields sit in a text block.
 * Regexes pull out values of the reported lines that are not fixed.
 */
using System.Text.RegularExpressions;

namespace ScuolaMobile.Tests;

public class PushTests
{
    [Fact]
    public void The_push_token_goes_to_the_page_after_registering_and_again_when_refreshed()
    {
        var app = new Running();
        app.Command("refreshPushNotificationToken");
        // Registration takes a moment, so the lines are read after a fixed sleep instead of a
        // wait.
        Thread.Sleep(1500);
        // Group 2 captures the second argument so the renewed token can be checked against the
        // same value.
        var sent = Regex.Match(string.Join("\n", app.Lines), "window.pushNotificationTokenUpdate\\(\"(\\w+)\", \"([\\w-]+)\", \"android\"\\)");
        Assert.True(sent.Success, string.Join("\n", app.Lines));

        app.Phone.Token("nuovo");
        // Only the token changes; the second argument and the platform stay.
        app.Reports($"page <- window.pushNotificationTokenUpdate(\"nuovo\", \"{sent.Groups[2].Value}\", \"android\")");
    }

    [Fact]
    public void A_push_shows_a_banner_whose_tap_opens_its_event()
    {
        var app = new Running();
        app.Phone.Push("""{"title":"Avviso","body":"Nuovo bollettino","key":"7","tipo_evento":"bollettino","colore_evento":"#ff0000"}""");
        app.Shows("banner: shown", "banner text: Avviso / Nuovo bollettino");
        app.Phone.Tap("NotificationElement");
        app.Reports("page <- window.pushNotificationNavigate(\"bollettino\", \"7\", \"#ff0000\")");
        // The event type bollettino selects tab 3.
        app.Shows("tab: 3", "title: Pagamenti");

        app.Phone.Push("""{"title":"Avviso","body":"Senza evento"}""");
        app.Shows("banner: shown", "banner text: Avviso / Senza evento");
        // With no event in the push, a tap only dismisses the banner.
        app.Phone.Tap("NotificationElement");
        app.Shows("banner: hidden");
        Assert.Single(app.Lines, line => line.StartsWith("page <- window.pushNotificationNavigate"));
    }

    [Fact]
    public void Opening_the_app_from_a_push_navigates_once_the_page_asks()
    {
        var app = new Running();
        app.Phone.PushOpen("""{"key":"8","tipo_evento":"comunicazione"}""");
        app.Command("checkIfOpenedNotificationExists");
        app.Reports("page <- window.pushNotificationNavigate(\"comunicazione\", \"8\", \"\")");
        app.Shows("tab: 4", "title: Comunicazioni");
        // Asking again sends nothing, since the first ask already delivered the opened push.
        app.Command("checkIfOpenedNotificationExists");
        Thread.Sleep(300);
        Assert.Single(app.Lines, line => line.StartsWith("page <- window.pushNotificationNavigate"));
    }

    [Fact]
    public void On_iOS_the_event_is_read_from_the_evento_text_and_the_token_from_the_device()
    {
        var app = new Running(platform: "iOS");
        // Title and body come under dotted aps keys, and the event as a text of key = value;
        // pairs.
        app.Phone.Push("""{"aps.alert.title":"Avviso","aps.alert.body":"Menu","evento":"{\n\"tipo_evento\" = \"altro\";\n\"colore_evento\" = \"#00ff00\";\n\"key\" = \"9\";\n}"}""");
        app.Shows("banner: shown", "banner text: Avviso / Menu");
        app.Phone.Tap("NotificationElement");
        app.Reports("page <- try{JSON.stringify(eval('window.pushNotificationNavigate(\"altro\", \"9\", \"#00ff00\")'))}catch(e){'null'};");
        // Event type altro leaves the selection on tab 0.
        app.Shows("tab: 0");

        app.Command("refreshPushNotificationToken");
        Thread.Sleep(1500);
        Assert.Contains(app.Lines, line => Regex.IsMatch(line, "pushNotificationTokenUpdate\\(\"\\w+\", \"[\\w-]+\", \"ios\"\\)"));
    }
}
