/*
 * Fits the classic 320 by 200 game screen to the window each frame and drives the parts of it that
 * change: the 3D view, message log, compass, command icons and the OPTIONS panel. LateUpdate
 * either gives the camera a modern layout and stops, or, while the classic screen shows, sizes the
 * frame, side bars and widened picture, places the camera in the view window and then refreshes
 * each widget. Pointer helpers turn screen points into view-window positions and into one of nine
 * arrow regions. The OPTIONS panel is opened by fBeginOptions and closed by fCloseOptions, which
 * must release the same clock, input and modal holds that were taken.
 */
using System;
using UWDataImport.Presentation;
using UWDataImport.UWData;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using FontType = UWDataImport.UWData.UWFonts.FontType;
using Texture = UWDataImport.UWData.UWTexture.TextureTypes;

public sealed partial class UWGameScreenUw2 : MonoBehaviour {

    /// <summary>
    /// Picks one of nine arrows from a three by three grid: columns within 69 of either edge and
    /// rows below 25, below 51 or lower. For example, (10, 30) gives Left and (CursorAreaWidth - 1,
    /// 60) gives BottomRight. The left test comes first, so it wins if the two edge bands overlap.
    /// </summary>
    public static UWCursors.CursorEnum RegionCursor(int piX, int piY) {
        int wide = 69;
        bool onLeft = piX < wide;
        bool onRight = piX >= CursorAreaWidth - wide;
        if (piY < 25) {                             // top strip
            return onLeft ? UWCursors.CursorEnum.TopLeft
                 : onRight ? UWCursors.CursorEnum.TopRight
                 : UWCursors.CursorEnum.Top;
        }
        if (piY < 51) {                             // middle strip
            return onLeft ? UWCursors.CursorEnum.Left
                 : onRight ? UWCursors.CursorEnum.Right
                 : UWCursors.CursorEnum.Center;
        }
        return onLeft ? UWCursors.CursorEnum.BottomLeft
             : onRight ? UWCursors.CursorEnum.BottomRight
             : UWCursors.CursorEnum.Bottom;
    }

    //  The pointer arrow scaled to the screen; rebuilt whenever the scale or
    //  the horizontal stretch changes
    private Texture2D fScaledCursor(int piIndex) {
        // An index out of range, or one with no source arrow, yields null rather than throwing.
        if (piIndex < 0 || piIndex >= mOCursors.Length
            || (mOCursors[piIndex] == null)) {
            return null;
        }
        bool modern = !IsClassicScheme;
        // The classic scale is the floor of the UI fit scale and is at least 1: 2.7 gives 2, and
        // 0.6 gives 1.
        int scale = modern
            ? UWPointerCursor.ModernPointerScale
            : Mathf.Max(1, Mathf.FloorToInt(UWUiFit.Scale));
        float stretch = modern ? 0.8333333f : 1f;
        // A change of scale or stretch discards every cached arrow and allocates a fresh array.
        // Each arrow is then rescaled only when it is first asked for.
        if ((mOScaledCursors == null) || (miCursorScale != scale)
            || (mfCursorAspectX != stretch)) {
            fReleaseScaledCursors();
            mOScaledCursors = new Texture2D[mOCursors.Length];
            miCursorScale = scale;
            mfCursorAspectX = stretch;
        }
        if (mOScaledCursors[piIndex] == null) {
            mOScaledCursors[piIndex] = UWPointerCursor.ScalePicture(
                mOCursors[piIndex], scale, stretch,
                TextureWrapMode.Clamp,
                "UW2 pointer " + piIndex);
        }
        return mOScaledCursors[piIndex];
    }

    //  The scaled arrows are rebuilt whenever the size changes, so they are
    //  let go then
    private void fReleaseScaledCursors() {
        // The arrow is released from the pointer before being destroyed. Setting the array to null
        // makes fScaledCursor allocate a new one.
        if (mOScaledCursors == null) {
            return;
        }
        foreach (Texture2D ptrScaled in mOScaledCursors) {
            if (ptrScaled != null) {
                UWPointer.ReleasePicture(ptrScaled);
                Destroy(ptrScaled);
            }
        }
        mOScaledCursors = null;
    }

    //  The vertical position of a screen point within the view, 0 to 1
    public float ViewHeightOf(Vector2 pOScreen) {
        // InverseLerp clamps, so points outside the view give 0 or 1; measured upward from the
        // camera's bottom edge. Without a camera it answers the centre, 0.5.
        return (mOCamera != null)
            ? Mathf.InverseLerp(
                mOCamera.pixelRect.yMin, mOCamera.pixelRect.yMax,
                pOScreen.y)
            : 0.5f;
    }

    //  The horizontal position of a screen point within the view, 0 to 1
    public float ViewAcrossOf(Vector2 pOScreen) {
        return (mOCamera != null)
            ? Mathf.InverseLerp(
                mOCamera.pixelRect.xMin, mOCamera.pixelRect.xMax,
                pOScreen.x)
            : 0.5f;
    }

    /// <summary>
    /// Maps the pointer onto a 208 by 128 grid of the view, with y counted upward and offset by 2.
    /// For example, a point halfway across and a quarter up gives (104, 34). Both values are
    /// clamped, with the upper bounds inclusive.
    /// </summary>
    public void PointerInMissileWindow(Vector2 pOScreen, out int piX,
        out int piY) {
        piX = Mathf.Clamp(
            Mathf.FloorToInt(ViewAcrossOf(pOScreen) * 208f),
            0, CursorAreaWidth);
        piY = Mathf.Clamp(
            Mathf.FloorToInt(ViewHeightOf(pOScreen) * 128f) + 2,
            0, CursorAreaHeight);
    }

    /// <summary>
    /// Answers false whenever the classic screen is not shown, even if the point falls inside the
    /// camera rect.
    /// </summary>
    public bool IsInViewWindow(Vector2 pOScreen) {
        return ((mbShown) && (mOCamera != null)
                && (mOCamera.pixelRect.Contains(pOScreen)));
    }

    /// <summary>
    /// Runs after the frame's Update calls so the layout uses this frame's screen size. It skips
    /// frames with no camera or canvas, or a zero-sized screen, which would otherwise divide by
    /// zero below.
    /// </summary>
    private void LateUpdate() {
        if ((mOCamera == null) || (mOCanvasRoot == null) || (Screen.width <= 0)
            || (Screen.height <= 0)) {
            return;
        }
        bool hasRemap = IsClassicShown;
        mOCanvasRoot.SetActive(hasRemap);
        // fToProjectionCentre adds to the current matrix, so resetting here each frame stops that
        // shift from building up.
        mOCamera.ResetProjectionMatrix();
        if (!hasRemap) {
            UWClassicWide.Update(false, false);
            // mbShown is still true only on the first frame after the classic screen goes away, so
            // the pointer picture is cleared just once.
            if (mbShown) {
                UWPointer.SetPicture(null, Vector2.zero);
            }
            if (UWModernClassicFrame.IsActive) {
                // The framed modern layout gives a pixel rect, which is converted to the camera's
                // normalised 0 to 1 rect. It keeps the classic vertical angle and centre shift.
                Rect frame = UWModernClassicFrame.CameraRect;
                mOCamera.rect = new Rect(frame.x / Screen.width,
                                         frame.y / Screen.height,
                                         frame.width / Screen.width,
                                         frame.height / Screen.height);
                mOCamera.ResetAspect();
                mOCamera.fieldOfView = UWViewAngle.Vertical(
                    mOCamera.aspect, OriginalVerticalAngle);
                fToProjectionCentre(ClearPointerSize, CursorAreaHeight);
            } else {
                // Full screen uses the modern field of view and no centre shift.
                mOCamera.rect = new Rect(0f, 0f, 1f, 1f);
                mOCamera.ResetAspect();
                mOCamera.fieldOfView = UWViewAngle.Vertical(
                    mOCamera.aspect, mfModernFov);
            }
            mbShown = false;
            fUpdateCharacter();
            fUpdateWeapon();
            return;
        }
        mbShown = true;
        // The second flag is true while the conversation or map screen is open.
        UWClassicWide.Update(true, UWConversationScreenUw2.IsOpen
                                   || UWMapScreenUw2.IsOpen);
        // The frame is 320 plus the extra columns wide and 200 rows high in canvas units, and it
        // is stretched horizontally by fUnit below.
        fEnsureWideScreen(UWClassicWide.Extra);
        mOFrame.sizeDelta = new Vector2(
            320f + UWClassicWide.Extra,
            200f);
        float fUnit = UWClassicScreen.HorizontalPixelFactor;
        float fScale = UWUiFit.Scale;
        float fLeft = fLeftUnits(fUnit);
        // Top and bottom bars split the height left over by the 200 rows. A 240-high canvas gives
        // 20 each, and anything 200 or shorter gives 0.
        float fTop = Mathf.Max(0f,
            (UWUiFit.CanvasHeight - 200f)
            / 2f);
        // The frame shift moves the frame sideways, so it widens the left bar and narrows the
        // right, with both clamped at 0.
        float fShift = UWHelpLayout.FrameShift(UWUiFit.CanvasWidth);
        mOFrame.localScale = new Vector3(fUnit, 1f, 1f);
        mOFrame.anchoredPosition = new Vector2(fShift, mOFrame.anchoredPosition.y);
        mOLeftBar.sizeDelta = new Vector2(fLeft,
            mOLeftBar.sizeDelta.y);
        mORightBar.sizeDelta = new Vector2(
            Mathf.Max(0f, fSideUnits(fUnit) - fShift), mORightBar.sizeDelta.y);
        mOTopBar.sizeDelta = new Vector2(mOTopBar.sizeDelta.x, fTop);
        mOBottomBar.sizeDelta = new Vector2(mOBottomBar.sizeDelta.x, fTop);
        // Places the view window in screen pixels: after the left bar plus 16 classic columns,
        // above the bottom margin plus 56 rows, and (CursorAreaWidth + Extra) columns by 128 rows
        // in size. At scale 3 with fUnit 1 and no left bar, it starts at x 48 and is 384 pixels
        // high.
        float fX = fLeft * fScale + 16f * fScale * fUnit;
        float fY = UWUiFit.BottomMarginPixels + 56f * fScale;
        float fDisplay = (CursorAreaWidth
                          + UWClassicWide.Extra)
                         * fScale * fUnit;
        float fDisplayHeight = 128f * fScale;
        mOCamera.rect = new Rect(fX / Screen.width, fY / Screen.height,
                            fDisplay / Screen.width,
                            fDisplayHeight / Screen.height);
        mOCamera.ResetAspect();
        // Classic pixels are taller than wide, so the aspect is scaled by 0.8333 and divided by
        // the horizontal stretch. For example, a 624 by 384 rect gives 1.625, corrected to about
        // 1.354.
        float fViewAspect = mOCamera.aspect * 0.8333333f / fUnit;
        mOCamera.aspect = fViewAspect;
        mOCamera.fieldOfView = UWViewAngle.Vertical(
            fViewAspect, OriginalVerticalAngle);
        fToProjectionCentre(ClearPointerSize, CursorAreaHeight);
        // The widgets are refreshed only after the camera and frame are placed for this frame.
        fUpdateCharacter();
        fFollowExperience();
        fUpdateWeapon();
        fUpdateScroll();
        fUpdateCompass();
        fUpdateCommandIcon();
    }

    //  Shifts the projection's vertical centre so the view's centre sits at
    //  the given rows of the classic screen
    private void fToProjectionCentre(int piTop, int piRows) {
        // Measures how far the middle of rows piTop to piTop + piRows sits from row 81.5, in rows.
        // Normalised device space spans 2 units over piRows, so 2 * offset / rows shifts the
        // projection by that many rows. For example, top 10 and 128 rows give a middle of 74, an
        // offset of 7.5 and a shift of 0.1171875. The matrix must be freshly reset first.
        float fOffset = 81.5f - (piTop + piRows * 0.5f);
        Matrix4x4 oProjection = mOCamera.projectionMatrix;
        oProjection[1, 2] += 2f * fOffset / piRows;
        mOCamera.projectionMatrix = oProjection;
    }

    //  One side of the screen the UI fit leaves either side of the frame
    private static float fSideUnits(float pfFactor) {
        // For example, a canvas 426 wide with no extra columns and factor 1 leaves 106, or 53 on
        // each side.
        float fFace = UWUiFit.CanvasWidth - (320f + UWClassicWide.Extra) * pfFactor;
        return Mathf.Max(0f, fFace / 2f);
    }

    //  (Re)builds the widened game screen whenever the extra columns differ
    //  from the picture on the panel
    private void fEnsureWideScreen(int piExtra) {
        // The extra count is recorded before anything is built, so the work runs only when the
        // count changes.
        if ((mOScreenImage == null) || (piExtra == miScreenExtra)) {
            return;
        }
        miScreenExtra = piExtra;
        // The previous widened texture is destroyed before the sprite is replaced so it does not
        // leak.
        if (mOWideScreen != null) {
            Destroy(mOWideScreen);
            mOWideScreen = null;
        }
        // With no extra columns, or no texture data, the panel falls back to the plain 320-wide
        // sprite.
        if ((piExtra <= 0) || (mOData.Textures == null)) {
            mOScreenImage.sprite = mOScreenSprite;
            return;
        }
        // The count is copied to a local for the lambda. The lambda rebuilds the pixels through
        // the current UWColourVision.Filter on each run and is handed to fFollowColours along with
        // the first upload.
        int iExtra = piExtra;
        Func<byte[]> oRebuild = () => UWUploadPixels.FromPicture(
            UWClassicWideBuilder.Build(
                mOData.Textures, iExtra).Picture, UWColourVision.Filter);
        mOWideScreen = fFollowColours(
            UWTextureFactory.Upload(oRebuild(),
                320 + iExtra,
                200, FilterMode.Point,
                TextureWrapMode.Clamp,
                "UW2 game screen widened " + iExtra, false),
            oRebuild);
        mOScreenImage.sprite = fWholeSprite(mOWideScreen);
    }

    /// <summary>
    /// The left bar is the side margin plus the frame shift, never negative.
    /// </summary>
    private static float fLeftUnits(float pfFactor) {
        return Mathf.Max(0f, fSideUnits(pfFactor)
                             + UWHelpLayout.FrameShift(UWUiFit.CanvasWidth));
    }

    //  The width the message log takes: the view's columns plus the wide
    //  screen's extra ones
    private static int ClassicLogWidth {
        get { return CursorAreaWidth + UWClassicWide.Extra; }
    }

    /// <summary>
    /// Needs the classic font and the log label, or it does nothing. mOLog.Update returns false
    /// when nothing has to be redrawn, which skips the work below.
    /// </summary>
    private void fUpdateScroll() {
        UWFont oFont = (mOData.Fonts == null) ? null : mOData.Fonts.Get(FontType.Classic);
        if ((oFont == null) || (mOLogText == null)) {
            return;
        }
        int iCapacity = UWMessageLogModel.CapacityOf(oFont, 30);
        // The typing cursor blinks only while a slot name is typed or the count line is active,
        // timed from mfTypingStart in unscaled time.
        bool bCursorOn = ((miTypingSlot != 0) || mbCountLine)
            && UWMessageLogModel.IsCursorOn(Time.unscaledTime - mfTypingStart);
        if (!mOLog.Update(oFont, msMessages, ClassicLogWidth, iCapacity,
                msPendingPage.Count > 0, bCursorOn, mlScrollSaid, mlScrollCleared)) {
            return;
        }
        // Edge pictures change only while the log is scrolling.
        if (mOLog.Scrolled > 0) {
            fApplyEdges();
        }
        UWTextLabel.Get(mOLogText).SetText(oFont, mOLog.ShownLines, mOLog.Width, fLogColours(),
            default(UWTextRaster.ColoursEnum), false, FilterMode.Point, mOLog.CursorOn,
            FontStyle.Normal, -0.5f, 0f);
        fDrawMore(oFont);
    }

    //  The "more" marker: shown while further entries wait
    private void fDrawMore(UWFont pOFont) {
        // The marker's image is created on first use next to the log text, anchored and pivoted at
        // the top-left, and it ignores raycasts.
        if (!mOLog.MoreShown) {
            if (mOMoreText != null) {
                UWTextLabel.Hide(mOMoreText);
            }
            return;
        }
        if (mOMoreText == null) {
            GameObject oItem = new GameObject("ScrollMore",
                typeof(RectTransform), typeof(RawImage));
            oItem.transform.SetParent(mOLogText.transform.parent, false);
            RectTransform oTransform = (RectTransform)oItem.transform;
            oTransform.anchorMin = new Vector2(0f, 1f);
            oTransform.anchorMax = new Vector2(0f, 1f);
            oTransform.pivot = new Vector2(0f, 1f);
            mOMoreText = oItem.GetComponent<RawImage>();
            mOMoreText.raycastTarget = false;
        }
        UWPalette oPalette = (mOData.Palettes == null) ? null : mOData.Palettes.GetPalette(0);
        // Without palette 0 the marker is drawn white.
        UWColor32 oInk = (oPalette != null) ? oPalette.GetUWColor(MoreColourIndex)
            : new UWColor32(255, 255, 255, 255);
        string sText = UWMessageLogModel.MoreMarkerText;
        UWTextLabel.Get(mOMoreText).SetLine(pOFont, sText, UWTextRaster.TightWidth(pOFont, sText),
            new Color32(oInk.R, oInk.G, oInk.B, 255), false, FilterMode.Point,
            FontStyle.Normal, 0.5f, 0f);
        if (UWTextLabel.Get(mOMoreText).Picture == null) {
            return;
        }
        ((RectTransform)mOMoreText.transform).anchoredPosition = new Vector2(
            16f, -(169 + mOLog.MoreRowShown * pOFont.Height));
        // Placed 16 columns in and 169 plus one font height per row down from the top. A 7-row
        // font on row 2 gives y -183. Moving it to last sibling draws it over the log.
        mOMoreText.transform.SetAsLastSibling();
        UWTextLabel.Get(mOMoreText).Show();
    }

    //  The log's edge pictures for the current scroll frame
    private void fApplyEdges() {
        if ((mOEdges == null) || (mOEdgeLeft == null)) {
            return;
        }
        // The double modulo keeps the step in 0 to 4 even for negative frames, so -1 gives 4. Left
        // edges are pictures 0 to 4, and right edges are 5 to 9.
        int iStep = ((mOLog.EdgeFrame % 5) + 5) % 5;
        mOEdgeLeft.sprite = mOEdges[iStep];
        mOEdgeLeft.enabled = (mOEdgeLeft.sprite != null);
        mOEdgeRight.sprite = mOEdges[5 + iStep];
        mOEdgeRight.enabled = (mOEdgeRight.sprite != null);
    }

    private Color32[] fLogColours() {
        // Once built from a real palette, the colours are reused on later calls.
        if (myLogColours != null) {
            return myLogColours;
        }
        int[] iColours = UWClassicLayoutUw2.MessageLog.ColourIndices;
        UWPalette oPalette = (mOData.Palettes == null) ? null : mOData.Palettes.GetPalette(0);
        Color32[] oColours = new Color32[iColours.Length];
        for (int i = 0; i < iColours.Length; i++) {
            UWColor32 oInk = (oPalette != null) ? oPalette.GetUWColor(iColours[i])
                : new UWColor32(255, 255, 255, 255);
            oColours[i] = new Color32(oInk.R, oInk.G, oInk.B, 255);
        }
        if (oPalette != null) {
            //  cached only once the palette answers, so the default ink
            //  does not stick
            myLogColours = oColours;
        }
        return oColours;
    }

    //  Compass: turns toward the player's heading step by step
    private void fUpdateCompass() {
        Camera oCamera = UWViewpoint.Current;
        if ((oCamera == null) || (mOCompassPictures == null)) {
            return;
        }
        // With no level loader, level 1 is assumed.
        int iLevel = (UWScene.LevelLoader != null)
            ? UWScene.LevelLoader.CurrentLevelIndex + 1 : 1;
        // The goal follows the camera heading on every level except those where (iLevel - 1) / 8
        // is 8, that is levels 65 to 72. There it is set only while still unset (negative).
        if (((iLevel - 1) / 8 != 8)
            || (miCompassGoal < 0)) {
            miCompassGoal = UWHeadings.HeadingByteToCompassStep(
                UWHeadings.DegreesToHeadingByte(
                    oCamera.transform.eulerAngles.y));
        }
        int iOld = mOCompassTurn.Shown;
        // The shown step moves toward the goal over time. Pictures are moved only when it changes.
        int iStep = mOCompassTurn.Advance(
            miCompassGoal, Time.deltaTime, 0.25f);
        if (iStep == iOld) {
            return;
        }
        // The face uses picture iStep & 3, and the needle uses picture 4 + iStep at offsets from
        // the layout table, with y flipped from 199.
        fPlace(mOCompassFace, mOCompassPictures[iStep & 3],
            94f, 148f);
        fPlace(mOCompassNeedle, mOCompassPictures[4 + iStep],
            120 + UWClassicLayoutUw2.Compass.NeedleX[iStep],
            199f - (43 + UWClassicLayoutUw2.Compass.NeedleY[iStep]));
    }

    //  The lit command icon, redrawn when the chosen command changes
    private void fUpdateCommandIcon() {
        // Nothing is drawn while the options panel is open or when the command has not changed
        // since it was last drawn.
        if (mbOptionsOpen || (meShownCommand == Command)
            || (mOIconLit == null) || (mOLitIcons == null)) {
            return;
        }
        meShownCommand = Command;
        int iIndex = (int)Command;
        // A command without a lit picture hides the icon.
        if ((iIndex < 0) || (iIndex >= mOLitIcons.Length)
            || (mOLitIcons[iIndex] == null)) {
            mOIconLit.enabled = false;
            return;
        }
        //  three 26 wide across, the rows 15 apart
        fPlace(mOIconLit, mOLitIcons[iIndex],
            243 + iIndex % 3 * 26, 171 + iIndex / 3 * 15);
    }

    /// <summary>
    /// Keys count only when no setup menu is capturing input and no modifier is held. The first
    /// action pressed in this order wins for the frame. A left click then picks a command icon.
    /// </summary>
    private void fChooseCommand() {
        UWControls oControls = UWControlScheme.SharedControls;
        if ((oControls != null) && !UWSetupMenu.IsCapturingInput
            && (UWHotkeyHost.HeldMods == UWHotkeyMods.None)) {
            if (oControls[UWAct.SlideTurning].WasPressedThisFrame()) {
                // A new slide starts only when none is already turning.
                if (!mOSlide.IsTurning) {
                    fStartSlide(mOSlide.ChainTarget);
                }
            } else if (oControls[UWAct.CastChosenSpell].WasPressedThisFrame()
                && !UWConversationScreenUw2.IsOpen) {
                fCastShelf();
            } else if (oControls[UWAct.CommandFight].WasPressedThisFrame()) {
                fChoose(UWGameScreenUw2.CommandEnum.Fight);
            } else if (oControls[UWAct.CommandUse].WasPressedThisFrame()) {
                fChoose(UWGameScreenUw2.CommandEnum.Use);
            } else if (oControls[UWAct.CommandGet].WasPressedThisFrame()) {
                fChoose(UWGameScreenUw2.CommandEnum.Get);
            } else if (oControls[UWAct.CommandTalk].WasPressedThisFrame()) {
                fChoose(UWGameScreenUw2.CommandEnum.Talk);
            } else if (oControls[UWAct.CommandLook].WasPressedThisFrame()) {
                fChoose(UWGameScreenUw2.CommandEnum.Look);
            } else if (oControls[UWAct.ShowOptionsPanel].WasPressedThisFrame()) {
                fChoose(CommandEnum.Options);
            }
        }
        Mouse oMouse = UWMouseButtons.GameMouse;
        if ((oMouse == null) || !UWPointer.Pressed(oMouse.leftButton)) {
            return;
        }
        if (!TryGetOriginalPoint(UWPointer.Position, out float fX,
                out float fY)) {
            return;
        }
        int iIcon = UWClickRules.CommandIconAtUw2(fX, fY);
        // Icons 0 to 5 are cast straight to CommandEnum values.
        if ((iIcon >= 0) && (iIcon <= 5)) {
            fChoose((CommandEnum)iIcon);
        }
    }

    //  Drops the fight command, if chosen
    public static void PuntFightMode() {
        if (Command == CommandEnum.Fight) {
            Command = CommandEnum.None;
        }
    }

    /// <summary>
    /// Choosing the command already chosen clears it back to None.
    /// </summary>
    private void fChoose(CommandEnum peCommand) {
        //  Nothing is chosen while a thing is held to the cursor
        if ((mOInventory != null) && (mOInventory.CursorItem != null)) {
            return;
        }
        //  No fighting while paralysed, asleep or swimming
        if ((peCommand == CommandEnum.Fight)
            && (UWVitalsUw2.PlayerParalysed || UWVitalsUw2.PlayerAsleepInVoid
             || (UWScene.PlayerTerrain != null && UWScene.PlayerTerrain.IsSwimming))) {
            // A blocked fight clears any current command, not just the request.
            Command = CommandEnum.None;
            return;
        }
        if (peCommand == UWGameScreenUw2.CommandEnum.Options) {
            fBeginOptions();
            mOOptions.Open(UWOptionsPanelUw2.GroupEnum.Game);
            fShowOptions();
            return;
        }
        Command = (Command == peCommand) ? UWGameScreenUw2.CommandEnum.None : peCommand;
    }

    //  The OPTIONS panel: its base, the sound title, a message row and the
    //  lit button, stacked in one group
    private void fBuildOptions() {
        // The group sits at (236, 5), 80 by 116 in the frame, with four full-size images stacked
        // so later ones draw over earlier ones. It stays hidden until fBeginOptions.
        mOOptionsGroup = fCreateGroup(mOFrame, "Options", 236f, 5f, 80f, 116f);
        mOOptionsBase = fImageIn(mOOptionsGroup, "Group", 0f, 0f, 1f, 1f, null);
        mOOptionsTitle = fImageIn(mOOptionsGroup, "SoundTitle", 0f, 0f, 1f, 1f, null);
        mOOptionsMessage = fImageIn(mOOptionsGroup, "Message", 0f, 0f, 1f, 1f, null);
        mOOptionsLit = fImageIn(mOOptionsGroup, "Lit", 0f, 0f, 1f, 1f, null);
        mOOptionsGroup.gameObject.SetActive(false);
    }

    //  Picture pieces, cut and cached
    private Sprite fOptionsSprite(int piPicture, int piTop, int piWidth,
        int piHeight) {
        // The key packs picture, top and width into 10-bit fields: picture 3, top 0, width 80
        // gives 3145808. Null results are cached as well, so a cut that does not fit is not
        // retried.
        int i = (piPicture << 20) | (piTop << 10) | piWidth;
        Sprite oSprite;
        if (mOOptionsSprites.TryGetValue(i, out oSprite)) {
            return oSprite;
        }
        Texture2D oSource;
        if (!mOOptionsPictures.TryGetValue(piPicture, out oSource)) {
            oSource = fPicture(Texture.Init, piPicture, false);
            mOOptionsPictures[piPicture] = oSource;
        }
        // A piece is cut only if it lies inside the source picture.
        oSprite = (oSource != null) && (piTop + piHeight <= oSource.height)
            && (piWidth <= oSource.width)
            ? fSprite(oSource, 0, piTop, piWidth, piHeight) : null;
        mOOptionsSprites[i] = oSprite;
        return oSprite;
    }

    //  The row at which a button sits in the panel
    private static int fButtonTop(int piButton) {
        // Buttons are one ClearPointerSize apart, starting 2 rows down.
        return 2 + piButton * ClearPointerSize;
    }

    /// <summary>
    /// Each group has its own base picture (3 + group) and lit picture (8 + group). The lit strip
    /// is cut and placed at the highlighted button's row, and -1 means nothing is lit.
    /// </summary>
    private void fShowOptions() {
        int iGroup = (int)mOOptions.Group;
        int iMessagePicture
            = UWClassicLayoutUw2.Options.MessagePictures[iGroup];
        int iLit = mOOptions.Highlight;
        fPlace(mOOptionsBase, fOptionsSprite(
            3 + iGroup,
            0, 80, 116), 0f, 0f);
        // The sound title shows only on the music and sound group's sound page.
        fPlace(mOOptionsTitle, (mOOptions.Group == UWOptionsPanelUw2.GroupEnum.MusicSound)
            && mOOptions.SoundPage
            ? fOptionsSprite(14, 32, 79, ClearPointerSize) : null,
            0f, fButtonTop(1));
        // The message strip's row picks which ClearPointerSize-high band of the message picture is
        // shown. It is drawn over button row 0.
        fPlace(mOOptionsMessage, (mOOptions.MessageRow != -1)
            && (iMessagePicture >= 0)
            ? fOptionsSprite(iMessagePicture,
                mOOptions.MessageRow * ClearPointerSize,
                79, ClearPointerSize)
                : null, 0f, fButtonTop(0));
        fPlace(mOOptionsLit, iLit != -1
            ? fOptionsSprite(
                8 + iGroup,
                fButtonTop(iLit), 79, ClearPointerSize) : null,
            0f, fButtonTop(iLit));
    }

    //  Opens the panel: game time and input are held while it shows
    private void fBeginOptions() {
        // Settings are copied in every call so the panel matches the current state. The holds
        // below are taken only on the first opening, so a repeated call does not stack them.
        mOOptions.DetailLevel = (int)UWGraphicsDetail.CurrentLevel;
        mOOptions.MusicOn = UWSoundOptions.MusicEnabled;
        mOOptions.SoundOn = UWSoundOptions.SoundEnabled;
        mOOptions.LastSlot = msiLastSlot;
        if (mbOptionsOpen) {
            return;
        }
        mbOptionsOpen = true;
        mbOptionsPress = false;
        mOOptionsGroup.gameObject.SetActive(true);
        if ((mOCommandBar != null) && (mOBarOpen != null)) {
            mOCommandBar.sprite = mOBarOpen;
        }
        if (mOIconLit != null) {
            mOIconLit.enabled = false;
        }
        // These hold names must match the releases in fCloseOptions.
        UWGameClock.Hold("options");
        if (UWControlScheme.Shared != null) {
            UWControlScheme.Shared.HoldInput(OptionsInputHold);
            UWControlScheme.Shared.HoldUiModal(OptionsModalHold);
        }
    }

    private void fCloseOptions() {
        // Typing is ended even if the panel is already closed.
        if (miTypingSlot != 0) {
            fEndTyping();
        }
        if (!mbOptionsOpen) {
            return;
        }
        mbOptionsOpen = false;
        mbOptionsPress = false;
        mOOptionsGroup.gameObject.SetActive(false);
        if (mOCommandBar != null) {
            mOCommandBar.sprite = mOBarPlain;
        }
        meShownCommand = CommandEnum.None;      // redraw the lit icon
        UWGameClock.Release("options");
        if (UWControlScheme.Shared != null) {
            UWControlScheme.Shared.ReleaseInput(OptionsInputHold);
            UWControlScheme.Shared.ReleaseUiModal(OptionsModalHold);
        }
    }

    //  The OPTIONS panel's shortcut keys, held with the shortcut modifier:
    //  save, load, music, sound, detail, vision, and O for the panel itself.
    //  An answer takes the key
    private bool fOptionShortcuts() {
        // Returns true when a shortcut took the key. This includes when it refuses and says the
        // blocking message because an item is on the cursor or a roaming sight is running.
        UWControls oControls = UWControlScheme.SharedControls;
        Keyboard oKeyboard = Keyboard.current;
        if ((oControls == null) || (oKeyboard == null)
            || UWSetupMenu.IsCapturingInput
            || !UWControls.IsShortcutModifierHeld) {
            return false;
        }
        bool bSave = oControls[UWAct.OptionsOpenSaveMenu].WasPressedThisFrame();
        bool bLoad = oControls[UWAct.OptionsOpenLoadMenu].WasPressedThisFrame();
        bool bMusic = oControls[UWAct.OptionsOpenMusicMenu].WasPressedThisFrame();
        bool bSound = oControls[UWAct.OptionsOpenSoundMenu].WasPressedThisFrame();
        bool bDetail = oControls[UWAct.OptionsOpenDetailMenu].WasPressedThisFrame();
        bool bColours = oControls[UWAct.OptionsOpenVisionMenu].WasPressedThisFrame();
        bool bOptions = oKeyboard.oKey.wasPressedThisFrame;
        if (!(bSave || bLoad || bMusic || bSound || bDetail || bColours
              || bOptions)) {
            return false;
        }
        if (((mOInventory != null) && (mOInventory.CursorItem != null))
            || UWRoamingSight.IsAnyRunning) {
            Say(UWText.Block(mOData, 1, 175, string.Empty));
            return true;
        }
        fBeginOptions();
        // Save and load open the file group and list the saves. Music and sound open their page.
        // Detail opens Detail, vision opens Quit, and O alone opens Game.
        if (bSave || bLoad) {
            mOOptions.OpenFile(bLoad);
            fListSaves();
        } else if (bMusic || bSound) {
            mOOptions.OpenMusicSound(bSound);
        } else {
            mOOptions.Open(bDetail
                ? UWOptionsPanelUw2.GroupEnum.Detail
                : bColours
                    ? UWOptionsPanelUw2.GroupEnum.Quit
                    : UWOptionsPanelUw2.GroupEnum.Game);
        }
        fShowOptions();
        return true;
    }

    //  The panel's input: a press follows the mouse until released, the
    //  arrow keys and Space move the highlight, Enter runs the lit row
    private void fOptionsInput() {
        // Nothing happens while a setup panel or effects screen is open or capturing input.
        if (UWSetupMenu.HasOpenPanel
            || UWSetupMenu.IsEffectsScreenOpen || UWSetupMenu.IsCapturingInput) {
            return;
        }
        if (miTypingSlot != 0) {
            //  while a slot's name is being typed the keys go to it
            fTypeDescription();
            return;
        }
        Mouse oMouse = Mouse.current;
        // A press starts only if none is being followed. The highlight before the press is
        // remembered so it can be restored when the cursor leaves the buttons.
        if ((oMouse != null) && !mbOptionsPress && !UWMouseButtons.IsBlocked
            && (UWPointer.Pressed(oMouse.leftButton)
                || UWPointer.Pressed(oMouse.rightButton)
                || oMouse.middleButton.wasPressedThisFrame)) {
            mbOptionsPress = true;
            miOptionsPressOld = mOOptions.Highlight;
        }
        if (mbOptionsPress) {
            fFollowOptionsPress(oMouse);
            return;
        }
        Keyboard oKeys = Keyboard.current;
        // Back closes the panel and clears the log scroll before any key is read.
        if (UWBack.Takes(UWBackOwner.OptionsPanel)) {
            ClearScroll();
            fCloseOptions();
            return;
        }
        if (oKeys == null) {
            return;
        }
        // Up and left move the highlight back. Space, right and down move it on. Enter runs the
        // lit button.
        if (oKeys.upArrowKey.wasPressedThisFrame
            || oKeys.leftArrowKey.wasPressedThisFrame) {
            mOOptions.Move(-1);
        } else if (oKeys.spaceKey.wasPressedThisFrame
                   || oKeys.rightArrowKey.wasPressedThisFrame
                   || oKeys.downArrowKey.wasPressedThisFrame) {
            mOOptions.Move(1);
        } else if (oKeys.enterKey.wasPressedThisFrame
                   || oKeys.numpadEnterKey.wasPressedThisFrame) {
            fPressOption(mOOptions.Highlight);
        } else if (oKeys.altKey.isPressed && oKeys.xKey.wasPressedThisFrame
                   && ((mOOptions.Group == UWOptionsPanelUw2.GroupEnum.Quit))) {
            fPressOption(2);
        } else if ((oKeys.f6Key.wasPressedThisFrame)
                   && (mOOptions.Group == UWOptionsPanelUw2.GroupEnum.Game)) {
            fPressOption(6);
        } else {
            // Keys that do nothing skip the redraw.
            return;
        }
        // A press may have closed the panel, so it is redrawn only if still open.
        if (mbOptionsOpen) {
            fShowOptions();
        }
    }

    //  While a button is held the button under the cursor lights, or the
    //  one lit before the press; the release runs the button under it
    private void fFollowOptionsPress(Mouse pOMouse) {
        // Turns classic screen coordinates into panel coordinates: x minus 236, and y flipped from
        // 199 and less 78. For example, (250, 100) gives (14, 21).
        int iAt = -1;
        if (TryGetOriginalPoint(UWPointer.Position, out float fX, out float fY)) {
            int iPanelX = Mathf.FloorToInt(fX) - 236;
            int iPanelY = 199 - Mathf.FloorToInt(fY) - 78;
            iAt = UWOptionsPanelUw2.ButtonAt(iPanelX, iPanelY);
        }
        if ((iAt != -1) && mOOptions.IsButton(iAt)) {
            mOOptions.Light(iAt);
        } else if (miOptionsPressOld != -1) {
            mOOptions.Light(miOptionsPressOld);
        }
        miOptionsPressAt = iAt;
        // Releasing every button ends the press and runs the button under the cursor, if any.
        // Releasing off the buttons runs nothing.
        if ((pOMouse == null)
            || !(UWPointer.Held(pOMouse.leftButton)
                 || UWPointer.Held(pOMouse.rightButton)
                 || pOMouse.middleButton.isPressed)) {
            mbOptionsPress = false;
            if (miOptionsPressAt != -1) {
                fPressOption(miOptionsPressAt);
            }
        }
        if (mbOptionsOpen) {
            fShowOptions();
        }
    }
}
