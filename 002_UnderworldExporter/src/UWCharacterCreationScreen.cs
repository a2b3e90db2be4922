/*
 * Runs the first game's character creation through one hidden window that a static front creates
 * on the first Show and reuses after that. Begin holds the game clock and makes the UI modal under
 * the reason "character creation", and End releases both under the same reason. Each frame, Update
 * hands control to name typing, the game start, the back key, a mouse press or the arrow keys, and
 * every choice rebuilds the page through fRefresh. At Done, the first game's player file bytes are
 * built from the second game's new-character record, the introduction is flagged and the game
 * starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's character creation screen: its picture with the choices so far on the left
/// and the current question on the right, one button per answer (UWCharacterGeneration's stages),
/// the name typed into the question's place, and the game started on Done, with the introduction
/// asked to play first. The screen is a window of its own, opened with Show and shut with Hide.
/// </summary>
public static class UWCharacterCreationScreen
{
    /// <summary>
    /// The single window used by every call; it is cleared again when its object is destroyed.
    /// </summary>
    private static Window msOScreen;
    /// <summary>
    /// Set by fStartGame and cleared by TakeIntroRequest, so one finished creation yields at most
    /// one true.
    /// </summary>
    private static bool msbIntroRequested;

    /// <summary>Whether the screen is up.</summary>
    public static bool IsOpen
    {
        // A window whose object was disabled counts as closed even if End never ran.
        get { return msOScreen != null && msOScreen.isActiveAndEnabled && msOScreen.Open; }
    }

    /// <summary>True while the name is being typed.</summary>
    public static bool IsTypingName { get; private set; }

    /// <summary>Whether the finished creation asked for the introduction, taking the ask: the
    /// opening reads it once.</summary>
    public static bool TakeIntroRequest()
    {
        // Read and then cleared, so a second call after one request returns false.
        bool lbAsked = msbIntroRequested;
        msbIntroRequested = false;
        return lbAsked;
    }

    /// <summary>Opens the screen over the game's data; false when CHRGEN.DAT or SKILLS.DAT is missing.</summary>
    public static bool Show(DataImport pOData)
    {
        // With no data, no host object is created.
        if (pOData == null) return false;
        if (msOScreen == null)
        {
            // The host is made only once; Begin rebuilds the parts that depend on the data only
            // when different data arrives.
            GameObject lOHost = new GameObject("Character Creation");
            msOScreen = lOHost.AddComponent<Window>();
        }
        return msOScreen.Begin(pOData);
    }

    public static void Hide()
    {
        // End returns early when the window is not open, so a second Hide does nothing.
        if (msOScreen != null) msOScreen.End();
    }

    /// <summary>
    /// The first game's PLAYER.DAT in plain bytes for a new character: the record of its 210 bytes
    /// (the fields it shares with the second game's record, which builds them), the count word and
    /// the workspace holding the player object.
    /// </summary>
    public static byte[] PlainBytesOf(UWPlayerData.NewCharacter pOCharacter)
    {
        UWPlayerFile lOSecond = UWPlayerRecordUw2.NewCharacter(pOCharacter);
        // The result is laid out as the first game's record of Uw1RecordSize bytes, then two count
        // bytes, then the workspace.
        byte[] lyPlain = new byte[UWPlayerFile.Uw1RecordSize + 2 + lOSecond.Workspace.Length];
        // The shared fields run to the level word; the body byte follows the same place in both.
        Array.Copy(lOSecond.Record, lyPlain, UWPlayerRecordLayout.Level + 2);
        // The body byte lies past the copied range, so it is copied on its own.
        lyPlain[UWPlayerRecordUw2.BodyByteOffset] = lOSecond.Record[UWPlayerRecordUw2.BodyByteOffset];
        // The count word is written low byte first.
        lyPlain[UWPlayerFile.Uw1RecordSize] = (byte)lOSecond.CountWord;
        lyPlain[UWPlayerFile.Uw1RecordSize + 1] = (byte)(lOSecond.CountWord >> 8);
        Array.Copy(lOSecond.Workspace, 0, lyPlain, UWPlayerFile.Uw1RecordSize + 2, lOSecond.Workspace.Length);
        return lyPlain;
    }

    /// <summary>The window: its picture, the left page, the answers and the name line.</summary>
    private sealed class Window : MonoBehaviour
    {
        /// <summary>
        /// Set by Begin and cleared by End; Update does nothing while this is false.
        /// </summary>
        public bool Open;
        /// <summary>
        /// Positions are given bottom-up and turned top-down as LastRow - y, so y 150 becomes 49
        /// rows from the top.
        /// </summary>
        private const int LastRow = 199;
        /// <summary>
        /// Questions are centred within the 145 pixels that start at x 164.
        /// </summary>
        private const int QuestionLeft = 164, QuestionWidth = 145;
        private const int ButtonUnlit = 0, ButtonLit = 1;
        /// <summary>
        /// Female faces follow the male ones, so the face index is 5 for a female plus the body
        /// number.
        /// </summary>
        private const int FacesPerSex = 5;

        private DataImport mOData;
        private UWCharacterGeneration mOGeneration;
        private Canvas mOCanvas;
        private RectTransform mOFrame;
        private UWFont mOFont;
        private Color32 mOTextColour;
        private RawImage mOQuestion, mOName, mOTyped, mOSex, mOClass, mOFace;
        /// <summary>
        /// Four attributes, each with a label image and a value image.
        /// </summary>
        private readonly RawImage[] mOStats = new RawImage[8];
        /// <summary>
        /// Up to six skills, each with a label image and a value image.
        /// </summary>
        private readonly RawImage[] mOSkills = new RawImage[12];
        private readonly List<RawImage> mOAnswers = new List<RawImage>();
        private readonly Dictionary<int, Texture2D> mOPictures = new Dictionary<int, Texture2D>();
        private UWChargenLayoutUw2.Arrangement mOArrangement;
        private UWTextEntry mOEntry;
        private string msTyped = string.Empty;
        /// <summary>
        /// A value of -1 means no answer is lit.
        /// </summary>
        private int miSelected;
        /// <summary>
        /// True from a mouse press until its release.
        /// </summary>
        private bool mbPress;

        public bool Begin(DataImport pOData)
        {
            // New data replaces the generation, empties the picture cache and destroys the canvas;
            // the same data reuses all three.
            if (mOData != pOData)
            {
                mOData = pOData;
                mOGeneration = new UWCharacterGeneration(pOData.Strings, pOData.MiscDataFiles);
                mOPictures.Clear();
                if (mOCanvas != null) Destroy(mOCanvas.gameObject);
                mOCanvas = null;
            }
            // Failing here returns before the clock is held or the UI is made modal.
            if (!mOGeneration.IsLoaded)
            {
                Debug.LogWarning("[Creation] CHRGEN.DAT or SKILLS.DAT of the first game is missing.");
                return false;
            }
            fEnsureCanvas();
            UWGameStart.CreationOpened();
            mOGeneration.ManualAttributes = UWUserSettings.ManualAttributes;
            // Each opening starts the questions again from the first stage.
            mOGeneration.Begin();
            mOCanvas.gameObject.SetActive(true);
            Open = true;
            UWGameClock.Hold("character creation");
            UWControlScheme lOScheme = UWScene.ControlScheme;
            if (lOScheme != null) lOScheme.SetUiModal("character creation", true);
            UWPointer.IsShown = true;
            fRefresh();
            return true;
        }

        public void End()
        {
            // This guard makes each Begin release the clock and the modal state only once.
            if (!Open) return;
            fEndTyping();
            Open = false;
            if (mOCanvas != null) mOCanvas.gameObject.SetActive(false);
            UWGameClock.Release("character creation");
            UWControlScheme lOScheme = UWScene.ControlScheme;
            if (lOScheme != null) lOScheme.SetUiModal("character creation", false);
        }

        private void Update()
        {
            if (!Open) return;
            // The name stage handles all of its own input, Enter and Backspace included.
            if (mOGeneration.CurrentStage == UWCharacterGeneration.Stage.NameCharacter)
            {
                fUpdateTyping();
                return;
            }
            // Leaving the name stage closes the text entry and the letter grid.
            if (IsTypingName) fEndTyping();
            if (mOGeneration.CurrentStage == UWCharacterGeneration.Stage.Done)
            {
                // fStartGame calls End, which clears Open, so the game starts only once.
                fStartGame();
                return;
            }
            if (UWBack.Takes(UWBackOwner.CharacterCreation))
            {
                // The first question closes the screen; a later one starts over.
                if (mOGeneration.CurrentStage == UWCharacterGeneration.Stage.Sex) End();
                else
                {
                    mOGeneration.Begin();
                    fRefresh();
                }
                return;
            }
            // An ongoing mouse press takes the whole frame; with no answers shown, the keys are
            // ignored.
            if (fFollowPress() || mOArrangement.Count == 0) return;
            UnityEngine.InputSystem.Keyboard lOKeys = UnityEngine.InputSystem.Keyboard.current;
            if (lOKeys == null) return;
            // Up and down move by a whole row; with 2 columns and answer 3 selected, down asks
            // Move for 3 plus 2.
            int liColumns = Mathf.Max(1, mOArrangement.Columns);
            int liChoice = miSelected;
            if (lOKeys.downArrowKey.wasPressedThisFrame) liChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, liColumns);
            else if (lOKeys.upArrowKey.wasPressedThisFrame) liChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, -liColumns);
            else if (lOKeys.rightArrowKey.wasPressedThisFrame) liChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, 1);
            else if (lOKeys.leftArrowKey.wasPressedThisFrame) liChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, -1);
            else if (UWTextEntry.EnterPressed)
            {
                fChoose(miSelected);
                return;
            }
            // fLight ignores an index that is out of range or already lit.
            fLight(liChoice);
        }

        private bool fFollowPress()
        {
            // Without a mouse, the press logic is skipped and the keys are read instead.
            if (!UWPointer.HasMouse) return false;
            if (!mbPress && UWPointer.AnyPressed) mbPress = true;
            if (!mbPress) return false;
            int liAnswer = fAnswerUnderPointer();
            if (liAnswer >= 0) fLight(liAnswer);
            // While the button is held, the answer under the pointer is lit only; the release
            // chooses the answer under the pointer, if any.
            if (UWPointer.AnyHeld) return true;
            mbPress = false;
            if (liAnswer >= 0) fChoose(liAnswer);
            return true;
        }

        private int fAnswerUnderPointer()
        {
            if (mOArrangement.Count == 0
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(mOFrame, UWPointer.Position, null, out Vector2 lOLocal))
            {
                return -1;
            }
            Rect lORect = mOFrame.rect;
            // The local point is turned into pixels from the frame's left and top, then back into
            // a bottom-up row for AnswerAt; with yMax 100 and local y 40, liY is 60 and the row is
            // 139.
            int liX = Mathf.FloorToInt(lOLocal.x - lORect.xMin);
            int liY = Mathf.FloorToInt(lORect.yMax - lOLocal.y);
            return UWChargenLayoutUw2.AnswerAt(mOArrangement, liX, LastRow - liY);
        }

        private void fChoose(int piChoice)
        {
            // The generation moves to its next stage, and the page is rebuilt to match it.
            mOGeneration.Choose(piChoice);
            fRefresh();
        }

        private void fStartGame()
        {
            UWPlayerData.NewCharacter lOCharacter = mOGeneration.Result();
            Debug.Log(string.Format("[Creation] {0}, {1} {2} - starting the game.", lOCharacter.Name, mOGeneration.SexName, mOGeneration.ClassName));
            // End runs first so the clock and the modal state are released before the new game
            // starts.
            End();
            // The opening plays the introduction once the new game's data is ready.
            msbIntroRequested = true;
            UWGameStart.StartNewCharacter(PlainBytesOf(lOCharacter));
        }

        // ---- the name ----------------------------------------------------------------------

        private void fUpdateTyping()
        {
            // On the first frame of the name stage, the typed text is reset and the key entry and
            // on-screen letter grid are started.
            if (!IsTypingName)
            {
                IsTypingName = true;
                msTyped = string.Empty;
                // The entry object is created once and reused for later names.
                if (mOEntry == null) mOEntry = new UWTextEntry(fOnTyped, UWTextEntry.IsTypeableAndStorable);
                mOEntry.Begin();
                // The grid's callbacks type, delete and take the name; the fourth callback does
                // nothing.
                UWLetterGrid.ShowForPad(fOnTyped, fDelete, fTakeName, () => { });
                fShowTyped();
            }
            // The back request is claimed for the name owner, and the result is not acted on here.
            UWBack.Takes(UWBackOwner.CharacterName);
            if (UWTextEntry.EnterPressed)
            {
                fTakeName();
                return;
            }
            if (UWTextEntry.BackspacePressed) fDelete();
            mOEntry.ReadKeys();
        }

        private void fTakeName()
        {
            // An empty name is not taken, so Enter with nothing typed keeps the typing open.
            if (msTyped.Length == 0) return;
            fEndTyping();
            mOGeneration.SetName(msTyped);
            fRefresh();
        }

        private void fDelete()
        {
            if (msTyped.Length == 0) return;
            msTyped = msTyped.Substring(0, msTyped.Length - 1);
            fShowTyped();
        }

        private void fOnTyped(char pcChar)
        {
            // Leading whitespace is refused, and so is any character once typing has ended.
            if (!IsTypingName || (msTyped.Length == 0 && char.IsWhiteSpace(pcChar))) return;
            // The limit is checked against the current length and the pixel width of the question,
            // the name and the new character together on one line.
            if (!UWCharacterGeneration.AcceptsNameCharacter(msTyped.Length, fWidth(mOGeneration.QuestionText + msTyped + pcChar))) return;
            msTyped += pcChar;
            fShowTyped();
        }

        private void fShowTyped()
        {
            // The name is drawn on the question's line at y 150, just after the question text.
            fText(mOTyped, msTyped, QuestionLeft + fWidth(mOGeneration.QuestionText), 150);
        }

        private void fEndTyping()
        {
            IsTypingName = false;
            if (mOEntry != null) mOEntry.End();
            UWLetterGrid.Hide();
        }

        // ---- the page ----------------------------------------------------------------------

        private void fRefresh()
        {
            // The old buttons are destroyed; the empty arrangement leaves Count at 0, so a stage
            // without buttons ignores keys and the mouse.
            foreach (RawImage lOAnswer in mOAnswers) Destroy(lOAnswer.gameObject);
            mOAnswers.Clear();
            mbPress = false;
            mOArrangement = default(UWChargenLayoutUw2.Arrangement);
            fShowLeftPage();
            UWTextLabel.Hide(mOTyped);
            UWCharacterGeneration.Stage leStage = mOGeneration.CurrentStage;
            if (leStage == UWCharacterGeneration.Stage.NameCharacter)
            {
                // In the name stage the question is left-aligned, not centred, so the typed name
                // can follow it.
                fText(mOQuestion, mOGeneration.QuestionText, QuestionLeft, 150);
                return;
            }
            // The size of the unlit button picture sets the layout; without that picture, no
            // answers are drawn.
            Texture2D lOButton = fPicture(UWTexture.TextureTypes.CHRBTNS, ButtonUnlit, true);
            if (leStage == UWCharacterGeneration.Stage.Done || lOButton == null)
            {
                UWTextLabel.Hide(mOQuestion);
                return;
            }
            bool lbQuestion = !string.IsNullOrEmpty(mOGeneration.QuestionText);
            // The arrangement leaves room for a question only when there is one.
            mOArrangement = UWChargenLayoutUw2.Arrange(mOGeneration.Choices.Count, lOButton.width, lOButton.height, lbQuestion);
            if (lbQuestion)
            {
                // A question 85 pixels wide starts at 164 + (145 - 85) / 2 = 194.
                fText(mOQuestion, mOGeneration.QuestionText, QuestionLeft + (QuestionWidth - fWidth(mOGeneration.QuestionText)) / 2,
                    mOArrangement.QuestionY - 3);
            }
            else UWTextLabel.Hide(mOQuestion);
            for (int liChoice = 0; liChoice < mOArrangement.Count; liChoice++)
            {
                UWChargenLayoutUw2.Place(mOArrangement, liChoice, out int liX, out int liY);
                RawImage lOAnswer = UWUiKit.CreateRawImageAt(mOFrame, "Answer", liX, LastRow - liY);
                UWScreenUi.SetTexture(lOAnswer, lOButton);
                string lsAnswer = mOGeneration.Choices[liChoice];
                // Each label is centred across the button width and placed 3 pixels down.
                RawImage lOLabel = UWUiKit.CreateRawImageAt(lOAnswer.transform, "Text", (mOArrangement.Width - fWidth(lsAnswer)) / 2, 3);
                UWScreenUi.SetText(lOLabel, mOFont, lsAnswer, mOTextColour, mOArrangement.Width, false);
                mOAnswers.Add(lOAnswer);
            }
            // Resetting to -1 keeps fLight(0) from being skipped by the same-index check.
            miSelected = -1;
            fLight(0);
        }

        private void fLight(int piAnswer)
        {
            if (piAnswer < 0 || piAnswer >= mOAnswers.Count || piAnswer == miSelected) return;
            if (miSelected >= 0 && miSelected < mOAnswers.Count)
            {
                UWScreenUi.SetTexture(mOAnswers[miSelected], fPicture(UWTexture.TextureTypes.CHRBTNS, ButtonUnlit, true));
            }
            miSelected = piAnswer;
            UWScreenUi.SetTexture(mOAnswers[miSelected], fPicture(UWTexture.TextureTypes.CHRBTNS, ButtonLit, true));
        }

        private void fShowLeftPage()
        {
            UWCharacterGeneration.Stage leStage = mOGeneration.CurrentStage;
            fText(mOName, mOGeneration.Name, 20, 185);
            // Sex shows once past its stage; class and attributes show once a class is chosen
            // (index 0 or more).
            fText(mOSex, leStage > UWCharacterGeneration.Stage.Sex ? mOGeneration.SexName : null, 20, 172);
            fText(mOClass, mOGeneration.CharacterClass >= 0 ? mOGeneration.ClassName : null, 80, 172);
            int[] liyValues = { mOGeneration.Strength, mOGeneration.Dexterity, mOGeneration.Intelligence, mOGeneration.MaxVitality };
            bool lbStats = mOGeneration.CharacterClass >= 0;
            // The attribute rows run 11 pixels apart, downward from y 150.
            for (int i = 0; i < 4; i++)
            {
                fText(mOStats[i * 2], lbStats ? mOGeneration.GetAttributeLabel(i) : null, 20, 150 - i * 11);
                fText(mOStats[i * 2 + 1], lbStats ? liyValues[i].ToString() : null, 80, 150 - i * 11);
            }
            int liShown = 0;
            // Only nonzero skills are shown, at most six, 9 pixels apart downward from y 100; the
            // rows left over are hidden.
            for (int liSkill = 0; liSkill < UWCharacterGeneration.SkillCount && liShown < mOSkills.Length / 2; liSkill++)
            {
                int liValue = mOGeneration.GetSkill(liSkill);
                if (liValue == 0) continue;
                fText(mOSkills[liShown * 2], mOGeneration.GetSkillName(liSkill), 20, 100 - liShown * 9);
                fText(mOSkills[liShown * 2 + 1], liValue.ToString(), 120, 100 - liShown * 9);
                liShown++;
            }
            for (int i = liShown; i < mOSkills.Length / 2; i++)
            {
                UWTextLabel.Hide(mOSkills[i * 2]);
                UWTextLabel.Hide(mOSkills[i * 2 + 1]);
            }
            // The face appears only after the Body stage.
            Texture2D lOFace = leStage > UWCharacterGeneration.Stage.Body
                ? fPicture(UWTexture.TextureTypes.CHARHEAD, (mOGeneration.IsFemale ? FacesPerSex : 0) + mOGeneration.Body, true) : null;
            mOFace.enabled = lOFace != null;
            if (lOFace != null)
            {
                UWScreenUi.SetTexture(mOFace, lOFace);
                UWScreenUi.Place(mOFace, 110, LastRow - 190);
            }
        }

        private void fText(RawImage pOImage, string psText, int piX, int piY)
        {
            // Empty or null text hides the label, which is how unanswered fields stay blank.
            if (string.IsNullOrEmpty(psText))
            {
                UWTextLabel.Hide(pOImage);
                return;
            }
            UWScreenUi.Place(pOImage, piX, LastRow - piY);
            // The label is sized one pixel wider than its measured text.
            UWScreenUi.SetText(pOImage, mOFont, psText, mOTextColour, fWidth(psText) + 1, false);
        }

        private int fWidth(string psText)
        {
            // Without a font, or with empty text, the width is 0.
            return mOFont != null && !string.IsNullOrEmpty(psText) ? mOFont.MeasureText(psText) : 0;
        }

        private Texture2D fPicture(UWTexture.TextureTypes peType, int piIndex, bool pbZeroClear)
        {
            // The key packs the type from bit 12 up, the index shifted left by one and the flag in
            // bit 0; keys stay distinct only while the index is below 2048.
            int liKey = ((int)peType << 12) | (piIndex << 1) | (pbZeroClear ? 1 : 0);
            if (mOPictures.TryGetValue(liKey, out Texture2D lOCached)) return lOCached;
            Texture2D lOPicture = UWScreenUi.BuildTexture(mOData.Textures, peType, piIndex, FilterMode.Point, pbZeroClear);
            // A null picture is cached as well, so a missing picture is not rebuilt on each call.
            mOPictures[liKey] = lOPicture;
            return lOPicture;
        }

        private void fEnsureCanvas()
        {
            if (mOCanvas != null) return;
            // The font and the text colour are read once for each canvas.
            mOFont = mOData.Fonts.Get(UWFonts.FontType.Chargen);
            mOTextColour = UWScreenUi.GetColour(mOData.Palettes, 0, 0xC4);
            mOCanvas = UWScreenUi.CreateCanvas(transform, "UW1 Character Creation", UWUiSorting.CharacterCreation, out mOFrame);
            RawImage lOBack = UWUiKit.CreateRawImageAt(mOFrame, "Background", 0, 0);
            UWScreenUi.SetTexture(lOBack, fPicture(UWTexture.TextureTypes.CHARGEN, 0, false));
            mOFace = UWUiKit.CreateRawImageAt(mOFrame, "Face", 0, 0);
            mOFace.enabled = false;
            mOName = UWUiKit.CreateRawImageAt(mOFrame, "Name", 0, 0);
            mOSex = UWUiKit.CreateRawImageAt(mOFrame, "Sex", 0, 0);
            mOClass = UWUiKit.CreateRawImageAt(mOFrame, "Class", 0, 0);
            for (int i = 0; i < mOStats.Length; i++) mOStats[i] = UWUiKit.CreateRawImageAt(mOFrame, "Stat", 0, 0);
            for (int i = 0; i < mOSkills.Length; i++) mOSkills[i] = UWUiKit.CreateRawImageAt(mOFrame, "Skill", 0, 0);
            mOQuestion = UWUiKit.CreateRawImageAt(mOFrame, "Question", 0, 0);
            mOTyped = UWUiKit.CreateRawImageAt(mOFrame, "Typed", 0, 0);
            // The canvas is built hidden; Begin shows it.
            mOCanvas.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Destroying the window while it is open still releases the clock and the modal state.
            if (Open) End();
            // The static reference is cleared only if it still points at this window.
            if (msOScreen == this) msOScreen = null;
        }
    }
}
