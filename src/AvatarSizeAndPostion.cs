/*
 * Applies a position for the scene object named "VelmevexAvatar" from an XML file next to the
 * executable, using the file as a one-shot command. Start builds the path and checks once right
 * away, and Update checks again every frame. When the file exists, it is deserialized, its three
 * values are turned into a world position, and the file is deleted. Deleting it means each written
 * file is applied once and later frames find nothing to do.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class AvatarSizeAndPos : MonoBehaviour
{
    private GameObject avatar;
    string avatarTransformFilePath = "";
    // Start is called before the first frame update
    void Start()
    {
        // The path is built with a backslash separator onto the application base directory.
        avatarTransformFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\avatarsizeandposition.xml";
        Debug.Log("avatar transform file " + avatarTransformFilePath);
        LoadAvatarSizeAndPosition();
    }

    // Update is called once per frame
    void Update()
    {
        LoadAvatarSizeAndPosition();
    }

    void LoadAvatarSizeAndPosition()
    {
        if (File.Exists(avatarTransformFilePath))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AvatarSizeAndPosition));
            using (var stream = new FileStream(avatarTransformFilePath, FileMode.Open))
            {
                AvatarSizeAndPosition avatarSizeAndPosition = (AvatarSizeAndPosition)serializer.Deserialize(stream);
                stream.Close();
                // Signs are flipped and the values scaled down. With the defaults X = -200, Y =
                // 100 and Size = 100, the position is (0.2, -0.1, (100 - 50) / 10 = 5).
                float posX = -avatarSizeAndPosition.X / 1000f;
                float posY = -avatarSizeAndPosition.Y / 1000f;
                float posZ = (avatarSizeAndPosition.Size - 50) / 10f;
                Debug.Log("avatar transform " + posX + " " + posY + " " + posZ);

                if (avatarSizeAndPosition != null)
                {
                    avatar = GameObject.Find("VelmevexAvatar");
                    if (avatar != null)
                    {
                        avatar.transform.position = new Vector3(posX, posY, posZ);
                    }
                }
                // The file is deleted even when no avatar object was found, so those values are
                // not retried.
                File.Delete(avatarTransformFilePath);
            }
        }
    }
}

/// <summary>
/// XmlSerializer leaves these initial values in place for any element missing from the file.
/// </summary>
public class AvatarSizeAndPosition
{
    public float Size = 100;
    public int X = -200;
    public int Y = 100;
}
