/*
 * Checks the size-and-position script and the background image script, each built alone, through
 * the files they read from the application folder.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SizeAndBackgroundTests : SceneTest
{
    [Fact]
    public void SizeAndPositionFileMovesTheAvatarAndIsDeleted()
    {
        ExampleScene.Build("AvatarSizeAndPos");
        File.WriteAllText(AppFile("avatarsizeandposition.xml"), "<AvatarSizeAndPosition><Size>100</Size><X>-200</X><Y>100</Y></AvatarSizeAndPosition>");

        Engine.Step(0.1f);

        // X -200 and Y 100 come out as x 0.2 and y -0.1, a thousandth of a unit per pixel with
        // both signs flipped, and z stays 5.
        Assert.Equal(new Vector3(0.2f, -0.1f, 5), Avatar.transform.position);
        Assert.False(File.Exists(AppFile("avatarsizeandposition.xml")));
    }

    [Fact]
    public void BackgroundFileShowsTheImageKeepsItWhileUnchangedReplacesItWhenChangedAndAnEmptyFileHidesIt()
    {
        ExampleScene.Build("BackgroundImageLoader");
        File.WriteAllText(AppFile("avatarbackground.txt"), Png("room.png"));

        Engine.Step(1);
        Texture2D image = Assert.IsType<Texture2D>(Plane("BackgroundImagePlane").material.mainTexture);
        Assert.Equal((4, 2), (image.width, image.height));
        Assert.True(Plane("BackgroundImagePlane").enabled);

        Engine.Step(2);
        Assert.Same(image, Plane("BackgroundImagePlane").material.mainTexture);

        File.WriteAllText(AppFile("avatarbackground.txt"), Png("hall.png"));
        Engine.Step(3);
        Assert.NotSame(image, Plane("BackgroundImagePlane").material.mainTexture);
        Assert.True(image == null, "the replaced image is destroyed");

        File.WriteAllText(AppFile("avatarbackground.txt"), "");
        Engine.Step(4);
        Assert.False(Plane("BackgroundImagePlane").enabled);
    }
}
