// Stand-in for UnityEngine.Networking's web requests, for the audio clips that src/ loads: the file
// of a file:// URI is read from the local disk and decoded for its length (WAV with NAudio.Core,
// MPEG with NLayer). Nothing else is fetched.
using System;
using System.IO;
using NAudio.Wave;
using NLayer;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            Success,
            ConnectionError,
            ProtocolError
        }

        internal string uri;
        internal AudioType audioType;
        internal byte[] data;

        public Result result { get; private set; }
        public string error { get; private set; }

        public AsyncOperation SendWebRequest()
        {
            try
            {
                data = File.ReadAllBytes(new Uri(uri).LocalPath);
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return new AsyncOperation();
        }

        public void Dispose() => data = null;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { uri = uri, audioType = audioType };
    }

    public static class DownloadHandlerAudioClip
    {
        /// <summary>The clip of the data received; Failed when the data does not decode.</summary>
        public static AudioClip GetContent(UnityWebRequest www)
        {
            AudioClip clip = new AudioClip { name = Path.GetFileName(new Uri(www.uri).LocalPath) };
            try
            {
                using MemoryStream stream = new MemoryStream(www.data);
                TimeSpan length = www.audioType == AudioType.WAV ? new WaveFileReader(stream).TotalTime : new MpegFile(stream).Duration;
                clip.length = (float)length.TotalSeconds;
                clip.loadState = AudioDataLoadState.Loaded;
            }
            catch (Exception)
            {
                clip.loadState = AudioDataLoadState.Failed;
            }
            return clip;
        }
    }
}
