// Stand-in for the product's server (not the server itself): Login, Logout and FetchUserMedia form posts, and GET /media/<file>.
// Users and the song catalogue come from data.json; tokens live in memory.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class Server
{
    static readonly string[] fileKeys = { "ArtistImage", "GuitarChordGuide", "Rythm", "MixMaster", "Drum", "Bass", "Lead", "Other", "Vocal", "Click" };
    static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
    static readonly JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

    public static void Main(string[] args)
    {
        Start(int.Parse(args.Length > 0 ? args[0] : "8080"));
        Console.WriteLine("Server stand-in on http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8080") + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }) { IsBackground = true }.Start();
    }

    static void Handle(HttpListenerContext context)
    {
        var (status, body) = context.Request.HttpMethod == "GET" ? Media(context.Request.Url.AbsolutePath) : Post(context.Request);
        context.Response.StatusCode = status;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    static (int, byte[]) Media(string path)
    {
        var file = Path.Combine(AppContext.BaseDirectory, "media", Path.GetFileName(path));
        return path.StartsWith("/media/") && File.Exists(file) ? (200, File.ReadAllBytes(file)) : (404, Text("not found"));
    }

    static (int, byte[]) Post(HttpListenerRequest request)
    {
        var form = System.Web.HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
        switch (form["function"])
        {
            case "Login":
                var user = data["users"].AsArray().FirstOrDefault(u => (string)u["email"] == form["email"]);
                if (user == null || (string)user["password"] != form["password"])
                    return (401, Text("wrong email or password"));
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = form["email"];
                return (200, Text(token));
            case "Logout":
                tokens.TryRemove(form["accessToken"] ?? "", out _);
                return (200, Text("logged out"));
            case "FetchUserMedia":
                if (!tokens.TryGetValue(form["accessToken"] ?? "", out var email))
                    return (401, Text("unknown token"));
                var songs = data["users"].AsArray().First(u => (string)u["email"] == email)["songs"].AsArray().Select(id => data["songs"][(string)id]);
                var baseUrl = request.Url.GetLeftPart(UriPartial.Authority) + "/media/";
                var list = new JsonArray(songs.Select(song =>
                {
                    var entry = song.DeepClone().AsObject();
                    foreach (var key in fileKeys.Where(entry.ContainsKey))
                        entry[key] = baseUrl + (string)entry[key];
                    return (JsonNode)entry;
                }).ToArray());
                return (200, Text(list.ToJsonString()));
        }
        return (400, Text("unknown function"));
    }

    static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);
}
