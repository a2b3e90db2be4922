/*
 * Turns a snapshot of plain game values into an ordered list of titled sections of label/value
 * rows for the debug overlay, and can flatten that list to text. Build is the entry point: it
 * reads one UWDebugSnapshot and calls one private builder per section, and each builder returns or
 * fills a UWDebugSection. In critter-trace mode Build emits only the creature section; otherwise
 * it emits test, place, player, look, creature, variables and traps sections in that order. The
 * snapshot and its child objects (player, look, motion, test marks) are passive field bags that
 * the caller fills, and UWDebugMotion.From copies motion state into one of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>The pure report for the in-game debug overlay.
    /// Every column is a plain number or text; nothing here touches the
    /// engine, so the text it prints is testable.</summary>
    public sealed class UWDebugReport
    {
        /// <summary>
        /// Section ids: Build gives each section one of these, and Find matches on them, so they
        /// must stay distinct from each other.
        /// </summary>
        public const string PlaceId = "place";
        public const string PlayerId = "player";
        public const string LookId = "look";
        public const string CreatureId = "creature";
        public const string VariablesId = "variables";
        public const string TrapsId = "traps";
        public const string CritterTraceId = "critter";
        public const string TestId = "test";

        /// <summary>A critter trace is open: the report holds only the
        /// creature section.</summary>
        public bool IsCritterTrace;

        /// <summary>
        /// Compass names in clockwise order starting at North, indexed by the eighth that Compass
        /// computes; the order must match that index.
        /// </summary>
        private static readonly string[] msCompass = new[]
            { "North", "Northeast", "East", "Southeast",
              "South", "Southwest", "West", "Northwest" };

        /// <summary>
        /// Labels for the four armour rows in fPlayer, indexed in step with UWDebugPlayer.Armour
        /// and Protection; index 0 is Body, 3 is Head.
        /// </summary>
        private static readonly string[] msArmourParts = new[]
            { "Body", "Hands", "Legs", "Head" };

        /// <summary>
        /// Sections in display order; ToText and the overlay walk this list front to back.
        /// </summary>
        public readonly List<UWDebugSection> Sections = new List<UWDebugSection>();

        /// <summary>The hide-key hint at the end of the report.</summary>
        public string Footer = string.Empty;

        /// <summary>
        /// Linear scan that returns the first section whose Id equals psId, or null when none does
        /// or the list is empty.
        /// </summary>
        public UWDebugSection Find(string psId)
        {
            for (int i = 0; i < this.Sections.Count; i++)
            {
                if (this.Sections[i].Id == psId)
                    return this.Sections[i];
            }
            return null;
        }

        /// <summary>The whole report as text, for the Text view and the tests.</summary>
        public string ToText()
        {
            // Each section prints as a "[Title]" line followed by one "Label: Value" line per row,
            // and the footer is always the last line; e.g. a Place section with one Level row of 2
            // and a footer "F3 hides" gives "[Place]\nLevel: 2\nF3 hides\n".
            StringBuilder lText = new StringBuilder();
            for (int i = 0; i < this.Sections.Count; i++)
            {
                UWDebugSection lSection = this.Sections[i];
                lText.Append('[').Append(lSection.Title).Append("]\n");
                for (int j = 0; j < lSection.Rows.Count; j++)
                {
                    UWDebugRow lRow = lSection.Rows[j];
                    // A row with an empty label, such as a trace or expect row, still prints as ":
                    // value".
                    lText.Append(lRow.Label).Append(": ").Append(lRow.Value).Append('\n');
                }
            }
            lText.Append(this.Footer).Append('\n');
            return lText.ToString();
        }

        /// <summary>
        /// Every number in the report goes through the invariant culture, so decimals always use
        /// '.' whatever the machine locale is, and the text the tests compare does not shift
        /// between machines.
        /// </summary>
        private static string fF(string psFormat, params object[] pOArguments)
        {
            return string.Format(CultureInfo.InvariantCulture, psFormat, pOArguments);
        }

        /// <summary>
        /// Boolean cells print as "1" or "0" to keep the creature grid narrow.
        /// </summary>
        private static string fBit(bool pbValue)
        {
            return pbValue ? "1" : "0";
        }

        public static UWDebugReport Build(UWDebugSnapshot pOSnapshot)
        {
            UWDebugReport lReport = new UWDebugReport();
            // The footer is set before the mode branch, so both the trace report and the full
            // report end with the hide hint.
            lReport.Footer = fF("{0} hides", pOSnapshot.HideKey);
            // Trace mode returns early with a single section that holds a Level row followed by
            // the same creature rows the full report uses; IsCritterTrace tells the view which
            // layout it has.
            if (pOSnapshot.CritterTrace)
            {
                lReport.IsCritterTrace = true;
                UWDebugSection lCritter = new UWDebugSection(
                    UWDebugReport.CritterTraceId, "Creature (trace mode)");
                lCritter.Add("Level", fF("{0}", pOSnapshot.Level),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                UWDebugReport.fAddCreature(lCritter, pOSnapshot);
                lReport.Sections.Add(lCritter);
                return lReport;
            }
            // The test section exists only when a test is focused (Test is non-null), and it goes
            // first so it sits at the top of the overlay.
            if (pOSnapshot.Test != null)
                lReport.Sections.Add(UWDebugReport.fTest(pOSnapshot));
            lReport.Sections.Add(UWDebugReport.fPlace(pOSnapshot));
            lReport.Sections.Add(UWDebugReport.fPlayer(pOSnapshot));
            lReport.Sections.Add(UWDebugReport.fLookTarget(pOSnapshot.Look));
            UWDebugSection lSection = new UWDebugSection(
                UWDebugReport.CreatureId, "Creature");
            UWDebugReport.fAddCreature(lSection, pOSnapshot);
            lReport.Sections.Add(lSection);
            lReport.Sections.Add(UWDebugReport.fVariables(pOSnapshot));
            lReport.Sections.Add(UWDebugReport.fTraps(pOSnapshot));
            return lReport;
        }

        /// <summary>Yaw degrees to a compass name.</summary>
        public static string Compass(float pfYaw)
        {
            return msCompass[UWHeadings.DegreesToEighth(pfYaw)];
        }

        private static UWDebugSection fPlace(UWDebugSnapshot pOSnapshot)
        {
            UWDebugSection lSection = new UWDebugSection(UWDebugReport.PlaceId, "Place");
            // Level, Rules and Mods come before the HasPlace check, so even a snapshot with no
            // place still shows them.
            lSection.Add("Level", fF("{0}", pOSnapshot.Level),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // Rules and Mods rows appear only when their text is non-empty; the matching problem
            // flag switches the emphasis from Accent to Warning.
            if (!string.IsNullOrEmpty(pOSnapshot.Rules))
                lSection.Add("Rules", pOSnapshot.Rules,
                    pOSnapshot.RulesProblem ? UWDebugEmphasis.Warning : UWDebugEmphasis.Accent,
                    UWDebugRowFlags.None, null);
            if (!string.IsNullOrEmpty(pOSnapshot.Mods))
                lSection.Add("Mods", pOSnapshot.Mods,
                    pOSnapshot.ModsProblem ? UWDebugEmphasis.Warning : UWDebugEmphasis.Accent,
                    UWDebugRowFlags.None, null);
            // Without a place there is no tile, position or heading to report, so the section
            // stops after the level and configuration rows.
            if (!pOSnapshot.HasPlace)
                return lSection;
            lSection.Add("Tile", fF("{0}, {1}", pOSnapshot.TileX, pOSnapshot.TileZ),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // Position rounds each axis to a whole number with F0, e.g. 1023.6 / 48.2 / 700.4
            // shows as "1024 / 48 / 700".
            lSection.Live("Position", fF("{0:F0} / {1:F0} / {2:F0}",
                pOSnapshot.X, pOSnapshot.Y, pOSnapshot.Z), null);
            // Tile type and floor height are added only when HasTile is set; Tile and Position
            // above do not depend on it.
            if (pOSnapshot.HasTile)
            {
                lSection.Add("Tile type", pOSnapshot.TileType,
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                lSection.Add("Floor", fF("{0}", pOSnapshot.FloorHeight),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            }
            lSection.Live("Heading", fF("{0:F0} degrees", pOSnapshot.Yaw), null);
            lSection.Add("Compass", UWDebugReport.Compass(pOSnapshot.Yaw),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // One row per trap on the current tile, keyed "tiletrap" plus its list index so each
            // row stays distinct even when several traps share a name; a linked trap's name is
            // appended after " -> ".
            for (int i = 0; i < pOSnapshot.TileTraps.Count; i++)
            {
                UWDebugTileTrap lTrap = pOSnapshot.TileTraps[i];
                string lValue = fF("{0} (q {1}, own {2})", lTrap.Name, lTrap.Quality, lTrap.Owner);
                if (lTrap.LinkedName != null)
                    lValue += " -> " + lTrap.LinkedName;
                lSection.Add("On this tile", lValue, UWDebugEmphasis.Accent,
                    UWDebugRowFlags.None, "tiletrap" + i);
            }
            lSection.Sub("Original (save game fields)");
            // Each save-game field prints in decimal and again as four-digit hex; format item {0}
            // is used twice, so the same value fills both places.
            lSection.Live("x", fF("{0} (0x54={0:X4})", pOSnapshot.OriginalX), "orig-x");
            lSection.Live("y", fF("{0} (0x56={0:X4})", pOSnapshot.OriginalY), "orig-y");
            // zpos differs: the decimal part is OriginalZ shifted right by 3 and the hex part is
            // the raw value; e.g. OriginalZ 80 gives "10 (0x58=0050)".
            lSection.Live("zpos", fF("{0} (0x58={1:X4})",
                pOSnapshot.OriginalZ >> 3, pOSnapshot.OriginalZ), "orig-z");
            lSection.Live("heading", fF("{0} (0x5A={0:X4})", pOSnapshot.OriginalHeading), "orig-heading");
            UWDebugMotion lMotion = pOSnapshot.Motion;
            // The Core block is shown only when the caller supplied a motion copy, normally from
            // UWDebugMotion.From, which returns null for a null motion.
            if (lMotion == null)
                return lSection;
            lSection.Sub("Core");
            lSection.Live("Position", fF("x {0} y {1} z {2} (fine)",
                lMotion.X, lMotion.Y, lMotion.Z), "core-pos");
            lSection.Add("Speed", fF("{0}  vz {1}  gravity {2}",
                lMotion.Speed, lMotion.Vz, lMotion.Gravity),
                UWDebugEmphasis.Normal, UWDebugRowFlags.Live, "core-speed");
            lSection.Add("Contact", fF("0x{0:X}", lMotion.Contact),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, "core-contact");
            // The state suffix lists fine ticks only when Precise is set; FineTicks alone adds
            // nothing, e.g. Precise true and FineTicks true gives "<state>, precise, fine ticks".
            lSection.Add("State", lMotion.State + (lMotion.Precise
                ? (lMotion.FineTicks ? ", precise, fine ticks" : ", precise") : string.Empty),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, "core-state");
            lSection.Add("Flags", fF("0x{0:X}  all 0x{1:X}", lMotion.Flags, lMotion.AllFlags),
                UWDebugEmphasis.Normal, UWDebugRowFlags.Live, "core-flags");
            lSection.Add("Floors", fF("centre floor {0}  max floor {1}",
                lMotion.CentreFloor, lMotion.MaxFloor),
                UWDebugEmphasis.Normal, UWDebugRowFlags.Live, "core-floors");
            // Count, overlap and first are the values From masked to a byte and sign-extended, so
            // First can show as -1.
            lSection.Add("Records", fF("{0} (overlap {1} from {2})",
                lMotion.Count, lMotion.Overlap, lMotion.First),
                UWDebugEmphasis.Normal, UWDebugRowFlags.Live, "core-records");
            // One row per copied record; From already capped the list at both Count and the core's
            // array length, so this loop only walks what was copied.
            for (int i = 0; i < lMotion.Records.Count; i++)
            {
                UWDebugMotion.Record lRecord = lMotion.Records[i];
                // Item id prints as three hex digits, and the record flags print as hex; Dx/Dy and
                // Bottom..Top are printed as they are.
                lSection.Live(fF("record {0}", i), fF("item 0x{0:X3} index {1} at {2}/{3} z {4}..{5} flags 0x{6:X}",
                    lRecord.ItemId, lRecord.Index, lRecord.Dx, lRecord.Dy,
                    lRecord.Bottom, lRecord.Top, lRecord.Flags), null);
            }
            return lSection;
        }

        private static UWDebugSection fPlayer(UWDebugSnapshot pOSnapshot)
        {
            UWDebugSection lSection = new UWDebugSection(UWDebugReport.PlayerId, "Player");
            // The backpack row is checked before the player null test, so it can appear even when
            // no player data was copied.
            if (pOSnapshot.HasBackpack)
                lSection.Add("Backpack", fF("{0}/{1}", pOSnapshot.BackpackCount,
                    pOSnapshot.BackpackSize),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            UWDebugPlayer lPlayer = pOSnapshot.Player;
            // With no player object the section holds at most the backpack row.
            if (lPlayer == null)
                return lSection;
            lSection.Add("Health", fF("{0}/{1}", lPlayer.HitPoints, lPlayer.MaxHitPoints),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            lSection.Add("Mana", fF("{0}/{1}", lPlayer.Mana, lPlayer.MaxMana),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // Poison, resistance, immunities and stealth rows are added only when non-zero, which
            // keeps a healthy player's section short.
            if (lPlayer.Poison > 0)
                lSection.Add("Poisoned", fF("{0}", lPlayer.Poison),
                    UWDebugEmphasis.Warning, UWDebugRowFlags.None, null);
            if (lPlayer.HasLastHit)
            {
                // A damage type of 0 prints as "untyped" rather than the empty string
                // DescribeDamageTypes would return for it.
                string lType = lPlayer.LastDamageType == 0
                    ? "untyped" : UWDebugReport.DescribeDamageTypes(lPlayer.LastDamageType);
                lSection.Add("Last hit", fF("{0} ({1}), {2}", lPlayer.LastDamage, lType,
                    lPlayer.Shook ? fF("shake level {0}", lPlayer.ShakeLevel) : "no shake"),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                // The hit age uses one decimal place, e.g. 2.35 shows as "2.4s ago" in the
                // invariant culture.
                lSection.Live("Last hit age", fF("{0:F1}s ago", lPlayer.LastHitAge), null);
            }
            lSection.Sub("Armour / protection");
            // Four armour rows, each printing "armour / protection" for the same index, so the
            // Armour and Protection arrays need at least four entries each.
            for (int i = 0; i < UWDebugReport.msArmourParts.Length; i++)
                lSection.Add(UWDebugReport.msArmourParts[i],
                    fF("{0} / {1}", lPlayer.Armour[i], lPlayer.Protection[i]),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // The row prints the precomputed DefenceCheck beside its inputs; this code does not
            // recompute the sum.
            lSection.Add("Defence", fF("{0} (skill {1} + half of {2})",
                lPlayer.DefenceCheck, lPlayer.Defence, lPlayer.DefenceSkill),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            if (lPlayer.Resistance > 0)
                lSection.Add("Resistance", fF("+{0}", lPlayer.Resistance),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            if (lPlayer.Proof != 0)
                lSection.Add("Immune to", UWDebugReport.DescribeDamageTypes(lPlayer.Proof),
                    UWDebugEmphasis.Accent, UWDebugRowFlags.None, null);
            if (lPlayer.Stealth != 0)
                lSection.Add("Stealth", fF("0x{0:X}", lPlayer.Stealth),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            if (lPlayer.DragonSkinBoots)
                lSection.Add("Dragon skin boots", "lava-proof",
                    UWDebugEmphasis.Accent, UWDebugRowFlags.None, null);
            // Each enchantment row is labelled and keyed by its slot name; the spell shows Major
            // in decimal and Minor in hex, e.g. Major 3 and Minor 10 gives "spell 3-A".
            for (int i = 0; i < lPlayer.Enchantments.Count; i++)
            {
                UWDebugEnchantment lEnchantment = lPlayer.Enchantments[i];
                string lValue = fF("object {0}, spell {1}-{2:X}",
                    lEnchantment.ObjectId, lEnchantment.Major, lEnchantment.Minor);
                // A protection bonus is appended only when it is positive.
                if (lEnchantment.Protection > 0)
                    lValue += fF(", Protection +{0}", lEnchantment.Protection);
                lSection.Add(lEnchantment.Slot, lValue,
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None,
                    "enchant:" + lEnchantment.Slot);
            }
            return lSection;
        }

        /// <summary>Damage-type bits to names: magic is its own 0..3 field,
        /// the rest are single bits.</summary>
        public static string DescribeDamageTypes(int piBits)
        {
            StringBuilder lText = new StringBuilder();
            int lMagic = piBits & 3;
            if (lMagic > 0)
                lText.AppendFormat(CultureInfo.InvariantCulture, "Magic {0}/3", lMagic);
            UWDebugReport.fAppendDamageTypeName(lText, piBits, 4, "Physical");
            UWDebugReport.fAppendDamageTypeName(lText, piBits, 8, "Fire");
            UWDebugReport.fAppendDamageTypeName(lText, piBits, 16, "Poison");
            UWDebugReport.fAppendDamageTypeName(lText, piBits, 32, "Cold");
            UWDebugReport.fAppendDamageTypeName(lText, piBits, 64, "Missile");
            return lText.ToString();
        }

        /// <summary>
        /// Appends psName when any bit of piMask is set in piBits, putting ", " in front only when
        /// text is already present, so the first name never starts with a comma.
        /// </summary>
        private static void fAppendDamageTypeName(StringBuilder pOText, int piBits, int piMask, string psName)
        {
            if ((piBits & piMask) == 0)
                return;
            if (pOText.Length > 0)
                pOText.Append(", ");
            pOText.Append(psName);
        }

        private static UWDebugSection fLookTarget(UWDebugLook pOLook)
        {
            UWDebugSection lSection = new UWDebugSection(UWDebugReport.LookId, "Look target");
            // Each look kind shows its own set of rows; any kind not named here falls to default,
            // which shows the collider name.
            switch (pOLook.Kind)
            {
                case UWDebugLookKind.NoCamera:
                    lSection.Add("Target", "no camera",
                        UWDebugEmphasis.Dim, UWDebugRowFlags.None, null);
                    break;
                case UWDebugLookKind.Nothing:
                    lSection.Add("Target", "nothing",
                        UWDebugEmphasis.Dim, UWDebugRowFlags.None, null);
                    break;
                case UWDebugLookKind.Object:
                    // The object id prints as four hex digits with its category in parentheses.
                    lSection.Add("Object", fF("0x{0:X4} ({1})", pOLook.ObjectId, pOLook.Category),
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Texture", pOLook.Texture,
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Tile", fF("{0}, {1}", pOLook.TileX, pOLook.TileY),
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Height", fF("{0}", pOLook.Height),
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Heading", fF("{0}", pOLook.Heading),
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Flags", fF("{0}", pOLook.Flags),
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Description", pOLook.Description,
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    break;
                case UWDebugLookKind.Surface:
                    lSection.Add("Surface", pOLook.Surface,
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Tile", fF("{0}, {1}", pOLook.TileX, pOLook.TileY),
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Texture", fF("{0}", pOLook.TextureIndex),
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    lSection.Add("Tile type", pOLook.TileType,
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    break;
                default:
                    lSection.Add("Collider", pOLook.ColliderName,
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    // The description row is added only when the collider belongs to an entity;
                    // otherwise only the collider name is shown.
                    if (pOLook.HasEntity)
                        lSection.Add("Description", pOLook.Description,
                            UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
                    break;
            }
            return lSection;
        }

        /// <summary>The "Creature" panel assembly, shared by the debug
        /// overlay's Creature section and the critter trace report.</summary>
        private static void fAddCreature(UWDebugSection pOSection, UWDebugSnapshot pOSnapshot)
        {
            // With no creatures on the level the section gets a single dim "none on this level"
            // row and nothing else.
            if (pOSnapshot.CreatureCount == 0)
            {
                pOSection.Add("Creature", "none on this level",
                    UWDebugEmphasis.Dim, UWDebugRowFlags.None, null);
                return;
            }
            UWDebugCreature lCreature = pOSnapshot.Creature;
            // A non-zero count with no chosen creature returns without adding rows, so the section
            // may be empty apart from any rows the caller added first, such as the trace-mode
            // Level row.
            if (lCreature == null)
                return;
            pOSection.Add("Name", lCreature.Name,
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // Tells whether the creature was picked because the player looks at it or because it
            // is the nearest one, out of CreatureCount creatures.
            pOSection.Add("Chosen", fF("{0} of {1} on the level",
                lCreature.LookedAt ? "looked at" : "nearest",
                pOSnapshot.CreatureCount),
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // Distance is shown raw and divided by 64 as tiles, e.g. 160 gives "160 away (2.5
            // tiles)".
            pOSection.Live("Distance", fF("{0:F0} away ({1:F1} tiles)",
                lCreature.Distance, lCreature.Distance / 64.0f), null);
            pOSection.Add("State", lCreature.State,
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            pOSection.Add("Attack", lCreature.AttackKind,
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // The detailed grid needs a record; without one a dim "(no record)" row stands in its
            // place.
            if (lCreature.HasRecord)
                UWDebugReport.fAddCreatureRecord(pOSection, lCreature);
            else
                pOSection.Add("Record", "(no record)",
                    UWDebugEmphasis.Dim, UWDebugRowFlags.None, null);
            // The Trace heading is added only when there are trace lines to put under it.
            if (lCreature.Trace.Count == 0)
                return;
            pOSection.Sub("Trace");
            for (int i = 0; i < lCreature.Trace.Count; i++)
            {
                string lLine = lCreature.Trace[i];
                // Trace lines are log rows with an empty label, keyed by their own text;
                // fUniqueKey adds #2, #3 and so on when the same line repeats, so identical lines
                // still get separate rows.
                pOSection.Add(string.Empty, lLine, UWDebugEmphasis.Normal,
                    UWDebugRowFlags.Log,
                    UWDebugReport.fUniqueKey(pOSection, "trace:" + lLine));
            }
        }

        private static void fAddCreatureRecord(UWDebugSection pOSection, UWDebugCreature pOCreature)
        {
            // The last event is a full-width row; most of the remaining values are compact grid
            // cells, and the ones passed to LiveCell rather than Cell are slot, phase, frame,
            // heading, fine position, y and picture frame.
            pOSection.Add("Last event", pOCreature.LastEvent,
                UWDebugEmphasis.Accent, UWDebugRowFlags.None, null);
            // Goal, Gtarg and backup goal are printed as numbers in decimal.
            pOSection.Cell("Goal", fF("{0}", pOCreature.Goal), null);
            pOSection.Cell("Gtarg", fF("{0}", pOCreature.GTarg), null);
            pOSection.Cell("Backup", fF("{0}", pOCreature.BackupGoal), null);
            pOSection.Cell("Attitude", fF("{0}", pOCreature.Attitude), null);
            pOSection.Cell("Hp", fF("{0}", pOCreature.HitPoints), null);
            pOSection.Cell("Index", fF("{0}", pOCreature.Index), null);
            pOSection.Cell("Ally", UWDebugReport.fBit(pOCreature.IsAlly), null);
            pOSection.Cell("Passive", UWDebugReport.fBit(pOCreature.IsPassive), null);
            pOSection.Cell("Hearing", fF("{0}", pOCreature.NoiseRange), null);
            pOSection.Cell("Kind", fF("{0}", pOCreature.Kind), null);
            pOSection.LiveCell("Slot", fF("{0}", pOCreature.DueSlot), null);
            pOSection.LiveCell("Phase", fF("{0}", pOCreature.Phase), null);
            pOSection.Cell("Interval", fF("{0}", pOCreature.Interval), null);
            // The animation prints as two hex digits, e.g. 26 gives "0x1A".
            pOSection.Cell("Anim", fF("0x{0:X2}", pOCreature.Animation), null);
            pOSection.LiveCell("Frame", fF("{0}", pOCreature.Frame), null);
            pOSection.Cell("Speed", fF("{0}", pOCreature.Speed), null);
            pOSection.LiveCell("Heading", fF("{0}", pOCreature.FineHeading), null);
            // Facing prints the eighth and the residual joined by '+', e.g. eighth 3 and residual
            // 5 gives "3+5".
            pOSection.Cell("Facing", fF("{0}+{1}", pOCreature.FacingEighth, pOCreature.FacingResidual), null);
            pOSection.Cell("Confirmed", UWDebugReport.fBit(pOCreature.Confirmed), null);
            pOSection.Cell("Heard", UWDebugReport.fBit(pOCreature.Heard), null);
            pOSection.Cell("Blocked", UWDebugReport.fBit(pOCreature.Blocked), null);
            pOSection.Cell("Path", UWDebugReport.fBit(pOCreature.HasPath), null);
            pOSection.Cell("Straight", UWDebugReport.fBit(pOCreature.Straight), null);
            pOSection.Cell("Stand", UWDebugReport.fBit(pOCreature.Stand), null);
            pOSection.Cell("Relentless", UWDebugReport.fBit(pOCreature.Relentless), null);
            pOSection.Cell("Charge", fF("{0}", pOCreature.Charge), null);
            pOSection.Cell("Pitch", fF("{0}", pOCreature.Pitch), null);
            pOSection.Cell("Destination", fF("{0}/{1} h{2}",
                pOCreature.DestinationX, pOCreature.DestinationY, pOCreature.DestinationHeight), null);
            pOSection.Cell("Tile", fF("{0}/{1}", pOCreature.TileX, pOCreature.TileY), null);
            pOSection.LiveCell("Fine", fF("{0}/{1}", pOCreature.FineX, pOCreature.FineY), null);
            pOSection.Cell("Z", fF("{0}", pOCreature.ZPos), null);
            pOSection.Cell("Shots", fF("{0}", pOCreature.Shots), null);
            // Stat cells appear only when HasStats is set; Hear here reads NoiseRange, the same
            // field as the Hearing cell above.
            if (pOCreature.HasStats)
            {
                pOSection.Cell("Vitality", fF("{0}", pOCreature.Vitality), null);
                pOSection.Cell("Morale", fF("{0}", pOCreature.Morale), null);
                pOSection.Cell("Initiative", fF("{0}", pOCreature.Initiative), null);
                pOSection.Cell("Hear", fF("{0}", pOCreature.NoiseRange), null);
                pOSection.Cell("See", fF("{0}", pOCreature.SightRange), null);
                pOSection.Cell("Door skill", fF("{0}", pOCreature.DoorSkill), null);
                // The mover text gets " caster" appended when the creature casts.
                pOSection.Cell("Mover", pOCreature.Mover
                    + (pOCreature.IsCaster ? " caster" : string.Empty), null);
            }
            // This cell uses an explicit key, "body-y"; the other cells in this method pass null.
            pOSection.LiveCell("y", fF("{0:F0}", pOCreature.BodyY), "body-y");
            pOSection.Cell("Tile floor", fF("{0}", pOCreature.TileFloor), null);
            pOSection.Cell("Picture slot", fF("0x{0:X2}", pOCreature.PictureSlot), null);
            pOSection.LiveCell("Picture frame", fF("{0}", pOCreature.PictureFrame), null);
            // The alarm is a single row: "none" when HasAlarm is false, otherwise victim, kind,
            // tile, age shown against the fixed 512, freshness bit and manhattan value.
            pOSection.Add("Alarm", pOCreature.HasAlarm
                ? fF("victim {0} kind {1} at {2}/{3}, age {4} of {5}, fresh {6}, manhattan {7}",
                    pOCreature.AlarmVictim, pOCreature.AlarmKind, pOCreature.AlarmTileX,
                    pOCreature.AlarmTileY, pOCreature.AlarmAge,
                    512, UWDebugReport.fBit(pOCreature.AlarmFresh),
                    pOCreature.AlarmManhattan)
                : "none",
                UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
            // The collision row is added only after a step that collided; " (closed door)" is
            // appended when the obstacle was a closed door.
            if (pOCreature.Collided)
                pOSection.Add("Last step", fF("collided: object {0} item 0x{1:X3}{2}",
                    pOCreature.HitObjectIndex, pOCreature.HitObjectItemId,
                    pOCreature.HitClosedDoor ? " (closed door)" : string.Empty),
                    UWDebugEmphasis.Normal, UWDebugRowFlags.None, null);
        }

        /// <summary>Log rows must not share a row key, so repeats get a
        /// #2, #3 suffix and the text in the row is untouched.</summary>
        private static string fUniqueKey(UWDebugSection pOSection, string psKey)
        {
            // Tries the bare key first, then psKey#2, psKey#3 and so on until the section has no
            // row with that key; e.g. with "trace:x" and "trace:x#2" already taken it returns
            // "trace:x#3".
            string lKey = psKey;
            int lSuffix = 2;
            while (pOSection.Find(lKey) != null)
            {
                lKey = psKey + "#" + lSuffix.ToString(CultureInfo.InvariantCulture);
                lSuffix = lSuffix + 1;
            }
            return lKey;
        }

        private static UWDebugSection fVariables(UWDebugSnapshot pOSnapshot)
        {
            UWDebugSection lSection = new UWDebugSection(UWDebugReport.VariablesId, "Game variables");
            // Only variables with a non-zero value become cells, each labelled by its number;
            // zero-valued entries are skipped.
            for (int i = 0; i < pOSnapshot.Variables.Count; i++)
            {
                KeyValuePair<int, int> lPair = pOSnapshot.Variables[i];
                if (lPair.Value != 0)
                    lSection.Cell(fF("{0}", lPair.Key), fF("{0}", lPair.Value), null);
            }
            // The fallback test relies on the section being new and empty, so a row count of 0
            // means no variable was added.
            if (lSection.Rows.Count == 0)
                lSection.Add("Variables", "none set",
                    UWDebugEmphasis.Dim, UWDebugRowFlags.None, null);
            return lSection;
        }

        private static UWDebugSection fTraps(UWDebugSnapshot pOSnapshot)
        {
            UWDebugSection lSection = new UWDebugSection(UWDebugReport.TrapsId, "Trap log");
            // The trap log is printed with the snapshot's Now so each row's age is measured
            // against the same frame time.
            UWDebugReport.fAddTrapLines(lSection, pOSnapshot.Traps, pOSnapshot.Now);
            if (lSection.Rows.Count == 0)
                lSection.Add("Traps", "none fired yet",
                    UWDebugEmphasis.Dim, UWDebugRowFlags.None, null);
            return lSection;
        }

        private static void fAddTrapLines(UWDebugSection pOSection,
                                          List<UWTrapLog.Entry> pOEntries, float pfNow)
        {
            // Walks the entries from last to first, so the last entry in the list is the first row
            // shown.
            for (int i = pOEntries.Count - 1; i >= 0; i--)
            {
                UWTrapLog.Entry lEntry = pOEntries[i];
                // An entry is shown as wrong when it is flagged NotBuilt or its text ends with
                // "NOT BUILT" under an ordinal comparison; a null text never counts as wrong.
                bool lWrong = lEntry.NotBuilt
                    || (lEntry.Text != null && lEntry.Text.EndsWith("NOT BUILT", StringComparison.Ordinal));
                // Entries that carry marker numbers get a tag such as "[1,3] " in front of their
                // text.
                string lLine = lEntry.Marks != null
                    ? UWDebugReport.MarkTag(lEntry.Marks) + " " + lEntry.Text : lEntry.Text;
                // The label is the age in whole seconds, e.g. Now 12.4 and Time 3.0 gives "9s
                // ago". Emphasis puts Warning above Accent (marked) above Normal. The key uses the
                // round-trip "R" form of the time, so two different times never collapse to the
                // same key, and equal times get a # suffix.
                pOSection.Add(fF("{0:F0}s ago", pfNow - lEntry.Time), lLine,
                    lWrong ? UWDebugEmphasis.Warning
                        : lEntry.Marks != null ? UWDebugEmphasis.Accent : UWDebugEmphasis.Normal,
                    UWDebugRowFlags.Log,
                    UWDebugReport.fUniqueKey(pOSection, "trap:" + lEntry.Time.ToString("R", CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>How a report row is tagged by the focus: "[3]", or the
        /// marker numbers of a combined row, "[1,3]".</summary>
        public static string MarkTag(int[] paNumbers)
        {
            // Joins the numbers with commas and no spaces in invariant culture, e.g. {1, 3} gives
            // "[1,3]"; an empty array gives "[]".
            return "[" + string.Join(",", Array.ConvertAll(paNumbers,
                (int n) => n.ToString(CultureInfo.InvariantCulture))) + "]";
        }

        /// <summary>The focused test's marks: where each marker stands, and
        /// the trap chains that fired on one.</summary>
        private static UWDebugSection fTest(UWDebugSnapshot pOSnapshot)
        {
            // The title carries the focused test's name after "Test ".
            UWDebugSection lSection = new UWDebugSection(
                UWDebugReport.TestId, "Test " + pOSnapshot.Test);
            // A problem reading the focus file shows as a warning row labelled with that file
            // name.
            if (pOSnapshot.TestProblem != null)
                lSection.Add("test-focus.json", pOSnapshot.TestProblem,
                    UWDebugEmphasis.Warning, UWDebugRowFlags.None, null);
            foreach (UWDebugTestMark lMark in pOSnapshot.TestMarks)
            {
                // Each mark row is keyed "mark:N" and its expect row "mark:N:expect", so the rows
                // stay distinct as long as mark numbers are distinct.
                string lKey = "mark:" + lMark.Number.ToString(CultureInfo.InvariantCulture);
                lSection.Add(UWDebugReport.MarkTag(new[] { lMark.Number }),
                    lMark.Label + " - " + lMark.Where,
                    lMark.IsHere ? UWDebugEmphasis.Accent : UWDebugEmphasis.Dim,
                    UWDebugRowFlags.Live, lKey);
                if (!string.IsNullOrEmpty(lMark.Expect))
                    lSection.Add(string.Empty, "expect: " + lMark.Expect,
                        UWDebugEmphasis.Normal, UWDebugRowFlags.None, lKey + ":expect");
            }
            lSection.Sub("Marked chains");
            UWDebugReport.fAddTrapLines(lSection, pOSnapshot.MarkedTraps, pOSnapshot.Now);
            // This checks MarkedTraps.Count rather than the row count, because the mark rows above
            // already fill the section.
            if (pOSnapshot.MarkedTraps.Count == 0)
                lSection.Add("Traps", "none fired on a mark yet",
                    UWDebugEmphasis.Dim, UWDebugRowFlags.None, "marked:none");
            return lSection;
        }
    }

    /// <summary>What the world controller sees this frame, copied out so the
    /// report stays a pure function.</summary>
    public sealed class UWDebugSnapshot
    {
        public int Level;
        /// <summary>
        /// When set, Build emits only the creature trace section.
        /// </summary>
        public bool CritterTrace;
        /// <summary>
        /// Frame time against which trap entry ages are measured.
        /// </summary>
        public float Now;
        public string HideKey = string.Empty;
        public string Rules = string.Empty;
        public bool RulesProblem;
        public string Mods = string.Empty;
        public bool ModsProblem;
        /// <summary>
        /// Gates every row in the place section after Level, Rules and Mods.
        /// </summary>
        public bool HasPlace;
        public float X;
        public float Y;
        public float Z;
        public int TileX;
        /// <summary>
        /// The tile's second coordinate is named Z here; fPlace prints it after TileX.
        /// </summary>
        public int TileZ;
        public bool HasTile;
        public int FloorHeight;
        public string TileType = string.Empty;
        public float Yaw;
        public readonly List<UWDebugTileTrap> TileTraps = new List<UWDebugTileTrap>();
        /// <summary>
        /// Raw save-game values; fPlace shows them in decimal and hex, with OriginalZ also shifted
        /// right by 3.
        /// </summary>
        public int OriginalX;
        public int OriginalY;
        public int OriginalZ;
        public int OriginalHeading;
        public UWDebugMotion Motion;
        public bool HasBackpack;
        public int BackpackCount;
        public int BackpackSize;
        public UWDebugPlayer Player;
        /// <summary>
        /// Starts as an empty look whose Kind is the enum default, so fLookTarget always has an
        /// object to switch on.
        /// </summary>
        public UWDebugLook Look = new UWDebugLook();
        /// <summary>
        /// Zero selects the "none on this level" row regardless of Creature.
        /// </summary>
        public int CreatureCount;
        public UWDebugCreature Creature;
        public readonly List<KeyValuePair<int, int>> Variables = new List<KeyValuePair<int, int>>();
        public readonly List<UWTrapLog.Entry> Traps = new List<UWTrapLog.Entry>();
        /// <summary>
        /// Null means no test is focused and no test section is built.
        /// </summary>
        public string Test;
        public string TestProblem;
        public readonly List<UWDebugTestMark> TestMarks = new List<UWDebugTestMark>();
        /// <summary>
        /// Trap entries that fired on a mark; the test section lists them under "Marked chains".
        /// </summary>
        public readonly List<UWTrapLog.Entry> MarkedTraps = new List<UWTrapLog.Entry>();
    }

    /// <summary>One focus marker as the report shows it: its label and
    /// expectation from test-focus.json, and where it stands now.</summary>
    public sealed class UWDebugTestMark
    {
        public int Number;
        public string Label = string.Empty;
        public string Expect = string.Empty;
        public string Where = string.Empty;
        public bool IsHere;
    }

    /// <summary>
    /// Player values for the Player section; any field left at zero or false simply hides its
    /// optional row.
    /// </summary>
    public sealed class UWDebugPlayer
    {
        public int HitPoints;
        public int MaxHitPoints;
        public int Mana;
        public int MaxMana;
        public int Poison;
        public bool HasLastHit;
        public int LastDamage;
        /// <summary>
        /// Damage-type bits in the form DescribeDamageTypes reads; 0 prints as "untyped".
        /// </summary>
        public int LastDamageType;
        public float LastHitAge;
        public bool Shook;
        public int ShakeLevel;
        /// <summary>
        /// Four entries each, indexed like msArmourParts: Body, Hands, Legs, Head.
        /// </summary>
        public readonly int[] Armour = new int[4];
        public readonly int[] Protection = new int[4];
        public int DefenceCheck;
        public int Defence;
        public string DefenceSkill = string.Empty;
        public int Resistance;
        /// <summary>
        /// Damage-type bits the player is immune to, decoded the same way as LastDamageType.
        /// </summary>
        public int Proof;
        public int Stealth;
        public bool DragonSkinBoots;
        public readonly List<UWDebugEnchantment> Enchantments = new List<UWDebugEnchantment>();
    }

    /// <summary>
    /// Look-target fields; which of them are read depends on Kind, so fields unused by the current
    /// kind are left alone.
    /// </summary>
    public sealed class UWDebugLook
    {
        /// <summary>
        /// Selects the branch in fLookTarget; any value other than NoCamera, Nothing, Object or
        /// Surface goes to the collider branch.
        /// </summary>
        public UWDebugLookKind Kind;
        public string ColliderName = string.Empty;
        public bool HasEntity;
        public int ObjectId;
        public string Category = string.Empty;
        public string Texture = string.Empty;
        public string Description = string.Empty;
        public int TileX;
        public int TileY;
        public int Height;
        public int Heading;
        public int Flags;
        public string Surface = string.Empty;
        public int TextureIndex;
        public string TileType = string.Empty;
    }

    /// <summary>The motion parameters, the shared core (flags, contact,
    /// floors) and the records it rebuilt this frame.</summary>
    public sealed class UWDebugMotion
    {
        public int X;
        public int Y;
        public int Z;
        public int Speed;
        public int Vz;
        public int Gravity;
        public int Contact;
        public string State = string.Empty;
        public bool Precise;
        public bool FineTicks;
        public int Flags;
        public int AllFlags;
        public int CentreFloor;
        public int MaxFloor;
        public int Count;
        public int Overlap;
        public int First;
        public readonly List<Record> Records = new List<Record>();

        /// <summary>
        /// Copies parameters, state and core values field by field, then copies up to Count
        /// records; a null motion yields null, which fPlace treats as no Core block.
        /// </summary>
        public static UWDebugMotion From(UWPlayerMotion pOMotion)
        {
            if (pOMotion == null)
                return null;
            UWMotionCore lCore = pOMotion.Core;
            UWDebugMotion lResult = new UWDebugMotion();
            lResult.X = pOMotion.Params.X;
            lResult.Y = pOMotion.Params.Y;
            lResult.Z = pOMotion.Params.Z;
            lResult.Speed = pOMotion.Params.Speed;
            lResult.Vz = pOMotion.Params.Vz;
            lResult.Gravity = pOMotion.Params.Gravity;
            lResult.Contact = pOMotion.Params.Contact;
            lResult.State = pOMotion.CurrentState.ToString();
            lResult.Precise = pOMotion.Precise;
            lResult.FineTicks = pOMotion.FineTicks;
            lResult.Flags = lCore.Flags;
            lResult.AllFlags = lCore.AllFlags;
            lResult.CentreFloor = lCore.CentreFloor;
            lResult.MaxFloor = lCore.MaxFloor;
            // Count and Overlap keep only their low byte, e.g. 0x105 becomes 5.
            lResult.Count = lCore.Count & 0xFF;
            lResult.Overlap = lCore.Overlap & 0xFF;
            // First is read as a signed byte, so 0xFF becomes -1.
            lResult.First = unchecked((sbyte)lCore.First);
            // The loop stops at whichever is smaller, Count or the core's array length, so a Count
            // above the array size cannot read past the end.
            for (int i = 0; i < lResult.Count && i < lCore.Records.Length; i++)
            {
                UWMotionCore.Record lRecord = lCore.Records[i];
                Record lRow = new Record();
                // The item id keeps its low 9 bits, e.g. 0x3A5 becomes 0x1A5.
                lRow.ItemId = lRecord.Body.ItemId & 0x1FF;
                lRow.Index = lRecord.Body.Index;
                lRow.Dx = lRecord.Dx;
                lRow.Dy = lRecord.Dy;
                lRow.Bottom = lRecord.Bottom;
                lRow.Top = lRecord.Top;
                lRow.Flags = lRecord.Flags;
                lResult.Records.Add(lRow);
            }
            return lResult;
        }

        /// <summary>
        /// One record row's values; as a struct it is copied by value into the Records list.
        /// </summary>
        public struct Record
        {
            public int ItemId;
            public int Index;
            public int Dx;
            public int Dy;
            public int Bottom;
            public int Top;
            public int Flags;
        }
    }
}
