/*
 * Drives navigation through the page's pageChanged command, the tab bar, the back button, the side
 * menu and device rotation. Each test checks both what the screen shows and which JavaScript calls
 * go back to the page. Routes map to tabs and titles, a path deeper than one segment shows the
 * back button, and landscape moves the tabs into the side menu. A separate test runs on iOS to
 * check that landscape padding is sent in the eval-wrapped call form.
 */
using Microsoft.Maui.Devices;

namespace ScuolaMobile.Tests;

public class NavigationTests
{
    [Fact]
    public void PageChanged_selects_the_tab_of_the_route_and_a_deeper_path_shows_back_once()
    {
        var app = new Running();
        // The query and fragment play no part: the first segment, pagamenti, selects tab 3, and
        // the second segment makes the back button show.
        app.Command("pageChanged:/pagamenti/dettaglio?id=3#sopra");
        app.Shows("tab: 3", "title: Pagamenti", "back button: shown");
        // Selecting the tab also sends goto for that route to the page.
        app.Reports("page <- window.goto(\"pagamenti\")");
        app.Phone.Tap("BackButton");
        // Two quick taps must give a single mauiBack; the sleep gives any second call time to
        // arrive before the count.
        app.Phone.Tap("BackButton");
        app.Reports("page <- window.mauiBack()");
        Thread.Sleep(300);
        Assert.Single(app.Lines, line => line == "page <- window.mauiBack()");
    }

    [Fact]
    public void PageChanged_on_a_first_level_or_root_path_hides_back_and_a_path_of_no_tab_keeps_the_tab()
    {
        var app = new Running();
        app.Command("pageChanged:/calendario?mese=3");
        app.Shows("tab: 2", "title: Calendario", "back button: hidden");
        // /profilo matches no tab, so tab and title stay on Calendario, while the second segment
        // still shows back.
        app.Command("pageChanged:/profilo/dati");
        app.Shows("tab: 2", "title: Calendario", "back button: shown");
        app.Command("pageChanged:/");
        app.Shows("tab: 0", "title: Pasto del giorno", "back button: hidden");
        // On the root path back is hidden, so a tap sends nothing.
        app.Phone.Tap("BackButton");
        Assert.DoesNotContain("page <- window.mauiBack()", app.Lines);
    }

    [Fact]
    public void A_tab_asks_the_page_for_its_route_but_not_while_a_banner_shows()
    {
        var app = new Running();
        app.Phone.TapTab(2);
        app.Reports("page <- window.goto(\"calendario\")");
        // Tab 0 sends no goto for home, unlike tab 2.
        app.Phone.TapTab(0);
        Assert.DoesNotContain("page <- window.goto(\"home\")", app.Lines);

        app.Command("showNotificationClosable:Avviso");
        app.Shows("banner: shown");
        // While a closable banner shows, tab taps are not forwarded; NeverReports waits 300 ms
        // before checking.
        app.Phone.TapTab(4);
        app.NeverReports("page <- window.goto(\"comunicazioni\")", 300);
    }

    [Fact]
    public void The_side_menu_opens_goes_to_its_entries_and_asks_before_logout()
    {
        var app = new Running();
        // The menu button starts hidden, so the controls are enabled before it can be tapped.
        app.ShowControls();
        app.Phone.Tap("OpenMenuWrapper");
        app.Reports("reader: Menu aperto");
        // In portrait the menu holds only entries 5 to 9; tabs 0 to 4 stay in the bottom bar.
        app.Shows("side menu: open", "menu button: shown close_icon", "content stopper: shown",
            "menu entries: 5 Archivio refezione, 6 Modifica foto profilo figlio/a, 7 Autorizzazioni, 8 Informativa sulla privacy, 9 Attestazione pagamenti");

        app.Phone.TapMenu(5);
        app.Reports("page <- window.goto(\"archivio\")");
        // An entry that is not a tab sets the title and clears the tab selection.
        app.Shows("title: Archivio refezione", "side menu: closed", "tab: none");

        app.Phone.Tap("OpenMenuWrapper");
        app.Shows("side menu: open");
        app.Phone.TapMenu(7);
        // Entry 7 opens a dialog by its number instead of a route.
        app.Reports("page <- window.gotoDialog(7)");
        app.Shows("side menu: closed");

        // Answer sets how the next alert is answered: this logout is cancelled, and the one after
        // Answer(true) calls resetApp with the portal address.
        app.Phone.Answer(false);
        app.Phone.Tap("OpenMenuWrapper");
        app.Shows("side menu: open");
        app.Phone.TapLogout();
        app.Reports("alert: Logout | Sei sicuro di voler effettuare il logout? | Si / Annulla -> Annulla");
        app.Shows("side menu: closed");
        app.Phone.Answer(true);
        app.Phone.Tap("OpenMenuWrapper");
        app.Shows("side menu: open");
        app.Phone.TapLogout();
        app.Reports("page <- window.resetApp(\"https://school-portal.example/\")");
        // Exactly one resetApp, so the cancelled attempt sent nothing.
        Assert.Single(app.Lines, line => line.StartsWith("page <- window.resetApp"));
    }

    [Fact]
    public void Rotating_to_landscape_moves_the_tabs_into_the_menu_and_back()
    {
        var app = new Running();
        // Until enableControls has finished, the app stays locked to portrait.
        app.Phone.Rotate(DisplayOrientation.Landscape);
        app.Reports("rotate: the app is locked to portrait");
        app.EnableControls();

        app.Phone.Rotate(DisplayOrientation.Landscape);
        app.Reports("status bar: hidden");
        app.Shows("orientation: Landscape", "logo: hidden", "title bar: shown", "bottom bar: 0",
            "menu entries: 0 Pasto, 1 Servizi, 2 Calendario, 3 Pagamenti, 4 Comunicazioni, 5 Archivio refezione, 6 Modifica foto profilo figlio/a, 7 Autorizzazioni, 8 Informativa sulla privacy, 9 Attestazione pagamenti");
        // setContentPadding(0, 0) comes twice, once from enableControls and once from the
        // rotation.
        Assert.Equal(2, app.Lines.Count(line => line == "page <- window.setContentPadding(0, 0)"));
        app.Phone.Tap("OpenMenuWrapper");
        // In landscape a tab index is reached from the menu and still sends its route.
        app.Phone.TapMenu(3);
        app.Reports("page <- window.goto(\"pagamenti\")");

        app.Phone.Rotate(DisplayOrientation.Portrait);
        app.Shows("orientation: Portrait", "logo: shown", "title bar: hidden", "bottom bar: 70",
            "menu entries: 5 Archivio refezione, 6 Modifica foto profilo figlio/a, 7 Autorizzazioni, 8 Informativa sulla privacy, 9 Attestazione pagamenti");
    }

    [Fact]
    public void On_iOS_landscape_pads_the_content_by_the_insets()
    {
        var app = new Running(platform: "iOS");
        app.EnableControls();
        app.Phone.Rotate(DisplayOrientation.Landscape);
        // On iOS the call is wrapped in try, eval and JSON.stringify, and the first padding value
        // comes from the insets.
        app.Reports("page <- try{JSON.stringify(eval('window.setContentPadding(30, 0)'))}catch(e){'null'};");
    }
}
