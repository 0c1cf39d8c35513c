/*
 * Covers the page commands that change the app's chrome and state: enabling controls, modal login
 * views, confirm and plain alerts, deleting a child's stored photos, dialogs taking the header,
 * blocking overlays, and links that leave the portal. Each test sends commands as the web page
 * would, then waits for screen lines or for the JavaScript calls that report results back to the
 * page. Photos live in the app data directory, named with the child id in square brackets.
 */
namespace ScuolaMobile.Tests;

public class PageTests
{
    [Fact]
    public void EnableControls_sends_padding_and_stored_photos_then_fades_the_splash()
    {
        var app = new Running();
        var photos = FileSystem.Current.AppDataDirectory;
        // Only names with an [id]_ prefix are sent, so senza_id.jpg is left out; AQID is the
        // Base64 of the bytes 1, 2, 3.
        File.WriteAllBytes(Path.Combine(photos, "[4]_foto.png"), [1, 2, 3]);
        File.WriteAllBytes(Path.Combine(photos, "senza_id.jpg"), [9]);

        app.Command("enableControls:true");
        app.Reports("page <- window.setContentPadding(0, 0)");
        app.Reports("page <- window.initializeExistingImages([{childId: 4, base64Data: 'AQID'},])");
        app.Shows("menu button: shown menu_icon", "info button: shown white_info", "bottom bar: 70", "splash: shown");
        // The status bar style may take up to four seconds to be reported; only then are rotation
        // enabled and the splash faded.
        app.Reports("status bar style: LightContent", 4000);
        app.Reports("rotation: enabled");
        app.Shows("splash: faded");

        app.Command("enableControls:false");
        app.Shows("menu button: hidden menu_icon", "bottom bar: 0");
        // Disabling does not resend the photos: initializeExistingImages appears once.
        Assert.Single(app.Lines, line => line.StartsWith("page <- window.initializeExistingImages"));
    }

    [Fact]
    public void The_login_modal_closes_back_on_the_portal_with_the_address_or_empty_when_closed()
    {
        var app = new Running();
        app.Command("openModalView:M1|https://login.example/");
        app.Shows("modal: https://login.example/");
        // Pages off the portal keep the modal open; the first portal address closes it and passes
        // the full URL with the modal's id.
        app.Phone.Navigate("https://login.example/passo2", inModal: true);
        app.Shows("modal: https://login.example/passo2");
        app.Phone.Navigate("https://school-portal.example/accesso?code=5", inModal: true);
        app.Reports("page <- window.modalClosedResult(\"M1\",\"https://school-portal.example/accesso?code=5\")");
        app.Shows("modal: none");

        app.Command("openModalView:M2|https://login.example/");
        app.Shows("modal: https://login.example/");
        // Closing by hand reports an empty address.
        app.Phone.TapClose();
        app.Reports("page <- window.modalClosedResult(\"M2\",\"\")");
        app.Shows("modal: none");
        Assert.Equal(2, app.Lines.Count(line => line.StartsWith("page <- window.modalClosedResult")));
    }

    [Fact]
    public void Alerts_report_how_they_were_closed()
    {
        var app = new Running();
        app.Command("showConfirmAlert:C1|Titolo|Domanda|Si|No");
        // With no answer set, the confirm takes the positive button; Answer(false) then makes C2
        // come back False.
        app.Reports("page <- window.confirmAlertClosed(\"C1,True\")");
        app.Phone.Answer(false);
        // Two commands joined by § both run.
        app.Command("showConfirmAlert:C2|Titolo|Domanda|Si|No§showAlert:A1|Titolo|Avviso|Ok");
        app.Reports("page <- window.confirmAlertClosed(\"C2,False\")");
        app.Reports("page <- window.alertClosed(\"A1\")");
        // The alert line records the chosen button after the arrow.
        Assert.Contains("alert: Titolo | Domanda | Si / No -> No", app.Lines);
    }

    [Fact]
    public void DeleteChildImage_deletes_only_that_childs_photos()
    {
        var app = new Running();
        var photos = FileSystem.Current.AppDataDirectory;
        // Deletion must match [3]_ exactly and only image extensions, so the [30]_, [4]_ and .txt
        // files stay.
        string[] names = ["[3]_a.jpg", "[3]_b.png", "[3]_c.jpeg", "[30]_d.jpg", "[4]_e.png", "[3]_f.txt"];
        foreach (var name in names)
        {
            File.WriteAllBytes(Path.Combine(photos, name), [0]);
        }

        app.Command("deleteChildImage:3");
        // The alert's reply gives the test something to wait on before it checks the directory.
        app.Command("showAlert:A|fatto|fatto|Ok");
        app.Reports("page <- window.alertClosed(\"A\")");
        // Ordinal order puts [30] before [3]_ because '0' sorts before ']'.
        Assert.Equal(["[30]_d.jpg", "[3]_f.txt", "[4]_e.png"], Directory.GetFiles(photos).Select(Path.GetFileName).Order(StringComparer.Ordinal));
    }

    [Fact]
    public void A_dialog_takes_the_header_and_the_info_button_closes_it()
    {
        var app = new Running();
        app.ShowControls();
        app.Command("isOpeningAngularDialog:Dettaglio");
        // A dialog hides the menu button and bottom bar and turns the info button into a close
        // button.
        app.Shows("title: Dettaglio", "info button: shown close_icon", "menu button: hidden menu_icon", "bottom bar: 0");
        app.Phone.Tap("OpenMenuWrapper");
        // Tapping a control that is not on screen is reported, not performed.
        Assert.Contains("tap: OpenMenuWrapper is not on the screen", app.Lines);

        // The info button closes the dialog while it shows close_icon, and opens the info page
        // once it is back to white_info.
        app.Phone.Tap("OpenInfoWrapper");
        app.Reports("page <- window.closeDialog()");
        app.Shows("title: Pasto del giorno", "info button: shown white_info", "menu button: shown menu_icon", "bottom bar: 70");
        app.Phone.Tap("OpenInfoWrapper");
        app.Reports("page <- window.openInfoPage()");
    }

    [Fact]
    public void Overlays_for_an_old_version_maintenance_and_no_connection()
    {
        var app = new Running();
        app.Command("appHasWrongVersion:https://store.example/app");
        app.Shows("old version: shown", "content stopper: shown");
        // OK on the old-version overlay opens the store address in the browser.
        app.Phone.TapOk();
        app.Reports("browser: https://store.example/app");

        // A fresh app, so the old-version overlay does not cover the next checks.
        app = new Running();
        app.Command("appInManutenzione:true");
        app.Shows("maintenance: shown", "content stopper: shown");
        app.Command("appInManutenzione:false");
        app.Shows("maintenance: hidden", "content stopper: hidden");

        app.Phone.Network(false);
        app.Shows("no connection: shown", "content stopper: shown");
        app.Phone.Network(true);
        app.Shows("no connection: hidden", "content stopper: hidden");
    }

    [Fact]
    public void Links_off_the_portal_open_outside_and_pause_polling_until_the_user_is_back()
    {
        var app = new Running();
        // A resume before any outside link sends nothing, as the later single count of 'False'
        // confirms.
        app.Phone.Resume();
        // An address off the portal opens in the browser and pauses polling with 'True'.
        app.Page("https://altro.example/pagina");
        app.Reports("browser: https://altro.example/pagina");
        app.Reports("page <- window.pausePollingBollettini('True')");
        app.Phone.Resume();
        // Two resumes after returning send 'False' once; the sleep lets a duplicate arrive before
        // the count, and the web view stays on the portal.
        app.Phone.Resume();
        app.Reports("page <- window.pausePollingBollettini('False')");
        Thread.Sleep(300);
        Assert.Single(app.Lines, line => line == "page <- window.pausePollingBollettini('False')");
        app.Shows("page: https://school-portal.example/");

        app.Command("openModalView:M|https://login.example/");
        app.Shows("modal: https://login.example/");
        // mailto and tel links go to the email composer and the dialer, and the modal stays on its
        // page.
        app.Phone.Navigate("mailto:segreteria@scuola.example?subject=Iscrizione&body=Buongiorno", inModal: true);
        app.Phone.Navigate("tel:0612345", inModal: true);
        app.Reports("email: to segreteria@scuola.example, subject Iscrizione, body Buongiorno");
        app.Reports("dialer: 0612345");
        app.Shows("modal: https://login.example/");
    }
}
