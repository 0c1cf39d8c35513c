/*
 * Fade helpers for MAUI views; ToggleViews cross-fades in sequence, fading one view out fully
 * before fading the other in, so a swap takes twice the duration (400 ms by default).
 */
namespace ScuolaMobile.Extensions;

public static class AnimationsExtensions
{
    public static async Task ToggleViews(View viewToHide, View viewToShow, uint duration = 200)
    {
        // Stops any running fades so they cannot overwrite the opacities set below.
        viewToShow.CancelAnimations();
        viewToHide.CancelAnimations();

        viewToShow.Opacity = 0;
        viewToShow.IsVisible = false;
        await viewToHide.FadeTo(0, duration, Easing.SinOut);

        viewToHide.Opacity = 0;
        viewToHide.IsVisible = false;

        viewToShow.IsVisible = true;

        await viewToShow.FadeTo(1, duration, Easing.SinIn);
    }

    public static async Task FadeIn(this View view, uint duration = 200)
    {
        view.Opacity = 0;
        view.IsVisible = true;
        await view.FadeTo(1, duration, Easing.SinIn);
    }

    public static async Task FadeOut(this View view, uint duration = 200)
    {
        await view.FadeTo(0, duration, Easing.SinOut);

        view.IsVisible = false;
    }
}
