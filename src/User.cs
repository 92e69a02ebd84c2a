/*
 * Keeps the player's persistent state as a Unity component: subscription status, the no-ads
 * purchase, two Wallets for play tickets and gold coins, world-unlock progress, and the behavior
 * and profile objects. Awake sets defaults. RestoreUser must then run to load the PlayerPrefs
 * JSON, attach the ticket-balance listener and start the free-ticket coroutine, and StoreUser
 * writes nothing until that has happened. Payment methods charge a wallet, save, and answer the
 * calling PlayMaker FSM with PaymentFinished or PaymentAborted, while UI refreshes go out as
 * broadcast events. Subscribers and free content skip ticket costs, and the coroutine tops tickets
 * up to the configured level once the refill interval has passed.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using DoozyUI;
using SimpleJSON;

public class User : MonoBehaviour
{
    /// <summary>
    /// True makes the next refill found by FreeTicketTimerCoroutine show the reward popup with
    /// flying tickets. The coroutine clears it on its first active pass, so later refills are added
    /// silently until ResetFreeTicketRewardFlag sets it again.
    /// </summary>
    private bool theShowFreeTicketRewardFlag = true;
    private DateTime theContentSubStartTime;
    private DateTime theLastServerValidationTime;
    /// <summary>
    /// Deadline after which UnsubscribeContent really ends the subscription; DateTime.MinValue
    /// means no grace period is running.
    /// </summary>
    private DateTime theUnsubscribeGracePeriodTime;
    private DateTime theLastPurchaseTime;
    private DateTime theLastWalletTrackTime;
    private bool thePurchasedNoAds;
    private ContentSubscriptionState theContentSubState;
    private Wallet thePlayTickets;
    private Wallet theGoldCoins;
    private UserBehavior theBehavior;
    private UserProfile theProfile;
    /// <summary>
    /// Raw count of paid world unlocks; read it through unlockWorldIndex, which clamps it into the
    /// range of Settings.UnlockCost.
    /// </summary>
    private int theUnlockWorldIndex = 0;
    /// <summary>
    /// Set by RestoreUser; until then StoreUser writes nothing, so Awake's defaults cannot
    /// overwrite saved data.
    /// </summary>
    private bool theHasRestoredFlag = false;

    public BaseGame activeGame = null;

    public bool displayFullUI
    {
        get
        {
            return (Toolbox.Shared.ContentManager.Active.isFreeContent == false);
        }
    }

    public bool hasContentSubscription
    {
        get
        {
            // Both client-side and server-verified subscriptions count; None and Unsubscribed do
            // not.
            return (theContentSubState == ContentSubscriptionState.ClientVerified ||
                    theContentSubState == ContentSubscriptionState.ServerVerified);
        }
    }

    public DateTime lastServerValidationTime
    {
        get
        {
            return theLastServerValidationTime;
        }
        set
        {
            theLastServerValidationTime = value;
        }
    }

    public DateTime lastPurchaseTime
    {
        get
        {
            return theLastPurchaseTime;
        }
        set
        {
            theLastPurchaseTime = value;
            StoreUser();
        }
    }

    public bool didPurchaseSomething
    {
        get
        {
            // Awake starts from DateTime.MinValue (0 ticks), so any purchase time set through the
            // setter or restored from storage counts as a purchase.
            return (theLastPurchaseTime.Ticks > DateTime.MinValue.Ticks);
        }
    }

    public int playTickets
    {
        get
        {
            // -1 stands for unlimited tickets for subscribers instead of a real balance.
            return hasContentSubscription ? -1 : thePlayTickets.balance;
        }
    }

    public int lockedPlayTickets
    {
        get
        {
            return hasContentSubscription ? -1 : thePlayTickets.lockedBalance;
        }
    }

    public bool hasFreeTicketWaiting
    {
        get
        {
            return !hasContentSubscription && behavior.hasFreeTicketWaiting;
        }
    }

    public int goldCoins
    {
        get { return theGoldCoins.balance; }
    }

    public int lockedGoldCoins
    {
        get { return theGoldCoins.lockedBalance; }
    }

    public int unlockWorldIndex
    {
        get
        {
            // Clamps to the last cost entry: with three entries in Settings.UnlockCost, a stored
            // index of 5 reads as 2.
            return theUnlockWorldIndex < Settings.UnlockCost.Length ? theUnlockWorldIndex : Settings.UnlockCost.Length - 1;
        }
    }

    public UserBehavior behavior
    {
        get
        {
            return theBehavior;
        }
    }

    public bool hasNoAds
    {
        get { return hasContentSubscription || thePurchasedNoAds; }
    }

    public UserProfile Profile
    {
        get { return theProfile; }
    }

    public DateTime contentSubscriptionStartTime
    {
        get { return theContentSubStartTime; }
    }

    public void ResetFreeTicketRewardFlag()
    {
        theShowFreeTicketRewardFlag = true;
    }

    public string GetFormattedSecondsLeftForFreeTicket()
    {
        // Milliseconds are only used to pick the format. Under one hour gives MM:SS, e.g. 125
        // seconds gives "02:05"; from 3600 seconds on, hours are added, e.g. 3725 seconds gives
        // "01:02:05".
        var ms = theBehavior.secondsUntilNextFreePlayTicket * 1000;
        var ts = System.TimeSpan.FromSeconds(ms / 1000f);
        
        if (ms < 3600000)
        {
            // MM:SS
            return string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
        } else
        {
            // HH:MM:SS
            return string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        }
    }

    /// <summary>
    /// Defaults of 5 play tickets and 0 coins apply only until RestoreUser finds saved data.
    /// </summary>
    void Awake()
    {
        // Init
        theContentSubState = ContentSubscriptionState.None;
        theContentSubStartTime = new DateTime(0);
        theLastServerValidationTime = new DateTime(0);
        theLastPurchaseTime = DateTime.MinValue;
        theLastWalletTrackTime = new DateTime(0);
        thePurchasedNoAds = false;
        thePlayTickets = new Wallet(5);
        theGoldCoins = new Wallet(0);
        theBehavior = new UserBehavior();
        theProfile = new UserProfile();
    }

    public void RestoreUser()
    {
        bool shouldStore = false;

        // Set before any StoreUser call below, since StoreUser skips writing while this flag is
        // false.
        theHasRestoredFlag = true;

        var user = Util.StringToJSON(PlayerPrefs.GetString("STORED_USER_DATA"));
        if (!user.IsNull)
        {
			// At most ClientVerified is restored, so server verification has to happen again each
			// run. A stored false covers both None and Unsubscribed.
			theContentSubState = user["hasContentSubFlag"].AsBool ? ContentSubscriptionState.ClientVerified : ContentSubscriptionState.None;
			// Times are stored as tick counts inside strings, matching GetAsJSON.
			theContentSubStartTime = new DateTime(long.Parse(user["contentSubStartTime"].Value));
			theLastServerValidationTime = new DateTime(long.Parse(user["lastServerValidationTime"].Value));
			theUnsubscribeGracePeriodTime = new DateTime(long.Parse(user["unsubscribeGracePeriodTime"].Value));

			// The following keys are checked by type, so saved data without them keeps the
			// defaults set in Awake.
			if (user["lastPurchaseTime"].IsString)
				theLastPurchaseTime = new DateTime(long.Parse(user["lastPurchaseTime"].Value));

			if (user["purchasedNoAds"].IsBool)
				thePurchasedNoAds = user["purchasedNoAds"].AsBool;

            if (user["walletTrackTime"].IsString)
                theLastWalletTrackTime = new DateTime(long.Parse(user["walletTrackTime"].Value));

			// JsonUtility creates a new Wallet instance here, which is why the balance listener is
			// attached only further down.
			if (user["playTickets"].IsString)
				thePlayTickets = JsonUtility.FromJson<Wallet>(user["playTickets"].Value);

			if (user["goldCoins"].IsString)
			{
				theGoldCoins = JsonUtility.FromJson<Wallet>(user["goldCoins"].Value);
			} else
			{
				// Migrate from previous verison
				theGoldCoins = new Wallet(Toolbox.Shared.ContentManager.GetGoldCoinCount());
				shouldStore = true;
			}

			if (user["unlockWorld"].IsNumber)
				theUnlockWorldIndex = user["unlockWorld"].AsInt;

			Toolbox.Shared.TempData.selectedDiff = (Difficulty)Enum.ToObject(typeof(Difficulty), user["lastDiff"].AsInt);
			Toolbox.Shared.TempData.assistMode = user["assistMode"].AsBool;
            Toolbox.Shared.TempData.freeLevelPlayed = user["freeLevelPlayed"].AsBool;
        } else
        {
            // No saved data exists, so the defaults are written right away.
            shouldStore = true;
        }

        // Track some events 
        var now = DateTime.UtcNow;
        // Runs at most once per UTC calendar day. On first run the tick-zero default lies in year
        // 1 and is always older, so wallet sizes are tracked immediately.
        if (now.Date > theLastWalletTrackTime.Date) // daily
        {
            theLastWalletTrackTime = now;
            Toolbox.Shared.Analytics.TrackWalletSize(theGoldCoins.balance, WalletType.Coins);
            if (!hasContentSubscription) // Don't track for subscribers
                Toolbox.Shared.Analytics.TrackWalletSize(thePlayTickets.balance, WalletType.PlayTickets);

            shouldStore = true;
        }

        // Write data
        if (shouldStore)
            StoreUser();
            
		// Behavior and profile load their own stored data, separately from the user JSON.
		theBehavior.Restore();
        theProfile.Restore();

		// Attached after the wallet may have been replaced above; registering earlier would leave
		// the listener on the discarded default instance.
		thePlayTickets.OnBalanceChange.AddListener(OnPlayTicketsChange);

        // The coroutine loops without end for as long as this component runs it.
        StartCoroutine(FreeTicketTimerCoroutine());

        Toolbox.Shared.AdManager.Initialize();

        if (hasContentSubscription)
        {
            Toolbox.Shared.Analytics.CustomEvent("subscriber_app_start");
        }
	}

	/// <summary>
	/// Keeps the free-ticket timer in step with the balance relative to
	/// AppConfig.AutoRenewPlayTickets. With a refill level of 5: 5→4 starts the timer, 4→3 leaves
	/// it running, 3→5 stops it, and 2→3 starts one only if no countdown is left (seconds until
	/// next ticket is 0).
	/// </summary>
	private void OnPlayTicketsChange(int oldBalance, int newBalance)
	{
        if (newBalance < oldBalance)
        {
            // Only crossing the threshold downward starts the timer, so spending more tickets
            // doesn't restart the countdown; free content never starts it.
            if (!Toolbox.Shared.ContentManager.Active.isFreeContent &&
                newBalance < Toolbox.Shared.AppConfig.AutoRenewPlayTickets &&
                oldBalance >= Toolbox.Shared.AppConfig.AutoRenewPlayTickets)
            {
                // Tickets now dropped below auto-refill level: start timer only once
                theBehavior.SetFreePlayTicketTimer(true);
            }
        }
        else if (newBalance > oldBalance)
        {
            if (newBalance >= Toolbox.Shared.AppConfig.AutoRenewPlayTickets)
            {
                // Tickets now risen above auto-refill level: stop timer
                theBehavior.SetFreePlayTicketTimer(false);
            }
            else if (theBehavior.secondsUntilNextFreePlayTicket == 0)
            {
                // Tickets filled up below the auto-refill level, but without a timer active: start one
                theBehavior.SetFreePlayTicketTimer(true);
            }
        }
	}

    IEnumerator FreeTicketTimerCoroutine()
    {
        while (true)
        {
            // Subscribers need no refill and nothing is checked without active content, so the
            // loop idles at a one-second pace.
            if (hasContentSubscription ||
                Toolbox.Shared.ContentManager.Active == null)
            {
                yield return new WaitForSeconds(1);
                continue;
            }

            // Read and cleared together, so only the first active pass after start or after
            // ResetFreeTicketRewardFlag plays the reward animation.
            var firstCheck = theShowFreeTicketRewardFlag;
            theShowFreeTicketRewardFlag = false;

            if (theBehavior.hasFreeTicketWaiting)
            {
                // Change UI to free ticket timer
                PlayMakerFSM.BroadcastEvent("FreeTicketTimerActive");

                var timeLapse = theBehavior.secondsSinceFreePlayTicketTimer;
                // Interval reached: top up to the refill level, e.g. a level of 5 with 2 tickets
                // left adds 3.
                if (timeLapse >= Toolbox.Shared.AppConfig.AutoRenewPlayTicketsIntervalInSeconds)
                {
                    var max = Toolbox.Shared.AppConfig.AutoRenewPlayTickets;
                    var amount = max - thePlayTickets.balance;
                    // Tickets are hidden before being added, so the shown balance stays put until
                    // the popup's callback unhides them with the same large default
                    // UnhidePlayTicket uses.
                    if (firstCheck)
                    {
                        // Hide tickets so we can show them fly in
                        HidePlayTicket(amount);

                        // Add tickets
                        AddPlayTicket(amount);

                        // Show reward and fly tickets in
                        ShopReward.ShowShopReward(
                            PurchaseManager.ProductId.pluszle_ticket_pack_1,
                            Extensions.Localized("popup_shop_tickets_item", amount.ToString()),
                            null, amount,
                            () => UnhidePlayTicket(9999999));
                    }
                    else
                    {
                        // Later refills in the same session are added without a popup.
                        AddPlayTicket(amount);
                    }
                }
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Records the check time whatever the outcome. A 0 response upgrades to ServerVerified, and
    /// any other code goes to OnHandleServerContentSubscriptionError.
    /// </summary>
    public void OnServerValidatedContentSubscription(int responseCode)
    {
        theLastServerValidationTime = DateTime.Now;

        if (responseCode == 0)
        {
            // All ok
            theContentSubState = ContentSubscriptionState.ServerVerified;
        }

        OnHandleServerContentSubscriptionError(responseCode);
    }

    public void OnHandleServerContentSubscriptionError(int responseCode)
    {
        if (responseCode != 0)
        {
            Debug.Log("[User] Server validation responded with error #" + responseCode);

            // Only these codes force an immediate unsubscribe past the grace period; other error
            // codes are only logged.
            switch (responseCode)
            {
                case 1:     // No receipt data
                case 10:    // Apple status error
                case 11:    // Google or iOS verification failed
                    // Invalid subscription status by server, set user to unsubscribed
                    Toolbox.Shared.User.UnsubscribeContent(true);
                break;
            }
        }
    }

    public void PurchasedNoAds()
    {
        thePurchasedNoAds = true;
        StoreUser();
    }

    /// <summary>
    /// Reports an expiry once: Unsubscribed is reset to None here, so the alert with its shop
    /// button appears a single time.
    /// </summary>
    public bool DidSubscriptionExpire()
    {
        if (theContentSubState == ContentSubscriptionState.Unsubscribed)
        {
            theContentSubState = ContentSubscriptionState.None;

            Util.ShowAlert(Extensions.Localized("popup_sub_expired_title"),
                         Extensions.Localized("popup_sub_expired_body"),
                         new string[] { Extensions.Localized("popup_shop_title") },
                         new UnityAction[]{ 
                             () =>
                             {
                                UIManager.ShowNotification("UINotification/ShopPrefab");
                             }
                         }, null);

            return true;
        }
        return false;
    }

    // Called after buying a valid subscription
    public void SubscribeContent()
    {
        // Calls while already subscribed do nothing, so the start time and events are not
        // repeated.
        if (!hasContentSubscription)
        {
            Debug.Log("[User] Valid subscription, allowed to enter paid content.");

            // The first start time is kept across re-subscriptions; only a zero value is replaced.
            if (theContentSubStartTime.Ticks == 0) // First start
                theContentSubStartTime = DateTime.UtcNow;
            
            // A new valid subscription cancels any running grace period.
            theUnsubscribeGracePeriodTime = DateTime.MinValue;
            theContentSubState = ContentSubscriptionState.ClientVerified;

            // No tickets needed as a subscriber
            theBehavior.SetFreePlayTicketTimer(false);
            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");

            PlayMakerFSM.BroadcastEvent("SubscriptionActivated");

            StoreUser();
        }
    }

    // Called when the active subscription expired
    public void UnsubscribeContent(bool aForceFromServerFlag = false)
    {
        // Without the force flag, the first call only opens a 24-hour grace period in local time
        // and keeps the subscription active; a call after that deadline ends it. The server error
        // path forces it at once.
        if (hasContentSubscription)
        {
            // Allow subscription to expire gracefully
            // by checking again next time for 24 hours
            var expiryTime = theUnsubscribeGracePeriodTime;
            if (theUnsubscribeGracePeriodTime == DateTime.MinValue)
            {
                expiryTime = DateTime.Now.AddDays(1);
                theUnsubscribeGracePeriodTime = expiryTime;
            }

            if (aForceFromServerFlag || DateTime.Now > expiryTime)
            {
                // Grace period expired: unsubscribe
                Debug.Log("[User] Subscription expired or invalid.");

                theUnsubscribeGracePeriodTime = DateTime.MinValue;
                theContentSubState = ContentSubscriptionState.Unsubscribed;

                // Make sure ads are loaded
                PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
                Toolbox.Shared.AdManager.RequestRewardedVideo();
            }
            // Saved in both cases, so a started grace period survives a restart.
            StoreUser();
        }
    }

    /// <summary>
    /// Only a subscription that is not yet server-verified asks for a manual restore.
    /// </summary>
    public bool ShouldManualRestoreSubscription()
    {
        if (theContentSubState == ContentSubscriptionState.ClientVerified)
            return true;

        return false;
    }

    /// <summary>
    /// Copies a saved game into TempData for resuming: the state itself, difficulty, level and
    /// assist mode. Returns false when nothing was saved.
    /// </summary>
    public bool ResumeGame()
	{
		var state = BaseGame.LoadSavedGameState();
        if (!state.IsNull)
        {
			Toolbox.Shared.TempData.savedGameState = state;
			Toolbox.Shared.TempData.selectedDiff = (Difficulty)Enum.ToObject(typeof(Difficulty), state["diff"].AsInt);
			Toolbox.Shared.TempData.selectedLevel = Toolbox.Shared.ContentManager.Active.GetLevelProperties(state["levelId"].AsInt);
			Toolbox.Shared.TempData.assistMode = state["assist"].AsBool;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Paid content adds the localized year through the content_title format; with no active
	/// content the title is empty.
	/// </summary>
	public string GetContentTitle()
	{			
		var activeContent = Toolbox.Shared.ContentManager.Active;
        if (activeContent != null)
        {
            if (activeContent.isFreeContent)
                return Extensions.Localized(activeContent.title);
            
            return Extensions.Localized("content_title", Extensions.Localized(activeContent.title), Extensions.Localized("year", activeContent.year.ToString()));
        }
        return string.Empty;
	}
			
	public void PrepareLevel()
	{
		Toolbox.Shared.TempData.selectedLevel.Prepare();
	}

    public LevelPropertiesBase GetActiveLevelProperties()
    {
        return Toolbox.Shared.TempData.selectedLevel;
    }

    public LevelPropertiesBase.GameType GetActiveLeveLGameType()
    {
        return Toolbox.Shared.TempData.selectedLevel.gameType;
    }

    /// <summary>
    /// Picks the Resources prefab by game type. It falls back to "Game" for other types or when no
    /// level is selected, and is instantiated at the origin with no rotation.
    /// </summary>
    public GameObject GetActiveLevel()
    {
        string resName = "Game";
        LevelPropertiesBase level = GetActiveLevelProperties();
        if (level != null)
        {
            switch (level.gameType)
            {
                case LevelPropertiesBase.GameType.Memory:
                    resName = "GameMemory";
                break;
                case LevelPropertiesBase.GameType.TimeAttack:
                    resName = "GameTimeAttack";
                break;
                case LevelPropertiesBase.GameType.Versus:
                    resName = "GameVersus";
                break;
                default:
                    resName = "Game";
                break;
            }
        }
        return Instantiate(Resources.Load(resName), Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
    }

    /// <summary>
    /// Subscribers and free content always succeed without touching the wallet; otherwise the
    /// result is what Wallet.Pay returns. A successful zero-cost payment skips saving and the UI
    /// refresh, and spending is tracked only with a payFor label and a positive amount.
    /// </summary>
    public bool PayPlayTicket(int amount, string payFor = null)
	{
		if (hasContentSubscription || Toolbox.Shared.ContentManager.Active.isFreeContent)
			return true;

        if (thePlayTickets.Pay(amount))
        {
            if (amount != 0)
            {
                StoreUser();
                PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
            }

            if (!string.IsNullOrEmpty(payFor))
            {
                if (amount > 0)
                    Toolbox.Shared.Analytics.TrackTicketsSpent(amount, payFor);
            }

            return true;
        }

		return false;
	}

	public void AddPlayTicket(int amount)
	{
		thePlayTickets.Add(amount);
		
		StoreUser();

		// While balance and lockedBalance differ, as after HidePlayTicket, the UI is not refreshed
		// here; UnhidePlayTicket sends the updates later.
		if (thePlayTickets.lockedBalance == thePlayTickets.balance)
		{
			PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
			PlayMakerFSM.BroadcastEvent("PlayTicketsAdded");
		}
        
        if (amount > 0)
            Toolbox.Shared.Analytics.TrackTicketsEarned(amount);
	}

	public void HidePlayTicket(int amount)
	{
		thePlayTickets.Hide(amount);
	}

	public void UnhidePlayTicket(int amount = 9999999)
	{
		// Compared before unhiding, so events go out only if something was hidden, and
		// PlayTicketsAdded only once both balances match again.
		var updateTicketUI = thePlayTickets.balance != thePlayTickets.lockedBalance;

		thePlayTickets.Unhide(amount);
            
		// Only broadcast if something has visibly changed
		if (updateTicketUI)
		{
            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");

			if (thePlayTickets.balance == thePlayTickets.lockedBalance)
			{
				PlayMakerFSM.BroadcastEvent("PlayTicketsAdded");
			}
		}
	}

	/// <summary>
	/// Clears freeLevelPlayed before deciding. Subscribers and free content finish at once; others
	/// pay cost tickets or abort with an alert and a sound. The user is stored on every path.
	/// </summary>
	public void PayToPlay(int cost, PlayMakerFSM sender)
	{
		Toolbox.Shared.TempData.freeLevelPlayed = false;

		if (hasContentSubscription || Toolbox.Shared.ContentManager.Active.isFreeContent)
		{
			sender.SendEvent("PaymentFinished");
		}
		else
		{
            // Starter levels don't need tickets
            var freeLevelPlay = Toolbox.Shared.ContentManager.Active.isFreeContent &&
                                Toolbox.Shared.User.playTickets < cost;

			if (freeLevelPlay || Toolbox.Shared.User.PayPlayTicket(cost, "game"))
			{
                if (!freeLevelPlay && Toolbox.Shared.ContentManager.Active.isFreeContent)
				    Toolbox.Shared.TempData.freeLevelPlayed = true;

                // Fly tickets out
                float delay = 0;
                // One fly prefab per ticket, 0.2 s apart: for cost 3 they start at 0, 0.2 and 0.4
                // s, leaving delay at 0.6.
                for (int i = 0; i < cost; ++i)
                {
                    Toolbox.Shared.DelayedCallUnscaled(delay, () =>
                    {
                        // Load fly prefab to animate client-side
                        Instantiate(Resources.Load<GameObject>("TicketFly"), GameObject.Find("DoozyUI").transform);
                    });

                    delay += 0.2f;
                }

                // Delay to start playing
                // - give player time to register tickets changed
                // - fly animation delay
                if (cost > 0)
                    delay += 0.4f;

                Toolbox.Shared.DelayedCallUnscaled(delay, () =>
				{
					sender.SendEvent("PaymentFinished");
				});
			}
			else
			{
				sender.SendEvent("PaymentAborted");
				PlayMakerFSM.BroadcastEvent("PlayTicketsAlert");
				Toolbox.Shared.Audio.Play("NoTickets");
			}
		}

		StoreUser();
	}

	/// <summary>
	/// Works like PayPlayTicket for coins, but without the subscriber and free-content bypass:
	/// everyone pays coins.
	/// </summary>
	public bool PayGoldCoins(int amount, string payFor = null)
	{
        if (theGoldCoins.Pay(amount))
        {
            if (amount != 0)
            {
                StoreUser();
                PlayMakerFSM.BroadcastEvent("GoldCoinsUpdate");
            }

            if (!string.IsNullOrEmpty(payFor))
            {
                if (amount > 0)
                    Toolbox.Shared.Analytics.TrackCoinsSpent(amount, payFor);
            }

            return true;
        }
        return false;
	}

	/// <summary>
	/// Versus needs some unlocked content. An active run continues for free; otherwise the entry
	/// fee is charged before VersusManager.Enter.
	/// </summary>
	public void PayToVersus(PlayMakerFSM sender)
	{
		if (!Toolbox.Shared.ContentManager.HasUnlockedContent())
		{
			sender.SendEvent("PaymentAborted");
			return;
		}

		if (Toolbox.Shared.VersusManager.hasActiveRun)
		{
			sender.SendEvent("PaymentFinished");
		}
		else if (PayGoldCoins(Toolbox.Shared.VersusManager.entryFee, "versus"))
		{
			Toolbox.Shared.VersusManager.Enter();
			sender.SendEvent("PaymentFinished");

            // Track funnel
            Toolbox.Shared.Analytics.TrackVersusCoinsSpent(Toolbox.Shared.VersusManager.entryFee);
		}
		else
		{
			sender.SendEvent("PaymentAborted");
			PlayMakerFSM.BroadcastEvent("GoldCoinsAlert");
			Toolbox.Shared.Audio.Play("NoTickets");
		}
	}

    /// <summary>
    /// Charges coins for the active content, advances the unlock index up to the last
    /// Settings.UnlockCost entry, saves, then unlocks the content. Failure aborts with the coin
    /// alert.
    /// </summary>
    public void PayToUnlock(int cost, PlayMakerFSM sender)
    {
        if (PayGoldCoins(cost, "unlock_" + Toolbox.Shared.ContentManager.Active.id))
        {
            theUnlockWorldIndex = Mathf.Min(theUnlockWorldIndex + 1, Settings.UnlockCost.Length - 1);
            StoreUser();
            Toolbox.Shared.ContentManager.Active.Unlock();
            sender.SendEvent("PaymentFinished");
        }
        else
        {
            sender.SendEvent("PaymentAborted");
            PlayMakerFSM.BroadcastEvent("GoldCoinsAlert");
            Toolbox.Shared.Audio.Play("NoTickets");
        }
    }

	/// <summary>
	/// Gives back one ticket only when free content was played with a paid ticket; the flag is
	/// cleared first so the refund can't repeat.
	/// </summary>
	public void RefundFreeTicket()
	{
		if (Toolbox.Shared.ContentManager.Active.isFreeContent && Toolbox.Shared.TempData.freeLevelPlayed)
		{
			Toolbox.Shared.TempData.freeLevelPlayed = false;
			AddPlayTicket(1);
		}
	}

	public void AddGoldCoin(int amount)
	{
        // Earned gold counts toward the current achievement goal before the wallet changes; this
        // is skipped when no achievement set is current.
        if (Toolbox.Shared.AchievementManager.Current != null)
        {
            Toolbox.Shared.AchievementManager.Current.AddToGoalValue(AchievementManager.Goal.GoldEarned, amount);
        }

		theGoldCoins.Add(amount);
        StoreUser();

		// Same hidden-balance rule as AddPlayTicket: UnhideGoldCoin sends the refresh once hidden
		// coins are shown.
		if (theGoldCoins.lockedBalance == theGoldCoins.balance)
		{
			PlayMakerFSM.BroadcastEvent("GoldCoinsUpdate");
		}

        if (amount > 0)
            Toolbox.Shared.Analytics.TrackCoinsEarned(amount);
	}

	public void HideGoldCoin(int amount)
	{
		theGoldCoins.Hide(amount);
	}

	public void UnhideGoldCoin(int amount = 9999999)
	{
		var updateCoinUI = theGoldCoins.balance != theGoldCoins.lockedBalance;

		theGoldCoins.Unhide(amount);

		// Only broadcast if something has visibly changed
		if (updateCoinUI)
		{
			PlayMakerFSM.BroadcastEvent("GoldCoinsUpdate");
		}
	}

	/// <summary>
	/// Writes GetAsJSON under the same PlayerPrefs key RestoreUser reads. Before RestoreUser has
	/// run, it only logs a warning.
	/// </summary>
	public void StoreUser()
	{
		if (theHasRestoredFlag)
		{
        	PlayerPrefs.SetString("STORED_USER_DATA", Util.JSONToString(GetAsJSON()) ?? string.Empty);
		} else
		{
			Debug.LogWarning("[StoreUser] Attempting to save empty user data!");
		}
    }

	/// <summary>
	/// Builds the saved record: times as tick strings, wallets as nested JsonUtility strings, and
	/// the subscription only as a bool. So ServerVerified comes back as ClientVerified, and
	/// Unsubscribed as None. Difficulty, assist mode and freeLevelPlayed come from TempData.
	/// </summary>
	public JSONObject GetAsJSON()
	{
		var user = new JSONObject();
		user.Add("hasContentSubFlag", new JSONBool(hasContentSubscription));
		user.Add("contentSubStartTime", new JSONString(theContentSubStartTime.Ticks.ToString()));
		user.Add("lastServerValidationTime", new JSONString(theLastServerValidationTime.Ticks.ToString()));
		user.Add("unsubscribeGracePeriodTime", new JSONString(theUnsubscribeGracePeriodTime.Ticks.ToString()));
        user.Add("lastPurchaseTime", new JSONString(theLastPurchaseTime.Ticks.ToString()));
        user.Add("purchasedNoAds", new JSONBool(thePurchasedNoAds));
        user.Add("lastDiff", new JSONNumber((int)Toolbox.Shared.TempData.selectedDiff));
        user.Add("assistMode", new JSONBool(Toolbox.Shared.TempData.assistMode));
		user.Add("playTickets", new JSONString(JsonUtility.ToJson(thePlayTickets)));
		user.Add("goldCoins", new JSONString(JsonUtility.ToJson(theGoldCoins)));
		user.Add("freeLevelPlayed", new JSONBool(Toolbox.Shared.TempData.freeLevelPlayed));
		user.Add("unlockWorld", new JSONNumber(theUnlockWorldIndex));
        user.Add("walletTrackTime", new JSONString(theLastWalletTrackTime.Ticks.ToString()));
        return user;
	}
}
