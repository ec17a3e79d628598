using System;
using System.IO;
using NAudio.Wave;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The scene is global, as in the engine, so the tests run one at a time, each on the example's
/// scene, in frames of their own times, and with no steering file left from another test.
/// </summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        foreach (string name in new[] { "avatarscene.xml", "avatarspeech.txt", "avatarsizeandposition.xml", "avatarbackground.txt" })
        {
            File.Delete(AppFile(name));
        }
    }

    // The scripts join the application folder and the file name with a backslash.
    protected static string AppFile(string name) => AppDomain.CurrentDomain.BaseDirectory + "\\" + name;

    protected static string TempFile(string name, string text)
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>A red image of 4x2 pixels.</summary>
    protected static string Png(string name)
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAEElEQVR4nGP4z8AARwzIHABvqgf5gNwAKAAAAABJRU5ErkJggg=="));
        return path;
    }

    /// <summary>Two seconds of silence.</summary>
    protected static string Wav(string name)
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
        {
            writer.Write(new byte[32000], 0, 32000);
        }
        return path;
    }

    protected static string Scene(params string[] items) => "<AvatarScene>" + string.Concat(items) + "</AvatarScene>";

    protected static string Item(string name, string source = "", int left = 0, int top = 0, int width = 1920, bool visible = true) =>
        $"<SceneItem><Name>{name}</Name><Source>{source}</Source><Left>{left}</Left><Top>{top}</Top><Width>{width}</Width><Visible>{(visible ? "true" : "false")}</Visible></SceneItem>";

    /// <summary>AvatarManager with the scene's avatar applied, so that it checks the speech file.</summary>
    protected static void AvatarReady()
    {
        ExampleScene.Build("AvatarManager");
        File.WriteAllText(AppFile("avatarscene.xml"), Scene(Item("Avatar")));
        Engine.Step(0.1f);
    }

    /// <summary>
    /// Writes the speech file at a whole second: that second's check loads the clip, the next
    /// frame receives it, and the next second's check plays it.
    /// </summary>
    protected static void Speak(string audioFile, float second)
    {
        File.WriteAllText(AppFile("avatarspeech.txt"), audioFile);
        Engine.Step(second);
        Engine.Step(second + 0.5f);
        Engine.Step(second + 1);
    }

    protected static GameObject Avatar => GameObject.Find("VelmevexAvatar");

    protected static Renderer Plane(string name) => GameObject.Find(name).GetComponent<Renderer>();
}
