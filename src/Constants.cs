namespace ScuolaMobile;

public static class Constants
{
    public const string LOG_PREFIX = "[ScuolaMobile]";

    /// <summary>
    /// The portal's web app; the login modal closes when it comes back under this address.
    /// </summary>
    public const string BASE_URL = "https://school-portal.example/";

    /// <summary>
    /// The portal API that sendPostRequest posts to. SCUOLAMOBILE_API_URL, when set, replaces it.
    /// </summary>
    public static string API_URL => Environment.GetEnvironmentVariable("SCUOLAMOBILE_API_URL") ?? BASE_URL + "api/";

    public static readonly TimeSpan REQUEST_TIMEOUT = TimeSpan.FromSeconds(10);
}
