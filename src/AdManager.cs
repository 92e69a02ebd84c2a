/*
 * Wraps Google Mobile Ads for two formats: a rewarded video that grants play tickets and an
 * interstitial shown between plays. Initialize must run first; it sets up the SDK and the reward
 * video handlers once and starts preloading both ads. Each format is preloaded ahead of time and
 * shown only when it is ready and allowed by the user's purchases and the app config. Each is
 * requested again after closing, and a failed interstitial is rebuilt on the next request. Load
 * and close events are relayed to PlayMaker as broadcast events.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;

public class AdManager : MonoBehaviour {
    
    private string theAppId = "ca-app-pub-0000000000000000~0000000000";
    private string theRewardVideoAdUnitId = "ca-app-pub-0000000000000000/0000000000";
    private string theInterstitialAdUnitId = "ca-app-pub-0000000000000000/0000000001";

    private RewardBasedVideoAd theRewardVideo;

    private InterstitialAd theInterstitial;
    /// <summary>
    /// Both baselines are updated when an interstitial closes; before that, the timestamp is
    /// default(DateTime), so a positive time interval allows the first interstitial at once, and
    /// the play-count baseline is 0.
    /// </summary>
    private DateTime theTimestampAtPreviousDisplay;
    private int theGamePlaysAtPreviousDisplay;
    
    public void Initialize() {
        // The reward video instance doubles as the initialized flag, so repeated calls don't
        // attach the handlers twice but still request both ads.
        if (theRewardVideo == null) {
            MobileAds.Initialize(theAppId);
            MobileAds.SetiOSAppPauseOnBackground(true);
            AdjustVolumeToGameSetting();

            theRewardVideo = RewardBasedVideoAd.Instance;
            // Called when an ad request has successfully loaded.
            theRewardVideo.OnAdLoaded += OnRewardVideoLoaded;
            // Called when an ad request failed to load.
            theRewardVideo.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
            // Called when an ad is shown.
            theRewardVideo.OnAdStarted += OnRewardVideoStarted;
            // Called when the user should be rewarded for interacting with the ad.
            theRewardVideo.OnAdRewarded += OnRewardVideoRewarded;
            // Called when the ad is closed.
            theRewardVideo.OnAdClosed += OnRewardVideoClosed;
            // Called when the ad click caused the user to leave the application.
            theRewardVideo.OnAdLeavingApplication += OnRewardVideoLeftApplication;
        }
        else {
            Debug.Log("[AdManager] Already initialized.");
        }
        
        RequestInterstitial();
        RequestRewardedVideo();
    }
    
    public void AdjustVolumeToGameSetting() {
        // Ad audio follows the game's audio switch and is muted when game audio is disabled.
        MobileAds.SetApplicationMuted(!Singleton<Toolbox>.Shared.Audio.IsEnabled);
    }
 
    /// <summary>
    /// Gates reward videos only: a content subscription disables them, and a missing Initialize
    /// call is reported instead of failing later on the null instance.
    /// </summary>
    private bool IsAdvertisementAllowed() {
        if (! Singleton<Toolbox>.Shared.User.hasContentSubscription) {
            if (theRewardVideo != null) {
                return true;
            }
            else {
                Debug.LogWarning("[AdManager] prior call to 'AdManager.Initialize' required.");
                return false;
            }
        }
        else {
            Debug.Log("[AdManager] advertisements disabled as user is on a subscription plan.");
            return false;
        }
    }

    public void ShowInterstitial() {
        if (IsInterstitialAllowed()) {
            // When nothing is loaded, this only starts a load, and the caller gets no ad this
            // time.
            if (HasInterstitialReady()) {
                theInterstitial.Show();       
            }
            else {
                Debug.Log("[AdManager] no interstitial advertisement ready to show yet.");
                RequestInterstitial();
            }
        }
    }

    public void RequestInterstitial() {
        // NoAds owners never get an interstitial loaded at all, not just not shown.
        if (Singleton<Toolbox>.Shared.User.hasNoAds) return;
        
        // An existing instance, whether loading or loaded, is kept; a new one is created only
        // after the old one is destroyed on failure or close.
        if (theInterstitial == null) { 
            // Create an interstitial.
            AdRequest request = new AdRequest.Builder()
                .Build();
            
            theInterstitial = new InterstitialAd(theInterstitialAdUnitId);
            // Called when an ad request has successfully loaded.
            theInterstitial.OnAdLoaded += HandleOnInterstitialLoaded;
            // Called when an ad request failed to load.
            theInterstitial.OnAdFailedToLoad += HandleOnInterstitialFailedToLoad;
            // Called when an ad is shown.
            theInterstitial.OnAdOpening += HandleOnInterstitialOpened;
            // Called when the ad is closed.
            theInterstitial.OnAdClosed += HandleOnInterstitialClosed;
            // Called when the ad click caused the user to leave the application.
            theInterstitial.OnAdLeavingApplication += HandleOnInterstitialLeavingApplication;
            
            theInterstitial.LoadAd(request);
        }
    }

    public bool HasInterstitialReady() {
        // Ready means created and loaded; a null instance counts as not ready.
        if (theInterstitial != null && theInterstitial.IsLoaded()) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Checks run in order, and the first failing one is logged: NoAds purchase, free content,
    /// subscription, first day since install, then the frequency limit.
    /// </summary>
    private bool IsInterstitialAllowed() {
        if (Singleton<Toolbox>.Shared.User.hasNoAds) {
            Debug.Log("[AdManager] InterstitialNotAllowed: user has NoAds active.");
            return false;
        }
        
        Content currentContent = Singleton<Toolbox>.Shared.ContentManager.Active;
        if (currentContent != null && currentContent.isFreeContent) {
            Debug.Log("[AdManager] InterstitialNotAllowed: active content isFreeContent.");
            return false;
        }
        
        if (Singleton<Toolbox>.Shared.User.hasContentSubscription) {
            Debug.Log("[AdManager] InterstitialNotAllowed: user has content subscription.");
            return false;
        }
        
        // TimeSpan.Days counts whole days, so ads stay off for the first 24 hours after the
        // install time.
        if ((DateTime.UtcNow - Settings.AppInstallDate).Days < 1) {  // Install date <UTC>
            Debug.Log("[AdManager] InterstitialNotAllowed: user is in first install day.");
            return false;
        }

        int turnInterval = Singleton<Toolbox>.Shared.AppConfig.InterstitialTurnInterval;
        int timeInterval = Singleton<Toolbox>.Shared.AppConfig.InterstitialTimeInterval;
        // Either trigger is enough, and an interval of zero or less disables its trigger. E.g.
        // with a turn interval of 3, 5 levels played and 2 at the previous display, 5 - 2 = 3
        // allows it.
        bool timerTrigger = (timeInterval > 0) && (DateTime.UtcNow > theTimestampAtPreviousDisplay.AddSeconds(timeInterval));
        bool turnTrigger = (turnInterval > 0) && ((Singleton<Toolbox>.Shared.TempData.levelsPlayed - theGamePlaysAtPreviousDisplay) >= turnInterval);
        if (!(timerTrigger || turnTrigger)) {
            Debug.Log("[AdManager] InterstitialNotAllowed: timeTrigger: " + timerTrigger + " turnTrigger: " + turnTrigger);
            return false;
        }

        Debug.Log("[AdManager] InterstitialAllowed!");
        return true;
    }

    private void HandleOnInterstitialLoaded(object sender, EventArgs args) {
        Debug.Log("[AdManager] Interstitial preloaded.");
        PlayMakerFSM.BroadcastEvent("InterstitialLoaded");
    }

    private void HandleOnInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs failInfo) {
        Debug.Log("[AdManager] Interstitial failed to load: " + failInfo.Message);

        // Dropping the failed instance lets the next RequestInterstitial build a fresh one.
        theInterstitial.Destroy();
        theInterstitial = null;
    }

    private void HandleOnInterstitialOpened(object sender, EventArgs args) {
        Debug.Log("[AdManager] Interstitial opened.");
        
        PlayMakerFSM.BroadcastEvent("InterstitialOpened");
    }

    private void HandleOnInterstitialClosed(object sender, EventArgs args) {
        Debug.Log("[AdManager] Interstitial closed.");

        // Record when, and after how many levels, this ad closed; these are the baselines for the
        // next frequency check.
        theTimestampAtPreviousDisplay = DateTime.UtcNow;
        theGamePlaysAtPreviousDisplay = Singleton<Toolbox>.Shared.TempData.levelsPlayed;

        if (theInterstitial != null) {
            theInterstitial.Destroy();
            theInterstitial = null;
        }
        
        // A replacement interstitial starts loading right away so that one can be ready for the
        // next allowed display.
        RequestInterstitial();
        
        PlayMakerFSM.BroadcastEvent("InterstitialClosed");
    }

    private void HandleOnInterstitialLeavingApplication(object sender, EventArgs args) {
        Debug.Log("[AdManager] Interstitial triggers leaving app.");
    }
    
    public void ShowRewardVideo() {
        if (IsAdvertisementAllowed()) {
            if (HasRewardVideoReady()) {
                theRewardVideo.Show();
            }
            else {
                Debug.Log("[AdManager] no video advertisement ready to show yet.");
                RequestRewardedVideo();
            }
        }
    }

    public bool HasRewardVideoReady() {
        // Sorts the difficulties by numeric value to take the highest one and its ticket cost; a
        // video counts as ready only while the user holds fewer tickets than that.
        var difficulties = (Difficulty[])Enum.GetValues(typeof(Difficulty));
        Array.Sort(difficulties, (a,b) => a - b);
        int ticketsNeeded = Settings.PlayTicketsForDifficulty(difficulties[difficulties.Length - 1]);
        if (theRewardVideo != null && theRewardVideo.IsLoaded() && Singleton<Toolbox>.Shared.User.playTickets < ticketsNeeded) {
            return true;
        }
        return false;
    }
    
    public void RequestRewardedVideo() {
        if (IsAdvertisementAllowed()) {
            // IsAdvertisementAllowed has already ensured that the instance exists.
            if (!theRewardVideo.IsLoaded()) {
                Debug.Log("[AdManager] Preloading video ad.");
                
                // Create an empty ad request.
                AdRequest request = new AdRequest.Builder()
                    .Build();
                theRewardVideo.LoadAd(request, theRewardVideoAdUnitId);
            }
            else {
                Debug.Log("[AdManager] Advertisement already preloaded and waiting.");
            }
        }
    }

    private void OnRewardVideoLoaded(object sender, EventArgs args) {
        Debug.Log("[AdManager] advertisement preloaded.");
        
        // Lets PlayMaker listeners refresh their reward video state once an ad is loaded, and
        // again after one closes.
        PlayMakerFSM.BroadcastEvent("RewardVideoUpdate");
    }
    
    private void OnRewardVideoFailedToLoad(object sender, AdFailedToLoadEventArgs failInfo) {
        Debug.Log("[AdManager] advertisement failed to load: " + failInfo.Message);
    }

    private void OnRewardVideoStarted(object sender, EventArgs args) {
        Debug.Log("[AdManager] advertisement started.");
    }

    private void OnRewardVideoClosed(object sender, EventArgs args) {
        Debug.Log("[AdManager] advertisement closed.");

        RequestRewardedVideo(); // Preload a new one

        PlayMakerFSM.BroadcastEvent("RewardVideoUpdate");
    }
    
    private void OnRewardVideoRewarded(object sender, Reward reward) {
        string type = reward.Type;
        int amount = (int)reward.Amount;
        Debug.Log("[AdManager] advertisement reward received: " + amount + " " + type);
        
        switch (reward.Type) {
            case "Ticket":
                // The amount is truncated to int first; amounts from 1 to 5 are granted as they
                // are, and anything else grants one ticket, e.g. 10 or 0 both give 1.
                int playTickets = ((amount >= 1 && amount <=5) ? amount : 1);
                Singleton<Toolbox>.Shared.User.AddPlayTicket(playTickets);
                break;
            default:
                Debug.LogWarning("[AdManager] unrecognized reward '" + type + "'!");  
                break;
        }
        
        // The behavior hook runs for every reward, including unrecognized types.
        Singleton<Toolbox>.Shared.User.behavior.OnRewardVideo();
    }

    private void OnRewardVideoLeftApplication(object sender, EventArgs args) {
        Debug.Log("[AdManager] advertisement triggers leaving app.");
    }
}
