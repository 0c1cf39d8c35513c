using System.Net;
using System.Net.Sockets;
using System.Text;

// MAUI keeps static state (the current application, Essentials, DependencyService): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScuolaMobile.Tests;

/// <summary>The app started as the example starts it, on the stand-in phone, with what the phone reports.</summary>
sealed class Running
{
    public readonly Phone.Phone Phone;
    readonly List<string> lines = new();

    public Running(string? storage = null, string platform = "Android", string? api = null)
    {
        Environment.SetEnvironmentVariable("SCUOLAMOBILE_DATA", storage ?? NewStorage());
        Environment.SetEnvironmentVariable("SCUOLAMOBILE_PLATFORM", platform);
        Environment.SetEnvironmentVariable("SCUOLAMOBILE_API_URL", api);
        Phone = global::Phone.Phone.Start(MauiProgram.CreateMauiApp());
        Phone.Reported += line => { lock (lines) lines.Add(line); };
    }

    public static string NewStorage() => Directory.CreateTempSubdirectory("scuolamobile-test").FullName;

    public List<string> Lines { get { lock (lines) return lines.ToList(); } }

    public void Page(string url) => Phone.Navigate(url);

    /// <summary>The web app asks for these commands, written as it writes them.</summary>
    public void Command(string commands) => Phone.Navigate(Components.ExtendedWebView.COMMAND_PREFIX + commands);

    /// <summary>Waits until the phone has reported the line.</summary>
    public void Reports(string line, int milliseconds = 3000) =>
        Until(() => Lines.Contains(line), milliseconds, () => $"never reported: {line}\n{string.Join("\n", Lines)}");

    /// <summary>Waits until the screen shows each line.</summary>
    public void Shows(params string[] screenLines) => Shows(6000, screenLines);

    public void Shows(int milliseconds, params string[] screenLines)
    {
        string screen = "";
        Until(() => screenLines.All((screen = Phone.Screen()).Split(Environment.NewLine).Contains), milliseconds,
            () => $"screen never showed: {string.Join(" / ", screenLines)}\n{screen}");
    }

    /// <summary>Gives the app time, then checks the line was never reported.</summary>
    public void NeverReports(string line, int milliseconds = 1000)
    {
        Thread.Sleep(milliseconds);
        Assert.DoesNotContain(line, Lines);
    }

    public void ShowControls()
    {
        Command("enableControls:true");
        Shows("menu button: shown menu_icon");
    }

    /// <summary>Shows the controls and waits for the splash to fade and rotation to be enabled.</summary>
    public void EnableControls()
    {
        Command("enableControls:true");
        Reports("rotation: enabled", 5000);
    }

    static void Until(Func<bool> done, int milliseconds, Func<string> failure)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!done())
        {
            if (DateTime.UtcNow > end)
            {
                Assert.Fail(failure());
            }
            Thread.Sleep(50);
        }
    }
}

/// <summary>A web server on 127.0.0.1 that answers each request with the next reply, or never when it is null.</summary>
sealed class Server : IDisposable
{
    readonly HttpListener listener = new();
    readonly Queue<string?> replies;
    public readonly List<string> Requests = new();
    public readonly string Url;

    public Server(params string?[] replies)
    {
        this.replies = new Queue<string?>(replies);
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Serve();
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            var context = await listener.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            string? reply;
            lock (Requests)
            {
                Requests.Add($"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath} {body}".TrimEnd());
                reply = replies.Dequeue();
            }
            if (reply != null)
            {
                var bytes = Encoding.UTF8.GetBytes(reply);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }

    public void Dispose() => listener.Close();
}
