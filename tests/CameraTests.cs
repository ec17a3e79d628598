/*
 * Checks the camera plane script against the cameras and displays the host attached. Each test
 * sets the static device and display lists, builds a scene with only BackgroundCamera, and runs
 * one frame so that its Start and Update happen.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CameraTests : SceneTest
{
    [Fact]
    public void CaptureCameraIsShownAndTheWindowSitsAtTheCentreOfTheBmdDisplay()
    {
        // These lists are statics that neither Engine.Reset nor the SceneTest constructor clears,
        // so each test must set them itself.
        WebCamTexture.devices = new[] { new WebCamDevice { name = "Integrated Camera" }, new WebCamDevice { name = "USB Capture HDMI" } };
        Screen.displayLayout = new List<DisplayInfo>
        {
            new DisplayInfo { name = "Built-in Display", width = 1280, height = 800 },
            new DisplayInfo { name = "BMD HDMI Output", width = 1920, height = 1080 }
        };

        ExampleScene.Build("BackgroundCamera");
        Engine.Step(0.1f);

        WebCamTexture camera = Assert.IsType<WebCamTexture>(Plane("BackgroundCameraPlane").material.mainTexture);
        Assert.Equal(("USB Capture HDMI", 1920, 1080, 30f, true), (camera.deviceName, camera.requestedWidth, camera.requestedHeight, camera.requestedFPS, camera.isPlaying));
        Assert.Equal("BMD HDMI Output", Screen.mainWindowDisplayInfo.name);
        // The expected position is half of the 1920x1080 display, 960 by 540.
        Assert.Equal(new Vector2Int(960, 540), Screen.mainWindowPosition);
    }

    [Fact]
    public void WithoutThoseDevicesTheDefaultCameraPlaysAndTheWindowStays()
    {
        WebCamTexture.devices = new WebCamDevice[0];
        Screen.displayLayout = new List<DisplayInfo> { new DisplayInfo { name = "Built-in Display", width = 1280, height = 800 } };
        (string, Vector2Int) window = (Screen.mainWindowDisplayInfo.name, Screen.mainWindowPosition);

        // The window state captured above is static and may be left over from an earlier test, so
        // the check compares against it rather than against fixed values.
        ExampleScene.Build("BackgroundCamera");
        Engine.Step(0.1f);

        WebCamTexture camera = Assert.IsType<WebCamTexture>(Plane("BackgroundCameraPlane").material.mainTexture);
        Assert.Equal(("", true), (camera.deviceName, camera.isPlaying));
        Assert.Equal(window, (Screen.mainWindowDisplayInfo.name, Screen.mainWindowPosition));
    }
}
