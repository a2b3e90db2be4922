using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
   // Where something re-enters the world when it comes out of a container or off an attack.
   //
   // Porting the ring search makes the mod better than the original: inside that box a creature can
   // fail to find anywhere to arrive and is dropped by the spoon (int_01ee62) — because it only
   // examines the eight cells one step away — while this keeps widening. The surveyed vanilla path is
   // untouched; this is only what the mod's own drops and ejections do.
   public static class UWArrivalRules
   {
      public const int BoxReachBelow = 4;       // uw_blk_upper - uw_blk_off (the `Nu` CGRAM)
      public const int BoxSpan = 9;             // uw_blk_size - 1
      public const int BoxLowest = 1;           // arrivals never land on column 0
      public const int BoxHighestStart = 58;    // 0x3A, 62-4: the starting corner stays reachable
      public const int BoxHighestEnd = 62;      // 0x3E
      public const int RingLimit = 20;          // the table the vanilla search's leap rides across
      public const int TestFineEighth = 3;      // fun_01ae01's `fi_0f_index + 3`
      public const int SlopeLift = 4;           // {w/e n/s}:8 — half a tile over a ramp
      public const int FitStep = 8;             // is_usecode.c:498
      public const int NoSearchCoordinate = 63; // the search's would-have-been coordinate

      // `pfClear` is handed every examined cell before it is tested, so a surrounding tile can be
      // poked open and asked about (int_01ee62, int_0220c6). Null where there is no world to poke,
      // which makes that half a no-op.
      public static bool FindGoodXAndY(int piX, int piY, Func<int, int, UWTile.TileTypeEnum> pfType, Func<int, int, bool> pfFits, Action<int, int> pfClear, out int piFoundX, out int piFoundY)
      {
         // The out values start as the start square, so every false return, including the
         // null-callback one, leaves the caller's own square in them.
         piFoundX = piX;
         piFoundY = piY;
         if (pfType == null || pfFits == null)
            return false;
         // The box reaches four cells below the start and nine past its own corner, clamped into
         // 1..62. A start of 30 gives 26..35, a start of 2 gives 1..10, and a start of 61 gives
         // 57..62.
         int lBoxX = Math.Min(Math.Max(BoxLowest, piX - BoxReachBelow), BoxHighestStart);
         int lBoxY = Math.Min(Math.Max(BoxLowest, piY - BoxReachBelow), BoxHighestStart);
         int lBoxEndX = Math.Min(lBoxX + BoxSpan, BoxHighestEnd);
         int lBoxEndY = Math.Min(lBoxY + BoxSpan, BoxHighestEnd);

         // A key puts x eight bits above y's low byte, so (30, 5) becomes 7685. The start is
         // marked visited so that no neighbour can queue it again.
         HashSet<int> lVisited = new HashSet<int> { fKey(piX, piY) };
         // The start cell is tested even when it lies outside the box; only the cells queued from
         // it are box-checked.
         List<int> lCurrent = new List<int> { fKey(piX, piY) };
         // Each pass is one ring, so a nearer cell always wins over a farther one. The loop ends
         // because each cell enters the visited set once and the box holds at most 100 cells.
         while (lCurrent.Count > 0)
         {
            List<int> lNext = new List<int>();
            foreach (int lKey in lCurrent)
            {
               int lX = lKey >> 8;
               int lY = lKey & 0xFF;
               // Clearing comes before the fit test so the test sees the tile as it stands after
               // being opened.
               pfClear?.Invoke(lX, lY);
               // The first fitting cell in queue order wins. Each cell queues its neighbours as
               // x-1, y-1, x+1, y+1.
               if (pfFits(lX, lY))
               {
                  piFoundX = lX;
                  piFoundY = lY;
                  return true;
               }
               // vanilla refuses to go there - and refuses diagonals adjacent to them
               switch (pfType(lX, lY))
               {
                  // A diagonal tile spreads only to its two open sides; the other two are never
                  // queued from it.
                  case UWTile.TileTypeEnum.diagonal_se:
                     fVisit(lX + 1, lY, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     fVisit(lX, lY - 1, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     break;
                  case UWTile.TileTypeEnum.diagonal_sw:
                     fVisit(lX - 1, lY, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     fVisit(lX, lY - 1, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     break;
                  case UWTile.TileTypeEnum.diagonal_ne:
                     fVisit(lX + 1, lY, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     fVisit(lX, lY + 1, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     break;
                  case UWTile.TileTypeEnum.diagonal_nw:
                     fVisit(lX - 1, lY, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     fVisit(lX, lY + 1, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     break;
                  // A solid cell is still offered to pfFits above, but nothing is queued past it.
                  case UWTile.TileTypeEnum.solid:
                     // dead ends, and the vanilla limit
                     break;
                  default:
                     fVisit(lX - 1, lY, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     fVisit(lX, lY - 1, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     fVisit(lX + 1, lY, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     fVisit(lX, lY + 1, lNext, lVisited, lBoxX, lBoxEndX, lBoxY, lBoxEndY);
                     break;
               }
            }
            lCurrent = lNext;
         }
         // The vanilla search gives up here and lands the object at 63x63, off the map; this one
         // reports that nothing was found and leaves the start square in the out values.
         return false;
      }

      // fun_01ae01's `tile_type` reading. Only a floor or a slope carries an arriving body, and a
      // floor's own unadjusted height is its surface; `FloorHeight` is that nibble scaled by 8.
      public static int GetTestZ(UWTile pOTile)
      {
         // A missing tile reads as height 0.
         if (pOTile == null)
            return 0;
         // The height loses its low four bits and is then scaled by 8: a FloorHeight of 48 gives
         // 3, then 24.
         int lSurface = (pOTile.FloorHeight >> 4) << 3;
         // Every tile type ordered before slope_n takes the bare surface. slope_n and everything
         // after it add SlopeLift, so 24 becomes 28.
         return pOTile.TileType < UWTile.TileTypeEnum.slope_n ? lSurface : lSurface + SlopeLift;
      }

      // fun_0f_20fc for the effect's one in-tree caller, uw_effect.c:243. Item 127 with the creature
      // bit is the adventurer body int_01ee62 plants on the trigger square; subject 1 — not the id's
      // own ordinal — is the mover that body was built for.
      public static bool AdventurerFits(UWMotionCore pOCore, UWTile pOTile, int piTileX, int piTileY)
      {
         // Solid tiles are refused before the mover is built, so the core's mover is left as it
         // was.
         if (pOCore == null || pOTile == null || pOTile.TileType == UWTile.TileTypeEnum.solid)
            return false;
         int lZ = GetTestZ(pOTile);
         // This replaces whatever mover the core already held, and the adventurer body stays there
         // after the call.
         pOCore.Mover = new UWMotionBody
         {
            Index = 1,
            ItemId = 127,
            XPos = UWArrivalRules.TestFineEighth,
            YPos = UWArrivalRules.TestFineEighth,
            ZPos = lZ,
            IsMobile = true,
            IsCreature = true
         };
         // Fine coordinates are eight per tile plus the same three-eighths offset as the body:
         // tile 10 becomes 83.
         return pOCore.CheckIfItemFitsInTile(127, 1, (piTileX << 3) + UWArrivalRules.TestFineEighth, (piTileY << 3) + UWArrivalRules.TestFineEighth, lZ, false, FitStep, out _, out _);
      }

      // fun_068e_04df: a creature is always cleared, and anything else needs its common-object row
      // to say how tall it is — no row, no certainty.
      public static bool IsClearedForArrival(UWObject pOObject, UWCommonObjectProperties pOProperties)
      {
         if (pOObject == null)
            return false;
         if (pOObject is UWNpc)
            return true;
         // A missing row and a row with zero height both count as not cleared.
         return pOProperties != null && pOProperties.TryGet(pOObject.ID, out UWCommonObjectProperties.Entry lEntry) && lEntry.Height != 0;
      }

      private static int fKey(int piX, int piY)
         => (piX << 8) | (piY & 0xFF);

      private static void fVisit(int piX, int piY, List<int> pONext, HashSet<int> pOVisited, int piXMin, int piXMax, int piYMin, int piYMax)
      {
         // int_01f098's MAX_SQR_QUE_SIZE: a cell cannot be queued twice, and a ring holds at most RingLimit
         if (pONext.Count >= UWArrivalRules.RingLimit)
            return;
         if (piX < piXMin || piX > piXMax || piY < piYMin || piY > piYMax)
            return;
         // Add fails on a cell already seen, which keeps each cell to one ring.
         if (!pOVisited.Add(fKey(piX, piY)))
            return;
         pONext.Add(fKey(piX, piY));
      }
   }
}
