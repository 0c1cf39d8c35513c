/*
 * A tappable navigation row that keeps its look in plain properties and raises its own
 * PropertyChanged when the colors, opacity or padding change, so bindings refresh. A tap runs
 * TapCommand, which raises ItemClicked with this item as sender.
 */
namespace ScuolaMobile.Components;

using Microsoft.Maui.Controls;
using System;
using System.ComponentModel;
using System.Windows.Input;

public partial class NavigationItem : ContentView, INotifyPropertyChanged {
    public int ActionId { get; set; } = -1;
    public bool HasDividerVisible { get; set; }
    public string Icon { get; set; } = null;
    public string Text { get; set; } = null;
    public Color Background { get; set; } = null;
    Color contentColor = Colors.Black;
    public Color ContentColor {
        get => contentColor; set {
            contentColor = value;
            OnPropertyChanged(nameof(ContentColor));
        }
    }
    Color iconColor = Colors.Black;
    public Color IconColor {
        get => iconColor; set {
            iconColor = value;
            OnPropertyChanged(nameof(IconColor));
        }
    }
    double opacity;
    /// <summary>
    /// Hides the inherited Opacity; the setter only stores the field and notifies through this
    /// class's event.
    /// </summary>
    public new double Opacity { get => opacity; set {
            opacity = value;
            OnPropertyChanged(nameof(Opacity));
        }
    }


    Thickness padding;
    public new Thickness Padding {
        get {
            return padding;
        } set {
            padding = value;
            OnPropertyChanged(nameof(Padding));
        }
    }
    /// <summary>
    /// Write-only; for example, 10 gives Thickness(30, 0, 20, 0): 20 is added on the left, the
    /// right is 20 and top and bottom are zero.
    /// </summary>
    public double PaddingLeft { set => Padding = new Thickness(value + 20, 0, 20, 0); }

    /// <summary>
    /// Hides the inherited event; OnPropertyChanged below raises this one.
    /// </summary>
    public new event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event EventHandler ItemClicked;
    ICommand _tapCommand;
    public ICommand TapCommand {
        // Built on the first read and cached, so every later read returns the same command.
        get => _tapCommand ??= new Command(() => {
            ItemClicked?.Invoke(this, EventArgs.Empty);
        });
    }
    public NavigationItem() {
        InitializeComponent();
    }

}
