using UnityEngine;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The modern interface's yes/no box: the question the game asks, with OK and Cancel under it.
/// It frees the pointer while it asks and locks it again once answered when it was locked before
/// (or when a use asked it to). While it shows, clicks on the world wait.
/// </summary>
public sealed class UWModernQuestion : MonoBehaviour
{
    private const float Width = 360f;
    private const float Pad = 12f;
    private const float ButtonHeight = 28f;

    public static UWModernQuestion Instance { get; private set; }

    private static bool msbLockWhenAnswered;

    private UWKitRows mOKit;
    private Rect mOScreenRect;
    private bool mbShown;

    /// <summary>A question box is up and waits for its answer.</summary>
    public static bool IsBlocking
    {
        get { return Instance != null && Instance.mbShown; }
    }

    /// <summary>Locks the pointer once the question now asked is answered.</summary>
    public static void LockWhenAnswered()
    {
        msbLockWhenAnswered = true;
    }

    public bool Contains(Vector2 pOPointer)
    {
        return mbShown && mOScreenRect.Contains(pOPointer);
    }

    private void Awake()
    {
        Instance = this;
        mOKit = new UWKitRows(transform, UWUiSorting.ModernQuestion);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        mOKit.Dispose();
    }

    private void LateUpdate()
    {
        IUWModernSession lOSession = UWModernUi.Session;
        bool lbAsking = UWModernUi.IsActive && lOSession != null && UWModernUi.IsShowingOrTalking
            && lOSession.Messages.IsAskingYesNo;
        if (lbAsking && !mbShown)
        {
            // The box needs the pointer; the one who held it gets it back after.
            if (!UWModernPointer.IsFree)
            {
                UWModernPointer.Free(false);
                msbLockWhenAnswered = true;
            }
        }
        else if (!lbAsking && mbShown)
        {
            mOScreenRect = Rect.zero;
            if (msbLockWhenAnswered && !UWModernPointer.HoldToLook)
            {
                UWModernPointer.Lock();
            }
            msbLockWhenAnswered = false;
        }
        mbShown = lbAsking;
        mOKit.Begin(lbAsking, lbAsking, true, false);
        if (lbAsking)
        {
            fDraw(lOSession.Messages);
        }
        mOKit.End();
    }

    private void fDraw(IUWModernMessages pOMessages)
    {
        string lsQuestion = pOMessages.YesNoQuestion ?? string.Empty;
        float lfTextWidth = Width - 2f * Pad;
        float lfText = Mathf.Max(24f, mOKit.ParagraphHeight(lsQuestion, lfTextWidth, false));
        float lfHeight = Pad + lfText + Pad + ButtonHeight + Pad;
        Rect lOBox = mOKit.Dialog(mOKit.Width, Width, (720f - lfHeight) * 0.5f, lfHeight);
        float lfScale = UWGuiTheme.Scale;
        mOScreenRect = new Rect(lOBox.x * lfScale, Screen.height - lOBox.yMax * lfScale, lOBox.width * lfScale, lOBox.height * lfScale);
        mOKit.Ground(lOBox, UWWindowGroundEnum.Window);
        mOKit.Frame(lOBox);
        mOKit.Paragraph(lOBox.x + Pad, lOBox.y + Pad, lfTextWidth, lsQuestion, false);
        float lfButton = (lfTextWidth - Pad) * 0.5f;
        float lfY = lOBox.yMax - Pad - ButtonHeight;
        if (mOKit.Action(new Rect(lOBox.x + Pad, lfY, lfButton, ButtonHeight), UWText.T("hud.question.ok")))
        {
            pOMessages.AnswerYesNo(true);
        }
        else if (mOKit.Action(new Rect(lOBox.x + 2f * Pad + lfButton, lfY, lfButton, ButtonHeight), UWText.T("hud.question.cancel")))
        {
            pOMessages.AnswerYesNo(false);
        }
    }
}
