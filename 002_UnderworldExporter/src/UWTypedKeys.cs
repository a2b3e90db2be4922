using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// The typing lane the text entries share, for keyboards that send no text: the characters of the
/// keys pressed this frame (shifted where Shift is held), in frames in which the keyboard sent no
/// text of its own. Text the keyboard sends reaches the entries directly.
/// </summary>
public static class UWTypedKeys
{
    private const string Plain = "abcdefghijklmnopqrstuvwxyz1234567890 -=[];',./\\`";
    private const string Shifted = "ABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*() _+{}:\"<>?|~";
    private static readonly Key[] msKeys =
    {
        Key.A, Key.B, Key.C, Key.D, Key.E, Key.F, Key.G, Key.H, Key.I, Key.J, Key.K, Key.L, Key.M,
        Key.N, Key.O, Key.P, Key.Q, Key.R, Key.S, Key.T, Key.U, Key.V, Key.W, Key.X, Key.Y, Key.Z,
        Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5, Key.Digit6, Key.Digit7, Key.Digit8, Key.Digit9, Key.Digit0,
        Key.Space, Key.Minus, Key.Equals, Key.LeftBracket, Key.RightBracket, Key.Semicolon, Key.Quote, Key.Comma, Key.Period,
        Key.Slash, Key.Backslash, Key.Backquote,
    };

    private static Keyboard msOHooked;
    private static int miTextFrame = -1;

    /// <summary>Listens to the keyboard's own text, once per keyboard.</summary>
    public static void Hook()
    {
        Keyboard lOKeyboard = Keyboard.current;
        if (lOKeyboard == null || lOKeyboard == msOHooked) return;
        if (msOHooked != null) msOHooked.onTextInput -= fOnText;
        lOKeyboard.onTextInput += fOnText;
        msOHooked = lOKeyboard;
    }

    /// <summary>This frame's characters from the keys; empty when the keyboard sent text itself.</summary>
    public static string ReadTyped()
    {
        Keyboard lOKeyboard = Keyboard.current;
        if (lOKeyboard == null || miTextFrame == Time.frameCount) return string.Empty;
        bool lbShift = lOKeyboard.shiftKey.isPressed;
        System.Text.StringBuilder lOTyped = new System.Text.StringBuilder();
        for (int i = 0; i < msKeys.Length; i++)
        {
            KeyControl lOKey = lOKeyboard[msKeys[i]];
            if (lOKey != null && lOKey.wasPressedThisFrame) lOTyped.Append(lbShift ? Shifted[i] : Plain[i]);
        }
        return lOTyped.ToString();
    }

    private static void fOnText(char pcChar)
    {
        miTextFrame = Time.frameCount;
    }
}
