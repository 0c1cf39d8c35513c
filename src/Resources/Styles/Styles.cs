/*
 * ResourceDictionary subclass that fills itself by calling InitializeComponent on construction.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ScuolaMobile.Model;

namespace ScuolaMobile.Resources.Styles;

public partial class Styles : ResourceDictionary
{
	public Styles()
	{
		InitializeComponent();
    }
}
