/*
 * Plays sounds by name through SoundClip children of this object, which are found or created on
 * first use and cached by name. Play records every name in played, and looping ones also go into
 * playing under a new instance id until Stop is called with that name and id. An ambient set per
 * id is built once by LoadAmbientSounds and must exist before StartAmbient hands it to AmbientSfx,
 * which Update advances every frame. The on/off setting lives in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Plays the game's sounds by name. Each sound is a SoundClip child named like the sound (made
// when first asked for); the ambient sound of a world runs through AmbientSfx.
public class AudioManager : MonoBehaviour
{
    private const string SOUND_ENABLED = "SETTING_SOUND_ENABLED";
    /// <summary>
    /// Each ambient set has a loop plus this many random sounds, named Ambient{id}Random1 up to
    /// Random3.
    /// </summary>
    private const int RANDOM_AMBIENT_SOUNDS = 3;

    // Every sound played, in order, and the looping sounds still playing (instance id -> name)
    public List<string> played = new List<string>();
    public Dictionary<int, string> playing = new Dictionary<int, string>();

    /// <summary>
    /// Only stored by SetAmbientVolume.
    /// </summary>
    public float ambientVolume = -80f; // dB

    private Dictionary<string, SoundClip> theClips = new Dictionary<string, SoundClip>();
    private Dictionary<int, AmbientConfig> theAmbientConfigs = new Dictionary<int, AmbientConfig>();
    private AmbientSfx theAmbient;
    private int theLastInstanceId = 0;

    public bool IsEnabled
    {
        // Defaults to 1, so sound is on when the setting was never saved.
        get { return PlayerPrefs.GetInt(SOUND_ENABLED, 1) == 1; }
        set { PlayerPrefs.SetInt(SOUND_ENABLED, value ? 1 : 0); }
    }

    private void Awake()
    {
        theAmbient = new AmbientSfx();
    }

    private void Update()
    {
        theAmbient.Update();
    }

    // Returns the id of the playing instance, -1 when sound is off
    public int Play(string name)
    {
        if (!IsEnabled)
            return -1;

        SoundClip clip = GetClip(name);
        clip.SetLoadedFlag();

        // Ids start at 1 and only grow, so -1 never clashes with a real instance.
        int id = ++theLastInstanceId;
        played.Add(name);
        if (clip.loop)
            playing[id] = name;
        return id;
    }

    public int PlayRandom(string[] names)
    {
        return Play(names[UnityEngine.Random.Range(0, names.Length)]);
    }

    public void Stop(string name, int id)
    {
        string playingName;
        // Removes the entry only when both id and name match; a mismatched pair leaves it playing.
        if (playing.TryGetValue(id, out playingName) && playingName == name)
            playing.Remove(id);
    }

    public void LoadAmbientSounds(int id, Action onLoaded)
    {
        AmbientConfig config;
        // A set is rebuilt when it was never made or its ScriptableObject was destroyed; for id 2
        // the clips are Ambient2Loop and Ambient2Random1 to Ambient2Random3.
        if (!theAmbientConfigs.TryGetValue(id, out config) || config == null)
        {
            config = ScriptableObject.CreateInstance<AmbientConfig>();
            config.name = "Ambient" + id;

            SoundClip loop = GetClip("Ambient" + id + "Loop");
            loop.ambient = true;
            loop.loop = true;
            config.loopSfx = loop.transform;

            config.randomSfx = new Transform[RANDOM_AMBIENT_SOUNDS];
            for (int i = 0; i < RANDOM_AMBIENT_SOUNDS; ++i)
            {
                SoundClip random = GetClip("Ambient" + id + "Random" + (i + 1));
                random.ambient = true;
                config.randomSfx[i] = random.transform;
            }

            theAmbientConfigs[id] = config;
        }

        // The loaded flags are set on every call, including for a cached set, before onLoaded
        // runs.
        config.loopSfx.GetComponent<SoundClip>().SetLoadedFlag();
        foreach (Transform random in config.randomSfx)
            random.GetComponent<SoundClip>().SetLoadedFlag();

        if (onLoaded != null)
            onLoaded();
    }

    public void StartAmbient(int id)
    {
        AmbientConfig config;
        if (theAmbientConfigs.TryGetValue(id, out config))
            theAmbient.Start(config);
        else
            Debug.LogWarning("[AudioManager] Ambient sounds not loaded: " + id);
    }

    public void StopAmbient()
    {
        theAmbient.Stop();
    }

    public void SetAmbientVolume(float volume)
    {
        ambientVolume = volume;
    }

    private SoundClip GetClip(string name)
    {
        SoundClip clip;
        // Rebuilt on a cache miss or a destroyed clip. An existing child of that name is reused
        // with its own SoundClip settings; only a SoundClip added here gets the "Sounds/" resource
        // name and the managed flag.
        if (!theClips.TryGetValue(name, out clip) || clip == null)
        {
            Transform child = transform.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(transform, false);
            }
            clip = child.GetComponent<SoundClip>();
            if (clip == null)
            {
                clip = child.gameObject.AddComponent<SoundClip>();
                clip.resourceName = "Sounds/" + name;
                clip.managed = true;
            }
            theClips[name] = clip;
        }
        return clip;
    }
}
