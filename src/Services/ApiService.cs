/*
 * Sends the portal's HTTP requests through one shared HttpClient and returns each response body as
 * a string. PostAsync posts JSON to Constants.API_URL, which is read again on every call so the
 * environment variable takes effect. CustomPostAsync and CustomGetAsync take any address. All
 * three go through SendAsync, which logs the client's timeout cancellation and rethrows it as
 * TimeoutException.
 */
using System.Text;

namespace ScuolaMobile.Services;

/// <summary>
/// The portal's requests. A request that gets no answer within Constants.REQUEST_TIMEOUT throws
/// TimeoutException.
/// </summary>
public class ApiService
{
    private static readonly HttpClient client = new HttpClient { Timeout = Constants.REQUEST_TIMEOUT };

    public Task<string> PostAsync(string jsonParams, string requestID)
    {
        return CustomPostAsync(Constants.API_URL, jsonParams, requestID);
    }

    public Task<string> CustomPostAsync(string url, string jsonParams, string requestID)
    {
        return SendAsync(new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(jsonParams, Encoding.UTF8, "application/json")
        }, requestID);
    }

    public Task<string> CustomGetAsync(string url, string requestID)
    {
        return SendAsync(new HttpRequestMessage(HttpMethod.Get, url), requestID);
    }

    private static async Task<string> SendAsync(HttpRequestMessage request, string requestID)
    {
        try
        {
            using var response = await client.SendAsync(request);
            // The body is read whatever the status code, so a non-success answer does not throw
            // here.
            return await response.Content.ReadAsStringAsync();
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
        {
            Console.WriteLine("{0} Request {1} to {2} timed out", Constants.LOG_PREFIX, requestID, request.RequestUri);
            throw new TimeoutException(ex.Message, ex);
        }
    }
}
