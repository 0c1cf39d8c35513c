/*
 * A tab-style button view whose bindable properties hold the label text, an optional icon path and
 * an icon size, and whose tap raises Clicked with the tap arguments. Assigning isSelected runs
 * SelectedChange, which animates the label and icon and fades the background toward the app's
 * "Primary" color, or reverses this on the main thread when deselected. AriaLabel is derived from
 * Text and selection, so both Text changes and selection changes raise a change notification for
 * it.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ScuolaMobile.Components.TabButton
{
public partial class TabButton : ContentView
{
public int MyId
{
    get => (int)GetValue(MyIdProperty);
    set => SetValue(MyIdProperty, value);
}

public string Text
{
    get => (string)GetValue(TextProperty);
    set => SetValue(TextProperty, value);
}

/// <summary>
/// AriaLabel has no bindable property of its own, so this notification is what makes bindings
/// re-read it after Text changes.
/// </summary>
static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
{
    if (bindable is TabButton button)
    {
        button.OnPropertyChanged(nameof(AriaLabel));
    }
}

public string ImageSource
{
    get => (string)GetValue(ImageSourceProperty);
    set => SetValue(ImageSourceProperty, value);
}

static void OnImageSourceChanged(BindableObject bindable, object oldValue, object newValue)
{
    var self = (TabButton)bindable;

    // A null or empty path hides the image instead of leaving an empty element in the layout.
    self.iconImage.IsVisible = !string.IsNullOrEmpty(newValue?.ToString());
    self.iconImage.Source = newValue?.ToString();
}

public double IconSize
{
    get => (double)GetValue(IconSizeProperty);
    set => SetValue(IconSizeProperty, value);
}

/// <summary>
/// For example, Text "Home" while selected gives "Home. Selezionato".
/// </summary>
public string AriaLabel => Text + (isSelected ? ". Selezionato" : "");

public event EventHandler Clicked;

private bool _isSelected = false;
public bool isSelected
{
    get => _isSelected;
    // There is no equality check, so assigning the current value again replays the animation and
    // notification.
    set
    {
        _isSelected = value;
        SelectedChange();
    }
}

public static readonly BindableProperty MyIdProperty = BindableProperty.Create(
    "MyId",
    typeof(int),
    typeof(TabButton),
    null,
    BindingMode.TwoWay);

public static readonly BindableProperty TextProperty = BindableProperty.Create(
    "Text",
    typeof(string),
    typeof(TabButton),
    null,
    BindingMode.TwoWay,
    propertyChanged: TextPropertyChanged);

public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
    "ImageSource",
    typeof(string),
    typeof(TabButton),
    null,
    BindingMode.TwoWay,
    propertyChanged: OnImageSourceChanged);

public static BindableProperty IconSizeProperty = BindableProperty.Create(
    "IconSize",
    typeof(double),
    typeof(TabButton),
    40.0,
    BindingMode.TwoWay);

public TabButton()
{
    InitializeComponent();
}

void TabButton_Tapped(object sender, TappedEventArgs e)
{
    Clicked?.Invoke(this, e);
}

void SelectedChange()
{
    if (isSelected)
    {
        Application.Current.Resources.TryGetValue("Primary", out var color);

        var animation = new Animation();
        // Each sub-animation starts from the current value, so an interrupted transition continues
        // from where it stopped. All four span the full 100 ms.
        animation.Add(0, 1, new Animation(v => textlabel.Opacity = v, textlabel.Opacity, 0));
        animation.Add(0, 1, new Animation(v => iconImage.Scale = v, iconImage.Scale, 1.1));
        animation.Add(0, 1, new Animation(v => iconImage.TranslationY = v, iconImage.TranslationY, 10));
        animation.Add(0, 1, new Animation(v => this.BackgroundColor = ColorLerp(Colors.Transparent, (Color)color, v), 0, 1));
        animation.Commit(this, "SelectTab", length: 100);
    }
    else
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The background is cleared at once without fading, while the label opacity restarts
            // from 0 rather than its current value.
            this.BackgroundColor = Colors.Transparent;

            var animation = new Animation();
            animation.Add(0, 1, new Animation(v => iconImage.Scale = v, iconImage.Scale, 1));
            animation.Add(0, 1, new Animation(v => iconImage.TranslationY = v, iconImage.TranslationY, 0));
            animation.Add(0, 1, new Animation(v => textlabel.Opacity = v, 0, 1));
            animation.Commit(this, "UnselectTab", length: 100);
        });
    }

    // In the deselect branch this runs before the queued main-thread work.
    OnPropertyChanged(nameof(AriaLabel));
}

private Color ColorLerp(Color startColor, Color endColor, double time)
{
    // Linear blend of each channel; with time 0.25 from transparent (alpha 0) to an opaque color,
    // alpha becomes 0.25.
    double oneMinusTime = 1.0 - time;
    var a = startColor.Alpha * oneMinusTime + endColor.Alpha * time;
    var r = startColor.Red * oneMinusTime + endColor.Red * time;
    var g = startColor.Green * oneMinusTime + endColor.Green * time;
    var b = startColor.Blue * oneMinusTime + endColor.Blue * time;

    return Color.FromRgba(r, g, b, a);
}
}
}
