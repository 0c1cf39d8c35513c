namespace ScuolaMobile.Services;

public class UploadImage
{
    /// <summary>
    /// The photo the user picks from the gallery, or null when the picker is dismissed.
    /// </summary>
    public Task<FileResult?> OpenMediaPickerAsync()
    {
        return MediaPicker.Default.PickPhotoAsync();
    }
}
