/// <summary>
/// The classic interface rules. Nothing here reads the data files or
/// keeps state: the game pins a scheme once, and every decision that
/// differs between the rules routes through it.
/// </summary>
public sealed class UWClassicUiScheme : IUWUiScheme
{
    /// <summary>
    /// The only instance; the private constructor keeps it that way.
    /// </summary>
    public static readonly UWClassicUiScheme Instance = new UWClassicUiScheme();

    private UWClassicUiScheme()
    {
    }

    public UWDataImport.UWData.UWUiSchemePolicy Policy
    {
        get { return UWDataImport.UWData.UWUiSchemePolicy.Classic; }
    }

    private static UWGameUI fUi()
    {
        return UWScene.GameUi;
    }

    /// <summary>
    /// The classic rules keep the log at its classic width.
    /// </summary>
    public int ShownLogWidth(int piClassicWidth)
    {
        return piClassicWidth;
    }

    public System.Collections.Generic.List<string> WrapShownLog(UWDataImport.UWData.UWFont pOFont, string psText, int piClassicWidth)
    {
        return UWDataImport.UWData.UWMessageLogModel.WrapForPaging(pOFont, psText, piClassicWidth);
    }

    public int ShownLogLines
    {
        get
        {
            UWGameUI lOUi = fUi();
            // Falls back to 5 lines when no game UI exists.
            return lOUi != null ? lOUi.MessageLog.LogLineCount : 5;
        }
    }

    /// <summary>
    /// The classic rules never unlock the pointer.
    /// </summary>
    public bool IsPointerUnlocked
    {
        get { return false; }
    }

    public bool IsPointerOverInterface(UnityEngine.Vector2 pOAt)
    {
        // If the screen in question is missing, nothing counts as interface, so presses fall to
        // the world.
        if (UWGameRun.IsSecondGameWorld)
        {
            // The second game's screen: everything outside its view
            // window is interface.
            return UWGameScreenUw2.Current != null && !UWGameScreenUw2.Current.IsInViewWindow(pOAt);
        }
        // Only the game area of the classic screen is playfield.
        UWGameUI lOUi = fUi();
        return lOUi != null && !lOUi.ClassicScreen.IsScreenPositionInGameArea(pOAt);
    }

    /// <summary>
    /// Always tests the classic game area, even in the second game world, unlike
    /// IsPointerOverInterface.
    /// </summary>
    public bool IsPointerOutsideView(UnityEngine.Vector2 pOAt)
    {
        UWGameUI lOUi = fUi();
        return lOUi != null && !lOUi.ClassicScreen.IsScreenPositionInGameArea(pOAt);
    }

    /// <summary>A press aims the cursor's way only over the view.</summary>
    public bool PressAimsAtWorld(bool pbFromPad)
    {
        // Without a game UI, every press aims at the world. The pad flag does not change the
        // answer.
        UWGameUI lOUi = fUi();
        return lOUi == null
            || lOUi.ClassicScreen.IsScreenPositionInGameArea(UWPointer.Position);
    }

    public UWDataImport.UWData.UWAttackKindSource AttackKindSource
    {
        get { return UWDataImport.UWData.UWAttackKindSource.Cursor; }
    }

    /// <summary>
    /// Only a right press inside the view yields a target; a left press never does. pOAt is set to
    /// the pointer even when false is returned.
    /// </summary>
    public bool TryGetSpellTargetPoint(bool pbRightPressed, bool pbLeftPressed, out UnityEngine.Vector2 pOAt)
    {
        pOAt = UWPointer.Position;
        UWGameUI lOUi = fUi();
        bool lbInGameArea = lOUi == null || lOUi.ClassicScreen.IsScreenPositionInGameArea(pOAt);
        if (!lbInGameArea)
        {
            return false;
        }
        return pbRightPressed;
    }

    public IUWConversationChoiceRows ConversationChoiceRows
    {
        get
        {
            UWConversationController lOConv = UWScene.ConversationController;
            return lOConv != null ? lOConv.ClassicChoiceRows : null;
        }
    }

    public UnityEngine.Rect ConversationHistoryRect
    {
        // The classic rules have no history area, so an empty rect is returned.
        get { return default(UnityEngine.Rect); }
    }

    public bool TryBeginUseFromWorld(UWDataImport.UWData.UWObject pOItem)
    {
        // Never starts use from the world under these rules, so callers take another path.
        return false;
    }
}
