using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// The on-screen letter keyboard a typing prompt opens when the pad is in hand: the grid of
/// UWLetterGridLayout, walked with the d-pad, South typing the key under the focus, West deleting,
/// North changing case, Start done and East cancelling. The bottom row's keys do the same by
/// pointer or pad. It runs on a kit window of its own, over everything but the debug panel.
/// </summary>
public static class UWLetterGrid
{
    private static Runner msORunner;

    /// <summary>Whether the grid is up.</summary>
    public static bool IsShown
    {
        get { return msORunner != null && msORunner.Open; }
    }

    /// <summary>
    /// Opens the grid for a typing prompt, whose letters, delete, done and cancel it drives. A
    /// grid already open is handed to the new prompt.
    /// </summary>
    public static void Show(Action<char> pFType, Action pFDelete, Action pFDone, Action pFCancel)
    {
        if (msORunner == null)
        {
            GameObject lOHost = new GameObject("Letter Grid");
            UnityEngine.Object.DontDestroyOnLoad(lOHost);
            msORunner = lOHost.AddComponent<Runner>();
        }
        msORunner.Begin(pFType, pFDelete, pFDone, pFCancel);
    }

    /// <summary>Opens the grid only when the pad is what the player is using.</summary>
    public static void ShowForPad(Action<char> pFType, Action pFDelete, Action pFDone, Action pFCancel)
    {
        if (UWGamepad.IsActive) Show(pFType, pFDelete, pFDone, pFCancel);
    }

    public static void Hide()
    {
        if (msORunner != null) msORunner.Open = false;
    }

    /// <summary>What a bottom-row key does, in the row's order.</summary>
    private enum BottomEnum { Case, Space, Delete, Done, Cancel }

    private static readonly string[] msBottomKeys = { "grid.key.case", "grid.key.space", "grid.key.delete", "grid.key.done", "grid.key.cancel" };

    /// <summary>The window and the pad's hold on it.</summary>
    private sealed class Runner : MonoBehaviour
    {
        public bool Open;
        private UWKitRows mOKit;
        private Action<char> mFType;
        private Action mFDelete, mFDone, mFCancel;
        private int miRow, miColumn, miWanted;
        private bool mbUpper = true;
        private int miOpenedFrame = -1;

        public void Begin(Action<char> pFType, Action pFDelete, Action pFDone, Action pFCancel)
        {
            mFType = pFType;
            mFDelete = pFDelete;
            mFDone = pFDone;
            mFCancel = pFCancel;
            miRow = miColumn = miWanted = 0;
            miOpenedFrame = Time.frameCount;
            Open = true;
        }

        private void Update()
        {
            // The press that opened the grid is not also a key of it.
            if (!Open || Time.frameCount == miOpenedFrame) return;
            Gamepad lOPad = Gamepad.current;
            if (lOPad == null) return;
            UWLetterGridLayout lOLayout = UWLetterGridLayout.Current;
            int liDx = (lOPad.dpad.right.wasPressedThisFrame ? 1 : 0) - (lOPad.dpad.left.wasPressedThisFrame ? 1 : 0);
            int liDy = (lOPad.dpad.down.wasPressedThisFrame ? 1 : 0) - (lOPad.dpad.up.wasPressedThisFrame ? 1 : 0);
            if (liDx != 0 || liDy != 0) lOLayout.Move(ref miRow, ref miColumn, ref miWanted, liDx, liDy);
            if (lOPad.buttonSouth.wasPressedThisFrame) fPress(lOLayout, miRow, lOLayout.KeyOfColumn(miRow, miColumn));
            else if (lOPad.buttonWest.wasPressedThisFrame) fBottom(BottomEnum.Delete);
            else if (lOPad.buttonNorth.wasPressedThisFrame) fBottom(BottomEnum.Case);
            else if (lOPad.startButton.wasPressedThisFrame) fBottom(BottomEnum.Done);
            else if (lOPad.buttonEast.wasPressedThisFrame) fBottom(BottomEnum.Cancel);
        }

        private void fPress(UWLetterGridLayout pOLayout, int piRow, int piKey)
        {
            if (piRow == pOLayout.BottomRow)
            {
                fBottom((BottomEnum)piKey);
                return;
            }
            if (mFType != null) mFType(pOLayout.KeyAt(piRow, piKey).Shown(mbUpper));
        }

        private void fBottom(BottomEnum peKey)
        {
            switch (peKey)
            {
                case BottomEnum.Case: mbUpper = !mbUpper; break;
                case BottomEnum.Space: if (mFType != null) mFType(' '); break;
                case BottomEnum.Delete: if (mFDelete != null) mFDelete(); break;
                case BottomEnum.Done: Open = false; if (mFDone != null) mFDone(); break;
                case BottomEnum.Cancel: Open = false; if (mFCancel != null) mFCancel(); break;
            }
        }

        private void LateUpdate()
        {
            if (mOKit == null)
            {
                mOKit = new UWKitRows(transform, UWUiSorting.LetterGrid);
            }
            mOKit.Begin(Open, false, false, false);
            if (!Open) return;
            UWLetterGridLayout lOLayout = UWLetterGridLayout.Current;
            float lfKey = UWGuiTheme.LetterGridKeySize + 4f;
            float lfWidth = UWLetterGridLayout.Columns * lfKey + 16f;
            float lfHeight = lOLayout.Rows * lfKey + UWGuiTheme.LetterGridHintSize + 24f;
            Rect lOPanel = new Rect((mOKit.Width - lfWidth) / 2f, 720f - lfHeight - 16f, lfWidth, lfHeight);
            mOKit.Fill(lOPanel, UWGuiTheme.Current.LetterGridPanel);
            UWKitRows.HelpLook lOLook = new UWKitRows.HelpLook
            {
                Size = UWGuiTheme.LetterGridKeySize * 3 / 4, Colour = UWGuiTheme.Current.Text, Anchor = TextAnchor.MiddleCenter
            };
            int liFocusKey = lOLayout.KeyOfColumn(miRow, miColumn);
            for (int liRow = 0; liRow < lOLayout.Rows; liRow++)
            {
                int liSpan = lOLayout.SpanOf(liRow);
                for (int liKey = 0; liKey < lOLayout.KeysIn(liRow); liKey++)
                {
                    Rect lOKey = new Rect(lOPanel.x + 8f + liKey * liSpan * lfKey, lOPanel.y + 8f + liRow * lfKey,
                        liSpan * lfKey - 4f, lfKey - 4f);
                    bool lbFocus = liRow == miRow && liKey == liFocusKey;
                    string lsText = liRow == lOLayout.BottomRow ? UWText.T(msBottomKeys[liKey])
                        : lOLayout.KeyAt(liRow, liKey).Shown(mbUpper).ToString();
                    Color lOGround = lbFocus ? UWGuiTheme.Current.LetterGridFocus : UWGuiTheme.Current.LetterGridKey;
                    if (mOKit.HelpButton(lOKey, lsText, lOLook, lOGround, UWGuiTheme.Current.LetterGridFocus, UWGuiTheme.Current.Text))
                    {
                        miRow = liRow;
                        miColumn = miWanted = liKey * liSpan;
                        fPress(lOLayout, liRow, liKey);
                    }
                }
            }
            UWKitRows.HelpLook lOHint = new UWKitRows.HelpLook
            {
                Size = UWGuiTheme.LetterGridHintSize, Colour = UWGuiTheme.LetterGridHint, Anchor = TextAnchor.MiddleCenter
            };
            string lsHints = "A " + UWText.T("grid.hint.type") + "   X " + UWText.T("grid.hint.delete") + "   Y "
                + UWText.T("grid.hint.case") + "   Start " + UWText.T("grid.hint.done");
            mOKit.HelpText(new Rect(lOPanel.x, lOPanel.yMax - UWGuiTheme.LetterGridHintSize - 8f, lOPanel.width,
                UWGuiTheme.LetterGridHintSize + 4f), lsHints, lOHint);
            mOKit.End();
        }

        private void OnDestroy()
        {
            if (mOKit != null) mOKit.Dispose();
            if (msORunner == this) msORunner = null;
        }
    }
}
