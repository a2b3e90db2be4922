using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What the trap chains did, one entry per trap run, kept in the session's diagnostics
    /// (UWSessionDiagnostics) for the debug report: the trigger that started the chain, the trap,
    /// its detail line and the test markers standing on the trigger's square.
    /// </summary>
    public static class UWTrapLog
    {
        /// <summary>One trap run.</summary>
        public sealed class Entry
        {
            /// <summary>When it ran, on Clock.</summary>
            public float Time;
            public string Text;
            /// <summary>The test markers on the chain's square; null when none stands there.</summary>
            public int[] Marks;
            /// <summary>The trap's kind has no handler in the game's table.</summary>
            public bool NotBuilt;
        }

        /// <summary>The most entries a session keeps; the oldest go first.</summary>
        public const int MaxEntries = 200;

        /// <summary>The time an entry is stamped with; the engine sets its own frame clock.</summary>
        public static Func<float> Clock;

        /// <summary>
        /// The running trap's own words (what it changed, or why not); cleared before each trap and
        /// read when the trap is recorded.
        /// </summary>
        public static string Detail { get; set; }

        /// <summary>The entries of chains that fired on a test marker's square, oldest first.</summary>
        public static IReadOnlyList<Entry> MarkedEntries
        {
            get
            {
                UWSessionDiagnostics lODiagnostics = fDiagnostics();
                return lODiagnostics != null ? lODiagnostics.MarkedTrapLog : (IReadOnlyList<Entry>)Array.Empty<Entry>();
            }
        }

        /// <summary>The chains running now, innermost last: a trap may start another chain.</summary>
        private static readonly List<Chain> msOChains = new List<Chain>();

        private sealed class Chain
        {
            public string Heading;
            public int[] Marks;
        }

        /// <summary>Opens a chain that the trigger starts; psBy names the setter when it is not the host's.</summary>
        public static void BeginChain(UWObject pOTrigger, IUWTrapHost pIHost, string psBy)
        {
            (int liX, int liY) = pOTrigger != null ? UWObjectMechanics.GetTriggerTargetTile(pOTrigger) : (-1, -1);
            string lsBy = psBy ?? (pIHost != null ? fSetterName(pIHost.Firing.Opener) : "?");
            msOChains.Add(new Chain
            {
                Heading = string.Format("0x{0:X3} on {1}/{2} by {3}", pOTrigger != null ? pOTrigger.ID : 0, liX, liY, lsBy),
                Marks = fMarks(pIHost, liX, liY)
            });
        }

        /// <summary>Closes the innermost chain; an unopened close does nothing.</summary>
        public static void EndChain()
        {
            if (msOChains.Count > 0)
            {
                msOChains.RemoveAt(msOChains.Count - 1);
            }
        }

        /// <summary>Logs one trap of the innermost chain with the detail it left.</summary>
        public static void Record(UWObject pOTrap, UWObject pOTrigger, DataImport pOData, bool pbFired)
        {
            if (pOTrap == null)
            {
                return;
            }

            Chain lOChain = msOChains.Count > 0 ? msOChains[msOChains.Count - 1] : null;
            UWTrapTable lOTable = UWGameSession.Current != null && UWGameSession.Current.Game != null ? UWGameSession.Current.Game.TrapKinds : null;
            bool lbNotBuilt = lOTable != null && !lOTable.IsHandled(pOTrap.ID);
            string lsName = (lOTable != null ? lOTable.NameOf(pOTrap.ID) : null) ?? string.Format("trap 0x{0:X3}", pOTrap.ID);
            string lsText = string.Format("{0}: {1} {2}{3}", lOChain != null ? lOChain.Heading : string.Format("0x{0:X3}", pOTrigger != null ? pOTrigger.ID : 0),
                lsName, Detail ?? (pbFired ? "fired" : "did nothing"), lbNotBuilt ? " NOT BUILT" : string.Empty);
            fAdd(new Entry { Text = lsText, Marks = lOChain != null ? lOChain.Marks : null, NotBuilt = lbNotBuilt });
        }

        /// <summary>Logs a line of its own, outside any chain.</summary>
        public static void Note(string psText)
        {
            fAdd(new Entry { Text = psText });
        }

        private static void fAdd(Entry pOEntry)
        {
            pOEntry.Time = Clock != null ? Clock() : 0f;
            UWSessionDiagnostics lODiagnostics = fDiagnostics();
            if (lODiagnostics == null)
            {
                return;
            }

            lODiagnostics.TrapDetail = pOEntry.Text;
            fAppend(lODiagnostics.TrapLog, pOEntry);
            if (pOEntry.Marks != null)
            {
                fAppend(lODiagnostics.MarkedTrapLog, pOEntry);
            }
        }

        private static void fAppend(List<Entry> pOList, Entry pOEntry)
        {
            pOList.Add(pOEntry);
            if (pOList.Count > MaxEntries)
            {
                pOList.RemoveAt(0);
            }
        }

        private static UWSessionDiagnostics fDiagnostics()
        {
            return UWGameSession.Current != null ? UWGameSession.Current.Diagnostics : null;
        }

        private static string fSetterName(UWTrapRules.Setter peSetter)
        {
            switch (peSetter)
            {
                case UWTrapRules.Setter.Creature:
                    return "a creature";
                case UWTrapRules.Setter.Thing:
                    return "a thing";
                default:
                    return "the player";
            }
        }

        /// <summary>The markers standing on the square; null when there are none or no marks are read.</summary>
        private static int[] fMarks(IUWTrapHost pIHost, int piX, int piY)
        {
            UWTestMarks lOMarks = UWTestMarks.Current;
            IUWWorld lIWorld = pIHost != null ? pIHost.World : null;
            if (lOMarks == null || lIWorld == null || lIWorld.Session == null || lIWorld.Session.Game == null)
            {
                return null;
            }

            List<int> lONumbers = new List<int>();
            // The marks count levels from 1.
            lOMarks.Collect(lIWorld.Session.Game.Game == UWGame.Uw2, lIWorld.LevelIndex + 1, piX, piY, lONumbers);
            return lONumbers.Count > 0 ? lONumbers.ToArray() : null;
        }
    }
}
