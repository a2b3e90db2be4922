/*
 * Holds the UW2 schedule file as its ark plus up to 16 parsed schedule blocks. Of loads it once
 * per session and caches it on the world, and ToBytes writes back only the blocks that changed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData {
  public sealed class UWScheduleBookUw2 {
    public const int MigrationLimit = 16;

    public bool IsRunning { get; set; }

    // The schedule file's ark; changed blocks are written back into it by ToBytes.
    public UWArk Ark {
      get; private set;
    }

    /// <summary>
    /// Returns null outside UW2 or without a session. The cached book is returned when present;
    /// otherwise the savegame's SCD.ARK is preferred, with the data folder's as a fallback.
    /// </summary>
    public static UWScheduleBookUw2 Of(UWGameSession pOSession) {
      if (pOSession == null || pOSession.World == null || pOSession.Data == null ||
          pOSession.Game.Game != UWGame.Uw2) return null;
      if (pOSession.World.Schedules != null) return pOSession.World.Schedules;
      string lsVfs = pOSession.World.IsSavegame ? pOSession.World.SavegamePath : pOSession.Data.DataPath;
      string lsPath = Path.Combine(lsVfs, "SCD.ARK");
      if (!File.Exists(lsPath)) lsPath = Path.Combine(pOSession.Data.DataPath, "SCD.ARK");
      if (!File.Exists(lsPath)) return null;
      pOSession.World.Schedules = Read(UWArk.Read(lsPath, UWArk.LayoutEnum.Uw2));
      return pOSession.World.Schedules;
    }

    public static UWScheduleBookUw2 Read(UWArk pOArk) {
      if (pOArk == null) return null;
      UWScheduleBookUw2 lOBook = new UWScheduleBookUw2 { Ark = pOArk };
      // Only the first 16 blocks are parsed; later ones stay untouched in the ark, and entries
      // past BlockCount stay null.
      for (int lBlock = 0; lBlock < MigrationLimit && lBlock < pOArk.BlockCount; lBlock++) {
        lOBook.Blocks[lBlock] = UWScheduleUw2.Read(pOArk.ReadBlock(lBlock));
      }
      return lOBook;
    }

    public byte[] ToBytes() {
      for (int lBlock = 0; lBlock < Blocks.Length; lBlock++) {
        UWScheduleUw2 lOMigrations = Blocks[lBlock];
        // Each block's serialized form is compared with the stored one, so unchanged blocks are
        // not rewritten; BlockNumber is set before the write.
        if (lOMigrations != null && !fSame(lOMigrations.ToBytes(), Ark.ReadBlock(lBlock))) {
          lOMigrations.BlockNumber = lBlock;
          Ark.WriteBlock(lBlock, lOMigrations.ToBytes(), 0);
        }
      }
      return Ark.ToBytes();
    }

    public static UWScheduleUw2.Row Copy(UWScheduleUw2.Row pORow) {
      UWScheduleUw2.Row lORow = new UWScheduleUw2.Row {
        Time = pORow.Time, Level = pORow.Level, Once = pORow.Once, Event = pORow.Event
      };
      // The 11 parameter entries are copied into the new row's own array.
      Array.Copy(pORow.Parameters, lORow.Parameters, 11);
      return lORow;
    }

    private static bool fSame(byte[] pyA, byte[] pyB) {
      // A null input or a length mismatch counts as different.
      if (pyA == null || pyB == null || pyA.Length != pyB.Length) return false;
      for (int lIndex = 0; lIndex < pyA.Length; lIndex++) if (pyA[lIndex] != pyB[lIndex]) return false;
      return true;
    }
    public readonly UWScheduleUw2[] Blocks = new UWScheduleUw2[MigrationLimit];
    public readonly List<UWScheduleUw2.Row> Migrations = new List<UWScheduleUw2.Row>();
  }
}
