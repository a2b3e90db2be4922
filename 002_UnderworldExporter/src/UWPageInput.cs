using UnityEngine;
using UnityEngine.InputSystem;
// Acknowledges an open page: at most one confirm per frame, by mouse click,
// key or gamepad press.
public static class UWPageInput
{
    /// <summary>
    /// Starts at -1, which never equals a frame count, so nothing counts as consumed before the
    /// first confirm.
    /// </summary>
    private static int miConsumedFrame = -1;
    private static bool mbWaitRelease;
    public static bool ConsumedThisFrame
    {
        get { return miConsumedFrame == Time.frameCount; }
    }
    // Keyboard confirms only when the caller allows it.
    public static bool TryConfirm(bool pbKeyboard = true)
    {
        // A second call in the same frame fails, so one press cannot acknowledge two pages.
        if (ConsumedThisFrame) { return false; }
        // A click that confirmed must be released before another can confirm.
        bool lbHeld = UWMouseButtons.LeftHeld || UWMouseButtons.RightHeld;
        if (mbWaitRelease)
        {
            if (lbHeld) { return false; }
            mbWaitRelease = false;
        }
        Keyboard leKeys = Keyboard.current;
        bool lbClick = UWPointer.HasMouse
            && (UWMouseButtons.LeftPressed || UWMouseButtons.RightPressed);
        bool lbKeydown = pbKeyboard && leKeys != null && leKeys.anyKey.wasPressedThisFrame;
        // A gamepad press confirms even when pbKeyboard is false.
        if (!(lbClick || lbKeydown || UWGamepad.AnyPressed(false))) { return false; }
        miConsumedFrame = Time.frameCount;
        // Only a mouse click waits for its release.
        mbWaitRelease = lbClick;
        return true;
    }
}
