using ScuolaMobile.Model;

namespace ScuolaMobile.Screens;

/// <summary>
/// Shows a page of the portal's login flow. Exit is raised once: with the address that brought
/// the web view back under the portal's base, or with a null result when the user closes it.
/// </summary>
public partial class BrowserModal : ContentPage
{
    public event EventHandler<BrowserModalEventArgs>? Exit;

    private readonly string requestID;
    private bool hasExited = false;

    public BrowserModal(string url, string requestID, SafeArea safeArea)
    {
        InitializeComponent();
        this.requestID = requestID;
        Header.Padding = new Thickness(safeArea.Left, safeArea.Top, safeArea.Right, 0);
        ModalWebView.BaseUrl = Constants.BASE_URL;
        ModalWebView.Source = url;
        ModalWebView.BaseUrlNavigating += ModalWebView_BaseUrlNavigating;
    }

    private void ModalWebView_BaseUrlNavigating(object? sender, WebNavigatingEventArgs e)
    {
        Close(e.Url);
    }

    private void CloseButton_Clicked(object? sender, EventArgs e)
    {
        Close(null);
    }

    private void Close(string? result)
    {
        if (hasExited)
        {
            return;
        }
        hasExited = true;
        Navigation.PopModalAsync();
        Exit?.Invoke(this, new BrowserModalEventArgs { modalID = requestID, modalResult = result });
    }
}

public class BrowserModalEventArgs : EventArgs
{
    public string? modalID { get; set; }
    public string? modalResult { get; set; }
}
