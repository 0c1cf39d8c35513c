// Stand-in for the ImageCropper.Maui package, which the registry does not serve. Cropping is drawn
// by the phone; this stand-in takes the picked photo as the user's crop and hands it to Success.
namespace ImageCropper.Maui;

public class ImageCropper
{
    public enum CropShapeType { Rectangle, Oval }

    public string? PageTitle { get; set; }
    public int AspectRatioX { get; set; }
    public int AspectRatioY { get; set; }
    public CropShapeType CropShape { get; set; }
    public string? CancelButtonTitle { get; set; }
    public string? CropButtonTitle { get; set; }
    public Action<string>? Success { get; set; }

    public void Show(Page page, string imageFile)
    {
        Success?.Invoke(imageFile);
    }
}
