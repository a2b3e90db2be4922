using System;
using System.Collections.Generic;

namespace UWDataImport.UWData {

    // The UW2-side spell rules for the object-directed spells: what Study says about a creature,
    // which world's rows Detect Trap and Remove Trap aim at, the Gate-Travel decision across two
    // stored levels, and which objects Mend accepts. Everything here is a pure function of the
    // library, so it is testable headlessly.
    public static class UWObjectSpellRulesUw2 {
        // The spells whose rows sit in the built part of the block.
        public const int StudyMonster = 7;
        public const int DispelRune = 8;
        public const int Mending = 9;
        public const int RemoveTrap = 10;
        public const int NameEnchantment = 11;
        public const int Open = 12;
        public const int DetectTrap = 13;
        public const int Enchantment = 14;
        public const int GateTravel = 15;

        // The Mending messages.
        public const int NotARuneString = 303;
        public const int RepairsString = 304;
        public const int NoNoticeableEffectString = 323;

        // The Open messages.
        public const int UnlocksString = 287;
        public const int NoDiscernableEffectString = 288;

        // The trap and moonstone outcomes, and the period that closes a sentence.
        public const int DetectedTrapString = 305;
        public const int NoTrapsString = 306;
        public const int NotAMoonstoneString = 324;
        public const int MoonstoneNotAvailableString = 290;
        public const int PeriodString = 97;
        public const int DisarmedString = 361;
        public const int SetOffString = 359;
        public const int UnableToDefuseString = 360;

        // What Study says.
        public const int StudyFirstString = 310;
        public const int VitalityString = 314;
        public const int PoisonousString = 317;
        public const int ResistantString = 318;
        public const int CanUseString = 325;
        public const int DamageTypeNameString = 327;
        public const int AndString = 117;

        public const int RuneOfStasisSpellName = 294;
        public const int FlameRuneId = 414;
        public const int StasisRuneId = 415;
        public const int MoonstoneId = 294;
        public const int SkullId = 19;
        public const int WispId = 461;
        public const int MendedQuality = 63;
        public const int SpellSkill = 45;
        public const int SpellTriggerMinor = 3;

        public const int LicheRace = 23;
        public const int ThirtyVitalityWhoami = 100;
        private const int MajorHack = 0;
        private const int MajorMisc = 2;
        private const int MajorRect = 5;

        // Whether a spell number is one of the built rows.
        public static bool IsBuilt(int piMinor) { return piMinor >= StudyMonster && piMinor <= GateTravel; }

        // The object classes Mend accepts.
        public static bool Mendable(int piObjectId) {
            // Mend takes every major-0 object, major 2 only with minor 1 or 3, and major 5 only
            // with minor 0.
            int vlMajor = UWObjectIds.Major(piObjectId);
            int vlMinor = UWObjectIds.Minor(piObjectId);

            return vlMajor == MajorHack || (vlMajor == MajorMisc && (vlMinor == 1 || vlMinor == 3))
                || (vlMajor == MajorRect && vlMinor == 0);
        }

        // Which eight-level world a dungeon level is in. Dungeon levels start at one in this game.
        public static int WorldOf(int piDungeonLevel) { return Math.Max(0, piDungeonLevel - 1) / 8; }

        // The row Detect Trap and Remove Trap aim at in the current world.
        public static int DetectTarget(int piDungeonLevel) { return (WorldOf(piDungeonLevel) << 1) + RemoveTrap; }

        /// <summary>
        /// WorldOf holds level zero and below at world zero, so levels 1 to 8 are world 0 and 9 to
        /// 16 are world 1. Detect Trap steps by two per world (10, 12, 14), while Disarm steps by
        /// one from eight (8, 9, 10).
        /// </summary>
        public static int DisarmTarget(int piDungeonLevel) { return WorldOf(piDungeonLevel) + 8; }

        // The first trigger among the object's contents or chain, and the trap it points at.
        public static bool TryFindTrap(UWObject pOThing, IList<UWObject> pORecords, out UWObject pOTrigger, out UWObject pOTrap) {
            // Both outs are cleared first, so every false return leaves them null.
            pOTrigger = null;
            pOTrap = null;

            // Quantity is read as a record index further down. An object with HasQuantity set, or
            // with zero there, is not searched.
            if (pOThing == null || pORecords == null || pOThing.HasQuantity || pOThing.Quantity == 0) {
                return false;
            }

            // Contents already attached are used as they stand. The record chain is walked only
            // when there are none.
            IEnumerable<UWObject> oChain = pOThing.Contents != null ? pOThing.Contents : UWObjectChain.Walk(pOThing, pORecords, pORecords.Count, true);

            foreach (UWObject oEntry in oChain) {
                // Only the first trigger found counts; later ones are never looked at.
                if (oEntry != null && UWObjectIds.Major(oEntry.ID) == 6 && UWObjectIds.Minor(oEntry.ID) == 3) {
                    pOTrigger = oEntry;

                    // The trap is the trigger's first content, or else the record its Quantity
                    // indexes. Index zero and indexes past the list are skipped, which leaves the
                    // trap null.
                    if (oEntry.Contents != null && oEntry.Contents.Count > 0) {
                        pOTrap = oEntry.Contents[0];
                    } else if (oEntry.Quantity > 0 && oEntry.Quantity < pORecords.Count) {
                        pOTrap = pORecords[(int)oEntry.Quantity];
                    }

                    // True means a trigger was found. The trap may still be null, so callers must
                    // test pOTrap as well.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every path returns a name. A missing trap and quality fifteen both give the plain word,
        /// which is also the fallback handed to ObjectName.
        /// </summary>
        public static string TrapName(DataImport pOData, UWObject pOTrap) {
            if (pOTrap == null) {
                return "trap";
            }

            // These are the low six bits of the ID. For 0x18F that is 15, which names just "trap".
            int vlQuality = pOTrap.ID & MendedQuality;

            if (vlQuality == 15) {
                return "trap";
            }

            // A trap with no quality and an owner is poisoned, and says so.
            if (vlQuality == 0 && pOTrap.Owner != 0) {
                return "poison trap";
            }

            return UWText.ObjectName(pOData, pOTrap.ID, false, false, "trap", UWGrammarCase.Nominative);
        }

        // The Gate-Travel decision across the two stored levels.
        public enum GateEnum {
            NotAvailable,
            ThisLevel,
            OtherLevel
        }

        /// <summary>
        /// piLevel starts at the player's level and changes only for OtherLevel. A stored level
        /// equal to the player's is skipped, zero counts as absent, and the first stored level
        /// wins. With the player on 3: (4, 5) gives OtherLevel 4, (3, 0) gives ThisLevel, and (0,
        /// 0) gives NotAvailable.
        /// </summary>
        public static GateEnum DecideGate(int piFirst, int piSecond, int piPlayerLevel, out int piLevel) {
            int[] vaLevels = { piFirst, piSecond };
            int viAbsent = 0;

            piLevel = piPlayerLevel;

            for (int vlIndex = 0; vlIndex < 2; vlIndex++) {
                if (vaLevels[vlIndex] == piPlayerLevel) {
                    continue;
                }

                if (vaLevels[vlIndex] != 0) {
                    piLevel = vaLevels[vlIndex];
                    return GateEnum.OtherLevel;
                }

                viAbsent++;
            }

            return viAbsent == 2 ? GateEnum.NotAvailable : GateEnum.ThisLevel;
        }

        // Study's lines. Sentence one is the category: powerful adds one, undead adds two. Of things
        // that are not creatures only the skull, which reads as undead, and the wisp answer. Then
        // vitality, and for a creature whether it is poisonous, which spells it can use, and what it
        // resists.
        public static List<string> StudyLines(DataImport pOData, UWObject pOTarget, int piHitPoints) {
            // A null result means Study reports nothing for this target.
            if (pOData == null || pOTarget == null) {
                return null;
            }

            bool vbCreature = UWObjectIds.Major(pOTarget.ID) == 1;
            int viCategory = 0;

            if (!vbCreature) {
                if (pOTarget.ID == SkullId) {
                    viCategory |= 2;
                } else if (pOTarget.ID != WispId) {
                    // Any non-creature other than the skull and the wisp ends Study here. The wisp
                    // keeps category zero.
                    return null;
                }
            }

            int viResistances = 0;

            if (pOData.CommonObjectProperties != null && pOData.CommonObjectProperties.TryGet(pOTarget.ID, out UWCommonObjectProperties.Entry oCommon)) {
                // Without a common-properties entry the resistances stay zero.
                viResistances = oCommon.Resistances;
            }

            UWNpc oNpc = pOTarget as UWNpc;

            if (vbCreature) {
                // Only an NPC instance can be powerful; other creatures keep bit one clear.
                if (oNpc != null && fIsPowerful(oNpc)) {
                    viCategory |= 1;
                }

                if (UWDamageTypes.IsUndead(viResistances)) {
                    viCategory |= 2;
                }
            }

            List<string> oLines = new List<string>();
            string vsPeriod = UWText.General(pOData, PeriodString, ".");
            string vsName = UWText.ObjectName(pOData, pOTarget.ID, false, true, "", UWGrammarCase.Nominative);

            // The category, 0 to 3, picks one of four strings: 310 plain, 311 powerful, 312
            // undead, 313 powerful and undead.
            oLines.Add(UWText.General(pOData, StudyFirstString + viCategory, "") + vsName + vsPeriod);

            // A non-creature reports three OR its quality, so quality 4 gives 7 and quality 1
            // gives 3. The creature with whoami 100 always reports 30; any other creature reports
            // the hit points passed in.
            int viVitality = !vbCreature ? 3 | pOTarget.Quality : oNpc != null && oNpc.NPCwhoami == ThirtyVitalityWhoami ? 30 : piHitPoints;

            oLines.Add(UWText.General(pOData, VitalityString, "") + viVitality.ToString() + vsPeriod);

            if (!vbCreature) {
                // Non-creatures name the first two damage-type strings, 327 and 328, and get no
                // poison or spell lines.
                oLines.Add(UWText.General(pOData, ResistantString, "") + UWText.General(pOData, DamageTypeNameString, "") + ", " + UWText.General(pOData, DamageTypeNameString + 1, "") + vsPeriod);
                return oLines;
            }

            UWObjectClassProperties.Critter oCritter = default(UWObjectClassProperties.Critter);
            // RowByte and Race are read only when the lookup succeeds and the row is present.
            bool vbHasRow = pOData.ObjectClassProperties != null && pOData.ObjectClassProperties.TryGetCritter(pOTarget.ID, out oCritter) && oCritter.Row != null;

            if (vbHasRow && oCritter.RowByte(15) != 0) {
                oLines.Add(UWText.General(pOData, PoisonousString, ""));
            }

            string vsSpells = vbHasRow ? fStudySpells(pOData, oCritter, viResistances) : null;

            if (!string.IsNullOrEmpty(vsSpells)) {
                oLines.Add(UWText.General(pOData, CanUseString, "") + vsSpells);
            }

            // With no row the race is minus one, so neither lich branch below can fire.
            int viRace = vbHasRow ? oCritter.Race : -1;
            System.Text.StringBuilder oResist = new System.Text.StringBuilder();

            for (int vlIndex = 0; vlIndex < StudyDamageTypes.Length; vlIndex++) {
                // A type is named when it scales to zero. Its string is 327 plus its position in
                // StudyDamageTypes, so 1 << 3 at position 2 names 329.
                if (UWDamageTypes.Scale(viResistances, 1, StudyDamageTypes[vlIndex]) == 0) {

                    // A lich's resistance to this damage type is named separately below.
                    if (StudyDamageTypes[vlIndex] == (1 << 3) && viRace == LicheRace) {
                        continue;
                    }

                    if (oResist.Length > 0) {
                        oResist.Append(", ");
                    }

                    oResist.Append(UWText.General(pOData, DamageTypeNameString + vlIndex, ""));
                }
            }

            if (viRace == LicheRace) {
                oResist.Append(", ").Append(UWText.Block(pOData, 6, 294, ""));
            }

            if (oResist.Length > 0) {
                oLines.Add(UWText.General(pOData, ResistantString, "") + oResist + vsPeriod);
            }

            return oLines;
        }

        /// <summary>
        /// This tests bit 10 (1024) of the 16-bit word at raw byte offset 5. An NPC with no raw
        /// bytes is not powerful.
        /// </summary>
        private static bool fIsPowerful(UWNpc pONpc) { return pONpc.RawNpcBytes != null && (UWBinary.Read16(pONpc.RawNpcBytes, 5) & 1024) != 0; }

        /// <summary>
        /// The position of each entry fixes which damage-type name it uses, so the order must not
        /// change.
        /// </summary>
        public static readonly int[] StudyDamageTypes = { 0x03, 0x04, 1 << 3, 1 << 4, 1 << 5, 1 << 6 };

        // The 'Can use ...' list: the three spells in row bytes 42 to 44, plus those a lich gains.
        private static string fStudySpells(DataImport pOData, UWObjectClassProperties.Critter pOCritter, int piResistances) {
            // The spell-skill byte is halved first, so a value of 0 or 1 lists no spells.
            if ((pOCritter.RowByte(SpellSkill) >> 1) == 0) {
                return null;
            }

            // Eight slots, with 255 meaning empty: three come from the row, then at most four lich
            // spells fill slots 3 to 6.
            int[] vaSpells = { 255, 255, 255, 255, 255, 255, 255, 255 };

            for (int vlBit = 0; vlBit < 3; vlBit++) {
                vaSpells[vlBit] = pOCritter.RowByte(42 + vlBit);
            }

            if (pOCritter.Race == LicheRace) {
                int viSlot = 3;

                if (pOCritter.IsFlier) {
                    vaSpells[viSlot++] = 57;
                }

                if (pOCritter.RowByte(46) > 45) {
                    vaSpells[viSlot++] = 35;
                }

                if (UWDamageTypes.Scale(piResistances, 1, 1 << 3) == 0) {
                    vaSpells[viSlot++] = 28;
                }

                // This needs a halved spell skill of at least 25, so a row byte of 50 or more.
                if (pOCritter.RowByte(SpellSkill) >> 1 >= 25 && pOCritter.RowByte(0) >= 9) {
                    vaSpells[viSlot] = 59;
                }
            }

            // Only the first three slots are compared. A repeat of slot 0 or slot 2 in slot 1, or
            // of slot 0 in slot 2, is dropped.
            if (vaSpells[0] == vaSpells[1] || vaSpells[1] == vaSpells[2]) {
                vaSpells[1] = 0x0ff;
            }

            if (vaSpells[0] == vaSpells[2]) {
                vaSpells[2] = 0x0ff;
            }

            int viPresent = 0;
            foreach (int viSpell in vaSpells) {
                if (viSpell != 0x0ff) {
                    viPresent++;
                }
            }

            if (viPresent == 0) {
                return null;
            }

            System.Text.StringBuilder oSpells = new System.Text.StringBuilder();

            for (int vlIndex = 0; vlIndex < vaSpells.Length; vlIndex++) {
                if (vaSpells[vlIndex] == 0x0ff) {
                    continue;
                }

                // The top two bits are the level and the low six the name, so 0x45 is level 1,
                // name 5.
                int viLevel = (vaSpells[vlIndex] & 0xc0) >> 6;
                int viName = vaSpells[vlIndex] & ~0xc0;

                // A level-zero heal on a creature of race fifteen reads as level one, name six.
                if (viLevel == 0 && pOCritter.Race == 15 && Array.IndexOf(HealSpellIndices, vaSpells[vlIndex]) >= 0) {
                    viLevel = 1;
                    viName = 6;
                }

                // Levels 1 to 3 are offset by (level + 12) × 16 and level 0 by 256, and Block adds
                // one more. Level 1, name 5 reads string 214; level 0, name 5 reads string 262.
                viName = viLevel > 0 ? viName + ((viLevel + 12) << 4) : viName + 256;
                oSpells.Append(UWText.Block(pOData, 6, viName + 1, ""));

                if (viPresent - vlIndex > 2) {
                    oSpells.Append(", ");
                }

                if (viPresent - vlIndex == 2) {
                    oSpells.Append(UWText.General(pOData, AndString, ""));
                }
            }

            oSpells.Append(UWText.General(pOData, PeriodString, "."));
            return oSpells.ToString();
        }

        // The spell codes that count as heals for the level-zero promotion above.
        public static readonly int[] HealSpellIndices = { 11, 25, 44 };
    }
}
