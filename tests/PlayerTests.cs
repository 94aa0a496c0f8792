/*
 * Exercises the player scene end to end through the AppTest helpers. Each test starts from LogIn
 * or GuestPlaylist and drives scene objects with Run commands written as "path method [argument]"
 * or "path property value". It then waits with Until or Frames and checks texts, sprites, sliders,
 * canvas groups, audio sources and the mixer lines that Host.Show prints. Songs are read back
 * through FetchMedia.instance.GetSongById, and after GuestPlaylist the song behind MixGrid/0 has
 * id -1. Where a test checks Engine.quitRequested after a command, it sets the flag back to false
 * before going on.
 */
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 8 to 25: the player scene.
public class PlayerTests : AppTest
{
    [Fact]
    public void TheUsersSongsFillTheGridsByKindWithArtistImages()
    {
        // The parameterless LogIn fills MixGrid with three mix songs in the order asserted and
        // RythmGrid with rythm songs, and tiles are addressed by child index.
        LogIn();
        Assert.Equal(new[] { "Demo Mix", "Morning Run", "Slow River" }, Enumerable.Range(0, 3).Select(i => Text($"MixGrid/{i}/TrackNameText")));
        Assert.Equal("Campfire", Text("RythmGrid/1/TrackNameText"));
        // A width of 64 shows that the tile's sprite was built from the fetched artist image.
        Assert.Equal(64, Get<Image>("MixGrid/1/ArtistImage").sprite.texture.width);
        // Host.Show lists each object as "path | state", and this line pins the tile's place and
        // size inside MixGrid.
        Assert.Contains("FetchMedia/MixGrid/MediaHolder(Clone) | at 0,300 size 450x300", Host.Show());
        var song = FetchMedia.instance.GetSongById(1);
        // Song 1 keeps its verses in order. Its third verse starts at 3 s, and beats4 and beats0
        // are 1 and 0.5.
        Assert.Equal(new[] { "Intro: count in", "Up before the sun", "Down the empty road" }, song.versesList.Select(v => v.verseLyrics));
        Assert.Equal((3f, 1f, 0.5f), (song.versesList[2].verseStart, song.beats4, song.beats0));

        // Logging in as a second user, with id 3, replaces the grid contents, so MixGrid/1 now
        // shows that user's song.
        LogIn("ben@example.com", "ben-pass", 3);
        Assert.Equal("Night Drive", Text("MixGrid/1/TrackNameText"));
    }

    [Fact]
    public void DownloadingASongFetchesEveryStemAndPutsItInThePlaylist()
    {
        LogIn();
        // The test expects a second press during the download to leave it running, with the
        // progress animation shown and the downloading sprite set.
        Run("MixGrid/1 HandleButton", "MixGrid/1 HandleButton");
        Assert.True(Host.Find("MixGrid/1/KnightRider").activeSelf);
        Assert.Equal("downloadingButtonSprite", Sprite("MixGrid/1/ButtonImage"));
        Assert.Equal("0 / 1", Text("DownloadedText"));
        var song = FetchMedia.instance.GetSongById(1);
        // Until polls because the download spans frames. Once the song is in the playlist, all
        // eight clips are expected loaded, each longer than 5 s, along with the chords image.
        Until(() => song.addToPlayList);
        Assert.Equal(1, Get<Image>("MixGrid/1/DownloadImage").fillAmount);
        Assert.All(new[] { song.fullTrack, song.rythmTrack, song.drumLine, song.bassLine, song.leadLine, song.otherLine, song.vocalsLine, song.clickLine }, clip => Assert.True(clip.length > 5));
        Assert.Equal(80, song.chordsSprite.texture.width);
        Assert.Equal("loadedButtonSprite", Sprite("MixGrid/1/ButtonImage"));
        Assert.False(Host.Find("MixGrid/1/KnightRider").activeSelf);
        Assert.Equal("1 / 1", Text("PlaylistDownloadedText"));

        // A rythm song downloads only its full track, so song 3's drum stem stays null.
        Run("RythmGrid/1 HandleButton");
        Until(() => FetchMedia.instance.GetSongById(3).addToPlayList);
        Assert.Equal("acoustic.ogg", FetchMedia.instance.GetSongById(3).fullTrack.name);
        Assert.Null(FetchMedia.instance.GetSongById(3).drumLine);

        // Opening the guest playlist afterwards is expected to show the demo song as already
        // complete.
        GuestPlaylist();
        Assert.Equal("1 / 1", Text("DownloadedText"));
        Assert.Equal(1, Get<Image>("MixGrid/0/DownloadImage").fillAmount);
    }

    [Fact]
    public void TakingASongOutOfThePlaylistClearsTheSongInfos()
    {
        // Tapping a song that is already in the playlist takes it out. Because it was the loaded
        // song, this also clears the player's title and master clip. Tapping it again puts it back
        // and shows the loaded sprite at once.
        GuestPlaylist();
        Assert.Equal("Demo Mix", Text("MixPlayer/SongText"));
        Run("MixGrid/0 HandleButton");
        Assert.False(FetchMedia.instance.GetSongById(-1).addToPlayList);
        Assert.Equal("removedButtonSprite", Sprite("MixGrid/0/ButtonImage"));
        Assert.Equal("", Text("MixPlayer/SongText"));
        Assert.Null(Sources.masterSource.clip);
        Run("MixGrid/0 HandleButton");
        Assert.True(FetchMedia.instance.GetSongById(-1).addToPlayList);
        Assert.Equal("loadedButtonSprite", Sprite("MixGrid/0/ButtonImage"));
    }

    [Fact]
    public void OpeningAPlaylistLoadsItsFirstSong()
    {
        GuestPlaylist();
        // The first playlist song fills the player fields and its title turns cyan. The clock
        // reads minutes:seconds:hundredths, so 00:06:00 is a 6 s track, and the verse marker at
        // 0.167 places a verse one second into those six.
        var show = Host.Show();
        Assert.Contains("MixPlayer/PlayerGrid/TrackHolder(Clone)/TitleName | text \"Demo Mix\" color RGBA(0, 1, 1, 1)", show);
        Assert.Contains("MixPlayer/ArtistText | text \"Demo Band\"", show);
        Assert.Contains("MixPlayer/TuningText | text \"Tuning: E Standard\"", show);
        Assert.Contains("MixPlayer/CapoText | text \"Capo: 0\"", show);
        Assert.Contains("MixPlayer/ChordsImage | sprite emptyChords", show);
        Assert.Contains("MixPlayer/FullTimeText | text \"00:06:00\"", show);
        Assert.Contains("MixPlayer/VersePool/VerseMarker(Clone) | value 0.167", show);
        Assert.Equal("mix.ogg", Sources.masterSource.clip.name);

        // Loading the rythm playlist swaps the master clip to the rythm song's audio and hides the
        // mix player by setting its alpha to 0.
        Run("RythmGrid/0 HandleButton", "AudioPlayer LoadRythmPlaylist");
        Assert.Equal("Demo Rythm", Text("RythmPlayer/SongText"));
        Assert.Equal("acoustic.ogg", Sources.masterSource.clip.name);
        Assert.Equal(0, Get<CanvasGroup>("MixPlayer").alpha);
    }

    [Fact]
    public void PlayPauseAndStopMoveTimeLyricsAndSprites()
    {
        GuestPlaylist();
        Run("AudioPlayer PlayCurrentTrack");
        // After 1.5 s of frames the clock reads 00:01:50, and the lyrics box shows the verse
        // reached by then.
        Frames(1.5f);
        Assert.True(Sources.masterSource.isPlaying);
        Assert.Equal("00:01:50", Text("MixPlayer/CurrentTimeText"));
        Assert.Equal(1 / 6f, Get<Slider>("MixPlayer/TrackTimeSlider").value);
        Assert.Equal("Play along now", Text("BigLyricsBox"));
        Assert.Equal("playOffSprite", Sprite("MixPlayer/PlayButtonImage"));

        // Pausing stops every stem, vocals included, and holds the position at 1.5 s while further
        // frames pass.
        Run("AudioPlayer PauseCurrentTrack");
        Frames(0.5f);
        Assert.False(Sources.vocalsSource.isPlaying);
        Assert.Equal(1.5f, Sources.masterSource.time, 2);
        Assert.Equal("pauseOffSprite", Sprite("MixPlayer/PauseButtonImage"));

        // Stopping resets the clock to zero and restores the play button's idle sprite.
        Run("AudioPlayer StopCurrentTrack");
        Frames(0.5f);
        Assert.Equal("00:00:00", Text("MixPlayer/CurrentTimeText"));
        Assert.Equal("playOnSprite", Sprite("MixPlayer/PlayButtonImage"));

        // Playing from a tile swaps its play button for a stop button. 6.5 s is past the end of
        // the 6 s track, so playback is expected to have ended.
        Run("MixPlayer/PlayerGrid/0 PlayButton");
        Assert.True(Host.Find("MixPlayer/PlayerGrid/0/StopButton").activeSelf);
        Frames(6.5f);
        Assert.False(Sources.masterSource.isPlaying);
        Assert.Equal("stopOffSprite", Sprite("MixPlayer/StopButtonImage"));

        Run("MixPlayer/PlayerGrid/0 StopButton");
        Assert.True(Host.Find("MixPlayer/PlayerGrid/0/PlayButton").activeSelf);
        // DownloadSong on a tile resets its loader fill to 0, and the test expects playback to be
        // running afterwards.
        Run("MixPlayer/PlayerGrid/0 DownloadSong");
        Assert.Equal(0, Get<Image>("MixPlayer/PlayerGrid/0/LoaderImage").fillAmount);
        Assert.True(Sources.masterSource.isPlaying);
    }

    [Fact]
    public void NextPreviousAndChosenTilesLoadTheirSongs()
    {
        LogIn();
        // Both grid songs go into the playlist, and the test waits only on song 1's download.
        Run("MixGrid/0 HandleButton", "MixGrid/1 HandleButton");
        Until(() => FetchMedia.instance.GetSongById(1).addToPlayList);
        // Loading the playlist twice still yields two player tiles, so a reload does not duplicate
        // them.
        Run("AudioPlayer LoadMixPlaylist", "AudioPlayer LoadMixPlaylist");
        Frames(0.5f);
        Assert.Equal(2, Children("MixPlayer/PlayerGrid"));
        Assert.Equal(1, Sources.masterSource.volume);

        // NextTrack while playing keeps the stems playing at full volume and marks the new current
        // tile cyan. PreviousTrack turns that tile back to white.
        Run("AudioPlayer PlayCurrentTrack", "AudioPlayer NextTrack");
        Frames(0.5f);
        Assert.True(Sources.masterSource.isPlaying && Sources.drumSource.isPlaying);
        Assert.Equal(1, Sources.masterSource.volume);
        Assert.Equal("Morning Run", Text("MixPlayer/SongText"));
        Assert.Equal(Color.cyan, Get<Text>("MixPlayer/PlayerGrid/1/TitleName").color);
        Run("AudioPlayer PreviousTrack");
        Assert.Equal("Demo Mix", Text("MixPlayer/SongText"));
        Assert.Equal(Color.white, Get<Text>("MixPlayer/PlayerGrid/1/TitleName").color);
        // Choosing a tile directly updates the bottom title, while the master clip name stays
        // mix.ogg.
        Run("MixPlayer/PlayerGrid/1 SelectThisSong");
        Assert.Equal("Morning Run", Text("MixPlayer/BottomCurrentSong"));
        Assert.Equal("mix.ogg", Sources.masterSource.clip.name);
    }

    [Fact]
    public void TheTimeSliderSeeks()
    {
        GuestPlaylist();
        // Seeking is hold, set, release: HoldMusicSlider comes before the value and
        // ChangeMusicTimePosition after it. A value of 0.5 on the 6 s track gives 3 s, seen on the
        // drum source and on the clock.
        Run("AudioPlayer HoldMusicSlider", "MixPlayer/TrackTimeSlider value 0.5", "AudioPlayer ChangeMusicTimePosition");
        Assert.Equal(3, Sources.drumSource.time);
        Assert.Equal("00:03:00", Text("MixPlayer/CurrentTimeText"));
        Assert.Equal("Play along now", Text("LyricsBox"));
    }

    [Fact]
    public void ALoopedSegmentGoesBackToItsStart()
    {
        GuestPlaylist();
        // Loop points are slider fractions of the 6 s track. A start of 0.5 gives 3 s (00:03:00)
        // and an end of 0.75 gives 4.5 s (00:04:50).
        Run("UiHandler SwitchLoopSlider", "MixPlayer/StartLoopTimeSlider value 0.5", "AudioPlayer HoldStartLoopSlider", "AudioPlayer SetStartLoopTime",
            "MixPlayer/EndLoopTimeSlider value 0.75", "AudioPlayer HoldLoopSlider", "AudioPlayer SetEndLoopTime", "UiHandler ActivateLooping");
        Assert.Equal("00:03:00", Text("MixPlayer/StartLoopTimeText"));
        Assert.Equal("00:04:50", Text("MixPlayer/EndLoopTimeText"));
        Assert.Equal("loopActiveOnSprite", Sprite("MixPlayer/LoopActivateImage"));
        Run("AudioPlayer PlayCurrentTrack");
        // Three seconds of play from 3 s would carry an unlooped track to its 6 s end. Staying
        // within 3 to 4.2 s shows that playback jumped back to the loop start.
        Frames(3);
        Assert.True(Sources.masterSource.isPlaying);
        Assert.InRange(Sources.masterSource.time, 3, 4.2f);

        // Seeking to 0.9, beyond the loop end, pushes the end slider to 1. Seeking to 0.1, before
        // the start, pulls the start slider to 0. Each slider is set back before the next check.
        Run("AudioPlayer HoldMusicSlider", "MixPlayer/TrackTimeSlider value 0.9", "AudioPlayer ChangeMusicTimePosition");
        Assert.Equal(1, Get<Slider>("MixPlayer/EndLoopTimeSlider").value);
        Run("MixPlayer/EndLoopTimeSlider value 0.75", "AudioPlayer SetEndLoopTime");
        Run("AudioPlayer HoldMusicSlider", "MixPlayer/TrackTimeSlider value 0.1", "AudioPlayer ChangeMusicTimePosition");
        Assert.Equal(0, Get<Slider>("MixPlayer/StartLoopTimeSlider").value);
        // After a second ActivateLooping call, the test expects playback stopped with the clock at
        // the 3 s loop start.
        Run("MixPlayer/StartLoopTimeSlider value 0.5", "AudioPlayer SetStartLoopTime", "UiHandler ActivateLooping");
        Frames(3);
        Assert.False(Sources.masterSource.isPlaying);
        Assert.Equal("00:03:00", Text("MixPlayer/CurrentTimeText"));
    }

    [Fact]
    public void LeadInBeatsSetTheStartTime()
    {
        GuestPlaylist();
        // Each lead-in count sets the start time: 0 beats gives 0.5 s, 4 beats 1 s and 8 beats 2
        // s. The click source takes the last of these, 2 s, as its position.
        foreach (var (beats, time) in new[] { (0, "00:00:50"), (4, "00:01:00"), (8, "00:02:00") })
        {
            Run("UiHandler SetStartsBeats " + beats);
            Assert.Equal(time, Text("MixPlayer/CurrentTimeText"));
        }
        Assert.Equal(2, Sources.clickSource.time);
    }

    [Fact]
    public void EachStemHasItsVolume()
    {
        GuestPlaylist();
        // Each setter writes its argument to the matching source's volume.
        Run("AudioPlayer SetMasterVolume 0.1", "AudioPlayer SetRythmVolume 0.2", "AudioPlayer SetVocalVolume 0.3", "AudioPlayer SetLeadVolume 0.4",
            "AudioPlayer SetOtherVolume 0.5", "AudioPlayer SetBassVolume 0.6", "AudioPlayer SetDrumVolume 0.7");
        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f }, new[] { Sources.masterSource, Sources.rythmSource, Sources.vocalsSource,
            Sources.leadSource, Sources.otherSource, Sources.bassSource, Sources.drumSource }.Select(s => s.volume));
    }

    [Fact]
    public void AMutedStemStaysMutedAcrossModes()
    {
        GuestPlaylist();
        // Outside single mode the drum mute button is not interactable, so clicking it only logs
        // that.
        Assert.Contains("MuteButtonDrums is not interactable", Log(() => Run("MixPlayer/MuteButtonDrums ButtonClick")));
        // In single mode the drum mute takes effect. Leaving and re-entering single mode keeps the
        // drums muted and the bass unmuted, and a second click unmutes the drums.
        Run("AudioPlayer ToggleMasterSingleMode", "MixPlayer/MuteButtonDrums ButtonClick");
        Assert.True(Sources.drumSource.mute);
        Assert.Equal("muteOnSprite", Sprite("MixPlayer/MuteButtonDrums"));
        Run("AudioPlayer ToggleMasterSingleMode", "AudioPlayer ToggleMasterSingleMode");
        Assert.True(Sources.drumSource.mute);
        Assert.False(Sources.bassSource.mute);
        Run("MixPlayer/MuteButtonDrums ButtonClick");
        Assert.False(Sources.drumSource.mute);
        Assert.Equal("muteOffSprite", Sprite("MixPlayer/MuteButtonDrums"));
    }

    [Fact]
    public void MasterOrRythmAndSingleStemsSetMixerMutesAndSliders()
    {
        GuestPlaylist();
        // The master and rythm buses are opposites: the active one sits at -3 dB and the other at
        // -80. ToggleMasterRythm swaps them and also swaps which volume slider is interactable.
        Assert.Contains("mixer MasterTrackVolume -3\nmixer RythmTrackVolume -80", Host.Show());
        Run("AudioPlayer ToggleMasterRythm");
        Assert.Contains("mixer MasterTrackVolume -80\nmixer RythmTrackVolume -3", Host.Show());
        Assert.False(Get<Slider>("UiHandler/MasterVolume").interactable);
        Assert.True(Get<Slider>("R_masterVolume").interactable);

        // Single mode mutes both full mixes and unmutes the separate stems, enabling their sliders
        // and mute buttons.
        Run("AudioPlayer ToggleMasterSingleMode");
        Assert.True(Sources.masterSource.mute && Sources.rythmSource.mute);
        Assert.False(Sources.drumSource.mute || Sources.leadSource.mute);
        Assert.True(Get<Slider>("DrumVolume").interactable);
        Assert.True(Get<Button>("MixPlayer/MuteButtonOther").interactable);
    }

    [Fact]
    public void TheClickTrackLevelGoesToTheMixer()
    {
        GuestPlaylist();
        // The click toggle sets ClickVolume to -3 when on and -80 when off. The slider maps to -80
        // times its value, so 0.5 gives -40 and 0.25 gives -20. UpdateClickMixLevel at 0.5 leaves
        // -80 until SetClickMixVol applies the level, and after that UpdateClickMixLevel at 0.25
        // takes effect at once.
        Run("AudioPlayer ToggleClickVolume");
        Assert.Contains("mixer ClickVolume -3", Host.Show());
        Run("ClickToggle isOn false", "AudioPlayer ToggleClickVolume");
        Assert.Contains("mixer ClickVolume -80", Host.Show());
        Run("ClickMixSlider value 0.5", "ClickMuteButton UpdateClickMixLevel");
        Assert.Contains("mixer ClickVolume -80", Host.Show());
        Run("ClickMuteButton SetClickMixVol");
        Assert.Contains("mixer ClickVolume -40", Host.Show());
        Run("ClickMixSlider value 0.25", "ClickMuteButton UpdateClickMixLevel");
        Assert.Contains("mixer ClickVolume -20", Host.Show());
    }

    [Fact]
    public void PanelsAndTabsShowOneAtATime()
    {
        GuestPlaylist();
        // Opening a panel sets its canvas group alpha to 1 and hides the others.
        Run("AudioPlayer SetSettingsPanel true");
        Assert.Equal(new[] { 1f, 0f, 0f }, new[] { "SettingsPanel", "OptionsPanel", "MixPlayer" }.Select(p => Get<CanvasGroup>(p).alpha));
        Run("AudioPlayer SetOptionsPanel true", "AudioPlayer SetRythmPanel true");
        Assert.True(Get<CanvasGroup>("OptionsPanel").interactable && Get<CanvasGroup>("RythmPlayer").blocksRaycasts);

        // Each tab setter shows only its own tab, and SetMyOtherTab shows none of the three.
        Assert.False(Host.Find("OptionsToggle/_mixTab").activeSelf);
        foreach (var (tab, shown) in new[] { ("SetMyMixTab", "MixTab"), ("SetMyRythmTab", "RythmTab"), ("SetMyMediaTab", "MyMediaTab"), ("SetMyOtherTab", null) })
        {
            Run("OptionsToggle " + tab + " true");
            Assert.Equal(new[] { "MyMediaTab", "MixTab", "RythmTab" }.Select(t => t == shown ? 1f : 0f), new[] { "MyMediaTab", "MixTab", "RythmTab" }.Select(t => Get<CanvasGroup>(t).alpha));
        }
    }

    [Fact]
    public void TheChosenBackgroundStaysAfterARestart()
    {
        Load("Player");
        // The background index survives a scene reload, and an index of 12 falls back to B1.
        Run("SetBackground SetBG 3");
        Assert.Equal("B3", Sprite("Background"));
        Load("Player");
        Assert.Equal("B3", Sprite("Background"));
        Run("SetBackground SetBG 9");
        Assert.Contains("Background | sprite B9", Host.Show());
        Run("SetBackground SetBG 12");
        Assert.Equal("B1", Sprite("Background"));
    }

    [Fact]
    public void OrientationSwitchesBetweenPortraitAndLandscape()
    {
        Load("Player");
        Run("OrientationSwitch SwitchToPortrait");
        Assert.Contains("orientation Portrait", Host.Show());
        Run("OrientationSwitch SwitchToLandscape");
        // SwitchToLandscape sets the screen to LandscapeRight.
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
    }

    [Fact]
    public void ScenesChangeAndTheAppExits()
    {
        Load("Player");
        Run("LinkHandler LoadLogin");
        // A scene load takes effect only after a step, so each command is followed by Engine.Step
        // before Engine.scene is checked.
        Engine.Step(Dt);
        Assert.Equal("LoginScene", Engine.scene);
        foreach (var (command, scene) in new[] { ("MenuHandler LoadAnyScene Player", "Player"), ("MenuHandler BackToLogin", "LoginScene") })
        {
            if (scene == "LoginScene")
                Assert.Contains("ERROR Scene 'Nowhere' couldn't be loaded", Log(() => Run("MenuHandler LoadAnyScene Nowhere")));
            Load("Player");
            Run(command);
            Engine.Step(Dt);
            Assert.Equal(scene, Engine.scene);
        }
        Load("Player");
        Run("MenuHandler ExitApp");
        Assert.True(Engine.quitRequested);
        // Clearing the flag keeps the quit request from carrying into later steps.
        Engine.quitRequested = false;
    }

    [Fact]
    public void LogOutFromThePlayer()
    {
        LogIn();
        var token = User.token;
        Run("LogOutHandler LogOutAndGoBackToLogin");
        Until(() => Engine.scene == "LoginScene");
        // Each of the three ways out revokes the session token: going back to login, logging out
        // and quitting, and the app quitting. The server then answers the old token with 401
        // Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, FetchStatus(token));

        LogIn();
        token = User.token;
        Run("LogOutHandler LogOut");
        Until(() => Engine.quitRequested);
        Assert.Equal(HttpStatusCode.Unauthorized, FetchStatus(token));
        Engine.quitRequested = false;

        LogIn();
        token = User.token;
        // Quitting the engine directly still runs the logout, which logs "trying logout".
        Assert.Contains("trying logout", Log(Engine.Quit));
        Assert.Equal(HttpStatusCode.Unauthorized, FetchStatus(token));
    }
}
