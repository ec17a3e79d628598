/*
 * Drives a Ready Player Me avatar from files that another process places in an application folder.
 * That folder is the base directory, or the user's Videos folder when the base path contains
 * "Editor". Every frame, avatarscene.xml is read if present, applied item by item and deleted:
 * Avatar items load or reposition the avatar, and SecondCamera and BackgroundImage items place and
 * show two planes. Once the avatar is ready, ManageSpeech runs about once a second as a state
 * machine on isLoading and isPlaying. avatarspeech.txt names an audio file, which a coroutine
 * loads; it then plays with a talking animation, and idling resumes when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using ReadyPlayerMe.Core;

public class AvatarManager : MonoBehaviour
{


    /// <summary>
    /// True from LoadAudio until the clip reports Loaded or Failed or the request errors. While
    /// true, no new speech file is read.
    /// </summary>
    bool isLoading = false;
    /// <summary>
    /// True from the start of playback until ManageSpeech sees that it finished or was stopped.
    /// </summary>
    bool isPlaying = false;
    public VoiceHandler voiceHandler;
    public AudioSource source;
    public AudioClip audioClip;



    Animator avatarAnimator;
    public AnimatorOverrideController idleAnimatorController;
    public AnimatorOverrideController talkingAnimatorController;
    float cntdnw = 60;
    int nextUpdate = 1;
    /// <summary>
    /// Holds the last requested audio path. CheckSpeechFile skips a speech file naming this path,
    /// and it is cleared only after playback ends.
    /// </summary>
    string currentAudioFile = "";
    private string avatarURL = "https://api.readyplayer.me/v1/avatars/63c810dcf5987e4c1804c7da.glb";
    string avatarSpeechFilePath = "";

    /// <summary>
    /// Holds the source of the loaded avatar, compared against each scene Avatar item to decide
    /// whether to reload.
    /// </summary>
    [SerializeField] private string avatarUrl = "";
    private GameObject avatar;
    private GameObject oldAvatar;
    /// <summary>
    /// Every lookup of the avatar goes through GameObject.Find with this name, so the loaded avatar
    /// must be given it.
    /// </summary>
    private string avatarName = "VelmevexAvatar";

    /// <summary>
    /// Stays false while an avatar loads. Only when it is true does Update run the once-a-second
    /// speech handling.
    /// </summary>
    bool avatarReady = false;
    /// <summary>
    /// Set for the duration of LoadAvatarSceneData and reset even when it throws, so a failure does
    /// not block later scene reads.
    /// </summary>
    bool sceneLoading = false;
    string avatarSceneDataFilePath = "";

    AvatarSceneItem avatarSceneItem;
    string backgroundImageFilePath = "";
    [SerializeField]
    private RuntimeAnimatorController masculineController;
    [SerializeField]
    private RuntimeAnimatorController feminineController;
    /// <summary>
    /// These are state names passed to Animator.Play, so each must exist in the controller assigned
    /// for that gender.
    /// </summary>
    private string masculineTalkingAnimation = "M_Talking_Variations_007";
    private string masculineStandingAnimation = "F_Standing_Idle_001";
    private string feminineTalkingAnimation = "F_Talking_Variations_001";
    private string feminineStandingAnimation = "F_Standing_Idle_001";
    bool isFeminineAvatar;

    // Start is called before the first frame update
    void Start()
    {

        // Clearing the serialized value means the first Avatar item with a source always differs
        // from it and triggers a load.
        avatarUrl = "";
        velmevexAvatarApplicationFolder = AppDomain.CurrentDomain.BaseDirectory;
        if (velmevexAvatarApplicationFolder.Contains("Editor"))
        {
            velmevexAvatarApplicationFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
        }
        avatarSpeechFilePath = velmevexAvatarApplicationFolder + "\\avatarspeech.txt";
        Debug.Log("speech file path:" + avatarSpeechFilePath);
        InitAvatarScene();


    }

    string velmevexAvatarApplicationFolder="";

    // Update is called once per frame
    void Update()
    {

        // Both branches read the scene file, but only a ready avatar gets speech handling.
        if (avatarReady)
        {
            if (Time.time >= nextUpdate)
            {
                // Same whole-second step as elsewhere: at Time.time = 7.2 the next call is due at
                // 8.
                nextUpdate = Mathf.FloorToInt(Time.time) + 1;
                UpdateEverySecond();

            }

            if (!sceneLoading)
            {
                LoadAvatarSceneData();
            }
        }
        else
        {
            if (!sceneLoading)
            {
                LoadAvatarSceneData();
            }
        }
    }

    void UpdateEverySecond()
    {
        ManageSpeech();
    }

    private void OnDestroy()
    {
        if (avatar != null)
        {
            Destroy(avatar);
        }
    }

    void LoadAvatar(string avatarLink)
    {

        try
        {
            // avatarUrl is set before loading finishes. While avatarReady is false, a scene item
            // with this same source starts another load.
            avatarUrl = avatarLink;
            oldAvatar = GameObject.Find(avatarName);
            // The old avatar is destroyed at once, so nothing is shown until the new one arrives.
            Destroy(oldAvatar);

            Debug.Log("loading avatar:" + avatarLink);
            ApplicationData.Log();
            AvatarObjectLoader avatarObjectLoader = new AvatarObjectLoader(loadInBackground: true);
            // The avatar must be renamed before OnAvatarLoaded, because InitSpeech and the
            // positioning code find it by avatarName.
            avatarObjectLoader.OnCompleted += (_, args) =>
            {
                Debug.Log("Avatar loaded");
                avatar = args.Avatar;
                AvatarAnimatorHelper.SetupAnimator(args.Metadata.BodyType, avatar);
                avatar.name = avatarName;
                SetAnimatorController(args.Metadata.OutfitGender);
                OnAvatarLoaded(args.Avatar);

            };
            avatarObjectLoader.LoadAvatar(avatarUrl);

        }
        catch
        {
            Debug.Log("Error loading avatar");
        }
    }

    void OnAvatarLoaded(GameObject avatar)
    {
        Debug.Log("Avatar loaded");

        avatar.AddComponent<EyeAnimationHandler>();
        avatar.AddComponent<VoiceHandler>();
        // Lip sync is fed from an AudioClip, which LoadHelper later assigns.
        avatar.GetComponent<VoiceHandler>().AudioProvider = AudioProviderType.AudioClip;
        // This default position is overwritten right after by the last Avatar scene item.
        avatar.transform.position = new Vector3(-0.28f, 0.2f, 0);
        InitSpeech();
        SetAvatarSizeAndPosition(avatarSceneItem);
        // Setting this last starts speech polling only once the audio components are cached.
        avatarReady = true;
    }

    void SetAnimatorController(OutfitGender outfitGender)
    {
        Animator animator = avatar.GetComponent<Animator>();
        // Only a Masculine outfit gets the masculine controller, and every other value takes the
        // feminine branch.
        if (animator != null && outfitGender == OutfitGender.Masculine)
        {
            isFeminineAvatar = false;
            animator.runtimeAnimatorController = masculineController;
        }
        else
        {
            isFeminineAvatar = true;
            animator.runtimeAnimatorController = feminineController;
        }

        animator.applyRootMotion = true;
    }

    void InitSpeech()
    {
        // When no object has the avatar name, the cached source and voiceHandler keep their
        // previous values.
        avatar = GameObject.Find(avatarName);

        if (avatar != null)
        {
            source = avatar.GetComponent<AudioSource>();
            voiceHandler = avatar.GetComponent<VoiceHandler>();
        }
    }

    void StartSpeakingAnimation()
    {
        avatar = GameObject.Find(avatarName);
        avatarAnimator = avatar.GetComponent<Animator>();
        if (isFeminineAvatar)
        {
            avatarAnimator.Play(feminineTalkingAnimation);
        }
        else
        {
            avatarAnimator.Play(masculineTalkingAnimation);
        }

    }

    void StartIdlingAnimation()
    {
        avatar = GameObject.Find(avatarName);
        avatarAnimator = avatar.GetComponent<Animator>();
        if (isFeminineAvatar)
        {
            avatarAnimator.Play(feminineStandingAnimation);
        }
        else
        {
            avatarAnimator.Play(masculineStandingAnimation);
        }

    }

    public void LoadAudio(string filename)
    {

        // isLoading is set before the coroutine starts, so ManageSpeech waits instead of reading
        // the speech file again.
        isLoading = true;
        // Recording the path now means a failed load is not requested again while the speech file
        // keeps naming it.
        currentAudioFile = filename;
        // Until the new clip arrives, ManageSpeech must not find the previous one and play it.
        if (source != null)
        {
            source.clip = null;
        }

        string completePath = string.Format("file://{0}", currentAudioFile);

        StartCoroutine(LoadHelper(completePath));

    }

    IEnumerator LoadHelper(string uri)
    {
        UnityWebRequest www;
        // Any URI containing ".wav" in any letter case is loaded as WAV, and everything else as
        // MPEG.
        if (uri.ToLower().Contains(".wav"))
        {
            www = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.WAV);
        }
        else
        {
            www = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.MPEG);
        }

        // The coroutine pauses here until the request completes.
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log(www.error + " " + uri);
            isLoading = false;
        }
        else
        {
            // The avatar is looked up again after the wait, because it may have been replaced
            // while the request ran.
            avatar = GameObject.Find(avatarName);
            source = avatar.GetComponent<AudioSource>();
            voiceHandler = avatar.GetComponent<VoiceHandler>();
            Debug.Log("File loaded" + uri);
            if (source != null)
            {
                // The clip may still be loading. ManageSpeech starts playback only once its
                // loadState is Loaded.
                source.clip = DownloadHandlerAudioClip.GetContent(www);
            }

            if (voiceHandler != null)
            {
                // VoiceHandler gets the same clip as the AudioSource, so lip sync follows what is
                // played.
                voiceHandler.AudioClip = source.clip;
            }


        }

        www.Dispose();


    }

    void CheckSpeechFile()
    {
        if (File.Exists(avatarSpeechFilePath))
        {
            Debug.Log("Speech file found" + avatarSpeechFilePath);
            // The whole file content is taken as the audio path, with no trimming.
            StreamReader reader = new StreamReader(avatarSpeechFilePath);
            string fileName = reader.ReadToEnd();
            reader.Close();
            if (!fileName.Equals(""))
            {
                if (!fileName.Equals(currentAudioFile))
                {
                    Debug.Log("File found" + fileName);
                    LoadAudio(fileName);
                }
            }
        }
        else
        {
            Debug.Log("File not found" + avatarSpeechFilePath);
        }
    }

    /// <summary>
    /// Runs once a second. While loading, it waits until the clip is Loaded before playing, or stops
    /// waiting when the clip Failed to load; while playing, deleting the speech file stops playback
    /// early.
    /// </summary>
    void ManageSpeech()
    {
        if (isPlaying)
        {
            if (!isLoading)
            {
                if (source.clip != null)
                {
                    if (source.isPlaying)
                    {
                        if (!File.Exists(avatarSpeechFilePath))
                        {
                            source.Stop();
                            StartIdlingAnimation();
                            isPlaying = false;
                            // Clearing the path lets the same file be played again if it is named
                            // later.
                            currentAudioFile = "";
                        }
                    }
                    else
                    {
                        // A source that is not playing and whose time is 0 is taken as finished.
                        if (source.time == 0)
                        {
                            StartIdlingAnimation();
                            isPlaying = false;
                            // Deleting the speech file after natural completion stops
                            // CheckSpeechFile from finding it and replaying it.
                            File.Delete(avatarSpeechFilePath);
                            currentAudioFile = "";
                        }
                    }
                }
            }
        }
        else
        {
            if (isLoading)
            {
                if (source.clip != null)
                {
                    if (source.clip.loadState == AudioDataLoadState.Loaded)
                    {
                        isLoading = false;
                        if (source.clip != null)
                        {
                            isPlaying = true;
                            StartSpeakingAnimation();
                            source.Play();
                        }

                    }
                    else if (source.clip.loadState == AudioDataLoadState.Failed)
                    {
                        // isLoading is cleared, but currentAudioFile keeps the path, so the failed
                        // file is not retried.
                        isLoading = false;
                    }

                }
            }
            else
            {
                // The speech file is read only when nothing is loading or playing.
                CheckSpeechFile();
            }

        }
    }

    void InitAvatarScene()
    {
        avatarSceneDataFilePath = velmevexAvatarApplicationFolder + "\\avatarscene.xml";
        Debug.Log("Looking for avatar scene: " + avatarSceneDataFilePath);
        // Reading here applies a scene before the first Update; Update would read it anyway.
        if (File.Exists(avatarSceneDataFilePath))
        {
            LoadAvatarSceneData();
        }
    }
    void LoadAvatarSceneData()
    {
        sceneLoading = true;
        try
        {
            if (File.Exists(avatarSceneDataFilePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AvatarScene));
                using (var stream = new FileStream(avatarSceneDataFilePath, FileMode.Open))
                {
                    Debug.Log("avatar scene file " + avatarSceneDataFilePath);
                    AvatarScene ascene = (AvatarScene)serializer.Deserialize(stream);
                    stream.Close();
                    if (ascene != null && ascene.SceneItem != null)
                    {
                        Debug.Log("avatar scene ok ");
                        // Items apply in file order. Names that match no case are ignored, and for
                        // repeated names the last item wins.
                        foreach (AvatarSceneItem sceneItem in ascene.SceneItem)
                        {
                            switch (sceneItem.Name)
                            {
                                case "Avatar":

                                    avatarSceneItem = sceneItem;
                                    if (!sceneItem.Source.Equals(""))
                                    {
                                        Debug.Log("Scene avatar" + sceneItem.Source + " --- avatarUrl=" + avatarUrl);
                                        // An unchanged source only repositions the avatar, and a
                                        // different source, or one given while not ready, reloads.
                                        if (!sceneItem.Source.Equals(avatarUrl) || !avatarReady)
                                        {
                                            avatarReady = false;
                                            LoadAvatar(sceneItem.Source);
                                        }
                                        else
                                        {
                                            SetAvatarSizeAndPosition(sceneItem);
                                        }
                                    }
                                    else
                                    {
                                        // An empty source adopts whatever object already carries
                                        // the avatar name, then marks the avatar ready.
                                        if (!avatarReady)
                                        {
                                            InitSpeech();
                                            SetAvatarSizeAndPosition(sceneItem);
                                            avatarReady = true;
                                        }
                                        else
                                        {
                                            SetAvatarSizeAndPosition(sceneItem);
                                        }
                                    }
                                    break;
                                case "SecondCamera":
                                    Debug.Log("Second camera visible "+sceneItem.Visible);
                                    SetCameraSizeAndPosition(sceneItem);
                                    break;
                                case "BackgroundImage":
                                    // The image is reloaded only when its path changes, but size,
                                    // position and visibility are applied every time.
                                    if (!sceneItem.Source.Equals(backgroundImageFilePath))
                                    {
                                        Debug.Log("avatar image " + sceneItem.Source);
                                        LoadBackgroundImage(sceneItem.Source);
                                    }
                                    SetBackgroundImageSizeAndPosition(sceneItem);
                                    break;
                            }

                        }


                    }
                    else
                    {
                        Debug.Log("AVATAR SCENE NULL ! ");
                    }
                    // Deleting the file makes each one apply once. An exception skips this delete,
                    // so the same file is read again on the next frame.
                    File.Delete(avatarSceneDataFilePath);
                }
            }
            sceneLoading = false;
        }
        catch
        {
            sceneLoading = false;
        }

    }

    void SetAvatarSizeAndPosition(AvatarSceneItem sceneItem)
    {
        float posX = (float)(-sceneItem.Left) / 1000f;
        float posY = (float)(-sceneItem.Top) / 1000f;
        // Width / 1920 is double division. With Left = -200, Top = 100 and Width = 1920, the
        // position is (0.2, -0.1, 5); Width = 960 gives z = 0.
        float posZ = (float)((sceneItem.Width / 1920 * 100) - 50) / 10f;
        Debug.Log("avatar transform " + posX + " " + posY + " " + posZ);
        avatar = GameObject.Find(avatarName);
        if (avatar != null)
        {
            avatar.transform.position = new Vector3(posX, posY, posZ);
        }
    }

    void SetBackgroundImageSizeAndPosition(AvatarSceneItem sceneItem)
    {
        // Width = 960 gives scale 0.5, so localScale becomes (0.8, 1, 0.45). Left = 200 and Top =
        // 0 give x = -2 and y = 1.1.
        float scale = (float)sceneItem.Width / 1920;
        float posX = (float)(-sceneItem.Left) / 100f;
        float posY = (float)(-sceneItem.Top) / 100f + 1.1f;
        float posZ = -29.61f;

        GameObject plane = GameObject.Find("BackgroundImagePlane");

        if (plane != null)
        {
            plane.transform.position = new Vector3(posX, posY, posZ);
            plane.transform.localScale = new Vector3(1.6f * scale, 1, 0.9f * scale);
            // This runs after LoadBackgroundImage enables the renderer, so the item's Visible
            // value decides the final state.
            plane.GetComponent<Renderer>().enabled = sceneItem.Visible;
        }

    }

    void SetCameraSizeAndPosition(AvatarSceneItem sceneItem)
    {
        // The camera plane follows the same mapping as the background image, with z at -29.6
        // instead of -29.61.
        float scale = (float)sceneItem.Width / 1920;
        float posX = (float)(-sceneItem.Left) / 100f;
        float posY = (float)(-sceneItem.Top) / 100f + 1.1f;
        float posZ = -29.6f;

        GameObject plane = GameObject.Find("BackgroundCameraPlane");
         
        if (plane != null)
        {
            plane.transform.position = new Vector3(posX, posY, posZ);
            plane.transform.localScale = new Vector3(1.6f * scale, 1, 0.9f * scale);
            plane.GetComponent<Renderer>().enabled = sceneItem.Visible;
            
        }

    } 

    void LoadBackgroundImage(string filePath)
    {
        if (File.Exists(filePath))
        {
            // The path is remembered only when the file exists, so a missing image is attempted
            // again on each scene file.
            backgroundImageFilePath = filePath;
            var fileData = File.ReadAllBytes(filePath);

            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(fileData);
            GameObject plane = GameObject.Find("BackgroundImagePlane");
            if (plane != null)
            {
                Destroy(plane.GetComponent<Renderer>().material.mainTexture);
                plane.GetComponent<Renderer>().material.mainTexture = tex;
                plane.GetComponent<Renderer>().enabled = true;
            }
        }
    }


}

/// <summary>
/// With [XmlElement], each SceneItem element sits directly under the root rather than inside a
/// wrapping array element.
/// </summary>
public class AvatarScene
{
    [XmlElement]
    public AvatarSceneItem[] SceneItem;
}

/// <summary>
/// These defaults fill in any missing element. Width 1920 gives scale 1, and Visible false hides a
/// plane unless the file says otherwise.
/// </summary>
public class AvatarSceneItem
{
    public string Name = "";
    public string Source = "";
    public double Left = 0;
    public double Top = 0;
    public double Width = 1920;
    public double Height = 1080;
    public bool Visible = false;
}
