using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnderworldRevisited;
using UWDataImport.UWData;

/// <summary>
/// Walks a finished build from the outside, the way a person would, and writes what happened:
/// load a save that was played with, walk, turn, cast, fight, take something up and put it down,
/// talk, open and close the classic interface pages and the map, answer on-screen questions,
/// change the interface, open and close a door, change level, save and load, and go back to the
/// main menu.
/// <para>
/// Started by giving the game its 'Play' arguments:
/// </para>
/// <code>
/// "&lt;exe&gt;" -smoke uw2 -smoke-save "...\UW2\SAVE1" -smoke-report out.txt
/// </code>
/// <para>
/// Optionally followed by <c>-smoke-shots &lt;folder&gt;</c> to put a screenshot of every page
/// beside the report, for looking over by hand.
/// Everything it does is what the play screens do when a person does it; only the place is its
/// own - a copy of the save goes into a scratch folder, so the save itself is not touched, and the
/// player's settings are not stored while it runs.
/// </para>
/// </summary>
public sealed class UWSmokeRun : MonoBehaviour
{
    const string Switch = "-smoke";
    const string SaveSwitch = "-smoke-save";
    const string ReportSwitch = "-smoke-report";
    const string ShotsSwitch = "-smoke-shots";

    /// <summary>The folder the screenshots of each page are put into; empty to take none.</summary>
    string msShots;

    /// <summary>Past this the run is abandoned and writes what it has so far as a failure.</summary>
    const float RunLimitSeconds = 240.0f;

    static bool msStarted;

    bool mbUw2;
    string msSource;
    string msReport;
    string msRoot;

    int miFailures;
    float mfStartedAt;

    readonly List<string> mOLines = new List<string>();
    readonly List<string> mOErrors = new List<string>();

    // ----------------------------------------------------------------------------------
    // Starting
    // ----------------------------------------------------------------------------------

    /// <summary>
    /// Finds the switch once the first scene has been loaded and puts the run on an object of its
    /// own that outlives scene changes.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void fAutoStart()
    {
        // One run per process: the flag keeps a second run object from being made.
        if (msStarted)
        {
            return;
        }

        string[] lsArgs = Environment.GetCommandLineArgs();

        string lsGame = fArgument(lsArgs, Switch);
        if (lsGame == null)
        {
            return;
        }
        msStarted = true;

        var lNewRun = new GameObject("UWSmokeRun");
        // Kept across scene loads, since the run itself reloads the scene and loads saves.
        DontDestroyOnLoad(lNewRun);

        UWSmokeRun lORun = lNewRun.AddComponent<UWSmokeRun>();
        // Any game name other than "uw2" runs UW1.
        lORun.mbUw2 = string.Equals(lsGame, "uw2", StringComparison.OrdinalIgnoreCase);
        lORun.msSource = fArgument(lsArgs, SaveSwitch);
        lORun.msShots = fArgument(lsArgs, ShotsSwitch);
        // Without -smoke-report the report goes to the persistent data folder, as smoke-uw1.txt or
        // smoke-uw2.txt.
        lORun.msReport = fArgument(lsArgs, ReportSwitch)
                         ?? Path.Combine(Application.persistentDataPath, "smoke-" + (lORun.mbUw2 ? "uw2" : "uw1") + ".txt");
    }

    static string fArgument(string[] psArgs, string psSwitch)
    {
        // The switch must be followed by a value; as the last argument it is not found and null is
        // returned. The first match wins, and the next argument is taken as it stands, even when
        // it is another switch.
        for (int i = 0; i + 1 < psArgs.Length; i++)
        {
            if (string.Equals(psArgs[i], psSwitch, StringComparison.OrdinalIgnoreCase))
            {
                return psArgs[i + 1];
            }
        }
        return null;
    }

    void Start()
    {
        // The player's settings are not stored while the run changes them.
        UWUserSettings.SaveSuspended = true;

        // Hooked before the first step, so errors from the whole run are counted; unhooked in
        // OnDestroy.
        Application.logMessageReceived += fOnLog;
        mfStartedAt = Time.realtimeSinceStartup;
        StartCoroutine(fRun());
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= fOnLog;
    }

    /// <summary>Keeps the game's own error lines, for the report - a clean log is a pass.</summary>
    void fOnLog(string psText, string psStack, LogType peType)
    {
        if (peType != LogType.Error && peType != LogType.Exception && peType != LogType.Assert)
        {
            return;
        }
        // At 30 kept lines the marker is added once, as the 31st; from then on the count is past
        // 30 and nothing more is kept. The report's error count is this list's length, so it reads
        // at most 31.
        if (mOErrors.Count == 30)
        {
            mOErrors.Add("(more errors left out)");
        }
        if (mOErrors.Count < 30)
        {
            // Only the first line of the message is kept, and for an exception also the first line
            // of its stack, so each error takes one line.
            mOErrors.Add(peType + ": " + psText.Split('\n')[0] + (peType == LogType.Exception ? " @ " + psStack.Split('\n')[0] : ""));
        }
    }

    // ----------------------------------------------------------------------------------
    // The steps
    // ----------------------------------------------------------------------------------

    void fOk(string psStep, string psDetail)
    {
        mOLines.Add("OK    " + psStep + (string.IsNullOrEmpty(psDetail) ? "" : " - " + psDetail));
        Debug.Log("[Smoke] OK " + psStep + " " + psDetail);
    }

    void fFail(string psStep, string psDetail)
    {
        miFailures++;
        mOLines.Add("FAIL  " + psStep + (string.IsNullOrEmpty(psDetail) ? "" : " - " + psDetail));
        // A warning rather than an error, so fOnLog does not count a failed step a second time as
        // an error in the log.
        Debug.LogWarning("[Smoke] FAIL " + psStep + " " + psDetail);
    }

    void fSkip(string psStep, string psWhy)
    {
        mOLines.Add("SKIP  " + psStep + " - " + psWhy);
    }

    void fWriteReportAndQuit()
    {
        var lOText = new StringBuilder();
        int liErrors = mOErrors.Count;

        lOText.Append("Underworld Revisited smoke run, ").Append(mbUw2 ? "UW2" : "UW1")
              .Append(", ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append(", version ")
              .Append(Application.version).Append('\n');
        lOText.Append("Save: ").Append(msSource ?? "(none)").Append('\n');
        // PASSED needs both no failed step and no error in the log; skipped steps count for
        // neither.
        lOText.Append(string.Format("Result: {0} ({1} step(s) failed, {2} error(s) in the log, {3:F0} s)\n\n",
                       miFailures == 0 && liErrors == 0 ? "PASSED" : "FAILED", miFailures, liErrors,
                       Time.realtimeSinceStartup - mfStartedAt));
        foreach (string lsLine in mOLines)
        {
            lOText.Append(lsLine).Append('\n');
        }
        if (liErrors > 0)
        {
            lOText.Append("\nErrors in the log:\n");
            foreach (string lsError in mOErrors)
            {
                lOText.Append("  ").Append(lsError).Append('\n');
            }
        }

        // A report that cannot be written is only logged, and the game still quits.
        try
        {
            string lsFolder = Path.GetDirectoryName(msReport);
            if (!string.IsNullOrEmpty(lsFolder))
            {
                Directory.CreateDirectory(lsFolder);
            }
            File.WriteAllText(msReport, lOText.ToString());
        }
        catch (Exception lOEx)
        {
            Debug.LogError("[Smoke] The report could not be written: " + lOEx.Message);
        }

        Debug.Log("[Smoke] Report: " + msReport);
        // The exit code is 1 on any failed step or log error and 0 otherwise, for a calling script
        // to read.
        Application.Quit(miFailures == 0 && liErrors == 0 ? 0 : 1);
    }

    bool fTimedOut => Time.realtimeSinceStartup - mfStartedAt > RunLimitSeconds;

    IEnumerator fRun()
    {
        // The steps are stepped here, so an exception in one ends the run with a report.
        IEnumerator lOSteps = fSteps();
        // A try block that holds a yield return cannot have a catch in C#, so the steps are moved
        // on by hand here, nested steps included. Each MoveNext sits in its own try, and what it
        // yields is handed to Unity outside it. The time limit is looked at whenever any step
        // moves on, so a long step is cut off at its next yield.
        var lOStack = new Stack<IEnumerator>();
        lOStack.Push(lOSteps);
        while (lOStack.Count > 0)
        {
            IEnumerator lOTop = lOStack.Peek();
            bool lbMoved;
            try
            {
                lbMoved = lOTop.MoveNext();
            }
            catch (Exception lOEx)
            {
                fFail("the run", "stopped by " + lOEx.GetType().Name + ": " + lOEx.Message);
                break;
            }
            if (!lbMoved)
            {
                lOStack.Pop();
                continue;
            }
            if (fTimedOut)
            {
                fFail("the run", "over its limit of " + RunLimitSeconds + " s");
                break;
            }
            if (lOTop.Current is IEnumerator lONested)
            {
                lOStack.Push(lONested);
                continue;
            }
            yield return lOTop.Current;
        }
        fWriteReportAndQuit();
    }

    IEnumerator fSteps()
    {
        yield return new WaitForSecondsRealtime(0.5f);

        // ---- the game the run was started for ----
        if (UWSettings.Game == null || (UWSettings.Game.Game == UWGame.UW2) != mbUw2)
        {
            // The game is changed through the player's setting, and the active scene is loaded
            // again so the setting is picked up; clock holds are let go first. Only one try is
            // made: if the game is still wrong after 1.5 s, the run ends.
            UWUserSettings.Game = mbUw2 ? "Uw2" : string.Empty;
            UWGameClock.ReleaseAll();
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            yield return new WaitForSecondsRealtime(1.5f);
        }
        if (UWSettings.Game == null || (UWSettings.Game.Game == UWGame.UW2) != mbUw2)
        {
            fFail("game", "could not switch to " + (mbUw2 ? "UW2" : "UW1") + " (is it installed?)");
            yield break;
        }
        fOk("game", UWSettings.Game.Title);

        // ---- Load ----
        if (string.IsNullOrEmpty(msSource) || !File.Exists(Path.Combine(msSource, "LEV.ARK")))
        {
            fFail("save", "no save folder given or no LEV.ARK in it (-smoke-save <folder>)");
            yield break;
        }
        // The run's own copies go into the temporary cache folder: what is cached there is not
        // the player's installation, and the platform is free with it.
        msRoot = Path.Combine(Application.temporaryCachePath, "smoke", mbUw2 ? "uw2" : "uw1");
        // A scratch folder left by an earlier run, its SAVE2 included, is removed first, so
        // nothing of it is loaded.
        if (Directory.Exists(msRoot))
        {
            Directory.Delete(msRoot, true);
        }
        // Only the files directly in the save folder are copied, over any of the same name;
        // subfolders are not.
        fCopyFolder(msSource, Path.Combine(msRoot, "SAVE1"));

        yield return fLoad(Path.Combine(msRoot, "SAVE1"), 1, "load");
        if (!fWorldReady())
        {
            // A failed load has already written its own line.
            yield break;
        }

        // Level indexes count from 0; the report shows them from 1.
        int liStartLevel = UWScene.LevelLoader.CurrentLevelIndex;
        UWTilePos loStart = fPlayerTile();
        fOk("start", "level " + (liStartLevel + 1) + ", tile " + loStart.X + "/" + loStart.Y);

        // ---- the rest, each on its own ----
        yield return fWalk();
        yield return fCast();
        yield return fFight();
        yield return fTakeAndPutDown();
        yield return fTalk();
        yield return fInterface();
        yield return fDoor();
        yield return fLevelChange(liStartLevel, loStart);
        yield return fSaveAndLoad();
        yield return fLeave();
    }

    /// <summary>
    /// Takes one screenshot of the page just put up into the folder given with <c>-smoke-shots</c>;
    /// a run without one takes none. The pointer is hidden while the shot is taken.
    /// </summary>
    IEnumerator fShot(string psName)
    {
        if (string.IsNullOrEmpty(msShots))
        {
            yield break;
        }
        // The pointer's earlier state is put back after the shot.
        bool lbPointer = UWPointer.IsShown;
        UWPointer.IsShown = false;
        yield return new WaitForSecondsRealtime(0.4f);
        // The capture is asked for at the end of a frame, and the pointer stays hidden a moment
        // longer, so it is not in the picture.
        yield return new WaitForEndOfFrame();
        Directory.CreateDirectory(msShots);
        // One file per game and page name; a later run writes over it.
        string lsPath = Path.Combine(msShots, (mbUw2 ? "uw2" : "uw1") + "-" + psName + ".png");
        ScreenCapture.CaptureScreenshot(lsPath);
        yield return new WaitForSecondsRealtime(0.3f);
        UWPointer.IsShown = lbPointer;
        mOLines.Add("SHOT  " + psName + " - " + lsPath + " (" + Screen.width + "x" + Screen.height + ")");
    }

    IEnumerator fLoad(string psFolder, int piSlot, string psStep)
    {
        // A clock held from before would hold the world through the picture coming up.
        UWGameClock.ReleaseAll();
        if (!UWGameStart.LoadSave(psFolder))
        {
            fFail(psStep, "Restore refused " + psFolder);
            yield break;
        }

        // The world comes up a little after the load is accepted; waited for up to 30 s, then
        // given a moment more before the loading cover is checked.
        float lfUntil = Time.realtimeSinceStartup + 30.0f;
        // The first check comes after one second, then one every 0.25 s until 30 s from the start
        // of the wait. A world that comes up gets 1.5 s more, so a load can take about 31.5 s
        // here.
        yield return new WaitForSecondsRealtime(1.0f);
        while (!fWorldReady() && Time.realtimeSinceStartup < lfUntil)
        {
            yield return new WaitForSecondsRealtime(0.25f);
        }

        if (fWorldReady())
        {
            yield return new WaitForSecondsRealtime(1.5f);
            if (UWScreenUi.IsLoadingCoverShown)
            {
                fFail(psStep, "the world is up, but the black loading cover still stands");
            }
            else
            {
                fOk(psStep, "the world is up and shown");
            }
        }
        else
        {
            fFail(psStep, "the world did not come up within 30 s");
        }
    }

    /// <summary>True when the world for the selected game is loaded and its screens are up.</summary>
    bool fWorldReady()
    {
        UWLevelLoader lLoader = UWScene.LevelLoader;
        if (lLoader == null)
        {
            return false;
        }
        if (mbUw2)
        {
            // For UW2 all of its screens must be up; HasWorld is looked at only for UW1.
            return UWGameRun.IsSecondGameWorld && UWWorldViewUw2.Current != null
                && UWGameScreenUw2.Current != null && UWVitalsUw2.Current != null && UWSleepUw2.Current != null;
        }
        return lLoader.HasWorld && UWScene.Interaction != null && UWScene.Inventory != null;
    }

    static UWTilePos fPlayerTile()
    {
        Camera lCamera = Camera.main;
        if (!lCamera || !UWScene.LevelLoader)
        {
            // A tile of 0/0 stands for no camera or no loader, so 0/0 in the report may mean
            // either.
            return new UWTilePos(0, 0);
        }
        return UWScene.LevelLoader.WorldPositionToTile(lCamera.transform.position);
    }

    /// <summary>Easy steps and turns; reports how far the camera moved.</summary>
    IEnumerator fWalk()
    {
        UWPlayerMovement lMovement = UWScene.Player ? UWScene.Player.GetComponent<UWPlayerMovement>() : null;
        if (lMovement == null)
        {
            fFail("walk", "no player movement");
            yield break;
        }

        Vector3 loBefore = Camera.main.transform.position;

        int liSteps = 0;
        // Ten commands, tried in order; each one taken within its two seconds counts. The step
        // passes if at least one is taken, and the distance moved is only reported.
        int[] laCommands = { 0, 0, 1, 0, 1, 1, 0, 0, -1, 0 };
        foreach (int liCommand in laCommands)
        {
            // A command is tried again until the movement takes it, for up to two seconds.
            float lfUntil = Time.realtimeSinceStartup + 2.0f;
            while (!lMovement.TryEasyMovement(liCommand) && Time.realtimeSinceStartup < lfUntil)
            {
                yield return null;
            }
            // The try comes before the time check, so a command taken on the try just past two
            // seconds is not counted.
            if (Time.realtimeSinceStartup < lfUntil)
            {
                liSteps = liSteps + 1;
            }
            yield return new WaitForSecondsRealtime(0.15f);
        }

        float lfMoved = Vector3.Distance(loBefore, Camera.main.transform.position);
        if (liSteps > 0)
        {
            fOk("walk", liSteps + " of " + laCommands.Length + " easy steps and turns taken, " +
                        lfMoved.ToString("F2") + " units moved");
        }
        else
        {
            fFail("walk", "no easy step or turn was taken");
        }
    }

    /// <summary>Casts the spell list's first spell.</summary>
    IEnumerator fCast()
    {
        bool lbCast;
        if (mbUw2)
        {
            lbCast = UWGameScreenUw2.Current != null && UWGameScreenUw2.Current.CastSpellFromObject(0);
        }
        else
        {
            lbCast = UWScene.GameUi != null && UWScene.GameUi.Runes.CastSpellFromObject(0, true);
        }
        // The second is waited either way, so the cast has time to run before the next step.
        yield return new WaitForSecondsRealtime(1.0f);
        if (lbCast)
        {
            fOk("cast", "the spell list's first spell");
        }
        else
        {
            fFail("cast", "the spell list's first spell was refused");
        }
    }

    /// <summary>A creature is struck until it is dead; the experience before and after is reported.</summary>
    IEnumerator fFight()
    {
        UWCritter lOTarget = fNearestCreature(lCritter => !lCritter.IsDead);
        if (lOTarget == null)
        {
            fSkip("fight", "no living creature on this level");
            yield break;
        }

        UWPlayerVitals lOVitals = UWScene.World != null ? UWScene.World.Avatar.Vitals : null;
        // Without vitals both experience values read 0; experience is reported, never checked.
        int liExperienceBefore = lOVitals != null ? lOVitals.Experience : 0;
        string lsName = lOTarget.Record != null && lOTarget.Record.Npc != null
            ? "id 0x" + lOTarget.Record.Npc.ID.ToString("X") : "?";

        // Up to eight blows of 60, while the creature lives.
        for (int liBlow = 0; liBlow < 8 && !lOTarget.IsDead; liBlow++)
        {
            // At most 480 damage in about 2.4 s; then up to 5 s more for the death and 3 s for the
            // experience.
            UWScene.World.Damage(lOTarget.DamageTarget, UWBlow.PlayerBlow(60));
            yield return new WaitForSecondsRealtime(0.3f);
        }

        float lfUntil = Time.realtimeSinceStartup + 5.0f;
        while (!lOTarget.IsDead && Time.realtimeSinceStartup < lfUntil)
        {
            yield return new WaitForSecondsRealtime(0.25f);
        }

        // Time for the dying and for the experience to be given.
        yield return new WaitForSecondsRealtime(3.0f);
        int liExperienceAfter = lOVitals != null ? lOVitals.Experience : 0;

        if (lOTarget.IsDead)
        {
            fOk("fight", lsName + " killed by the player's blows, experience " + liExperienceBefore +
                         " -> " + liExperienceAfter);
        }
        else
        {
            fFail("fight", lsName + " did not die from eight blows of 60");
        }
    }

    /// <summary>The active creature nearest the player that matches the filter; null when there is none.</summary>
    static UWCritter fNearestCreature(Predicate<UWCritter> pfWhich)
    {
        Camera lCamera = Camera.main;
        UWCritter lOBest = null;
        float lfBest = float.MaxValue;
        if (lCamera == null)
        {
            return null;
        }
        foreach (UWCritter lOCritter in UWCritter.Active)
        {
            // Null entries are skipped; on equal distance the first one found stays.
            if (lOCritter == null || !pfWhich(lOCritter))
            {
                continue;
            }
            float lf = Vector3.Distance(lCamera.transform.position, lOCritter.BodyPosition);
            if (lf < lfBest)
            {
                lfBest = lf;
                lOBest = lOCritter;
            }
        }
        return lOBest;
    }

    /// <summary>
    /// Takes the loose item nearest the player; UW1 puts it down again in front of the player, or
    /// else into the pack, UW2 puts it into the pack.
    /// </summary>
    IEnumerator fTakeAndPutDown()
    {
        UWEntityInfo lOThing = fNearestPickable();
        if (lOThing == null)
        {
            fSkip("take", "nothing to pick up on this level");
            yield break;
        }
        string lsName = lOThing.ObjectData != null ? "id 0x" + lOThing.ObjectData.ID.ToString("X") : "?";

        if (mbUw2)
        {
            UWWorldViewUw2 lOView = UWWorldViewUw2.Current;
            UWInventoryModel lOInventory = UWGameScreenUw2.Current != null ? UWGameScreenUw2.Current.Inventory : null;
            if (lOView == null || lOInventory == null)
            {
                fFail("take", "no world view or inventory");
                yield break;
            }
            // Out of reach, it is tried again from its own tile.
            bool lbTaken = lOView.TakeToPointer(lOThing, 0);
            if (!lbTaken)
            {
                UWTilePos loTile = UWScene.LevelLoader.WorldPositionToTile(lOThing.transform.position);
                UWScene.LevelLoader.Uw2Teleport(new UWTeleportUw2.Target
                {
                    Level = 0, TileX = loTile.X, TileY = loTile.Y
                }, false);
                yield return new WaitForSecondsRealtime(1.0f);
                // The thing may be gone after the teleport; Unity's null check covers that.
                lbTaken = lOThing != null && lOView.TakeToPointer(lOThing, 0);
            }
            if (!lbTaken)
            {
                fFail("take", lsName + " was not taken, also from its own tile (weight or a count asked)");
                yield break;
            }
            yield return new WaitForSecondsRealtime(0.3f);

            // Put into the pack.
            UWObject loTaken = lOInventory.TakeCursorItem();
            if (loTaken != null && lOInventory.TryStoreAnywhere(loTaken))
            {
                fOk("take", lsName + " taken and put into the pack");
            }
            else
            {
                fFail("take", lsName + " taken, but it could not go into the pack or a bag");
            }
            yield break;
        }

        Interaction lOInteraction = UWScene.Interaction;
        UWInventory lOPack = UWScene.Inventory;
        if (!UWWorldPickup.Take(lOInteraction, lOThing, 0, UWWorldPickup.Destination.Pointer, true))
        {
            fFail("take", lsName + " was not taken");
            yield break;
        }
        yield return new WaitForSecondsRealtime(0.3f);

        if (lOPack.CursorItem != null
            && UWPlayerThrow.TryDropOrThrowAtView(86, 0, Camera.main.transform, lOPack,
                                                   UWScene.LevelLoader, lOInteraction))
        {
            // The throw empties the pointer but leaves the drag the take began to its holder.
            if (UWScene.ItemDrag != null)
            {
                UWScene.ItemDrag.SmokeEndEmptyDrag();
            }
            fOk("take", lsName + " taken and put down again in front of the player");
        }
        else
        {
            // The item is lifted off the pointer, and the drag the take began is ended before
            // storing.
            UWObject lOTaken = lOPack.TakeCursorItem();

            if (UWScene.ItemDrag != null)
            {
                UWScene.ItemDrag.SmokeEndEmptyDrag();
            }
            if (lOTaken != null && lOPack.TryStoreAnywhere(lOTaken))
            {
                fOk("take", lsName + " taken; no room ahead to put it down, so into the pack");
            }
            else
            {
                fFail("take", lsName + " taken, but it could neither be put down nor stored"
                    + (lOTaken != null && lOPack.CursorItem == null ? " (lost from the pointer)" : ""));
            }
        }
    }

    /// <summary>The loose floor item on this level nearest the player; one with a quantity does not count.</summary>
    static UWEntityInfo fNearestPickable()
    {
        UWLevelLoader lLoader = UWScene.LevelLoader;
        Camera lCamera = Camera.main;
        UWEntityInfo lOBest = null;
        float lfBest = float.MaxValue;
        if (lLoader == null || lCamera == null)
        {
            return null;
        }
        foreach (UWEntityInfo lInfo in lLoader.GetWorldEntities())
        {
            // Things with a quantity are left alone: taking them asks for a count.
            if (lInfo == null || !lInfo.CanBePickedUp || lInfo.ObjectData == null
                || lInfo.ObjectData.HasQuantity)
            {
                continue;
            }
            float lf = Vector3.Distance(lCamera.transform.position, lInfo.transform.position);
            if (lf < lfBest)
            {
                lfBest = lf;
                lOBest = lInfo;
            }
        }
        return lOBest;
    }

    /// <summary>Talks to the conversation creature nearest the player; none on the level, or one that holds its tongue, only go on the report.</summary>
    IEnumerator fTalk()
    {
        if (mbUw2)
        {
            yield return fTalkUw2();
            yield break;
        }
        UWCritter lOTarget = fNearestCreature(lCritter =>
            !lCritter.IsDead && lCritter.Record != null && lCritter.Record.Npc != null
            && lCritter.Record.Npc.NPCwhoami > 0 && lCritter.Record.Npc.NPCwhoami < 255);
        if (lOTarget == null)
        {
            fSkip("talk", "nobody with a conversation on this level");
            yield break;
        }
        int liWhoami = lOTarget.Record.Npc.NPCwhoami;
        // The world's own talk entry point.
        if (!UWScene.Interaction.TryTalkToNpcData(lOTarget.Record.Npc)
            || !UWConversationController.IsAnyOpen)
        {
            fSkip("talk", "whoami " + liWhoami + " did not answer (hostile or busy)");
            yield break;
        }
        // Waited for the greeting; then answer 1 is chosen when there are answers, and the
        // conversation is closed.
        yield return new WaitForSecondsRealtime(1.0f);
        yield return fShot("talk");
        UWConversationController lOController = UWScene.ConversationController;
        UWConversationSession lOSession = lOController != null ? lOController.Session : null;
        string lsAnswer = "no answers";
        if (lOSession != null && lOSession.Choices.Count > 0 && !lOSession.IsAskingText)
        {
            lOSession.Choose(1);
            lsAnswer = "answer 1 chosen";
            yield return new WaitForSecondsRealtime(0.5f);
        }
        // The error is read before the close, as the session stood after the answer.
        string lsError = lOSession != null ? lOSession.Error : null;
        if (lOController != null)
        {
            lOController.Close();
        }
        yield return new WaitForSecondsRealtime(0.5f);
        if (!string.IsNullOrEmpty(lsError))
        {
            fFail("talk", "whoami " + liWhoami + ": " + lsError);
        }
        else if (UWConversationController.IsAnyOpen)
        {
            fFail("talk", "whoami " + liWhoami + ": the conversation did not close");
        }
        else
        {
            fOk("talk", "whoami " + liWhoami + ", " + lsAnswer + ", closed");
        }
    }

    /// <summary>
    /// UW2 talk: the game screen's own talk entry point, then a pick of answer 1 if there are
    /// answers, and the close; the conversation's hold on the clock must be gone afterwards.
    /// </summary>
    IEnumerator fTalkUw2()
    {
        UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
        UWCritter lOTarget = fNearestCreature(lCritter =>
            !lCritter.IsDead && lCritter.Record != null && lCritter.Record.Npc != null
            && lCritter.Record.Npc.NPCwhoami > 0 && lCritter.Record.Npc.NPCwhoami < 255);
        if (lOScreen == null || lOTarget == null)
        {
            fSkip("talk", "nobody with a conversation on this level");
            yield break;
        }
        int liWhoami = lOTarget.Record.Npc.NPCwhoami;

        // The world thing whose record is the creature's.
        UWEntityInfo lOEntity = null;
        foreach (UWEntityInfo lInfo in UWScene.LevelLoader.GetWorldEntities())
        {
            // The world thing is matched by the very same record object.
            if (lInfo != null && lInfo.ObjectData == lOTarget.Record.Npc)
            {
                lOEntity = lInfo;
                break;
            }
        }
        if (lOEntity == null)
        {
            fSkip("talk", "whoami " + liWhoami + " has no world thing");
            yield break;
        }

        lOScreen.TalkTo(lOEntity);
        yield return new WaitForSecondsRealtime(1.0f);
        UWConversationScreenUw2 lOConversation = UWConversationScreenUw2.Current;
        if (!UWConversationScreenUw2.IsOpen || lOConversation == null)
        {
            fSkip("talk", "whoami " + liWhoami + " did not answer (hostile or busy)");
            yield break;
        }
        yield return fShot("talk");

        UWConversationSession lOSession = lOConversation.View != null
            ? lOConversation.View.Session : null;
        string lsAnswer = "no answers";
        if (lOSession != null && lOSession.Choices.Count > 0 && !lOSession.IsAskingText)
        {
            lOSession.Choose(1);
            lsAnswer = "answer 1 chosen";
            yield return new WaitForSecondsRealtime(0.5f);
        }
        string lsError = lOSession != null ? lOSession.Error : null;
        lOConversation.Close();
        yield return new WaitForSecondsRealtime(0.5f);

        if (!string.IsNullOrEmpty(lsError))
        {
            fFail("talk", "whoami " + liWhoami + ": " + lsError);
        }
        else if (UWConversationScreenUw2.IsOpen)
        {
            fFail("talk", "whoami " + liWhoami + ": the conversation did not close");
        }
        else if (UWGameClock.IsHeldBy("conversation"))
        {
            fFail("talk", "whoami " + liWhoami + ": closed, but its hold on the clock stands");
        }
        else
        {
            fOk("talk", "whoami " + liWhoami + ", " + lsAnswer + ", closed");
        }
    }

    /// <summary>
    /// The on-screen interface, in the original scheme: the panel, the compass, a yes/no question,
    /// Look, the count prompt, the map, the options, the save name, help and the modern scheme;
    /// the scheme is put back afterwards.
    /// </summary>
    IEnumerator fInterface()
    {
        UWControlScheme lOScheme = UWControlScheme.Shared;
        if (lOScheme == null)
        {
            fFail("interface", "no control scheme");
            yield break;
        }
        UWControlScheme.SchemeEnum leBefore = lOScheme.Current;
        // The interface pages are checked in the original scheme. fModern switches to modern, so
        // afterwards the earlier scheme is chosen again. When it was modern before, fModern leaves
        // it so, and nothing needs choosing.
        if (leBefore != UWControlScheme.SchemeEnum.Original)
        {
            lOScheme.Choose(UWControlScheme.SchemeEnum.Original);
            yield return new WaitForSecondsRealtime(1.5f);
        }

        yield return fPanel();
        yield return fCompass();
        yield return fYesNoHold();
        yield return fLook();
        yield return fCount();
        yield return fMap();
        yield return fOptions();
        yield return fSaveName();
        yield return fHelp();
        yield return fModern();

        if (leBefore != lOScheme.Current)
        {
            lOScheme.Choose(leBefore);
            yield return new WaitForSecondsRealtime(1.5f);
        }
        if (lOScheme.Current == leBefore)
        {
            fOk("scheme", "back to " + leBefore);
        }
        else
        {
            fFail("scheme", "wanted " + leBefore + " back, is " + lOScheme.Current);
        }
    }

    /// <summary>True when nothing holds the game clock; otherwise the step fails with the holds named.</summary>
    bool fClockFree(string psStep)
    {
        // A held clock fails the step with the holds named. Callers write their OK only when this
        // is true, so a step gets one line.
        if (!UWGameClock.IsHeld)
        {
            return true;
        }
        fFail(psStep, "the clock is still held afterwards: " + UWGameClock.HoldsText);
        return false;
    }

    /// <summary>Waits until the panel has stopped turning, for at most five seconds.</summary>
    static IEnumerator fWaitForPanel(Func<bool> pfTurning)
    {
        float lfUntil = Time.realtimeSinceStartup + 5.0f;
        // IsTurning is first read a frame after the turn was asked for, then every 0.1 s for at
        // most five seconds.
        yield return null;
        while (pfTurning() && Time.realtimeSinceStartup < lfUntil)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    /// <summary>
    /// Turns the classic panel to each of its sides and back, each coming to rest; then the panel
    /// is shot.
    /// </summary>
    IEnumerator fPanel()
    {
        UWPanelTurn.SideEnum[] laWanted =
        {
            UWPanelTurn.SideEnum.Side2, UWPanelTurn.SideEnum.Side1,
            UWPanelTurn.SideEnum.Side3, UWPanelTurn.SideEnum.Side1
        };

        UWHudPanel lOPanel = mbUw2 || UWScene.GameUi == null ? null : UWScene.GameUi.Panel;
        UWGameScreenUw2 lOScreen = mbUw2 ? UWGameScreenUw2.Current : null;
        UWPanelTurn lOTurn = mbUw2 ? (lOScreen != null ? lOScreen.PanelSlide : null)
                                   : (lOPanel != null ? lOPanel.Turn : null);
        if (lOTurn == null)
        {
            fFail("panel", "no classic panel");
            yield break;
        }

        var lOShown = new StringBuilder();
        foreach (UWPanelTurn.SideEnum leSide in laWanted)
        {
            // In UW1 the classic panel has two toggles, so the way to each wanted side depends on
            // where the panel stands. To or from Side3 the rune panel is toggled; between Side1
            // and Side2 the side is. The list therefore assumes the panel starts on Side1. From
            // another side a toggle leads elsewhere, and the step fails on the first side not
            // reached.
            if (mbUw2)
            {
                lOScreen.SlideTo(leSide);
            }
            else if (leSide == UWPanelTurn.SideEnum.Side3 || lOTurn.Side == UWPanelTurn.SideEnum.Side3)
            {
                lOPanel.ToggleRunePanel();
            }
            else
            {
                lOPanel.TogglePanelSide();
            }

            yield return fWaitForPanel(() => lOTurn.IsTurning);
            lOShown.Append(lOShown.Length > 0 ? ", " : "").Append(lOTurn.Side);
            // The step stops at the first side not reached, and no shot is taken then.
            if (!lOTurn.IsAtRestOn(leSide))
            {
                fFail("panel", "wanted " + leSide + " at rest, is " + lOTurn.Side + (lOTurn.IsTurning ? " still turning" : ""));
                yield break;
            }
        }

        if (fClockFree("panel"))
        {
            fOk("panel", lOShown + ", each at rest");
        }

        // The shot is taken also when the clock check failed.
        yield return fShot("classic");
    }

    /// <summary>Two easy turns; afterwards the compass must show the step it is heading for.</summary>
    IEnumerator fCompass()
    {
        UWPlayerMovement lMovement = UWScene.Player ? UWScene.Player.GetComponent<UWPlayerMovement>() : null;
        if (lMovement == null)
        {
            fFail("compass", "no player movement");
            yield break;
        }
        for (int liTurn = 0; liTurn < 2; liTurn++)
        {
            float lfUntil = Time.realtimeSinceStartup + 2.0f;
            while (!lMovement.TryEasyMovement(1) && Time.realtimeSinceStartup < lfUntil)
            {
                yield return null;
            }
            yield return new WaitForSecondsRealtime(0.3f);
        }
        // Time for the compass to catch up before the two numbers are compared.
        yield return new WaitForSecondsRealtime(2.5f);
        int liShown, liGoal;
        if (mbUw2)
        {
            UWGameScreenUw2 lScreen = UWGameScreenUw2.Current;
            // -1 and -2 when there is no compass, so a missing one never counts as a match.
            liShown = lScreen != null ? lScreen.CompassShown : -1;
            liGoal = lScreen != null ? lScreen.CompassGoal : -2;
        }
        else
        {
            UWHudCompass lCompass = UWScene.GameUi != null ? UWScene.GameUi.Compass : null;
            liShown = lCompass != null ? lCompass.ShownStep : -1;
            liGoal = lCompass != null ? lCompass.CurrentStep : -2;
        }
        if (liShown >= 0 && liShown == liGoal)
        {
            fOk("compass", "shows step " + liShown + ", its goal");
        }
        else
        {
            fFail("compass", "shows " + liShown + ", goal " + liGoal);
        }
    }

    /// <summary>
    /// A yes/no question must hold the clock (and in UW2 the input too) until it is answered; it
    /// is answered no, and afterwards the clock must be free.
    /// </summary>
    IEnumerator fYesNoHold()
    {
        bool? lbAnswer = null;
        string lsHold;
        if (mbUw2)
        {
            UWGameScreenUw2 lScreen = UWGameScreenUw2.Current;
            if (lScreen == null || !lScreen.AskYesNo("Smoke run?", b => lbAnswer = b))
            {
                fFail("yes/no", "the question was refused");
                yield break;
            }
            lsHold = "uw2 yes/no";
        }
        else
        {
            if (UWScene.Interaction == null)
            {
                fFail("yes/no", "no interaction");
                yield break;
            }
            UWScene.Interaction.AskYesNo("Smoke run?", b => lbAnswer = b);
            lsHold = "prompt";
        }

        // Three frames for the question to take hold before the holds are read, and four after the
        // answer for them to be let go.
        for (int liFrame = 0; liFrame < 3; liFrame++)
        {
            yield return null;
        }
        // The hold is named "prompt" in UW1 and "uw2 yes/no" in UW2; the input hold is checked
        // only for UW2.
        bool lbHeld = UWGameClock.IsHeldBy(lsHold);
        bool lbInputHeld = !mbUw2 || (UWControlScheme.Shared != null && UWControlScheme.Shared.IsInputHeld);
        if (mbUw2)
        {
            UWGameScreenUw2.Current.ModernAnswerYesNo(false);
        }
        else
        {
            UWScene.Interaction.AnswerYesNo(false);
        }
        for (int liFrame = 0; liFrame < 4; liFrame++)
        {
            yield return null;
        }

        if (!lbHeld || !lbInputHeld)
        {
            fFail("yes/no", "the question did not hold the " + (!lbHeld ? "clock" : "input"));
        }
        else if (lbAnswer != false)
        {
            fFail("yes/no", "the answer no did not arrive (" + (lbAnswer.HasValue ? lbAnswer.Value.ToString() : "none") + ")");
        }
        else if (fClockFree("yes/no"))
        {
            fOk("yes/no", "held the clock" + (mbUw2 ? " and the input" : "") + ", answered no, let go");
        }
    }

    /// <summary>
    /// Looks at the nearest loose item; a question it asks is answered no, and something must have
    /// been said.
    /// </summary>
    IEnumerator fLook()
    {
        UWEntityInfo lOThing = fNearestPickable();
        if (lOThing == null)
        {
            fSkip("look", "nothing to look at on this level");
            yield break;
        }
        string lsName = lOThing.ObjectData != null ? "id 0x" + lOThing.ObjectData.ID.ToString("X") : "?";

        // The look passes when the count of lines said has grown, with any question it asked
        // answered no first.
        long llSaidBefore = mbUw2 ? UWGameScreenUw2.ScrollSaid : UWScene.Interaction.ActiveStringsSaid;
        if (mbUw2)
        {
            UWWorldViewUw2.Current.LookAtThing(lOThing);
        }
        else
        {
            UWScene.Interaction.LookAtTarget(lOThing, null);
        }

        yield return new WaitForSecondsRealtime(0.5f);
        bool lbAsked = mbUw2 ? UWGameScreenUw2.IsAskingYesNo : UWScene.Interaction.IsAskingYesNo;
        if (lbAsked)
        {
            if (mbUw2)
            {
                UWGameScreenUw2.Current.ModernAnswerYesNo(false);
            }
            else
            {
                UWScene.Interaction.AnswerYesNo(false);
            }
            yield return new WaitForSecondsRealtime(0.3f);
        }

        long llSaidAfter = mbUw2 ? UWGameScreenUw2.ScrollSaid : UWScene.Interaction.ActiveStringsSaid;
        if (llSaidAfter <= llSaidBefore)
        {
            fFail("look", lsName + ": nothing was said");
        }
        else if (fClockFree("look"))
        {
            fOk("look", lsName + ", " + (llSaidAfter - llSaidBefore) + " line(s) said");
        }
    }

    /// <summary>
    /// Asks the count for a stack and answers one; the prompt must hold the clock (and in UW2 the
    /// input too), and in UW1 the one taken goes into the pack.
    /// </summary>
    IEnumerator fCount()
    {
        // The run has nobody to type, so the answer goes through the script call.
        int liTaken = -1;
        string lsHold;
        string lsWhat;
        if (mbUw2)
        {
            // UW2 looks in the pack first, then among the level's things, taking the first stack
            // of more than one. UW1 takes the nearest floor stack of at least two that can be
            // picked up.
            UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
            UWObject lOStack = null;
            if (lOScreen != null && lOScreen.Inventory != null)
            {
                foreach (UWObject lOEntry in lOScreen.Inventory.EnumerateAll())
                {
                    if (lOEntry != null && UWStackRules.IsStack(lOEntry) && UWStackRules.Count(lOEntry) > 1)
                    {
                        lOStack = lOEntry;
                        break;
                    }
                }
            }
            if (lOStack == null)
            {
                foreach (UWEntityInfo lOInfo in UWScene.LevelLoader.GetWorldEntities())
                {
                    if (lOInfo != null && lOInfo.ObjectData != null && UWStackRules.IsStack(lOInfo.ObjectData))
                    {
                        if (UWStackRules.Count(lOInfo.ObjectData) > 1)
                        {
                            lOStack = lOInfo.ObjectData;
                            break;
                        }
                    }
                }
            }
            if (lOStack == null)
            {
                fSkip("count", "no stack in the pack or on this level");
                yield break;
            }
            if (!lOScreen.AskCount(lOStack, c => liTaken = c))
            {
                fFail("count", "the prompt was refused");
                yield break;
            }
            lsHold = "uw2 count";
            lsWhat = "id 0x" + lOStack.ID.ToString("X") + " x" + UWStackRules.Count(lOStack);
        }
        else
        {
            UWEntityInfo lOBest = null;
            float lfBest = float.MaxValue;
            foreach (UWEntityInfo lInfo in UWScene.LevelLoader.GetWorldEntities())
            {
                if (lInfo == null || !lInfo.CanBePickedUp || lInfo.ObjectData == null || !UWStackRules.IsStack(lInfo.ObjectData) || UWStackRules.Count(lInfo.ObjectData) < 2)
                {
                    continue;
                }
                float lf = Vector3.Distance(Camera.main.transform.position, lInfo.transform.position);
                if (lf < lfBest)
                {
                    lfBest = lf;
                    lOBest = lInfo;
                }
            }
            if (lOBest == null)
            {
                fSkip("count", "no stack on this level");
                yield break;
            }
            lsWhat = "id 0x" + lOBest.ObjectData.ID.ToString("X") + " x" + UWStackRules.Count(lOBest.ObjectData);
            // The refusal text is read before the drag is tried. When it is null, the message says
            // the drag began without asking.
            string lsDrag = UWScene.ItemDrag != null ? UWScene.ItemDrag.WorldDragRefusal() : "no item drag";
            if (UWScene.ItemDrag == null || !UWScene.ItemDrag.TryBeginWorldDrag(lOBest) || !UWScene.ItemDrag.IsAskingCount)
            {
                fFail("count", lsWhat + ": the prompt did not come (" + (lsDrag ?? "the drag began without asking") + ")");
                yield break;
            }
            lsHold = "prompt";
        }

        for (int liFrame = 0; liFrame < 3; liFrame++)
        {
            yield return null;
        }
        bool lbHeld = UWGameClock.IsHeldBy(lsHold);
        bool lbInputHeld = !mbUw2 || (UWControlScheme.Shared != null && UWControlScheme.Shared.IsInputHeld);
        if (mbUw2)
        {
            // The answer one goes in as if it were typed.
            UWGameScreenUw2.Current.ScriptCountAnswer(1);
        }
        else
        {
            UWScene.ItemDrag.ScriptCountAnswer(1);
        }
        for (int liFrame = 0; liFrame < 4; liFrame++)
        {
            yield return null;
        }
        string lsLost = "";
        if (!mbUw2)
        {
            UWInventory lOPack = UWScene.Inventory;
            // In UW1 the one taken sits on the pointer; its count is read there and it goes into
            // the pack, so the pointer is empty again. Nothing on the pointer gives -1.
            UWObject lOTaken = lOPack != null ? lOPack.TakeCursorItem() : null;
            liTaken = lOTaken != null ? UWStackRules.CountAtLeastOne(lOTaken) : -1;
            if (lOTaken != null && !lOPack.TryStoreAnywhere(lOTaken))
            {
                lsLost = ", but the one taken could not go into the pack";
            }
        }

        if (!lbHeld || !lbInputHeld)
        {
            fFail("count", lsWhat + ": the prompt did not hold the " + (!lbHeld ? "clock" : "input"));
        }
        else if (liTaken != 1)
        {
            fFail("count", lsWhat + ": answered one, taken " + liTaken);
        }
        else if (lsLost.Length > 0)
        {
            fFail("count", lsWhat + lsLost);
        }
        else if (fClockFree("count"))
        {
            fOk("count", lsWhat + ", held the clock" + (mbUw2 ? " and the input" : "")
                + ", one taken" + (mbUw2 ? "" : " into the pack"));
        }
    }

    /// <summary>
    /// The save-game name line: it starts with the name the slot was saved under, takes the
    /// letters typed, and an abort leaves it unsaved. Opened through the options screen.
    /// </summary>
    IEnumerator fSaveName()
    {
        const int liSlot = 4;       // a scratch slot of this run's, left as it was found
        string lsFirst;
        string lsTyped;
        bool lbTyping;
        bool lbInOptions;
        if (mbUw2)
        {
            UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
            lOScreen.OpenOptions();
            yield return new WaitForSecondsRealtime(0.3f);
            lOScreen.BeginSaveName(liSlot);
            yield return null;
            // The line must start non-empty, so a slot without a name fails. Both games must end
            // with "Sm"; in UW2 the typed backslash must be refused.
            lsFirst = lOScreen.SaveNameText;
            lOScreen.TypeSaveName('S');
            lOScreen.TypeSaveName('m');
            lOScreen.TypeSaveName('\\');
            lsTyped = lOScreen.SaveNameText;
            // After the abort, both the typing and the options must be over.
            lOScreen.AbortSaveName();
            yield return new WaitForSecondsRealtime(0.5f);
            lbTyping = lOScreen.IsTypingSaveName;
            lbInOptions = UWGameScreenUw2.IsOptionsOpen;
        }
        else
        {
            UWHudOptions lOOptions = UWScene.GameUi.Options;
            lOOptions.OpenByKey();
            yield return new WaitForSecondsRealtime(0.3f);
            lOOptions.BeginSaveName(liSlot);
            yield return null;
            lsFirst = lOOptions.SaveNameText;
            lOOptions.TypeSaveName('S');
            lOOptions.TypeSaveName('m');
            lsTyped = lOOptions.SaveNameText;
            lOOptions.AbortSaveName();
            yield return new WaitForSecondsRealtime(0.5f);
            lbTyping = lOOptions.IsTypingSaveName;
            lbInOptions = lOOptions.IsOpen;
        }

        if (string.IsNullOrEmpty(lsFirst))
        {
            fFail("save name", "the line did not start with the slot's name");
        }
        else if (lsTyped != "Sm")
        {
            fFail("save name", "typed S, m" + (mbUw2 ? " and a backslash" : "") + ", the line is \"" + lsTyped + "\"");
        }
        else if (lbTyping || lbInOptions)
        {
            fFail("save name", "after the abort still " + (lbTyping ? "typing" : "in the options"));
        }
        else if (fClockFree("save name"))
        {
            fOk("save name", "slot " + liSlot + " \"" + lsFirst + "\" replaced by \"Sm\"" + (mbUw2 ? " (backslash refused)" : "") + ", aborted, nothing saved");
        }
    }

    /// <summary>Uses a plain door twice: it must open, and then shut again.</summary>
    IEnumerator fDoor()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        if (lOLoader == null || lOLoader.CurrentLevel == null)
        {
            fFail("door", "no level");
            yield break;
        }

        // The nearest free plain door on this level; without one, up to four other levels whose
        // data hold one are travelled to.
        yield return new WaitForSecondsRealtime(1.0f);
        UWTilePos loDoorTile;
        UWTilePos loStand;
        if (!fChooseDoor(out loDoorTile, out loStand))
        {
            // fDataDoor reads a level's data rather than the built world, so a level can be judged
            // before travelling. After arriving, fChooseDoor must still find the door in the
            // world.
            int liLevels = lOLoader.UWDataImporter.Levels.Count;
            bool lbFound = false;
            int liTravels = 0;
            for (int liStep = 1; liStep < liLevels && !lbFound && liTravels < 4; liStep++)
            {
                // Levels after the current one are tried, wrapping round. With 9 levels in the
                // data and the current index 6, UW1 tries 7, skips 8 (only indexes under 8 count
                // for UW1), then 0, 1 and so on. At most four travels are made, and the player
                // stays wherever the last one ended.
                int liLevel = (lOLoader.CurrentLevelIndex + liStep) % liLevels;
                if (!mbUw2 && liLevel >= 8)
                {
                    continue;
                }
                UWLevel lOLevel = lOLoader.UWDataImporter.Levels[liLevel];
                if (lOLevel == null || !fDataDoor(lOLevel, out UWTilePos loData))
                {
                    continue;
                }
                fTravel(liLevel, loData.X, loData.Y);
                liTravels++;
                yield return new WaitForSecondsRealtime(2.0f);
                lbFound = fChooseDoor(out loDoorTile, out loStand);
            }
            if (!lbFound)
            {
                fSkip("door", "no free plain door with an open tile beside it");
                yield break;
            }
            yield return new WaitForSecondsRealtime(1.0f);
        }
        if (mbUw2)
        {
            // The player is put on the open tile beside the door before using it.
            lOLoader.Uw2Teleport(new UWTeleportUw2.Target { Level = 0, TileX = loStand.X, TileY = loStand.Y }, false);
        }
        else
        {
            lOLoader.TravelTo(lOLoader.CurrentLevelIndex, loStand.X, loStand.Y);
        }
        yield return new WaitForSecondsRealtime(1.5f);

        UWDoor lOTarget = null;
        // The door is found again by its tile; with more than one in the tile, the last one wins.
        foreach (UWDoor lOCandidate in UWDoor.All)
        {
            if (lOCandidate != null && lOLoader.WorldPositionToTile(lOCandidate.Centre).X == loDoorTile.X
                && lOLoader.WorldPositionToTile(lOCandidate.Centre).Y == loDoorTile.Y)
            {
                lOTarget = lOCandidate;
            }
        }
        string lsWhere = "door at level " + (lOLoader.CurrentLevelIndex + 1) + ", "
                         + loDoorTile.X + "/" + loDoorTile.Y + " from " + loStand.X + "/" + loStand.Y;
        if (lOTarget == null)
        {
            fFail("door", lsWhere + ": not found again after the move");
            yield break;
        }

        long llSaidBefore = fSaidCount();
        fUseDoor(lOTarget);
        yield return new WaitForSecondsRealtime(2.5f);
        // Open means not closed and not moving; shut, later, means closed and not moving.
        bool lbOpened = !lOTarget.IsClosed && !lOTarget.IsMoving;
        string lsSaid = fSaidCount() > llSaidBefore ? fLastSaid() : "nothing said";

        llSaidBefore = fSaidCount();
        fUseDoor(lOTarget);
        yield return new WaitForSecondsRealtime(2.5f);
        bool lbShut = lOTarget.IsClosed && !lOTarget.IsMoving;
        string lsSaidShut = fSaidCount() > llSaidBefore ? fLastSaid() : "nothing said";

        // A door that opened but did not shut: in UW2 it is toggled once more from the open tile
        // beyond the standing place.
        string lsStepBack = "";
        // Tried only when the door is not already heading shut.
        if (lbOpened && !lbShut && !lOTarget.IsHeadingClosed)
        {
            // The tile beyond the standing place, away from the door: standing at 10/21 beside a
            // door at 10/20 gives 10/22.
            UWTilePos loBack = new UWTilePos(loStand.X + (loStand.X - loDoorTile.X), loStand.Y + (loStand.Y - loDoorTile.Y));
            UWTile loTile = lOLoader.CurrentLevel.GetTile(loBack.X, loBack.Y);
            if (loTile != null && loTile.TileType == UWTile.TileTypeEnum.Open)
            {
                if (mbUw2)
                {
                    lOLoader.Uw2Teleport(new UWTeleportUw2.Target { Level = 0, TileX = loBack.X, TileY = loBack.Y }, false);
                }
                yield return new WaitForSecondsRealtime(1.0f);
                if (mbUw2)
                {
                    lOTarget.Toggle(UWTrapRules.Setter.Use);
                    yield return new WaitForSecondsRealtime(2.5f);
                    lbShut = lOTarget.IsClosed && !lOTarget.IsMoving;
                    lsStepBack = lbShut ? "; from beside it sent back open as in the original, toggled from "
                                          + loBack.X + "/" + loBack.Y + " it shut"
                                        : "; toggled from " + loBack.X + "/" + loBack.Y + " it did not shut either";
                }
            }
        }

        if (!lbOpened)
        {
            fFail("door", lsWhere + ": did not open (moving " + lOTarget.IsMoving + ", closed " + lOTarget.IsClosed + "; \"" + lsSaid + "\")");
        }
        else if (!lbShut)
        {
            fFail("door", lsWhere + ": opened, but did not shut again (moving " + lOTarget.IsMoving + ", heading closed " + lOTarget.IsHeadingClosed + "; \"" + lsSaidShut + "\")" + lsStepBack);
        }
        else if (fClockFree("door"))
        {
            fOk("door", lsWhere + " opened and shut" + lsStepBack);
        }
    }

    /// <summary>
    /// The nearest closed, unlocked, unspiked plain door on this level with an open tile beside
    /// it; false when there is none.
    /// </summary>
    bool fChooseDoor(out UWTilePos pODoorTile, out UWTilePos pOStand)
    {
        UWLevelLoader lLoader = UWScene.LevelLoader;
        UWLevel lLevel = lLoader.CurrentLevel;
        float lfBest = float.MaxValue;
        pODoorTile = new UWTilePos(0, 0);
        pOStand = new UWTilePos(0, 0);
        foreach (UWDoor lOCandidate in UWDoor.All)
        {
            if (lOCandidate == null || lOCandidate.Data == null || !fIsPlainDoor(lOCandidate.Data.ID)
                || !lOCandidate.IsClosed || lOCandidate.IsMoving || lOCandidate.IsLocked || lOCandidate.IsSpiked)
            {
                continue;
            }
            UWTilePos loTile = lLoader.WorldPositionToTile(lOCandidate.Centre);
            if (!fOpenNeighbour(lLevel, loTile, lOCandidate.Data, out UWTilePos loTry))
            {
                continue;
            }
            float lf = Vector3.Distance(Camera.main.transform.position, lOCandidate.Centre);
            if (lf < lfBest)
            {
                lfBest = lf;
                pODoorTile = loTile;
                pOStand = loTry;
            }
        }
        // False when no door qualified; the out tiles are then 0/0.
        return lfBest < float.MaxValue;
    }

    /// <summary>
    /// A plain door in a level's data standing beside an open tile; for choosing a level to
    /// travel to.
    /// </summary>
    static bool fDataDoor(UWLevel pOLevel, out UWTilePos pOStand)
    {
        pOStand = new UWTilePos(0, 0);
        if (pOLevel.TileData == null)
        {
            return false;
        }
        foreach (UWTile lOTile in pOLevel.TileData)
        {
            if (lOTile == null || lOTile.ObjectsInTile == null)
            {
                continue;
            }
            foreach (UWObject lOObject in lOTile.ObjectsInTile)
            {
                if (lOObject == null || !fIsPlainDoor(lOObject.ID))
                {
                    continue;
                }
                // pOStand is written by each try; true comes back with the tile beside the first
                // door, in data order, that has an open side.
                if (fOpenNeighbour(pOLevel, new UWTilePos(lOObject.TileX, lOObject.TileY), lOObject, out pOStand))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>The plain doors: ids 320 to 325.</summary>
    static bool fIsPlainDoor(int piId)
    {
        return piId >= 320 && piId <= 325;
    }

    /// <summary>Lines said so far, whichever game is running.</summary>
    long fSaidCount()
    {
        return mbUw2 ? UWGameScreenUw2.ScrollSaid : UWScene.Interaction.ActiveStringsSaid;
    }

    string fLastSaid()
    {
        IReadOnlyList<string> lOLines = mbUw2 ? UWGameScreenUw2.SaidLines : (IReadOnlyList<string>)UWScene.Interaction.ActiveStrings;
        return lOLines != null && lOLines.Count > 0 ? lOLines[lOLines.Count - 1] : "";
    }

    void fUseDoor(UWDoor pODoor)
    {
        if (mbUw2)
        {
            UWWorldViewUw2.Current.UseDoor(pODoor);
        }
        else
        {
            UWScene.Interaction.UseTarget(pODoor.GetComponentInParent<UWEntityInfo>());
        }
    }

    /// <summary>
    /// The open tile beside the door (the four-neighbourhood) nearest the door's spot in its tile.
    /// </summary>
    static bool fOpenNeighbour(UWLevel pOLevel, UWTilePos pOTile, UWObject pODoor, out UWTilePos pONeighbour)
    {
        int[] laOffsetX = { 0, 0, 1, -1 };
        int[] laOffsetY = { 1, -1, 0, 0 };
        // XPos and YPos are taken as eighths of the tile, and the door is put at the middle of its
        // eighth; without a door object 3 is used. Example: tile 10/20 with XPos 7 and YPos 3 puts
        // the door at 10.9375/20.4375. The +X neighbour's centre 11.5/20.5 is then 0.3203 away
        // squared, and the +Y one's 10.5/21.5 is 1.3203, so the +X tile is chosen.
        float lfDoorX = pOTile.X + ((pODoor != null ? pODoor.XPos : 3) + 0.5f) / 8.0f;
        float lfDoorY = pOTile.Y + ((pODoor != null ? pODoor.YPos : 3) + 0.5f) / 8.0f;
        float lfBest = float.MaxValue;
        pONeighbour = pOTile;
        for (int liSide = 0; liSide < 4; liSide++)
        {
            int liX = pOTile.X + laOffsetX[liSide];
            int liY = pOTile.Y + laOffsetY[liSide];
            // Tiles lie from 0 to 63 on both axes; sides outside are skipped.
            if (liX < 0 || liY < 0 || liX >= 64 || liY >= 64)
            {
                continue;
            }
            UWTile lOTile = pOLevel.GetTile(liX, liY);
            if (lOTile == null || lOTile.TileType != UWTile.TileTypeEnum.Open)
            {
                continue;
            }
            // Squared distances are enough for finding the nearest. On a tie, the side found first
            // in the order +Y, -Y, +X, -X keeps it.
            float lfDist = (liX + 0.5f - lfDoorX) * (liX + 0.5f - lfDoorX) + (liY + 0.5f - lfDoorY) * (liY + 0.5f - lfDoorY);
            if (lfDist < lfBest)
            {
                lfBest = lfDist;
                pONeighbour = new UWTilePos(liX, liY);
            }
        }
        // With no open side this is false, and the out tile is the door's own.
        return lfBest < float.MaxValue;
    }

    /// <summary>
    /// The map opens and closes again; in UW2 only when a map is carried.
    /// </summary>
    IEnumerator fMap()
    {
        if (mbUw2)
        {
            UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
            if (lOScreen == null || !lOScreen.ModernCarriesMap)
            {
                fSkip("map", "no map carried");
                yield break;
            }
            // The open counts only when the call reports success and the map screen also says it
            // is open.
            bool lbOpened = lOScreen.ModernOpenMap();
            yield return new WaitForSecondsRealtime(0.5f);
            yield return fShot("map");
            bool lbShown = UWMapScreenUw2.IsOpen;
            // The map screen is looked for as a component on the game screen's object.
            UWMapScreenUw2 lOMap = lOScreen.GetComponent<UWMapScreenUw2>();
            if (lOMap != null)
            {
                lOMap.Close();
            }
            yield return new WaitForSecondsRealtime(0.5f);
            if (!lbOpened || !lbShown)
            {
                fFail("map", "did not open");
            }
            else if (UWMapScreenUw2.IsOpen)
            {
                fFail("map", "did not close");
            }
            else if (fClockFree("map"))
            {
                fOk("map", "opened and closed");
            }
            yield break;
        }
        UWHudMap lOHudMap = UWScene.GameUi != null ? UWScene.GameUi.Map : null;
        if (lOHudMap == null)
        {
            fFail("map", "no classic map");
            yield break;
        }
        // The UW1 map is shown for the current level.
        bool lbFirstShown = lOHudMap.ShowMap(UWScene.LevelLoader.CurrentLevelIndex);

        yield return new WaitForSecondsRealtime(0.5f);
        yield return fShot("map");
        bool lbVisible = lOHudMap.IsMapVisible;
        lOHudMap.HideMap();

        yield return new WaitForSecondsRealtime(0.5f);
        if (!lbFirstShown || !lbVisible)
        {
            fFail("map", "did not open");
        }
        else if (lOHudMap.IsMapVisible)
        {
            fFail("map", "did not close");
        }
        else if (fClockFree("map"))
        {
            fOk("map", "opened and closed");
        }
    }

    /// <summary>The options screen opens and closes again.</summary>
    IEnumerator fOptions()
    {
        if (mbUw2)
        {
            UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
            lOScreen.OpenOptions();
            yield return new WaitForSecondsRealtime(0.5f);
            bool lbOpen = UWGameScreenUw2.IsOptionsOpen;
            lOScreen.CloseOptions();
            yield return new WaitForSecondsRealtime(0.5f);
            if (!lbOpen)
            {
                fFail("options", "did not open");
            }
            else if (UWGameScreenUw2.IsOptionsOpen)
            {
                fFail("options", "did not close");
            }
            else if (fClockFree("options"))
            {
                fOk("options", "opened and closed");
            }
            yield break;
        }
        UWHudOptions lOOptions = UWScene.GameUi.Options;
        lOOptions.OpenByKey();
        yield return new WaitForSecondsRealtime(0.5f);
        bool lbOpenClassic = lOOptions.IsOpen;
        // The UW1 options are closed through CloseForSchemeChange.
        lOOptions.CloseForSchemeChange();
        yield return new WaitForSecondsRealtime(0.5f);
        if (!lbOpenClassic)
        {
            fFail("options", "did not open");
        }
        else if (lOOptions.IsOpen)
        {
            fFail("options", "did not close");
        }
        else if (fClockFree("options"))
        {
            fOk("options", "opened and closed");
        }
    }

    /// <summary>The help window opens from the panel and closes again.</summary>
    IEnumerator fHelp()
    {
        UWHelpWindow lHelp = UWScene.GameUi != null
            ? UWScene.GameUi.GetComponent<UWHelpWindow>() : null;
        if (lHelp == null)
        {
            fFail("help", "no help window");
            yield break;
        }

        lHelp.SetOpenFromPanel(true);
        yield return new WaitForSecondsRealtime(1.0f);
        bool lbOpen = UWHelpLayout.IsOpen;
        lHelp.SetOpenFromPanel(false);
        yield return new WaitForSecondsRealtime(1.0f);

        if (!lbOpen)
        {
            fFail("help", "did not open");
        }
        else if (UWHelpLayout.IsOpen)
        {
            fFail("help", "did not close");
        }
        else if (fClockFree("help"))
        {
            fOk("help", "opened and closed");
        }
    }

    /// <summary>
    /// Switches to the modern interface, takes a turn in it, and tries the classic preset of the
    /// modern layout; the preset before is put back.
    /// </summary>
    IEnumerator fModern()
    {
        UWControlScheme.Shared.Choose(UWControlScheme.SchemeEnum.Modern);
        yield return new WaitForSecondsRealtime(1.5f);
        if (!UWControlScheme.IsModern)
        {
            fFail("modern", "the scheme did not switch");
            yield break;
        }

        // An easy turn must still be taken under the modern scheme.
        UWPlayerMovement lMovement = UWScene.Player ? UWScene.Player.GetComponent<UWPlayerMovement>() : null;
        float lfUntil = Time.realtimeSinceStartup + 2.0f;
        bool lbStepped = false;
        // The assignment in the condition keeps the result of the last try. With no movement
        // component it stays false, and the step fails.
        while (lMovement != null && !(lbStepped = lMovement.TryEasyMovement(-1))
               && Time.realtimeSinceStartup < lfUntil)
        {
            yield return null;
        }
        yield return new WaitForSecondsRealtime(0.5f);
        yield return fShot("modern");
        if (lbStepped && fClockFree("modern"))
        {
            fOk("modern", "switched, a turn taken");
        }
        else if (!lbStepped)
        {
            fFail("modern", "no easy turn was taken");
        }

        // The classic preset of the modern layout.
        int liPresetBefore = UWUserSettings.InterfacePreset;
        UWModernLayout.ChoosePreset(UWModernLayout.PresetEnum.Classic);
        yield return new WaitForSecondsRealtime(1.0f);
        // A preset that is not active in this game is skipped, not failed.
        if (!UWModernClassicFrame.IsActive)
        {
            fSkip("classic wide", "the preset is not active in this game");
        }
        else
        {
            // The frame's panel is turned to the statistics and back to the inventory.
            yield return fShot("classicwide");
            UWModernClassicFrame.TurnTo(UWModernClassicFrame.PageEnum.Stats);
            yield return fWaitForPanel(() => UWModernClassicFrame.IsTurning);
            UWModernClassicFrame.PageEnum leFirst = UWModernClassicFrame.Page;
            UWModernClassicFrame.TurnTo(UWModernClassicFrame.PageEnum.Inventory);
            yield return fWaitForPanel(() => UWModernClassicFrame.IsTurning);
            if (leFirst != UWModernClassicFrame.PageEnum.Stats || UWModernClassicFrame.Page != UWModernClassicFrame.PageEnum.Inventory)
            {
                fFail("classic wide", "turned to " + leFirst + " and back to " + UWModernClassicFrame.Page);
            }
            else if (fClockFree("classic wide"))
            {
                fOk("classic wide", "the frame's panel to the statistics and back");
            }
        }
        // A stored preset outside 0 to 3 is put back as preset 0.
        UWModernLayout.ChoosePreset((UWModernLayout.PresetEnum)(liPresetBefore >= 0 && liPresetBefore <= 3 ? liPresetBefore : 0));
        yield return new WaitForSecondsRealtime(0.5f);
    }

    /// <summary>
    /// Travels to the next level (the one before when there is no next) and back to where the run
    /// started.
    /// </summary>
    IEnumerator fLevelChange(int piStartLevel, UWTilePos pOStart)
    {
        UWLevelLoader lLoader = UWScene.LevelLoader;
        // UW2 is taken to have 80 levels.
        int liLevelCount = mbUw2 ? 80 : UWLevArkFile.Uw1.LevelCount;
        // The next level by index, unless there is none (for UW1 also none at index 8 or past it);
        // then the one before. UW1 starting on index 7 goes to 6.
        int liNext = piStartLevel + 1 < liLevelCount && (mbUw2 || piStartLevel + 1 < 8) ? piStartLevel + 1 : piStartLevel - 1;

        // Holds left from the earlier steps are let go before travelling.
        UWGameClock.ReleaseAll();
        yield return new WaitForSecondsRealtime(1.0f);
        // Only the level reached is checked, not the tile 32/32.
        fTravel(liNext, 32, 32);
        yield return new WaitForSecondsRealtime(2.0f);
        int liThere = lLoader.CurrentLevelIndex;

        fTravel(piStartLevel, pOStart.X, pOStart.Y);
        yield return new WaitForSecondsRealtime(2.0f);

        if (liThere == liNext && lLoader.CurrentLevelIndex == piStartLevel)
        {
            fOk("level change", "to level " + (liNext + 1) + " and back to " + (piStartLevel + 1));
        }
        else
        {
            fFail("level change", "wanted " + (liNext + 1) + " and back to " + (piStartLevel + 1)
                + ", was on " + (liThere + 1) + " and then " + (lLoader.CurrentLevelIndex + 1));
        }
    }

    void fTravel(int piLevel, int piTileX, int piTileY)
    {
        UWLevelLoader lLoader = UWScene.LevelLoader;
        if (mbUw2)
        {
            // For UW2 the target's level is the index plus one.
            lLoader.Uw2Teleport(new UWTeleportUw2.Target { Level = piLevel + 1, TileX = piTileX, TileY = piTileY }, false);
        }
        else
        {
            lLoader.TravelTo(piLevel, piTileX, piTileY);
        }
    }

    /// <summary>
    /// Saves the current game into a scratch slot, loads it again, and checks the level and,
    /// roughly, the tile. Saving from the run's own copy keeps the player's save guarded too.
    /// </summary>
    IEnumerator fSaveAndLoad()
    {
        // SAVE2 goes inside the scratch folder, beside the copy of the save.
        string lsSlot = Path.Combine(msRoot, "SAVE2");
        int liLevel = UWScene.LevelLoader.CurrentLevelIndex;
        UWTilePos loTile = fPlayerTile();

        Directory.CreateDirectory(lsSlot);
        // A null text means the save succeeded; any other text is the error, and the load is not
        // tried.
        string lsSaveError = mbUw2 ? UWWorldViewUw2.SaveTo(lsSlot, "smoke") : UWSavegameWriter.SaveTo(lsSlot, "smoke");
        if (lsSaveError != null)
        {
            fFail("save", lsSaveError);
            yield break;
        }
        fOk("save", "into the scratch slot at level " + (liLevel + 1) + ", tile " + loTile.X + "/" + loTile.Y);

        yield return fLoad(lsSlot, 2, "load the save");
        if (!fWorldReady())
        {
            yield break;
        }
        int liLevelAfter = UWScene.LevelLoader.CurrentLevelIndex;
        UWTilePos loTileAfter = fPlayerTile();
        // Within one tile on each axis: saved at 31/40 and loaded at 32/39 still passes.
        if (liLevelAfter == liLevel && Math.Abs(loTileAfter.X - loTile.X) <= 1 && Math.Abs(loTileAfter.Y - loTile.Y) <= 1)
        {
            fOk("save and load", "back at level " + (liLevelAfter + 1) + ", tile " + loTileAfter.X + "/" + loTileAfter.Y);
        }
        else
        {
            fFail("save and load", "saved at level " + (liLevel + 1) + " " + loTile.X + "/" + loTile.Y
                + ", loaded at level " + (liLevelAfter + 1) + " " + loTileAfter.X + "/" + loTileAfter.Y);
        }
    }

    /// <summary>Leaves to the main menu; no running world and no active creature may be left behind.</summary>
    IEnumerator fLeave()
    {
        UWGameStart.LeaveToMainMenu();
        // Waited for the main menu, for at most 15 s.
        float lfUntil = Time.realtimeSinceStartup + 15.0f;
        yield return new WaitForSecondsRealtime(1.0f);
        while (!UWMainMenu.IsOpen && Time.realtimeSinceStartup < lfUntil)
        {
            yield return new WaitForSecondsRealtime(0.25f);
        }
        bool lbMenu = UWMainMenu.IsOpen;
        // The loader must still exist with no world running, and no creature may remain active.
        bool lbWorldGone = UWScene.LevelLoader != null && !UWGameRun.IsWorldRunning;
        int liCritters = UWCritter.Active.Count;

        if (lbMenu && lbWorldGone && liCritters == 0)
        {
            fOk("leave", "the main menu with no world behind it");
        }
        else
        {
            fFail("leave", "menu open " + lbMenu + ", world gone " + lbWorldGone + ", creatures still active " + liCritters);
        }
    }

    static void fCopyFolder(string psFrom, string psTo)
    {
        Directory.CreateDirectory(psTo);
        foreach (string lsFile in Directory.GetFiles(psFrom))
        {
            File.Copy(lsFile, Path.Combine(psTo, Path.GetFileName(lsFile)), true);
        }
    }
}
