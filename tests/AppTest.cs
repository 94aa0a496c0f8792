using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The shared fixture: the server stand-in on a free loopback port, the host's scenes and commands, PlayerPrefs in a
// temporary file, and frames stepped with a fixed dt.
public abstract class AppTest
{
    /// <summary>
    /// With this step, Frames(0.5f) runs Math.Round(0.5 / 0.05) = 10 steps.
    /// </summary>
    protected const float Dt = 0.05f;
    protected static readonly string url;

    static AppTest()
    {
        // Server requests and web requests both run on the thread pool, so a higher minimum lets
        // them start without waiting for the pool to grow.
        ThreadPool.SetMinThreads(32, 32);
        // Port 0 lets the system pick a free port, and the probe is stopped so the server can bind
        // that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server.Start(port);
        url = $"http://127.0.0.1:{port}/";
        Environment.SetEnvironmentVariable("SERVER_URL", url);
        // A new file name each run means no PlayerPrefs carry over from earlier runs.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Scenes.Register();
    }

    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // LoadScene only asks for the switch, and these steps let it happen before the caller
        // looks at the scene.
        Engine.Step(Dt);
        Engine.Step(Dt);
    }

    // Frames in real time until the condition holds, so that HTTP answers come in.
    protected static void Until(Func<bool> done)
    {
        // Wall time, not engine time, bounds the wait.
        var end = DateTime.Now.AddSeconds(10);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(2);
            Engine.Step(Dt);
        }
    }

    protected static void Frames(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / Dt); i++)
            Engine.Step(Dt);
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands)
            Host.Run(command);
    }

    protected static T Get<T>(string path) => Host.Find(path).GetComponent<T>();
    protected static string Text(string path) => Get<Text>(path)?.text ?? Get<TMP_Text>(path).text;
    protected static string Sprite(string path) => Get<Image>(path).sprite?.name;
    /// <summary>
    /// Returning -1 for a missing object keeps a wait on a child count going until the object
    /// exists.
    /// </summary>
    protected static int Children(string path) => Host.Find(path)?.transform.childCount ?? -1;
    protected static AudioPlayer.AudioSourceHandler Sources => AudioPlayer.instance.sources;

    protected static string Log(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    protected static HttpStatusCode FetchStatus(string token)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["function"] = "FetchUserMedia", ["accessToken"] = token });
        return new HttpClient().PostAsync(url, form).Result.StatusCode;
    }

    // The login scene once its start's logout is answered, then these commands.
    protected static void AtLogin(params string[] commands)
    {
        Load("LoginScene");
        Until(() => Text("ErrorText") == "Logged Out");
        Run(commands);
    }

    protected static void LogIn(string email = "ana@example.com", string password = "ana-pass", int tiles = 5)
    {
        AtLogin("Username text " + email, "Password text " + password, "LoginHandler Login");
        Until(() => Engine.scene == "Player" && Children("MyMediaGrid") == tiles);
    }

    // A guest with the demo mix song in the mix playlist, its loading fades done.
    protected static void GuestPlaylist()
    {
        Load("LoginScene");
        Run("LoginHandler LoadDemo");
        Until(() => Engine.scene == "Player" && Children("MixGrid") == 1);
        Run("MixGrid/0 HandleButton", "AudioPlayer LoadMixPlaylist");
        Frames(0.5f);
    }
}
