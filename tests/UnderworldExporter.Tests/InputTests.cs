/*
 * Drives the control scheme, the second game's count prompt and the text entry through the host
 * engine's input. A test sets keys or typed text on HostInput, advances one sixtieth of a second
 * with Engine.RunFrame, and only then reads the result, so the input must be set before the frame
 * that is to see it. The constructor releases every clock hold and runs a Player object with a
 * UWControlScheme through one frame. Dispose releases the holds again and destroys that object, so
 * no hold or player outlives a test.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using Xunit;

namespace UnderworldExporter.Tests
{
    // Questions and typed text as the frames bring them: the second game's count prompt
    // holds the clock and the world's input until it is answered, and the keyboard's text reaches
    // a text entry whole, however many characters come in one frame.
    public class InputTests : IDisposable
    {
        private const float FrameSeconds = 1f / 60f;

        private readonly GameObject mOPlayer;

        public InputTests()
        {
            UWUserSettings.SaveSuspended = true;
            // A hold left by another test would keep IsHeld true and fail the count prompt's last
            // checks.
            UWGameClock.ReleaseAll();
            mOPlayer = new GameObject("Player");
            mOPlayer.AddComponent<UWControlScheme>();
            // One frame lets the new component run before the first key goes down.
            Engine.RunFrame(FrameSeconds);
        }

        public void Dispose()
        {
            UWGameClock.ReleaseAll();
            UnityEngine.Object.Destroy(mOPlayer);
            // Destroy takes effect at the end of a frame, so one more frame removes the player
            // before the next test builds its own.
            Engine.RunFrame(FrameSeconds);
        }

        // One frame with the key down, then one with it up, the count prompt read in each as the
        // game screen reads it.
        private static void fPress(Key peKey, UWCountAskUw2 pOAsk)
        {
            HostInput.SetKey(peKey, true);
            Engine.RunFrame(FrameSeconds);
            // Update is called by hand after each frame, so the prompt sees the key go down and
            // then come up.
            pOAsk.Update();
            HostInput.SetKey(peKey, false);
            Engine.RunFrame(FrameSeconds);
            pOAsk.Update();
        }

        // The keys down together for one frame, then up.
        private static void fPressTogether(params Key[] paKeys)
        {
            // Every key is down before the one frame, so Shift is already held when F2 is seen.
            foreach (Key leKey in paKeys) HostInput.SetKey(leKey, true);
            Engine.RunFrame(FrameSeconds);
            foreach (Key leKey in paKeys) HostInput.SetKey(leKey, false);
            Engine.RunFrame(FrameSeconds);
        }

        [Fact]
        public void ShiftF2SwitchesTheInterfaceBothWaysAndFSwitchesTheTextFont()
        {
            UWControlScheme lOScheme = UWControlScheme.Shared;
            bool lbFont = UWTextLabel.UseModernFont;
            try
            {
                // Starting from Original gives the first Shift with F2 a known direction.
                lOScheme.Choose(UWControlScheme.SchemeEnum.Original);
                fPressTogether(Key.LeftShift, Key.F2);
                Assert.Equal(UWControlScheme.SchemeEnum.Modern, lOScheme.Current);
                // F2 without Shift leaves the scheme where it is.
                fPressTogether(Key.F2);
                Assert.Equal(UWControlScheme.SchemeEnum.Modern, lOScheme.Current);
                fPressTogether(Key.LeftShift, Key.F2);
                Assert.Equal(UWControlScheme.SchemeEnum.Original, lOScheme.Current);

                fPressTogether(Key.F);
                Assert.Equal(!lbFont, UWTextLabel.UseModernFont);
            }
            finally
            {
                // The scheme and the font flag are shared by every test, so they go back to their
                // start even when an assert fails.
                lOScheme.Choose(UWControlScheme.SchemeEnum.Original);
                UWTextLabel.UseModernFont = lbFont;
            }
        }

        [Fact]
        public void TheCountPromptHoldsClockAndInputUntilItsTypedAnswerIsTaken()
        {
            // -1 shows whether the answer callback has run at all.
            int liTaken = -1;
            UWCountAskUw2 lOAsk = new UWCountAskUw2(s => { }, () => { });
            lOAsk.Begin(12, c => liTaken = c);
            // The holds are in place as soon as Begin returns, before any frame runs.
            Assert.True(UWGameClock.IsHeldBy("uw2 count"));
            Assert.True(UWControlScheme.Shared.IsInputHeld);
            Assert.True(UWControlScheme.Shared.IsWorldInputBlocked);

            // A digit alone is typed, not taken; only Enter takes it.
            fPress(Key.Digit3, lOAsk);
            Assert.True(lOAsk.IsAsking);
            fPress(Key.Enter, lOAsk);
            Assert.Equal(3, liTaken);
            Assert.False(lOAsk.IsAsking);
            Assert.False(UWGameClock.IsHeld);
            Assert.False(UWControlScheme.Shared.IsInputHeld);
        }

        [Fact]
        public void TextTypedInOneFrameReachesTheEntryWholeAndNothingAfterItsEnd()
        {
            StringBuilder lOTyped = new StringBuilder();
            UWTextEntry lOEntry = new UWTextEntry(c => lOTyped.Append(c), UWTextEntry.IsTypeable);
            lOEntry.Begin();
            HostInput.TypeText("Hello there");
            Engine.RunFrame(FrameSeconds);
            lOEntry.ReadKeys();
            Assert.Equal("Hello there", lOTyped.ToString());

            // After End, later typing is not appended to the builder.
            lOEntry.End();
            HostInput.TypeText("x");
            Engine.RunFrame(FrameSeconds);
            lOEntry.ReadKeys();
            Assert.Equal("Hello there", lOTyped.ToString());
        }
    }
}
