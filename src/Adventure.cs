/*
 * Drives the world map screen for the active content. Awake instantiates the world prefab through
 * LoadWorld, numbers its level buttons, builds the path line, places the swiper camera and picks
 * which entry animation is pending from the shared TempData. PlayMaker state machines call the
 * public methods. AddGoldCoins and OpenNextLevel reply to the calling FSM with GoldCoinsFinished
 * or AnimationFinished once their delayed work ends, so the FSM knows when to advance. Several
 * TempData flags are read once here and then cleared, so the same animation does not replay on the
 * next load.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using HutongGames.PlayMaker;
using TMPro;
using System;

public class Adventure : AdventurePath 
{
	public Camera targetCamera; // level selection camera

	/// <summary>
	/// Found as the child named Swiper in Awake. It owns camera movement and the enabling of
	/// buttons and dragging, so every camera or input change in this class goes through it.
	/// </summary>
	private Swiper		theSwiper;

	// animation types
	private enum AnimateType
	{
		None, 
		NextWorld,
		NextLevel
	}

	/// <summary>
	/// Chosen once in Awake and read by OpenNextLevel. It stays None for locked content and for a
	/// first load without a focus level.
	/// </summary>
	private AnimateType	theAnimateType = AnimateType.None;

	/// <summary>
	/// True while gold coins are waiting to be added or a camera animation was chosen. AddGoldCoins
	/// resets the coin count, so after it runs only the animate type can keep this true.
	/// </summary>
	public bool hasEnterAnimation { get { return Toolbox.Shared.TempData.goldCoinsEarned > 0 || theAnimateType != AnimateType.None; }}

	private void Awake()
	{
		name = "Adventure";

		Input.multiTouchEnabled = false;

		// LoadWorld sets camera bounds on theSwiper, so this lookup must come first.
		theSwiper = transform.Find("Swiper").GetComponent<Swiper>();
		LoadWorld();

		// Snapshot of the highest level at screen entry, taken before any unlock animation runs.
		Toolbox.Shared.TempData.lastUnlockedLevel = Toolbox.Shared.ContentManager.Active.highestLevel;

		// There are three camera starts. Locked content goes to the world's locked camera spot. A
		// first load with no focus level restores the saved camera. Otherwise the camera centres
		// on the selected level's button, or on the highest level when the selection is not a main
		// level.
		if (!Toolbox.Shared.ContentManager.Active.isUnlocked)
		{
			theSwiper.MoveToPosition(theWorld.GetComponent<World>().lockedCamera, false, 0.7f);
		}
		else if (Toolbox.Shared.TempData.focusLevel == null && Toolbox.Shared.TempData.firstAdventureLoad)
		{
			theSwiper.MoveToPosition(theSwiper.GetSavedCameraPosition(), false, 0.7f);
		}
		else
		{
			LevelPropertiesMain level   = Toolbox.Shared.TempData.selectedLevel as LevelPropertiesMain;
			int 				levelId = level != null ? level.levelId : Toolbox.Shared.ContentManager.Active.highestLevel;

			theSwiper.MoveToPosition(buttonPositions[levelId], false, 0.7f);

			// NextWorld wins over NextLevel when both apply.
			if (Toolbox.Shared.TempData.finishedCurrentWorld)
				theAnimateType = AnimateType.NextWorld;
			else if (Toolbox.Shared.TempData.focusLevel != null)
				theAnimateType = AnimateType.NextLevel;
		}

		Toolbox.Shared.DelayedCallUnscaled(0.7f, Toolbox.Shared.User.RefundFreeTicket);
		// Clearing these makes the saved-camera branch and the NextWorld animation happen once per
		// entry.
		Toolbox.Shared.TempData.firstAdventureLoad = false;
		Toolbox.Shared.TempData.finishedCurrentWorld = false;
		Toolbox.Shared.Analytics.TrackAdventureScreen();
	}

	public void BlockUI()
	{
		theSwiper.DisableButtons();
		theSwiper.OnUIBlocked();
		PlayMakerFSM.BroadcastEvent("BlockUI");
	}
	
	public void UnblockUI()
	{
		theSwiper.EnableButtons();
		theSwiper.OnUIUnblocked();
		PlayMakerFSM.BroadcastEvent("UnblockUI");
	}

	/// <summary>
	/// Schedules one coin pop on the button after delay seconds of unscaled time. refCount counts
	/// the coins still to come after this one, so only the last coin (refCount 0) sends
	/// GoldCoinsFinished to sender, half a second after it spawns.
	/// </summary>
	public void SpawnGoldCoin(int sequenceId, float delay, int refCount, LevelButton button, PlayMakerFSM sender)
	{
		Toolbox.Shared.DelayedCallUnscaled(delay, () => {
			button.SpawnGoldCoin(sequenceId);

			if (refCount == 0)
				Toolbox.Shared.DelayedCallUnscaled(0.5f, () => sender.SendEvent("GoldCoinsFinished"));
		});
	}

	/// <summary>
	/// Example: 4 coins give a 0.175 s step, so coins spawn at 0.5, 0.675, 0.85 and 1.025 s with
	/// refCounts 3, 2, 1 and 0, and GoldCoinsFinished fires near 1.525 s. With no coins the event
	/// is sent at once, so the FSM never waits.
	/// </summary>
	public void AddGoldCoins(PlayMakerFSM sender)
	{
		if (Toolbox.Shared.TempData.goldCoinsEarned > 0)
		{
			LevelPropertiesMain 	level  = Toolbox.Shared.TempData.selectedLevel as LevelPropertiesMain;
			// Assumes selectedLevel is a main level whose levelId indexes buttons, which matches
			// the numbering by list position in LoadWorld.
			LevelButton 			button = buttons[level.levelId];

			float sequenceDuration		= 0.7f / Toolbox.Shared.TempData.goldCoinsEarned;
			float sequenceDelay			= 0.5f;

			for (int i = 0; i < Toolbox.Shared.TempData.goldCoinsEarned; ++i)
				SpawnGoldCoin(i, sequenceDelay + i * sequenceDuration, Toolbox.Shared.TempData.goldCoinsEarned - i - 1, button, sender);

			// Reset after scheduling. Each coin's delay and count were already computed, so this
			// does not change them, but it keeps a second call from spawning coins again.
			Toolbox.Shared.TempData.goldCoinsEarned = 0;
		}
		else
		{
			sender.SendEvent("GoldCoinsFinished");	
		}
	}
	
	/// <summary>
	/// Runs the entry animation chosen in Awake and ends by sending AnimationFinished to sender,
	/// either immediately for None or after the delayed steps.
	/// </summary>
	public void OpenNextLevel(PlayMakerFSM sender)
	{
		switch (theAnimateType)
		{
			case AnimateType.NextWorld:
				Transform	navButton		= theWorld.GetComponent<World>().NextButton;
				// The target is clamped to the world's maxCamera, e.g. a next button at x 140 with
				// maxCamera 120 moves the camera to 120.
				float		navButtonPos	= Mathf.Min(navButton.position.x, theWorld.GetComponent<World>().maxCamera);
				theSwiper.MoveToPosition(navButtonPos, true, 0.7f, 
					() => {
						// The starter pack popup takes the place of selecting the next-world
						// button.
						if (Toolbox.Shared.StarterPackManager.shouldShowPopup)
						{
							PlayMakerFSM.BroadcastEvent("ShowStarterPack");
						}
						else
						{
							navButton.GetComponent<NavigateWorldButton>().SelectButton();
						}

					
						sender.SendEvent("AnimationFinished");
					}
				);
				break;

			case AnimateType.NextLevel:
				FocusLevelInfo	focusLevel	= Toolbox.Shared.TempData.focusLevel;

				// The unlock sound is delayed by 0.7 s, the length of the camera move.
				if (focusLevel.type == FocusLevelInfo.Type.Locked)
					Toolbox.Shared.DelayedCallUnscaled(0.7f, () => {
						Toolbox.Shared.Audio.Play("LevelUnlocked");
					});

				LevelButton 	moveToButton	= buttons[focusLevel.levelId];
				float			moveToPos		= buttonPositions[focusLevel.levelId];
				theSwiper.MoveToPosition(moveToPos, true, 0.7f, 
					() => {
					}
				);

				// This uses scaled time, unlike the unscaled sound delay. After 1.5 s a locked
				// level plays its unlock animation and is selected one second later, while an open
				// level is selected at once.
				Toolbox.Shared.DelayedCallScaled(1.5f, () => {

					if (focusLevel.type == FocusLevelInfo.Type.Locked)
					{
						moveToButton.UnlockAnimated();
						Toolbox.Shared.DelayedCallScaled(1.0f, () =>
						{
							if (Toolbox.Shared.StarterPackManager.shouldShowPopup)
							{
								PlayMakerFSM.BroadcastEvent("ShowStarterPack");
							}
							else
							{
								moveToButton.SelectButton(false);
							}
							
							sender.SendEvent("AnimationFinished");
						});
					}
					else
					{
						if (Toolbox.Shared.StarterPackManager.shouldShowPopup)
						{
							PlayMakerFSM.BroadcastEvent("ShowStarterPack");
						}
						else
						{
							moveToButton.SelectButton(false);
						}
						sender.SendEvent("AnimationFinished");
					}
				});
				break;

			default:
				sender.SendEvent("AnimationFinished");
				break;
		}

		// Cleared right after scheduling. The lambdas above captured focusLevel in a local, so
		// they still see it.
		Toolbox.Shared.TempData.focusLevel = null;		
	}
	
	/// <summary>
	/// Must run before anything reads buttons or buttonPositions, which resolve through theWorld.
	/// </summary>
	private void LoadWorld()
	{
		Content content = Toolbox.Shared.ContentManager.Active;

		if (content != null)
		{
			Toolbox.Shared.AchievementManager.Activate(content);

			// instantiate world
			theWorld = GameObject.Instantiate(content.GetWorldResource(), transform);

			theSwiper.SetCameraBounds(theWorld.GetComponent<World>().minCamera, theWorld.GetComponent<World>().maxCamera);

			// check if previous arrow button should be displayed
			if (!Toolbox.Shared.ContentManager.HasPreviousContent())
			{
				Transform prevButton = theWorld.GetComponent<World>().PreviousButton;
				if (prevButton != null)
					prevButton.gameObject.SetActive(false);
			}

			int		levelIdCounter = 0;
			// Ids follow list order, so buttons[levelId] and buttonPositions[levelId] elsewhere
			// assume a button's list index equals its level id.
			foreach (LevelButton button in buttons)
				button.SetData (levelIdCounter++);

			BuildPathLine();

			// start ambient sounds
			int worldAmbientId = content.GetWorldAmbientSoundId();
			// Ambient playback starts only from the load callback, once the sounds are loaded.
			Toolbox.Shared.Audio.LoadAmbientSounds(worldAmbientId, () => {
				Toolbox.Shared.Audio.StartAmbient(worldAmbientId);
			});

			Toolbox.Shared.AchievementManager.Current.CheckUnlocks();
		}
		else
		{
			Debug.LogError("[Adventure] No active content found!");
		}
	}

	public void ShowInfoMessageIfApplicable()
	{
		// Tips are skipped while the subscription has expired, while the camera is still moving,
		// or after versus has been played. The starter pack check below runs regardless.
		if (!Toolbox.Shared.User.DidSubscriptionExpire() && !theSwiper.isAnimating && !Toolbox.Shared.VersusManager.hasPlayedVersus)
		{
			Content	freeContent		= Toolbox.Shared.ContentManager.Free;
			Content	activeContent	= Toolbox.Shared.ContentManager.Active;

			if (activeContent.isFreeContent)
			{
				// The welcome flag is written only when the pointer object exists, so a missing
				// pointer leaves the tip pending.
				if (PlayerPrefs.GetInt("INFO_SEEN_WELCOME", 0) == 0)
				{
					GameObject triggerObject = GameObject.Find("Trial Info Pointer");
					if (triggerObject != null)
					{
						InfoText.ShowAbove("tutorial_welcome".Localized(), triggerObject);
						PlayerPrefs.SetInt("INFO_SEEN_WELCOME", 1);
					}
				}
			}
			else
			{
				// The first entry into premium content records that entry. For non-subscribers it
				// also grants ten tickets, which stay hidden until the reward popup's callback
				// unhides them and points at the tickets button.
				if (!Toolbox.Shared.User.behavior.HasEnteredPremiumContentBefore)
				{
					Toolbox.Shared.User.behavior.OnEnteredPremiumContent();
					Toolbox.Shared.User.Profile.RegisterAtServer(null);

					if (!Toolbox.Shared.User.hasContentSubscription)
					{
						Toolbox.Shared.User.HidePlayTicket(10);
						Toolbox.Shared.User.AddPlayTicket(10);

						ShopReward.ShowShopReward(PurchaseManager.ProductId.pluszle_ticket_pack_1, "popup_shop_tickets_item".Localized(10.ToString()), null, 10, () => {
							Toolbox.Shared.User.UnhidePlayTicket(9999999);

							GameObject triggerObject = GameObject.Find("AdventureScreen").transform.FindChildren("TicketsButton")[0].Find("Info Point").gameObject;
							InfoText.ShowBelow("tip_received_extra_tickets".Localized(), triggerObject, true);
						});
					}
				}
				else
				{
					// Otherwise at most one tip is shown per call, in this order: back to
					// tutorial, play versus, achievements, then a review request once all have
					// been seen.
					bool hasUnfinishedFreeContent	= !Toolbox.Shared.User.hasContentSubscription && !freeContent.hasFinishedLastLevel;
					bool shouldShowBackToTutorial	= hasUnfinishedFreeContent && PlayerPrefs.GetInt("INFO_SEEN_BACK_TO_TUTORIAL", 0) == 0;
					// Set before the check, so the back-to-tutorial tip is considered only on the
					// first visit that reaches this branch, even when it was not shown.
					PlayerPrefs.SetInt("INFO_SEEN_BACK_TO_TUTORIAL", 1);

					if (shouldShowBackToTutorial)
					{
						GameObject triggerObject = GameObject.Find("AdventureScreen").transform.FindChildren("Settings")[0].gameObject;
						if (triggerObject != null)
							InfoText.ShowAbove("tip_back_to_tutorial".Localized(), triggerObject, true, 10f);
					}
					else if (PlayerPrefs.GetInt("INFO_SEEN_PLAY_VERSUS", 0) == 0)
					{
						GameObject triggerObject = GameObject.Find("AdventureScreen").transform.FindChildren("Versus")[0].gameObject;
						if (triggerObject != null)
						{
							InfoText.ShowAbove("tip_play_versus_mode".Localized(), triggerObject, true, 11f);
							PlayerPrefs.SetInt("INFO_SEEN_PLAY_VERSUS", 1);
						}
					}
					else if (PlayerPrefs.GetInt("INFO_SEEN_ACHIEVEMENTS_WINDOW", 0) == 0)
					{
						GameObject triggerObject = GameObject.Find("AdventureScreen").transform.FindChildren("Achievements")[0].gameObject;
						if (triggerObject != null)
						{
							InfoText.ShowAbove("tip_view_achievements".Localized(), triggerObject, true, 11f);
							PlayerPrefs.SetInt("INFO_SEEN_ACHIEVEMENTS_WINDOW", 1);
						}
					}
					else
					{
						Toolbox.Shared.AskForUserReview();
					}
				}
			}
		}
		
		if (Toolbox.Shared.StarterPackManager.shouldShowPopup)
		{
			PlayMakerFSM.BroadcastEvent("ShowStarterPack");
		}

	}

	public void ShouldOpenVersusPopup()
	{
		if (Toolbox.Shared.VersusManager.hasPlayedVersus)
		{
			PlayMakerFSM.BroadcastEvent("OpenVersus");
		}
	}

	public void UnlockContent()
	{
		theWorld.GetComponent<World>().ShowPath(theSwiper.worldX);
	}

	/// <summary>
	/// Reverses LockContent. The camera returns from z -25 to its default depth while panning to
	/// the first level, and buttons, dragging and tips come back only when the pan completes.
	/// </summary>
	public void UnlockContentZoom()
	{
		theSwiper.AnimateCameraZ(theSwiper.defaultCameraZ, 1.5f, 0.3f);
		theSwiper.AnimateTo(buttonPositions[0], 2.5f, 0.8f, () => { 
			theSwiper.EnableButtons();
			theSwiper.EnableDragging();
			ShowInfoMessageIfApplicable();
		});
	}

	/// <summary>
	/// Hides the path, pulls the camera back to z -25 and disables input. UnlockContentZoom undoes
	/// each step.
	/// </summary>
	public void LockContent()
	{
		theWorld.GetComponent<World>().HidePath();
		theSwiper.SetCameraZ(-25.0f);
		theSwiper.DisableButtons();
		theSwiper.DisableDragging();
	}

	public void PreExitWorld()
	{
		Toolbox.Shared.Audio.StopAmbient();
	}

	/// <summary>
	/// Out-of-range ids are clamped, e.g. with 20 positions id 25 centres level 19 and id -1
	/// centres level 0.
	/// </summary>
	public void CenterLevel(int levelId)
	{
		int levelIndex = Mathf.Clamp(levelId, 0, buttonPositions.Count - 1);
		theSwiper.MoveToPosition(buttonPositions[levelIndex], false, 0.7f);
	}

	/// <summary>
	/// Tries difficulties in enum value order and stops at the first one that has an unfinished
	/// level. It stores that difficulty, moves the camera there and keeps buttons blocked for 1.5 s
	/// of scaled time before selecting the button. Nothing happens if no level is playable.
	/// </summary>
	public void GoToNextPlayableLevel()
	{
		Array difficulties = Enum.GetValues(typeof(Difficulty));

		foreach (Difficulty difficulty in difficulties)
		{
			int selectedIndex = FindNextPlayableLevel(difficulty);
			if (selectedIndex >= 0)
			{
				Toolbox.Shared.TempData.selectedDiff = difficulty;

				float moveToPos = buttonPositions[selectedIndex];
				theSwiper.DisableButtons();
				theSwiper.OnUIBlocked();
				theSwiper.MoveToPosition(moveToPos, true, 0f, () => {
				});

				Toolbox.Shared.DelayedCallScaled(1.5f, () => {
					theSwiper.EnableButtons();
					theSwiper.OnUIUnblocked();
					buttons[selectedIndex].SelectButton(false);
				});

				break;
			}
		}
	}

	/// <summary>
	/// Returns the list index of the first playable button, or -1. For Difficulty.One a level is
	/// playable when its best record is not finished. Other difficulties require content for that
	/// difficulty and an unfinished record for it.
	/// </summary>
	private int FindNextPlayableLevel(Difficulty difficulty)
	{
		for (int i = 0; i < buttons.Count; ++i)
		{
			LevelPropertiesMain	level 		= buttons[i].levelProperties;
			LevelRecord 		record		= Toolbox.Shared.ContentManager.Active.GetLevelRecordInfo(level.levelId);
			LevelRecord.DifficultyRecord 	diffRecord  = record.GetBestRecord();
		
			bool isPlayableEasy 	= difficulty == Difficulty.One 	  && diffRecord.isFinished == false;
			bool isPlayableDifficult= difficulty != Difficulty.One    && level.HasContentForDifficulty(difficulty) && record.GetDifficultyRecord(difficulty).isFinished == false;

			if (isPlayableEasy || isPlayableDifficult)
				return i;
		}

		return -1;
	}

	public Color GetUIColor()
	{
		return theWorld.GetComponent<World>().uiColor;
	}
}
