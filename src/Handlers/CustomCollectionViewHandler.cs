/*
 * Subclasses MAUI's Android CollectionViewHandler; the empty constructor adds no behaviour to the
 * base handler.
 */
using Android.OS;
using Microsoft.Maui.Controls.Handlers.Items;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace ScuolaMobile.Handlers;

public class CustomCollectionViewHandler : CollectionViewHandler
{
    public CustomCollectionViewHandler()
    {
    }
}
