/*
 * Shows live capture video on this object's renderer after moving the application window to a
 * display whose name contains "BMD". Awake does the window move before Start begins the preview,
 * so the window is placed before the first frame. The preview picks the webcam device by exact
 * name, requests 1920x1080 at 30 fps, assigns the texture to the material and starts it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundCamera : MonoBehaviour
{
    private void Awake()
    {
        MoveToSecondaryDisplay();
    }

    // Start is called before the first frame update
    void Start()
    {
        StartCameraPreview();
    }

    void StartCameraPreview()
    {
        
        // This stays empty when no device is named exactly "USB Capture HDMI".
        string videoSource = "";
        WebCamDevice[] devices = WebCamTexture.devices;
        for (var i = 0; i < devices.Length; i++)
        {
            if (devices[i].name.Equals("USB Capture HDMI"))
            {
                videoSource = devices[i].name;
            }

        }

        WebCamTexture capturedTexture = new WebCamTexture(videoSource, 1920, 1080, 30);
        //Sets the texture to the partucular gameobject texture
        if (capturedTexture != null)
        {
            GetComponent<Renderer>().material.mainTexture = capturedTexture;
            //Starts the camera streaming content
            capturedTexture.Play();
        }
    }

    void MoveToSecondaryDisplay()
    {
        
        Debug.Log("displaying on secondary screen");
        List<DisplayInfo> layout = new List<DisplayInfo>();
        Screen.GetDisplayLayout(layout);

        foreach (DisplayInfo display in layout)
        {
            // The loop does not stop at the first match, so each display whose name contains "BMD"
            // gets a move request.
            if (display.name.Contains("BMD"))
            {
                DisplayInfo currentDisplay = display;
                // The position passed is half the display's size, for example (960, 540) on a
                // 1920x1080 display.
                Screen.MoveMainWindowTo(ref currentDisplay, new Vector2Int(currentDisplay.width / 2, currentDisplay.height / 2));
            }
        }
    }

    /// <summary>
    /// As an iterator, this body runs only when the returned sequence is enumerated. It then moves
    /// the window to the first display in the layout, and only when more than one display exists.
    /// </summary>
    IEnumerable MoveToSecondaryDisplay2()
    {
        StartCameraPreview();
        Debug.Log("displaying on secondary screen");
        List<DisplayInfo> layout = new List<DisplayInfo>();
        Screen.GetDisplayLayout(layout);
        if (layout?.Count > 1)
        {
            DisplayInfo currentDisplay = layout[0];
            yield return Screen.MoveMainWindowTo(ref currentDisplay, new Vector2Int(layout[0].width / 2, layout[0].height / 2));
        }
    }
}
