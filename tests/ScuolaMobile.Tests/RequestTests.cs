/*
 * Tests HTTP requests against a local Server that records each request and answers with queued
 * replies; a null reply never answers. ApiService posts to the address in SCUOLAMOBILE_API_URL.
 * The page's post and custom request commands return their replies through sendRequestBack.
 */
using ScuolaMobile.Services;

namespace ScuolaMobile.Tests;

public class RequestTests
{
    [Fact]
    public async Task ApiService_posts_to_the_portal_api_and_a_request_that_gets_no_answer_times_out()
    {
        using var server = new Server("risposta", null);
        Environment.SetEnvironmentVariable("SCUOLAMOBILE_API_URL", server.Url + "api");

        Assert.Equal("risposta", await new ApiService().PostAsync("{\"a\":1}", "R1"));
        Assert.Equal("POST /api {\"a\":1}", server.Requests[0]);
        // The second queued reply is null, so this GET gets no answer and has to end in a
        // TimeoutException.
        await Assert.ThrowsAsync<TimeoutException>(() => new ApiService().CustomGetAsync(server.Url + "lento", "R2"));
    }

    [Fact]
    public void SendPostRequest_returns_the_trimmed_reply_and_a_timeout_shows_no_connection_until_the_next_reply()
    {
        using var server = new Server("  ok \n", null, "di nuovo");
        var app = new Running(api: server.Url + "api");

        app.Command("sendPostRequest:P1|{\"pasto\":1}");
        // The reply is trimmed before it is passed back.
        app.Reports("page <- window.sendRequestBack(\"P1\",\"ok\")");
        Assert.Equal("POST /api {\"pasto\":1}", server.Requests[0]);

        app.Command("sendPostRequest:P2|{}");
        // P2 meets the null reply, so the longer wait covers the request timeout before the
        // no-connection overlay appears.
        app.Shows(15000, "no connection: shown", "content stopper: shown");
        app.Command("sendPostRequest:P3|{}");
        // The next reply that arrives hides the overlay again.
        app.Reports("page <- window.sendRequestBack(\"P3\",\"di nuovo\")");
        app.Shows("no connection: hidden");
    }

    [Fact]
    public void Custom_requests_go_to_their_address_and_come_back_untrimmed()
    {
        using var server = new Server(" uno ", " due ");
        var app = new Running();

        app.Command($"sendCustomPostRequest:C1|{server.Url}menu|{{\"id\":2}}");
        // Custom requests keep the surrounding spaces.
        app.Reports("page <- window.sendRequestBack(\"C1\",\" uno \")");
        app.Command($"sendCustomGetRequest:C2|{server.Url}mense");
        app.Reports("page <- window.sendRequestBack(\"C2\",\" due \")");
        Assert.Equal(["POST /menu {\"id\":2}", "GET /mense"], server.Requests);
    }
}
