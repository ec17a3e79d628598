/*
 * Shows or hides an image on the "BackgroundImagePlane" object, driven by a text file next to the
 * executable. About once a second, Update reads the whole file as an image path. An empty file
 * hides the plane, and a missing file hides it too. A path that differs from the one last loaded
 * is read, decoded into a new texture and put on the plane's material. currentImageFile remembers
 * the last loaded path, so an unchanged file does not reload the image every second.
 */
using System;
using System.IO;
using UnityEngine;

public class BackgroundImageLoader : MonoBehaviour
{
    string avatarBackgroundFilePath = "";
    GameObject backgroundPlane;
    // Start is called before the first frame update
    void Start()
    {
        avatarBackgroundFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\avatarbackground.txt";
        // The plane is looked up once here, and every later check uses this reference.
        backgroundPlane = GameObject.Find("BackgroundImagePlane");
    }

    void CheckBackgroundFile()
    {
        if (File.Exists(avatarBackgroundFilePath))
        {
            StreamReader reader = new StreamReader(avatarBackgroundFilePath);
            string fileName = reader.ReadToEnd();
            reader.Close();

            if (fileName.Equals(""))
            {
                backgroundPlane.GetComponent<Renderer>().enabled = false;
                // Clearing the remembered path means that writing the same path again later
                // reloads and shows it.
                currentImageFile = "";
            }
            else
            {

                if (!fileName.Equals(currentImageFile))
                {
                    Debug.Log("File found" + fileName);
                    LoadBackgroundImage(fileName);
                }
            }


        }
        else
        {
            backgroundPlane.GetComponent<Renderer>().enabled = false;
            Debug.Log("File not found" + avatarBackgroundFilePath);
        }
    }

    void LoadBackgroundImage(string filePath)
    {
        if (File.Exists(filePath))
        {
            // The path is recorded before decoding, so an image that fails to decode is not
            // attempted again while the file keeps naming it.
            currentImageFile = filePath;
            var fileData = File.ReadAllBytes(filePath);

            // LoadImage replaces this 1x1 placeholder's size with the decoded image's size.
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(fileData);


            // The previous texture is destroyed before it is replaced, so the textures from
            // repeated reloads are released rather than kept.
            Destroy(backgroundPlane.GetComponent<Renderer>().material.mainTexture);
            backgroundPlane.GetComponent<Renderer>().material.mainTexture = tex;
            backgroundPlane.GetComponent<Renderer>().enabled = true;
        }
    }

    int nextUpdate = 1;
    string currentImageFile = "";
    // Update is called once per frame
    void Update()
    {
        if (Time.time >= nextUpdate)
        {
            // This moves the next check to the next whole second. For example, Time.time = 3.4
            // sets nextUpdate to 4.
            nextUpdate = Mathf.FloorToInt(Time.time) + 1;
            CheckBackgroundFile();

        }
    }
}
