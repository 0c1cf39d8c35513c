/*
 * Builds a side navigation menu: a list of NavigationItem entries shown in NavigationList, an app
 * version label and a logout tap target. The constructor lays out the items for the starting
 * orientation, then makes the view its own binding context so TextAppVersion can bind.
 * SetElementsOfMenu can be called again later to rebuild the whole list with a new orientation or
 * left inset. Item and logout taps are passed on through ItemClicked and LogoutClicked, which need
 * a subscriber before any tap arrives. SetElementsOpacity and ResetScroll act on the current list
 * and scroll view.
 */
using System.Collections.ObjectModel;
using ScuolaMobile.Extensions;
using CommunityToolkit.Maui.Behaviors;
using ScuolaMobile.Services;
using System.ComponentModel;

namespace ScuolaMobile.Components.SideMenu;

public partial class SideMenu : ContentView, INotifyPropertyChanged
{
    public int RowHeight = 60;
    public string textAppVersion { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler ItemClicked;
    public event EventHandler LogoutClicked;

    /// <summary>
    /// The setter raises PropertyChanged so a label bound to this property refreshes whenever a new
    /// value is assigned.
    /// </summary>
    public string TextAppVersion
    {
        get => textAppVersion;
        set
        {
            textAppVersion = value;
            OnPropertyChanged(nameof(TextAppVersion));
        }
    }


    public SideMenu(Microsoft.Maui.Devices.DisplayOrientation startingOrientation)
    {
        InitializeComponent();

        // The first layout uses no extra left inset; callers pass a real inset on later calls.
        SetElementsOfMenu(startingOrientation, 0);
        // This runs after the list is built, so the bindings resolve against this view, including
        // TextAppVersion.
        BindingContext = this;

        // The label shows the version string, then the build string in parentheses, then a
        // trailing space.
        TextAppVersion = $"{AppInfo.Current.VersionString} ({AppInfo.Current.BuildString}) ";

        var tapGestureRecognizer = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };
        tapGestureRecognizer.Tapped += logoutButtonClicked;
        LogoutButton.GestureRecognizers.Add(tapGestureRecognizer);
    }

    private void logoutButtonClicked(object sender, TappedEventArgs e)
    {
        // Passes on the tapped logout view as sender, along with its tap arguments.
        LogoutClicked.Invoke(sender, e);
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void SetElementsOfMenu(Microsoft.Maui.Devices.DisplayOrientation rotation, double paddingLeft)
    {
        // The left padding adds a fixed 20 to the inset, so an inset of 30 gives 50 on the left,
        // while the right side stays at 20.
        LogoutButton.Padding = new Thickness(paddingLeft + 20, 0, 20, 0);
        // Looked up once and used as the background for the first two shared items.
        Application.Current.Resources.TryGetValue("Primary", out var primary);

        ObservableCollection<NavigationItem> items = new ObservableCollection<NavigationItem>();
        // Only Landscape adds the five black entries with ActionId 0 to 4; every other orientation
        // value takes the else branch and gets only the shared entries.
        if (rotation == Microsoft.Maui.Devices.DisplayOrientation.Landscape)
        {
            items.AddRange(
                new List<NavigationItem>()
                {
                    new NavigationItem()
                    {
                        Icon = "pasto_icon",
                        Text = "Pasto",

                        Background = Colors.Black,
                        ContentColor = Colors.White,
                        IconColor = Colors.White,
                        PaddingLeft = paddingLeft,
                        ActionId = 0,
                    },
                    new NavigationItem()
                    {
                        Icon = "services_icon",
                        Text = "Servizi",

                        Background = Colors.Black,
                        ContentColor = Colors.White,
                        IconColor = Colors.White,
                        PaddingLeft = paddingLeft,
                        ActionId = 1
                    },
                    new NavigationItem()
                    {
                        Icon = "calendar_icon",
                        Text = "Calendario",

                        Background = Colors.Black,
                        ContentColor = Colors.White,
                        IconColor = Colors.White,
                        PaddingLeft = paddingLeft,
                        ActionId = 2
                    },
                    new NavigationItem()
                    {
                        Icon = "payment_icon",
                        Text = "Pagamenti",

                        Background = Colors.Black,
                        ContentColor = Colors.White,
                        IconColor = Colors.White,
                        PaddingLeft = paddingLeft,
                        ActionId = 3
                    },
                    new NavigationItem()
                    {
                        Icon = "notice_icon",
                        Text = "Comunicazioni",

                        Background = Colors.Black,
                        ContentColor = Colors.White,
                        IconColor = Colors.White,
                        PaddingLeft = paddingLeft,
                        ActionId = 4
                    }
                }

            );

            // headerSep2 is shown only while the landscape entries are at the top of the list.
            headerSep2.IsVisible = true;
        }
        else
        {
            headerSep2.IsVisible = false;
        }

        // These five entries are added in every orientation. Their ActionId values of 5 to 9 stay
        // the same either way, so one id always means the same entry.
        items.AddRange(
            new List<NavigationItem>()
            {
                new NavigationItem()
                {
                    Icon = "archive_icon",
                    Text = "Archivio refezione",
                    Background = (Color)primary!,
                    ContentColor = Colors.White,
                    IconColor = Colors.White,
                    PaddingLeft = paddingLeft,
                    ActionId = 5
                },
                new NavigationItem()
                {
                    Icon = "edit_image_icon",
                    Text = "Modifica foto profilo figlio/a",
                    Background = (Color)primary!,
                    ContentColor = Colors.White,
                    IconColor = Colors.White,
                    PaddingLeft = paddingLeft,
                    ActionId = 6
                },
                new NavigationItem()
                {
                    Icon = "authorization_icon",
                    Text = "Autorizzazioni",

                    Background = Colors.White,
                    ContentColor = Colors.Black,
                    IconColor = Colors.Black,
                    PaddingLeft = paddingLeft,
                    ActionId = 7
                },
                new NavigationItem()
                {
                    Icon = "privacy_icon",
                    Text = "Informativa sulla privacy",

                    Background = Colors.White,
                    ContentColor = Colors.Black,
                    IconColor = Colors.Black,
                    PaddingLeft = paddingLeft,
                    ActionId = 8
                },
                new NavigationItem()
                {
                    Icon = "attestati_icon",
                    Text = "Attestazione pagamenti",

                    Background = Colors.White,
                    ContentColor = Colors.Black,
                    IconColor = Colors.Black,
                    PaddingLeft = paddingLeft,
                    ActionId = 9
                },
            }
        );


        // A divider is shown only when the next item has the same background, which hides it where
        // the colour changes. In landscape, the fifth black item comes before a primary one and
        // gets no divider. The last item always keeps its divider. Each rebuild makes new items,
        // so the forwarding handler is attached to the new ones only.
        foreach (var item in items)
        {
            item.ItemClicked += (s, e) => ItemClicked.Invoke(s, e);
            var i = items.IndexOf(item);
            if (i < items.Count - 1)
                item.HasDividerVisible = items[i + 1].Background == item.Background;
            else
                item.HasDividerVisible = true;
        }

        // Replaces the previous items source with the new list.
        BindableLayout.SetItemsSource(NavigationList, items);
    }

    public void SetElementsOpacity(double newOpacity)
    {
        // Every item in the current source is cast to NavigationItem, matching the list set by
        // SetElementsOfMenu.
        foreach (var item in BindableLayout.GetItemsSource(NavigationList))
        {
            ((NavigationItem)item).Opacity = newOpacity;
        }
    }

    public void ResetScroll()
    {
        // Jumps to the top with no animation; the call returns without awaiting the scroll.
        ScrollSideMenu.ScrollToAsync(0, 0, false);
    }
}
