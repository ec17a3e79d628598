// Stand-in for ReadyPlayerMe.Core, whose web service and SDK can't be had here: an avatar is a local
// .glb file (a path or a file:// URL), its metadata the .json of the same name beside it, e.g.
// {"bodyType": "FullBody", "outfitGender": "Feminine"}. The model itself is not read: the avatar
// is a new GameObject.
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public enum BodyType
    {
        FullBody
    }

    public enum OutfitGender
    {
        Masculine,
        Feminine
    }

    public enum AudioProviderType
    {
        AudioClip
    }

    public class AvatarMetadata
    {
        public BodyType BodyType;
        public OutfitGender OutfitGender;
    }

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar;
        public AvatarMetadata Metadata;
    }

    public class AvatarObjectLoader
    {
        public event EventHandler<CompletionEventArgs> OnCompleted;

        public AvatarObjectLoader(bool loadInBackground = false)
        {
        }

        public void LoadAvatar(string url)
        {
            string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            string metadataPath = Path.ChangeExtension(path, ".json");
            if (!File.Exists(path) || !File.Exists(metadataPath))
            {
                Debug.Log("Failed to load avatar " + url);
                return;
            }
            JsonElement json = JsonDocument.Parse(File.ReadAllText(metadataPath)).RootElement;
            AvatarMetadata metadata = new AvatarMetadata
            {
                BodyType = Enum.Parse<BodyType>(json.GetProperty("bodyType").GetString(), true),
                OutfitGender = Enum.Parse<OutfitGender>(json.GetProperty("outfitGender").GetString(), true)
            };
            GameObject avatar = new GameObject(Path.GetFileNameWithoutExtension(path));
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Metadata = metadata });
        }
    }

    public static class AvatarAnimatorHelper
    {
        public static void SetupAnimator(BodyType bodyType, GameObject avatar) => avatar.AddComponent<Animator>();
    }

    public class VoiceHandler : MonoBehaviour
    {
        public AudioProviderType AudioProvider { get; set; }
        public AudioClip AudioClip { get; set; }

        void Awake()
        {
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>();
            }
        }
    }

    public class EyeAnimationHandler : MonoBehaviour
    {
    }

    public static class ApplicationData
    {
        public static void Log() => Debug.Log("avatar loader: local stand-in, no web service");
    }
}
