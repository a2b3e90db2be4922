/*
 * Runs the character creation book of the second game: Show starts a UWCharacterGeneration and
 * draws the first question, and each frame Update routes input to choosing, stepping back or
 * typing the name. Each answer goes through fChoose, and fRefresh then redraws both pages from the
 * generation's current stage. Drawing works in a 200-row space counted from the bottom, which fRow
 * turns into the top-down rows the canvas uses. After the Confirm question, fShowAwakens stamps a
 * time, and Update starts the game once AwakensSeconds of unscaled time have passed. Images are
 * built from palette indices on first use and cached by index and transparency.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnderworldRevisited;
using UWDataImport;
using UWDataImport.UWData;
using UWDataImport.Presentation;

/// <summary>
/// The character creation screen of the second game. It is a book: the left
/// page shows what has been chosen so far, and the right page shows the current
/// question with one answer per image. The player then types a name, and the
/// awakening is shown before the game starts.
/// </summary>
public class UWCharacterCreationScreenUw2 : MonoBehaviour
{
    /// <summary>How long the awakening is shown before the game starts.</summary>
    public const float AwakensSeconds = 1.5f;

    /// <summary>True while any creation screen is showing.</summary>
    public static bool IsAnyOpen { get; private set; }

    /// <summary>True while the name is being typed.</summary>
    public static bool IsTypingName { get; private set; }
    /// <summary>
    /// Set for this instance only, alongside the static IsAnyOpen, by Show and Hide.
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>
    /// Must run before Show, which warns and does nothing while the data or generation is missing.
    /// It also clears the static flags.
    /// </summary>
    public void Init(DataImport pOData)
    {
        IsAnyOpen = false;
        IsTypingName = false;
        mOData = pOData;
        mOGeneration = new UWCharacterGeneration(pOData.Strings, pOData.MiscDataFiles);
        mOTextColour = UWScreenUi.GetColour(pOData.Palettes, 3, 0xC4);
        // Without settings, meFilter keeps its default, and every texture that fBuild makes uses
        // it.
        if (UWSettings.Instance != null)
            meFilter = UWSettings.Instance.TextureFilterMode;
    }

    public void Show()
    {
        // The canvas is built only after this check, so a failed Show leaves nothing on screen.
        if (mOData == null || mOGeneration == null || !mOGeneration.IsLoaded)
        {
            Debug.LogWarning("[Creation] CHRGEN.DAT or SKILLS.DAT of the second game is missing.");
            return;
        }
        fEnsureCanvas();
        UWGameStart.CreationOpened();
        // A negative time means no awakening is running, so a restarted screen never starts the
        // game by itself.
        mfAwakensTime = -1f;
        mOGeneration.ManualAttributes = UWUserSettings.ManualAttributes;
        // ManualAttributes is set before Begin so that the run starts with the player's current
        // setting.
        mOGeneration.Begin();
        mOCanvas.gameObject.SetActive(true);
        IsOpen = true;
        IsAnyOpen = true;
        fSetModal(true);
        // Hide releases the hold under this same name.
        UWGameClock.Hold("character creation");
        fRefresh();
    }

    public void Hide()
    {
        fEndTyping();
        IsOpen = false;
        IsAnyOpen = false;
        if (mOCanvas != null)
            mOCanvas.gameObject.SetActive(false);
        fSetModal(false);
        UWGameClock.Release("character creation");
    }

    /// <summary>
    /// The order matters: the awakening timer comes first, then name typing, then going back, then
    /// the gamepad stepper, the mouse press and finally the keys. A mouse press that is being
    /// followed swallows the keyboard for that frame.
    /// </summary>
    private void Update()
    {
        if (!IsOpen)
            return;
        if (mfAwakensTime >= 0f)
        {
            if (Time.unscaledTime - mfAwakensTime >= AwakensSeconds)
                fStartGame();
            return;
        }
        if (mOGeneration.CurrentStage == UWCharacterGeneration.Stage.NameCharacter)
        {
            fUpdateTyping();
            return;
        }
        // Typing is ended here as well as by Enter, so leaving the name stage by any route stops
        // the text entry.
        if (IsTypingName)
            fEndTyping();

        UnityEngine.InputSystem.Keyboard pOKeyboard = UnityEngine.InputSystem.Keyboard.current;
        // Esc or Alt+X starts over, or closes the screen on the first question.
        if (UWBack.Takes(UWBackOwner.CharacterCreation)
            || (pOKeyboard != null && pOKeyboard.altKey.isPressed && pOKeyboard.xKey.wasPressedThisFrame))
        {
            fBack();
            return;
        }
        fStepByPad();
        if (fFollowPress())
            return;
        if (pOKeyboard == null || mOArrangement.Count == 0)
            return;

        // Up and down move by a whole row of the grid, and left and right by one answer. With 3
        // columns, Down from answer 1 asks Move for answer 4.
        int iColumns = mOArrangement.Columns;
        int iChoice = miSelected;
        if (pOKeyboard.downArrowKey.wasPressedThisFrame)
            iChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, iColumns);
        else if (pOKeyboard.upArrowKey.wasPressedThisFrame)
            iChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, -iColumns);
        else if (pOKeyboard.rightArrowKey.wasPressedThisFrame)
            iChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, 1);
        else if (pOKeyboard.leftArrowKey.wasPressedThisFrame)
            iChoice = UWChargenLayoutUw2.Move(mOArrangement, miSelected, -1);
        else if (pOKeyboard.homeKey.wasPressedThisFrame || pOKeyboard.pageUpKey.wasPressedThisFrame)
            iChoice = 0;
        else if (pOKeyboard.endKey.wasPressedThisFrame || pOKeyboard.pageDownKey.wasPressedThisFrame)
            iChoice = mOArrangement.Count - 1;
        else if (UWTextEntry.EnterPressed)
        {
            // Enter chooses the lit answer rather than the answer under the pointer.
            fChoose(miSelected);
            return;
        }
        // fLight ignores an unchanged or out-of-range index, so a frame with no key press costs
        // nothing.
        fLight(iChoice);
    }

    /// <summary>
    /// On the first question Esc closes the screen. On any later question, Begin is called again as
    /// Show does, and the book is redrawn from that stage.
    /// </summary>
    private void fBack()
    {
        if (mOGeneration.CurrentStage == UWCharacterGeneration.Stage.Sex)
        {
            Hide();
            return;
        }
        mOGeneration.Begin();
        fRefresh();
    }

    /// <summary>
    /// Bottom-up row of the name box while the on-screen letter grid is shown. It is returned by
    /// fNameBoxY.
    /// </summary>
    private const int NameBoxTopAboveGrid = 174;
    /// <summary>
    /// Whether the name box was last placed for the letter grid. fUpdateTyping compares it with the
    /// grid each frame and moves the box when they differ.
    /// </summary>
    private bool mbNameAboveGrid;

    #region Pointer

    /// <summary>Follows a mouse press: the answer under the pointer is lit while
    /// the button is held and chosen when it is released.</summary>
    private bool fFollowPress()
    {
        // It returns true while a press is being followed, which tells Update to skip the keys.
        if (!UWPointer.HasMouse)
            return false;
        if (!mbPress && UWPointer.AnyPressed)
            mbPress = true;
        if (!mbPress)
            return false;
        int iAnswerUnderPointer = fAnswerUnderPointer();
        if (iAnswerUnderPointer >= 0)
            fLight(iAnswerUnderPointer);
        // While the button is held, the lit answer follows the pointer. The answer is only chosen
        // on release, and only if the pointer is then over one.
        if (UWPointer.AnyHeld)
            return true;
        mbPress = false;
        if (iAnswerUnderPointer >= 0)
            fChoose(iAnswerUnderPointer);
        return true;
    }
	
    /// <summary>
    /// The stepper gets the screen rectangles of the current answers each frame.
    /// </summary>
    private readonly UWPadEntryStepper mOPadStepper = new UWPadEntryStepper();
    private readonly System.Collections.Generic.List<Rect> mOPadRects = new System.Collections.Generic.List<Rect>();
    /// <summary>
    /// Key of the last question the stepper was opened for. A change of key reopens it.
    /// </summary>
    private string msSteppedStage;
	
    /// <summary>One key at a time over what is on the screen.</summary>
    private void fStepByPad()
    {
        // Only answers with a positive screen width are passed on, so answers that are not yet
        // laid out are left out.
        mOPadRects.Clear();
        foreach (Answer pOAnswer in mOAnswers)
        {
            Rect pScreen = UWScreenUi.ScreenRectOf(pOAnswer.Image);
            if (pScreen.width > 0f)
                mOPadRects.Add(pScreen);
        }
        // The skills question keeps its place while its answers change; any
        // other question is told apart by its answers as well.
        string psStage = mOGeneration.CurrentStage == UWCharacterGeneration.Stage.Skills
            ? mOGeneration.CurrentStage.ToString()
            : mOGeneration.CurrentStage.ToString() + "|" + string.Join("|", mOGeneration.Choices);
        // On a new question the stepper is only reopened, and stepping starts on the next frame.
        if (psStage != msSteppedStage)
        {
            msSteppedStage = psStage;
            mOPadStepper.Opened();
            return;
        }
        mOPadStepper.Update(mOPadRects, default(Rect));
        // With a gamepad in use and no mouse press being followed, whatever answer the pointer is
        // now over is lit.
        if (!UWGamepad.IsActive || mbPress)
            return;
        int iAnswer = fAnswerUnderPointer();
        if (iAnswer >= 0)
            fLight(iAnswer);
    }

    /// <summary>The answer under the pointer, -1 between answers, in original
    /// screen coordinates.</summary>
    private int fAnswerUnderPointer()
    {
        // It returns -1 when there are no answers or the pointer is off the frame.
        Vector2 pLocal;
        if (mOArrangement.Count == 0
            || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
                mOFrame, UWPointer.Position, null, out pLocal))
            return -1;
        Rect pRect = mOFrame.rect;
        // The local point is measured from the frame's left and top edges. LastRow minus it then
        // gives the bottom-up row that the layout uses, so the top pixel row 0 becomes row 199.
        int iX = Mathf.FloorToInt(pLocal.x - pRect.xMin);
        int iY = Mathf.FloorToInt(pRect.yMax - pLocal.y);
        return UWChargenLayoutUw2.AnswerAt(mOArrangement, iX, LastRow - iY);
    }

    /// <summary>Chooses an answer, by a click or Enter; after the last question
    /// the awakening is shown.</summary>
    private void fChoose(int piChoice)
    {
        // The stage is read before Choose so that the step from Confirm to Done can be told apart
        // from any other step.
        UWCharacterGeneration.Stage pePrevious = mOGeneration.CurrentStage;
        mOGeneration.Choose(piChoice);
        if (pePrevious == UWCharacterGeneration.Stage.Confirm
            && mOGeneration.CurrentStage == UWCharacterGeneration.Stage.Done)
        {
            fShowAwakens();
            return;
        }
        // Every other step, including into the name stage, is redrawn from the new stage.
        fRefresh();
    }

    /// <summary>The awakening: the hero's name over its text, shown for a
    /// moment before the game starts.</summary>
    private void fShowAwakens()
    {
        // Both pages and the name box are emptied, so only the two awakening lines stay on the
        // book.
        fClearAnswers();
        fClearLeftPage();
        UWTextLabel.Hide(mOQuestion);
        mONameBox.enabled = false;
        UWTextLabel.Hide(mONamePrompt);
        UWTextLabel.Hide(mONameTyped);

        string psAwakens = UWText.Block(mOData, 1, 273, string.Empty);
        // Both lines are centred on x 240. A text 100 pixels wide starts at 190, and the name sits
        // one font height above the text at row 0x62.
        const int iCentreX = 240;
        fText(mOAwakensName, mOGeneration.Name,
            iCentreX - fWidth(mOGeneration.Name) / 2, 0x62 + mOFont.Height);
        fText(mOAwakens, psAwakens, iCentreX - fWidth(psAwakens) / 2, 0x62);
        // Stamping the time hands control to the timer check in Update.
        mfAwakensTime = Time.unscaledTime;
    }

    private void fStartGame()
    {
        Debug.Log(string.Format("[Creation] {0}, {1} {2}, Str {3} Dex {4} Int {5}, vitality {6}, mana {7} - starting the game.",
            mOGeneration.Name, mOGeneration.SexName, mOGeneration.ClassName,
            mOGeneration.Strength, mOGeneration.Dexterity, mOGeneration.Intelligence,
            mOGeneration.MaxVitality, mOGeneration.MaxMana));
        // The result is read before Hide, and mfAwakensTime is cleared so that Update cannot start
        // the game twice.
        UWPlayerData.NewCharacter pOCharacter = mOGeneration.Result();
        mfAwakensTime = -1f;
        Hide();
        UWGameStart.StartNewCharacter(pOCharacter);
    }
    #endregion

    #region Name
    /// <summary>
    /// The entry is made once and reused. Its typed characters go to fOnTyped.
    /// </summary>
    private UWTextEntry fNameEntry()
    {
        if (mONameEntry == null)
            mONameEntry = new UWTextEntry(fOnTyped, UWTextEntry.IsTypeableAndStorable);
        return mONameEntry;
    }

    /// <summary>The name is typed on the keyboard and taken with Enter.</summary>
    private void fUpdateTyping()
    {
        // The first frame of the name stage clears the typed text and starts the text entry.
        if (!IsTypingName)
        {
            IsTypingName = true;
            msTyped = string.Empty;
            fNameEntry().Begin();
            fShowTyped();
        }
        // When the letter grid appears or goes away, the box and the typed text move together.
        if (UWLetterGrid.IsShown != mbNameAboveGrid)
        {
            fPlaceNameBox();
            fShowTyped();
        }

        UWBack.Takes(UWBackOwner.CharacterName);
        if (UWTextEntry.EnterPressed)
        {
            // Enter with nothing typed is ignored, so the name is never empty.
            if (msTyped.Length == 0)
                return;
            fEndTyping();
            // Typing ends before SetName, so the refresh that follows draws the next stage with no
            // entry active.
            mOGeneration.SetName(msTyped);
            fRefresh();
            return;
        }
        // Backspace is handled here, not by fOnTyped, and does nothing on an empty name.
        if (UWTextEntry.BackspacePressed && msTyped.Length > 0)
        {
            msTyped = msTyped.Substring(0, msTyped.Length - 1);
            fShowTyped();
        }
        fNameEntry().ReadKeys();
    }

    private void fOnTyped(char pcChar)
    {
        // Characters are dropped when no name is being typed, and a leading space is dropped too.
        if (!IsTypingName || (msTyped.Length == 0 && char.IsWhiteSpace(pcChar)))
            return;
        // The name is capped in length and in the width the name box has room for.
        if (!UWCharacterGeneration.AcceptsNameCharacter(
            msTyped.Length, fWidth(mOGeneration.QuestionText + msTyped)))
            return;
        msTyped += pcChar.ToString();
        fShowTyped();
    }

    private void fShowTyped()
    {
        // The typed text begins where the prompt ends, 3 rows lower than the box, to match the
        // prompt.
        int iY = fNameBoxY() - 3;
        fText(mONameTyped, msTyped,
            NameTextLeft + fWidth(mOGeneration.QuestionText), iY);
    }

    private void fEndTyping()
    {
        IsTypingName = false;
        if (mONameEntry != null)
            mONameEntry.End();
    }

    /// <summary>Where the name box is: above the letter grid while that is
    /// shown, otherwise where a question line would be.</summary>
    private static int fNameBoxY()
    {
        // Without the grid, the box takes the question row of a one-answer layout with a question,
        // 16 pixels high.
        return UWLetterGrid.IsShown ? NameBoxTopAboveGrid : UWChargenLayoutUw2.Arrange(0, 1, 16, true).QuestionY;
    }

    private void fPlaceNameBox()
    {
        int iY = fNameBoxY();
        mbNameAboveGrid = UWLetterGrid.IsShown;
        // Image 6 is the box picture, drawn opaque at the left edge of the question column.
        fPicture(mONameBox, 6, false, QuestionLeft, iY);
        fText(mONamePrompt, mOGeneration.QuestionText, NameTextLeft, iY - 3);
    }
    #endregion

    #region Page
    /// <summary>
    /// Left edge and width of the right page's question column, in pixels.
    /// </summary>
    private const int QuestionLeft = 164;
    private const int QuestionWidth = 145;
    private const int NameTextLeft = 168;
    /// <summary>
    /// Highest bottom-up row. fRow maps it to the top of the canvas.
    /// </summary>
    private const int LastRow = 199;

    /// <summary>Shows the left page and the current question with its answers.</summary>
    private void fRefresh()
    {
        // The old answers are destroyed and the left page is redrawn before the question is laid
        // out.
        fClearAnswers();
        fShowLeftPage();

        UWCharacterGeneration.Stage eStage = mOGeneration.CurrentStage;
        mONameBox.enabled = false;
        UWTextLabel.Hide(mONamePrompt);
        UWTextLabel.Hide(mONameTyped);
        UWTextLabel.Hide(mOQuestion);
        // Clearing the arrangement leaves keys and the pointer nothing to act on in the name and
        // Done stages.
        mOArrangement = default(UWChargenLayoutUw2.Arrangement);
        if (eStage == UWCharacterGeneration.Stage.NameCharacter)
        {
            fPlaceNameBox();
            return;
        }
        if (eStage == UWCharacterGeneration.Stage.Done)
            return;

        // The body question shows faces over their own background, image 3. Every other question
        // uses image 0 with a text label.
        bool bFaces = eStage == UWCharacterGeneration.Stage.Body;
        int iBackground = bFaces ? FaceBackgroundImage : 0;
        Texture2D pOBackground = fImage(iBackground, false);
        // Without a background image, no answers are made and the arrangement stays empty.
        if (pOBackground == null)
            return;

        bool bQuestion = !string.IsNullOrEmpty(mOGeneration.QuestionText);
        // The grid is sized from the count of choices and the background's size, leaving room for
        // a question line when there is one.
        mOArrangement = UWChargenLayoutUw2.Arrange(mOGeneration.Choices.Count, pOBackground.width, pOBackground.height, bQuestion);
        if (bQuestion)
        {
            // The question is centred in the 145-pixel column. A text 45 wide starts at 164 + 50 =
            // 214.
            fText(mOQuestion, mOGeneration.QuestionText,
                QuestionLeft + (QuestionWidth - fWidth(mOGeneration.QuestionText)) / 2,
                mOArrangement.QuestionY - 3);
        }
        // Faces run in order from the first face of the chosen sex. The third female face, choice
        // 2, is image 14.
        int iSelectedFirstImage = mOGeneration.IsFemale ? FemaleFaceFirstImage : MaleFaceFirstImage;
        int iX = 0, iY = 0;
        for (int iChoice = 0; iChoice < mOArrangement.Count; iChoice++)
        {
            UWChargenLayoutUw2.Place(mOArrangement, iChoice, out iX, out iY);
            Answer pOAnswer = new Answer { Image = UWUiKit.CreateRawImageAt(mOFrame, "Answer", iX, fRow(iY)) };
            UWScreenUi.SetTexture(pOAnswer.Image, pOBackground);
            if (bFaces)
            {
                pOAnswer.Portrait = UWUiKit.CreateRawImageAt(pOAnswer.Image.transform, "Face", 0, 0);
                UWScreenUi.SetTexture(pOAnswer.Portrait, fImage(iSelectedFirstImage + iChoice, true));
            }
            else
            {
                string psAnswer = mOGeneration.Choices[iChoice];
                pOAnswer.Label = UWUiKit.CreateRawImageAt(pOAnswer.Image.transform, "Text",
                    (mOArrangement.Width - fWidth(psAnswer)) / 2, 3);
                UWScreenUi.SetText(pOAnswer.Label, mOFont, psAnswer, mOTextColour, mOArrangement.Width, false);
            }
            mOAnswers.Add(pOAnswer);
        }
        // Only the skills question keeps the lit answer, clamped into range, while its answers
        // change. Every other question starts on the first answer.
        miSelected = eStage == UWCharacterGeneration.Stage.Skills
            ? Mathf.Clamp(miSelected, 0, mOArrangement.Count - 1) : 0;
        // Forcing is needed because the rebuilt answers all show the unlit image, even when the
        // index is unchanged.
        fLight(miSelected, true);
    }

    /// <summary>Lights an answer by swapping the image behind it for the next
    /// one, and puts the previous one back.</summary>
    private void fLight(int piAnswer, bool pbForce = false)
    {
        // It returns without change for an index out of range, or for the current answer unless
        // forced.
        if (piAnswer < 0 || piAnswer >= mOAnswers.Count || (piAnswer == miSelected && !pbForce))
            return;
        // The lit image is always the next index after the unlit one: 0 and 1 for text answers, 3
        // and 4 for faces.
        int iBackground = mOGeneration.CurrentStage == UWCharacterGeneration.Stage.Body ? FaceBackgroundImage : 0;
        if (miSelected >= 0 && miSelected < mOAnswers.Count)
            UWScreenUi.SetTexture(mOAnswers[miSelected].Image, fImage(iBackground, false));
        miSelected = piAnswer;
        UWScreenUi.SetTexture(mOAnswers[miSelected].Image, fImage(iBackground + 1, false));
    }

    /// <summary>What is chosen so far, on the left page.</summary>
    private void fShowLeftPage()
    {
        fClearLeftPage();
        UWCharacterGeneration.Stage eStage = mOGeneration.CurrentStage;
        // Sex is shown once the player is past its question.
        if (eStage > UWCharacterGeneration.Stage.Sex)
            fText(mOSex, mOGeneration.SexName, 0x11, 0xB2);
        // A negative class means none has been chosen yet, so class, attributes and skills stay
        // hidden.
        if (mOGeneration.CharacterClass >= 0)
        {
            string psClass = mOGeneration.ClassName;
            fText(mOClass, psClass, 143 - fWidth(psClass), 0xB2);
            int[] aiValues = { mOGeneration.Strength, mOGeneration.Dexterity, mOGeneration.Intelligence, mOGeneration.MaxVitality };
            for (int iAttribute = 0; iAttribute < aiValues.Length; iAttribute++)
            {
                // The four attributes go down the page in rows 150, 132, 114 and 96, with their
                // values right-aligned on x 140.
                int iY = 0x96 - iAttribute * 18;
                string psValue = aiValues[iAttribute].ToString();
                fText(mOAttributeLabels[iAttribute], mOGeneration.GetAttributeLabel(iAttribute), 0x5D, iY);
                fText(mOAttributeValues[iAttribute], psValue, 140 - fWidth(psValue), iY);
            }
            int iShown = 0;
            // The twenty skill classes are scanned and the first six that are not zero are shown,
            // 11 rows apart from row 67, with values right-aligned on x 125.
            for (int iSkillClass = 0; iSkillClass < 20 && iShown < 6; iSkillClass++)
            {
                int iValue = mOGeneration.GetSkill(iSkillClass);
                if (iValue == 0)
                    continue;
                int iY = 0x43 - iShown * 11;
                string psValue = iValue.ToString();
                fText(mOSkillLabels[iShown], mOGeneration.GetSkillName(iSkillClass), 0x1E, iY);
                fText(mOSkillValues[iShown], psValue, 125 - fWidth(psValue), iY);
                iShown++;
            }
        }
        if (eStage > UWCharacterGeneration.Stage.Body)
        {
            // Bodies are grouped by sex, BodyVariations to each. Female body 2 is 17 + 5 + 2 =
            // image 24.
            Texture2D pOBody = fImage(BodyFirstImage + (mOGeneration.IsFemale ? 1 : 0) * BodyVariations + mOGeneration.Body, true);
            if (pOBody != null)
            {
                UWScreenUi.SetTexture(mOBody, pOBody);
                const int iPaperLeft = 15, iPaperTop = 0xA5;
                const int iPaperWidth = 65, iPaperHeight = 94;
                // The body is centred in a 65 by 94 area whose top is row 165. A 45 by 80 body
                // lands at x 25, row 158.
                UWScreenUi.Place(mOBody, iPaperLeft + (iPaperWidth - pOBody.width) / 2, fRow(iPaperTop - (iPaperHeight - pOBody.height) / 2));
            }
        }
        if (!string.IsNullOrEmpty(mOGeneration.Name))
            fText(mOName, mOGeneration.Name, 0x11 + (126 - fWidth(mOGeneration.Name)) / 2, 0xBD);
    }

    /// <summary>
    /// Every left-page image and both awakening lines are hidden.
    /// </summary>
    private void fClearLeftPage()
    {
        UWTextLabel.Hide(mOSex);
        UWTextLabel.Hide(mOClass);
        UWTextLabel.Hide(mOName);
        mOBody.enabled = false;
        for (int i = 0; i < mOAttributeLabels.Length; i++)
        {
            UWTextLabel.Hide(mOAttributeLabels[i]);
            UWTextLabel.Hide(mOAttributeValues[i]);
        }
        for (int i = 0; i < mOSkillLabels.Length; i++)
        {
            UWTextLabel.Hide(mOSkillLabels[i]);
            UWTextLabel.Hide(mOSkillValues[i]);
        }
        UWTextLabel.Hide(mOAwakensName);
        UWTextLabel.Hide(mOAwakens);
    }

    /// <summary>
    /// Fixed slots: four attribute rows and six skill rows, filled in by fEnsureCanvas.
    /// </summary>
    private readonly UnityEngine.UI.RawImage[] mOAttributeLabels = new UnityEngine.UI.RawImage[4];
    private readonly UnityEngine.UI.RawImage[] mOAttributeValues = new UnityEngine.UI.RawImage[4];
    private readonly UnityEngine.UI.RawImage[] mOSkillLabels = new UnityEngine.UI.RawImage[6];
    private readonly UnityEngine.UI.RawImage[] mOSkillValues = new UnityEngine.UI.RawImage[6];

    private void fClearAnswers()
    {
        // Labels and faces are children of their answer image, so destroying the image removes
        // them as well.
        foreach (Answer pOAnswer in mOAnswers)
            Destroy(pOAnswer.Image.gameObject);
        mOAnswers.Clear();
        // Dropping the press stops a click started on the old question from choosing on the new
        // one.
        mbPress = false;
    }
    #endregion

    #region Drawing
    private void fText(UnityEngine.UI.RawImage pOImage, string psText, int piX, int piY)
    {
        // Empty text hides the image instead of drawing it.
        if (string.IsNullOrEmpty(psText))
        {
            UWTextLabel.Hide(pOImage);
            return;
        }
        UWScreenUi.Place(pOImage, piX, fRow(piY));
        // The label is made one pixel wider than the measured text.
        UWScreenUi.SetText(pOImage, mOFont, psText, mOTextColour, fWidth(psText) + 1, false);
    }

    private void fPicture(UnityEngine.UI.RawImage pOImage, int piIndex, bool pbTransparent, int piX, int piY)
    {
        UWScreenUi.SetTexture(pOImage, fImage(piIndex, pbTransparent));
        UWScreenUi.Place(pOImage, piX, fRow(piY));
    }

    /// <summary>
    /// Turns a bottom-up row into a top-down one: row 0xB2 (178) becomes 21.
    /// </summary>
    private static int fRow(int piY)
    {
        return LastRow - piY;
    }

    private int fWidth(string psText)
    {
        // It gives 0 with no font or no text, which keeps the centring sums valid.
        return mOFont != null && !string.IsNullOrEmpty(psText) ? mOFont.MeasureText(psText) : 0;
    }
    #endregion

    #region Art
    private UnityEngine.Canvas mOCanvas;
    private RectTransform mOFrame;
    private UnityEngine.UI.RawImage mOBackground;
    private UnityEngine.UI.RawImage mOQuestion;
    private UnityEngine.UI.RawImage mONameBox;
    private UnityEngine.UI.RawImage mONamePrompt;
    private UnityEngine.UI.RawImage mONameTyped;
    private UnityEngine.UI.RawImage mOSex;
    private UnityEngine.UI.RawImage mOClass;
    private UnityEngine.UI.RawImage mOName;
    private UnityEngine.UI.RawImage mOBody;
    private UnityEngine.UI.RawImage mOAwakensName;
    private UnityEngine.UI.RawImage mOAwakens;
    private UWFont mOFont;
    private Color32 mOTextColour;
    /// <summary>
    /// Taken from settings in Init and used for every texture built.
    /// </summary>
    private FilterMode meFilter;
    private string msTyped = string.Empty;
    /// <summary>
    /// Grid of the current answers. Its default, with a count of 0, means there is nothing to
    /// choose.
    /// </summary>
    private UWChargenLayoutUw2.Arrangement mOArrangement;
    /// <summary>
    /// Index of the lit answer in mOAnswers.
    /// </summary>
    private int miSelected;
    /// <summary>
    /// Set while a mouse press is being followed, from the press until its release.
    /// </summary>
    private bool mbPress;
    /// <summary>
    /// Unscaled time the awakening began, or negative when none is showing.
    /// </summary>
    private float mfAwakensTime = -1f;

    /// <summary>The images of this page: the answer background, unlit and lit,
    /// the one behind the faces, the faces of each sex and the bodies of each.</summary>
    private const int BookIndex = 0;
    /// <summary>
    /// Image indices within the creation images.
    /// </summary>
    private const int FaceBackgroundImage = 3;
    private const int MaleFaceFirstImage = 7;
    private const int FemaleFaceFirstImage = 12;
    private const int BodyFirstImage = 17;
    private const int BodyVariations = 5;

    private UWDataImport.DataImport mOData;
    private UWCharacterGeneration mOGeneration;
    private readonly List<Answer> mOAnswers = new List<Answer>();
    /// <summary>
    /// Keyed by image index times two, plus one when index 0 is see-through: image 7 transparent is
    /// key 15. A failed build stores null, so it is not tried again.
    /// </summary>
    private readonly Dictionary<int, Texture2D> mOImages = new Dictionary<int, Texture2D>();
    private UWTextEntry mONameEntry;
    private UWControlScheme mOControls;

    private Texture2D fImage(int piIndex, bool pbZeroTransparent)
    {
        // The same image is cached apart in each transparency mode because the alpha differs.
        int iKey = piIndex * 2 + (pbZeroTransparent ? 1 : 0);
        if (mOImages.TryGetValue(iKey, out Texture2D pOImage))
            return pOImage;
        pOImage = fBuild(UWTexture.TextureTypes.Chargen, piIndex, pbZeroTransparent);
        mOImages[iKey] = pOImage;
        return pOImage;
    }

    private Texture2D fBuild(UWTexture.TextureTypes peType, int piIndex, bool pbZeroTransparent)
    {
        UWTexture pOTexture;
        try
        {
            // An index the texture set does not have counts as a missing image.
            pOTexture = mOData.Textures != null ? mOData.Textures.GetTextureByType(peType, piIndex) : null;
        }
        catch (System.ArgumentOutOfRangeException)
        {
            pOTexture = null;
        }
        // Null is returned for a missing or empty image. Callers then skip or leave that picture.
        if (pOTexture == null || pOTexture.PaletteIndices == null || pOTexture.Width <= 0 || pOTexture.Height <= 0)
            return null;

        // PaletteIndices are top-down, the uploaded pixels bottom-up.
        byte[] aiPixels = UWUploadPixels.FromTexture(pOTexture, UWColourVision.Filter);
        byte[] aiIndices = pOTexture.PaletteIndices;
        int iWidth = pOTexture.Width;
        int iHeight = pOTexture.Height;
        // Only the alpha byte of each pixel is written. Source row y goes to row height minus 1
        // minus y, so in a 10-row image row 0 lands on row 9.
        for (int y = 0; y < iHeight; y++)
            for (int x = 0; x < iWidth; x++)
            {
                int iSource = y * iWidth + x;
                // A pixel is opaque unless see-through mode is on and its palette index is 0.
                // Pixels past the end of the index array stay opaque.
                bool bAlpha = !pbZeroTransparent || iSource >= aiIndices.Length || aiIndices[iSource] != 0;
                aiPixels[((iHeight - 1 - y) * iWidth + x) * 4 + 3] = (byte)(bAlpha ? 255 : 0);
            }
        return UWTextureFactory.Upload(aiPixels, iWidth, iHeight, meFilter, TextureWrapMode.Clamp,
            "UW2 creation " + peType.ToString() + " " + piIndex, false);
    }

    /// <summary>Guards keyboard play the way the other screens do: keys while
    /// creating a character move no underlying object.</summary>
    private void fSetModal(bool pbModal)
    {
        // The control scheme is looked up once, and later calls reuse it when it was found.
        if (mOControls == null)
            mOControls = UWScene.ControlScheme;
        if (mOControls != null)
            mOControls.SetUiModal("character creation", pbModal);
        // The pointer is only shown here, on opening. Closing leaves it as it is.
        if (pbModal)       // the pointer is needed to choose
            UWPointer.IsShown = true;
    }

    private void fEnsureCanvas()
    {
        // Built once. Show reuses the canvas on later openings.
        if (mOCanvas != null)
            return;

        mOFont = mOData.Fonts.Get(UWFonts.FontType.Chargen);
        mOCanvas = UWScreenUi.CreateCanvas(transform, "UW2 Character Creation", 96, out mOFrame);
        mOBackground = UWUiKit.CreateRawImageAt(mOFrame, "Book", 0, 0);
        // The book is built directly and not through fImage, so it is not cached.
        UWScreenUi.SetTexture(mOBackground, fBuild(UWTexture.TextureTypes.ChargenBook, BookIndex, false));
        // Images are made in draw order, since later siblings of a canvas draw on top. The body
        // and the texts lie over the book, and answers made later by fRefresh lie over all of
        // them.
        mOBody = UWUiKit.CreateRawImageAt(mOFrame, "Body", 0, 0);
        mOSex = UWUiKit.CreateRawImageAt(mOFrame, "Sex", 0, 0);
        mOClass = UWUiKit.CreateRawImageAt(mOFrame, "Class", 0, 0);
        mOName = UWUiKit.CreateRawImageAt(mOFrame, "Name", 0, 0);
        for (int i = 0; i < mOAttributeLabels.Length; i++)
        {
            mOAttributeLabels[i] = UWUiKit.CreateRawImageAt(mOFrame, "Attribute", 0, 0);
            mOAttributeValues[i] = UWUiKit.CreateRawImageAt(mOFrame, "AttributeValue", 0, 0);
        }
        for (int i = 0; i < mOSkillLabels.Length; i++)
        {
            mOSkillLabels[i] = UWUiKit.CreateRawImageAt(mOFrame, "Skill", 0, 0);
            mOSkillValues[i] = UWUiKit.CreateRawImageAt(mOFrame, "SkillValue", 0, 0);
        }
        mOQuestion = UWUiKit.CreateRawImageAt(mOFrame, "Question", 0, 0);
        mONameBox = UWUiKit.CreateRawImageAt(mOFrame, "NameBox", 0, 0);
        mONamePrompt = UWUiKit.CreateRawImageAt(mOFrame, "NamePrompt", 0, 0);
        mONameTyped = UWUiKit.CreateRawImageAt(mOFrame, "NameTyped", 0, 0);
        mOAwakensName = UWUiKit.CreateRawImageAt(mOFrame, "AwakensName", 0, 0);
        mOAwakens = UWUiKit.CreateRawImageAt(mOFrame, "Awakens", 0, 0);
        mONameBox.enabled = false;
        mOBody.enabled = false;
        // The canvas stays hidden until Show has started the generation.
        mOCanvas.gameObject.SetActive(false);
    }
    #endregion

    #region Answers
    /// <summary>
    /// One answer on the right page. Label is set for text answers and Portrait for faces, and both
    /// are children of Image.
    /// </summary>
    private class Answer
    {
        public UnityEngine.UI.RawImage Image;
        public UnityEngine.UI.RawImage Label;
        public UnityEngine.UI.RawImage Portrait;
    }
    #endregion
}
