/*
 * Checks the notification banner that page commands drive. Two plain banners joined by § show one
 * after the other, and each hides on its own. A closable banner stays until it is tapped shut, and
 * its don't-show-again box keeps the same text from showing again.
 */
namespace ScuolaMobile.Tests;

public class BannerTests
{
    [Fact]
    public void Banners_show_in_turn_and_a_plain_one_hides_by_itself()
    {
        var app = new Running();
        app.Command("showNotification:Primo§showNotification:Secondo");
        app.Shows("banner: shown", "banner text: Primo", "don't show again: hidden");
        app.Shows(6000, "banner: shown", "banner text: Secondo");
        app.Shows(6000, "banner: hidden");
    }

    [Fact]
    public void A_closable_banner_stays_until_closed_and_dont_show_again_keeps_it_away()
    {
        var app = new Running();
        app.Command("showNotificationClosable:Chiudimi");
        app.Shows("banner: shown", "banner text: Chiudimi", "don't show again: checkbox_unchecked");
        // Four seconds pass, yet the closable banner is still on screen.
        Thread.Sleep(4000);
        app.Shows("banner: shown");
        app.Phone.Tap("NotificationDontShow");
        app.Shows("don't show again: checkbox_checked");
        app.Phone.Tap("NotificationClose");
        app.Shows("banner: hidden");

        // Chiudimi is now marked, so only the second banner of the pair shows.
        app.Command("showNotificationClosable:Chiudimi§showNotification:Altro");
        app.Shows("banner: shown", "banner text: Altro");
    }
}
