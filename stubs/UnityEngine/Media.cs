// Stand-in for the Unity engine (not the engine itself): audio, video, textures, sprites and resources.
// No sound or picture is made: clips and textures keep only what the scripts read.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;

namespace UnityEngine
{
    public enum AudioType { OGGVORBIS = 14 }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        internal static AudioClip FromOgg(byte[] data, string name)
        {
            using var reader = new NVorbis.VorbisReader(new MemoryStream(data), true);
            return new AudioClip { name = name, length = (float)reader.TotalTime.TotalSeconds };
        }
    }

    public class AudioSource : Component
    {
        [SerializeField] AudioClip clipField;
        [SerializeField] float volumeField = 1;
        public bool mute;
        public float time;
        bool playing, paused;

        public AudioClip clip
        {
            get => clipField;
            set
            {
                clipField = value;
                Stop();
            }
        }

        public float volume { get => volumeField; set => volumeField = Math.Clamp(value, 0f, 1f); }
        public bool isPlaying => playing && !paused;

        public void Play()
        {
            playing = clip != null;
            paused = false;
        }

        public void Pause() => paused = playing;
        public void UnPause() => paused = false;

        public void Stop()
        {
            playing = paused = false;
            time = 0;
        }

        internal void Advance(float dt)
        {
            if (isPlaying && (time += dt) >= clip.length)
                Stop();
        }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Width and height from the PNG header.
        internal static Texture2D FromPng(byte[] png) =>
            new Texture2D(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public static class Resources
    {
        // Reads Resources/<path>.png beside the program's binaries.
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!File.Exists(file))
                return null;
            var texture = Texture2D.FromPng(File.ReadAllBytes(file));
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = Path.GetFileName(path);
            // Only .png files are found, and the result is always a Sprite. Any T other than
            // Sprite or Object throws InvalidCastException, where Unity's Resources.Load returns
            // null for a type that does not match.
            return (T)(Object)sprite;
        }
    }
}

namespace UnityEngine.Audio
{
    // Exposed parameters are kept; nothing is routed.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name is accepted and true is returned, whereas Unity's AudioMixer.SetFloat
            // returns false for a parameter that is not exposed.
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video
{
    // No renderer: Play runs a clip of length seconds and raises loopPointReached at its end.
    public class VideoPlayer : Component
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public double length;
        double time;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        internal void Advance(float dt)
        {
            if (isPlaying && (time += dt) >= length)
            {
                isPlaying = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => AudioClip.FromOgg(www.downloadHandler.data, Path.GetFileName(new Uri(www.url).AbsolutePath));
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www) => Texture2D.FromPng(www.downloadHandler.data);
    }
}
