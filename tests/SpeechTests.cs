/*
 * Checks speaking through avatarspeech.txt on the scene's own avatar. Speak writes the file and
 * steps three frames so that the clip loads, arrives and plays.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SpeechTests : SceneTest
{
    [Fact]
    public void ClipPlaysWithTalkingAnimationThenIdlesAndTheSpeechFileIsDeleted()
    {
        AvatarReady();
        Speak(Wav("hello.wav"), 1);
        AudioSource source = Avatar.GetComponent<AudioSource>();
        Assert.Equal(("hello.wav", true), (source.clip.name, source.isPlaying));
        Assert.Equal("M_Talking_Variations_007", Avatar.GetComponent<Animator>().state);

        // The WAV is two seconds long: 32000 bytes at 8000 Hz, 16 bits, mono. It started at time
        // 2, so at 3 it still plays and the file stays.
        Engine.Step(3);
        Assert.True(File.Exists(AppFile("avatarspeech.txt")));
        // At 4 the elapsed two seconds are no longer less than the clip length, so isPlaying turns
        // false.
        Engine.Step(4);

        Assert.False(source.isPlaying);
        Assert.Equal("F_Standing_Idle_001", Avatar.GetComponent<Animator>().state);
        Assert.False(File.Exists(AppFile("avatarspeech.txt")));
    }

    [Fact]
    public void DeletingTheSpeechFileStopsTheClipEarly()
    {
        AvatarReady();
        Speak(Wav("hello.wav"), 1);

        File.Delete(AppFile("avatarspeech.txt"));
        Engine.Step(3);

        Assert.False(Avatar.GetComponent<AudioSource>().isPlaying);
        Assert.Equal("F_Standing_Idle_001", Avatar.GetComponent<Animator>().state);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AfterAnAudioFileThatIsMissingOrDoesNotDecodeTheNextGoodFilePlays(bool written)
    {
        AvatarReady();
        // A missing path fails at the file read, and the text file fails to decode. In either case
        // the next good file must still play.
        Speak(written ? TempFile("noise.wav", "not audio") : Path.Combine(Path.GetTempPath(), "missing.wav"), 1);

        Speak(Wav("hello.wav"), 3);

        Assert.Equal("hello.wav", Avatar.GetComponent<AudioSource>().clip.name);
        Assert.True(Avatar.GetComponent<AudioSource>().isPlaying);
    }
}
