/*
 * Builds all game services once, in the singleton's Awake, and exposes them as properties reached
 * through Toolbox.Shared. Plain-class services are constructed first. The MonoBehaviour services
 * are then added as components of this object, so their Awake can already reach the plain ones.
 * Start restores the user and starts purchase validation after every Awake has run. The class also
 * offers coroutine-based delayed callbacks and a store rating prompt shown once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.U2D;

// The game's services in one object that lives through the whole run.
public class Toolbox : Singleton<Toolbox>
{
    private const string REVIEW_ASKED = "USER_REVIEW_ASKED";

    public SpriteAtlas spriteAtlas;

    public TempData TempData { get; private set; }
    public ContentManager ContentManager { get; private set; }
    public Analytics Analytics { get; private set; }
    public AppConfig AppConfig { get; private set; }
    public LocaManager LocaManager { get; private set; }
    public CommManager CommManager { get; private set; }
    public VersusManager VersusManager { get; private set; }
    public StarterPackManager StarterPackManager { get; private set; }
    public BoardPool BoardPool { get; private set; }

    public User User { get; private set; }
    public AchievementManager AchievementManager { get; private set; }
    public PurchaseManager PurchaseManager { get; private set; }
    public AdManager AdManager { get; private set; }
    public Vibration Vibration { get; private set; }
    public AudioManager Audio { get; private set; }
    public FacebookManager FacebookManager { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // If Shared is another instance, this one builds nothing, so the services exist only once.
        if (Shared != this)
            return;

        // Plain services first: the components below use them in their Awake
        TempData = new TempData();
        AppConfig = new AppConfig();
        Analytics = new Analytics();
        LocaManager = new LocaManager();
        ContentManager = new ContentManager();
        CommManager = new CommManager();
        VersusManager = new VersusManager();
        StarterPackManager = new StarterPackManager();
        BoardPool = new BoardPool();

        // An atlas assigned in the Inspector is kept; only a missing one is replaced.
        if (spriteAtlas == null)
            spriteAtlas = CreateAvatarAtlas();

        // On an active object, AddComponent runs each component's Awake at once. A component added
        // here therefore can't see the ones added after it during its own Awake.
        User = gameObject.AddComponent<User>();
        AchievementManager = gameObject.AddComponent<AchievementManager>();
        PurchaseManager = gameObject.AddComponent<PurchaseManager>();
        AdManager = gameObject.AddComponent<AdManager>();
        Vibration = gameObject.AddComponent<Vibration>();
        Audio = gameObject.AddComponent<AudioManager>();
        FacebookManager = gameObject.AddComponent<FacebookManager>();
    }

    private void Start()
    {
        // Start runs after every Awake, so all components exist before the user is restored.
        User.RestoreUser();
        PurchaseManager.InitValidation();
    }

    public void DelayedCallScaled(float seconds, Action callback)
    {
        // Waits in scaled time, so the wait does not advance while Time.timeScale is 0.
        StartCoroutine(WaitUnscaled(seconds, false, callback));
    }

    public void DelayedCallUnscaled(float seconds, Action callback)
    {
        StartCoroutine(WaitUnscaled(seconds, true, callback));
    }

    /// <summary>
    /// When unscaled is true, this uses WaitForSecondsRealtime, which ignores Time.timeScale. The
    /// coroutine runs on this object and stops if it is deactivated or destroyed.
    /// </summary>
    public IEnumerator WaitUnscaled(float seconds, bool unscaled, Action callback)
    {
        if (unscaled)
            yield return new WaitForSecondsRealtime(seconds);
        else
            yield return new WaitForSeconds(seconds);

        if (callback != null)
            callback();
    }

    // Opens the store page to rate the game, once
    public void AskForUserReview()
    {
        if (PlayerPrefs.GetInt(REVIEW_ASKED, 0) == 0)
        {
            // The flag is stored before the page opens, so the prompt counts as asked even if
            // opening fails.
            PlayerPrefs.SetInt(REVIEW_ASKED, 1);
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
    }

    // Placeholder avatar sprites "avatar_1".."avatar_12"
    private static SpriteAtlas CreateAvatarAtlas()
    {
        var atlas = new SpriteAtlas();
        atlas.name = "Avatars";
        return atlas;
    }
}
