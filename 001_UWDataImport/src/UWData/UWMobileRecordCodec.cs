using System;

namespace UWDataImport.UWData
{
  // The byte layout of one mobile record, as read and written here:
  //
  //      0 hit points
  //      1 heading byte
  //      2 bits 0-3 the action phase, bits 4-6 the contact index, bit 7 kept as read
  //      3 fine x (16 bits)
  //      5 fine y (16 bits)
  //      7 fine z (16 bits)
  //     10 owner
  //     11 bits 0-6 speed, bit 7 gravity
  //     12 bits 0-2 the period, bits 3-7 the vertical speed field
  //     13 bit 7 collided with another mobile, the rest kept as read
  //     14 16-bit word: bits 0-3 kept as read, bits 4-9 the tile's Y, bits 10-15 the tile's X
  //     16 bits 0-4 the fine heading, the rest kept as read
  //     18 bits 0-2 the static heading, the rest kept as read
  public static class UWMobileRecordCodec
  {
    /// <summary>
    /// Read never looks at byte 14; the tile comes from the caller's piTileX and piTileY instead.
    /// Bytes 9 and 17, and any past 18, are never read or written.
    /// </summary>
    public const int OwnerByte = 10;
    public const int CollidedBit = 0x80;
    public const int StaticHeadingMask = 0x07;

    public static UWMobileRecord Read(UWObject pOObject, byte[] pyRaw, int piTileX, int piTileY)
    {
      // The tile and in-tile position are set from the object and the arguments before the raw
      // bytes are checked, so even an unreadable record has them. Each is masked to its range:
      // tiles 0-63, X and Y 0-7, Z 0-127.
      UWMobileRecord o = new UWMobileRecord
      {
        Object = pOObject,
        TileX = piTileX & 63,
        TileY = piTileY & 63,
        XPos = pOObject.XPos & 7,
        YPos = pOObject.YPos & 7,
        ZPos = pOObject.ZPos & 127,
        Octant = pOObject.Heading & 7
      };
      // A null or short buffer leaves every byte-based field at its default.
      if (pyRaw == null || pyRaw.Length < 19) return o;
      o.Hp = pyRaw[0];
      o.HeadingByte = pyRaw[1];
      o.Phase = pyRaw[2] & 15;
      o.ContactIndex = (pyRaw[2] >> 4) & 7;
      o.FineX = UWBinary.ReadU16(pyRaw, 3);
      o.FineY = UWBinary.ReadU16(pyRaw, 5);
      o.FineZ = UWBinary.ReadU16(pyRaw, 7);
      o.Owner = pyRaw[OwnerByte];
      o.SpeedByte = pyRaw[11] & 127;
      // CollidedBit is 0x80, so this reads bit 7 of byte 11, the gravity bit.
      o.GravityBit = (pyRaw[11] & CollidedBit) != 0;
      o.Period = pyRaw[12] & 7;
      o.VzField = (pyRaw[12] >> 3) & 31;
      o.CollidedWithMobile = (pyRaw[13] & CollidedBit) != 0;
      o.FineHeadingBits = pyRaw[16] & 31;
      o.StaticHeading = pyRaw[18] & StaticHeadingMask;
      return o;
    }

    // A record with its editable fields applied; every bit the editor does not
    // understand is the one it read. The word at byte 14 keeps its low four bits
    // and takes the tile position from the record.
    public static byte[] Write(UWMobileRecord pORecord, byte[] pyBase)
    {
      // The base is cloned, so the caller's buffer is never changed. A null or short base starts
      // from 19 zero bytes, so every kept-as-read bit comes out as zero.
      byte[] yOut = pyBase != null && pyBase.Length >= 19 ? (byte[])pyBase.Clone() : new byte[19];
      // Hp, HeadingByte and Owner keep only their low 8 bits when cast.
      yOut[0] = (byte)pORecord.Hp;
      yOut[1] = (byte)pORecord.HeadingByte;
      yOut[2] = (byte)((yOut[2] & 128) | ((pORecord.ContactIndex & 7) << 4) | (pORecord.Phase & 15));
      UWBinary.Write16(yOut, 3, pORecord.FineX & 0xFFFF);
      UWBinary.Write16(yOut, 5, pORecord.FineY & 0xFFFF);
      UWBinary.Write16(yOut, 7, pORecord.FineZ & 0xFFFF);
      yOut[10] = (byte)pORecord.Owner;
      yOut[11] = (byte)((pORecord.SpeedByte & 127) | (pORecord.GravityBit ? CollidedBit : 0));
      yOut[12] = (byte)(((pORecord.VzField & 31) << 3) | (pORecord.Period & 7));
      yOut[13] = (byte)((yOut[13] & 0x7F) | (pORecord.CollidedWithMobile ? CollidedBit : 0));
      // With a word of 0x1234, TileY 5 and TileX 9, this gives 0x0004 | 0x0050 | 0x2400 = 0x2454.
      int iW16 = UWBinary.Read16(yOut, 14) & 0x000F;
      iW16 |= ((pORecord.TileY & 63) << 4) | ((pORecord.TileX & 63) << 10);
      UWBinary.Write16(yOut, 14, iW16);
      yOut[16] = (byte)((yOut[16] & 0xE0) | (pORecord.FineHeadingBits & 31));
      yOut[18] = (byte)((yOut[18] & 0xF8) | (pORecord.StaticHeading & StaticHeadingMask));
      return yOut;
    }

    // Where the object sits within its own tile, packed into one word: Z in bits
    // 0-6, the octant in bits 7-9, Y in bits 10-12 and X in bits 13-15.
    public static int PositionWord(UWMobileRecord pORecord)
    {
      // With Z 10, octant 3, Y 2 and X 5, this gives 10 | 384 | 2048 | 40960 = 43402.
      return (pORecord.ZPos & 127)
        | ((pORecord.Octant & 7) << 7)
        | ((pORecord.YPos & 7) << 10)
        | ((pORecord.XPos & 7) << 13);
    }

    // A non-creature NPC object that is both on the active list and in a tile list.
    public static bool IsInFlight(UWObject pOObject, bool pbOnActiveList, bool pbInTileList)
    {
      // An object whose ID is 0 is never in flight.
      return pOObject is UWNpc && pOObject.ID != 0 && !UWObjectIds.IsCreature(pOObject.ID)
        && pbOnActiveList && pbInTileList;
    }
  }
}
