/*
 * Builds objects by hand to check two scripts on their own: JsonHelper's array round trip, and a
 * rig and a camera framer that follow a marble and a collider's bounds after each step.
 */
using UnityEngine;
using Xunit;

// Jobs 26 and 27: scripts that no scene of the app holds, run on the engine stand-in.
public class EngineTests : AppTest
{
    [Fact]
    public void JsonHelperTurnsAnArrayIntoJsonAndBack()
    {
        // The second verse sets only its lyrics, so its other fields go through the round trip at
        // their defaults.
        var json = JsonHelper.ToJson(new[] { new Verse { verseStart = 1.5f, verseEnd = 3, verseLyrics = "one" }, new Verse { verseLyrics = "two" } });
        var verses = JsonHelper.FromJson<Verse>(json);

        Assert.Contains("\"records\"", json);
        Assert.Equal(new[] { "one", "two" }, System.Array.ConvertAll(verses, v => v.verseLyrics));
        Assert.Equal(1.5f, verses[0].verseStart);
        Assert.Equal(2, JsonHelper.FromJson<Verse>(JsonHelper.ToJson(verses, true)).Length);
    }

    [Fact]
    public void CamerRigFollowsItsMarbleAndCameraDistanceFramesItsCollider()
    {
        Load("LoginScene"); // a settled scene: no switch pending that would take these objects away
        var marble = new GameObject("Marble");
        var rig = new GameObject("Rig").AddComponent<CamerRig>();
        rig.marble = marble;
        var camera = new GameObject("Camera").AddComponent<Camera>();
        var framer = new GameObject("Framer").AddComponent<CameraDistance>();
        framer.collider = new GameObject("Box").AddComponent<Collider>();
        framer.collider.bounds = new Bounds(new Vector3(2, 3, 0), new Vector3(8, 2, 1));

        marble.transform.position = new Vector3(1, 2, 3);
        Engine.Step(Dt);
        Assert.Equal(new Vector3(1, 2, 3), rig.transform.position);
        Assert.Equal(new Vector3(2, 3, -10), camera.transform.position);
        // The 8 by 2 box is fitted by width: 8 × 1080 / 1920 / 2 = 2.25, which is more than its
        // half height of 1.
        Assert.Equal(8f / 1920 * 1080 / 2, camera.orthographicSize, 4);

        marble.transform.position = new Vector3(-4, 0, 1);
        framer.collider.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(1, 4, 1));
        Engine.Step(Dt);
        Assert.Equal(new Vector3(-4, 0, 1), rig.transform.position);
        // Now the box is 1 by 4, so the half height of 2 beats the width's 0.28125.
        Assert.Equal(2f, camera.orthographicSize, 4);
        // Destroy only queues the objects, and the final step lets the queue empty so they do not
        // outlast the test.
        foreach (var go in new[] { marble, rig.gameObject, camera.gameObject, framer.gameObject, framer.collider.gameObject })
            Object.Destroy(go);
        Engine.Step(Dt);
    }
}
