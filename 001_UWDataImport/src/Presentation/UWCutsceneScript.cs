using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
    /// <summary>
    /// What a cutscene does and when: its control file (CSnnn.N00) as 16-bit words, each entry
    /// the frame it runs at, the command and the command's arguments. Most commands take a fixed
    /// number of arguments; the palette commands carry three more per colour they set. The
    /// entries run in file order (UWCutsceneRunnerUw2).
    /// </summary>
    public sealed class UWCutsceneScript
    {
        public enum Command
        {
            ShowText = 0x00, SetFlag = 0x01, Pause = 0x02, ToFrame = 0x03, SetStaticFrame = 0x04,
            EndCutscene = 0x05, RepeatSegment = 0x06, OpenFile = 0x07, FadeOut = 0x08, FadeIn = 0x09,
            Unknown0A = 0x0A, Unknown0B = 0x0B, Unknown0C = 0x0C, TextAndPlay = 0x0D, Unknown0E = 0x0E,
            PaletteRange = 0x10, PaletteFade = 0x11, PaletteSimpleFade = 0x12, VirtualScreen = 0x13,
            Focus = 0x14, Back = 0x15, Pan = 0x16, SplitY = 0x17, Music = 0x18, WaitForSound = 0x19
        }

        public sealed class Entry
        {
            public int Frame;
            public Command Command;
            public int[] Arguments;
        }

        public List<Entry> Entries { get; } = new List<Entry>();

        /// <summary>
        /// Reads a control file. It stops at a command it does not know or one whose arguments
        /// run past the end, keeping the entries before it.
        /// </summary>
        public UWCutsceneScript(byte[] pyData)
        {
            int liAt = 0;
            while (pyData != null && liAt + 4 <= pyData.Length)
            {
                int liFrame = UWBinary.Read16(pyData, liAt);
                int liCommand = UWBinary.Read16(pyData, liAt + 2);
                if (!System.Enum.IsDefined(typeof(Command), liCommand)) return;
                Command leCommand = (Command)liCommand;
                int liArguments = fFixedArguments(leCommand);
                // The palette commands say how many colours follow among their fixed arguments.
                int liColours = leCommand == Command.PaletteRange ? 1 : leCommand == Command.PaletteFade ? 3 : -1;
                if (liColours >= 0)
                {
                    if (liAt + 4 + (liColours + 1) * 2 > pyData.Length) return;
                    liArguments += 3 * UWBinary.Read16(pyData, liAt + 4 + liColours * 2);
                }
                if (liAt + 4 + liArguments * 2 > pyData.Length) return;
                int[] laArguments = new int[liArguments];
                for (int liArgument = 0; liArgument < liArguments; liArgument++)
                {
                    laArguments[liArgument] = UWBinary.Read16(pyData, liAt + 4 + liArgument * 2);
                }
                Entries.Add(new Entry { Frame = liFrame, Command = leCommand, Arguments = laArguments });
                liAt += 4 + liArguments * 2;
            }
        }

        private static int fFixedArguments(Command peCommand)
        {
            switch (peCommand)
            {
                case Command.SetFlag:
                case Command.SetStaticFrame:
                case Command.EndCutscene: return 0;
                case Command.ShowText:
                case Command.ToFrame:
                case Command.OpenFile:
                case Command.Unknown0E:
                case Command.PaletteRange:
                case Command.Focus: return 2;
                case Command.TextAndPlay:
                case Command.PaletteSimpleFade:
                case Command.VirtualScreen:
                case Command.Back:
                case Command.Pan: return 3;
                case Command.PaletteFade: return 4;
                default: return 1;
            }
        }
    }
}
