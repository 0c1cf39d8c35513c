/*
 * Shows a splash view whose content is built entirely from its XAML markup by InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace ScuolaMobile.Components;

public partial class SplashScreen : ContentView
{
    public SplashScreen()
	{
		InitializeComponent();
    }
}
