/*
 * Plain data holder with three nullable string properties and no behaviour.
 */
namespace ScuolaMobile.Models;

public class PushNotificationEvent
{
    public string? tipo_evento { get; set; }
    public string? colore_evento { get; set; }
    public string? key { get; set; }
    public PushNotificationEvent() { }
}
