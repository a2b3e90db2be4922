using System;
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
// An Ultima Underworld II cutscene player, turning a UWCutsceneScript into a screen.

// It plays a cutscene to its end in real time: 256 units to the second, CUTS_SCALE as
// the scale of a colour cycle (910), and sixteen fade tasks.

// Cutscenes from 256 on run in a window; 259 has a taller one. The host is given the
// window and the screen, and decides how to present them.
    public sealed class UWCutsceneRunnerUw2
    {
        // UWCutscenes.
        public const double TicksPerSecond = 256;                       // SECOND
        /// <summary>
        /// Script entries at this frame run before the file is opened.
        /// </summary>
        public const int BeforeFileFrame = 997;                         // FIL_B4
        /// <summary>
        /// Script entries at this frame run after the file has played.
        /// </summary>
        public const int AfterFileFrame = 999;                          // FIL_AFT
        public const int RandomPictureFile = 996;                       // RANDOM_PICT

        public const int FirstRandomPicture = 28;                       // _P
        /// <summary>
        /// VirtualScreen and SplitY also read 999 as turning the split off.
        /// </summary>
        public const int TextOnlyVoice = 999;                           // _NO_FILE
        public const int NoVoice = 998;                                 // _NO_VOICE
        public const int EndingCutscene = 2;
        public const byte BarColour = 240;
        // The colour of the bar painted round the window when a fade in is asked for.
        public const byte FadeBarColour = 27;
        public const int TaskCount = 16;
        public const int TaskStepTicks = 8;
        public const int CycleScale = 910;                              // CUTS_SCALE

        private readonly int miCutscene;
        private readonly UWCutsceneScript mOScript;
        private readonly UWStrings mOStrings;
        private readonly IHost mOHost;
        private readonly IEnumerator<bool> mOSteps;

        // Where the cutscene's window sits on the screen.
        private readonly bool mbWindowed;
        private readonly int miWindowX;
        private readonly int miWindowTop;
        private readonly int miWindowWidth;
        private readonly int miWindowHeight;

        // GVARS.
        private int miCode;
        public UWCutsceneScreenUw2 Screen { get; } = new UWCutsceneScreenUw2();
        private double mdTicks;
        private bool mbB0Skipping;                                      // B0_SKIPPING
        private bool mbB1Input;                                         // B1_INPUT
        private bool mbB2File = true;                                   // B2_FILE
        private bool mbB3Cutscene = true;                               // B3_CUTSCENE
        private bool mbB4Escape = true;                                 // B4_ESCAPE
        private bool mbB5Speech;                                        // B5_SPEECH
        private bool mbB6Speaking;                                      // B6_SPEAKING
        private bool mbB7IgnoreKeys;                                    // B7_IGNORE_KEYS
        private int miTextLines;
        private int miTextColour;
        private string msText;
        private int miFrame3B;
        private int miFrame3D;
        private int miFrame3F;
        private int miRepeat41;
        private int miRepeat43;
        private int miFile4B;
        private int miFile4D;
        private bool mbVscr4F;                                          // VSCR_4F
        private int miFade45 = -1;
        private int miFade47 = -1;
        private int miFade49 = -2;
        private int miPanX;
        private int miPanY;
        private int miPanDir;
        private int miPanStep;
        private int miPanRemaining;
        private int miFocusX;
        private int miFocusY = 199;
        private int miNameFile;
        private int miNameExt;
        private readonly byte[] myPalette = new byte[768];

        private UWCutscene mOFile;
        private int miFrame;
        private double mdFrameStart;
        private double mdLastTasks;
        private int miPendingInput;                                     // mouse/key, up to a fence
        private bool mbPendingEscape;
        // The task clock keeps the ticks left over short of a whole 8-tick step, so no
        // time is lost between readings.
        private double mdTaskClock;
        private int miTaskClockResidue;
        private readonly bool[] mbTask = new bool[TaskCount];
        private readonly int[] miTaskSoFar = new int[TaskCount];
        private readonly int[] miTaskResidue = new int[TaskCount];
        private readonly int[] miTaskPeriod = new int[TaskCount];
        private readonly int[] miTaskTotal = new int[TaskCount];
        private readonly int[] miTaskFirst = new int[TaskCount];
        private readonly int[] miTaskLast = new int[TaskCount];
        private readonly byte[] myStartPal = new byte[768];
        private readonly byte[] myEndPal = new byte[768];

        // The colour cycles this cutscene installs into the palette, and when each last
        // moved. They are not counted among the sixteen fade tasks.
        private UWCutscene.ColourCycle[] mOCycles = new UWCutscene.ColourCycle[0];
        private double[] mdCycleStarted = new double[0];

        public bool IsFinished { get; private set; }

        // Every animation file opened, in order.
        public List<string> FilesOpened { get; } = new List<string>();

        // How many records were drawn.
        public int RecordsDrawn { get; private set; }

        public UWCutsceneRunnerUw2(int piCutscene,
                                   UWCutsceneScript pOScript,
                                   UWStrings pOStrings,
                                   IHost pOHost,
                                   byte[] pyStartPalette,
                                   bool pbSpeech,
                                   bool pbSubtitlesWithSpeech)
        {
            miCutscene   = piCutscene;
            mOScript     = pOScript;
            mOStrings    = pOStrings;
            mOHost       = pOHost;
            mbB5Speech   = pbSpeech;

            SubtitlesWithSpeech = pbSubtitlesWithSpeech;
            // Cutscenes below 256 run full screen; the others run in a 208 by 127 window,
            // and 259 in a taller one.
            if (piCutscene < 256)
            {
                miWindowX = 0; miWindowTop = 0; miWindowWidth = 320; miWindowHeight = 200;
            }
            else
            {
                // The left edge takes TaskCount's value, 16, so the two numbers are tied.
                miWindowX = TaskCount;
                miWindowTop = 17;
                miWindowWidth = 208;
                miWindowHeight = 127;
                // Cutscene 259 gets a top of 13 and a height of 132.
                if (piCutscene == FinalDeathCutscene) { miWindowTop -= 4; miWindowHeight += 5; }
            }
            // Given the values above, this is true only for cutscenes from 256 on.
            mbWindowed = miWindowX != 0 || miWindowTop != 0 || miWindowWidth != 320 || miWindowHeight != 200;

            if (pyStartPalette != null)
            {
                // At most 768 bytes are copied. A null or shorter palette leaves the rest black.
                Array.Copy(pyStartPalette, myPalette, Math.Min(pyStartPalette.Length, myPalette.Length));
            }
            Screen.SetPalette(myPalette);
            // The iterator is only created here. Nothing in the cutscene runs until Start or Tick
            // calls MoveNext.
            mOSteps = fShowAnm();
        }

        // Where the cutscene's window sits on the screen.
        public bool IsWindowed       { get { return mbWindowed; } }
        public int  WindowX          { get { return miWindowX; } }
        public int  WindowTop        { get { return miWindowTop; } }
        public int  WindowWidth      { get { return miWindowWidth; } }
        public int  WindowHeight     { get { return miWindowHeight; } }

        // Whether subtitles are shown while the speech plays.
        public bool SubtitlesWithSpeech { get; set; }

        // The time the picture has been on screen, in the game's own units -- what a
        // timed host might compare against.
        public double Ticks           { get { return mdTicks; } }

        // A click or a key, and an escape, taken at whatever fence is next.
        public void RequestInput()  { miPendingInput++; }
        public void RequestEscape() { mbPendingEscape = true; }

        public bool Start() => fAdvance();

        public bool Tick(float pfDeltaSeconds)
        {
            if (IsFinished) return false;
            // For example, a 1/60 second frame adds about 4.27 ticks.
            mdTicks += pfDeltaSeconds * TicksPerSecond;
            return fAdvance();
        }

        private bool fAdvance()
        {
            // Each MoveNext runs the script up to its next wait. False means the cutscene has
            // ended.
            if (mOSteps.MoveNext()) return true;
            IsFinished = true;
            return false;
        }

        // SHOW_ANM.
        private IEnumerator<bool> fShowAnm()
        {
            mbPendingEscape = false;
            miPendingInput = 0;
            fFocus(0, 199);

            if (!mbWindowed) Screen.Clear();
            // In a window, FadeOut never takes a count, so miFade49 stays -1 and a fade-out never
            // runs. A fade-out only runs when the value is above -1.
            if (mbWindowed) miFade49 = -1;
            // A count of 2 gives 16 steps of 8 ticks, which is half a second.
            if (!mbWindowed) foreach (var step in fFadeOut(myPalette, 2)) yield return step;

            miFile4B = miFile4D = 1;
            while (mbB3Cutscene)
            {
                miFile4D = miFile4B;
                miNameFile = miCutscene;
                miNameExt = miFile4B;
                // The file number is reset to the cutscene's number on each pass. An OpenFile's
                // file number therefore only takes effect when it runs among the BeforeFileFrame
                // entries, before the open. Its extension carries on through miFile4B.
                ++miFile4B;

                foreach (var step in fProcessAnm()) yield return step;

                // Fades still running when a file ends are finished at once, so the next file
                // starts from their end palettes.
                fPuntTasks();
            }

            // Speech still playing when the cutscene ends is stopped.
            if (miFade45 != -1) mOHost.StopSpeech();

            if (!mbWindowed)
            {
                // A value of -2 means a fade-out has already run, so the screen is not faded
                // twice.
                if (miFade49 != -2)
                {
                    foreach (var step in fFadeOut(myPalette, 2)) yield return step;
                }
                Screen.Clear();
                // This sets the full screen back, with the split turned off.
                Screen.SetVirtualScreen(320, 200, -1);
                fFocus(0, 199);
            }
        }

        // PROCESS_ANM.
        private IEnumerable<bool> fProcessAnm()
        {
            // The task clock starts afresh with each file.
            mdTaskClock = -1;

            foreach (var step in fProcessOpcodes(BeforeFileFrame)) yield return step;

            string lsName = UWCutscene.FileName(miNameFile, miNameExt);
            mOFile = mOHost.OpenAnimation(lsName);
            // A missing or empty file ends the whole cutscene, not just this file, and it is not
            // listed in FilesOpened.
            if (mOFile == null || mOFile.PageCount <= 0) { mbB3Cutscene = false; yield break; }
            FilesOpened.Add(lsName);

            if (!mbWindowed)
            {
                for (int liIndex = 0; liIndex < 768; liIndex++)
                {
                    // The file palette is stored as 8-bit values and kept here as six-bit ones, so
                    // 255 becomes 63. In a window, the start palette is kept.
                    myPalette[liIndex] = (byte)(mOFile.PaletteRgb[liIndex] >> 2);
                }
            }

            // The cycles go in with the file's palette, and start now.
            mOCycles = mOFile.Cycles;
            mdCycleStarted = new double[mOCycles.Length];
            for (int liCycle = 0; liCycle < mdCycleStarted.Length; liCycle++) mdCycleStarted[liCycle] = mdTicks;

            miFrame = 0;
            mbB1Input = false;
            mbB2File = true;

            // Frame 0's opcodes are not run while a segment repeats.
            if (miRepeat41 == 0)
            {
                foreach (var step in fProcessOpcodes(miFrame)) yield return step;
            }

            // The pages are played in record order.
            var lOPages = new List<int>();
            for (int liPage = 0; liPage < mOFile.PageCount; ++liPage) lOPages.Add(liPage);
            // List.Sort is not stable, so pages with the same first record may come in either
            // order.
            lOPages.Sort((a, b) => mOFile.PageFirstRecord(a).CompareTo(mOFile.PageFirstRecord(b)));

            bool lbLooped = false;
            // A repeat stops this file. The outer loop then reopens it, because miFile4B has been
            // set back to miFile4D.
            for (int liAt = 0; liAt < lOPages.Count && mbB2File && mbB3Cutscene && !lbLooped; liAt++)
            {
                int liPage = lOPages[liAt];

                // The last page's trailing delta record is not played.
                int liRecords = mOFile.PageRecords(liPage) - (liAt == lOPages.Count - 1 && mOFile.HasLastDelta ? 1 : 0);
                int liFirst   = mOFile.PageFirstRecord(liPage);
                mdFrameStart = mdTicks;
                miFrame3D = miFrame3F = 0;
                mbB1Input = false;

                for (int liRecord = 0; liRecord < liRecords && mbB2File && mbB3Cutscene; liRecord++)
                {
                    foreach (var step in fProcessRecord(liFirst + liRecord)) yield return step;
                    if (mbLoopNow) { mbLoopNow = false; lbLooped = true; break; }
                }
            }

            // While repeats remain, the after-file entries and the resets wait for the last pass.
            if (miRepeat41 == 0)
            {
                mbB0Skipping = mbB1Input = mbB6Speaking = false;
                mbB4Escape = mbB2File = true;
                miTextLines = miFrame3B = miFrame3D = miPanRemaining = miFrame3F = 0;
                mbB7IgnoreKeys = false;
                // FILE_MARK: the opcodes that follow the file.
                foreach (var step in fProcessOpcodes(AfterFileFrame)) yield return step;
                if (miFade49 == -2) Screen.Clear();
            }
        }

        // PROCESS_PICT.
        private bool mbLoopNow;

        // The cutscene with the taller window.
        public const int FinalDeathCutscene = 0x103;

        private IEnumerable<bool> fProcessRecord(int piRecord)
        {
            int liBytes = mOFile.RecordSize(piRecord);

            // The screen is cleared only before a file's first record, full screen, with no
            // virtual screen, and when no fade-out has finished. The file palette is then set
            // after the picture is drawn.
            bool lbDraw = !mbVscr4F && miFrame == 0 && miFade49 > -2 && !mbWindowed;
            if (lbDraw) Screen.Clear();

            if (!mbB0Skipping && miPanRemaining != 0) fDoPan();

            // Records of four bytes or fewer are neither drawn nor counted.
            if (liBytes > 4 && !mbB0Skipping)
            {
                if (mOFile.DrawRecord(piRecord, Screen.PictureRows, fPutRecordPixel)) RecordsDrawn++;
            }

            // The picture and its palette appear together, so the first frame never shows with the
            // old colours.
            if (lbDraw) Screen.SetPalette(myPalette);

            // The frame count rises before its opcodes run, so entries for frame n run once n
            // records have been drawn. Frame 0's entries run before any record.
            ++miFrame;
            fTimeCritical();
            fGobble();

            if (miRepeat41 == 0)
            {
                foreach (var step in fProcessOpcodes(miFrame)) yield return step;
            }

            // A frame is held back to the file's own rate.
            if (!mbB0Skipping)
            {
                // The duration is 256 ticks divided by the frame rate. A rate of 16 holds each
                // frame 16 ticks. A rate of zero or below is treated as 1.
                double ldDuration = 256 / Math.Max(1, mOFile.FrameRate);
                // The wait counts from mdFrameStart, which was set when the previous record ended.
                // Time spent in this record's opcodes, such as fades and sound waits, counts
                // towards the frame's length.
                while (!mbB0Skipping && mdTicks - mdFrameStart < ldDuration)
                {
                    yield return true;
                    fTimeCritical();
                    fGobble();
                }
            }

            // Text is drawn once per frame, after the frame's wait.
            if (!mbB0Skipping && miTextLines > 0)
            {
                fDrawText();
                miTextLines = 0;
            }

            if (!mbB0Skipping && miFrame3F != 0 && miFrame3D == miFrame)
            {
                foreach (var step in fRunPause()) yield return step;
            }

            // Reaching the skip target ends skipping.
            if (miFrame3B == miFrame)
            {
                miFrame3B = 0;
                mbB0Skipping = false;
            }

            // At the segment's end, go back to its start while repeats remain.
            if (miRepeat41 > 0 && miRepeat43 == miFrame)
            {
                miRepeat41--;
                // miFile4D holds the extension of the file being played, so the repeat reopens
                // that same file.
                miFile4B = miFile4D;
                mbLoopNow = true;
            }

            mdFrameStart = mdTicks;
        }

        // Pixels are placed relative to the window; those above or left of it are dropped.
        private void fPutRecordPixel(int piX, int piY, byte pyPixel)
        {
            // For the 208 by 127 window, a source pixel at (112, 73) lands on the window's top
            // left corner. Full screen, the shift is zero.
            int liX = piX - (320 - miWindowWidth);
            int liY = piY - (200 - miWindowHeight);
            if (liX < 0 || liY < 0) return;
            Screen.Put(miWindowX + liX, miWindowTop + liY, pyPixel);
        }

        // DO_PAN.
        private void fDoPan()
        {
            // Direction 0 moves down, 1 moves right, 2 moves up and 3 moves left.
            int liX = miPanDir == 1 ? 1 : miPanDir == 3 ? -1 : 0;
            int liY = miPanDir == 0 ? 1 : miPanDir == 2 ? -1 : 0;
            // The focus is set from the pan's start rather than added to. With a step of 2 at
            // frame 4, it sits 10 pixels from the start.
            fFocus(miPanX + (miFrame + 1) * miPanStep * liX, miPanY + (miFrame + 1) * miPanStep * liY);
            --miPanRemaining;
        }

        private void fFocus(int piX, int piY)
        {
            miFocusX = piX;
            miFocusY = piY;
            Screen.Focus(piX, piY);
        }

        // DO_PAUSE.
        private IEnumerable<bool> fRunPause()
        {
            bool lbPressed = false;
            // Ticks shifted right by 8 are whole seconds. A length of 3 ends the pause once 768
            // ticks have passed since the frame started.
            while (!lbPressed && !mbB1Input && ((int)(mdTicks - mdFrameStart) >> 8) < miFrame3F)
            {
                yield return true;
                // While keys are ignored, input still ends the pause, but it sets no input flag
                // and has no escape or skip effect.
                lbPressed = mbB7IgnoreKeys ? fTakeInputQuietly() : fGobble();
                fTimeCritical();
            }
        }

        // TIME-CRITICAL -- what the cutscene does between two frames.
        private void fTimeCritical()
        {
            // Each colour cycle rotates once its period has passed.
            for (int liCycle = 0; liCycle < mOCycles.Length; liCycle++)
            {
                if (mOCycles[liCycle].Rate == 0) continue;
                // For example, a rate of 10 rotates every 91 ticks. A rate of 0 never rotates. At
                // most one rotation happens per call, however long the gap.
                if (mdTicks - mdCycleStarted[liCycle] < CycleScale / mOCycles[liCycle].Rate) continue;
                Screen.RotateDown(mOCycles[liCycle].First, mOCycles[liCycle].Last - mOCycles[liCycle].First + 1);
                mdCycleStarted[liCycle] = mdTicks;
            }

            if (mbB6Speaking && miFade45 != -1 && !mOHost.IsSpeechPlaying)
            {
                mbB6Speaking = false;
                miFade45 = -1;
                // A spoken subtitle that has not come due by the time the sound ends would come
                // up over the picture that follows it, so any still held go with it.
                mOSpokenLines.Clear();
            }

            if (mOSpokenLines.Count > 0) fShowDueSpokenLines();

            // Tasks are looked at no more often than every 8 ticks. fRunTasks measures the real
            // time passed on its own.
            if (mdTicks - mdLastTasks >= TaskStepTicks) { mdLastTasks = mdTicks; fRunTasks(); }
        }

        // GOBBLE_KEY, boiled down: true if there was any input.
        private bool fGobble()
        {
            bool lbEscape = mbPendingEscape;
            bool lbInput = lbEscape || miPendingInput > 0;
            mbPendingEscape = false;
            miPendingInput = 0;

            if (lbEscape)
            {
                // Escape ends the whole cutscene unless Unknown0C has turned escape off or this is
                // the ending cutscene. Speech stops either way.
                if (mbB4Escape && miCutscene != EndingCutscene) { mbB3Cutscene = false; mbB2File = false; }
                mOHost.StopSpeech();
            }
            if (lbInput) mbB1Input = true;
            // Input during a span that has a skip target starts skipping to miFrame3B and cancels
            // any remaining repeats.
            if (!mbB0Skipping && miFrame3B != 0 && mbB1Input) { mbB0Skipping = true; miRepeat41 = 0; }
            return lbInput;
        }

        // Taking input without acting on it, while keys are ignored.
        private bool fTakeInputQuietly()
        {
            bool lbPending = mbPendingEscape || miPendingInput > 0;
            mbPendingEscape = false;
            miPendingInput = 0;
            return lbPending;
        }

        // DO_CODE_TO.
        private IEnumerable<bool> fProcessOpcodes(int piFrame)
        {
            // Script entries are taken strictly in order: miCode only moves forward, so an entry
            // whose frame is not the one being asked for holds back every later entry. Nothing
            // runs here while a segment repeats.
            while (miCode < mOScript.Entries.Count && mOScript.Entries[miCode].Frame == piFrame && miRepeat41 == 0)
            {
                UWCutsceneScript.Entry lOEntry = mOScript.Entries[miCode++];
                foreach (var step in fExecute(lOEntry)) yield return step;
            }
        }

        // DO_OPERATION.
        private IEnumerable<bool> fExecute(UWCutsceneScript.Entry pOEntry)
        {
            int[] lOArgs = pOEntry.Arguments;
            switch (pOEntry.Command)
            {
                case UWCutsceneScript.Command.ShowText:
                    fTxt(lOArgs[0], lOArgs[1]);
                    break;

                case UWCutsceneScript.Command.SetFlag:
                    miTextLines = 0;
                    break;

                case UWCutsceneScript.Command.Pause:
                    if (!mbB0Skipping)
                    {
                        mbB1Input = false;
                        miFrame3D = pOEntry.Frame;
                        miFrame3F = lOArgs[0];
                    }
                    break;

                case UWCutsceneScript.Command.ToFrame:
                    if (!mbB0Skipping)
                    {
                        mbB1Input = false;
                        miFrame3B = lOArgs[0];
                        if (!mbB5Speech)
                        {
                            miFrame3F = lOArgs[1];
                            miFrame3D = lOArgs[0] - 1;
                        }
                    }
                    break;

                case UWCutsceneScript.Command.SetStaticFrame:
                    mbB2File = false;
                    break;

                case UWCutsceneScript.Command.EndCutscene:
                    mbB2File = mbB3Cutscene = false;
                    break;

                case UWCutsceneScript.Command.RepeatSegment:
                    miRepeat41 = lOArgs[0];
                    miRepeat43 = pOEntry.Frame;
                    miFrame3B  = pOEntry.Frame + 1;
                    miFrame3D = 0;
                    mbB1Input = false;
                    break;

                case UWCutsceneScript.Command.OpenFile:
                    miNameFile = lOArgs[0] == RandomPictureFile ? FirstRandomPicture + UWRandom.Next(4) : lOArgs[0];
                    miNameExt = lOArgs[1];
                    miFile4B = lOArgs[1];
                    break;

                case UWCutsceneScript.Command.FadeOut:
                    // After a fade-out, miFade49 is -2, and further FadeOuts are ignored until a
                    // fade-in sets it back to -1.
                    if (!mbWindowed && miFade49 > -2) miFade49 = pOEntry.Arguments[0];
                    if (!mbB0Skipping && miFade49 > -1)
                    {
                        foreach (var step in fPerformFadeOut()) yield return step;
                    }
                    break;

                case UWCutsceneScript.Command.FadeIn:
                    // After a fade-in, miFade47 is -2 until a fade-out sets it back to -1.
                    if (!mbWindowed && miFade47 > -2) miFade47 = pOEntry.Arguments[0];
                    // The bar round the window is painted whether or not the fade runs.
                    Screen.FillBar(FadeBarColour);
                    if (!mbB0Skipping)
                    {
                        if (miFade47 > -1)
                        {
                            foreach (var step in fPerformFadeIn()) yield return step;
                        }
                        else if (miFrame == 0)
                        {
                            // No fade requested: the palette is shown at once.
                            Screen.SetPalette(myPalette);
                        }
                    }
                    break;

                case UWCutsceneScript.Command.Unknown0B:
                    // If the entry is not already on the frame before its target, this sets the
                    // skip target and marks input, so the next gobble starts skipping.
                    if (pOEntry.Frame != pOEntry.Arguments[0] - 1)
                    {
                        miFrame3B = pOEntry.Arguments[0] - 1;
                        miFrame3D = miFrame3F = 0;
                        mbB1Input = true;
                    }
                    break;

                case UWCutsceneScript.Command.Unknown0C:
                    mbB4Escape = pOEntry.Arguments[0] != 0;
                    break;

                case UWCutsceneScript.Command.TextAndPlay:
                    fSay(lOArgs[0], lOArgs[1], lOArgs[2]);
                    break;

                case UWCutsceneScript.Command.Unknown0E:
                    if (!mbB0Skipping)
                    {
                        mbB1Input = false;
                        miFrame3D = pOEntry.Frame;
                        if (mbB5Speech)
                        {
                            // With a voice playing this is not a pause at all: b7 forbids
                            // the input check, and the length is the voice's, not the line's.
                            mbB7IgnoreKeys = true;
                            miFrame3F = lOArgs[1];
                        }
                        else
                        {
                            miFrame3F = lOArgs[0];
                        }
                    }
                    break;

                case UWCutsceneScript.Command.PaletteRange:
                    // Overwritten at once (FILE_PAL), and the next fade starts from here.
                    int liAt = lOArgs[0] * 3;
                    int liLimit = liAt + lOArgs[1] * 3;
                    for (int liIndex = liAt; liIndex < liLimit && liIndex < myPalette.Length; liIndex++)
                    {
                        myPalette[liIndex] = (byte)lOArgs[liIndex - liAt + 2];
                    }
                    break;

                case UWCutsceneScript.Command.PaletteFade:
                    // If all sixteen slots are taken, slot 0 is overwritten. The last index is
                    // exclusive.
                    int liTask = fInstallTask(lOArgs[0], lOArgs[1]);
                    miTaskFirst[liTask] = lOArgs[2];
                    miTaskLast[liTask] = lOArgs[2] + lOArgs[3];
                    int liFrom = lOArgs[2] * 3;
                    int liTo = liFrom + lOArgs[3] * 3;
                    for (int liIndex = liFrom; liIndex < liTo && liIndex < myPalette.Length; liIndex++)
                    {
                        myStartPal[liIndex] = myPalette[liIndex];
                        myEndPal[liIndex] = (byte)lOArgs[liIndex - liFrom + 4];
                    }
                    break;

                case UWCutsceneScript.Command.PaletteSimpleFade:
                    // The target palette comes from the host; without one the task is dropped.
                    int liFadeTask = fInstallTask(lOArgs[1], lOArgs[2]);
                    byte[] lyTarget = mOHost.LoadQuickPalette(lOArgs[0]);
                    miTaskFirst[liFadeTask] = 0;
                    miTaskLast[liFadeTask] = 256;
                    // The slot's range is set even when the task is dropped.
                    if (lyTarget == null) { mbTask[liFadeTask] = false; break; }
                    Array.Copy(lyTarget, myEndPal, Math.Min(lyTarget.Length, myEndPal.Length));
                    Array.Copy(myPalette, myStartPal, myPalette.Length);
                    break;

                case UWCutsceneScript.Command.VirtualScreen:
                    // A split argument of 999 turns the split off. Any other value is used less
                    // one, so 128 becomes 127.
                    Screen.SetVirtualScreen(lOArgs[0], lOArgs[1], lOArgs[2] == TextOnlyVoice ? -1 : lOArgs[2] - 1);
                    // 320 by 200 with the split turned off is the full screen; anything else
                    // paints inside the window.
                    if (lOArgs[0] == 320 && lOArgs[1] == 200 && lOArgs[2] == TextOnlyVoice)
                    {
                        if (!mbWindowed) mbVscr4F = false;
                    }
                    else
                    {
                        mbVscr4F = true;
                    }
                    // gr_set_clip_window is part of SET_VIRTUAL_SCREEN.
                    Screen.Focus(miFocusX, miFocusY);
                    break;

                case UWCutsceneScript.Command.Focus:
                    fFocus(lOArgs[0], lOArgs[1]);
                    break;

                case UWCutsceneScript.Command.Back:
                    // LOAD_BACK: the host loads the back screen and it is drawn at once.
                    Screen.DrawBack(lOArgs[0], lOArgs[1], mOHost.LoadBack(lOArgs[2]));
                    break;

                case UWCutsceneScript.Command.Pan:
                    miPanX = miFocusX;      // hw_get_ofoc
                    miPanY = miFocusY;
                    miPanDir = lOArgs[0];
                    miPanStep = lOArgs[1];
                    miPanRemaining = lOArgs[2];
                    break;

                case UWCutsceneScript.Command.SplitY:
                    // This uses the same rule as VirtualScreen: 999 gives -1, and any other value
                    // is used less one.
                    Screen.SplitY = lOArgs[0] == TextOnlyVoice ? -1 : lOArgs[0] - 1;
                    break;

                case UWCutsceneScript.Command.Music:
                    // Only the low eight bits pick the theme.
                    mOHost.Music(lOArgs[0] & 0xff);
                    break;

                case UWCutsceneScript.Command.WaitForSound:
                    // DO_NOTHING_UNTIL_DONE: each pass reads the clock and the sound.
                    double ldUntil = mdTicks + (lOArgs[0] << 8);
                    while (mOHost.IsSpeechPlaying)
                    {
                        if (mdTicks >= ldUntil) { mOHost.StopSpeech(); break; }
                        yield return true;
                        if (mOSpokenLines.Count > 0) fShowDueSpokenLines();
                    }
                    break;
            }
        }

        // SET_TXT. A string id of 65 535 clears the text.
        private void fTxt(int piColour, int piString, bool pbSpoken = false)
        {
            if (mbB0Skipping) return;
            if (piString == 65535) { miTextLines = 0; return; }

            miTextColour = piColour & 0xff;
            // The block is 3072 plus the cutscene number, so cutscene 256 reads block 3328. String
            // numbers are one-based in the block.
            msText = UWText.Block(mOStrings, 3072 + miCutscene, piString + 1);
            if (pbSpoken) msText = UWCutsceneSpoken.Subtitle(UWGame.Uw2, miCutscene, piString, msText);
            // Empty text counts as no text.
            miTextLines = string.IsNullOrEmpty(msText) ? 0 : 1;
        }

        // A line to say, with its subtitle, or the subtitle alone when there is no speech.
        private void fSay(int piColour, int piString, int piVoice)
        {
            // Without speech, every line is a plain subtitle.
            if (!mbB5Speech) { fTxt(piColour, piString); return; }

            miFade45 = piVoice;
            if (miFade45 == TextOnlyVoice) { miFade45 = -1; fTxt(piColour, piString); return; }
            // With NoVoice, no sound starts, and a subtitle is only shown if it has no spoken
            // timing.
            if (miFade45 != NoVoice)
            {
                // If the voice cannot start, the plain subtitle is shown instead.
                if (!mOHost.StartSpeech(piVoice)) { fTxt(piColour, piString); return; }
                mbB6Speaking = true;
                // With speech turned on the dialogue can be shown as well as spoken.
                if (SubtitlesWithSpeech) fStartSpokenSubtitles(piColour, piString);
                return;
            }
            if (SubtitlesWithSpeech && !fIsTimed(piString)) fTxt(piColour, piString, true);
        }

        // With the speech playing, the lines come on at the times the dialogue is spoken
        // rather than in one go.
        private void fStartSpokenSubtitles(int piColour, int piString)
        {
            mOSpokenLines.Clear();
            fTxt(piColour, piString, true);
            if (miTextLines > 0 && !mbB0Skipping) { fDrawText(true); miTextLines = 0; }
            foreach (UWCutsceneSpoken.Timing tlTiming in UWCutsceneSpoken.TimingsOf(UWGame.Uw2, miCutscene))
            {
                // Only the timed lines after the one just spoken are queued.
                if (tlTiming.Index <= piString) continue;
                mOSpokenLines.Add(new SpokenLine { Due = mdTicks + tlTiming.Seconds * TicksPerSecond, String = tlTiming.Index, Colour = piColour });
            }
        }

        private bool fIsTimed(int piString)
        {
            foreach (UWCutsceneSpoken.Timing tlTiming in UWCutsceneSpoken.TimingsOf(UWGame.Uw2, miCutscene))
            {
                if (tlTiming.Index == piString) return true;
            }
            return false;
        }

        // The spoken lines waiting for their time; the first one due is shown at each look.
        private readonly List<SpokenLine> mOSpokenLines = new List<SpokenLine>();
        private sealed class SpokenLine { public double Due; public int String; public int Colour; }

        private void fShowDueSpokenLines()
        {
            // Each call shows only the first due line in list order, not the earliest due one.
            for (int liAt = 0; liAt < mOSpokenLines.Count; liAt++)
            {
                if (mOSpokenLines[liAt].Due > mdTicks) continue;
                SpokenLine loLine = mOSpokenLines[liAt];
                mOSpokenLines.RemoveAt(liAt);
                fTxt(loLine.Colour, loLine.String, true);
                if (miTextLines > 0) { fDrawText(true); miTextLines = 0; }
                return;
            }
        }

        // DO_TXT's backing and BLIT_TXT: the bar below the window, with the text in it.
        private void fDrawText(bool pbSpoken = false)
        {
            Screen.FillBar(BarColour);
            Screen.ClearOverlay();
            // The text keeps the palette it was drawn with, unfaded.
            Array.Copy(myPalette, Screen.Unfaded, myPalette.Length);
            Screen.TextOverlay = pbSpoken;
            mOHost.DrawText(Screen, msText, miTextColour);
            Screen.TextOverlay = false;
        }

        private IEnumerable<bool> fPerformFadeIn()
        {
            Screen.FillBar(BarColour);
            foreach (var step in fFadeIn(myPalette, miFade47)) yield return step;
            // Input made during the fade is swallowed, and any skip ends.
            fGobble();
            mbB1Input = mbB0Skipping = false;
            miFade47 = -2;
            miFade49 = -1;
        }

        private IEnumerable<bool> fPerformFadeOut()
        {
            foreach (var step in fFadeOut(myPalette, miFade49)) yield return step;
            fGobble();
            mbB1Input = mbB0Skipping = false;
            miFade49 = -2;
            miFade47 = -1;
        }

        // FADE_TO_BLACK: the palette scaled down to black over count * 8 steps of eight
        // ticks, here as palette writes rather than pixel moves.
        private IEnumerable<bool> fFadeOut(byte[] pySource, int piCount)
        {
            byte[] lyShown = new byte[768];
            Screen.ClearOverlay();
            // A count of zero or less gives black at once.
            if (piCount <= 0) { Screen.SetPalette(lyShown); yield break; }
            int liScale = piCount << 3;
            int[] liAcc = new int[768];

            // With a count of 2, the scale is 16, and a value of 63 shows 63 times (16 - k) / 16
            // after step k, ending at 0.
            for (int i = 0; i < liAcc.Length; i++) liAcc[i] = liScale * pySource[i];

            for (int liStep = 0; liStep < liScale; liStep++)
            {
                double ldStart = mdTicks;
                for (int i = 0; i < liAcc.Length; i++)
                {
                    liAcc[i] -= pySource[i];
                    lyShown[i] = (byte)(liAcc[i] / liScale);
                }
                while (mdTicks - ldStart < TaskStepTicks)
                {
                    yield return true;
                    if (mOSpokenLines.Count > 0) fShowDueSpokenLines();
                }
                // Each new palette is shown only after its 8 ticks, so the first change comes 8
                // ticks in.
                Screen.SetPalette(lyShown);
            }
        }

        // BLACK_TO_PAL.
        private IEnumerable<bool> fFadeIn(byte[] pySource, int piCount)
        {
            if (piCount <= 0) { Screen.SetPalette(pySource); yield break; }
            int liScale = piCount << 3;
            int[] liAcc = new int[768];
            byte[] lyShown = new byte[768];

            for (int liStep = 0; liStep < liScale; liStep++)
            {
                double ldStart = mdTicks;
                for (int i = 0; i < liAcc.Length; i++)
                {
                    liAcc[i] += pySource[i];
                    // On the last step, the accumulator reaches scale times the source, so the
                    // source is shown exactly.
                    lyShown[i] = (byte)(liAcc[i] / liScale);
                }
                while (mdTicks - ldStart < TaskStepTicks)
                {
                    yield return true;
                    if (mOSpokenLines.Count > 0) fShowDueSpokenLines();
                }
                Screen.SetPalette(lyShown);
            }
        }

        // INSTALL_* and RUN_TASK/TIMER_TASK: sixteen tasks, every 8 ticks. With all
        // sixteen taken, slot 0 is used.
        private int fInstallTask(int piPeriod, int piTotal)
        {
            for (int liTask = 0; liTask < TaskCount; liTask++)
            {
                if (mbTask[liTask]) continue;
                mbTask[liTask] = true;
                miTaskSoFar[liTask] = miTaskResidue[liTask] = 0;
                miTaskPeriod[liTask] = Math.Max(1, piPeriod);
                miTaskTotal[liTask] = Math.Max(1, piTotal);
                return liTask;
            }
            return 0;
        }

        private void fRunTasks()
        {
            // The 8-tick steps passed since the last look, with the ticks short of a
            // whole step carried over to the next.
            int liSteps = 0;
            // A negative clock means the first look after a file opens counts no time.
            if (mdTaskClock >= 0) liSteps = (int)(mdTicks - mdTaskClock);
            mdTaskClock = mdTicks;
            // For example, 21 ticks gives 2 whole steps, and the 5 left over are carried in the
            // residue.
            int liWhole = liSteps >> 3;
            miTaskClockResidue += liSteps & 7;
            if (miTaskClockResidue > 7) { miTaskClockResidue -= 8; liWhole++; }
            for (int liTask = 0; liTask < TaskCount; liTask++)
            {
                if (!mbTask[liTask]) continue;
                int liBefore = miTaskSoFar[liTask];
                // A task moves one step for every miTaskPeriod eight-tick steps, and leftover
                // steps carry over in its residue.
                miTaskSoFar[liTask] += liWhole / miTaskPeriod[liTask];
                miTaskResidue[liTask] += liWhole % miTaskPeriod[liTask];
                if (miTaskResidue[liTask] >= miTaskPeriod[liTask])
                {
                    miTaskResidue[liTask] -= miTaskPeriod[liTask];
                    miTaskSoFar[liTask]++;
                }
                // A task that has reached its total is finished and freed.
                if (miTaskSoFar[liTask] >= miTaskTotal[liTask])
                {
                    fPaletteFade(liTask, miTaskTotal[liTask]);
                    mbTask[liTask] = false;
                    // This return ends the look. Slots after one that has just finished are not
                    // advanced on this look.
                    return;
                }
                else if (miTaskSoFar[liTask] > liBefore)
                {
                    fPaletteFade(liTask, miTaskSoFar[liTask]);
                }
            }
        }

        // Finishes every running task at once, after each file.
        private void fPuntTasks()
        {
            for (int liTask = 0; liTask < TaskCount; liTask++)
            {
                if (!mbTask[liTask]) continue;
                fPaletteFade(liTask, miTaskTotal[liTask]);
                mbTask[liTask] = false;
            }
        }

        private void fPaletteFade(int piTask, int piStep)
        {
            int liAt = miTaskFirst[piTask] * 3;
            // miTaskLast is exclusive. A last of 256 gives 768, the whole palette.
            int liLimit = Math.Min(768, miTaskLast[piTask] * 3);
            for (int liIndex = liAt; liIndex < liLimit; liIndex++)
            {
                // This interpolates from the start palette to the end palette. For example, start
                // 10, end 50, total 4 and step 1 give 20.
                myPalette[liIndex] = (byte)(myStartPal[liIndex] + piStep * (myEndPal[liIndex] - myStartPal[liIndex]) / miTaskTotal[piTask]);
            }
            Screen.SetPaletteRange(myPalette, miTaskFirst[piTask], miTaskLast[piTask] - miTaskFirst[piTask]);
        }

        public interface IHost
        {
            // The animation file of that name, or null.
            UWCutscene OpenAnimation(string psFileName);

            // The back screen file, read whole.
            byte[] LoadBack(int piNumber);

            // 768 bytes of six-bit palette, or null.
            byte[] LoadQuickPalette(int piNumber);

            /// <summary>
            /// False means no voice could start, and the subtitle is shown instead.
            /// </summary>
            bool StartSpeech(int piVoice);
            bool IsSpeechPlaying { get; }
            void StopSpeech();

            void Music(int piTheme);

            void DrawText(UWCutsceneScreenUw2 pOScreen, string psText, int piColour);
        }
    }
}
