using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;
using UWEngine;

/// <summary>
/// Renders the classic UW2 game screen: the 320 by 200 screen picture with its view window,
/// scroll, compass, character panel and options.
/// </summary>
public sealed partial class UWGameScreenUw2 : MonoBehaviour
{
    /// <summary> Count of the lines said to the scroll. </summary>
    private static long mlScrollSaid;

    /// <summary> Count of the times the scroll has been wiped. </summary>
    private static long mlScrollCleared;

    /// <summary> The number of lines the scroll keeps. </summary>
    public const int KeptMessages = 8;

    /// <summary> The loader that owns the extracted `.DAT` contents; it is the only thing handed to an attached screen. </summary>
    private DataImport mOData;
    /// <summary> The main camera the window is displayed through. </summary>
    private Camera mOCamera;
    /// <summary> Modern main camera's own field of view, while the canvas owns it. </summary>
    private float mfModernFov;

    /// <summary> Top-level canvas holding both views; the inactive one is switched off. </summary>
    private GameObject mOCanvasRoot;

    /// <summary> The 320 by 200 region everything of the screen lives inside. </summary>
    private RectTransform mOFrame;

    /// <summary>
    /// The four opaque bars that fill everything outside the 320 by 200 screen: the top and bottom
    /// run the whole width, the two sides run between them.
    /// </summary>
    private RectTransform mOLeftBar;
    private RectTransform mORightBar;
    private RectTransform mOTopBar;
    private RectTransform mOBottomBar;

    /// <summary> Whether the classic screen is shown. </summary>
    private bool mbShown;

    /// <summary> The scroll's text. </summary>
    private RawImage mOLogText;
    /// <summary> Left and right edges of the scroll, retinted. </summary>
    private Image mOEdgeLeft;
    private Image mOEdgeRight;
    private Sprite[] mOEdges;
    /// <summary> Retint colours, kept as Color32 so a switch never creates one. </summary>
    private Color32[] myLogColours;
    /// <summary> The top-left compass (dial and needle). </summary>
    private Image mOCompassFace;
    private Image mOCompassNeedle;
    /// <summary> The compass groups, named by CompassGroup in their file order. </summary>
    private Sprite[] mOCompassPictures;
    /// <summary> The lower-left Lit icon, shown for Light, Lantern and Torch. </summary>
    private Image mOIconLit;
    private Sprite[] mOLitIcons;
    private UWPlayerFile mOShownPlayer;
    private bool mbCharacterShown;
    /// <summary> The Avatar panel background, centred under the interface. </summary>
    private Image mOPanel;
    private Image mOBody;
    /// <summary> Paper doll slots that are drawn, clothing under armour under weapons. </summary>
    private Image[] mODisplays;
    /// <summary> The count shown on each slot. </summary>
    private RawImage[] mOCounts;
    private RawImage mOWeight;
    /// <summary> The flasks' empty backgrounds and their slice images. </summary>
    private Image[] mOFlaskEmpty;
    private Image[][] mOFlaskSlices;
    private UWInventoryModel mOInventory;
    /// <summary> The inventory page's backpack images and their arrows. </summary>
    private Image mOBagBack;
    private Image mOOpenBag;
    private Image mOUpArrow;
    private Image mODownArrow;
    /// <summary> The inventory press in progress: whether there is one, what it hit, which button, and where. </summary>
    private bool mbInventoryPress;
    private int miInventoryPressHit;
    private bool mbInventoryPressRight;
    private Vector2 mOInventoryPressAt;
    /// <summary> The shown player's records, held until the game saves them into `PLAYER.DAT`. </summary>
    private List<UWObject> mOWorkspaceRecords;
    /// <summary> Something about an item changed since the last refresh. </summary>
    private bool mbInventoryDirty;
    /// <summary> The picture of the object the cursor carries. </summary>
    private Texture2D mOCursorObject;
    /// <summary> The panel pages the chain turns between. </summary>
    private RectTransform mOInventoryPage;
    private RectTransform mOStatisticsPage;

    /// <summary> The runes page and its rune, shelf and spell images. </summary>
    private RectTransform mORunesPage;
    private Image[] mORuneImages;
    private Image[] mOShelfImages;
    private Image[] mOSpellImages;
    private int miShelfCount;
    /// <summary> The chain that turns the panel pages, and the turn in progress. </summary>
    private Image mOChain;
    private UWPanelTurn.SideEnum meSlideFrom;
    private float mfSlideTime;
    private RawImage mOStatName;
    private RawImage mOStatClass;
    private RawImage mOStatLevel;
    private RawImage[] mOStatAttributes;
    private RawImage mOStatVitality;
    private RawImage mOStatMana;
    private RawImage mOStatExperience;
    private RawImage[] mOSkillNames;
    private RawImage[] mOSkillValues;
    private int miSkillTop;
    /// <summary> The weapon in the view window, masked to it. </summary>
    private Image mOWeapon;
    /// <summary> The attack power gem. </summary>
    private Image mOPowerGem;
    private Image mOEyes;
    /// <summary>
    /// The eyes decoration's resting picture, and the set, frame, hold and step of its blink,
    /// a quarter of a second a frame.
    /// </summary>
    private Sprite msEyesRest;
    private int miEyesSet;
    private int miEyesFrame;
    private int miEyesHold;
    private float mfEyesStep;

    /// <summary> The eyes set of the foe shown last, for the modern panel. </summary>
    private int miFoeSet;
    /// <summary> The shown foe's name; null when none was given. </summary>
    private string msFoeName;

    /// <summary> The weapon's state in the view window. </summary>
    private WeaponStateEnum meWeapon;
    /// <summary> The frame on screen for the weapon's animation. </summary>
    private int miWeaponFrame;
    private float mfWeaponTime;
    /// <summary> True while the animation's left-handed column is what it runs. </summary>
    private bool mbWeaponLefty;

    private Texture2D[] mOCursors;
    private Texture2D[] mOScaledCursors;
    private int miCursorScale;
    /// <summary> The cursor currently shown on the screen. </summary>
    private UWCursors.CursorEnum meCursor;

    /// <summary> The view area the cursor moves over, in screen pixels. </summary>
    public const int CursorAreaWidth = 208;
    public const int CursorAreaHeight = 128;
    private int miPower;
    /// <summary> When the attack gauge last reached the top. </summary>
    private float mfPowerFullSince;
    /// <summary> The landing kick added to the leaned hand, then removed as it settles. </summary>
    private UWWeaponSway mOWeaponSway;

    /// <summary> The imported sprite of the hand's current pose, or null when none exists and the art stands. </summary>
    private Sprite mOModernWeapon;
    private float mfModernWeaponX;
    private int miModernWeaponY;
    /// <summary> Whether the player has cast since the rune slot was last shown. </summary>
    private static bool msbCastSinceRune;
    /// <summary> The clear pointer's texture. </summary>
    private Texture2D mOClearPointer;
    private const int ClearPointerSize = 16;

    /// <summary> Head slot of the serialised paper doll. </summary>
    private const int HeadSlot = 0;
    /// <summary> Runs while the player has been asked a question, keeping the body still until it is answered. </summary>
    internal const string YesNoHoldName = "uw2 yes/no"; private UWCountAskUw2 mOCountAsk;
    private bool mbCountLine;
    private const string YesNoHold = YesNoHoldName;
    private UWYesNoPrompt mOYesNo;
    /// <summary> Whether the question's line is already on the scroll, so the next one types over it. </summary>
    private bool mbYesNoLine;
    /// <summary> The whole text being paged out. </summary>
    private static string msPagedText;
    private const int MoreColourIndex = 18;
    /// <summary> A line to say once the screen is attached. </summary>
    private static string msAfterStart;
    /// <summary> Swallows the release of the press that turned the last page. </summary>
    private static bool msbPageRelease;
    private bool mbPagingHeld;
    private bool mbSwingHeld;
    private bool mbSwingBack;
    private int miSwingRow;

    /// <summary> Holds input while the options take typing. </summary>
    private const string OptionsInputHold = "uw2 options";
    /// <summary> Holds while the options panel is open. </summary>
    private const string OptionsModalHold = "uw2 options panel";
    /// <summary> Whether the options panel is open. </summary>
    private bool mbOptionsOpen;
    /// <summary> The options panel and its pieces. </summary>
    private RectTransform mOOptionsGroup;
    private Image mOOptionsBase;
    private Image mOOptionsTitle;
    private Image mOOptionsMessage;
    private Image mOOptionsLit;
    private Image mOCommandBar;
    private Sprite mOBarPlain;
    private Sprite mOBarOpen;
    /// <summary> The press held on the options panel. </summary>
    private bool mbOptionsPress;
    private int miOptionsPressOld;
    private int miOptionsPressAt;
    private int miTypingSlot;
    private float mfTypingStart;
    private UWTextEntry mOTypedEntry;

    private UWMapScreenUw2 mOMap;
    private bool mbMapHeld;
    private UWConversationScreenUw2 mOConversation;
    private bool mbConversationHeld;
    private bool mbModal;
    private UWModernSessionUw2 mOModernSession;
    private bool mbSkillScrollHeld;
    private float mfSkillScrollTime;
    private Image mOScreenImage;
    private Sprite mOScreenSprite;
    private Texture2D mOWideScreen;
    private int miScreenExtra;
    private RawImage mOMoreText;

    /// <summary> Outcome codes of a save or restore. </summary>
    public const int OutcomeNoSave = 1;
    public const int OutcomeRestored = 2;
    public const int OutcomeSaveFailed = 4;
    public const int OutcomeSaved = 5;
    public const int OutcomeAborted = 6;
    /// <summary> The prefix of the line the player is typing into, escape-coloured 6. </summary>
    public const string TypedLinePrefix = "\\6>";

    /// <summary> The screen attached last, which the rest of the game reads. </summary>
    public static UWGameScreenUw2 Current { get; private set; }

    /// <summary> True while the classic screen is shown. </summary>
    public static bool IsClassicActive => Current != null && Current.mbShown;
    public int CursorAreaX { get; private set; }
    public int CursorAreaY { get; private set; }

    /// <summary> What the player is doing: set by the command icons; entering or leaving Fight tells the music. </summary>
    public static UWGameScreenUw2.CommandEnum Command
    {
        get => meCommand;
        private set
        {
            // The music hears only about crossing into or out of Fight. Setting Fight while
            // already fighting, or None while not fighting, does not call it.
            bool lbWasFighting = meCommand == UWGameScreenUw2.CommandEnum.Fight;
            meCommand = value;
            if (lbWasFighting != (value == UWGameScreenUw2.CommandEnum.Fight))
            {
                // With no music service nothing is told, and the command still changes.
                UWAudioService.MusicUw2?.WeaponDrawn(!lbWasFighting);
            }
        }
    }

    /// <summary> Leaves the fight command, if it is the current one. </summary>
    public static void LeaveFight()
    {
        if (Command == UWGameScreenUw2.CommandEnum.Fight)
        {
            Command = CommandEnum.None;
        }
    }


    /// <summary> Counter of messages the player has seen, and of the times the scroll was wiped. </summary>
    public static long ScrollSaid => mlScrollSaid;

    public static long ScrollCleared => mlScrollCleared;

    /// <summary> Adds a line to the character window's scroll: the one place a message reaches it. </summary>
    public static void Say(string psLine)
    {
        // The conversation screen gets first claim on every line, including null and empty ones.
        // The scroll only sees what it declines.
        if (UWConversationScreenUw2.ShowLook(psLine)) { return; }
        if (string.IsNullOrEmpty(psLine)) { return; }

        // Unscaled time keeps advancing while the time scale is zero.
        msfLastSaid = Time.unscaledTime;
        msMessages.Add(psLine);
        mlScrollSaid++;
        // A plain line resets the page count, so LastPageLines only describes a page that was just
        // shown.
        LastPageLines = 0;

        // Only the newest KeptMessages lines stay. The oldest are dropped first.
        while (msMessages.Count > KeptMessages)
        {
            msMessages.RemoveAt(0);
        }
    }

    /// <summary> How many lines the last page added to the scroll; zero after a plain line. </summary>
    public static int LastPageLines
    {
        get;
        private set;
    }

    /// <summary> The inventory the classic screen draws; null until it is set. </summary>
    public UWInventoryModel Inventory => mOInventory;

    /// <summary> The loaded game data. </summary>
    internal DataImport ModernData => mOData;

    /// <summary> The said lines, in their scroll order. </summary>
    internal static IReadOnlyList<string> SaidLines => msMessages;

    /// <summary> Real time the scroll last changed. </summary>
    internal static float LastSaidAt => msfLastSaid;

    /// <summary> True while the line on screen is the player's. </summary>
    internal bool IsTypingLine => miTypingSlot != 0 || mbCountLine;

    /// <summary> Whether the player is typing a chosen save's name over its line. </summary>
    internal bool IsTypingSaveName => miTypingSlot != 0;
    internal bool IsClassicCovering => IsClassicShown;

    /// <summary> The records the shown player carries, or null if no inventory is set. </summary>
    public List<UWObject> WorkspaceRecords => mOWorkspaceRecords;

    /// <summary> Writes the live inventory into the player record it was built over; null if there is no matching inventory. </summary>
    public string WriteInventoryInto(UWPlayerFile pOFile)
    {
        // Only the exact object the inventory was built over is accepted. Another instance holding
        // the same player yields null.
        if (mOInventory == null || pOFile == null || !ReferenceEquals(pOFile, mOShownPlayer))
        {
            return null;
        }

        if (mOInventory.CursorItem != null)
        {
            // A full pack keeps the object on the pointer rather than losing it.
            if (!mOInventory.DropCursorItemInFirstFreeBackpackSlot())
            {
                Debug.LogWarning("[Session] The object on the pointer is not saved: the pack is full.");
            }
        }

        UWLevel loLevel = UWScene.LevelLoader != null ? UWScene.LevelLoader.CurrentLevel : null;

        return UWInventoryWorkspace.WriteInto(
            pOFile,
            mOInventory.GetSavegameEquipment(),
            mOInventory.Backpack,
            loLevel != null ? loLevel.Masterlist : null,
            mOWorkspaceRecords,
            mOData.CommonObjectProperties != null ? mOInventory.GetCarriedTenthStones(mOData.CommonObjectProperties) : UWPlayerRecordUw2.Weight(pOFile));
    }

    /// <summary>
    /// Shows a foe's eyes on the decoration by the fight buttons: the set, from how far into its
    /// hit points it is now, and a blink.
    /// </summary>
    public void ShowEyes(int piHitPoints, int piTableHitPoints, string psName = null)
    {
        // Integer division turns health into a set of 0 to 2, and a zero table value gives 0. With
        // a table of 30, 10 hit points gives 10 * 3 / 30 = 1, and 30 or more is clamped to 2.
        int liSet = (piTableHitPoints != 0) ? Mathf.Min(piHitPoints * 3 / piTableHitPoints, 2) : 0;
        // This must read the old set before it is overwritten below. If a set is still animating,
        // the blink picks up at frame 2 and the hold restarts, instead of replaying from frame 0.
        if (miEyesSet != 0)
        {
            miEyesFrame = 2;
            miEyesHold = 0;
        }
        else
        {
            miEyesFrame = 0;
        }
        // A healthier foe gets a lower set: full health shows set 1, and near death or a zero
        // table shows set 3. For non-negative hit points the result is never 0, which would mean
        // no set is shown.
        miEyesSet = 3 - liSet;

        // The name is set with the set; it is cleared when none is given.
        miFoeSet = miEyesSet;
        msFoeName = psName;
        mfFoeShownAt = Time.time;
    }

    /// <summary> The modern panel's eyes: the shown foe's set, faded in and out by the settings' times; empty once the fade has ended. </summary>
    public UWModernFoeEyes ModernFoeEyes()
    {
        if (miFoeSet == 0 || mOData == null)
        {
            return default;
        }

        UnderworldRevisited.UWSettings loSettings = UnderworldRevisited.UWSettings.Instance;
        float lfShowSeconds = loSettings != null ? loSettings.EyesSeconds : 4f;
        // The floor keeps the fade divisions finite when the setting is zero.
        float lfFadeSeconds = Mathf.Max(0.0001f, loSettings != null ? loSettings.EyesFadeSeconds : 0.3f);
        // This uses scaled time, the same clock ShowEyes stamped, so a paused game also pauses the
        // fade.
        float lfElapsed = Time.time - mfFoeShownAt;

        if (lfElapsed >= lfShowSeconds + lfFadeSeconds)
        {
            return default;
        }

        // Alpha rises from 0 to 1 over the fade time, holds at 1, then falls after the show time.
        // With 4 s shown and 0.3 s fade, it is 0.5 at 0.15 s and 0.5 again at 4.15 s. From 4.3 s
        // the result is empty.
        float lfAlpha = lfElapsed < lfShowSeconds
            ? Mathf.Clamp01(lfElapsed / lfFadeSeconds)
            : Mathf.Clamp01(1f - (lfElapsed - lfShowSeconds) / lfFadeSeconds);

        // fStepEyes advances the frame after showing it, so frame minus one is the picture on
        // screen now. Once the blink has ended, index 2 is used.
        int liBlink = (miEyesSet != 0) ? Mathf.Clamp(miEyesFrame - 1, 0, UWClassicLayoutUw2.Eyes.Blink.Length - 1) : 2;
        int liPicture = UWClassicLayoutUw2.Eyes.Blink[liBlink] + (miFoeSet - 1) * 3;

        return new UWModernFoeEyes
        {
            IsLit = true,
            Picture = fFoeEyesPicture(liPicture),
            Alpha = lfAlpha,
            Name = msFoeName,
            Group = miFoeSet - 1,
            TopInHead = 4
        };
    }

    /// <summary> Vanilla foe-eyes pictures cut from the art alone, in the art's own colours. </summary>
    private UnityEngine.Texture2D fFoeEyesPicture(int piPicture)
    {
        UWDataImport.Presentation.UWArtStamp loArt = UWVersionedTexture.Colours(0, 0, 0);
        if (mOFoeEyeTextures.TryGet(piPicture, loArt, out UnityEngine.Texture2D loHit))
        {
            return loHit;
        }

        UWDataImport.UWData.UWTexture loTexture = mOData.Textures != null ? mOData.Textures.GetTextureByType(UWTexture.TextureTypes.FoeEyes, piPicture) : null;

        // A missing or empty texture is not cached, so every call tries again.
        if (loTexture == null || loTexture.Width <= 0 || loTexture.Height <= 0)
        {
            return null;
        }

        return mOFoeEyeTextures.Set(piPicture, loArt, UWTextureFactory.Upload(
            UWDataImport.Presentation.UWUploadPixels.FromIndexZeroKeyed(loTexture, UWColourVision.Filter),
            loTexture.Width,
            loTexture.Height,
            FilterMode.Point,
            TextureWrapMode.Clamp,
            "UW2 modern foe eyes " + piPicture));
    }

    /// <summary> The compass step of the camera's current heading; 0 without a camera. </summary>
    public int CompassStepNow
    {
        get
        {
            Camera loCamera = UWViewpoint.Current;
            if (loCamera == null)
            {
                return 0;
            }

            // Degrees are first turned into a heading byte, then that byte into the compass step.
            return UWHeadings.HeadingByteToCompassStep(UWHeadings.DegreesToHeadingByte(loCamera.transform.eulerAngles.y));
        }
    }

    /// <summary> The step the dial shows now, part way through a turn. </summary>
    internal int CompassShown => mOCompassTurn.Shown;
    /// <summary> Where the dial ends: the step the last heading told it. </summary>
    internal int CompassGoal => miCompassGoal;

    /// <summary> Walks the shown eyes set on, a quarter of a second a step. </summary>
    private void fUpdateEyes()
    {
        if (mOEyes == null || miEyesSet == 0)
        {
            return;
        }

        mfEyesStep += Time.deltaTime;
        // The loop catches up several steps after a long frame, and any remainder carries into the
        // next frame. It stops early if a step ends the set.
        while (mfEyesStep >= 0.25f && miEyesSet != 0)
        {
            mfEyesStep -= 0.25f;
            fStepEyes();
        }
    }

    /// <summary>
    /// One quarter of a second of the set's animation: the next picture of the blink, a hold on
    /// the fourth frame, then back to rest.
    /// </summary>
    private void fStepEyes()
    {
        // Frame 3 is held for ClearPointerSize (16) extra steps before the blink moves on. At a
        // quarter of a second a step, that is four seconds.
        if (miEyesFrame == 3 && miEyesHold < ClearPointerSize)
        {
            miEyesHold++;
            return;
        }

        // Once every blink picture has been shown, the set returns to 0 and the resting picture
        // comes back. That also stops the loop in fUpdateEyes.
        if (miEyesFrame >= UWClassicLayoutUw2.Eyes.Blink.Length)
        {
            miEyesSet = 0;
            miEyesFrame = 0;
            miEyesHold = 0;
            mOEyes.sprite = msEyesRest;
            return;
        }

        // Each set owns three consecutive pictures, so set 2 adds 3 to the blink's picture number.
        // The frame advances after the picture is chosen.
        int liPicture = UWClassicLayoutUw2.Eyes.Blink[miEyesFrame] + ((miEyesSet - 1) * 3);
        miEyesFrame++;
        // Sprites are built on first use. A failed build stays null and is retried on the next
        // step.
        if (maEyeSprites[liPicture] == null)
        {
            maEyeSprites[liPicture] = fWholeSprite(fPicture(UWDataImport.UWData.UWTexture.TextureTypes.FoeEyes, liPicture, false));
        }
        if (maEyeSprites[liPicture] != null)
        {
            mOEyes.sprite = maEyeSprites[liPicture];
        }
    }

    /// <summary> Builds the canvas and the two views, which start switched off so the plain backdrop shows at once. </summary>
    public static UWGameScreenUw2 Attach(Camera pOCamera, DataImport pOData)
    {
        if (pOCamera == null || pOData == null)
        {
            return null;
        }

        // An existing component is returned as it is. fInit runs only when the component is first
        // added, so later data passed here is not used.
        UWGameScreenUw2 loScreen = pOCamera.GetComponent<UWGameScreenUw2>();

        if (loScreen == null)
        {
            loScreen = pOCamera.gameObject.AddComponent<UWGameScreenUw2>();
            loScreen.fInit(pOCamera, pOData);
        }

        return loScreen;
    }

    private void fInit(Camera pOCamera, DataImport pOData)
    {
        mOData = pOData;
        mOCamera = pOCamera;
        mfModernFov = pOCamera.fieldOfView;

        // The scroll is static, so a fresh screen wipes what the previous one left and counts that
        // as a wipe.
        msMessages.Clear();
        mlScrollCleared++;
        meCommand = UWGameScreenUw2.CommandEnum.None;
        Current = this;
        // The deferred line is said after the wipe, so it survives onto the new scroll.
        if (msAfterStart != null)
        {
            Say(msAfterStart);
            msAfterStart = null;
        }

        fBuildCanvas();
    }

    public static bool IsOptionsOpen => Current != null && Current.mbOptionsOpen;

    /// <summary> The page turn itself, which the input system asks whether it has arrived yet. </summary>
    internal UWPanelTurn PanelSlide => mOSlide;

    /// <summary> Starts a page turn toward a side; false while one is already turning or the side is already shown. </summary>
    internal bool SlideTo(UWDataImport.UWData.UWPanelTurn.SideEnum peSide)
    {
        // Returns IsTurning after the start, so the result is false when fStartSlide began no
        // turn.
        if (mOSlide.IsTurning) { return false; }
        fStartSlide(peSide);
        return mOSlide.IsTurning;
    }


    internal void OpenOptions()
    {
        fBeginOptions();
        mOOptions.Open(UWOptionsPanelUw2.GroupEnum.Game);
        fShowOptions();
    }
    internal void CloseOptions() { fCloseOptions(); }
    internal void BeginSaveName(int piSlot) { fBeginTyping(piSlot); }
    internal void TypeSaveName(char pcChar) { fOnTyped(pcChar); }
    internal string SaveNameText => mOTypedName.Text;
    /// <summary>
    /// Typing ends first, then the abort outcome is said, then the panel closes.
    /// </summary>
    internal void AbortSaveName() { fEndTyping(); fSayOutcome(OutcomeAborted); fCloseOptions(); }

    /// <summary> A scripted answer to the stow count, which the script gives instead of the number keys. </summary>
    internal void ScriptCountAnswer(int piCount) { mOCountAsk?.ScriptAnswer(piCount); }

    /// <summary> Whether a count for an item is waiting on the player. </summary>
    public static bool IsAskingCount => Current != null && Current.mOCountAsk != null && Current.mOCountAsk.IsBusy;

    /// <summary>
    /// Asks how many of a stacked item to take, on the classic scroll or in a conversation;
    /// <paramref name="pFTaken"/> gets the count chosen. False when no count is asked.
    /// </summary>
    public bool AskCount(UWObject pOItem, Action<int> pFTaken)
    {
        // A count is only asked about a stack, and only while the classic screen or a conversation
        // is showing. Otherwise the caller must handle the item without a count.
        if ((!IsClassicShown && !UWConversationScreenUw2.IsOpen) || !UWStackRules.IsStack(pOItem))
        {
            return false;
        }

        // Created once, then reused for every later count.
        mOCountAsk ??= new UWCountAskUw2(fShowCountLine, fEndCountLine);
        mfTypingStart = Time.unscaledTime;
        mOCountAsk.Begin(UWStackRules.Count(pOItem), pFTaken);
        return true;
    }

    /// <summary> The count's question and its answer, which share the message line while they are open. </summary>
    private void fShowCountLine(string psLine)
    {
        if (UWConversationScreenUw2.IsOpen)
        {
            mOConversation.ShowCountLine(psLine);
            return;
        }
        msfLastSaid = Time.unscaledTime;
        if (mbCountLine && msMessages.Count > 0)
        {
            // While the count line is open, each update replaces the last line in place. The
            // scroll does not grow and the said counter does not move.
            msMessages[msMessages.Count - 1] = psLine;
        }
        else
        {
            mbCountLine = true;
            Say(psLine);
        }
    }
    private void fEndCountLine()
    {
        mbCountLine = false;
        if (UWConversationScreenUw2.IsOpen) { mOConversation.EndCountLine(); }
    }
    /// <summary> A yes-or-no question is waiting on the player, or ended this frame. </summary>
    public static bool IsAskingYesNo => Current != null && Current.mOYesNo != null && (Current.mOYesNo.IsOpen || Current.miYesNoEndedFrame == Time.frameCount);

    /// <summary> The question the prompt is holding right now, or null when none is open. </summary>
    public string ModernYesNoQuestion => mOYesNo != null && mOYesNo.IsOpen ? mOYesNo.Question : null;

    /// <summary> Answers the open prompt at once. </summary>
    public void ModernAnswerYesNo(bool pbYes) { mOYesNo?.AnswerNow(pbYes); }

    public bool AskYesNo(string psQuestion, Action<bool> pFAnswered)
    {
        mOYesNo ??= new UWYesNoPrompt(fShowYesNoLine, fEndYesNoLine);
        // Only one question at a time. A second ask returns false, and its callback is never
        // invoked.
        if (mOYesNo.IsOpen) { return false; }
        mOYesNoHold.Begin();
        mOYesNo.Ask(psQuestion, pbYes =>
        {
            // The end frame is stamped before the callback runs. IsAskingYesNo therefore stays
            // true for the rest of this frame, and the answering press is not also taken by the
            // game.
            miYesNoEndedFrame = Time.frameCount;
            pFAnswered?.Invoke(pbYes);
        });
        return true;
    }
    private void fShowYesNoLine(string psLine)
    {
        msfLastSaid = Time.unscaledTime;
        // Same as the count line: the question and its typed answer reuse one scroll line until
        // the prompt ends.
        if (mbYesNoLine && msMessages.Count > 0) { msMessages[msMessages.Count - 1] = psLine; }
        else { mbYesNoLine = true; Say(psLine); }
    }
    private void fEndYesNoLine() { mbYesNoLine = false; }
    private bool fUpdateYesNo()
    {
        if (mOYesNo == null) { return false; }
        // The hold stays on while the prompt is open and through the frame it ended on.
        mOYesNoHold.ReleaseAfter(mOYesNo.IsOpen, miYesNoEndedFrame);
        return mOYesNo.Update();
    }

    /// <summary>
    /// Wipes the character window, as a screen transition does; anything queued behind a "More.."
    /// goes too.
    /// </summary>
    public static void ClearScroll()
    {
        msMessages.Clear();
        mlScrollCleared++;
        // Pages queued behind "More.." are wiped along with the lines, and a pending release
        // swallow is dropped too.
        msPendingPage.Clear();
        msbPageRelease = false;
        if (Current != null && Current.mbPagingHeld)
        {
            Current.mbPagingHeld = false;
            fReleasePaging();
        }
    }

    // The clock and input held while pages wait behind "More.." are let go.
    private static void fReleasePaging()
    {
        UWGameClock.Release("paging");
        if (UWControlScheme.Shared != null)
        {
            UWControlScheme.Shared.ReleaseInput("paging");
        }
    }

    /// <summary> True while a page waits behind "More..", in the frame the last one ended, until its press is released, or while a look pages. </summary>
    public static bool IsWaitingForPage => msPendingPage.Count > 0 || msiPageEndedFrame == Time.frameCount || msbPageRelease || UWConversationScreenUw2.IsLookPaging;

    /// <summary> True while "More.." is shown. </summary>
    public static bool IsMoreShown => msPendingPage.Count > 0;

    /// <summary> Shows text a page at a time, the turns waiting behind "More.." until the player presses it. </summary>
    public static void SayPaged(string psText)
    {
        // With no attached screen the font is null, so the text falls through to Say. That means
        // the fShowNextPage call below never runs on a null Current.
        UWDataImport.UWData.UWFont loFont = Current != null && Current.mOData != null && Current.mOData.Fonts != null
            ? Current.mOData.Fonts.Get(UWDataImport.UWData.UWFonts.FontType.KeyCount)
            : null;

        // A look routes to the conversation screen if it shows it.
        if (UWConversationScreenUw2.ShowLookPaged(psText))
        {
            return;
        }

        if (loFont == null || string.IsNullOrEmpty(psText))
        {
            Say(psText);
            return;
        }

        msPendingPage.Clear();
        // The modern scheme wraps to the view width of 208 pixels, while the classic scheme wraps
        // to the scroll width.
        msPendingPage.AddRange(IsModernScheme
            ? UWControlScheme.Ui.WrapShownLog(loFont, psText, CursorAreaWidth)
            : UWMessageLogModel.WrapForPaging(loFont, psText, ClassicLogWidth));
        msPagedText = psText;
        // The starting frame is recorded so the press that opened the page cannot also turn it in
        // fUpdatePaging.
        msiPageStartFrame = Time.frameCount;
        Current.fShowNextPage(loFont);
    }

    private void fShowNextPage(UWDataImport.UWData.UWFont pOFont)
    {
        // The lines that fit above "More..".
        int liLinesPerPage = UWMessageLogModel.LinesAboveMore(IsModernScheme && UWControlScheme.Ui != null
            ? UWControlScheme.Ui.ShownLogLines
            : UWMessageLogModel.CapacityOf(pOFont, 30));
        LastPageLines = 0;
        for (int i = 0; i < liLinesPerPage && msPendingPage.Count > 0; i++)
        {
            msMessages.Add(msPendingPage[0]);
            mlScrollSaid++;
            msPendingPage.RemoveAt(0);
            LastPageLines++;
        }
        // A single leftover line may join the page just shown, rather than sitting alone behind
        // "More..".
        if (msPendingPage.Count == 1 && UWMessageLogModel.LastLineJoinsPage(msPagedText, msPendingPage[0]))
        {
            msMessages.Add(msPendingPage[0]);
            mlScrollSaid++;
            msPendingPage.RemoveAt(0);
            LastPageLines++;
        }

        while (msMessages.Count > KeptMessages)
        {
            msMessages.RemoveAt(0);
        }

        msfLastSaid = Time.unscaledTime;
        bool lbPaging = msPendingPage.Count > 0;
        // The clock and input are held once when paging starts and released once when it ends.
        // Repeated pages do not stack "paging" holds.
        if (lbPaging == mbPagingHeld)
        {
            return;
        }

        mbPagingHeld = lbPaging;
        if (lbPaging)
        {
            UWGameClock.Hold("paging");
            if (UWControlScheme.Shared != null)
            {
                UWControlScheme.Shared.HoldInput("paging");
            }
        }
        else
        {
            // The ended frame and the release flag keep IsWaitingForPage true until the turning
            // press is let go.
            msiPageEndedFrame = Time.frameCount;
            msbPageRelease = true;
            fReleasePaging();
        }
    }

    private bool fUpdatePaging()
    {
        // A look held on screen or text waiting in the conversation keeps the game held; the
        // conversation screen ticks it on.
        if (UWConversationScreenUw2.IsLookPaging || UWConversationScreenUw2.IsTextWaiting)
        {
            if (mOConversation != null)
            {
                mOConversation.Tick();
            }
            return true;
        }

        if (msPendingPage.Count == 0)
        {
            if (msbPageRelease)
            {
                // The press that turned the last page is still down when it ends: wait out its release.
                msbPageRelease = UWMouseButtons.LeftHeld || UWMouseButtons.RightHeld;
            }
            // Held nonetheless: the game must not turn the frame the page ends on.
            return msbPageRelease;
        }

        if (Time.frameCount == msiPageStartFrame)
        {
            // The same press that opened the page cannot also turn it.
            return true;
        }

        if (UWPageInput.TryConfirm(true))
        {

            DataImport loData = mOData;
            UWDataImport.UWData.UWFont loFont = loData != null && loData.Fonts != null ? loData.Fonts.Get(UWDataImport.UWData.UWFonts.FontType.KeyCount) : null;
            if (loFont != null)
            {
                fShowNextPage(loFont);
            }
            else
            {
                // Without a font nothing more can be wrapped, so the waiting pages are dropped.
                msPendingPage.Clear();
            }
        }

        // While pages wait, the game stays held whether or not a page was turned this frame.
        return true;
    }

    private void fBuildCanvas()
    {
        // The bars are created before the frame, so the frame and everything in it draw over them.
        mOCanvasRoot = UWUiKit.CreateClassicCanvas(transform, "UW2 Classic Canvas", 0).gameObject;
        RectTransform loRoot = (RectTransform)mOCanvasRoot.transform;
        mOLeftBar = fCreateSideBar("BackdropLeft", loRoot, 0f);
        mORightBar = fCreateSideBar("BackdropRight", loRoot, 1f);
        mOTopBar = fCreateBar("BackdropTop", loRoot, 1f);
        mOBottomBar = fCreateBar("BackdropBottom", loRoot, 0f);

        // The frame is the whole 320 by 200 screen, and every overlay is placed within it; bars
        // around it take up the rest of the canvas.
        GameObject loFrame = new("GameFrame", typeof(RectTransform));
        loFrame.transform.SetParent(loRoot, false);
        mOFrame = (RectTransform)loFrame.transform;
        mOFrame.anchorMin = new Vector2(0.5f, 0.5f);
        mOFrame.anchorMax = new Vector2(0.5f, 0.5f);
        mOFrame.pivot = new Vector2(0.5f, 0.5f);
        mOFrame.sizeDelta = new Vector2(320f, 200f);
        mOFrame.anchoredPosition = Vector2.zero;

        UWTexture loScreenPicture = mOData.Textures != null
            ? mOData.Textures.GetTextureByType(UWTexture.TextureTypes.UiImages, 0)
            : null;

        Image loScreen = UWUiKit.CreateFrameImage(mOFrame, "GameScreen", 0f, 0f, 320f, 200f, Color.white);
        UWUiKit.Stretch(loScreen.rectTransform);

        mOScreenImage = loScreen;
        if (loScreenPicture != null)
        {
            loScreen.sprite = mOScreenSprite = fWholeSprite(fScreenWithView(loScreenPicture));
        }
        else
        {
            // A missing picture keeps the plain classic backdrop.
            Debug.LogWarning("[Session] No game screen in BYT.ARK (block 4).");
        }

        fBuildViewOverlay();
        // Sibling order sets drawing order. Later builds, such as commands and options, draw over
        // earlier ones.
        fBuildCharacter(); // under the log, so the text wins where the two overlap
        fBuildScroll();
        fBuildCompass();
        fBuildCommands();
        fBuildOptions();
        UWClassicWide.Attach(mOFrame, UWClassicWideGeometry.Uw2);
        // The cursor pictures; a missing one leaves its slot empty.
        mOCursors = new Texture2D[12];
        for (int liIndex = 0; liIndex < mOCursors.Length; liIndex++)
        {
            mOCursors[liIndex] = fPicture(UWDataImport.UWData.UWTexture.TextureTypes.Cursors, liIndex, true);
        }
    }

    private void fBuildViewOverlay()
    {
        // The weapon window: the 208 by 128 view at its 16 by 16 offset, masked so the weapon
        // shows only inside it.
        RectTransform loWindow = fCreateGroup(mOFrame, "WeaponWindow", 16f, 16f, CursorAreaWidth, CursorAreaHeight);
        loWindow.gameObject.AddComponent<RectMask2D>();
        mOWeapon = fImageIn(loWindow, "Weapon", 0f, 0f, 1f, 1f, null);
        UWWeaponFilterUI.Apply(mOWeapon);

        // The teeth over the view, cut from their top by however far they would rise above it.
        Texture2D loTeeth = fPicture(UWDataImport.UWData.UWTexture.TextureTypes.Teeth, 0, true);
        // With the teeth at Y 16, the cut is max(0, 16 - 16) = 0, so nothing is trimmed. A cut
        // only happens if Y is moved above 16.
        int liTeethY = ClearPointerSize;
        int liCut = Mathf.Max(0, ClearPointerSize - liTeethY);
        // The teeth are skipped if the picture is missing or if the cut would remove every row.
        if (loTeeth != null && liCut < loTeeth.height)
        {
            Sprite loTeethSprite = fSprite(loTeeth, 0, liCut, loTeeth.width, loTeeth.height - liCut);
            // Shifting Y by the cut keeps the visible rows where they would sit uncut.
            fImage("ViewTeeth", 110f, liTeethY + liCut, fWidth(loTeethSprite), fHeight(loTeethSprite), loTeethSprite);
        }
    }

    /// <summary> Whether the weapon is at rest. </summary>
    public bool IsWeaponReady => meWeapon == WeaponStateEnum.Ready;

    /// <summary> Whether the weapon is mid-swing. </summary>
    public bool IsSwinging => meWeapon == WeaponStateEnum.Swinging;

    /// <summary> The move-data slot of the hand that carries the weapon. </summary>
    public int WeaponHandSlot => 8 - (mOInventory == null || mOInventory.IsLeftHanded ? 0 : 1);

    public int SwingFlag
    {
        get
        {
            // BeginSwing sets the frame to -1 before the first advance, and that state reports no
            // flag.
            if (miWeaponFrame < 0)
            {
                return 0;
            }

            if (miWeaponKind < 0)
            {
                // Without a weapon kind, the idle steps are read instead, clamped to the last one.
                // Only the top three bits, 0xE0, are the flag.
                return UWClassicLayoutUw2.Weapon.IdleSteps[Mathf.Min(miWeaponFrame, UWClassicLayoutUw2.Weapon.IdleSteps.Length - 1)] & 0xE0;
            }

            UWWeaponAnimations.Uw2Record loRecord = fSwingRecord();
            return loRecord == null ? 0 : loRecord.Steps[fSwingStep] & 0xE0;
        }
    }

    private int fSwingTotal(UWWeaponAnimations.Uw2Record pORecord) => miWeaponKind < 0 ? UWClassicLayoutUw2.Weapon.IdleSteps.Length : pORecord.FrameTotals[miSwingRow];
    /// <summary>
    /// Each attack row has nine step slots, so row 2 at frame 3 reads step 2 * 9 + 3 = 21.
    /// </summary>
    private int fSwingStep => miSwingRow * 9 + miWeaponFrame;

    private UWWeaponAnimations.Uw2Record fSwingRecord()
    {
        UWWeaponAnimations loAnimations = mOData.WeaponAnimations;
        // Left-handed columns come first and right-handed ones start at 4, each offset by the
        // weapon kind. A negative kind or a column past the list gives null.
        int liColumn = (mbWeaponLefty ? 0 : 4) + miWeaponKind;

        return loAnimations != null && loAnimations.Uw2Records != null && miWeaponKind >= 0 && liColumn < loAnimations.Uw2Records.Count
            ? loAnimations.Uw2Records[liColumn]
            : null;
    }

    /// <summary> Starts the weapon's swing of the given attack kind. </summary>
    public void BeginSwing(AttackTypes peKind)
    {
        miSwingRow = (int)peKind;
        // The frame starts before the first one, so the first advance shows frame 0.
        miWeaponFrame = -1;
        mfWeaponTime = 0.125f;
        mbSwingHeld = false;
        mbSwingBack = false;
        meWeapon = WeaponStateEnum.Swinging;
    }

    /// <summary> Ends the swing, if one is running, and puts the weapon back at rest. </summary>
    public void StopSwing()
    {
        // Only a running swing is stopped. Any other state is left as it is.
        if (meWeapon == WeaponStateEnum.Swinging)
        {
            meWeapon = WeaponStateEnum.Ready;
        }
    }

    /// <summary> Lets a held swing play on from the frame it was left on. </summary>
    public void ResumeSwing() => mbSwingHeld = false;
    

    /// <summary> Lets the fight turn the swing back at the frame it was released on. </summary>
    public void CancelSwing()
    {
        mbSwingBack = true;
        // Clearing the hold lets a held swing run back instead of staying frozen.
        mbSwingHeld = false;
    }
}
