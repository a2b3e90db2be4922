/*
 * Loads a game session's levels from a savegame folder or from the game's data folder, and writes
 * them back together with the player, conversation memory, schedule and description files. Load
 * picks the source folder. UW2 levels are then parsed through an ark; other games' levels are
 * parsed through block offsets read from the raw LEV.ARK. The results (RawLevelData, BlockOffsets,
 * Ark, Levels and the map notes) are stored on the session world, which SaveUw2 and SaveWorld
 * later read back. SaveWorld rebuilds the offset-indexed file and refreshes the offsets in place,
 * so a later save starts from what was just written. Save runs the save steps for other games in a
 * fixed order, and UWSaveNameLine handles editing the save name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData {

  /// <summary>
  /// The savegame codec: loads the levels from the game's data or a savegame folder and
  /// writes them back.
  /// </summary>
  public static class UWSaveCodec {

    public const string PlayerFileName = "PLAYER.DAT";
    public const string ScheduleFileName = "SCD.ARK";

    // A folder is used as a savegame only when it holds its own LEV.ARK; otherwise the
    // game's data folder is read.
    public static UWGameSession Load(UWGameData pOData, string psSavegamePath) {
      // SavegamePath is cleared first, so only a folder that passes the check below is recorded as
      // the savegame.
      UWGameSession lOSession = new UWGameSession(pOData);
      UWSessionWorld lOWorld = lOSession.World;
      lOWorld.SavegamePath = null;
      if (!string.IsNullOrEmpty(psSavegamePath) && Directory.Exists(psSavegamePath)
          && File.Exists(Path.Combine(psSavegamePath, "LEV.ARK"))) {
        lOWorld.SavegamePath = psSavegamePath;
      }
      // Every level and player file is read from lsVfs, the chosen source folder.
      string lsVfs = lOWorld.IsSavegame ? lOWorld.SavegamePath : pOData.DataPath;

      // The memory gets the data folder, plus the save folder only for a savegame; otherwise it
      // gets null.
      lOSession.ConversationMemory = new UWConversationGlobals(pOData.DataPath,
        lOWorld.IsSavegame ? lOWorld.SavegamePath : null);
      // UW2 returns early and leaves Player unset. PLAYER.DAT is read only from a savegame, so a
      // data session has no PlayerFileUw2 until StartNewCharacterUw2 or SaveUw2 supplies one.
      if (pOData.Profile.Game == UWGame.Uw2) {
        fLoadLevelsUw2(lOWorld, Path.Combine(lsVfs, "LEV.ARK"), pOData.Textures, pOData.Profile.LevArk);
        // The save's own PLAYER.DAT
        string lsPlayerFileUw2 = Path.Combine(lsVfs, PlayerFileName);
        if (lOWorld.IsSavegame && File.Exists(lsPlayerFileUw2)) {
          lOSession.PlayerFileUw2 = UWPlayerFile.Read(File.ReadAllBytes(lsPlayerFileUw2), UWGame.Uw2);
        }
        return lOSession;
      }

      // The player is read from lsVfs and given its textures before the levels load. For a
      // savegame, the data folder's LEV.ARK path is passed on so that templates can be repaired.
      lOSession.Player = new UWPlayerData(lsVfs);
      lOSession.Player.AssignTextures(pOData.Textures);
      fLoadLevels(lOWorld, Path.Combine(lsVfs, "LEV.ARK"), pOData.Textures,
        pOData.Profile.LevArk, lOWorld.IsSavegame ? Path.Combine(pOData.DataPath, "LEV.ARK") : null);
      return lOSession;
    }

    /// <summary>
    /// Repair runs before the offsets are read and the levels parsed, so whatever it leaves in
    /// lyBytes is what the levels see.
    /// </summary>
    private static void fLoadLevels(UWSessionWorld pOWorld, string psLevelFullPath, UWTextures pOTextures,
        UWLevArkFile pOFile, string psDataLevels) {
      byte[] lyBytes = File.ReadAllBytes(psLevelFullPath);
      // A savegame's templates are repaired from the game's own data when that is present
      if (psDataLevels != null && File.Exists(psDataLevels)) {
        List<string> lasRepaired = UWTemplateRepair.Repair(lyBytes,
          File.ReadAllBytes(psDataLevels), pOFile);
        if (lasRepaired.Count > 0) {
          UWLog.Info("[Savegame] dying creation-trap templates restored from the game's data (a save made before 2026-10-11): "
            + string.Join(", ", lasRepaired));
        }
      }
      // The offsets are indexed by block number.
      List<uint> lOOffsets = UWLevArkCodec.ReadBlockOffsets(lyBytes);

      List<UWLevel> lOLevels = new List<UWLevel>();
      // These two must be stored before the note loop below, because fGetBlockEnd reads them from
      // the world rather than from the local variables.
      pOWorld.RawLevelData = lyBytes;
      pOWorld.BlockOffsets = lOOffsets;
      for (int lIndex = 0; lIndex < pOFile.LevelCount; lIndex++) {
        // Level numbers are 1-based. Map and texture blocks are indexed without a bounds check, so
        // the file must hold them; automap and animation blocks are optional and are skipped when
        // past the index, and animation blocks also when their number is negative.
        UWLevel lOLevel = new UWLevel(lIndex + 1, lyBytes, lOOffsets[pOFile.MapBlock(lIndex)],
          lOOffsets[pOFile.TextureMapBlock(lIndex)], pOTextures);
        if (lOOffsets.Count > pOFile.AutomapBlock(lIndex)) {
          lOLevel.LoadAutomap(lyBytes, lOOffsets[pOFile.AutomapBlock(lIndex)]);
        }
        if (pOFile.AnimationBlock(lIndex) >= 0 && lOOffsets.Count > pOFile.AnimationBlock(lIndex)) {
          lOLevel.LoadAnimations(lyBytes, lOOffsets[pOFile.AnimationBlock(lIndex)]);
        }
        lOLevels.Add(lOLevel);
      }
      pOWorld.Levels = lOLevels;
      for (int lNoteLevel = 0; lNoteLevel < pOFile.MapNoteLevelCount; lNoteLevel++) {
        int lNoteBlock = pOFile.MapNoteBlock(lNoteLevel);
        // A note block past the index gives an empty list. Otherwise the block is taken to end at
        // the next higher offset, because the index stores no lengths.
        pOWorld.SetMapNotes(lNoteLevel, lNoteBlock < lOOffsets.Count
          ? UWLevel.ParseMapNotes(lyBytes, lOOffsets[lNoteBlock], fGetBlockEnd(pOWorld, lOOffsets[lNoteBlock]))
          : new List<UWLevel.MapNote>());
      }
    }

    /// <summary>
    /// Every block is read through the ark. A map block shorter than BlockSize, including one
    /// outside the ark that fArkBlock returns as empty, adds a null entry, so Levels stays indexed
    /// by level number.
    /// </summary>
    private static void fLoadLevelsUw2(UWSessionWorld pOWorld, string psLevelFullPath, UWTextures pOTextures,
        UWLevArkFile pOFile) {
      byte[] lyBytes = File.ReadAllBytes(psLevelFullPath);
      UWArk lOArk = UWArk.Read(lyBytes, UWArk.LayoutEnum.Uw2);
      List<UWLevel> lOLevels = new List<UWLevel>();
      pOWorld.RawLevelData = lyBytes;
      // UW2 blocks are read through the ark; the offset list stays empty
      pOWorld.BlockOffsets = new List<uint>();
      pOWorld.Ark = lOArk;
      for (int lIndex = 0; lIndex < pOFile.LevelCount; lIndex++) {
        byte[] lyMapBlock = fArkBlock(lOArk, pOFile.MapBlock(lIndex));
        if (lyMapBlock.Length < pOFile.BlockSize) {
          lOLevels.Add(null);
          continue;
        }
        UWLevel lOLevel = new UWLevel(lIndex + 1, lyMapBlock,
          fArkBlock(lOArk, pOFile.TextureMapBlock(lIndex)), pOTextures, pOFile);
        // The automap block is passed even when it is empty.
        lOLevel.LoadAutomap(fArkBlock(lOArk, pOFile.AutomapBlock(lIndex)));
        lOLevels.Add(lOLevel);
      }
      pOWorld.Levels = lOLevels;
      for (int lNoteLevel = 0; lNoteLevel < pOFile.MapNoteLevelCount; lNoteLevel++) {
        byte[] lyNoteBlock = fArkBlock(lOArk, pOFile.MapNoteBlock(lNoteLevel));
        // A note block outside the ark arrives as an empty array.
        pOWorld.SetMapNotes(lNoteLevel, UWLevel.ParseMapNoteBlock(lyNoteBlock));
      }
    }

    /// <summary>
    /// This replaces any loaded PLAYER.DAT with a fresh record, which SaveUw2 writes on the next
    /// save.
    /// </summary>
    public static void StartNewCharacterUw2(UWGameSession pOSession, UWPlayerData.NewCharacter pOCharacter) {
      pOSession.PlayerFileUw2 = UWPlayerRecordUw2.NewCharacter(pOCharacter);
    }

    // Writes a UW2 save into the slot folder: the rebuilt LEV.ARK, PLAYER.DAT with the
    // current position and sound settings, the conversation memory, the schedules and the
    // description. Returns null on success, else the error message.
    public static string SaveUw2(UWGameSession pOSession, string psSlotPath, string psDescription,
        int piLevelIndex, int piPositionX, int piPositionY, int piZPosition, int piHeading,
        bool pbSound, bool pbMusic) {
      UWSessionWorld lOWorld = pOSession.World;
      UWLevArkFile lOFile = UWLevArkFile.Uw2;
      // The save fails early when the world holds no ark, as with a world loaded without the UW2
      // path.
      if (lOWorld.Ark == null || lOWorld.Levels == null) return "no world to save";
      try {
        Directory.CreateDirectory(psSlotPath);
        string lsVfs = lOWorld.IsSavegame ? lOWorld.SavegamePath : pOSession.Data.DataPath;
        // The flags are read from the first present block of each range before anything is
        // rewritten, so rewritten automap and note blocks carry the same flags as the existing
        // ones.
        int liAutomapFlags = fTemplateFlags(lOWorld.Ark, lOFile.AutomapBlock(0), lOFile.LevelCount);
        int liNoteFlags = fTemplateFlags(lOWorld.Ark, lOFile.MapNoteBlock(0), lOFile.MapNoteLevelCount);
        for (int lIndex = 0; lIndex < lOFile.LevelCount; lIndex++) {
          UWLevel lOLevel = lOWorld.Levels[lIndex];
          if (lOLevel == null) continue;
          // Each level is rebuilt on top of its current ark block. LastIndices is read right after
          // BuildBlock because it reflects only the latest build; it maps objects to record
          // indices for the animation overlay.
          byte[] lyBlock = UWLevelWriter.BuildBlock(lOLevel, lOWorld.Ark.ReadBlock(lOFile.MapBlock(lIndex)));
          Dictionary<UWObject, int> lOIndices = UWLevelWriter.LastIndices;
          fWriteOverlaysAndTimers(lyBlock, lOLevel, lOIndices, lOFile);
          lOWorld.Ark.WriteBlock(lOFile.MapBlock(lIndex), lyBlock, 0);
          if (lOLevel.AutomapTiles != null) {
            // The clone keeps later edits to AutomapTiles out of the ark's stored copy.
            lOWorld.Ark.WriteBlock(lOFile.AutomapBlock(lIndex), (byte[]) lOLevel.AutomapTiles.Clone(), liAutomapFlags);
          }
        }
        for (int lNoteLevel = 0; lNoteLevel < lOFile.MapNoteLevelCount; lNoteLevel++) {
          List<UWLevel.MapNote> lONotes = lOWorld.GetMapNotes(lNoteLevel);
          int liNoteBlock = lOFile.MapNoteBlock(lNoteLevel);
          // A note block is written when notes exist or when the ark already stores something
          // there, so a level whose notes were all removed still gets its stored block replaced.
          if ((lONotes != null && lONotes.Count > 0) || lOWorld.Ark.StoredLength(liNoteBlock) > 0) {
            lOWorld.Ark.WriteBlock(liNoteBlock,
              BuildMapNoteBlock(lONotes ?? new List<UWLevel.MapNote>()), liNoteFlags);
          }
        }
        byte[] lyLevels = lOWorld.Ark.ToBytes();
        File.WriteAllBytes(Path.Combine(psSlotPath, "LEV.ARK"), lyLevels);

        // Without a loaded player file a default record is made. The position is stored with the
        // 1-based level number.
        UWPlayerFile lOPlayer = pOSession.PlayerFileUw2 ?? UWPlayerRecordUw2.NewWithoutSave();
        UWPlayerRecordUw2.WritePosition(lOPlayer, piPositionX, piPositionY, piZPosition, piHeading, piLevelIndex + 1);
        UWPlayerRecordUw2.WriteSoundAndMusic(lOPlayer, pbSound, pbMusic);
        File.WriteAllBytes(Path.Combine(psSlotPath, PlayerFileName), lOPlayer.ToBytes());
        // The written record is kept, so the next save starts from it.
        pOSession.PlayerFileUw2 = lOPlayer;

        if (pOSession.ConversationMemory != null) {
          File.WriteAllBytes(Path.Combine(psSlotPath, "BGLOBALS.DAT"), pOSession.ConversationMemory.Serialize());
        }
        // A loaded schedule book is serialized. Otherwise SCD.ARK is copied from the source
        // folder, unless that folder is the slot itself (compared ignoring case), where the file
        // is already in place.
        string lsSchedules = Path.Combine(lsVfs, ScheduleFileName);
        if (lOWorld.Schedules != null) {
          File.WriteAllBytes(Path.Combine(psSlotPath, ScheduleFileName), lOWorld.Schedules.ToBytes());
        }
        else if (File.Exists(lsSchedules) && !string.Equals(Path.GetFullPath(lsVfs),
            Path.GetFullPath(psSlotPath), StringComparison.OrdinalIgnoreCase)) {
          File.Copy(lsSchedules, Path.Combine(psSlotPath, ScheduleFileName), true);
        }
        File.WriteAllBytes(Path.Combine(psSlotPath, "DESC"), UWSavegameStore.EncodeDescription(psDescription));
        // After success the session continues on the written bytes, with the slot as its savegame
        // folder; any exception is returned as its message instead.
        lOWorld.RawLevelData = lyLevels;
        lOWorld.SavegamePath = psSlotPath;
        return null;
      }
      catch (Exception lOEx) {
        return lOEx.Message;
      }
    }

    // The flags of the first present block in the range, masked to bits 1 and 4; 5 when
    // none is present.
    private static int fTemplateFlags(UWArk pOArk, int piFirstBlock, int piCount) {
      // The loop stops at BlockCount, so a range past the ark's end falls back to 5. Example:
      // flags 7 give 7 & 5 = 5, and flags 2 give 0.
      for (int lBlock = piFirstBlock; lBlock < piFirstBlock + piCount && lBlock < pOArk.BlockCount; lBlock++) {
        if (pOArk.IsPresent(lBlock)) return pOArk.FlagsOf(lBlock) & 5;
      }
      return 5;
    }
    /// <summary>
    /// The overlay maps each object to its record index from the level's build, or to -1 when the
    /// object has none. At most 0x180 bytes are copied to OverlayOffset, so a longer overlay is cut
    /// off. Then TimerCount 16-bit values are written from TimerOffset, with 0 for each timer the
    /// level lacks.
    /// </summary>
    private static void fWriteOverlaysAndTimers(byte[] pyBlock, UWLevel pOLevel, Dictionary<UWObject, int> pOIndices,
        UWLevArkFile pOFile) {
      if (pOLevel.Animations != null && pOLevel.Animations.IsLoaded) {
        byte[] lyOverlay = pOLevel.Animations.Serialize(delegate(UWObject pOObject) {
          int lIndex;
          return pOIndices != null && pOIndices.TryGetValue(pOObject, out lIndex) ? lIndex : -1;
        });
        Array.Copy(lyOverlay, 0, pyBlock, pOFile.OverlayOffset, Math.Min(lyOverlay.Length, 0x180));
      }
      for (int lTimer = 0; lTimer < pOFile.TimerCount; lTimer++) {
        UWBinary.Write16(pyBlock, pOFile.TimerOffset + 2 * lTimer,
          lTimer < pOLevel.Timers.Count ? pOLevel.Timers[lTimer] : 0);
      }
    }
    // A block outside the ark reads as empty
    private static byte[] fArkBlock(UWArk pOArk, int piBlock) {
      // A negative or too-large block number gives an empty array instead of a read.
      if (piBlock < 0 || piBlock >= pOArk.BlockCount) return new byte[0];
      return pOArk.ReadBlock(piBlock);
    }
    // The next block start after piOffset, or the end of the raw data if nothing follows
    private static int fGetBlockEnd(UWSessionWorld pOWorld, uint piOffset) {
      // Example: offsets {2, 100, 300} in a 500-byte file give the block at 100 an end of 300, and
      // the block at 300 an end of 500. Zero offsets never count as a following block.
      int lEnd = pOWorld.RawLevelData.Length;
      foreach (uint llOffset in pOWorld.BlockOffsets) {
        if (llOffset > piOffset && llOffset < lEnd) lEnd = (int) llOffset;
      }
      return lEnd;
    }

    /// <summary>
    /// Rebuilds LEV.ARK from the in-memory levels (UWLevelWriter.BuildBlock) into the
    /// target folder, the savegame's own folder by default, keeping the original once as
    /// LEV.ARK.bak. pyPlayerSlot is spliced into the block of level piPlayerLevel. The
    /// block offsets are re-read from the written file.
    /// Returns true when the file was written.
    /// </summary>
    public static bool SaveWorld(UWGameSession pOSession, string psTargetFolder = null,
        byte[] pyPlayerSlot = null, int piPlayerLevel = -1) {
      UWSessionWorld pOWorld = pOSession != null ? pOSession.World : null;
      if (pOWorld == null || pOWorld.RawLevelData == null || pOWorld.BlockOffsets == null) return false;
      byte[] lyRaw = pOWorld.RawLevelData;
      List<uint> lOOffsets = pOWorld.BlockOffsets;
      List<UWLevel> lOLevels = pOWorld.Levels;
      // A data session needs an explicit target, and the target must already hold LEV.ARK. The
      // .bak copy is made only once, so it keeps the first version.
      if (!pOWorld.IsSavegame && string.IsNullOrEmpty(psTargetFolder)) return false;
      string lsPath = Path.Combine(
        string.IsNullOrEmpty(psTargetFolder) ? pOWorld.SavegamePath : psTargetFolder, "LEV.ARK");
      if (!File.Exists(lsPath)) return false;
      string lsPristine = lsPath + ".bak";
      if (!File.Exists(lsPristine)) {
        File.Copy(lsPath, lsPristine);
      }

      int liBlocks = lOOffsets.Count;
      UWLevArkFile liFile = pOSession.Game.LevArk;
      byte[][] llyBlocks = new byte[liBlocks][];
      Dictionary<UWObject, int>[] llaIndices = new Dictionary<UWObject, int>[liFile.LevelCount];
      UWLevelWriter.Warnings.Clear();
      for (int lIndex = 0; lIndex < liBlocks; lIndex++) {
        // A block is rebuilt only when it is the map block of a loaded level, has a nonzero
        // offset, and its whole BlockSize fits in the raw data. Every other block falls through to
        // the branches below.
        int liLevel = liFile.MapLevelOf(lIndex);
        if (lOLevels != null && liLevel >= 0 && liLevel < lOLevels.Count
            && lOOffsets[lIndex] != 0 && lOOffsets[lIndex] + liFile.BlockSize <= lyRaw.Length) {
          // The level's current records overlaid on its own untouched block
          byte[] lyBlock = new byte[liFile.BlockSize];
          Array.Copy(lyRaw, (int) lOOffsets[lIndex], lyBlock, 0, liFile.BlockSize);
          llyBlocks[lIndex] = UWLevelWriter.BuildBlock(lOLevels[liLevel], lyBlock);
          // The indices are kept per level. The animation branch looks them up later, so it
          // depends on a level's map block coming earlier in index order; otherwise laIndices is
          // null and every object maps to -1.
          llaIndices[liLevel] = UWLevelWriter.LastIndices;
          // The player's own level carries the player slot
          if (liLevel == piPlayerLevel && pyPlayerSlot != null && pyPlayerSlot.Length == 0x1B) {
            Array.Copy(pyPlayerSlot, 0, llyBlocks[lIndex], 0x401B, pyPlayerSlot.Length);
          }
        }
        else {
          // A level's animation overlay is indexed by the record indices its build handed out
          int liAnim = liFile.AnimationLevelOf(lIndex);
          if (liAnim >= 0 && lOLevels != null && liAnim < lOLevels.Count
              && lOLevels[liAnim].Animations != null && lOLevels[liAnim].Animations.IsLoaded) {
            Dictionary<UWObject, int> laIndices = llaIndices[liAnim];
            llyBlocks[lIndex] = lOLevels[liAnim].Animations.Serialize(delegate(UWObject pOObject) {
              int lValue;
              return laIndices != null && laIndices.TryGetValue(pOObject, out lValue) ? lValue : -1;
            });
            continue;
          }
          int liNote = liFile.MapNoteLevelOf(lIndex);
          if (liNote >= 0) {
            // For a level with no notes BuildMapNoteBlock returns null, so the block is left out
            // and its offset stays 0.
            llyBlocks[lIndex] = BuildMapNoteBlock(pOWorld.GetMapNotes(liNote));
            continue;
          }
          int liAuto = liFile.AutomapLevelOf(lIndex);
          if (liAuto >= 0 && lOLevels != null && liAuto < lOLevels.Count
              && lOLevels[liAuto].AutomapTiles != null) {
            llyBlocks[lIndex] = (byte[]) lOLevels[liAuto].AutomapTiles.Clone();
            continue;
          }
          // Templates and non-map blocks are copied as they stand
          uint llOriginal = lOOffsets[lIndex];
          if (llOriginal != 0) {
            // A block's length runs to the next higher original offset. A block whose offset is
            // zero, or whose length comes out zero, stays null.
            int liBlockLength = fGetBlockEnd(pOWorld, llOriginal) - (int) llOriginal;
            if (liBlockLength > 0) {
              llyBlocks[lIndex] = new byte[liBlockLength];
              Array.Copy(lyRaw, (int) llOriginal, llyBlocks[lIndex], 0, liBlockLength);
            }
          }
        }
      }

      // New file: the same 2+4*n index, then the blocks back to back
      int liHeader = 2 + liBlocks * 4;
      int liTotal = liHeader;
      foreach (byte[] lyBlock in llyBlocks) {
        if (lyBlock != null) liTotal += lyBlock.Length;
      }
      byte[] lyOut = new byte[liTotal];
      // The block count is little-endian 16-bit, and each offset below is little-endian 32-bit.
      lyOut[0] = (byte) (liBlocks & 0xFF);
      lyOut[1] = (byte) (liBlocks >> 8 & 0xFF);
      int liPos = liHeader;
      // Blocks are written in their original file order; blocks without an offset go last
      List<int> llWriteOrder = new List<int>();
      for (int lWrite = 0; lWrite < liBlocks; lWrite++) {
        if (llyBlocks[lWrite] != null) llWriteOrder.Add(lWrite);
      }
      // Sorting by the old offset keeps the original file order. Blocks that had offset 0 but now
      // carry data, such as a new note block, go last in index order. Unwritten blocks keep zero
      // offsets from the new array.
      llWriteOrder.Sort(delegate(int pLeft, int pRight) {
        uint llLeft = lOOffsets[pLeft], llRight = lOOffsets[pRight];
        if (llLeft == 0 && llRight == 0) return pLeft.CompareTo(pRight);
        if (llLeft == 0) return 1;
        if (llRight == 0) return -1;
        return llLeft.CompareTo(llRight);
      });
      foreach (int lIndex in llWriteOrder) {
        int liRecord = 2 + lIndex * 4;
        lyOut[liRecord] = (byte) (liPos & 0xFF);
        lyOut[liRecord + 1] = (byte) (liPos >> 8 & 0xFF);
        lyOut[liRecord + 2] = (byte) (liPos >> 16 & 0xFF);
        lyOut[liRecord + 3] = (byte) (liPos >> 24 & 0xFF);
        Array.Copy(llyBlocks[lIndex], 0, lyOut, liPos, llyBlocks[lIndex].Length);
        liPos += llyBlocks[lIndex].Length;
      }

      File.WriteAllBytes(lsPath, lyOut);
      // The session continues on what was just written
      pOWorld.RawLevelData = lyOut;
      // The offsets are re-read into the same list object the world holds, so they match
      // RawLevelData for the next save.
      lOOffsets.Clear();
      for (int lIndex = 0; lIndex < liBlocks; lIndex++) {
        lOOffsets.Add(UWBinary.Read32(lyOut, 2 + lIndex * 4));
      }
      return true;
    }

    // The map-note block: per note the 50-byte text, then X and Y as LE16, 54 bytes each.
    // A TextField that still holds the note's exact text is copied as it stands.
    public static byte[] BuildMapNoteBlock(List<UWLevel.MapNote> pONotes) {
      // A null or empty list gives null rather than a zero-length block.
      if (pONotes == null || pONotes.Count == 0) return null;
      byte[] lyBlock = new byte[pONotes.Count * 0x36];
      for (int lIndex = 0; lIndex < pONotes.Count; lIndex++) {
        int liBase = lIndex * 0x36;
        string lsText = pONotes[lIndex].Text ?? string.Empty;
        // Reusing TextField keeps whatever bytes follow the terminator in the stored field.
        if (fFieldHolds(pONotes[lIndex].TextField, lsText, 0x32)) {
          Array.Copy(pONotes[lIndex].TextField, 0, lyBlock, liBase, 0x32);
        }
        else {
          // At most 49 characters are written, so byte 49 stays zero and ends the text. Each char
          // keeps only its low 8 bits. Example: "Door" at X=300 gives 'D','o','o','r', then zeros,
          // then 0x2C, 0x01 at bytes 50 and 51.
          for (int lChar = 0; lChar < lsText.Length && lChar < 0x31; lChar++) {
            lyBlock[liBase + lChar] = (byte) lsText[lChar];
          }
        }
        lyBlock[liBase + 50] = (byte) (pONotes[lIndex].X & 0xFF);
        lyBlock[liBase + 51] = (byte) (pONotes[lIndex].X >> 8 & 0xFF);
        lyBlock[liBase + 52] = (byte) (pONotes[lIndex].Y & 0xFF);
        lyBlock[liBase + 53] = (byte) (pONotes[lIndex].Y >> 8 & 0xFF);
      }
      return lyBlock;
    }

    // A TextField holds the text when it has the field's exact size and starts with the
    // text followed by a zero byte
    private static bool fFieldHolds(byte[] pyField, string psText, int piTextSize) {
      // Example: the text "ab" with a 50-byte field starting 'a','b',0 gives true. A text of 50 or
      // more characters always gives false.
      if (pyField == null || pyField.Length != piTextSize || psText.Length >= piTextSize) return false;
      for (int lChar = 0; lChar < psText.Length; lChar++) {
        if (pyField[lChar] != (byte) psText[lChar]) return false;
      }
      return pyField[psText.Length] == 0;
    }

    /// <summary>
    /// Returns null on success, or otherwise the message of the first failing step. Files written
    /// by earlier steps stay in the slot.
    /// </summary>
    public static string Save(UWGameSession pOSession, string psSlotPath,
        UWSavegameStore.Snapshot pOSnapshot, string psDescription) {
      if (pOSession == null || pOSession.Data == null) return "No level loaded.";
      UWSessionWorld pOWorld = pOSession.World;
      UWPlayerData pOPlayer = pOSession.Player;
      // A savegame is saved from its own folder; a data session only with a new character
      bool pbFromData = !pOWorld.IsSavegame;
      if (pbFromData) {
        if (pOPlayer == null || !pOPlayer.IsNewCharacter) {
          return "Saving only works from a loaded savegame or with a newly created character.";
        }
      }
      if (string.IsNullOrEmpty(psSlotPath)) return "No savegame folder found.";

      try {
        Directory.CreateDirectory(psSlotPath);
        // A fresh slot gets the data folder's LEV.ARK and the new character's PLAYER.DAT. A
        // savegame's base files are copied instead, unless the slot is its own folder.
        if (pbFromData) fPrepareNewGame(pOSession, psSlotPath);
        else fCopyBase(pOWorld.SavegamePath, psSlotPath);
      }
      catch (Exception lOEx) {
        return "Could not prepare the slot: " + lOEx.Message;
      }

      // The map of the snapshot's level goes to WritePosition; an index out of range passes null.
      UWLevel lOMap = pOSnapshot.LevelIndex >= 0 && pOWorld.Levels != null
        && pOSnapshot.LevelIndex < pOWorld.Levels.Count ? pOWorld.Levels[pOSnapshot.LevelIndex] : null;
      string lsWrite = UWPlayerData.WritePosition(psSlotPath, pOSnapshot.LevelIndex + 1,
        pOSnapshot.PositionX, pOSnapshot.PositionY, pOSnapshot.PositionZ, pOSnapshot.Heading,
        pOSnapshot.State, lOMap != null ? lOMap.Masterlist : null,
        pOPlayer != null ? pOPlayer.InventoryRecords : null);
      if (lsWrite != null) return lsWrite;
      // The slot's LEV.ARK, just placed there, is rebuilt with the player slot read back from the
      // slot's own files.
      if (!SaveWorld(pOSession, psSlotPath, UWPlayerData.GetLevelPlayerSlot(psSlotPath),
        pOSnapshot.LevelIndex)) {
        return "Character saved, but not the map.";
      }
      // The conversation memory (BGLOBALS.DAT)
      if (pOSession.ConversationMemory != null && pOSession.ConversationMemory.IsLoaded) {
        try {
          File.WriteAllBytes(Path.Combine(psSlotPath, "BGLOBALS.DAT"), pOSession.ConversationMemory.Serialize());
        }
        catch (Exception lOEx) {
          return "Conversation memory not written: " + lOEx.Message;
        }
      }
      try {
        File.WriteAllBytes(Path.Combine(psSlotPath, "DESC"), UWSavegameStore.EncodeDescription(psDescription));
      }
      catch (Exception lOEx) {
        return "Name not written: " + lOEx.Message;
      }
      // The new slot becomes what this session edits from here on
      if (pbFromData) AdoptSavegame(pOSession, psSlotPath);
      return null;
    }

    public static void AdoptSavegame(UWGameSession pOSession, string psSavegamePath) {
      // A missing folder leaves the session unchanged.
      if (pOSession == null || string.IsNullOrEmpty(psSavegamePath) || !Directory.Exists(psSavegamePath)) return;
      pOSession.World.SavegamePath = psSavegamePath;
    }

    private static readonly string[] msBaseFiles = {"PLAYER.DAT", "LEV.ARK", "BGLOBALS.DAT"};
    // Existing base files in the target are kept once as .bak, never overwritten
    private static void fPrepareNewGame(UWGameSession pOSession, string psTarget) {
      foreach (string lsFile in msBaseFiles) {
        string lsPath = Path.Combine(psTarget, lsFile);
        // LEV.ARK is then overwritten from the data folder, and PLAYER.DAT is written encrypted
        // from PlainBytes with a key derived from those same bytes. BGLOBALS.DAT is only backed up
        // here.
        if (File.Exists(lsPath) && !File.Exists(lsPath + ".bak")) File.Copy(lsPath, lsPath + ".bak");
      }
      File.Copy(Path.Combine(pOSession.Data.DataPath, "LEV.ARK"), Path.Combine(psTarget, "LEV.ARK"), true);
      File.WriteAllBytes(Path.Combine(psTarget, PlayerFileName),
        UWPlayerData.Encrypt(pOSession.Player.PlainBytes, UWPlayerData.KeyFor(pOSession.Player.PlainBytes)));
    }
    // A new save from a savegame, never a copy over itself
    private static void fCopyBase(string psSource, string psTarget) {
      // The comparison ignores trailing separators and case. Source files that are missing are
      // skipped.
      if (string.Equals(Path.GetFullPath(psSource).TrimEnd('\\', '/'),
          Path.GetFullPath(psTarget).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)) return;
      foreach (string lsFile in msBaseFiles) {
        string lsFrom = Path.Combine(psSource, lsFile);
        if (!File.Exists(lsFrom)) continue;
        string lsTo = Path.Combine(psTarget, lsFile);
        if (File.Exists(lsTo) && !File.Exists(lsTo + ".bak")) File.Copy(lsTo, lsTo + ".bak");
        File.Copy(lsFrom, lsTo, true);
      }
    }
  }

  /// <summary>
  /// The save screen's name editing. Begin seeds the field with the slot's name and marks
  /// it fresh; the first typed character of a fresh field replaces its content.
  /// </summary>
  public sealed class UWSaveNameLine {
    public UWSaveNameLine(int piMaxLength, bool pbRefusesBackslash) {
      MaxLength = piMaxLength;
      RefusesBackslash = pbRefusesBackslash;
    }

    public string Text { get; private set; } = string.Empty;
    public int MaxLength { get; }
    public bool RefusesBackslash { get; }

    public void Begin(string psSlotName) {
      string lsSaved = psSlotName ?? string.Empty;
      // A seeded name longer than MaxLength is cut to MaxLength.
      Text = lsSaved.Length > MaxLength ? lsSaved.Substring(0, MaxLength) : lsSaved;
      IsFresh = true;
    }

    public bool IsFresh { get; private set; }

    // One key press: false for a refused character or a full field
    public bool Type(char pcChar) {
      // A refused backslash returns before the fresh check, so the seeded name survives it.
      if (RefusesBackslash && pcChar == '\\') return false;
      if (IsFresh) {
        Text = string.Empty;
        IsFresh = false;
      }
      // Example: with MaxLength 3 and Text "abc", the call returns false and the text stays.
      if (Text.Length >= MaxLength) return false;
      Text += pcChar.ToString();
      return true;
    }

    public void Backspace() {
      // Clearing freshness lets a backspace edit the seeded name instead of replacing it on the
      // next key.
      IsFresh = false;
      if (Text.Length > 0) Text = Text.Substring(0, Text.Length - 1);
    }
  }
}
