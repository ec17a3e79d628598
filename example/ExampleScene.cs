// The engine's part of the start: builds the scene that the scripts look up by name, attaches the
// scripts, and, standing in for the renderer, tells what changed in the scene since it last looked.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ExampleScene
{
    static Dictionary<string, string> shown = new Dictionary<string, string>();

    /// <summary>
    /// The avatar, the image plane and the camera plane; BackgroundCamera goes on the camera plane,
    /// the other scripts on an object of their own.
    /// </summary>
    public static void Build(params string[] scripts)
    {
        Engine.Reset();
        shown.Clear();
        GameObject avatar = new GameObject("VelmevexAvatar");
        avatar.AddComponent<Animator>();
        avatar.AddComponent<AudioSource>();
        new GameObject("BackgroundImagePlane").AddComponent<Renderer>();
        GameObject cameraPlane = new GameObject("BackgroundCameraPlane");
        cameraPlane.AddComponent<Renderer>();
        GameObject scriptsObject = new GameObject("Scripts");
        foreach (string script in scripts)
        {
            Type type = typeof(AvatarManager).Assembly.GetType(script) ?? throw new ArgumentException("no script named " + script);
            (script == "BackgroundCamera" ? cameraPlane : scriptsObject).AddComponent(type);
        }
    }

    /// <summary>One line for each scene object whose state changed since the last call.</summary>
    public static List<string> Changes()
    {
        Dictionary<string, string> now = new Dictionary<string, string>();
        foreach (GameObject gameObject in Engine.objects)
        {
            now[gameObject.name] = Describe(gameObject);
        }
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, string> state in now)
        {
            if (!shown.TryGetValue(state.Key, out string before) || before != state.Value)
            {
                lines.Add("scene: " + state.Key + ": " + state.Value);
            }
        }
        foreach (string name in shown.Keys)
        {
            if (!now.ContainsKey(name))
            {
                lines.Add("scene: " + name + ": removed");
            }
        }
        shown = now;
        return lines;
    }

    static string Describe(GameObject gameObject)
    {
        string state = "position " + Show(gameObject.transform.position) + " scale " + Show(gameObject.transform.localScale);
        Renderer renderer = gameObject.GetComponent<Renderer>();
        if (renderer != null)
        {
            state += (renderer.enabled ? ", shown, " : ", hidden, ") + renderer.material.mainTexture switch
            {
                Texture2D image => "image " + image.width + "x" + image.height,
                WebCamTexture camera => "camera '" + camera.deviceName + "' " + camera.requestedWidth + "x" + camera.requestedHeight
                    + " at " + camera.requestedFPS + " fps, " + (camera.isPlaying ? "playing" : "stopped"),
                _ => "no texture"
            };
        }
        Animator animator = gameObject.GetComponent<Animator>();
        if (animator?.state != null)
        {
            state += ", animation " + animator.state;
        }
        AudioSource source = gameObject.GetComponent<AudioSource>();
        if (source?.clip != null)
        {
            state += ", clip " + source.clip.name + (source.isPlaying ? " playing" : " stopped");
        }
        return state;
    }

    static string Show(Vector3 v) => FormattableString.Invariant($"({v.x:0.###}, {v.y:0.###}, {v.z:0.###})");
}
