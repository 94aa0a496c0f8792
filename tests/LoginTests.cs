/*
 * Drives the login scene and the intro through Host commands, then checks UI text, PlayerPrefs,
 * console output and the server itself. Server answers arrive in real time, so tests wait with
 * Until, while FetchStatus asks the server directly whether a token is still known.
 */
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;

// Jobs 1 to 7: the login scene and the intro.
public class LoginTests : AppTest
{
    [Fact]
    public void LogInKeepsTheTokenAndOpensThePlayerWithTheUsersSongs()
    {
        AtLogin("Username text ana@example.com", "Password text wrong", "LoginHandler Login");
        // The server's 401 reaches the screen in the web request's error form, a status code
        // followed by its reason phrase.
        Until(() => Text("ErrorText") == "HTTP/1.1 401 Unauthorized");

        // A blank password fails before any request is sent, and the sleep and frames then show
        // that no late answer replaces the message.
        Run("Password text", "LoginHandler Login");
        Assert.Equal("Username or password missing", Text("ErrorText"));
        Thread.Sleep(300);
        Frames(0.2f);
        Assert.Equal("Username or password missing", Text("ErrorText"));

        Run("Password text ana-pass", "LoginHandler Login");
        Until(() => Text("ButtonText") == "LogOut");
        // The token kept in PlayerPrefs must match User.token, and the server must still accept
        // it.
        Assert.Equal(PlayerPrefs.GetString("token"), User.token);
        Assert.Equal(HttpStatusCode.OK, FetchStatus(User.token));
        Assert.Equal("ana@example.com", PlayerPrefs.GetString("lastMail"));
        Assert.Equal("ana-pass", PlayerPrefs.GetString("lastPass"));
        Until(() => Engine.scene == "Player" && Children("MyMediaGrid") == 5);
        Assert.Contains("TrackNameText | text \"Morning Run\"", Host.Show());
    }

    [Fact]
    public void LogOutAtStartAndWhenLoginIsPressedAgain()
    {
        LogIn();
        var token = User.token;
        // Reloading the login scene logs out at its start, so the server forgets the old token.
        AtLogin();
        Assert.Equal("LogIn", Text("ButtonText"));
        Assert.Equal(HttpStatusCode.Unauthorized, FetchStatus(token));

        // Nothing is typed here because the fields already hold the last email and password.
        Run("LoginHandler Login");
        Until(() => Text("ButtonText") == "LogOut");
        token = User.token;
        // Pressing Login while logged in logs out, and the server's answer is awaited through
        // FetchStatus.
        Run("LoginHandler Login");
        Until(() => FetchStatus(token) == HttpStatusCode.Unauthorized);
    }

    [Fact]
    public void TheLastEmailAndPasswordAreFilledInAtStart()
    {
        // These are set before the scene loads, so its start can fill in the fields.
        PlayerPrefs.SetString("lastMail", "ben@example.com");
        PlayerPrefs.SetString("lastPass", "ben-pass");
        Load("LoginScene");
        Assert.Contains("LoginHandler/Username | input \"ben@example.com\"", Host.Show());
        Assert.Equal("ben-pass", Get<UnityEngine.UI.InputField>("Password").text);
    }

    [Fact]
    public void PlayAsGuestOpensThePlayerWithTheDemoSongs()
    {
        Load("LoginScene");
        Run("LoginHandler LoadDemo");
        Assert.True(Host.Find("Yoke").activeSelf);
        Until(() => Engine.scene == "Player" && Children("MyMediaGrid") == 2);
        Assert.True(IsGuest.isGuest);
        Assert.Equal("Demo Mix", Text("MixGrid/0/TrackNameText"));
        Assert.Equal("Demo Rythm", Text("RythmGrid/0/TrackNameText"));
    }

    [Fact]
    public void LinksOpenTheirUrls()
    {
        Load("LoginScene");
        // The lost-password and sign-up links come from the login scene and the other five from
        // the player scene, in that order.
        var log = Log(() => Run("LoginHandler LostPassword", "LoginHandler SignUp"));
        Load("Player");
        log += Log(() => Run("LinkHandler OpenNewsURL", "LinkHandler OpenStoreURL", "LinkHandler OpenURL", "SettingsHandler GoToStore", "SettingsHandler GoToTerms"));
        Assert.Equal(new[] { "OpenURL https://www.cynevel.example/my-account/lost-password/", "OpenURL https://www.cynevel.example/signup/",
            "OpenURL https://www.cynevel.example/", "OpenURL https://www.cynevel.example/", "OpenURL https://www.cynevel.example/",
            "OpenURL https://cynevel.example/", "OpenURL https://cynevel.example/terms/" }, log.Trim().Split('\n'));
    }

    [Fact]
    public void FetchUserMediaFromTheLoginScreenLogsTheAnswer()
    {
        AtLogin("Username text ben@example.com", "Password text ben-pass", "LoginHandler Login");
        Until(() => Text("ButtonText") == "LogOut");
        var log = Log(() =>
        {
            Run("LoginHandler FetchUserMedia");
            // A fixed second of real time is used instead of Until, since the answer shows only in
            // the log, and one step then lets the app take it in.
            Thread.Sleep(1000);
            Engine.Step(Dt);
        });
        Assert.Contains("\"TrackName\":\"Night Drive\"", log);
    }

    [Fact]
    public void TheIntroVideoPlaysThenThePlayerLoads()
    {
        Load("Intro");
        var circle = Host.Find("LoadingCircle");
        Run("Video length 0.5");
        // Frames(0.4f) runs 8 steps, or 0.4 seconds, which is short of the 0.5 second video.
        Frames(0.4f);
        Assert.Equal("Intro", Engine.scene);
        Assert.True(Get<UnityEngine.Video.VideoPlayer>("Video").isPlaying);
        Assert.False(circle.activeSelf);
        // Two more steps reach the 0.5 second length, bringing the end message and the circle, and
        // one further step brings the scene switch.
        var log = Log(() => Frames(0.1f));
        Assert.Contains("DING DONG - Video Ended", log);
        Assert.True(circle.activeSelf);
        Engine.Step(Dt);
        Assert.Equal("Player", Engine.scene);
    }
}
