/*
 * Hosts one web view that runs the app's web interface inside a native page, and links the two
 * sides. Native code calls window functions in the page through EvaluateJavaScriptAsync. The page
 * sends batches of commands back through the WebViewCSCommand event, which
 * ExtendedWebViewCSCommand handles on a background thread, posting UI work to the main thread. The
 * header, bottom tab bar, side menu, back button, sliding notification banner and blocking
 * overlays are kept in step with the page's route, the device orientation, the safe-area insets
 * and the dialog state the page reports. Little happens until layout: the constructor wires events
 * and services, and the first OnSizeAllocated builds the web view and the side menu. Push
 * notification data is parsed into openedPushNotification and acted on when the banner is tapped
 * or the page asks. Child photos are cropped, stored in the app data directory and sent to the
 * page as base64.
 */
using CommunityToolkit.Maui.Core;
using Plugin.FirebasePushNotifications;
using ScuolaMobile.Interfaces;
using ScuolaMobile.Model;
using ScuolaMobile.Services;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel.Communication;
using ImageCropper.Maui;
using Microsoft.Maui.Accessibility;
using ScuolaMobile.Models;
using ScuolaMobile.Components;
using ScuolaMobile.Components.TabButton;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using ScuolaMobile.Components.SideMenu;
using System.ComponentModel;
using System.Timers;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.Http.Headers;
using IDeviceInfo = ScuolaMobile.Interfaces.IDeviceInfo;



namespace ScuolaMobile.Screens
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Index of the selected tab. It indexes tabTitleList and navigationUrls and matches the
        /// MyId of the selected TabButton.
        /// </summary>
        private int currentTab = 0;
        /// <summary>
        /// Makes InitializeCustomComponents run only once, on the first size allocation, when
        /// Height is known.
        /// </summary>
        private bool hasInitialized = false;
        /// <summary>
        /// Set as soon as OpenSideMenu starts, but cleared only when the closing animation in
        /// CloseSideMenu finishes.
        /// </summary>
        private bool isMenuOpen = false;
        /// <summary>
        /// Blocks re-entry into OpenMenuButton_Clicked. It is set back to true before that handler
        /// returns.
        /// </summary>
        private bool canOpenMenu = true;
        /// <summary>
        /// DisplayChanged compares new display info against this value, so the orientation layout
        /// is redone only on a real change.
        /// </summary>
        private DisplayOrientation currentOrientation;
        /// <summary>
        /// Insets cached by SetupSafeArea. Menu bounds, the notification slide target and
        /// BrowserModal all read this value, and it stays at its defaults until SetupSafeArea first
        /// runs.
        /// </summary>
        private SafeArea lastSafeArea = new SafeArea();

        //DEPENDENCIES
        private ApiService apiService;
        /// <summary>
        /// Opens the media picker before an image is cropped in ShowImagePicker.
        /// </summary>
        private UploadImage uploadImage;

        /// <summary>
        /// The side menu placed in rootAbsolute. CreateSideMenu replaces it.
        /// </summary>
        private SideMenu menuInstance;
        /// <summary>
        /// The only web view. Every script call goes through it. It is null until the main-thread
        /// work queued by CreateWebView has run, which is why some calls use ?. on it.
        /// </summary>
        private ExtendedWebView CommonExtendedWebView;
        /// <summary>
        /// Store link saved by OpenWrongVersionUsed and opened by ErrorVersionOkClicked.
        /// </summary>
        private string newVersionStoreURL = "";

        /// <summary>
        /// Declared with new, it hides the event inherited from the base page, and
        /// RaisePropertyChanged raises only this one. Because the class lists
        /// INotifyPropertyChanged again, that interface maps to this event.
        /// </summary>
        public new event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Title bound in the header. It comes from tabTitleList or from a dialog title, and every
        /// assignment raises a change, even when the value is the same.
        /// </summary>
        public string currentTabTitle
        {
            get { return _currentTabTitle; }
            set {
                this._currentTabTitle = value;
                this.RaisePropertyChanged(nameof(this.currentTabTitle));
            }
        }

        private string _currentTabTitle = "";
        /// <summary>
        /// Tab titles indexed by tab id 0 to 5, in the same order as navigationUrls.
        /// </summary>
        private string[] tabTitleList = { "Pasto del giorno", "Servizi", "Calendario", "Pagamenti", "Comunicazioni", "Archivio refezione" };

        /// <summary>
        /// True when the current route is deeper than one segment. BackButtonTapped clears it
        /// before sending the back command, so another tap does nothing until the next pageChanged.
        /// </summary>
        private bool canBack = false;

        /// <summary>
        /// Makes the closed handler send the resume script only when an opening was seen first. The
        /// App-level ClosedExternalBrowser event also arrives at that handler.
        /// </summary>
        private bool externalBrowserOpen = false;

        /// <summary>
        /// Last event parsed from push notification data. NotificationClicked acts on it and then
        /// sets it back to null.
        /// </summary>
        PushNotificationEvent? openedPushNotification = null;

        /// <summary>
        /// Toggled by the checkbox image. It is read when a closable banner is closed and is not
        /// reset between banners.
        /// </summary>
        bool NotificationDontShowCheckboxIsChecked = false;
        /// <summary>
        /// When true, RepositionSideMenu does not show the bottom bar again. HideAllControls and
        /// DialogSetup set it.
        /// </summary>
        bool ControlsStayHidden = false;

        /// <summary>
        /// Texts that arrive while a banner is on screen, shown first-in first-out. A queued text
        /// is shown later with the default isClosable of false.
        /// </summary>
        private List<string> queueNotifications = new List<string>();
        bool isShowingNotification = false;
        bool isDialogOpen = false;

        /// <summary>
        /// BindingContext is set before InitializeComponent so that the XAML bindings resolve
        /// against this page and its currentTabTitle.
        /// </summary>
        public MainPage()
        {
            BindingContext = this;
            this.currentTabTitle = this.tabTitleList[0];
            this.SetValue(NavigationPage.HasNavigationBarProperty, false);
            InitializeComponent();
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            apiService = new ApiService();
            uploadImage = new UploadImage();
            Shell.SetNavBarIsVisible(this, false);
            // Push notification handlers are attached once, in the constructor, and stay attached
            // for the life of the page.
            CrossFirebasePushNotification.Current.NotificationReceived += FirebasePushNotification_NotificationReceived;
            CrossFirebasePushNotification.Current.NotificationOpened += FirebasePushNotification_NotificationOpened;
            CrossFirebasePushNotification.Current.TokenRefreshed += FirebasePushNotification_TokenRefreshed;
            // External-browser closings reported at App level go to the same handler as those
            // reported by the web view. The externalBrowserOpen flag decides whether either one
            // acts.
            var app = Application.Current as App;
            app.ClosedExternalBrowser += CommonExtendedWebView_ClosedExternalBrowser;

            // On the first launch, when no "first_start" key exists in the "ScuolaMobile" store,
            // the list of notifications marked as read is cleared and the key is written, so this
            // runs once per install.
            if (!Preferences.Default.ContainsKey("first_start", "ScuolaMobile"))
            {
                //Clean notification preferences
                CustomNotificationManager.clearReadedNotifications();
                Preferences.Default.Set("first_start", true, "ScuolaMobile");
            }
        }

        /// <summary>
        /// Marks the browser as open and tells the page to pause its polling. A bool interpolated
        /// into a string becomes "True", so the script is window.pausePollingBollettini('True').
        /// </summary>
        private void CommonExtendedWebView_OpenedExternalBrowser(object sender, EventArgs e)
        {
            this.externalBrowserOpen = true;
            var script = $"window.pausePollingBollettini('{true}')";
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.CommonExtendedWebView.EvaluateJavaScriptAsync(script);
            });
        }
        /// <summary>
        /// Resumes the page's polling only if an opening was recorded, and clears the flag so a
        /// repeated close event does nothing. The script passes 'False'.
        /// </summary>
        private void CommonExtendedWebView_ClosedExternalBrowser(object sender, EventArgs e)
        {
            if (this.externalBrowserOpen)
            {
                this.externalBrowserOpen = false;
                var script = $"window.pausePollingBollettini('{false}')";
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.CommonExtendedWebView.EvaluateJavaScriptAsync(script);
                });
            }
        }
        /// <summary>
        /// OnSizeAllocated runs on every layout pass. Only the first call builds the custom
        /// components, because NotificationElement needs the page Height to start off screen.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (hasInitialized == false)
            {
                this.hasInitialized = true;
                InitializeCustomComponents();
            }
        }
        /// <summary>
        /// Reads the insets from the platform IDeviceInfo service and spreads them across the page
        /// margin, the web view margin and the page's own content padding. Examples: portrait
        /// insets Top 47, Bottom 34 and NavBar 0 give a PageLayout margin of (0,47,0,34). In
        /// landscape on iOS, Left 44 gives the web view a margin of -44, and the page is told
        /// setContentPadding(44, 44+Right).
        /// </summary>
        private void SetupSafeArea()
        {

            //Get the safe area size
            IDeviceInfo? deviceInfoInstance = DependencyService.Get<IDeviceInfo>();
            lastSafeArea = deviceInfoInstance.GetSafeArea();

            //Set content padding to 0
            this.Padding = new Microsoft.Maui.Thickness(0, 0, 0, 0);
            // In landscape the status bar is hidden, so the top inset is left out of the page
            // margin.
            if (currentOrientation == DisplayOrientation.Landscape)
            {
                //Remove status bar
                deviceInfoInstance.RemoveStatusBar(true);

                // On Android the web content gets no side padding, and the bottom margin includes
                // the navigation bar height.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    //Update webview padding | Left Right Bottom
                    CommonExtendedWebView.EvaluateJavaScriptAsync("window.setContentPadding(0, 0)");
                    //Update page padding | Left Top Right Bottom
                    PageLayout.Margin = new Microsoft.Maui.Thickness(lastSafeArea.Left, 0, lastSafeArea.Right, lastSafeArea.Bottom + lastSafeArea.NavBar);
                }
                else
                {
                    //Update webview padding | Left Right Bottom
                    CommonExtendedWebView.Margin = new Microsoft.Maui.Thickness(-lastSafeArea.Left, 0, -lastSafeArea.Right, -lastSafeArea.Bottom);
                    // On iOS the web view is stretched under the side and bottom insets by
                    // negative margins. The page then pads its own content by the left and right
                    // insets so that content stays inside the safe area.
                    CommonExtendedWebView.EvaluateJavaScriptAsync($"window.setContentPadding({lastSafeArea.Left}, {lastSafeArea.Right})");
                    //Update page padding | Left Top Right Bottom
                    PageLayout.Margin = new Microsoft.Maui.Thickness(lastSafeArea.Left, 0, lastSafeArea.Right, lastSafeArea.Bottom);
                }

            }
            else
            {
                //Show status bar
                deviceInfoInstance.RemoveStatusBar(false);

                //Update page padding | Left Top Right Bottom
                PageLayout.Margin = new Microsoft.Maui.Thickness(lastSafeArea.Left, lastSafeArea.Top, lastSafeArea.Right, lastSafeArea.Bottom + lastSafeArea.NavBar);
                //Update header padding | No Changes
                HeaderNav.Margin = new Microsoft.Maui.Thickness(0, 0, 0, 0);
                //Update webview padding | Left Right Bottom
                CommonExtendedWebView.Margin = new Microsoft.Maui.Thickness(0, 0, 0, 0);
                // Portrait keeps the web view margin at zero but still passes the side insets to
                // the page for its own padding.
                CommonExtendedWebView.EvaluateJavaScriptAsync($"window.setContentPadding({lastSafeArea.Left}, {lastSafeArea.Right})");

            }
        }
        /// <summary>
        /// Rebuilds the web view on the main thread. Any earlier instance is taken out of
        /// PageLayout first, and the new one goes in column 0, row 1. Row 2 is the bottom bar that
        /// showBottomNav sizes. The queued work reads baseUrl when it runs, so baseUrl must be set
        /// before the work executes.
        /// </summary>
        private void CreateWebView()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (CommonExtendedWebView != null)
                {
                    this.PageLayout.Remove(CommonExtendedWebView);
                    CommonExtendedWebView = null!;
                }
                CommonExtendedWebView = new ExtendedWebView();
                CommonExtendedWebView.isAngularApp = true;
                CommonExtendedWebView.BackgroundColor = Colors.White;
                CommonExtendedWebView.BaseUrl = baseUrl;
                CommonExtendedWebView.Source = baseUrl;
                Console.WriteLine(baseUrl);
                PageLayout.Add(CommonExtendedWebView, 0, 1);
                // On Android the web view is placed in the accessibility tree and given a
                // description, so screen readers can reach its content.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    //fix voiceoverforandroid
                    AutomationProperties.SetIsInAccessibleTree(CommonExtendedWebView, true);
                    SemanticProperties.SetDescription(CommonExtendedWebView, "WebView");
                }
                // Each new web view is subscribed to the command, opened-browser and
                // closed-browser events. These are the only ways the page talks back to native
                // code.
                CommonExtendedWebView.WebViewCSCommand += ExtendedWebViewCSCommand;
                CommonExtendedWebView.OpenedExternalBrowser += this.CommonExtendedWebView_OpenedExternalBrowser;
                CommonExtendedWebView.ClosedExternalBrowser += this.CommonExtendedWebView_ClosedExternalBrowser;
            }); 
        }

        /// <summary>
        /// baseUrl is set before CreateWebView so the new view loads the right address. Safe-area
        /// layout is not applied here. It first runs when the page sends enableControls or the
        /// orientation changes.
        /// </summary>
        private void InitializeCustomComponents()
        {
            currentOrientation = DeviceDisplay.Current.MainDisplayInfo.Orientation;
            DeviceDisplay.Current.MainDisplayInfoChanged += DisplayChanged;
            baseUrl = Constants.BASE_URL;
            CreateWebView();
            
            // Moves the banner up by the full page height so it starts off screen.
            // ShowNotification later sets its own start position.
            NotificationElement.TranslationY = -this.Height;

            CreateSideMenu();

            // The cast and the null-forgiving operator assume BottomNav contains a TabButton with
            // MyId 0. The first tab is marked selected to match the initial currentTab.
            var first_button = (TabButton) this.BottomNav.Children.FirstOrDefault(c => (c as TabButton)?.MyId == 0)!;
            first_button.isSelected = true;

            // All native controls stay hidden until the page sends enableControls.
            HideAllControls(true);
        }
        /// <summary>
        /// Replaces any existing menu with a new one built for the current orientation. It starts
        /// behind the content with ZIndex -1 and ignores input until OpenSideMenu raises it.
        /// AnchorY 0 makes the ScaleY animations grow and shrink from the top edge. The closing
        /// call collapses ScaleY to 0 and hides the menu items.
        /// </summary>
        private void CreateSideMenu()
        {
            if (menuInstance != null)
            {
                rootAbsolute.Remove(menuInstance);
                menuInstance = null!;
            }
            menuInstance = new SideMenu(currentOrientation);
            menuInstance.ItemClicked += MenuInstance_ItemClicked;
            menuInstance.LogoutClicked += MenuInstance_LogoutClicked;
            rootAbsolute.Add(menuInstance);
            menuInstance.ZIndex = -1;
            menuInstance.InputTransparent = true;
            AbsoluteLayout.SetLayoutFlags(menuInstance, AbsoluteLayoutFlags.WidthProportional);
            menuInstance.AnchorY = 0;
            CloseSideMenu();
        }

        /// <summary>
        /// The menu is closed before the confirmation appears. On "Si", baseUrl goes back to the
        /// constant, and window.resetApp receives that address in double quotes. The page handles
        /// the rest of the logout.
        /// </summary>
        private async Task LogoutLogic()
        {
            CloseSideMenu();
            bool answer = await this.DisplayAlert("Logout", "Sei sicuro di voler effettuare il logout?", "Si", "Annulla");
            if (answer)
            {
                this.baseUrl = Constants.BASE_URL;
                CommonExtendedWebView?.EvaluateJavaScriptAsync("window.resetApp(\"" + baseUrl + "\")");
            }
        }
        private void MenuInstance_LogoutClicked(object sender, EventArgs e)
        {
            // Started without waiting, so the click handler returns while the confirmation is
            // still open.
            LogoutLogic();
        }

        /// <summary>
        /// The sender is cast to NavigationItem. Its ActionId goes through indirectTabClick, where
        /// ids above 5 open a dialog in the page instead of a tab.
        /// </summary>
        private void MenuInstance_ItemClicked(object sender, EventArgs e)
        {
            
            var clickedElement = (sender as NavigationItem)!;
            indirectTabClick(clickedElement.ActionId);
            CloseSideMenu();
        }

        /// <summary>
        /// Acts only when the orientation really changes. The menu is closed first, because its
        /// bounds and background depend on the orientation being replaced.
        /// </summary>
        private void DisplayChanged(object? sender, DisplayInfoChangedEventArgs e)
        {
            if (e.DisplayInfo.Orientation != currentOrientation)
            {
                CloseSideMenu();
                currentOrientation = e.DisplayInfo.Orientation;
                UpdateViewToOrientation();
            }
        }

        /// <summary>
        /// The bottom bar is changed only in portrait, because RepositionSideMenu keeps it
        /// collapsed in landscape. The menu and info buttons are both hidden and made to ignore
        /// taps, and ControlsStayHidden records the state for later layout passes.
        /// </summary>
        private void HideAllControls(bool doHide)
        {
            ControlsStayHidden = doHide;
            if (currentOrientation == DisplayOrientation.Portrait)
            {
                showBottomNav(!doHide);
            }
            OpenMenuWrapper.IsVisible = !doHide;
            OpenInfoWrapper.IsVisible = !doHide;
            OpenMenuWrapper.InputTransparent = doHide;
            OpenInfoWrapper.InputTransparent = doHide;
        }

        /// <summary>
        /// SetupSafeArea runs first because the menu layout that follows reads lastSafeArea.
        /// Android passes a left offset of 0 to the menu, while other platforms pass the left
        /// inset.
        /// </summary>
        private void UpdateViewToOrientation()
        {
            SetupSafeArea();
            if(DeviceInfo.Platform == DevicePlatform.Android)
            {
                menuInstance?.SetElementsOfMenu(currentOrientation, 0);
            }
            else
            {
                menuInstance?.SetElementsOfMenu(currentOrientation, lastSafeArea.Left);
            }
            RepositionSideMenu();
            UpdateTopBar();
        }
        /// <summary>
        /// Landscape shows the text title and hides the logo. Portrait does the reverse.
        /// </summary>
        private void UpdateTopBar()
        {
            if(currentOrientation == DisplayOrientation.Landscape)
            {
                TopLogo.IsVisible = false;
                TopTitle.IsVisible = true;
            }
            else
            {
                TopLogo.IsVisible = true;
                TopTitle.IsVisible = false;
            }
        }
        /// <summary>
        /// Recomputes menu bounds and the page background on the main thread from the current
        /// header height and insets. Portrait example: Height 800, header 60, Top 47, bottom bar
        /// 70, Bottom 34 and NavBar 0 give HeaderHeight 107 and a menu height of 800-107-70-34-0 =
        /// 589, at full proportional width.
        /// </summary>
        private void RepositionSideMenu()
        {
            MainThread.BeginInvokeOnMainThread(() => {
                
                double HeaderHeight = 0;

                if (currentOrientation == DisplayOrientation.Portrait)
                {
                    HeaderHeight = this.HeaderNav.Height + lastSafeArea.Top;
                    if (!ControlsStayHidden)
                    {
                        showBottomNav(true);
                    }
                    menuInstance.BackgroundColor = Colors.Transparent;
                    menuInstance.MaximumWidthRequest = this.Width;
                    var menuHeight = this.Height - HeaderHeight - BottomNav.Height - lastSafeArea.Bottom - lastSafeArea.NavBar;
                    AbsoluteLayout.SetLayoutBounds(menuInstance, new Rect(0, HeaderHeight, 1, menuHeight));
                    AbsoluteLayout.SetLayoutFlags(menuInstance, AbsoluteLayoutFlags.WidthProportional);
                    //Change color of background for app and menu
                    Application.Current.Resources.TryGetValue("Primary", out object myColor);
                    // Two stops at the same offset 0.5 make a hard split: the top half of the page
                    // background is the Primary color and the bottom half is black. Those colors
                    // show through the top and bottom safe-area margins.
                    var GStops = new GradientStopCollection();
                    GStops.Add(new GradientStop(myColor as Color, 0.5f));
                    GStops.Add(new GradientStop(Colors.Black, 0.5f));
                    this.Background = new LinearGradientBrush(GStops, new Point(0, 0), new Point(0, 1));
                }
                else
                {
                    // In landscape the status bar is hidden, so the top inset is not added. The
                    // menu is capped at half the page width, and a width of -1 lets AbsoluteLayout
                    // size it to its content.
                    HeaderHeight = this.HeaderNav.Height;
                    showBottomNav(false);
                    menuInstance.BackgroundColor = Colors.White;
                    menuInstance.MaximumWidthRequest = this.Width * 0.5;
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        AbsoluteLayout.SetLayoutBounds(menuInstance, new Rect(lastSafeArea.Left, HeaderHeight, -1, this.Height - HeaderHeight));
                        this.Background = new SolidColorBrush(Colors.Black);
                    }
                    else
                    {
                        // On iOS the menu is shifted left by the inset and lengthened by the
                        // bottom inset, matching the negative web view margins set in
                        // SetupSafeArea.
                        AbsoluteLayout.SetLayoutBounds(menuInstance, new Rect(-lastSafeArea.Left, HeaderHeight, -1, this.Height - HeaderHeight + lastSafeArea.Bottom));
                        Application.Current.Resources.TryGetValue("Primary", out object myColor);
                        this.Background = new SolidColorBrush((Color)myColor);
                    }
                    AbsoluteLayout.SetLayoutFlags(menuInstance, AbsoluteLayoutFlags.None);
                }
            });
        }

        /// <summary>
        /// Each batch runs in order on a new background thread. Params are positional, so each case
        /// reads fixed indices. Request cases are started without waiting and answer later by
        /// requestID. UI cases post their work to the main thread.
        /// </summary>
        private void ExtendedWebViewCSCommand(object sender, WebCSCommandEventArgs e)
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                
                foreach (var command in e.Commands)
                {
                    
                    var requestID = "";
                    var url = "";
                    var jsonParams = "";
                    switch (command.Command)
                    {
                        // Params[0] is parsed as a bool, and bool.Parse accepts "true" or "false"
                        // in any case. The layout is refreshed before controls are shown, so the
                        // first display uses current insets.
                        case "enableControls":
                            MainThread.BeginInvokeOnMainThread(() => {
                                this.UpdateViewToOrientation();
                                var doShow = bool.Parse(command.Params[0].ToString()!);
                                this.HideAllControls(!doShow);

                                // One-shot timer: 2000 ms after enableControls, the splash fades
                                // over 500 ms. Only after the fade ends is the status bar switched
                                // to light content and rotation enabled through the platform
                                // service.
                                var timer = new System.Timers.Timer(2000);
                                timer.Elapsed += async (source, e) =>
                                {
                                    Animation hideSplash = new Animation();
                                    hideSplash.Add(0, 1, new Animation(v => this.SplashContent.Opacity = v,
                                            this.SplashContent.Opacity, 0));
                                    hideSplash.Commit(this, "SplashFade",
                                        length: 500, easing: Easing.CubicOut, finished: (_, _) =>
                                        {
                                            this.statusBar.StatusBarStyle = StatusBarStyle.LightContent;
                                            DependencyService.Get<IDeviceInfo>()?.ChangeEnabledRotation(true);
                                        });
                                };
                                timer.AutoReset = false;
                                timer.Enabled = true;

                                // Images stored earlier are sent to the page only when controls
                                // are being shown.
                                if(doShow == true)
                                {
                                    this.sendImagesFirstTime();
                                }
                                
                            });
                            break;
                        // Params are [requestID, JSON body]. The answer returns through
                        // window.sendRequestBack with the same id.
                        case "sendPostRequest":
                            requestID = command.Params[0].ToString()!;
                            jsonParams = command.Params[1].ToString()!;
                            this.SendPostRequestAsync(jsonParams, requestID);
                            break;
                        // Params are [requestID, url, JSON body], and the answer returns the same
                        // way as for sendPostRequest.
                        case "sendCustomPostRequest":
                            requestID = command.Params[0].ToString()!;
                            url = command.Params[1].ToString()!;
                            jsonParams = command.Params[2].ToString()!;
                            this.SendCustomPostRequestAsync(url, jsonParams, requestID);
                            break;
                        // Params are [requestID, url].
                        case "sendCustomGetRequest":
                            requestID = command.Params[0].ToString()!;
                            url = command.Params[1].ToString()!;
                            this.SendCustomGetRequestAsync(url, requestID);
                            break;
                        // Params are [requestID, url]. The modal's result returns later through
                        // window.modalClosedResult.
                        case "openModalView":
                            MainThread.BeginInvokeOnMainThread(() => {
                                requestID = command.Params[0].ToString()!;
                                url = command.Params[1].ToString()!;
                                this.OpenLoginModal(url, requestID);
                            });
                            break;
                        // Params are [requestID, title, message, button text]. window.alertClosed
                        // fires once the user dismisses the alert.
                        case "showAlert":
                            MainThread.BeginInvokeOnMainThread(() => {
                                requestID = command.Params[0].ToString()!;
                                var title = command.Params[1].ToString()!;
                                var message = command.Params[2].ToString()!;
                                var okButtonText = command.Params[3].ToString()!;
                                this.ShowAlert(title, message, okButtonText, requestID);
                            });
                            break;
                        // Params are [requestID, title, message, confirm text, cancel text].
                        case "showConfirmAlert":
                            MainThread.BeginInvokeOnMainThread(() => {
                                requestID = command.Params[0].ToString()!;
                                var title = command.Params[1].ToString()!;
                                var message = command.Params[2].ToString()!;
                                var confirmButtonText = command.Params[3].ToString()!;
                                var cancelButtonText = command.Params[4].ToString()!;
                                this.ShowConfirmAlert(title, message, confirmButtonText, cancelButtonText, requestID);
                            });
                            break;
                        case "showNotification":
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var text = command.Params[0].ToString()!;
                                this.ShowNotification(text, false);
                            });
                            break;
                        // Same as showNotification, but the banner gets a close button and a
                        // "don't show again" checkbox.
                        case "showNotificationClosable":
                            Console.WriteLine("ShowNotificationClosable");
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var text = command.Params[0].ToString()!;
                                this.ShowNotification(text, true);
                            });
                            break;
                        // Params[0] is the child id that names the stored file and is passed back
                        // to window.choosedImage.
                        case "chooseChildImage":
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var childId = command.Params[0].ToString()!;
                                this.ShowImagePicker(childId);
                            });
                            break;
                        case "deleteChildImage":
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var childId = command.Params[0].ToString()!;
                                this.DeleteChildImage(childId);
                            });
                            break;
                        // The page reports that its own dialog opened. Params[0] becomes the
                        // header title.
                        case "isOpeningAngularDialog":
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var dialogTitle = command.Params[0].ToString()!;

                                this.DialogSetup(true, dialogTitle);
                            });
                            break;
                        case "isClosingAngularDialog":
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                this.DialogSetup(false, "");
                            });
                            break;
                        // Params[0] is the store link opened when the user confirms the version
                        // alert.
                        case "appHasWrongVersion":
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var urlStore = command.Params[0].ToString()!;

                                this.OpenWrongVersionUsed(urlStore);
                            });
                            break;
                        // Params[0] is parsed as a bool. True shows the maintenance overlay, and
                        // false hides it.
                        case "appInManutenzione":
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var doShow = bool.Parse(command.Params[0].ToString()!);

                                this.OpenCloseInManutenzione(doShow);
                            });
                            break;
                        case "refreshPushNotificationToken":
                            UpdateAuthorizationStatusAsync();
                            break;
                        // Tab selection runs on the main thread. CheckIfBackShouldAppear is called
                        // from here and posts its own animation work to the main thread.
                        case "pageChanged":
                            var currentUrl = command.Params[0].ToString()!;
                            MainThread.BeginInvokeOnMainThread(() => this.ChangeTabSelected(currentUrl));
                            this.CheckIfBackShouldAppear(currentUrl);
                            break;
                        // Lets the page pull a notification that was opened before it was ready.
                        // Nothing happens if no event is stored.
                        case "checkIfOpenedNotificationExists":
                        {
                            if (this.openedPushNotification != null)
                            {
                                this.NotificationClicked(this, null);
                            }
                                break;
                        }
                    }
                }
                
            }).Start();
        }

        /// <summary>
        /// Counts the path pieces split on '/' after the query and fragment are cut off. Example:
        /// "/pagamenti/dettaglio?id=3" becomes "/pagamenti/dettaglio", which splits into "",
        /// "pagamenti" and "dettaglio", giving 3 &gt; 2, so the button is shown. "/home" gives 2,
        /// so it is hidden. An empty url or empty baseUrl gives -1, so it is hidden.
        /// </summary>
        private void CheckIfBackShouldAppear(string currentUrl)
        {

            var toShowLevel = 0;
            if (String.IsNullOrEmpty(baseUrl) || String.IsNullOrEmpty(currentUrl))
            {
                toShowLevel = -1;
            }
            else
            {
                //remove url params
                currentUrl = currentUrl.Split('?')[0].Split('#')[0];

                toShowLevel = currentUrl.Split('/').Length;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (toShowLevel != -1 && toShowLevel > 2)
                {
                    // The start position and opacity are reset before sliding in, so every
                    // qualifying pageChanged replays the 300 ms entrance.
                    this.BackButton.TranslationX = -20;
                    this.BackButton.Opacity= 0;
                    this.BackButton.IsVisible = true;
                    this.BackButtonPadding.IsVisible = true;

                    Animation showBackButton = new Animation();
                    showBackButton.Add(0, 1, new Animation(v => this.BackButton.TranslationX = v,
                            this.BackButton.TranslationX, 0));
                    showBackButton.Add(0, 1, new Animation(v => this.BackButton.Opacity = v,
                            this.BackButton.Opacity, 1));
                    showBackButton.Commit(this, "ShowingBackButton", length: 300);

                    this.canBack = true;
                }
                else
                {
                    this.canBack = false;

                    Animation hideBackButton = new Animation();
                    hideBackButton.Add(0, 1, new Animation(v => this.BackButton.TranslationX = v,
                            this.BackButton.TranslationX, -20));
                    hideBackButton.Add(0, 1, new Animation(v => this.BackButton.Opacity = v,
                            this.BackButton.Opacity, 0));
                    // IsVisible is cleared only when the slide-out ends, so the button stays
                    // visible while it animates away.
                    hideBackButton.Commit(this, "HidingBackButton", length: 300, finished: (_, _) =>
                    {
                        this.BackButton.IsVisible = false;
                        this.BackButtonPadding.IsVisible = false;
                    });
                }
            });
        }

        /// <summary>
        /// Turns any string into a JavaScript string literal through JSON serialization, with
        /// quotes and escapes added. A null value becomes "". Example: a"b becomes "a\"b".
        /// </summary>
        private static string JsString(string? value)
        {
            return JsonSerializer.Serialize(value ?? "");
        }

        /// <summary>
        /// The response is trimmed before it is sent back. A successful reply also hides the
        /// no-connection overlay. On TimeoutException the overlay is shown and nothing is sent back
        /// for that requestID.
        /// </summary>
        private async Task SendPostRequestAsync(string jsonParams, string requestID)
        {
            string result;
            try
            {
                result = (await this.apiService.PostAsync(jsonParams, requestID)).Trim();
                var script = $"window.sendRequestBack({JsString(requestID)},{JsString(result)})";
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CommonExtendedWebView.EvaluateJavaScriptAsync(script);
                    this.ShowNoConnectionAlert(false);
                });
            }
            catch (TimeoutException exception)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.ShowNoConnectionAlert(true);
                });
            }
        }

        /// <summary>
        /// Unlike SendPostRequestAsync, the result is passed back untrimmed and the connection
        /// overlay is left unchanged.
        /// </summary>
        private async Task SendCustomPostRequestAsync(string url, string jsonParams, string requestID)
        {
            string result = (await this.apiService.CustomPostAsync(url, jsonParams, requestID));
            var script = $"window.sendRequestBack({JsString(requestID)},{JsString(result)})";
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CommonExtendedWebView.EvaluateJavaScriptAsync(script);
            });
        }

        private async Task SendCustomGetRequestAsync(string url, string requestID)
        {
            string result = (await this.apiService.CustomGetAsync(url, requestID));

            var script = $"window.sendRequestBack({JsString(requestID)},{JsString(result)})";
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CommonExtendedWebView.EvaluateJavaScriptAsync(script);
            });
        }

        /// <summary>
        /// Opens a BrowserModal that receives the cached insets. Its Exit event reports the outcome
        /// to the page.
        /// </summary>
        private void OpenLoginModal(string url, string requestID)
        {
            var modalOpen = new BrowserModal(url, requestID, lastSafeArea);
            modalOpen.Exit += ModalOpen_Exit;
            this.Navigation.PushModalAsync(modalOpen);
        }

        /// <summary>
        /// A null id or result reaches the page as an empty string, because JsString turns null
        /// into "".
        /// </summary>
        private void ModalOpen_Exit(object? sender, BrowserModalEventArgs e)
        {
            var script = $"window.modalClosedResult({JsString(e.modalID?.ToString())},{JsString(e.modalResult?.ToString())})";
            CommonExtendedWebView.EvaluateJavaScriptAsync(script);
        }

        private async Task ShowAlert(string title, string message, string buttonText, string requestID)
        {
            await this.DisplayAlert(title, message, buttonText);
            var script = $"window.alertClosed({JsString(requestID)})";
            CommonExtendedWebView.EvaluateJavaScriptAsync(script);
        }

        /// <summary>
        /// The id and the answer are joined into one string. Example: requestID "5" and answer true
        /// give window.confirmAlertClosed("5,True").
        /// </summary>
        private async Task ShowConfirmAlert(string title, string message, string confirmButtonText, string cancelButtonText, string requestID)
        {
            bool answer = await this.DisplayAlert(title, message, confirmButtonText, cancelButtonText);
            var script = $"window.confirmAlertClosed({JsString($"{requestID},{answer}")})";
            CommonExtendedWebView.EvaluateJavaScriptAsync(script);
        }

        /// <summary>
        /// Shows one banner at a time and skips texts already marked as read. A text that arrives
        /// while a banner is on screen is queued and returns here once the current banner has slid
        /// away. The banner starts its height plus 50 above the top and slides to lastSafeArea.Top
        /// in 500 ms. It then takes screen-reader focus, and it hides either after 3 s or when the
        /// close button is pressed.
        /// </summary>
        private void ShowNotification(string text, bool isClosable = false)
        {

            if (!CustomNotificationManager.checkIfNotificationWasAlreadyRead(text))
            {
                if (this.isShowingNotification)
                {
                    queueNotifications.Add(text);
                    return;
                }

                if (!isClosable)
                {
                    this.NotificationDontShow.IsVisible = false;
                    this.NotificationClose.IsVisible = false;
                }
                else
                {
                    this.NotificationDontShow.IsVisible = true;
                    this.NotificationClose.IsVisible = true;
                }
                this.isShowingNotification = true;

                this.NotificationText.Text = text;
                NotificationElement.TranslationY = -NotificationElement.Height - 50;
                NotificationElement.IsVisible = true;

                Animation showNotification = new Animation();
                showNotification.Add(0, 1, new Animation(v => NotificationElement.TranslationY = v,
                        NotificationElement.TranslationY, lastSafeArea.Top));
                showNotification.Commit(this, "ShowingNotification", length: 500, finished: (_, _) =>
                {
                    NotificationElement.SetSemanticFocus();

                    Animation hideNotification = new Animation();
                    // Built after the slide-in ends, so its start value is the final on-screen
                    // position.
                    hideNotification.Add(0, 1, new Animation(v => NotificationElement.TranslationY = v,
                            NotificationElement.TranslationY, -NotificationElement.Height - 50));

                    // Waits 3 s, slides the banner away, clears the busy flag and shows the next
                    // queued text.
                    async Task showingNotificationFinished()
                    {
                        await Task.Delay(3000);
                        hideNotification.Commit(this, "HidingNotification", length: 500, finished: (_, _) => {
                            NotificationElement.IsVisible = false;
                            this.isShowingNotification = false;
                            if(queueNotifications.Count > 0)
                            {
                                var elementToShow = queueNotifications[0];
                                queueNotifications.RemoveAt(0);
                                this.ShowNotification(elementToShow);
                            }
                        });
                    }

                    if (!isClosable)
                    {
                        Task.Run(showingNotificationFinished);
                    }
                    else
                    {
                        // The variable is assigned first so the handler body can refer to itself
                        // and unsubscribe. That way each banner handles only one close click.
                        EventHandler tempEvent = (_, _) => { };
                        tempEvent = (_, _) =>
                        {
                            hideNotification.Commit(this, "HidingNotification", length: 500, finished: (_, _) => {
                                NotificationElement.IsVisible = false;
                                this.isShowingNotification = false;
                                if (queueNotifications.Count > 0)
                                {
                                    var elementToShow = queueNotifications[0];
                                    queueNotifications.RemoveAt(0);
                                    this.ShowNotification(elementToShow);
                                }
                            });
                            // The text is recorded as read only if the checkbox is ticked when the
                            // banner is closed. It is then skipped by later ShowNotification
                            // calls.
                            if (this.NotificationDontShowCheckboxIsChecked)
                            {
                                CustomNotificationManager.addNotificationoToReaded(text);
                            }

                            this.NotificationClose.Clicked -= tempEvent;
                        };
                        NotificationClose.Clicked += tempEvent;
                    }
                });
            }
        }

        /// <summary>
        /// Needs StorageWrite permission: Granted or Limited continues, anything else triggers a
        /// request, and a refusal ends silently. The picked photo opens in a square oval cropper.
        /// On success, existing files for the child are deleted, the crop is saved in
        /// AppDataDirectory as "[childId]_" plus the picked file name, and it is sent to the page
        /// as base64.
        /// </summary>
        private async Task ShowImagePicker(string childId)
        {
            var crtStatusWrite = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            switch (crtStatusWrite)
            {
                case PermissionStatus.Granted:
                    break;
                case PermissionStatus.Limited:
                    break;
                default:
                    var statusWrite = await Permissions.RequestAsync<Permissions.StorageWrite>();
                    switch (statusWrite)
                    {
                        case PermissionStatus.Granted:
                            break;
                        case PermissionStatus.Limited:
                            break;
                        default:
                            return;
                    }
                    break;
            }
            var image = await this.uploadImage.OpenMediaPickerAsync();

            new ImageCropper.Maui.ImageCropper
            {
                PageTitle = "Ritaglia",
                AspectRatioX = 1,
                AspectRatioY = 1,
                CropShape = ImageCropper.Maui.ImageCropper.CropShapeType.Oval,
                CancelButtonTitle = "Annulla",
                CropButtonTitle = "Fatto",
                Success = (imageFile) =>
                {
                    this.Dispatcher.Dispatch(async () =>
                    {
                        var newImage = new FileResult(imageFile);

                        var childImages = GetAllChildImages();
                        foreach (var imagePath in childImages)
                        {
                            // The lookbehind and lookahead take the text between the first '[' and
                            // the following ']' in the path. Example: ".../[12]_photo.jpg" gives
                            // "12".
                            var testId = Regex.Match(imagePath, @"(?<=\[)(.*?)(?=\])").Value;
                            if (testId == childId)
                            {
                                File.Delete(imagePath);
                            }
                        }


                        using (var stream = await newImage.OpenReadAsync())
                        {
                            // The name keeps the picked file's own name and extension. Example:
                            // child 12 and photo.jpg give "[12]_photo.jpg". GetAllChildImages
                            // lists only jpg, jpeg and png files.
                            string targetFile = Path.Combine(FileSystem.Current.AppDataDirectory, "[" + childId + "]_" + image.FileName);

                            using (var outputStream = File.Create(targetFile))
                            {
                                // Copy the contents of the received filestream to the output stream, and save it in
                                // the directory

                                await stream.CopyToAsync(outputStream);

                                // The output file is closed before it is reopened for reading, so
                                // the copied bytes are written before ConvertImageToBase64 reads
                                // them.
                                outputStream.Close();

                                var base64String = ConvertImageToBase64(targetFile);
                                var script = $"window.choosedImage({childId},'{base64String}')";
                                CommonExtendedWebView.EvaluateJavaScriptAsync(script);

                            }
                        }

                    });
                }
            }.Show(this, image.FullPath);

        }

        /// <summary>
        /// Deletes every top-level image in the app data directory whose bracketed id equals
        /// childId, so duplicates left for that child are removed too.
        /// </summary>
        private void DeleteChildImage(string childId)
        {

            var childImages = GetAllChildImages();
            foreach (var imagePath in childImages)
            {
                var testId = Regex.Match(imagePath, @"(?<=\[)(.*?)(?=\])").Value;
                if (testId == childId)
                {
                    File.Delete(imagePath);
                }
            }
        }

        /// <summary>
        /// Mirrors a dialog opened or closed in the page. While a dialog is open, the info button
        /// becomes a close button, the menu button is hidden and ignores taps, the header shows the
        /// dialog title and the bottom bar is collapsed in portrait. ControlsStayHidden keeps
        /// RepositionSideMenu from showing the bar again. canBack is left as it is, so closing the
        /// dialog can restore the back button.
        /// </summary>
        private void DialogSetup(bool isOpen, string dialogTitle = "")
        {
            isDialogOpen = isOpen;
            ControlsStayHidden = isOpen;
            if (currentOrientation == DisplayOrientation.Portrait)
            {
                showBottomNav(!isOpen);
            }
            if (isOpen)
            {
                OpenPageInfoControl.Source = "close_icon";
                SemanticProperties.SetDescription(OpenInfoWrapper, "Chiudi");
                OpenMenuWrapper.Opacity = 0;
                OpenMenuWrapper.InputTransparent = true;
                this.currentTabTitle = dialogTitle;

                if (this.canBack)
                {
                    Animation hideBackButton = new Animation();
                    hideBackButton.Add(0, 1, new Animation(v => this.BackButton.TranslationX = v,
                            this.BackButton.TranslationX, -20));
                    hideBackButton.Add(0, 1, new Animation(v => this.BackButton.Opacity = v,
                            this.BackButton.Opacity, 0));
                    hideBackButton.Commit(this, "HidingBackButton", length: 300, finished: (_, _) =>
                    {
                        this.BackButton.IsVisible = false;
                        this.BackButtonPadding.IsVisible = false;
                    });
                }
            }
            else
            {
                OpenPageInfoControl.Source = "white_info";
                SemanticProperties.SetDescription(OpenInfoWrapper, "Informazioni");
                OpenMenuWrapper.Opacity = 1;
                OpenMenuWrapper.InputTransparent = false;
                // On close, the title is taken from the current tab again, not from the title
                // shown before the dialog.
                this.currentTabTitle = this.tabTitleList[currentTab];

                if (this.canBack)
                {
                    this.BackButton.TranslationX = -20;
                    this.BackButton.Opacity = 0; 
                    this.BackButton.IsVisible = true;
                    this.BackButtonPadding.IsVisible = true;

                    Animation showBackButton = new Animation();
                    showBackButton.Add(0, 1, new Animation(v => this.BackButton.TranslationX = v,
                            this.BackButton.TranslationX, 0));
                    showBackButton.Add(0, 1, new Animation(v => this.BackButton.Opacity = v,
                            this.BackButton.Opacity, 1));
                    showBackButton.Commit(this, "ShowingBackButton", length: 300);
                }
            }
        }

        /// <summary>
        /// Stores the store link and shows the blocking overlay with the version alert.
        /// </summary>
        private void OpenWrongVersionUsed(string storeUrl)
        {
            this.newVersionStoreURL = storeUrl;
            ContentStopper.IsVisible = true;
            VersionErrorAlert.IsVisible = true;
        }

        /// <summary>
        /// ContentStopper is shared with the side menu, the no-connection alert and the version
        /// alert. Each one sets its visibility independently, so hiding it here also hides it for
        /// them.
        /// </summary>
        private void OpenCloseInManutenzione(bool inManutenzione)
        {
            ContentStopper.IsVisible = inManutenzione;
            InManutenzioneAlert.IsVisible = inManutenzione;
        }

        /// <summary>
        /// Registers with the plugin, then after a one-shot 1 s timer sends the current token to
        /// the page.
        /// </summary>
        private async Task UpdateAuthorizationStatusAsync()
        {
            await CrossFirebasePushNotification.Current.RegisterForPushNotificationsAsync();
            var timer = new System.Timers.Timer(1000);
            timer.Elapsed += (_, _) => {
                this.SendPushNotificationsTokenAPI();
                
            };
            timer.AutoReset = false;
            timer.Enabled = true;
        }

        /// <summary>
        /// Hands the new token to the plugin and forwards it to the page.
        /// </summary>
        void FirebasePushNotification_TokenRefreshed(object? sender, FirebasePushNotificationTokenEventArgs e)
        {
            CrossFirebasePushNotification.Current.HandleTokenRefresh(e.Token);
            SendPushNotificationsTokenAPI();
        }

        /// <summary>
        /// On Android the event fields are flat data keys, and an event is stored only when "key"
        /// is present. On other platforms they arrive inside the "evento" text. In both cases a
        /// non-closable banner shows the title and body joined by a newline. It appears even when
        /// no event was stored, and tapping it then does nothing.
        /// </summary>
        void FirebasePushNotification_NotificationReceived(object? sender, FirebasePushNotificationDataEventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // Missing event type or color stay null here, unlike in the opened handler, which
                // turns them into empty strings.
                if(e.Data.TryGetValue("key", out var keyValue) && keyValue != null)
                {
                    e.Data.TryGetValue("tipo_evento", out var eventValue);
                    e.Data.TryGetValue("colore_evento", out var colorValue);
                    this.openedPushNotification = new PushNotificationEvent()
                    {
                        tipo_evento = eventValue?.ToString(),
                        colore_evento = colorValue?.ToString(),
                        key = keyValue.ToString()
                    };
                }
                else
                {
                    this.openedPushNotification = null;
                }

                MainThread.BeginInvokeOnMainThread(() => {
                    ShowNotification(e.Data["title"].ToString() + "\n" + e.Data["body"].ToString(), false);
                });
            }
            else
            {
                object element;

                if (e.Data.TryGetValue("evento", out element))
                {
                    try
                    {
                        // The evento value arrives as a single block of text. After quotes,
                        // newlines and braces are stripped and the last character is dropped, it
                        // is split into key=value pairs on ';'. For example, "tipo_evento =
                        // bollettino; key = 7;" becomes a dictionary with two entries. A pair
                        // without '=', a repeated key or a missing field throws, and the catch
                        // clears any earlier stored event.
                        element = element.ToString().Replace("\"", "").Replace("\n", "").Replace("{", "").Replace("}", "").Trim();
                        element = element.ToString()!.Remove(element.ToString().Length - 1);
                        var data = element.ToString().Split(';').Select(x => x.Split('=')).ToDictionary(x => x[0].Trim(), x => x[1].Trim());

                        this.openedPushNotification = new PushNotificationEvent
                        {
                            tipo_evento = data["tipo_evento"],
                            colore_evento = data["colore_evento"],
                            key = data["key"]
                        };
                    }
                    catch
                    {
                        this.openedPushNotification = null;
                    }
                }
                else
                {
                    this.openedPushNotification = null;
                }

                MainThread.BeginInvokeOnMainThread(() => {
                    ShowNotification(e.Data["aps.alert.title"].ToString() + "\n" + e.Data["aps.alert.body"].ToString(), false);
                });
            }
        }
        /// <summary>
        /// Only stores the event and shows no banner. The page later calls
        /// checkIfOpenedNotificationExists, which leads to NotificationClicked.
        /// </summary>
        void FirebasePushNotification_NotificationOpened(object? sender, FirebasePushNotificationResponseEventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (e.Data.TryGetValue("key", out var keyValue))
                {
                    e.Data.TryGetValue("tipo_evento", out var eventValue);
                    e.Data.TryGetValue("colore_evento", out var colorValue);
                    this.openedPushNotification = new PushNotificationEvent
                    {
                        tipo_evento = eventValue != null ? eventValue.ToString() : "",
                        colore_evento = colorValue != null ? colorValue.ToString() : "",
                        key = keyValue.ToString()
                    };
                }
                else
                {
                    this.openedPushNotification = null;
                }
            }
            else
            {
                if (e.Data.TryGetValue("evento", out var element))
                {
                    try
                    {
                        // This uses the same parsing as for received notifications, but here a
                        // missing field becomes an empty string. Only malformed pairs or repeated
                        // keys throw, and the catch clears the stored event.
                        element = element.ToString().Replace("\"", "").Replace("\n", "").Replace("{", "").Replace("}", "").Trim();
                        element = element.ToString()!.Remove(element.ToString().Length - 1);
                        var data = element.ToString().Split(';').Select(x => x.Split('=')).ToDictionary(x => x[0].Trim(), x => x[1].Trim());

                        data.TryGetValue("tipo_evento", out var eventValue);
                        data.TryGetValue("colore_evento", out var colorValue);
                        data.TryGetValue("key", out var keyValue);
                        
                        this.openedPushNotification = new PushNotificationEvent
                        {
                            tipo_evento = eventValue ?? "",
                            colore_evento = colorValue ?? "",
                            key = keyValue ?? ""
                        };
                    }
                    catch
                    {
                        this.openedPushNotification = null;
                    }
                }
                else
                {
                    this.openedPushNotification = null;
                }
            }
        }

        /// <summary>
        /// Runs on the main thread. The device id comes from the platform IDeviceInfo service.
        /// Android takes the plugin's token, and other platforms take the token from that same
        /// service. The token, id and platform name go to window.pushNotificationTokenUpdate as
        /// string literals.
        /// </summary>
        private void SendPushNotificationsTokenAPI()
        {
            MainThread.BeginInvokeOnMainThread(() => {
                var deviceID = DependencyService.Get<IDeviceInfo>().GetDeviceUUID();
                string token;
                string platform;
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    token = CrossFirebasePushNotification.Current.Token;
                    platform = "android";
                }
                else
                {
                    token = DependencyService.Get<IDeviceInfo>()!.PushNotificationDeviceToken()!;
                    platform = "ios";
                }


                var scriptFunction = $"window.pushNotificationTokenUpdate({JsString(token)}, {JsString(deviceID?.ToString())}, {JsString(platform)})";

                this.CommonExtendedWebView.EvaluateJavaScriptAsync(scriptFunction);
            });
        }

        /// <summary>
        /// Collapses or restores row 2 of PageLayout, where the bottom bar sits, between 0 and 70
        /// units.
        /// </summary>
        public void showBottomNav(bool show)
        {
            if (show)
            {
                this.PageLayout.RowDefinitions[2].Height = 70;
            }
            else
            {
                this.PageLayout.RowDefinitions[2].Height = 0;
            }
        }

        /// <summary>
        /// Builds a JavaScript array literal with one object per stored image that has a bracketed
        /// id. Files without brackets are skipped. Example: "[3]_a.png" gives {childId: 3,
        /// base64Data: '...'},. The trailing comma is valid in a JavaScript array, and no images
        /// gives window.initializeExistingImages([]).
        /// </summary>
        public void sendImagesFirstTime()
        {
            var childImages = GetAllChildImages();
            string childrenObjects = "";
            foreach (var imagePath in childImages)
            {
                var id = Regex.Match(imagePath, @"(?<=\[)(.*?)(?=\])").Value;

                if (id != "")
                {
                    var base64String = ConvertImageToBase64(imagePath);

                    childrenObjects += "{childId: " + id + ", base64Data: '" + base64String + "'},";
                }
            }
            var script = "window.initializeExistingImages([" + childrenObjects + "])";

            CommonExtendedWebView.EvaluateJavaScriptAsync(script);
        }

        /// <summary>
        /// Reads the whole file into memory in one call, and the length is cast to Int32, and
        /// returns it as base64 text without a data-URI prefix.
        /// </summary>
        public string ConvertImageToBase64(string imagePath)
        {
            // Read the file and convert it to Byte Array
            using (FileStream fileStream = File.OpenRead(imagePath))
            {
                using (BinaryReader br = new BinaryReader(fileStream))
                {
                    Byte[] bytes = br.ReadBytes((Int32)fileStream.Length);

                    // Convert Byte[] to Base64 String
                    return Convert.ToBase64String(bytes);
                }
            }
        }

        /// <summary>
        /// Lists every top-level jpg, jpeg and png file in the app data directory, grouped by
        /// extension in that order, and not only child photos. Callers filter the list by the
        /// bracketed id.
        /// </summary>
        public string[] GetAllChildImages()
        {
            var childImages = new List<string>();
            string[] allowedFileExtensions = { "jpg", "jpeg", "png" };
            SearchOption searchOption = SearchOption.TopDirectoryOnly;

            foreach (string fileExtension in allowedFileExtensions)
            {
                childImages.AddRange(Directory.GetFiles(FileSystem.Current.AppDataDirectory, string.Format("*.{0}", fileExtension), searchOption));
            }

            return childImages.ToArray();
        }

        private void ChangeTabSelected(string currentUrl) {
            var toChangeTabID = 0;

            // Leading slashes are removed so the path can be prefix-matched against names that
            // have none. Example: "/" becomes "", which goes to the else branch and selects tab 0.
            currentUrl = currentUrl.TrimStart('/');

            if (!String.IsNullOrEmpty(baseUrl) && !String.IsNullOrEmpty(currentUrl))
            {
                //remove url params
                currentUrl = currentUrl.Split('?')[0].Split('#')[0];

                // Find returns the first entry that is a prefix of the path, so list order decides
                // between overlapping names. For example, "/pagamenti/dettaglio?id=3#top" becomes
                // "pagamenti/dettaglio", which matches "pagamenti" and selects tab 3. A path that
                // matches no entry leaves the selected tab as it is.
                toChangeTabID = navigationUrls.IndexOf(navigationUrls.Find(currentUrl.StartsWith)!);
                if (toChangeTabID != -1)
                {
                    indirectTabClick(toChangeTabID);
                }
            }
            else
            {
                indirectTabClick(toChangeTabID);
            }
        }

        /// <summary>
        /// Ignored while a banner is on screen. It only asks the page to navigate and does not
        /// change isSelected, currentTab or the title. indirectTabClick updates those, for example
        /// when a pageChanged command arrives.
        /// </summary>
        private void TabButton_Clicked(object sender, EventArgs e)
        {
            if (isShowingNotification) return;
            var oldTab = (TabButton)this.BottomNav.Children.FirstOrDefault(c => (c as TabButton)?.MyId == this.currentTab)!;
            var newTab = ((TabButton)sender);
            if (oldTab != newTab)
            {
                this.NavigateWebView(newTab.MyId);
            }
        }

        /// <summary>
        /// Ids up to 5 are tabs. When the tab changes, the old and new buttons swap selection, the
        /// title is updated and the page is told to navigate. The web view gets focus on every
        /// call. Larger ids are passed to window.gotoDialog instead.
        /// </summary>
        private void indirectTabClick(int navId)
        {
            if (navId <= 5)
            {
                var oldTab = (TabButton) this.BottomNav.Children.FirstOrDefault(c => (c as TabButton)?.MyId == this.currentTab)!;
                var newTab = (TabButton) this.BottomNav.Children.FirstOrDefault(c => {
                    var item = (c as TabButton);
                    return (item is TabButton && item.MyId == navId);
                })!;
                if (oldTab != newTab)
                {
                    if(oldTab != null)
                    {
                        oldTab.isSelected = false;
                    }
                    if (newTab != null)
                    {
                        newTab.isSelected = true;
                    }
                    currentTab = navId;
                    this.currentTabTitle = tabTitleList[currentTab];
                    this.NavigateWebView(currentTab);
                }
                CommonExtendedWebView.SetFocus();
            }
            else
            {
                CommonExtendedWebView?.EvaluateJavaScriptAsync($"window.gotoDialog({navId})");
            }
        }

        protected void RaisePropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Base address loaded by CreateWebView and sent to window.resetApp at logout. An empty
        /// value makes the route checks fall back to tab 0 and a hidden back button.
        /// </summary>
        public string baseUrl {
            get { return _baseUrl;}
            set { 
                _baseUrl = value;
                this.RaisePropertyChanged(nameof(this.baseUrl));
            }
        }

        private string _baseUrl = "";
        /// <summary>
        /// Route prefixes indexed by tab id, in the same order as tabTitleList. ChangeTabSelected
        /// matches them as prefixes, and NavigateWebView sends them to window.goto.
        /// </summary>
        private List<string> navigationUrls = new List<string>() { "home" , "servizietariffe", "calendario", "pagamenti", "comunicazioni", "archivio" };

        private void NavigateWebView(int tabToNavigate)
        {

            // An index past the end of the list, or an entry equal to "notavailable", shows an
            // alert instead of navigating.
            if (navigationUrls.Count > tabToNavigate && navigationUrls[tabToNavigate] != "notavailable")
            {
                CommonExtendedWebView?.EvaluateJavaScriptAsync("window.goto(\"" + navigationUrls[tabToNavigate] + "\")");
            }
            else
            {
                this.DisplayAlert("Non disponibile", "Questa pagina al momento non è disponibile", "Ok");

            }
        }

        /// <summary>
        /// Bounds are recomputed before toggling, so the menu matches the current orientation and
        /// header height. canOpenMenu is released in the same call, because the animations only
        /// start here and are not awaited.
        /// </summary>
        private void OpenMenuButton_Clicked(object sender, TappedEventArgs e)
        {
            if (!canOpenMenu)
            {
                return;
            }
            canOpenMenu = false;
            RepositionSideMenu();
            if (isMenuOpen)
            {
                CloseSideMenu();
                canOpenMenu = true;
            }
            else
            {
                OpenSideMenu();
                canOpenMenu = true;
            }
        }

        /// <summary>
        /// Does nothing while the side menu is open. With a page dialog open, it tells the page to
        /// close the dialog and restores the native controls at once. Otherwise it asks the page to
        /// open its info page.
        /// </summary>
        private void TopRightFunctionTapped(object sender, TappedEventArgs e)
        {
            if (!isMenuOpen)
            {
                if (this.isDialogOpen)
                {
                    this.CommonExtendedWebView.EvaluateJavaScriptAsync("window.closeDialog()");
                    this.DialogSetup(false);
                }
                else
                {
                    this.CommonExtendedWebView.EvaluateJavaScriptAsync("window.openInfoPage()");
                }
            }
        }

        /// <summary>
        /// Runs on the main thread. ContentStopper is placed below the header to catch taps on the
        /// content behind the menu. The menu is raised to ZIndex 100 and made interactive. For the
        /// first half of the 300 ms animation ScaleY grows to 1, and for the second half the items
        /// fade in. isMenuOpen is set before the animation ends.
        /// </summary>
        private void OpenSideMenu()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {

                //Set and Update the content stopper layout
                if (this.currentOrientation == DisplayOrientation.Portrait)
                {
                    AbsoluteLayout.SetLayoutBounds(ContentStopper, new Rect(0, this.HeaderNav.Height + lastSafeArea.Top, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(ContentStopper, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional);
                }
                else
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        // Android landscape uses an absolute width, from the left inset to the
                        // page width minus the right inset, with proportional height only.
                        AbsoluteLayout.SetLayoutBounds(ContentStopper, new Rect(
                            lastSafeArea.Left,
                            this.HeaderNav.Height,
                            this.Width - lastSafeArea.Right,
                            1));
                        AbsoluteLayout.SetLayoutFlags(ContentStopper, AbsoluteLayoutFlags.HeightProportional);
                    }
                    else
                    {
                        AbsoluteLayout.SetLayoutBounds(ContentStopper, new Rect(0, this.HeaderNav.Height, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(ContentStopper, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional);
                    }
                }

                var hasToSetWidth = true;

                OpenMenuButton.Source = "close_icon";
                SemanticProperties.SetDescription(OpenMenuWrapper, "Chiudi menù principale");
                menuInstance.InputTransparent = false;
                menuInstance.ZIndex = 100;

                Animation showMenu = new Animation();
                showMenu.Add(0, 0.5, new Animation(v => {
                    // The first frame that sees a measured width (not -1) widens the menu by the
                    // left inset, once for each opening. CloseSideMenu resets WidthRequest.
                    if (hasToSetWidth && menuInstance.Width != -1)
                    {
                        hasToSetWidth = false;
                        menuInstance.WidthRequest = menuInstance.Width + lastSafeArea.Left;
                    }
                    menuInstance.ScaleY = v; }, menuInstance.ScaleY, 1));
                showMenu.Add(0.5, 1, new Animation(v => menuInstance.SetElementsOpacity(v),
                    0, 1));
                showMenu.Commit(this, "OpeningMenu", length: 300);

                isMenuOpen = true;
                SemanticScreenReader.Announce("Menu aperto");
                ContentStopper.IsVisible = true;
            });
            
        }

        /// <summary>
        /// Fades the items out, then collapses ScaleY to 0 over 300 ms. ContentStopper is hidden at
        /// once, but the menu keeps taking input until the animation ends. At that point input is
        /// turned off, the width goes back to automatic, the landscape scroll is reset,
        /// ContentStopper gets full-page bounds again and isMenuOpen is cleared.
        /// </summary>
        private void CloseSideMenu()
        {
            OpenMenuButton.Source = "menu_icon";
            SemanticProperties.SetDescription(OpenMenuWrapper, "Menù principale");

            Animation hideMenu = new Animation();
            hideMenu.Add(0, 0.5, new Animation(v => menuInstance.SetElementsOpacity(v),
                    1, 0));
            hideMenu.Add(0.5, 1, new Animation(v => menuInstance.ScaleY = v, menuInstance.ScaleY, 0));
            hideMenu.Commit(this, "ClosingMenu", length: 300, finished: (_, _) =>
            {
                menuInstance.InputTransparent = true;
                menuInstance.WidthRequest = -1;
                if (currentOrientation == DisplayOrientation.Landscape)
                {
                    menuInstance.ResetScroll();
                }
                AbsoluteLayout.SetLayoutBounds(ContentStopper, new Rect(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(ContentStopper, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional);
                isMenuOpen = false;
            });

            SemanticScreenReader.Announce("Menu chiuso");
            ContentStopper.IsVisible = false;
        }

        /// <summary>
        /// Opens the saved store link in the external browser.
        /// </summary>
        private async void ErrorVersionOkClicked(object sender, EventArgs e)
        {
            await Browser.Default.OpenAsync(newVersionStoreURL, BrowserLaunchMode.External);
        }

        /// <summary>
        /// Any access level other than full Internet shows the no-connection overlay.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.ConstrainedInternet || e.NetworkAccess != NetworkAccess.Internet)
            {
                this.ShowNoConnectionAlert(true);
            }
            else
            {
                this.ShowNoConnectionAlert(false);
            }
        }

        private void ShowNoConnectionAlert(bool toShow)
        {
            ContentStopper.IsVisible = toShow;
            NoConnectionAlert.IsVisible = toShow;
        }

        /// <summary>
        /// The back request goes to window.mauiBack only while canBack is true. Clearing it first
        /// makes repeated taps do nothing until the next route change.
        /// </summary>
        private void BackButtonTapped(object sender, TappedEventArgs e)
        {
            if (this.canBack)
            {
                this.canBack = false;
                this.CommonExtendedWebView.EvaluateJavaScriptAsync("window.mauiBack()");
            }
        }

        /// <summary>
        /// Tells the page to navigate using the stored event type, key and color, then updates only
        /// the native tab state. "bollettino" maps to the pagamenti tab (3), "comunicazione" to
        /// comunicazioni (4), and any other type to tab 0. NavigateWebView is not called, because
        /// the page navigates itself. The event is then cleared, so it is handled once.
        /// </summary>
        private void NotificationClicked(object sender, TappedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if(this.openedPushNotification != null)
                {
                    this.CommonExtendedWebView.EvaluateJavaScriptAsync($"window.pushNotificationNavigate({JsString(this.openedPushNotification.tipo_evento)}, {JsString(this.openedPushNotification.key)}, {JsString(this.openedPushNotification.colore_evento ?? "")})");

                    var navId = 0;
                    switch (this.openedPushNotification.tipo_evento)
                    {
                        case "bollettino":
                            navId = this.navigationUrls.IndexOf("pagamenti");
                            break;
                        case "comunicazione":
                            navId = this.navigationUrls.IndexOf("comunicazioni");
                            break;
                    }

                    this.currentTabTitle = this.tabTitleList[navId];

                    var oldTab = (TabButton)this.BottomNav.Children.FirstOrDefault(c => (c as TabButton)?.MyId == this.currentTab)!;
                    var newTab = (TabButton)this.BottomNav.Children.FirstOrDefault(c =>
                    {
                        var item = (c as TabButton);
                        return (item is TabButton && item.MyId == navId);
                    });
                    if (oldTab != newTab)
                    {
                        if (oldTab != null)
                        {
                            oldTab.isSelected = false;
                        }
                        if (newTab != null)
                        {
                            newTab.isSelected = true;
                        }

                        this.currentTab = navId;
                    }

                    this.openedPushNotification = null;
                }
            });
        }

        /// <summary>
        /// Flips the "don't show again" state and swaps the checkbox image to match.
        /// </summary>
        private void NotificationDontShowClicked(object sender, TappedEventArgs e)
        {
            this.NotificationDontShowCheckboxIsChecked = !this.NotificationDontShowCheckboxIsChecked;
            if (this.NotificationDontShowCheckboxIsChecked)
            {
                this.NotificationDontShow.Source = "checkbox_checked";
            }
            else
            {
                this.NotificationDontShow.Source = "checkbox_unchecked";
            }
        }
    }
}
