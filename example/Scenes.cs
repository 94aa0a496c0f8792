// Host example: stands in for the app's Unity scenes (not the scenes themselves): only the objects and fields that the scripts use.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    /// <summary>
    /// The value is read on every access, so a SERVER_URL set in the environment wins over the
    /// local default.
    /// </summary>
    public static string serverUrl => Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://127.0.0.1:8080/";
    /// <summary>
    /// A new mixer is made each time the Player scene is built. AudioPlayer and the click
    /// MuteButton get this one, and Host.Show reads its parameters.
    /// </summary>
    public static AudioMixer mixer;

    /// <summary>
    /// The builders are keyed by scene name. Engine calls one when that scene is loaded, after
    /// clearing the previous scene.
    /// </summary>
    public static void Register()
    {
        Engine.scenes["Intro"] = Intro;
        Engine.scenes["LoginScene"] = LoginScene;
        Engine.scenes["Player"] = Player;
    }

    static void Intro()
    {
        var movie = Make<PlayMovieVP>("Video");
        movie.gameObject.AddComponent<VideoPlayer>();
        Fill(movie, movie.gameObject);
    }

    static void LoginScene()
    {
        var login = Make<LoginHandler>("LoginHandler");
        // url is private, so it is set by reflection. Fill leaves string fields as they are, so
        // the value survives.
        typeof(LoginHandler).GetField("url", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(login, serverUrl);
        Fill(login, login.gameObject);
    }

    static void Player()
    {
        mixer = new AudioMixer();
        var ui = Make<UiHandler>("UiHandler");
        // Two panel children under UiHandler, each with a CanvasGroup. Their names become the
        // handlers' playerName values.
        var panels = new[] { "MixPlayer", "RythmPlayer" }.Select(name => Child(name, ui.gameObject).AddComponent<CanvasGroup>()).ToArray();
        foreach (var panel in panels)
        {
            // PlayerHandler is a plain object, so Fill is given the panel as owner. Its child
            // objects are then created under that panel.
            var player = Fill(new UiHandler.PlayerHandler { playerName = panel.name }, panel.gameObject);
            player.versePool.objectToPool = Prefab(Make<Slider>("VerseMarker"));
            Grid(player.playerGrid);
            ui.playerhandlerlist.Add(player);
        }
        ui.trackPrefab = Prefab(Make<TrackHolder>("TrackHolder"));
        // Fill runs after the list and prefab are set, because it fills only empty references. It
        // also creates the slider children that the loop below sets to full volume, which would be
        // null before this call.
        Fill(ui, ui.gameObject);
        foreach (var slider in new[] { ui.masterVolume, ui.vocalVolume, ui.drumVolume, ui.bassVolume, ui.leadVolume, ui.otherVolume, ui.r_masterVolume, ui.r_vocalVolume })
            slider.value = 1;

        var audio = Make<AudioPlayer>("AudioPlayer");
        audio.mixer = mixer;
        // panels[0] is MixPlayer and panels[1] is RythmPlayer, as made above.
        audio.mixPlayer = panels[0];
        audio.rythmPlayer = panels[1];
        // The mixer and panels are assigned before Fill so they are kept. Fill also creates
        // audio.sources' components, which the mute buttons read next.
        Fill(audio, audio.gameObject);
        var mix = ui.playerhandlerlist[0];
        var sources = audio.sources;
        // Each mute button on the mix panel is paired with its matching source. The MuteButton and
        // its Image go on the button's own object.
        foreach (var (button, source) in new[] { (mix.muteButtonDrums, sources.drumSource), (mix.muteButtonBass, sources.bassSource), (mix.muteButtonLead, sources.leadSource),
            (mix.muteButtonOther, sources.otherSource), (mix.muteButtonVocal, sources.vocalsSource), (mix.muteButtonRythm, sources.rythmSource), (mix.muteButtonMaster, sources.masterSource) })
        {
            var mute = button.gameObject.AddComponent<MuteButton>();
            mute.source = source;
            mute.buttonImage = button.gameObject.AddComponent<Image>();
        }
        var click = Make<MuteButton>("ClickMuteButton");
        click.source = sources.clickSource;
        click.clickMix = mixer;
        Fill(click, click.gameObject);

        var fetch = Make<FetchMedia>("FetchMedia");
        fetch.url = serverUrl;
        // Both holder prefabs are one object. Its download image starts at fill 0, so Show reports
        // "fill 0" for holders made from it.
        fetch.mixHolderPrefab = fetch.myMediaHolderPrefab = Prefab(Make<MediaHolder>("MediaHolder"));
        fetch.mixHolderPrefab.GetComponent<MediaHolder>().downloadImage.fillAmount = 0;
        fetch.myMediaGrid = Grid(Child("MyMediaGrid", fetch.gameObject).transform);
        fetch.myMixGrid = Grid(Child("MixGrid", fetch.gameObject).transform);
        fetch.myRythmGrid = Grid(Child("RythmGrid", fetch.gameObject).transform);
        // The demo songs get negative ids.
        fetch.myMediaList.Add(Demo(-1, "Demo Mix", "mix.ogg", "rythm.ogg"));
        fetch.myMediaList.Add(Demo(-2, "Demo Rythm", "acoustic.ogg", null));

        // Each of these behaviours gets its own root object, with its inspector fields filled.
        foreach (var type in new[] { typeof(OptionsToggle), typeof(MenuHandler), typeof(LinkHandler), typeof(SettingsHandler), typeof(LogOutHandler), typeof(SetBackground), typeof(OrientationSwitch) })
        {
            var go = new GameObject(type.Name);
            Fill(go.AddComponent(type), go);
        }
        // Background is not passed to Fill, so LoadBackground's own reference fields stay as they
        // are.
        var background = new GameObject("Background");
        background.AddComponent<Image>();
        background.AddComponent<LoadBackground>();
    }

    // The guest's demo songs, as the scene keeps them: clips at hand, no URLs.
    static MyMedia Demo(int songId, string trackName, string master, string rythm)
    {
        // isMixTrack depends on whether a rythm file is given. Only mix tracks get the rythm and
        // stem clips below.
        var media = new MyMedia
        {
            songId = songId, trackName = trackName, artistName = "Demo Band", tuning = "E Standard", capo = "0", isMixTrack = rythm != null, hasLyrics = true,
            beats0 = 0.5f, beats4 = 1, beats8 = 2, fullTrack = Clip(master), vocalsLine = Clip("vocal.ogg"), clickLine = Clip("click.ogg"),
        };
        if (media.isMixTrack)
        {
            media.rythmTrack = Clip(rythm);
            media.drumLine = Clip("drum.ogg");
            media.bassLine = Clip("bass.ogg");
            media.leadLine = Clip("lead.ogg");
            media.otherLine = Clip("other.ogg");
        }
        // GetFields without flags returns only public instance and static fields, so only those
        // ending in Url are blanked.
        foreach (var field in typeof(MyMedia).GetFields().Where(f => f.Name.EndsWith("Url")))
            field.SetValue(media, "");
        media.versesList.Add(new Verse { verseStart = 0, verseEnd = 1, verseLyrics = "Intro: listen" });
        media.versesList.Add(new Verse { verseStart = 1, verseEnd = 4, verseLyrics = "Play along now" });
        return media;
    }

    /// <summary>
    /// Clips are read from a media folder beside the program's binaries. A missing file throws
    /// while the scene is being built.
    /// </summary>
    static AudioClip Clip(string file) => Engine.LoadClip(Path.Combine(AppContext.BaseDirectory, "media", file));

    /// <summary>
    /// The new object is a root until it is parented.
    /// </summary>
    static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        // Passing false keeps the child's local values rather than its world position.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// The component is filled first and then flagged. This keeps the object out of roots, Show and
    /// engine messages while it still serves as a template.
    /// </summary>
    static GameObject Prefab(Component component)
    {
        Fill(component, component.gameObject);
        Engine.Prefab(component.gameObject);
        return component.gameObject;
    }

    static Transform Grid(Transform grid)
    {
        // The cast below throws unless the grid's transform is a RectTransform.
        grid.gameObject.AddComponent<FlexibleGridLayout>();
        ((RectTransform)grid).sizeDelta = new Vector2(900, 600);
        return grid;
    }

    // What the inspector would have assigned: each empty component, GameObject or Transform field gets a child named after it,
    // each empty Sprite field a blank sprite; nested [Serializable] objects get the same.
    static T Fill<T>(T target, GameObject owner)
    {
        // Fields come from the runtime type, so a subclass's fields are filled as well. Fields
        // that are private and lack [SerializeField] are skipped.
        foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))
                continue;
            var type = field.FieldType;
            // The child is named after the field with its first letter upper-cased, so
            // masterVolume becomes MasterVolume.
            var name = char.ToUpper(field.Name[0]) + field.Name.Substring(1);
            var value = field.GetValue(target);
            // The blank 1x1 sprite keeps the field's own name, not the capitalised one, and Show
            // prints that name.
            if (value == null && type == typeof(Sprite))
            {
                var blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                blank.name = field.Name;
                value = blank;
            }
            else if (value == null && type == typeof(GameObject))
                value = Child(name, owner);
            else if (value == null && type == typeof(Transform))
                value = Child(name, owner).transform;
            else if (value == null && typeof(Component).IsAssignableFrom(type))
                value = Child(name, owner).AddComponent(type);
            else if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(type))
                value = Fill(value ?? Activator.CreateInstance(type), owner);
            // Every field is written back, including values Fill did not change. A [Serializable]
            // class, but not a collection, is filled recursively with the same owner: the existing
            // object if there is one, otherwise a new instance. Its children therefore land under
            // that owner.
            field.SetValue(target, value);
        }
        return target;
    }
}
