namespace UWDataImport.UWData;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The player's record as a save or a new character holds it: the first game's PLAYER.DAT read
/// through UWPlayerFile, or the second game's player file wrapped by FromSecondGame. The record
/// fields share the offsets of UWPlayerRecordLayout, so the accessors of UWPlayerRecordUw2 read
/// both games alike.
/// </summary>
public sealed class UWPlayerData
{
    /// <summary>
    /// A new character's carrying capacity per point of Strength, in tenths of a stone.
    /// </summary>
    public const int WeightPerStrength = 20;

    // The first game keeps 32 quest bits at the second game's quest offset and 64 game variables
    // one byte each from 113.
    public const int QuestFlagCount = 32;
    public const int GameVariableCount = 64;
    public const int GameVariablesOffset = 113;

    // The player object at the head of the workspace: item id, place and so on (0x1B bytes).
    public const int PlayerSlotSize = 27;

    private const int FatigueOffset = 58;
    private const int FoodHealOffset = 59;
    private const int Counter3COffset = 60;

    /// <summary>
    /// The skills a character learns, numbered as the conversations and the creation number them:
    /// value 0 is record skill 2 (Unarmed), so Attack and Defense come before it. Several callers
    /// name one skill differently; the names share its value.
    /// </summary>
    public enum Skill
    {
        Attack = -2,
        Defense = -1,
        Unarmed = 0,
        Sword = 1,
        Axe = 2,
        Mace = 3,
        Missile = 4,
        Mana = 5,
        Lore = 6,
        Casting = 7,
        Traps = 8,
        Search = 9,
        Track = 10,
        Sneak = 11,
        Repair = 12,
        Charm = 13,
        Picklock = 14,
        Acrobat = 15,
        Appraise = 16,
        Swimming = 17,

        Melee = Attack,
        OffenceMelee = Attack,
        Trapping = Traps,
        Disarming = Traps,
        DisarmingTraps = Traps,
        BaneResist = Search,
        Outdoors = Track,
        JourneymanSkill0A = Track,
        RepairPhysical = Repair,
        JourneymanSkill0C = Repair,
        Lockpicking = Picklock,
        LockPicking = Picklock
    }

    /// <summary>The runes in the order of the rune bag's bits (UWPlayerRecordUw2.HasRune).</summary>
    public enum Rune
    {
        An, Bet, Corp, Des, Ex, Flam, Grav, Hur, In, Jux, Kal, Lor,
        Mani, Nox, Ort, Por, Quas, Rel, Sanct, Tym, Uus, Vas, Wis, Ylem
    }

    /// <summary>
    /// What character creation settles; UWPlayerRecordUw2.NewCharacter builds the record from it.
    /// Skills holds skills 2 to 19, Attack and Defense skills 0 and 1.
    /// </summary>
    public sealed class NewCharacter
    {
        public string Name = string.Empty;
        public int Strength;
        public int Dexterity;
        public int Intelligence;
        public int Attack;
        public int Defense;
        public int[] Skills = new int[UWCharacterSheet.SkillEntries - 2];
        public int MaxVitality;
        public int MaxMana;
        public bool IsLeftHanded;
        public bool IsFemale;
        public int Body;
        public int CharacterClass;
        public int Difficulty;
    }

    private readonly UWPlayerFile mOFile;
    private readonly UWInventoryWorkspace mOInventory;

    /// <summary>
    /// The first game's PLAYER.DAT in a folder (a save or the game's data). A missing or short
    /// file leaves the player unloaded.
    /// </summary>
    public UWPlayerData(string psFolder)
    {
        string lsPath = string.IsNullOrEmpty(psFolder) ? null : Path.Combine(psFolder, UWSaveCodec.PlayerFileName);
        mOFile = lsPath != null && File.Exists(lsPath) ? UWPlayerFile.Read(File.ReadAllBytes(lsPath), UWGame.Uw1) : null;
        mOInventory = UWInventoryWorkspace.Read(mOFile);
    }

    /// <summary>
    /// A new character of the first game from its plain bytes (PlainBytes' form). It is saved from
    /// the game's data until it has a save of its own.
    /// </summary>
    public UWPlayerData(byte[] pyPlainBytes)
    {
        mOFile = pyPlainBytes == null || pyPlainBytes.Length == 0
            ? null
            : UWPlayerFile.Read(Encrypt(pyPlainBytes, KeyFor(pyPlainBytes)), UWGame.Uw1);
        mOInventory = UWInventoryWorkspace.Read(mOFile);
        IsNewCharacter = mOFile != null;
    }

    private UWPlayerData(UWPlayerFile pOFile)
    {
        mOFile = pOFile;
        mOInventory = UWInventoryWorkspace.Read(pOFile);
    }

    /// <summary>The second game's player file, read in place: later changes to it show.</summary>
    public static UWPlayerData FromSecondGame(UWPlayerFile pOFile)
    {
        return new UWPlayerData(pOFile);
    }

    public bool IsLoaded => mOFile != null;

    // The file behind the record, for the vitals to read their values from.
    internal UWPlayerFile PlayerFile => mOFile;

    public bool IsNewCharacter { get; }

    public string Name => mOFile != null ? UWPlayerRecordUw2.Name(mOFile) : string.Empty;

    public int Body => mOFile != null ? UWPlayerRecordUw2.Body(mOFile) : 0;

    public bool IsFemale => mOFile != null && UWPlayerRecordUw2.IsFemale(mOFile);

    // -1 without a record, so the class name falls back.
    public int CharacterClass => mOFile != null ? UWPlayerRecordUw2.CharacterClass(mOFile) : -1;

    // In tenths of a stone.
    public int MaxWeight => mOFile != null ? UWPlayerRecordUw2.MaxWeight(mOFile) : 0;

    /// <summary>
    /// The saved things, by their record index; index 0 is an empty placeholder.
    /// </summary>
    public List<UWObject> InventoryRecords => mOInventory.Records;

    // The worn things and the backpack, by slot, as loaded; the first game's save copies the pack
    // model's slots back into these (UWSavegameWriter) and writes them.
    public UWObject[] Equipment => mOInventory.Equipment;
    public UWObject[] Backpack => mOInventory.Backpack;

    public void AssignTextures(UWTextures pOTextures)
    {
        mOInventory.AssignPictures(pOTextures);
    }

    public bool HasRune(Rune peRune)
    {
        return mOFile != null && UWPlayerRecordUw2.HasRune(mOFile, (int)peRune);
    }

    public void ClearRunes()
    {
        if (mOFile != null)
        {
            UWPlayerRecordUw2.ClearRuneBag(mOFile);
        }
    }

    /// <summary>The rune on a place of the shelf, or -1 for an empty place.</summary>
    public int GetSelectedRune(int piSlot)
    {
        if (mOFile == null || piSlot < 0 || piSlot > UWPlayerRecordUw2.MoonstoneCount)
        {
            return -1;
        }
        int liRune = UWPlayerRecordUw2.ShelfRune(mOFile, piSlot);
        return liRune < UWPlayerRecordUw2.RuneCount ? liRune : -1;
    }

    // The second game's quests and variables are read through UWPlayerRecordUw2 by its own
    // session, so these count the first game's only.
    public int QuestFlags => mOFile != null && mOFile.Game == UWGame.Uw1 ? QuestFlagCount : 0;

    public int GameVariables => mOFile != null && mOFile.Game == UWGame.Uw1 ? GameVariableCount : 0;

    public int GetQuestFlag(int piFlag)
    {
        if (piFlag < 0 || piFlag >= QuestFlags)
        {
            return 0;
        }
        return (int)(UWBinary.Read32(mOFile.Record, UWPlayerRecordUw2.QuestsOffset) >> piFlag) & 1;
    }

    public int GetGameVariable(int piVariable)
    {
        if (piVariable < 0 || piVariable >= GameVariables)
        {
            return 0;
        }
        return mOFile.Record[GameVariablesOffset + piVariable] & UWGameVariables.ValueMask;
    }

    /// <summary>
    /// The file with its record deciphered and without the key byte: record, count word,
    /// workspace and whatever trails it. Encrypt turns it back into the file.
    /// </summary>
    public byte[] PlainBytes
    {
        get
        {
            if (mOFile == null)
            {
                return new byte[0];
            }
            byte[] lyFile = mOFile.ToBytes();
            byte[] lyPlain = new byte[lyFile.Length - 1];
            Array.Copy(lyFile, 1, lyPlain, 0, lyPlain.Length);
            mOFile.Record.CopyTo(lyPlain, 0);
            return lyPlain;
        }
    }

    /// <summary>The key a record takes: its first byte (the name's) XOR UWPlayerFile.KeyXor.</summary>
    public static byte KeyFor(byte[] pyPlain)
    {
        return (byte)(pyPlain[0] ^ UWPlayerFile.KeyXor);
    }

    /// <summary>
    /// The first game's PLAYER.DAT from plain bytes: the key byte, then the record ciphered with
    /// it, then the rest as it is.
    /// </summary>
    public static byte[] Encrypt(byte[] pyPlain, byte pyKey)
    {
        int liRecord = Math.Min(UWPlayerFile.Uw1RecordSize, pyPlain.Length);
        byte[] lyRecord = new byte[liRecord];
        Array.Copy(pyPlain, lyRecord, liRecord);
        byte[] lyFile = new byte[pyPlain.Length + 1];
        lyFile[0] = pyKey;
        UWPlayerFile.Cipher(lyRecord, pyKey, UWGame.Uw1).CopyTo(lyFile, 1);
        Array.Copy(pyPlain, liRecord, lyFile, 1 + liRecord, pyPlain.Length - liRecord);
        return lyFile;
    }

    /// <summary>
    /// The player object of the slot's PLAYER.DAT, for the level's player slot; null when the
    /// file is missing or too short.
    /// </summary>
    public static byte[] GetLevelPlayerSlot(string psSlotPath)
    {
        UWPlayerFile lOFile = fReadSlot(psSlotPath);
        if (lOFile == null || lOFile.Workspace.Length < PlayerSlotSize)
        {
            return null;
        }
        byte[] lySlot = new byte[PlayerSlotSize];
        Array.Copy(lOFile.Workspace, lySlot, PlayerSlotSize);
        return lySlot;
    }

    /// <summary>
    /// Writes the place, the vitals, the session player's things and the session's quests and
    /// variables into the slot's PLAYER.DAT, which must already be there. The level is one-based.
    /// Returns null on success, else the error.
    /// </summary>
    public static string WritePosition(string psSlotPath, int piLevel, int piPositionX, int piPositionY,
        int piZPosition, int piHeading, UWPlayerVitals pOVitals, List<UWObject> pOWorldObjects,
        List<UWObject> pOLoadedRecords)
    {
        UWPlayerFile lOFile;
        try
        {
            lOFile = fReadSlot(psSlotPath);
        }
        catch (Exception lOEx)
        {
            return "PLAYER.DAT not read: " + lOEx.Message;
        }
        if (lOFile == null)
        {
            return "No PLAYER.DAT in the slot.";
        }

        UWPlayerRecordUw2.WritePosition(lOFile, piPositionX, piPositionY, piZPosition, piHeading, piLevel);
        if (pOVitals != null)
        {
            fWriteVitals(lOFile, pOVitals);
        }
        UWGameSession lOSession = UWGameSession.Current;
        if (lOSession.Player != null && lOSession.Player.IsLoaded)
        {
            string lsError = UWInventoryWorkspace.WriteInto(lOFile, lOSession.Player.Equipment, lOSession.Player.Backpack,
                pOWorldObjects, pOLoadedRecords, UWPlayerRecordUw2.Weight(lOFile));
            if (lsError != null)
            {
                return lsError;
            }
        }
        fWriteSession(lOFile, lOSession);

        try
        {
            byte[] lyFile = lOFile.ToBytes();
            File.WriteAllBytes(Path.Combine(psSlotPath, UWSaveCodec.PlayerFileName), lyFile);
        }
        catch (Exception lOEx)
        {
            return "PLAYER.DAT not written: " + lOEx.Message;
        }
        return null;
    }

    private static UWPlayerFile fReadSlot(string psSlotPath)
    {
        string lsPath = string.IsNullOrEmpty(psSlotPath) ? null : Path.Combine(psSlotPath, UWSaveCodec.PlayerFileName);
        return lsPath != null && File.Exists(lsPath) ? UWPlayerFile.Read(File.ReadAllBytes(lsPath), UWGame.Uw1) : null;
    }

    // Only offsets inside the first game's 210-byte record: the game clock of the second game's
    // WriteVitals lies past it.
    private static void fWriteVitals(UWPlayerFile pOFile, UWPlayerVitals pOVitals)
    {
        pOFile.Record[UWPlayerRecordLayout.Strength] = (byte)pOVitals.Strength;
        pOFile.Record[UWPlayerRecordLayout.Dexterity] = (byte)pOVitals.Dexterity;
        pOFile.Record[UWPlayerRecordLayout.Intelligence] = (byte)pOVitals.Intelligence;
        UWPlayerRecordUw2.WriteSkills(pOFile, pOVitals.GetSkillByNumber);
        UWPlayerRecordUw2.WriteMaxima(pOFile, pOVitals.MaxHP, pOVitals.MaxMana);
        UWPlayerRecordUw2.SetConversationValues(pOFile, pOVitals.Hunger, pOVitals.CurrentHP,
            pOVitals.CurrentMana, pOVitals.Poison);
        pOFile.Record[FatigueOffset] = (byte)pOVitals.Fatigue;
        pOFile.Record[FoodHealOffset] = (byte)pOVitals.MealHealCounter;
        pOFile.Record[Counter3COffset] = (byte)pOVitals.Counter3C;
        UWPlayerRecordUw2.WriteExperience(pOFile, pOVitals.Experience, pOVitals.Level,
            pOVitals.SkillPoints, pOVitals.SkillPointsTotal);
        UWPlayerRecordUw2.WriteDrink(pOFile, pOVitals.Intoxication, pOVitals.Hallucination);
        UWPlayerRecordUw2.WriteActiveSpells(pOFile, pOVitals.ActiveSpells);
    }

    private static void fWriteSession(UWPlayerFile pOFile, UWGameSession pOSession)
    {
        uint luQuests = 0;
        for (int liFlag = 0; liFlag < QuestFlagCount; liFlag++)
        {
            if (pOSession.Quests.Get(liFlag) != 0)
            {
                luQuests |= 1u << liFlag;
            }
        }
        UWBinary.Write32(pOFile.Record, UWPlayerRecordUw2.QuestsOffset, (int)luQuests);
        for (int liVariable = 0; liVariable < GameVariableCount; liVariable++)
        {
            pOFile.Record[GameVariablesOffset + liVariable] = (byte)pOSession.Variables.Get(liVariable);
        }
    }
}
