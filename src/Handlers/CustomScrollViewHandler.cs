/*
 * Subclasses MAUI's ScrollViewHandler without adding or overriding any member.
 */
using Android.Views;
using Microsoft.Maui.Handlers;
using ScuolaMobile.Helpers;

namespace ScuolaMobile.Handlers;

public class CustomScrollViewHandler : ScrollViewHandler
{
}
