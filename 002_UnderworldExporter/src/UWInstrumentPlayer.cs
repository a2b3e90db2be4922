using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// Playing an instrument: while it lasts, the keys 1 to 9 and 0 play the notes of a scale on
/// the music device, and Escape puts the instrument away. It takes its keys itself (UWBack's
/// Scroll state), so typing and the world's keys stand aside meanwhile.
/// </summary>
public static class UWInstrumentPlayer
{
    // A major scale up from middle C, one note for each key from 1 to 0.
    private static readonly int[] msaiScale = { 60, 62, 64, 65, 67, 69, 71, 72, 74, 76 };
    private static readonly Key[] msaeKeys =
        { Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5, Key.Digit6, Key.Digit7, Key.Digit8, Key.Digit9, Key.Digit0 };

    // The programs of the first game's mandolin and flute, and of the second game's lute, harp
    // and horn (by the second game's instrument number).
    private const int MandolinProgram = 25;
    private const int FluteProgram = 73;
    private static readonly int[] msaiSecondGamePrograms = { 24, 46, 60 };
    private const int FirstSecondGameInstrument = UWToolRulesUw2.Mandolin;

    private static Session msOPlaying;

    public static bool IsPlaying => msOPlaying != null;

    public static bool IsInstrument(int piObjectId)
    {
        return piObjectId == UWToolRulesUw2.Mandolin || piObjectId == UWToolRulesUw2.Flute;
    }

    /// <summary>The first game: starts playing the instrument; false for an item that is none.</summary>
    public static bool Begin(GameObject pOOwner, UWObject pOItem)
    {
        if (pOOwner == null || pOItem == null || !IsInstrument(pOItem.ID))
        {
            return false;
        }
        fStart(pOOwner, pOItem.ID == UWToolRulesUw2.Flute ? FluteProgram : MandolinProgram, null, -1);
        return true;
    }

    /// <summary>The second game's lute and harp: the begin line now, the trailing-off line at the end.</summary>
    public static void BeginSecondGame(GameObject pOHost, UWObject pOItem, Action<int> pFSay)
    {
        BeginSecondGame(pOHost, pOItem.ID - FirstSecondGameInstrument, pFSay, UWToolRulesUw2.InstrumentEndString);
    }

    /// <summary>The second game's instrument by number (0 lute, 1 harp, 2 horn), with the line
    /// said when it is put away.</summary>
    public static void BeginSecondGame(GameObject pOHost, int piInstrument, Action<int> pFSay, int piEndLine)
    {
        if (pOHost == null)
        {
            pOHost = Camera.main != null ? Camera.main.gameObject : null;
        }
        if (pOHost == null)
        {
            return;
        }
        pFSay?.Invoke(UWToolRulesUw2.InstrumentStartString);
        int liProgram = msaiSecondGamePrograms[Mathf.Clamp(piInstrument, 0, msaiSecondGamePrograms.Length - 1)];
        fStart(pOHost, liProgram, pFSay, piEndLine);
    }

    private static void fStart(GameObject pOOwner, int piProgram, Action<int> pFSay, int piEndLine)
    {
        if (msOPlaying != null)
        {
            msOPlaying.End();
        }
        msOPlaying = pOOwner.AddComponent<Session>();
        msOPlaying.Say = pFSay;
        msOPlaying.EndLine = piEndLine;
        msOPlaying.StartFrame = Time.frameCount;
        UWAudioService.BeginInstrument(piProgram);
    }

    /// <summary>The keys while an instrument is played; it ends itself on Escape.</summary>
    private sealed class Session : MonoBehaviour
    {
        public Action<int> Say;
        public int EndLine;
        public int StartFrame;
        private readonly bool[] mabDown = new bool[10];
        private bool mbEnded;

        private void Update()
        {
            Keyboard lOKeyboard = Keyboard.current;
            // The press that chose the instrument is not yet a note.
            if (lOKeyboard == null || Time.frameCount == StartFrame)
            {
                return;
            }
            if (lOKeyboard[Key.Escape].wasPressedThisFrame)
            {
                End();
                return;
            }
            for (int i = 0; i < msaeKeys.Length; i++)
            {
                bool lbDown = lOKeyboard[msaeKeys[i]].isPressed;
                if (lbDown == mabDown[i])
                {
                    continue;
                }
                mabDown[i] = lbDown;
                if (lbDown)
                {
                    UWAudioService.PlayInstrumentNote(msaiScale[i]);
                }
                else
                {
                    UWAudioService.StopInstrumentNote(msaiScale[i]);
                }
            }
        }

        public void End()
        {
            if (mbEnded)
            {
                return;
            }
            mbEnded = true;
            UWAudioService.EndInstrument();
            if (msOPlaying == this)
            {
                msOPlaying = null;
            }
            if (EndLine >= 0)
            {
                Say?.Invoke(EndLine);
            }
            Destroy(this);
        }

        private void OnDestroy()
        {
            if (!mbEnded)
            {
                mbEnded = true;
                UWAudioService.EndInstrument();
            }
            if (msOPlaying == this)
            {
                msOPlaying = null;
            }
        }
    }
}
