// Stand-in for the game's servers (time.example, qr-rewards.example, www.game-backend.example), one
// small HTTP server on loopback. /timestamp.aspx answers the current Unix seconds; the root with
// ?qr= answers the rewards of a code in the table below, and answer false for any other;
// /TAM/upload.php keeps user_data under user_udid and /TAM/<udid>.txt gives it back;
// /TAM/submit.php and /TAM/send.php record what they get and answer OK.
// Run: dotnet run --project stubs -- [port]   (default 8787)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class StandInServer
{
    static readonly Dictionary<string, string> _codes = new Dictionary<string, string>
    {
        { "GUMMIES10", "{\"answer\":true,\"gummies\":10}" },
        { "STARTER", "{\"answer\":true,\"gummies\":20,\"lives\":1,\"powerupa\":1,\"token\":2}" },
    };

    readonly HttpListener _listener = new HttpListener();
    readonly ConcurrentDictionary<string, string> _saves = new ConcurrentDictionary<string, string>();

    /// <summary>What /TAM/submit.php and /TAM/send.php received: the path and its form fields.</summary>
    public readonly ConcurrentQueue<KeyValuePair<string, Dictionary<string, string>>> received = new ConcurrentQueue<KeyValuePair<string, Dictionary<string, string>>>();

    public string url { get; }

    public StandInServer(int port)
    {
        url = "http://127.0.0.1:" + port + "/";
        _listener.Prefixes.Add(url);
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() { _listener.Close(); }

    static void Main(string[] args)
    {
        var server = new StandInServer(args.Length > 0 ? int.Parse(args[0]) : 8787);
        Console.WriteLine("[StandInServer] Listening on " + server.url);
        Thread.Sleep(Timeout.Infinite);
    }

    void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (HttpListenerException) { return; }
            catch (ObjectDisposedException) { return; }
            int status = 200;
            string answer = Answer(context.Request, ref status);
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    string Answer(HttpListenerRequest request, ref int status)
    {
        string path = request.Url.AbsolutePath;
        Dictionary<string, string> form = Form(request);
        if (path == "/timestamp.aspx") return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        if (path == "/" && request.QueryString["qr"] != null)
            return _codes.TryGetValue(request.QueryString["qr"], out string reward) ? reward : "{\"answer\":false}";
        if (path == "/TAM/upload.php")
        {
            _saves[form.GetValueOrDefault("user_udid", string.Empty)] = form.GetValueOrDefault("user_data", string.Empty);
            return "OK";
        }
        if (path == "/TAM/submit.php" || path == "/TAM/send.php")
        {
            received.Enqueue(new KeyValuePair<string, Dictionary<string, string>>(path, form));
            return "OK";
        }
        if (path.StartsWith("/TAM/") && path.EndsWith(".txt") && _saves.TryGetValue(path.Substring(5, path.Length - 9), out string save)) return save;
        status = 404;
        return "Not Found";
    }

    static Dictionary<string, string> Form(HttpListenerRequest request)
    {
        using (var reader = new StreamReader(request.InputStream))
            return reader.ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('=', 2))
                .ToDictionary(kv => WebUtility.UrlDecode(kv[0]), kv => kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty);
    }
}
