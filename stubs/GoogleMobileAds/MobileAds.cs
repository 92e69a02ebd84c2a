// Stands in for the Google Mobile Ads SDK (GoogleMobileAds.Api): ads load at once (an interstitial fails while a test sets NoFill) and show at once;
// a rewarded video pays its ad unit's reward.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            Debug.Log("[MobileAds] Initialize " + appId);
        }

        public static void SetiOSAppPauseOnBackground(bool pause)
        {
        }

        public static void SetApplicationMuted(bool muted)
        {
            Debug.Log("[MobileAds] Muted: " + muted);
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class RewardBasedVideoAd
    {
        // A new start (Player.Reset) gets a new one, without the handlers of the last start's AdManager.
        internal static RewardBasedVideoAd theInstance = new RewardBasedVideoAd();
        private bool theLoaded;

        // The reward the ad unit is set up with in the ad network's console.
        public Reward reward = new Reward { Type = "Ticket", Amount = 1 };

        public static RewardBasedVideoAd Instance { get { return theInstance; } }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            theLoaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return theLoaded;
        }

        public void Show()
        {
            if (!theLoaded)
            {
                return;
            }
            theLoaded = false;
            Debug.Log("[MobileAds] Rewarded video shown");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            OnAdRewarded?.Invoke(this, reward);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InterstitialAd
    {
        private string theAdUnitId;
        private bool theLoaded;

        public InterstitialAd(string adUnitId)
        {
            theAdUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        // Set by tests only: the ad network has no interstitial to fill a request with.
        public static bool NoFill;

        public void LoadAd(AdRequest request)
        {
            if (NoFill)
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                return;
            }
            theLoaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return theLoaded;
        }

        public void Show()
        {
            if (!theLoaded)
            {
                return;
            }
            theLoaded = false;
            Debug.Log("[MobileAds] Interstitial shown: " + theAdUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            theLoaded = false;
        }
    }
}
