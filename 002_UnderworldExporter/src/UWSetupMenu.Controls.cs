using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>The Controls panel's pad tab: the pad's page and its buttons, changed by pressing the new button.</summary>
public partial class UWSetupMenu
{
    /// <summary>The pad's tab is shown instead of the keyboard's.</summary>
    private bool mbControlsGamepadTab;

    private Vector2 mOGamepadScroll;
    private float mfGamepadContent;

    /// <summary>The pad tab under the tab strip: its page and the buttons, scrolled, then the notice and Back to default.</summary>
    private void fDrawGamepadTab(Rect pODialog, float pfLeft, float pfInner, float pfTop)
    {
        // The list stops 90 above the panel's bottom, leaving room for the notice at 82 and the
        // Back to default button at 46.
        Rect lORect = new Rect(pfLeft, pfTop, pfInner, pODialog.yMax - 90f - pfTop);
        float lfWidth = lORect.width - TabScrollBar;
        // The content height is the one measured last frame, because the rows are only measured
        // while drawn; on the first frame the view's own height is used.
        mOGamepadScroll = mOPassRows.BeginScroll(lORect, mOGamepadScroll, new Rect(0, 0, lfWidth, Mathf.Max(lORect.height, mfGamepadContent)));
        float lfAt = mOPassPages.Draw(mOGamepadPage, 0, 0, lfWidth);
        foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.PadEntries)
        {
            Texture2D lOGlyph = UWGlyphs.ForPath(UWBindingInfo.Path(lOEntry));
            string lsName = fPadButtonName(lOEntry);
            float lfHeight = mOPassRows.RebindHeight(lfWidth, lOEntry.Label, lsName, true, FolderLineAdvance);
            // A press starts a listen only while no other binding is waiting, so two entries never
            // wait at once.
            if (mOPassRows.Rebind(new Rect(0, lfAt, lfWidth, lfHeight), lOEntry.Label, lsName, lOGlyph, true)
                && mOListeningFor == null) fListenForPad(lOEntry);
            lfAt += lfHeight;
        }
        mfGamepadContent = lfAt;
        mOPassRows.EndScroll();
        mOPassRows.Info(new Rect(pfLeft, pODialog.yMax - 82f, pfInner, 22f), msBindingNotice, UWRowInfoEnum.Dim);
        float lfFooterY = pODialog.yMax - 46f;
        // Back to default is off while the pad matches its defaults or a button is awaited.
        mOPassRows.Enabled = UWKeyBindings.HasGamepadChanges && mOListeningFor == null;
        string lsReset = UWText.T("setup.controls.back_to_default");
        if (mOPassRows.Action(new Rect(pfLeft, lfFooterY, mOPassRows.FitWidth(lsReset, 180f), BarHeight), lsReset))
        {
            UWKeyBindings.ResetGamepad();
            msBindingNotice = string.Empty;
        }
        mOPassRows.Enabled = true;
        if (mOPassRows.Done(pODialog))
        {
            meOpenDialog = DialogEnum.None;
            // Closing clears the waiting entry, so the wait sign is gone when the panel opens
            // again.
            mOListeningFor = null;
        }
    }

    /// <summary>What the button is called now, or the wait sign while it is to be pressed.</summary>
    private string fPadButtonName(UWKeyBindings.Entry pOEntry) => mOListeningFor == pOEntry
        ? UWText.T("setup.gamepad.press_button")
        : UWBindingInfo.Name(pOEntry);

    /// <summary>One stick's dead zone: the percentage and the stick's own reading beside it.</summary>
    private static UWSetupRow fDeadzoneRow(UWFloatSettingDef pODef, bool pbLeft)
    {
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Slider, Id = pODef.LabelId, Def = pODef, SliderColumns = DeadzoneColumns,
            Advance = BarHeight,
            FormatWith = pfValue => Mathf.RoundToInt(pfValue * 100f) + " %  (" + fStickNow(pbLeft) + ")",
        };
    }

    private static string fStickNow(bool pbLeft)
    {
        Gamepad lOGamepad = Gamepad.current;
        // -1 marks "no pad", since a real magnitude is never negative.
        float lfValue = lOGamepad == null ? -1f : (pbLeft ? lOGamepad.leftStick.ReadValue() : lOGamepad.rightStick.ReadValue()).magnitude;
        return lfValue < 0f
            ? UWText.T("setup.gamepad.no_pad")
            : UWText.F("setup.gamepad.stick_now", Mathf.RoundToInt(lfValue * 100f));
    }

    /// <summary>Waits for one button for the binding; one already on it is named in the notice.</summary>
    private void fListenForPad(UWKeyBindings.Entry pOEntry)
    {
        mOListeningFor = pOEntry;
        msBindingNotice = string.Empty;
        UWKeyBindings.ListenGamepad(psPath =>
        {
            // Cleared before the null check, so a cancelled listen also drops the wait sign.
            mOListeningFor = null;
            if (psPath == null) return;
            // Looked up before Set, so the binding that held the button is reported as it stood.
            UWKeyBindings.Entry lOTaken = UWKeyBindings.FindConflict(pOEntry, psPath);
            UWKeyBindings.Set(pOEntry, psPath);
            msBindingNotice = lOTaken == null ? string.Empty : UWText.F("setup.gamepad.conflict_button", lOTaken.Label);
        });
    }
}
