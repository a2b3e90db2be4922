using System;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UWDataImport.UWData;

/// <summary>
/// One consumer of <see cref="UWTypedKeys"/>' shared typing lane: a screen opens it with
/// <see cref="Begin"/>, closes it with <see cref="End"/>, and calls <see cref="ReadKeys"/> each
/// frame; every typed character that passes the screen's filter is handed to a callback.
///
/// While open, the keyboard's text input is hooked and, when <c>UWTextLine.ImeOn</c> is set,
/// the IME is enabled; closing unhooks and disables the IME again only if this entry enabled it.
///
/// The <see cref="Digits"/> preset does not use the lane: it reads the main-row and numpad digit
/// keys directly and submits the digits pressed this frame.
/// </summary>
public sealed class UWTextEntry
{
    readonly System.Action<char> mFOnCharacter;
    readonly System.Func<char, bool> mFFilter;

    /// <summary>
    /// The keyboard this instance hooked at Begin, or null when it is closed. Held so End can
    /// unhook the same device.
    /// </summary>
    Keyboard mOHooked;

    /// <summary>
    /// True for the digit preset: keys are read by their place on the keyboard, not through the
    /// shared typing lane.
    /// </summary>
    readonly bool mbByKeyPlace;

    /// <summary>
    /// The key-place routing's open flag; opening it never touches the shared lane.
    /// </summary>
    bool mbKeyPlaceOpen;

    /// <summary>
    /// True when this entry turned the IME on at Begin, so End turns it off again.
    /// </summary>
    bool mbImeOn;

    public UWTextEntry(System.Action<char> pFOnCharacter)
        : this(pFOnCharacter, IsTypeableInLanguage)
    {
    }

    public UWTextEntry(System.Action<char> pFOnCharacter, System.Func<char, bool> pFFilter)
        : this(pFOnCharacter, pFFilter, false)
    {
    }

    UWTextEntry(System.Action<char> pFOnCharacter, System.Func<char, bool> pFFilter, bool pbByKeyPlace)
    {
        mFOnCharacter = pFOnCharacter;
        // A null filter falls back to the language filter.
        mFFilter = pFFilter ?? IsTypeableInLanguage;
        mbByKeyPlace = pbByKeyPlace;
    }

    /// <summary>
    /// A screen whose entry is digits only: accepts 0 to 9 and filters out everything else.
    /// </summary>
    public static UWTextEntry Digits(System.Action<char> pFOnDigit)
    {
        // The digit preset still passes each digit through the IsDigit filter in fOnTextInput.
        return new UWTextEntry(pFOnDigit, IsDigit, true);
    }

    /// <summary>True for '0' to '9'.</summary>
    public static bool IsDigit(char pcChar)
    {
        return pcChar >= '0' && pcChar <= '9';
    }

    /// <summary>
    /// Whether this screen is wired for entry right now.
    /// </summary>
    public bool IsOpen
    {
        get
        {
            return mbByKeyPlace ? mbKeyPlaceOpen : mOHooked != null;
        }
    }

    /// <summary>
    /// Open the entry: hook the shared lane and the current keyboard's text input, and turn IME
    /// composition on when it is enabled. Call this on the transition into the typing screen.
    /// </summary>
    public void Begin()
    {
        if (mbByKeyPlace)
        {
            mbKeyPlaceOpen = true; // no lane hold
            return;
        }
        UWTypedKeys.Hook();
        if (mOHooked != null)
        {
            return; // already open; a second subscription would type every press twice
        }
        Keyboard lOKeys = Keyboard.current;
        // With no keyboard the entry stays closed, so a later Begin can still hook one.
        if (lOKeys == null)
        {
            return;
        }
        lOKeys.onTextInput += fOnTextInput;
        // The device is kept so End unsubscribes from it even after Keyboard.current has changed.
        mOHooked = lOKeys;
        if (UWTextLine.ImeOn)
        {
            lOKeys.SetIMEEnabled(true);
            // This is set only when this entry switched the IME on, so End never switches off an
            // IME it did not enable.
            mbImeOn = true;
        }
    }

    /// <summary>
    /// Close the entry: unhook the keyboard and restore the IME. Safe to call when not open.
    /// </summary>
    public void End()
    {
        // The key-place flag is cleared whichever mode this entry uses; in that mode mOHooked is
        // always null, so End stops here.
        mbKeyPlaceOpen = false;
        if (mOHooked == null)
        {
            return;
        }
        mOHooked.onTextInput -= fOnTextInput;
        if (mbImeOn)
        {
            mOHooked.SetIMEEnabled(false);
            mbImeOn = false;
        }
        mOHooked = null;
    }

    /// <summary>
    /// Read this frame's keys: the digit keys pressed this frame for the digit preset, otherwise
    /// the characters queued on the shared lane.
    /// </summary>
    public void ReadKeys()
    {
        if (mbByKeyPlace)
        {
            fReadDigitKeys();
            return;
        }
        string lzTyped = UWTypedKeys.ReadTyped();
        for (int i = 0; i < lzTyped.Length; i++)
        {
            char lcChar = lzTyped[i];
            fOnTextInput(lcChar);
        }
    }

    /// <summary>
    /// The key-place lane: each digit whose main-row or numpad key was pressed this frame, in
    /// digit order.
    /// </summary>
    void fReadDigitKeys()
    {
        Keyboard lOKeys = Keyboard.current;
        if (lOKeys == null)
        {
            return;
        }
        // Digits come out in ascending order, not in press order, and a digit whose main-row and
        // numpad keys are both pressed is sent once.
        for (int i = 0; i <= 9; i++)
        {
            if (((ButtonControl) lOKeys[msDigitKeys[i]]).wasPressedThisFrame
                || ((ButtonControl) lOKeys[msNumpadKeys[i]]).wasPressedThisFrame)
            {
                fOnTextInput((char) ('0' + i));
            }
        }
    }

    /// <summary>True for a character any typing-capable screen may produce.</summary>
    public static bool IsTypeable(char pcChar)
    {
        return UWTextLine.IsTypeable(pcChar);
    }

    /// <summary>
    /// True for a typeable character that is in the loaded language's glyph set.
    /// </summary>
    public static bool IsTypeableInLanguage(char pcChar)
    {
        return UWTextLine.IsTypeableInLanguage(pcChar);
    }

    /// <summary>
    /// True for a typeable character that can also be stored.
    /// </summary>
    public static bool IsTypeableAndStorable(char pcChar)
    {
        return UWTextLine.IsTypeableAndStorable(pcChar);
    }

    /// <summary>Any keyboard key other than a modifier newly down this frame.</summary>
    public static bool AnyKeyPressed
    {
        get
        {
            Keyboard lOKeys = Keyboard.current;
            // The anyKey check comes first so that the loop over every key runs only on frames
            // with a new press.
            if (lOKeys == null || !lOKeys.anyKey.wasPressedThisFrame)
            {
                return false;
            }
            // Shift, Alt, Ctrl and Meta alone do not count.
            foreach (KeyControl lOKey in lOKeys.allKeys)
            {
                if (lOKey != null && lOKey.wasPressedThisFrame
                    && (lOKey.keyCode < Key.LeftShift || lOKey.keyCode > Key.RightMeta))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static bool BackspacePressed
    {
        get { return Keyboard.current != null && Keyboard.current.backspaceKey.wasPressedThisFrame; }
    }

    /// <summary>The main-row or numpad Enter key.</summary>
    public static bool EnterPressed
    {
        get
        {
            return Keyboard.current != null
                && (Keyboard.current.enterKey.wasPressedThisFrame
                    || Keyboard.current.numpadEnterKey.wasPressedThisFrame);
        }
    }

    /// <summary>
    /// One typed character: resolved through <c>UWBaseLetters.Typed</c> with this screen's
    /// filter, and each resulting character handed to the callback.
    /// </summary>
    void fOnTextInput(char pcChar)
    {
        // Typed may give null, meaning nothing is sent, or several characters, which are sent in
        // order.
        string lzTyped = UWBaseLetters.Typed(pcChar, mFFilter);
        if (lzTyped == null)
        {
            return;
        }
        foreach (char lcTyped in lzTyped)
        {
            mFOnCharacter(lcTyped);
        }
    }

    // Digit key sets, indexed by the digit 0 to 9.
    static readonly Key[] msDigitKeys = {
        Key.Digit0, Key.Digit1,
        Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5, Key.Digit6, Key.Digit7, Key.Digit8, Key.Digit9 };
    static readonly Key[] msNumpadKeys = {
        Key.Numpad0, Key.Numpad1, Key.Numpad2, Key.Numpad3, Key.Numpad4,
        Key.Numpad5, Key.Numpad6, Key.Numpad7, Key.Numpad8, Key.Numpad9 };
}
