using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The shared fixture: the server stand-in on a free loopback port, the host's scenes, PlayerPrefs in a temporary file,
// and frames stepped with a fixed dt.
public abstract class AppTest
{
    protected const float Dt = 0.05f;
    protected static readonly string url;

    static AppTest()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server.Start(port);
        url = $"http://127.0.0.1:{port}/";
        Environment.SetEnvironmentVariable("SERVER_URL", url);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Scenes.Register();
    }
}
