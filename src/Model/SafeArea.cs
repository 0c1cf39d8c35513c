/*
 * Edge insets plus a nav bar height; the parameterless constructor leaves every value at 0, which
 * DeviceInfo returns below Android 9.
 */
namespace ScuolaMobile.Model;

public class SafeArea
{
    public SafeArea()
    {
    }

    public SafeArea(double top, double right, double bottom, double left, double navbar = 0)
    {
        Top = top;
        Right = right;
        Bottom = bottom;
        Left = left;
        NavBar = navbar;
    }

    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
    public double Left { get; set; }
    public double NavBar { get; set; }
}
