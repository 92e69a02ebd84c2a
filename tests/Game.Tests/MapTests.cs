/*
 * Drives the level map through the shared test harness. Each test records progress with Finish,
 * FinishFreeLevels or Play, issues text commands through Run, and then inspects the returned
 * screen dump, the main camera's x position, the World's path line and the level buttons' animator
 * and state-machine events. The static helpers read that state fresh on every access, so they
 * follow the scene across month switches and restarts. Level buttons sit 1.8 units apart, so most
 * camera checks are a level index times 1.8.
 */
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

public class MapTests : GameTest
{
    static Toolbox T => Toolbox.Shared;
    /// <summary>
    /// FindObjectOfType runs on every access, so after a month switch or restart this returns
    /// whichever World is then in the scene.
    /// </summary>
    static World W => Object.FindObjectOfType<World>();
    /// <summary>
    /// The hard cast throws if the selection is null or not a LevelPropertiesMain, rather than
    /// yielding a default id.
    /// </summary>
    static int Selected => ((LevelPropertiesMain)T.TempData.selectedLevel).levelId;
    static float CameraX => Camera.main.transform.position.x;
    /// <summary>
    /// Copies the points of the World's PathLine child in order. The tests compare its length; a
    /// hidden path still leaves a single point.
    /// </summary>
    static Vector3[] Line(World w) { LineRenderer l = w.transform.Find("PathLine").GetComponent<LineRenderer>(); return Enumerable.Range(0, l.positionCount).Select(l.GetPosition).ToArray(); }
    /// <summary>
    /// Keeps only lock, unlock (including UnlockAnimated, which starts with Unlock) and complete
    /// events, and returns the most recent one, or null if none arrived.
    /// </summary>
    static string State(LevelButton b) => b.GetComponentInChildren<PlayMakerFSM>().ReceivedEvents.LastOrDefault(e => e == "Lock" || e.StartsWith("Unlock") || e == "Complete");
    static string Anim(LevelButton b) => b.GetComponentInChildren<Animator>().lastState;

    [Fact]
    public void MapShowsRecordsPathAndAmbient()
    {
        Finish(T.ContentManager.Free, 0, Difficulty.Two);
        Finish(T.ContentManager.Free, 1, Difficulty.One, true);
        Restart();
        string screen = Run("map");
        // Two finished levels leave level 3 unlocked and level 4 locked; the dump lists each level
        // on its own line with a two-space indent.
        Assert.Contains("level 1: Complete difficulty 2 gold\n  level 2: Complete difficulty 1 silver\n  level 3: Unlock\n  level 4: Lock", screen);
        Assert.Equal(10, Line(W).Length);
        Assert.Contains("Ambient1Loop", T.Audio.playing.Values);
        Assert.Contains("AchievementsFullyCompleted", screen);
    }

    [Fact]
    public void BackFocusesUnlocksNextLevelAndFliesCoin()
    {
        Play("0 1");
        SolveBoard();
        Run("wait 3");
        Assert.Equal(1, T.User.goldCoins - T.User.lockedGoldCoins);
        string screen = Run("back");
        Assert.Contains("level 2: UnlockAnimated", screen);
        // The camera centres the newly unlocked level 2, at index 1: 1 × 1.8 = 1.8.
        Assert.Equal(1.8f, CameraX, 3);
        Assert.Contains("LevelUnlocked", T.Audio.played);
        Assert.Equal(1, T.User.lockedGoldCoins);
        Assert.Equal(1, Selected);
    }

    [Fact]
    public void LastLevelGoesToNextWorld()
    {
        // Eight finished levels leave the ninth and last starter-world level playable; finishing
        // it and going back switches the active content to the next month.
        FinishFreeLevels(8);
        Play("8 1");
        SolveBoard();
        Run("wait 3");
        string screen = Run("back");
        Assert.Contains("map: December 2026", screen);
        Assert.Equal("202612", T.ContentManager.Active.id);
    }

    // The other month's map opens at its own levels after a level of this one was played.
    [Fact]
    public void SwitchingMonthAfterAPlayedLevel()
    {
        // Unlocks the premium month first, then returns to free mode so the played level belongs
        // to the starter world.
        T.ContentManager.ActivateMode(ContentMode.Premium);
        T.ContentManager.Active.Unlock();
        T.ContentManager.ActivateMode(ContentMode.Free);
        FinishFreeLevels(6);
        Play("6 1");
        Run("back");
        // The other month opens at its own first level with the camera at 0, not at the position
        // of the level just played.
        Assert.Contains("map: December 2026\n  level 1: Unlock", Run("click Next"));
        Assert.Equal(0, CameraX, 3);
        // The reward popup must be closed first; an open popup blocks the month buttons (see
        // OpenPopupKeepsTheMapStill).
        Run("click ShopReward(Clone)/CloseButton");
        Assert.Contains("map: Starter World", Run("click Previous"));
        // Back in the starter world, the camera returns to the played seventh level: 6 × 1.8 =
        // 10.8.
        Assert.Equal(10.8f, CameraX, 3);
    }

    [Fact]
    public void ClickSelectsAndMapMovesToLevel()
    {
        Finish(T.ContentManager.Free, 0, Difficulty.One);
        Finish(T.ContentManager.Free, 0, Difficulty.Two);
        Finish(T.ContentManager.Free, 1, Difficulty.One);
        Restart();
        Map();
        Assert.Contains("LevelSelect", Run("click Level2"));
        Assert.Equal(1, Selected);
        Adventure map = Object.FindObjectOfType<Adventure>();
        // Clears the selection so GoToNextPlayableLevel must choose from the recorded progress
        // alone.
        T.TempData.selectedLevel = null;
        map.GoToNextPlayableLevel();
        Run("wait 2");
        // With level 1 done at both difficulties and level 2 done at One, the next playable is
        // level 3 (id 2) at One; the camera goes to 2 × 1.8 = 3.6.
        Assert.Equal((Difficulty.One, 2), (T.TempData.selectedDiff, Selected));
        Assert.Equal(3.6f, CameraX, 3);
        for (int level = 2; level < 9; level++)
            Finish(T.ContentManager.Free, level, Difficulty.One);
        map.GoToNextPlayableLevel();
        Run("wait 2");
        // Once One is exhausted the choice moves to difficulty Two. Level 1 is already done there,
        // so level 2 (id 1) is chosen and the camera goes to 1.8.
        Assert.Equal(Difficulty.Two, T.TempData.selectedDiff);
        Assert.Equal(1, Selected);
        Assert.Equal(1.8f, CameraX, 3);
        // CenterLevel(5) puts the camera at 5 × 1.8 = 9.
        map.CenterLevel(5);
        Assert.Equal(9f, CameraX, 3);
        // An out-of-range index is clamped to the last of the nine buttons: 8 × 1.8 = 14.4.
        map.CenterLevel(99);
        Assert.Equal(14.4f, CameraX, 3);
    }

    // A locked level or month starts nothing and takes no ticket; the start offers only the game's difficulties and shown buttons.
    [Fact]
    public void LockedLevelsAndMonthsStartNothing()
    {
        Map();
        // On fresh progress level 5 is locked, whether it is started by command or clicked on the
        // map.
        Assert.Contains("level 5 is locked", Play("4 1"));
        Assert.Contains("level 5 is locked", Run("click Level5"));
        // A refused click must not broadcast the level-select event either.
        Assert.DoesNotContain(LevelButton.EVENT_LEVEL_SELECT, PlayMakerFSM.BroadcastLog);
        // An unknown difficulty is refused both for map levels and for the daily mode.
        Assert.Contains("no difficulty 9", Play("0 9"));
        Assert.Contains("no difficulty 9", Run("daily memory 9"));
        Play("0 1");
        // The first level shows no hint button, so the hint command changes nothing and hintsUsed
        // stays 0.
        Assert.Contains("no Hint button", Run("hint"));
        Assert.Equal(0, Game.hintsUsed);
        Run("back");
        // Next leads to the still-locked premium month, where starting a level fails, no game
        // exists and the 5 tickets stay untouched.
        Run("click Next");
        Assert.Contains("level 1 is locked", Play("0 1"));
        Assert.Null(Game);
        Assert.Equal(5, T.User.playTickets);
        T.ContentManager.Active.Unlock();
        Run("map");
        Run("click ShopReward(Clone)/CloseButton");
        Play("0 1");
        // Unlocking grants 10 tickets and starting the level takes one: 5 + 10 − 1 = 14, and 14 −
        // 10 = 4.
        Assert.Equal((4, Difficulty.One), (T.User.playTickets - 10, Game.levelProperties.difficulty));
    }

    // A popup the player closes keeps the map from taps, swipes and its month buttons until its close button.
    [Fact]
    public void OpenPopupKeepsTheMapStill()
    {
        Map();
        // With the shop open, the play, swipe and month-button commands that follow must all be
        // ignored.
        Run("open UINotification/ShopPrefab");
        Assert.Contains("a popup is open", Play("0 1"));
        Run("swipe left");
        Assert.Contains("map: Starter World", Run("click Next"));
        // The swipe did not move the camera and Next did not switch the month.
        Assert.Equal(0f, CameraX, 3);
        Assert.DoesNotContain(LevelButton.EVENT_LEVEL_SELECT, PlayMakerFSM.BroadcastLog);
        Run("click ShopPrefab(Clone)/Side Scroll/CloseButton");
        // After the close button, starting a level works again and no shop is left on screen.
        Assert.DoesNotContain("ShopPrefab", Play("0 1"));
        Assert.NotNull(Game);
    }

    [Fact]
    public void LockedWorldUnlocksForCoins()
    {
        T.ContentManager.ActivateMode(ContentMode.Premium);
        Run("map");
        // A locked premium month shows its map at 4.5 with every button hidden and the path
        // reduced to one point.
        Assert.Equal(4.5f, CameraX, 3);
        Assert.Single(Line(W));
        Assert.All(W.buttons, b => Assert.Equal("Hide", Anim(b)));
        T.User.AddGoldCoin(20);
        // 20 coins are not enough: the command shows the coin alert and leaves the month locked.
        Assert.Contains("GoldCoinsAlert", Run("unlock"));
        Assert.False(T.ContentManager.Active.isUnlocked);
        T.User.AddGoldCoin(40);
        Run("unlock");
        // After 40 more coins the unlock succeeds and leaves 10, so it costs 50: 20 + 40 − 50 =
        // 10.
        Assert.Equal(10, T.User.goldCoins);
        Assert.All(W.buttons, b => Assert.Equal("Show", Anim(b)));
        Assert.Equal(7, Line(W).Length);
        // After unlocking, the camera returns to the origin at the usual depth of −10.
        Assert.Equal(new Vector3(0, 0, -10), Camera.main.transform.position);
        // Two popups appear after the unlock and both must be closed before the month buttons
        // respond.
        Run("click ShopReward(Clone)/CloseButton");
        Run("click StarterPack(Clone)/CloseButton");
        Assert.Contains("map: Starter World", Run("click Previous"));
        Assert.Contains("map: December 2026", Run("click Next"));
    }

    [Theory]
    [InlineData(false, "Welcome! Tap the first level", null, null, null)]
    [InlineData(true, "Here are some extra play tickets.", "Out of tickets? The starter world", "Race other players", "See this month's achievements")]
    public void InfoMessagesShowEachOnce(bool premium, string first, string second, string third, string fourth)
    {
        // Premium mode is unlocked first so its set of four tips is shown; free mode has only the
        // welcome tip.
        if (premium)
        {
            T.ContentManager.ActivateMode(ContentMode.Premium);
            T.ContentManager.Active.Unlock();
        }
        int tickets = T.User.playTickets;
        foreach (string tip in new[] { first, second, third, fourth })
        {
            // Each further visit to the map shows the next unseen tip once; after the last one,
            // the remaining null entries expect no InfoBox.
            string screen = Run("map");
            if (premium && tip == first)
            {
                // The 10 premium tickets are added at once but only counted as locked after the
                // first box is closed.
                Assert.Equal(tickets + 10, T.User.playTickets);
                Assert.Equal(tickets, T.User.lockedPlayTickets);
                Assert.Contains("10 play tickets", screen);
                screen = Run("click CloseButton");
                Assert.Equal(tickets + 10, T.User.lockedPlayTickets);
            }
            Assert.Equal(tip != null, screen.Contains("InfoBox"));
            Assert.True(tip == null || screen.Contains(tip));
            // Hiding every box and waiting lets the next map command start clean for the next tip.
            InfoText.HideAll();
            Run("wait 1");
        }
    }

    // The map's screen stands on the UI canvas, so its boxes land on the screen beside their anchors.
    [Fact]
    public void WelcomeBoxStandsOverItsPointer()
    {
        Run("map");
        RectTransform box = (RectTransform)Object.FindObjectOfType<InfoTextElement>().transform;
        // The welcome box is expected centred horizontally at about y 800 on the canvas.
        Assert.Equal((0f, 800.0), (box.anchoredPosition.x, System.Math.Round(box.anchoredPosition.y)));
    }

    [Fact]
    public void PreviewButtonsAndTriggers()
    {
        Run("map");
        InfoText.HideAll();
        string screen = Run("open AdventurePreview");
        // The preview builds the world without an Adventure component.
        Assert.Null(Object.FindObjectOfType<Adventure>());
        AdventurePreview preview = Object.FindObjectOfType<AdventurePreview>();
        // The preview's buttons carry fixed states and labels, independent of the player's
        // progress.
        Assert.Equal(new[] { "Complete", "Complete", "Unlock", "Lock" }, W.buttons.Select(State));
        Assert.Equal(new[] { "1", "2", "3", "4" }, W.buttons.Select(b => b.GetComponentInChildren<LevelButtonVisual>().labels[0].text));
        Assert.Equal(new[] { false, true }, W.buttons.Take(2).Select(b => b.GetComponentInChildren<LevelButtonVisual>().assistModeUsed));
        Assert.Equal(4, Line(W).Length);
        Assert.Contains("Welcome! Tap the first level", screen);
        Assert.DoesNotContain("Tap a cell to keep it.", screen);
        // Moving the preview camera to x 3 brings up a second tip and switches to the second
        // ambient loop.
        preview.targetCamera.transform.position = new Vector3(3f, 0, -10);
        screen = Run("wait 1");
        Assert.Contains("Tap a cell to keep it.", screen);
        Assert.Contains("Ambient2Loop", T.Audio.playing.Values);
        // Clicking Premium in the preview must neither fail to find its object nor select content;
        // the active content stays free.
        screen = Run("click Premium");
        Assert.DoesNotContain("no object", screen);
        Assert.DoesNotContain("ContentSelected", screen);
        Assert.True(T.ContentManager.Active.isFreeContent);
    }

    [Fact]
    public void SpacemanCordRebuildsEachFrame()
    {
        Run("map");
        Spaceman man = Object.FindObjectOfType<Spaceman>();
        MeshFilter cord = man.animatedCord.GetComponent<MeshFilter>();
        Mesh before = cord.sharedMesh;
        man.cordYPosition = 1.5f;
        // A single frame builds the cord mesh; before it the filter held no mesh at all.
        Player.Frame();
        Assert.NotSame(before, cord.sharedMesh);
        Assert.True(before == null);
        Assert.Equal(1.5f, man.animatedCord.points[0].y);
        // The first vertex lies 0.05 from the cord's first point at height 1.5.
        Assert.Equal(0.05f, (cord.sharedMesh.vertices[0] - new Vector3(0, 1.5f, 0)).magnitude, 4);
    }

    [Theory]
    [InlineData(SpaceLineType.Segmented)]
    [InlineData(SpaceLineType.Continuous)]
    public void SpaceLineRebuild(SpaceLineType type)
    {
        SpaceLine line = new GameObject("Line").AddComponent<SpaceLine>();
        line.type = type;
        line.segmentLength = 2;
        line.points = new[] { new Vector3(0, 0, 0), new Vector3(6, 0, 0) };
        line.Rebuild();
        Mesh mesh = line.GetComponent<MeshFilter>().sharedMesh;
        int quads = mesh.triangles.Length / 6;
        Assert.Equal(3, quads);
        // Segmented quads each own 4 vertices, so 12. Continuous quads share edges, so 2 × 3 + 2 =
        // 8.
        Assert.Equal(type == SpaceLineType.Segmented ? 4 * quads : 2 * quads + 2, mesh.vertices.Length);
        // Only the segmented type writes UVs, one per vertex.
        Assert.Equal(type == SpaceLineType.Segmented ? mesh.vertices.Length : 0, mesh.uv.Length);
        // Every vertex lies 1 unit above or below the line, which runs along y = 0.
        Assert.All(mesh.vertices, v => Assert.Equal(1f, Mathf.Abs(v.y), 3));
        Assert.Equal(6f, mesh.vertices.Max(v => v.x), 3);
        // With a finer step the mesh must still end exactly at the last point, x = 6.
        line.stepSize = 0.3f;
        line.Rebuild();
        Assert.Equal(6f, line.GetComponent<MeshFilter>().sharedMesh.vertices.Max(v => v.x), 3);
        // A single point cannot form a segment, so the rebuild leaves no mesh.
        line.points = new[] { Vector3.zero };
        line.Rebuild();
        Assert.Null(line.GetComponent<MeshFilter>().sharedMesh);
    }

    [Fact]
    public void GetButtonsSortsByX()
    {
        Run("map");
        World world = W;
        // Moves the first button to x 20 and adds a child tagged Path, which must not be counted
        // as a button.
        world.buttons[0].transform.localPosition = new Vector3(20, 0, 0);
        new GameObject("Tagged") { tag = "Path" }.transform.SetParent(world.transform, false);
        world.GetButtons();
        // After sorting by x, the names end in 2 to 9 and then 1; character 5 is the digit after
        // the five-letter prefix.
        Assert.Equal("234567891", string.Concat(world.buttons.Select(b => b.name[5])));
        // buttonPositions follows the sorted order: Level2 at 1.8 first, the moved Level1 at 20
        // last.
        Assert.Equal(new[] { 1.8f, 20f }, new[] { world.buttonPositions[0], world.buttonPositions[8] });
    }

    [Theory]
    [InlineData(0, new float[] { 0, 0 })]
    [InlineData(2, new float[] { -1.8f, 0, 0, 0, 0, 3, 1.8f, 3 })]
    [InlineData(-1, new float[] { -1.8f, 0, 0, 0, 0, 3, 1.8f, 3, 3.6f, 3, 5.4f, 3, 5.4f, 0, 9, 0 })]
    public void BuildPathLineCornersAndHops(int hops, float[] xy)
    {
        T.ContentManager.ActivateMode(ContentMode.Premium);
        Run("map");
        World world = W;
        world.buttons[0].pathOutDirection = LevelPathDirection.Up;
        world.buttons[3].pathOutDirection = LevelPathDirection.Down;
        world.buttons[4].pathInDirection = LevelPathDirection.Up;
        for (int i = 1; i < 4; i++)
            world.buttons[i].transform.localPosition += new Vector3(0, 3, 0);
        world.BuildPathLine(hops);
        // Points are rounded to three decimals before comparison, so float noise does not fail the
        // check.
        Assert.Equal(xy, Line(world).SelectMany(p => new[] { p.x, p.y }).Select(v => (float)System.Math.Round(v, 3)));
    }

    [Theory]
    [InlineData(9f, 2)]
    [InlineData(0f, 1)]
    public void ShowPathStartIndex(float cameraX, int shownAtOnce)
    {
        T.ContentManager.ActivateMode(ContentMode.Premium);
        Run("map");
        World world = W;
        world.ShowPath(cameraX);
        Assert.Equal(shownAtOnce, world.buttons.Count(b => Anim(b) == "Show"));
        Assert.Equal("Show", world.PreviousButton.GetComponent<Animator>().lastState);
        // The line has one point more than the buttons shown so far, and the previous-month button
        // appears at once.
        Assert.Equal(shownAtOnce + 1, Line(world).Length);
        Run("wait 2");
        Assert.All(world.buttons, b => Assert.Equal("Show", Anim(b)));
        // After the show finishes, every button is visible and the path has its full 7 points.
        Assert.Equal(7, Line(world).Length);
    }

    // Hiding the path hides the ends that the show showed, and stops a show still running.
    [Fact]
    public void HidePathHidesEndsAndStopsTheShow()
    {
        T.ContentManager.ActivateMode(ContentMode.Premium);
        Run("map");
        World world = W;
        // Activates the next-month button so its hide animation can also be checked.
        world.NextButton.gameObject.SetActive(true);
        world.ShowPath(0f);
        Run("wait 2");
        world.HidePath();
        Assert.Equal(("Hide", "Hide"), (world.PreviousButton.GetComponent<Animator>().lastState, world.NextButton.GetComponent<Animator>().lastState));
        // Hiding right after starting a show must cancel it; otherwise waiting would reveal the
        // buttons again.
        world.ShowPath(0f);
        world.HidePath();
        Run("wait 2");
        Assert.All(world.buttons, b => Assert.Equal("Hide", Anim(b)));
        Assert.Single(Line(world));
    }

    [Fact]
    public void SetDataStates()
    {
        Finish(T.ContentManager.Free, 0, Difficulty.Two, true);
        Restart();
        Run("map");
        var b = W.buttons;
        Assert.Equal(new[] { "Complete", "Unlock", "Lock" }, b.Take(3).Select(State));
        // The completed button shows the difficulty it was finished at.
        Assert.Equal("2", b[0].GetComponentInChildren<LevelButtonVisual>().difficultyText);
        // Focusing level 2 as locked makes SetData use lastUnlockedLevel: while that is 0 the
        // button stays locked; at 1 it shows unlocked.
        T.TempData.focusLevel = new FocusLevelInfo(1, FocusLevelInfo.Type.Locked);
        T.TempData.lastUnlockedLevel = 0;
        b[1].SetData(1);
        Assert.Equal("Lock", State(b[1]));
        T.TempData.lastUnlockedLevel = 1;
        b[1].SetData(1);
        Assert.Equal("Unlock", State(b[1]));
        // An id with no level leaves levelProperties null and the button locked.
        b[2].SetData(99);
        Assert.Null(b[2].levelProperties);
        Assert.Equal("Lock", State(b[2]));
    }

    [Fact]
    public void SwiperBoundsAndSavedDrag()
    {
        Map();
        // A swipe only moves the map and selects no level; one swipe left moves the camera to
        // about 1.7.
        Assert.DoesNotContain("LevelSelect", Run("swipe left"));
        Assert.Equal(1.7f, CameraX, 2);
        Run("swipe right");
        // Swiping right past the start is clamped at 0.
        Run("swipe right");
        Assert.Equal(0f, CameraX, 3);
        Swiper swiper = Object.FindObjectOfType<Swiper>();
        // Positions beyond the last level are clamped to 8 × 1.8 = 14.4.
        swiper.MoveToPosition(100f, false, 0f);
        Assert.Equal(14.4f, CameraX, 3);
        swiper.AnimateTo(-50f, 0.5f, 0f);
        // Input is switched off while an animated move runs; the target −50 is clamped to 0.
        Assert.False(swiper.isUIEnabled);
        Run("wait 1");
        Assert.Equal(0f, CameraX, 3);
        Run("swipe left");
        Restart();
        Run("map");
        // The dragged position is stored and restored after a restart.
        Assert.Equal(1.7f, CameraX, 2);
    }
}
