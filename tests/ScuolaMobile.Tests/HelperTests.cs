/*
 * Exercises the string extensions (capitalizing, removing whitespace with an optional replacement,
 * stripping HTML tags). It also exercises the animation extensions that toggle, fade out and fade
 * in views placed on the running page.
 */
using ScuolaMobile.Extensions;

namespace ScuolaMobile.Tests;

public class HelperTests
{
    [Fact]
    public void String_extensions()
    {
        Assert.Equal("Pasto", "pasto".Capitalize());
        Assert.Equal("", "".Capitalize());
        Assert.Equal("abc", "a b\tc\n".RemoveWhiteSpaces());
        Assert.Equal("a-b", "a b".RemoveWhiteSpaces("-"));
        // Tags are stripped and runs of whitespace collapse to one space, but a bare '<' that
        // forms no tag is kept.
        Assert.Equal("Ciao mondo a < b", "<p>Ciao</p>  <b class=\"x\">mondo</b>\n a < b".RemoveHTMLTags());
        // Empty input gives null here, while Capitalize returns the empty string.
        Assert.Null("".RemoveHTMLTags());
    }

    [Fact]
    public async Task Animation_extensions_toggle_and_fade_views_on_the_page()
    {
        new Running();
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The labels are added to the page's rootAbsolute layout and animated on the main
            // thread.
            var layout = (AbsoluteLayout)Application.Current!.Windows[0].Page!.FindByName("rootAbsolute");
            var shown = new Label();
            var hidden = new Label { IsVisible = false };
            layout.Add(shown);
            layout.Add(hidden);

            await AnimationsExtensions.ToggleViews(shown, hidden, 50);
            // Rounding to three places allows for an animation that ends just short of 1.
            Assert.Equal((false, 0.0, true, 1.0), (shown.IsVisible, shown.Opacity, hidden.IsVisible, Math.Round(hidden.Opacity, 3)));
            await hidden.FadeOut(50);
            Assert.Equal((false, 0.0), (hidden.IsVisible, hidden.Opacity));
            await hidden.FadeIn(50);
            Assert.Equal((true, 1.0), (hidden.IsVisible, Math.Round(hidden.Opacity, 3)));
        });
    }
}
