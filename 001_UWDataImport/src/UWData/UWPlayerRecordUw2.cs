namespace UWDataImport.UWData;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Accessors over the 893-byte player record and the workspace, whose first 27 bytes are the player
/// object. Only the methods that test pOFile for null accept a missing file.
/// </summary>
public static class UWPlayerRecordUw2
{
    public const int SkillsOffset = 33;
    public const int SwimmingSkill = 19;
    public const int NamedSkillsFrom = 2;
    public const int PositionXOffset = 84;
    public const int PositionYOffset = 86;
    public const int ZPositionOffset = 88;
    public const int HeadingOffset = 90;
    public const int LevelOffset = 92;
    public const string NoSaveName = "Avatar";
    public const int StrengthOffset = 30;
    public const int DexterityOffset = 31;
    public const int IntelligenceOffset = 32;
    public const int VitalityOffset = 53;
    public const int MaxVitalityOffset = 54;
    public const int ManaOffset = 55;
    public const int MaxManaOffset = 56;
    public const int CharacterLevelOffset = 61;
    public const int WeightOffset = 74;
    public const int MaxWeightOffset = 76;
    public const int ExperienceOffset = 78;
    public const int SkillPointsOffset = 82;
    public const int StateWordOffset = 96;
    public const int BodyByteOffset = 101;
    public const int WorkspaceHitPointsOffset = 8;
    public const int RuneBagOffset = 68;
    public const int ShelfOffset = 71;
    public const int ActiveSpellsOffset = 62;
    public const int RuneCount = 24;
    public const int NoRune = 24;
    public const int ParalysisOffset = 0x305;
    public const int SwimCountOffset = 0x307;
    public const int DjinnMudOnStage = 3;
    public const int DjinnMudBakedStage = 4;
    public const int MudBakesString = 335;
    private const int ArmageddonBit = 8;
    public const int MoonstoneCount = 2;
    public const int LinesOfPowerQuest = 128;
    public const int AllLinesCutQuest = 14;
    public const int IceLineCutQuest = 52;
    public const int DjinnClock = 3;
    public const int DrinkWordOffset = 97;
    private const int ShroomsShift = 4;
    private const int ShroomsMask = 3;
    private const int DrunkShift = 6;
    private const int DrunkMask = 0x3f;
    public const int NewWorkspaceSize = 99;
    public const int HungerOffset = 57;
    public const int FatigueOffset = 58;
    public const int FoodHealOffset = 59;
    public const int SkillPointsEarnedOffset = 83;
    public const int MoonstonesOffset = 94;
    public const int AutomapByteOffset = 98;
    public const int AutomapBit = 16;
    public const int QuestBytesF6Offset = 246;
    public const int WorldsVisitedOffset = 243;
    public const int MapScrapOffset = 248;
    public const int QuestsOffset = 102;
    public const int QuestBytesOffset = 230;
    public const int VariablesOffset = 249;
    public const int XClocksOffset = 877;
    public const int DayStepClock = 307200;
    public const int PitsByteOffset = 99;
    public const int PitsBit = 4;
    public const int VoidBit = 2;
    private const int PoisonMask = 15;
    private const int NameLength = 30;
    private const int QuestBitCount = 128;
    private const int QuestByteCount = 16;
    private const int VariableCount = 256;
    private const int BodyShift = 2;
    private const int BodyMask = 7;
    private const int FemaleHeads = 5;
    public const int PitFightersOffset = 0x360;
    public const int PitFighterCount = 5;
    private const int PitRecordByte = 1;
    private const int JospurDebtByte = 5;
    public const int DaySteps = 72;
    public const int SavedAutomapOffset = 0x2f9;
    public const int EasyOffset = 769;
    public const int DetailByteOffset = 770;
    public const int DetailShift = 4;
    public const int MusicShift = 2;
    public const int GameClockOffset = 873;
    public const int NewHunger = 0xc0;
    public const int NewFatigue = 48;
    public const int NewFoodHeal = 48;
    public const int NewDetail = 3;
    public const int NewGameClock = 4608000;
    public const int NewQuestByteF6 = 8;
    public const int NewMapScrap = 1;
    public const int WeightPerStrength = 13;
    public const int BaseWeight = 300;
    public static readonly int[] NewMoonstones = { 3, 45 };
    public const int PlayerObjectSize = 27;
    public const int PlayerItemId = 127;
    public const int PlayerDoorDirBit = 0x2000;
    public const int PlayerWhoami = 253;
    public const int PlayerWhoamiOffset = 26;
    public const int PlayerPosOffset = 2;
    public const int PlayerFine = 3;
    public const int PlayerSequenceOffset = 21;
    public const int PlayerHomeOffset = 22;

    public static int PositionX(UWPlayerFile pOFile) => UWBinary.ReadU16(pOFile.Record, PositionXOffset);

    public static int PositionY(UWPlayerFile pOFile) => UWBinary.ReadU16(pOFile.Record, PositionYOffset);

    public static int ZPosition(UWPlayerFile pOFile) => UWBinary.ReadU16(pOFile.Record, ZPositionOffset);

    public static int Heading(UWPlayerFile pOFile) => UWBinary.ReadU16(pOFile.Record, HeadingOffset);

    public static int Level(UWPlayerFile pOFile) => UWBinary.ReadU16(pOFile.Record, LevelOffset);

    public static int Skill(UWPlayerFile pOFile, int piSkill) => pOFile.Record[SkillsOffset + piSkill];

    public static int Strength(UWPlayerFile pOFile) => pOFile.Record[StrengthOffset];

    public static int Dexterity(UWPlayerFile pOFile) => pOFile.Record[DexterityOffset];

    public static int Intelligence(UWPlayerFile pOFile) => pOFile.Record[IntelligenceOffset];

    /// <summary>
    /// Hit points are stored twice. Workspace byte 8 wins when present and record byte 53 is the
    /// fallback; SetConversationValues writes both so they stay equal.
    /// </summary>
    public static int Vitality(UWPlayerFile pOFile) =>
        pOFile.Workspace.Length > WorkspaceHitPointsOffset
            ? pOFile.Workspace[WorkspaceHitPointsOffset]
            : pOFile.Record[VitalityOffset];

    public static int MaxVitality(UWPlayerFile pOFile) => pOFile.Record[MaxVitalityOffset];

    public static int Mana(UWPlayerFile pOFile) => pOFile.Record[ManaOffset];

    public static int MaxMana(UWPlayerFile pOFile) => pOFile.Record[MaxManaOffset];

    public static int CharacterLevel(UWPlayerFile pOFile) => pOFile.Record[CharacterLevelOffset];

    public static int Weight(UWPlayerFile pOFile) => UWBinary.ReadU16(pOFile.Record, WeightOffset);

    public static int MaxWeight(UWPlayerFile pOFile) => UWBinary.ReadU16(pOFile.Record, MaxWeightOffset);

    public static int WeightLeft(UWPlayerFile pOFile) => MaxWeight(pOFile) - Weight(pOFile);

    public static long Experience(UWPlayerFile pOFile)
    {
        // Low word at 78, high word at 80: words 1 and 2 give 2 * 65536 + 1 = 131073.
        return UWBinary.ReadU16(pOFile.Record, ExperienceOffset)
            | ((long)UWBinary.ReadU16(pOFile.Record, ExperienceOffset + 2) << 16);
    }

    public static int SkillPoints(UWPlayerFile pOFile) => pOFile.Record[SkillPointsOffset];

    public static bool HasRune(UWPlayerFile pOFile, int piRune)
    {
        // Runes 0 to 23 are packed high bit first across bytes 68 to 70, so rune 9 is bit 6 of
        // byte 69. Out of range runes read as absent.
        return piRune >= 0
            && piRune < RuneCount
            && ((pOFile.Record[RuneBagOffset + (piRune >> 3)] >> (7 - (piRune & 7))) & 1) != 0;
    }

    public static void SetRune(UWPlayerFile pOFile, int piRune)
    {
        // Out of range runes are ignored.
        if (piRune >= 0 && piRune < RuneCount)
        {
            pOFile.Record[RuneBagOffset + (piRune >> 3)] |= (byte)(1 << (7 - (piRune & 7)));
        }
    }

    public static int ShelfRune(UWPlayerFile pOFile, int piPlace) => pOFile.Record[ShelfOffset + piPlace];

    public static void WriteShelf(UWPlayerFile pOFile, int[] piRunes, int piCount)
    {
        // Fills all three shelf places and pads the missing ones with NoRune 24. The count is then
        // masked to 0..3 and stored in bits 1 and 2 of the drink word.
        for (int liPlace = 0; liPlace < MoonstoneCount + 1; liPlace++)
        {
            pOFile.Record[ShelfOffset + liPlace] =
                (byte)(liPlace < piRunes.Length ? piRunes[liPlace] : NoRune);
        }

        // The drink word spans bytes 97 and 98 and shares byte 97 with the state word at 96. Byte
        // 98 also carries the automap bit, so every write keeps the bits outside the field it
        // sets.
        int liDrink = UWBinary.ReadU16(pOFile.Record, DrinkWordOffset);
        UWBinary.Write16(
            pOFile.Record,
            DrinkWordOffset,
            (liDrink & ~(MoonstoneCount + 1 << 1)) | ((piCount & (MoonstoneCount + 1)) << 1));
    }

    public static int ShelfCount(UWPlayerFile pOFile) =>
        (UWBinary.ReadU16(pOFile.Record, DrinkWordOffset) >> 1) & (MoonstoneCount + 1);

    /// <summary>
    /// Bits 5 to 8 of the state word; bits 1 to 4 hold the poison level.
    /// </summary>
    public static int ActiveSpellCount(UWPlayerFile pOFile) =>
        (UWBinary.ReadU16(pOFile.Record, StateWordOffset) >> 5) & PoisonMask;

    public static int SwimCount(UWPlayerFile pOFile) => pOFile.Record[SwimCountOffset];

    public static void SetSwimCount(UWPlayerFile pOFile, int piValue) =>
        pOFile.Record[SwimCountOffset] = (byte)(piValue & 0xff);

    public static int Paralysis(UWPlayerFile pOFile) => pOFile.Record[ParalysisOffset];

    public static void SetParalysis(UWPlayerFile pOFile, int piValue) =>
        pOFile.Record[ParalysisOffset] = (byte)piValue;

    public static void ClearRuneBag(UWPlayerFile pOFile)
    {
        // Three bytes hold all 24 rune bits.
        for (int liByte = 0; liByte < 3; liByte++)
        {
            pOFile.Record[RuneBagOffset + liByte] = 0;
        }
    }

    /// <summary>
    /// A null file reads as no armageddon; SetArmageddon has no such check.
    /// </summary>
    public static bool IsArmageddon(UWPlayerFile pOFile) =>
        pOFile != null
            && (UWBinary.ReadU16(pOFile.Record, DrinkWordOffset) & ArmageddonBit) != 0;

    public static void SetArmageddon(UWPlayerFile pOFile) =>
        UWBinary.Write16(
            pOFile.Record,
            DrinkWordOffset,
            UWBinary.ReadU16(pOFile.Record, DrinkWordOffset) | ArmageddonBit);

    public static int Moonstone(UWPlayerFile pOFile, int piIndex) =>
        pOFile.Record[MoonstonesOffset + piIndex];

    public static void SetMoonstone(UWPlayerFile pOFile, int piIndex, int piLevel) =>
        pOFile.Record[MoonstonesOffset + piIndex] = (byte)piLevel;

    /// <summary>
    /// The active spell list: for each spell a word of the major class, the
    /// minor class four bits up and the stability in the high byte, with the
    /// count five bits up in the state word.
    /// </summary>
    public static void WriteActiveSpells(
        UWPlayerFile pOFile,
        IReadOnlyList<UWActiveSpellEffect> pOSpells)
    {
        // There is room for three words at 62, 64 and 66 before the rune bag at 68; a fourth entry
        // would overwrite runes. Fields are added, not or-ed, so major and minor must stay below
        // 16 and stability below 256. For example, major 3, minor 2 and stability 5 give 3 + 32 +
        // 1280 = 1315.
        for (int liSpell = 0; liSpell < pOSpells.Count; liSpell++)
        {
            UWBinary.Write16(
                pOFile.Record,
                ActiveSpellsOffset + liSpell * 2,
                pOSpells[liSpell].MajorClass
                    + (pOSpells[liSpell].MinorClass << 4)
                    + (pOSpells[liSpell].Stability << 8));
        }

        int liState = UWBinary.ReadU16(pOFile.Record, StateWordOffset);
        // The count is not masked here, so it must be 0 to 15 to stay in bits 5 to 8.
        UWBinary.Write16(
            pOFile.Record,
            StateWordOffset,
            (liState & ~(PoisonMask << 5)) | (pOSpells.Count << 5));
    }

    public static int ActiveSpell(UWPlayerFile pOFile, int piIndex) =>
        UWBinary.ReadU16(pOFile.Record, ActiveSpellsOffset + 2 * piIndex);

    public static int Poison(UWPlayerFile pOFile) =>
        (UWBinary.ReadU16(pOFile.Record, StateWordOffset) >> 1) & PoisonMask;

    public static bool IsPoisoned(UWPlayerFile pOFile) => Poison(pOFile) != 0;

    /// <summary>
    /// Drunkenness is bits 6 to 11 of the drink word, and shrooms are bits 4 and 5.
    /// </summary>
    public static int Drunk(UWPlayerFile pOFile) =>
        (UWBinary.ReadU16(pOFile.Record, DrinkWordOffset) >> 6) & DrunkMask;

    public static int Shrooms(UWPlayerFile pOFile) =>
        (UWBinary.ReadU16(pOFile.Record, DrinkWordOffset) >> 4) & ShroomsMask;

    public static void WriteDrink(UWPlayerFile pOFile, int piDrunk, int piShrooms)
    {
        if (pOFile == null)
        {
            return;
        }

        // Clears both fields and keeps the rest, including the shelf count and the armageddon bit.
        // The inputs are cut to 6 and 2 bits.
        int liRest = UWBinary.ReadU16(pOFile.Record, DrinkWordOffset)
            & ~((DrunkMask << 6) | (ShroomsMask << 4));
        UWBinary.Write16(
            pOFile.Record,
            DrinkWordOffset,
            liRest | ((piDrunk & DrunkMask) << 6) | ((piShrooms & ShroomsMask) << 4));
    }

    public static bool LeftyBit(UWPlayerFile pOFile) =>
        (pOFile.Record[BodyByteOffset] & 1) != 0;

    public static bool IsLeftHanded(UWPlayerFile pOFile) => LeftyBit(pOFile);

    public static bool IsFemale(UWPlayerFile pOFile) =>
        (pOFile.Record[BodyByteOffset] & 2) != 0;

    /// <summary>
    /// Body is bits 2 to 4 of byte 101 and class is bits 5 to 7; bit 1 marks female.
    /// </summary>
    public static int Body(UWPlayerFile pOFile) =>
        (pOFile.Record[BodyByteOffset] >> BodyShift) & BodyMask;

    public static int CharacterClass(UWPlayerFile pOFile) =>
        (pOFile.Record[BodyByteOffset] >> 5) & BodyMask;

    public static int SlotObjectOffset(UWPlayerFile pOFile, int piSlot)
    {
        // Object index 0 means an empty slot. Objects are 8 bytes from offset 91, so index 3 sits
        // at 115. An index whose object would run past the workspace gives -1, so a new 99-byte
        // workspace holds none.
        int liObject = pOFile.Slot(piSlot);
        int liOffset = 91 + liObject * 8;
        return liObject > 0 && liOffset + 8 <= pOFile.Workspace.Length
            ? liOffset
            : -1;
    }

    public static int SlotItemId(UWPlayerFile pOFile, int piSlot)
    {
        int liOffset = SlotObjectOffset(pOFile, piSlot);
        return liOffset < 0 ? -1 : UWObjectRecordCodec.ReadId(pOFile.Workspace, liOffset);
    }

    public static int SlotQuality(UWPlayerFile pOFile, int piSlot)
    {
        int liOffset = SlotObjectOffset(pOFile, piSlot);
        // Quality is the low six bits of the word at +4; DrunkMask serves only as a six-bit mask.
        return liOffset < 0
            ? 0
            : UWBinary.ReadU16(pOFile.Workspace, liOffset + 4) & DrunkMask;
    }

    public static int SlotCount(UWPlayerFile pOFile, int piSlot)
    {
        int liOffset = SlotObjectOffset(pOFile, piSlot);
        if (liOffset < 0 || !UWObjectRecordCodec.ReadIsQuantity(pOFile.Workspace, liOffset))
        {
            return 1;
        }

        int liCount = UWObjectRecordCodec.ReadQuantityOrLink(pOFile.Workspace, liOffset);
        // A non-quantity object, or any count outside 2 to 511, counts as one.
        return liCount is >= 2 and < 512 ? liCount : 1;
    }

    public static void WritePosition(
        UWPlayerFile pOFile,
        int piPositionX,
        int piPositionY,
        int piZPosition,
        int piHeading,
        int piLevel)
    {
        // Record words are cut to 16 bits, while the level is passed as given. The player object
        // then gets the same place so both copies agree.
        UWBinary.Write16(pOFile.Record, PositionXOffset, piPositionX & 0xffff);
        UWBinary.Write16(pOFile.Record, PositionYOffset, piPositionY & 0xffff);
        UWBinary.Write16(pOFile.Record, ZPositionOffset, piZPosition & 0xffff);
        UWBinary.Write16(pOFile.Record, HeadingOffset, piHeading & 0xffff);
        UWBinary.Write16(pOFile.Record, LevelOffset, piLevel);
        WritePlayerObjectPosition(
            pOFile,
            piPositionX,
            piPositionY,
            piZPosition,
            piHeading);
    }

    /// <summary>
    /// Copies the position into the player object at the start of the
    /// workspace.
    /// </summary>
    public static void WritePlayerObjectPosition(
        UWPlayerFile pOFile,
        int piPositionX,
        int piPositionY,
        int piZPosition,
        int piHeading)
    {
        // A workspace shorter than 24 bytes cannot hold the tile word at 22, so nothing is
        // written.
        if (pOFile == null
            || pOFile.Workspace == null
            || pOFile.Workspace.Length
                < UWPlayerRecordLayout.PlayerObjectTile + 2)
        {
            return;
        }

        UWPlayerRecordLayout.WritePlayerObjectPlace(
            pOFile.Workspace,
            0,
            piPositionX,
            piPositionY,
            piZPosition,
            piHeading);
    }

    /// <summary>
    /// The avatar of a game with no save: an empty 893-byte record with the
    /// default name, the automap bit and the map scrap set, and an empty
    /// workspace.
    /// </summary>
    public static UWPlayerFile NewWithoutSave()
    {
        // 893 bytes ends right after the 16 xclocks at 877. The zeroed array also terminates the
        // name.
        byte[] lyRecord = new byte[893];
        for (int liIndex = 0; liIndex < NoSaveName.Length; liIndex++)
        {
            lyRecord[liIndex] = (byte)NoSaveName[liIndex];
        }

        lyRecord[AutomapByteOffset] = AutomapBit;
        lyRecord[MapScrapOffset] = 1;
        byte[] lyWorkspace = new byte[NewWorkspaceSize];
        return UWPlayerFile.Create(UWGame.Uw2, lyRecord, 1, lyWorkspace);
    }

    public static string Name(UWPlayerFile pOFile)
    {
        StringBuilder lOBuilder = new();
        // Reads at most 30 bytes and stops at the first zero; each byte becomes one char.
        for (int liIndex = 0; liIndex < NameLength && pOFile.Record[liIndex] != 0; liIndex++)
        {
            lOBuilder.Append((char)pOFile.Record[liIndex]);
        }

        return lOBuilder.ToString();
    }

    /// <summary>
    /// Female portraits follow the five male ones, so a female with body 2 gives 7.
    /// </summary>
    public static int BodyPortrait(UWPlayerFile pOFile) =>
        (IsFemale(pOFile) ? FemaleHeads : 0)
        + ((pOFile.Record[BodyByteOffset] >> BodyShift) & BodyMask);

    public static bool IsWeaponDrawn(UWPlayerFile pOFile) =>
        (pOFile.Record[StateWordOffset] & 1) != 0;

    /// <summary>
    /// Two words read as one unsigned 32-bit value; clocks of 2^31 and above come back negative
    /// here.
    /// </summary>
    public static int GameClock(UWPlayerFile pOFile) =>
        (int)ReadU32(pOFile.Record, GameClockOffset);

    public static bool IsInVoid(UWPlayerFile pOFile) =>
        pOFile != null && (pOFile.Record[PitsByteOffset] & VoidBit) != 0;

    public static bool IsInPits(UWPlayerFile pOFile) =>
        pOFile != null && (pOFile.Record[PitsByteOffset] & PitsBit) != 0;

    /// <summary>
    /// The avatar leaves the pits: the pits bit, the five pit fighters and
    /// the pit record and debt quest bytes are cleared.
    /// </summary>
    public static void ClearPits(UWPlayerFile pOFile)
    {
        // Only a file in the pits changes; a null file also fails IsInPits and is left alone.
        if (!IsInPits(pOFile))
        {
            return;
        }

        pOFile.Record[PitsByteOffset] = (byte)(pOFile.Record[PitsByteOffset] & ~PitsBit);
        for (int liIndex = 0; liIndex < PitFighterCount; liIndex++)
        {
            pOFile.Record[PitFightersOffset + liIndex] = 0;
        }

        // These are bytes 231 and 235 of the record.
        pOFile.Record[QuestBytesOffset + PitRecordByte] = 0;
        pOFile.Record[QuestBytesOffset + JospurDebtByte] = 0;
    }

    /// <summary>
    /// Every pit fighter with the given object index leaves the fighter list;
    /// when at most one fighter was listed the pits bit is cleared too.
    /// </summary>
    /// <returns>False when no fighter held the index.</returns>
    public static bool RemovePitOpponent(UWPlayerFile pOFile, int piMobileIndex)
    {
        if (pOFile == null)
        {
            return false;
        }

        bool lbFound = false;
        int liRemaining = 0;
        for (int liIndex = 0; liIndex < PitFighterCount; liIndex++)
        {
            if (pOFile.Record[PitFightersOffset + liIndex] == 0)
            {
                continue;
            }

            liRemaining++;
            if (pOFile.Record[PitFightersOffset + liIndex] == piMobileIndex)
            {
                pOFile.Record[PitFightersOffset + liIndex] = 0;
                lbFound = true;
            }
        }

        // liRemaining counts every fighter listed before this call, including removed ones. The
        // pits bit is cleared whenever at most one fighter was listed, whether or not it matched.
        // Zero entries are skipped, so index 0 never matches, and duplicates are all cleared.
        if (liRemaining <= 1)
        {
            pOFile.Record[PitsByteOffset] = (byte)(pOFile.Record[PitsByteOffset] & ~PitsBit);
        }

        return lbFound;
    }

    public static int PitFighter(UWPlayerFile pOFile, int piAt)
    {
        return pOFile == null || piAt < 0 || piAt >= PitFighterCount
            ? 0
            : pOFile.Record[PitFightersOffset + piAt];
    }

    public static void SetConversationValues(
        UWPlayerFile pOFile,
        int piHunger,
        int piHitPoints,
        int piMana,
        int piPoison)
    {
        if (pOFile == null)
        {
            return;
        }

        // Only the low byte of each value is stored. Poison goes into bits 1 to 4 of byte 96,
        // keeping bit 0 and bits 5 to 7.
        pOFile.Record[HungerOffset] = (byte)piHunger;
        pOFile.Record[VitalityOffset] = (byte)piHitPoints;
        if (pOFile.Workspace.Length > WorkspaceHitPointsOffset)
        {
            pOFile.Workspace[WorkspaceHitPointsOffset] = (byte)piHitPoints;
        }

        pOFile.Record[ManaOffset] = (byte)piMana;
        pOFile.Record[StateWordOffset] = (byte)(
            (pOFile.Record[StateWordOffset] & ~(PoisonMask << 1))
            | ((piPoison & PoisonMask) << 1));
    }

    /// <summary>
    /// The whole vital group, each value at its own offset: hunger 57,
    /// fatigue 58, food heal 59, hit points 53, poison bits of word 96,
    /// mana 55, the counter at 60 and the 32 bit game clock at 873.
    /// </summary>
    public static void WriteVitals(
        UWPlayerFile pOFile,
        int piHunger,
        int piHitPoints,
        int piMana,
        int piPoison,
        int piFatigue,
        int piFoodHeal,
        int piCounter3C,
        int piClock)
    {
        if (pOFile == null)
        {
            return;
        }

        SetConversationValues(pOFile, piHunger, piHitPoints, piMana, piPoison);
        pOFile.Record[FatigueOffset] = (byte)piFatigue;
        pOFile.Record[FoodHealOffset] = (byte)piFoodHeal;
        // Byte 60 lies between food heal at 59 and the character level at 61.
        pOFile.Record[0x3c] = (byte)piCounter3C;
        // Uses the same two-word layout that GameClock reads back.
        UWBinary.Write16(pOFile.Record, GameClockOffset, piClock & 0xffff);
        UWBinary.Write16(pOFile.Record, GameClockOffset + 2, (piClock >> 16) & 0xffff);
    }

    public static void WriteMaxima(UWPlayerFile pOFile, int piVitality, int piMana)
    {
        if (pOFile == null)
        {
            return;
        }

        pOFile.Record[MaxVitalityOffset] = (byte)piVitality;
        pOFile.Record[MaxManaOffset] = (byte)piMana;
    }

    /// <summary>
    /// The skill values 0 to 19 written onto bytes 33 to 52.
    /// </summary>
    public static void WriteSkills(UWPlayerFile pOFile, System.Func<int, int> pfSkill)
    {
        if (pOFile == null || pfSkill == null)
        {
            return;
        }

        // Twenty skills, 0 to 19, go to bytes 33 to 52, with each value truncated to a byte.
        for (int liSkill = 0; liSkill <= SwimmingSkill; liSkill++)
        {
            pOFile.Record[SkillsOffset + liSkill] = (byte)pfSkill(liSkill);
        }
    }

    /// <summary>
    /// Experience points, character level, the unused skill points and the
    /// skill points earned.
    /// </summary>
    public static void WriteExperience(
        UWPlayerFile pOFile,
        int piExperience,
        int piLevel,
        int piSkillPoints,
        int piSkillPointsEarned)
    {
        if (pOFile == null)
        {
            return;
        }

        // Uses the word order Experience reads: 131073 goes in as 1 at 78 and 2 at 80.
        UWBinary.Write16(pOFile.Record, ExperienceOffset, piExperience & 0xffff);
        UWBinary.Write16(pOFile.Record, ExperienceOffset + 2, (piExperience >> 16) & 0xffff);
        pOFile.Record[CharacterLevelOffset] = (byte)piLevel;
        pOFile.Record[SkillPointsOffset] = (byte)piSkillPoints;
        pOFile.Record[SkillPointsEarnedOffset] = (byte)piSkillPointsEarned;
    }

    public static int GetQuest(UWPlayerFile pOFile, int piQuest)
    {
        if (pOFile == null || piQuest < 0)
        {
            return 0;
        }

        if (piQuest < QuestBitCount)
        {
            // Quests 0 to 127 sit four to a 32-bit group at 102 + (q / 4) * 4, each in bit q mod
            // 4; quest 9 is bit 1 of the group at 110. The 32 groups end at byte 229, just before
            // the quest bytes at 230.
            return (int)(QuestLong(pOFile, piQuest) >> (piQuest & 3)) & 1;
        }

        // Quest numbers 128 to 143 are bytes 230 to 245, and every number from 144 up reads byte
        // 246.
        if (piQuest >= QuestBitCount + QuestByteCount)
        {
            return pOFile.Record[QuestBytesF6Offset];
        }

        return pOFile.Record[QuestBytesOffset + piQuest - QuestBitCount];
    }

    public static void SetQuest(UWPlayerFile pOFile, int piQuest, int piValue)
    {
        if (pOFile == null || piQuest < 0)
        {
            return;
        }

        if (piQuest < QuestBitCount)
        {
            // The value is added after the bit is cleared, so it must be 0 or 1. Numbers from 144
            // up are ignored here, though GetQuest reads them.
            uint lShift = (uint)1 << (piQuest & 3);
            UWBinary.Write32(
                pOFile.Record,
                QuestAt(piQuest),
                (int)(QuestLong(pOFile, piQuest) & ~lShift)
                    + (piValue << (piQuest & 3)));
        }
        else if (piQuest < QuestBitCount + QuestByteCount)
        {
            pOFile.Record[QuestBytesOffset + piQuest - QuestBitCount] = (byte)piValue;
        }
    }

    private static uint ReadU32(byte[] pyData, int piAt) =>
        UWBinary.ReadU16(pyData, piAt) | ((uint)UWBinary.ReadU16(pyData, piAt + 2) << 16);

    private static int QuestAt(int piQuest) => QuestsOffset + (piQuest >> 2) * 4;

    private static uint QuestLong(UWPlayerFile pOFile, int piQuest) =>
        ReadU32(pOFile.Record, QuestAt(piQuest));

    /// <summary>
    /// Number based quests: below 256 a variable, up to 384 the quest bits,
    /// up to 400 the quest bytes and up to 416 the xclocks.
    /// </summary>
    public static int GetNumbered(UWPlayerFile pOFile, int piIndex)
    {
        if (pOFile == null || piIndex < 0)
        {
            return 0;
        }

        if (piIndex < VariableCount)
        {
            // Variables are 16-bit words at 249 + 2i, filling bytes 249 to 760.
            return UWBinary.ReadU16(pOFile.Record, VariablesOffset + piIndex * 2);
        }

        int liQuest = piIndex - VariableCount;
        if (liQuest < QuestBitCount + QuestByteCount)
        {
            return GetQuest(pOFile, liQuest);
        }

        liQuest -= QuestBitCount + QuestByteCount;
        return liQuest < 16 ? pOFile.Record[XClocksOffset + liQuest] : 0;
    }

    public static void SetNumbered(UWPlayerFile pOFile, int piIndex, int piValue)
    {
        if (pOFile == null || piIndex < 0)
        {
            return;
        }

        if (piIndex < VariableCount)
        {
            UWBinary.Write16(
                pOFile.Record,
                VariablesOffset + piIndex * 2,
                (byte)piValue);
            return;
        }

        int liQuest = piIndex - VariableCount;
        if (liQuest < QuestBitCount)
        {
            // Any positive value sets the quest bit; zero or less clears it.
            SetQuest(pOFile, liQuest, piValue > 0 ? 1 : 0);
        }
        else if (liQuest < QuestBitCount + QuestByteCount)
        {
            pOFile.Record[QuestBytesOffset + liQuest - QuestBitCount] = (byte)piValue;
        }
        else if (liQuest < QuestBitCount + QuestByteCount + 16)
        {
            pOFile.Record[XClocksOffset + liQuest - QuestBitCount - QuestByteCount] = (byte)piValue;
        }
    }

    /// <summary>
    /// Wraps from 71 to 0 and leaves the game clock unchanged.
    /// </summary>
    public static void StepDayClock(UWPlayerFile pOFile) =>
        pOFile.Record[XClocksOffset] = (byte)((pOFile.Record[XClocksOffset] + 1) % DaySteps);

    /// <summary>
    /// The day xclock from the game clock: one step per DayStepClock ticks,
    /// wrapped at DaySteps.
    /// </summary>
    public static void SetDayClockFromClock(UWPlayerFile pOFile) =>
        pOFile.Record[XClocksOffset] = (byte)((uint)GameClock(pOFile) / DayStepClock % DaySteps);

    public static int XClock(UWPlayerFile pOFile, int piClock) =>
        pOFile.Record[XClocksOffset + piClock];

    public static void SetXClock(UWPlayerFile pOFile, int piClock, int piValue)
    {
        if (piClock == 0)
        {
            // Clock 0 is the day clock. The game clock moves by the day difference times 307200 so
            // that the two stay in step; going from 15 to 17 adds 614400. The old day value must
            // be read before the byte is overwritten below.
            UWBinary.Write32(
                pOFile.Record,
                GameClockOffset,
                GameClock(pOFile) + (piValue - XClock(pOFile, 0)) * DayStepClock);
        }

        pOFile.Record[XClocksOffset + piClock] = (byte)piValue;
    }

    /// <summary>
    /// Sound is bits 0 and 1 of byte 770 and music is bits 2 and 3; NewDetail 3 serves as a two-bit
    /// mask.
    /// </summary>
    public static bool SoundOn(UWPlayerFile pOFile) =>
        (pOFile.Record[DetailByteOffset] & NewDetail) != 0;

    public static bool MusicOn(UWPlayerFile pOFile) =>
        ((pOFile.Record[DetailByteOffset] >> MusicShift) & NewDetail) != 0;

    /// <summary>
    /// The sound and music switches of the detail byte at 770, with the
    /// upper four bits kept.
    /// </summary>
    public static void WriteSoundAndMusic(UWPlayerFile pOFile, bool pbSound, bool pbMusic)
    {
        // Sets each field to 1 or 0 and keeps bits 4 to 7.
        int liRest = pOFile.Record[DetailByteOffset] & ~0xf;
        pOFile.Record[DetailByteOffset] = (byte)(
            liRest
            | (pbSound ? 1 : 0)
            | ((pbMusic ? 1 : 0) << MusicShift));
    }

    /// <summary>
    /// A freshly created avatar: the record with the chosen name, stats,
    /// skills, body and difficulty plus the starting values, and a workspace
    /// holding only the player object.
    /// </summary>
    public static UWPlayerFile NewCharacter(UWPlayerData.NewCharacter pOCharacter)
    {
        byte[] lyRecord = new byte[893];
        // At most 29 characters, so byte 29 stays zero and Name, which reads up to 30 bytes,
        // always finds the end.
        UWPlayerRecordLayout.WriteName(lyRecord, pOCharacter.Name, 29);
        lyRecord[StrengthOffset] = (byte)pOCharacter.Strength;
        lyRecord[DexterityOffset] = (byte)pOCharacter.Dexterity;
        lyRecord[IntelligenceOffset] = (byte)pOCharacter.Intelligence;
        lyRecord[SkillsOffset] = (byte)pOCharacter.Attack;
        lyRecord[SkillsOffset + 1] = (byte)pOCharacter.Defense;
        // The Skills array covers skills 2 to 19. Entries past the 18th are ignored, and a null
        // array leaves those skills at zero.
        for (
            int liSkill = 0;
            pOCharacter.Skills != null
                && liSkill < pOCharacter.Skills.Length
                && liSkill + NamedSkillsFrom <= SwimmingSkill;
            liSkill++)
        {
            lyRecord[SkillsOffset + NamedSkillsFrom + liSkill] = (byte)pOCharacter.Skills[liSkill];
        }

        lyRecord[VitalityOffset] = (byte)pOCharacter.MaxVitality;
        lyRecord[MaxVitalityOffset] = (byte)pOCharacter.MaxVitality;
        lyRecord[ManaOffset] = (byte)pOCharacter.MaxMana;
        lyRecord[MaxManaOffset] = (byte)pOCharacter.MaxMana;
        lyRecord[HungerOffset] = NewHunger;
        lyRecord[FatigueOffset] = NewFatigue;
        lyRecord[FoodHealOffset] = NewFoodHeal;
        lyRecord[CharacterLevelOffset] = 1;
        for (int liPlace = 0; liPlace < MoonstoneCount + 1; liPlace++)
        {
            lyRecord[ShelfOffset + liPlace] = NoRune;
        }

        // Strength 20 gives 20 * 13 + 300 = 560.
        UWBinary.Write16(
            lyRecord,
            MaxWeightOffset,
            pOCharacter.Strength * WeightPerStrength + BaseWeight);
        lyRecord[SkillPointsOffset] = 1;
        lyRecord[MoonstonesOffset] = (byte)NewMoonstones[0];
        lyRecord[MoonstonesOffset + 1] = (byte)NewMoonstones[1];
        lyRecord[AutomapByteOffset] = AutomapBit;
        lyRecord[BodyByteOffset] = (byte)(
            (pOCharacter.IsLeftHanded ? 1 : 0)
            | (pOCharacter.IsFemale ? 2 : 0)
            | ((pOCharacter.Body & BodyMask) << BodyShift)
            | ((pOCharacter.CharacterClass & BodyMask) << 5));
        lyRecord[QuestBytesF6Offset] = NewQuestByteF6;
        lyRecord[MapScrapOffset] = NewMapScrap;
        lyRecord[EasyOffset] = (byte)pOCharacter.Difficulty;
        // Only bits 4 and 5 are set, so SoundOn and MusicOn read false for a new character.
        lyRecord[DetailByteOffset] = NewDetail << DetailShift;
        // 4608000 / 307200 = 15 day steps.
        UWBinary.Write32(lyRecord, GameClockOffset, NewGameClock);

        byte[] lyWorkspace = new byte[NewWorkspaceSize];
        // Item id 127 with the 0x2000 bit. The object runs to the whoami byte at 26, making 27
        // bytes.
        UWBinary.Write16(lyWorkspace, 0, PlayerItemId | PlayerDoorDirBit);
        // Height 0, direction 0, and fine x and fine y both 3, in the layout
        // WritePlayerObjectPlace uses.
        UWBinary.Write16(
            lyWorkspace,
            PlayerPosOffset,
            (PlayerFine << 10) | (PlayerFine << 13));
        lyWorkspace[WorkspaceHitPointsOffset] = (byte)pOCharacter.MaxVitality;
        lyWorkspace[PlayerSequenceOffset] = 1;
        // WritePlayerObjectPlace later keeps only the low four bits of this word.
        UWBinary.Write16(lyWorkspace, PlayerHomeOffset, 0x4f00);
        lyWorkspace[PlayerWhoamiOffset] = PlayerWhoami;
        return UWPlayerFile.Create(UWGame.Uw2, lyRecord, 1, lyWorkspace);
    }
}
