using ScuolaMobile.Models;
using System.Text.RegularExpressions;

namespace ScuolaMobile.Components;

public partial class ExtendedWebView : WebView
{
    public event EventHandler<WebCSCommandEventArgs>? WebViewCSCommand;
    public event EventHandler<WebNavigatingEventArgs>? BaseUrlNavigating;
    public event EventHandler<WebNavigatedEventArgs>? BaseUrlNavigated;
    public event EventHandler<EventArgs>? OpenedExternalBrowser;
    public event EventHandler<EventArgs>? ClosedExternalBrowser;
    public event EventHandler<EventArgs>? SetAndroidFocus;
    public event EventHandler? OnGoBackEnhanced;

    public const string COMMAND_PREFIX = "fromJavascript:";
    public string? BaseUrl { get; set; }
    public string? CustomUserAgent { get; set; }
    public bool isAngularApp { get; set; }
    public bool Staging { get; set; }

    private string? LastNavigatingUrl = null;

    public ExtendedWebView() : base()
    {
        Navigating += ExtendedWebViewNavigating;
        Navigated += ExtendedWebViewNavigated;
    }

    private void ExtendedWebViewNavigating(object? sender, WebNavigatingEventArgs e)
    {
        // The prefix is matched case-insensitively.
        var isCommand = e.Url.ToLower().StartsWith(COMMAND_PREFIX.ToLower(), StringComparison.CurrentCulture);
        if (isCommand)
        {
            // A true result cancels the navigation. A bare prefix with nothing after it returns
            // false, so that URL is navigated normally.
            e.Cancel = ProcessCommandFromJS(e.Url);
        }
        else // Fare la validazione della url per la nav
        {
            // Url validation
            // The navigation event on some devices adds the auth to the url, that we want to hide, so we need to remove it
            var actualUrl = HTTPBasicAuthRegex().Replace(e.Url, "$1");

            // Verifico se la pagina è la pagina base 
            if (!string.IsNullOrEmpty(BaseUrl) && actualUrl.StartsWith(BaseUrl))
            {
                // Assegno la pagina alla variabile di default
                LastNavigatingUrl = actualUrl;
                // Invoco il delegate
                BaseUrlNavigating?.Invoke(this, e);
            }

            //Aggiunto gestione se la webview è usata per gestire l'app dello studente con client lato client e non backend. Bisogna gestire i cambi di URL lato applicazione.
            //NOTA: Siamo all'interno della navigazione della webview. Si lavora in sincrono e senza nessuna gestione dell'utente
            //Per ovviare alla mancanza cambiamo URL nella navigazione esterna e modifichiamo la webview al termine usando il ritorno.
            if (isAngularApp && !string.IsNullOrEmpty(BaseUrl) && !actualUrl.StartsWith(BaseUrl))
            {
                // FORZO IL COMPORTAMENTO E BLOCCO LA NAVIGAZIONE
                e.Cancel = true;
                var uri = new Uri(e.Url);
                Browser.Default.OpenAsync(uri);
                OpenedExternalBrowser?.Invoke(this, EventArgs.Empty);
                // Returning here skips the mailto and tel handling. OpenAsync is not awaited.
                return;
            }

            var builder = new UriBuilder(e.Url);

            if (builder.Scheme == "mailto")
            {
                e.Cancel = true;

                // Composing runs later on the main thread, after this handler has returned.
                // Failures are only logged.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (Email.Default.IsComposeSupported)
                        {
                            // The single recipient is the text left after removing "mailto:", up
                            // to the first '?'.
                            var mail = builder.Uri.ToString().Replace("mailto:", string.Empty).Split('?')[0];
                            var query = System.Web.HttpUtility.ParseQueryString(builder.Query);
                            var message = new EmailMessage
                            {
                                Subject = query["subject"],
                                Body = query["body"],
                                To = new List<string> { mail }
                            };
                            await Email.Default.ComposeAsync(message);
                        }
                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                        Console.WriteLine("{0} Email feature not supported", Constants.LOG_PREFIX);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("{0} Email exception. Error: {1}", Constants.LOG_PREFIX, ex);
                    }
                });
            }

            // This check is separate from mailto, so each scheme is tested on its own.
            if (builder.Scheme == "tel")
            {
                e.Cancel = true;
                try
                {
                    var phoneNumber = builder.Uri.ToString().Replace("tel:", string.Empty);
                    PhoneDialer.Open(phoneNumber);
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    Console.WriteLine("{0} Phone dialer feature not supported", Constants.LOG_PREFIX);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} Phone dialer exception. Error: {1}", Constants.LOG_PREFIX, ex);
                }
            }
        }
    }

    private void ExtendedWebViewNavigated(object? sender, WebNavigatedEventArgs e)
    {
        if (!string.IsNullOrEmpty(BaseUrl))
        {
            // Compares e.Url as received, without the credential removal done while navigating. A
            // null Url never matches.
            if (e.Url?.IndexOf(BaseUrl) == 0)
            {
                BaseUrlNavigated?.Invoke(this, e);
            }
        }
    }

    public void ReloadLastNavigatingURL()
    {
        // LastNavigatingUrl is only set for base-URL pages, in credential-stripped form.
        Source = LastNavigatingUrl;
    }

    public bool ProcessCommandFromJS(string cmdsParam)
    {

        if (string.IsNullOrEmpty(cmdsParam))
        {
            return true;
        }

        // Callers must have checked the prefix already, because a string shorter than the prefix
        // makes Substring throw.
        var cmdsString = Uri.UnescapeDataString(cmdsParam.Substring(COMMAND_PREFIX.Length));

        if (string.IsNullOrEmpty(cmdsString))
        {
            return false;
        }

        // Unescaping happens before splitting, so escaped separators also split. '§' separates
        // commands, the first ':' splits name from parameters, and '|' splits parameters.
        // "open:a|b§close" gives open ["a","b"] and close with null Params.
        var cmds = cmdsString.Split('§');

        var webcmd = new WebCSCommandEventArgs();

        var cmdList = new List<CSCommand>();

        // Questo codice ritorna una lista di comandi appaiati ai rispettivi parametri

        // Agiamo solo se i comandi non sono null
        if (cmds != null && cmds.Length > 0)
        {
            // Eseguo la fase di parsign di ogni parametro
            for (int i = 0; i < cmds.Length; i++)
            {
                var cmdWithParams = cmds[i];
                if (!string.IsNullOrEmpty(cmdWithParams))
                {
                    var indexOfDots = cmdWithParams.IndexOf(':');

                    // Inizializzo i dati
                    var command = cmdWithParams;
                    var valuesString = string.Empty;

                    // Se i parametri esistono
                    if (indexOfDots != -1)
                    {
                        command = cmdWithParams.Substring(0, indexOfDots);
                        valuesString = cmdWithParams.Substring(indexOfDots + 1);
                    }

                    // Se il parametro è diverso da null
                    object[]? values = null;
                    var cmdPar = new CSCommand();
                    if (!string.IsNullOrEmpty(valuesString))
                    {
                        // Sulla base della stringa ritorniamo la matrice di parametri
                        values = valuesString.Split('|');
                    }

                    cmdPar.Command = command;
                    cmdPar.Params = values;

                    // Aggiungiamo il comando alla lista
                    cmdList.Add(cmdPar);
                }
            }

            webcmd.Commands = cmdList;

            //Invio del comando
            //Invoco CSCommand se abbiamo registrato il delegate
            WebViewCSCommand?.Invoke(this, webcmd);

            // Returns true and raises the event even when every segment was empty and Commands is
            // an empty list.
            return true;
        }

        return false;
    }

    public void GoBackEnhanced()
    {
        OnGoBackEnhanced?.Invoke(this, EventArgs.Empty);
    }

    public void SetFocus()
    {
        SetAndroidFocus?.Invoke(this, EventArgs.Empty);
        // Also sent as a handler command. Nothing is sent while the view has no handler.
        this.Handler?.Invoke("SetAndroidFocus", EventArgs.Empty);
    }

    [GeneratedRegex("(http[s]?:\\/\\/)([a-zA-Z0-9]*:[a-zA-Z0-9]*@)")]
    public static partial Regex HTTPBasicAuthRegex();
}

public class WebCSCommandEventArgs : EventArgs
{
    public List<CSCommand>? Commands { get; set; }
}
