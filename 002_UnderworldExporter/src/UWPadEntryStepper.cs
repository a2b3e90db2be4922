using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// Steps the pad's pointer over a list of entries on the screen (menu items, answers, choices)
/// with the d-pad or the left stick, up and down, held keys repeating: the pointer goes to the
/// middle of the entry stepped to. An area given besides the entries comes before the first.
/// </summary>
public sealed class UWPadEntryStepper
{
    private const float StickPushed = 0.6f;
    private const int KeyUp = 1;
    private const int KeyDown = 2;

    private readonly UWRepeat mORepeat = new UWRepeat(0.35f, 0.12f, UWRepeat.RuleEnum.FromNow);
    private int miAt = -1;

    /// <summary>A new list is shown: the next step starts from its first entry.</summary>
    public void Opened()
    {
        miAt = -1;
        mORepeat.Reset();
    }

    /// <summary>One frame: a step up or down moves the pointer to that entry.</summary>
    public void Update(List<Rect> pORects, Rect pOBefore)
    {
        Gamepad lOPad = Gamepad.current;
        if (lOPad == null || pORects == null) return;
        int liKey = fHeldKey(lOPad);
        if (!mORepeat.Hold(liKey, Time.unscaledTime)) return;
        bool lbBefore = pOBefore.width > 0f && pOBefore.height > 0f;
        int liFirst = lbBefore ? -1 : 0;
        int liLast = pORects.Count - 1;
        if (liLast < 0 && !lbBefore) return;
        // The first step lands on the first entry, whichever way it goes.
        int liNext = miAt < liFirst || miAt > liLast ? 0 : miAt + (liKey == KeyDown ? 1 : -1);
        miAt = Mathf.Clamp(liNext, liFirst, Mathf.Max(liFirst, liLast));
        Rect lOTarget = miAt < 0 ? pOBefore : pORects[miAt];
        UWPointer.MoveTo(lOTarget.center, UWPointer.SourceEnum.Pad);
    }

    private static int fHeldKey(Gamepad pOPad)
    {
        float lfStick = pOPad.leftStick.ReadValue().y;
        Vector2 lODpad = pOPad.dpad.ReadValue();
        if (lODpad.y > 0.5f || lfStick > StickPushed) return KeyUp;
        if (lODpad.y < -0.5f || lfStick < -StickPushed) return KeyDown;
        return 0;
    }
}
