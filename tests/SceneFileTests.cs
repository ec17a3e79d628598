/*
 * Checks the scene files that AvatarManager reads. Each test writes avatarscene.xml from Item
 * elements into the application folder, steps one frame, and checks the avatar, both planes and
 * that the file was deleted. In the expected values, left 280 and top -200 give avatar x -0.28 and
 * y 0.2, while left 100 on a background plane gives x -1.
 */
using System.IO;
using System.Linq;
using ReadyPlayerMe.Core;
using UnityEngine;
using Xunit;

public class SceneFileTests : SceneTest
{
    [Fact]
    public void AvatarItemWithoutSourceMovesTheSceneAvatar()
    {
        ExampleScene.Build("AvatarManager");
        File.WriteAllText(AppFile("avatarscene.xml"), Scene(Item("Avatar", left: 280, top: -200)));

        Engine.Step(0.1f);

        Assert.Equal(new Vector3(-0.28f, 0.2f, 5), Avatar.transform.position);
        Assert.False(File.Exists(AppFile("avatarscene.xml")));
    }

    [Fact]
    public void OneFileLoadsTheAvatarAndPlacesTheImageAndTheCameraPlane()
    {
        ExampleScene.Build("AvatarManager");
        // This reference is kept to show below that the loaded avatar replaces this object rather
        // than being the same one.
        GameObject sceneAvatar = Avatar;
        string glb = TempFile("lena.glb", "glTF");
        TempFile("lena.json", "{\"bodyType\": \"FullBody\", \"outfitGender\": \"Feminine\"}");
        File.WriteAllText(AppFile("avatarscene.xml"), Scene(
            Item("Avatar", glb, left: 100),
            Item("BackgroundImage", Png("room.png"), width: 960),
            Item("SecondCamera", left: -200, visible: false)));

        Engine.Step(0.1f);

        Assert.NotSame(sceneAvatar, Avatar);
        Assert.Single(Engine.objects, o => o.name == "VelmevexAvatar");
        Assert.Equal(new Vector3(-0.1f, 0, 5), Avatar.transform.position);
        Assert.NotNull(Avatar.GetComponent<Animator>());
        Assert.NotNull(Avatar.GetComponent<AudioSource>());
        Assert.Equal(AudioProviderType.AudioClip, Avatar.GetComponent<VoiceHandler>().AudioProvider);
        Texture2D image = Assert.IsType<Texture2D>(Plane("BackgroundImagePlane").material.mainTexture);
        Assert.Equal((4, 2), (image.width, image.height));
        Assert.Equal(new Vector3(0, 1.1f, -29.61f), Plane("BackgroundImagePlane").gameObject.transform.position);
        Assert.Equal(new Vector3(0.8f, 1, 0.45f), Plane("BackgroundImagePlane").gameObject.transform.localScale);
        Assert.True(Plane("BackgroundImagePlane").enabled);
        Assert.Equal(new Vector3(2, 1.1f, -29.6f), Plane("BackgroundCameraPlane").gameObject.transform.position);
        // Width 1920 gives scale x 1.6, twice the 0.8 that the image plane gets from width 960,
        // and left -200 gives x 2.
        Assert.Equal(new Vector3(1.6f, 1, 0.9f), Plane("BackgroundCameraPlane").gameObject.transform.localScale);
        Assert.False(Plane("BackgroundCameraPlane").enabled);
        Assert.False(File.Exists(AppFile("avatarscene.xml")));
    }

    [Fact]
    public void SceneFileWithoutItemsIsDeletedAndChangesNothing()
    {
        ExampleScene.Build("AvatarManager");
        Engine.Step(0.1f);
        // This call takes a baseline, so the later Changes call reports only what the 0.2 step
        // altered.
        ExampleScene.Changes();
        File.WriteAllText(AppFile("avatarscene.xml"), "<AvatarScene />");

        Engine.Step(0.2f);

        Assert.Empty(ExampleScene.Changes());
        Assert.False(File.Exists(AppFile("avatarscene.xml")));
    }

    [Fact]
    public void UnchangedBackgroundImageIsNotReadAgainButPlacedAgain()
    {
        ExampleScene.Build("AvatarManager");
        string png = Png("room.png");
        File.WriteAllText(AppFile("avatarscene.xml"), Scene(Item("BackgroundImage", png)));
        Engine.Step(0.1f);
        Texture image = Plane("BackgroundImagePlane").material.mainTexture;
        File.WriteAllText(AppFile("avatarscene.xml"), Scene(Item("BackgroundImage", png, left: 100, visible: false)));

        Engine.Step(0.2f);

        // The texture is the same object because the unchanged source is not decoded again, while
        // the new left and visible values still apply.
        Assert.Same(image, Plane("BackgroundImagePlane").material.mainTexture);
        Assert.Equal(-1, Plane("BackgroundImagePlane").gameObject.transform.position.x);
        Assert.False(Plane("BackgroundImagePlane").enabled);
    }

    [Theory]
    [InlineData("Masculine", "M_Talking_Variations_007")]
    [InlineData("Feminine", "F_Talking_Variations_001")]
    public void LoadedAvatarTalksWithTheClipOfItsOutfitGender(string outfitGender, string talking)
    {
        ExampleScene.Build("AvatarManager");
        string glb = TempFile("sam.glb", "glTF");
        TempFile("sam.json", "{\"bodyType\": \"FullBody\", \"outfitGender\": \"" + outfitGender + "\"}");
        File.WriteAllText(AppFile("avatarscene.xml"), Scene(Item("Avatar", glb)));
        Engine.Step(0.1f);

        // Speak steps at 1, 1.5 and 2, so the clip has started by the last of these frames.
        Speak(Wav("hello.wav"), 1);

        Assert.Equal(talking, Avatar.GetComponent<Animator>().state);
        Assert.True(Avatar.GetComponent<AudioSource>().isPlaying);
    }
}
