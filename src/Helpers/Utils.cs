/*
 * Turns physical pixels into device-independent units by dividing by display density.
 */
namespace ScuolaMobile.Helpers;

public static class Utils
{
    public static double PixelsToDp(int pixels)
    {
        return pixels / DeviceDisplay.Current.MainDisplayInfo.Density;
    }
}
