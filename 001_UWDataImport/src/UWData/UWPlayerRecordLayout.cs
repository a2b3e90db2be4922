/*
 * Holds byte offsets of player fields in a record and writes the name and the packed position
 * words of the player object into byte buffers. WriteName copies at most piMaxLength characters,
 * putting '_' for any that UWTextLine rejects, and leaves bytes past the copied text untouched.
 * WritePlayerObjectPlace packs height, heading and position into two 16-bit words at fixed offsets
 * from the object start.
 */
namespace UWDataImport.UWData;
using System;

public static class UWPlayerRecordLayout
{
    public const int Name = 0;
    public const int Strength = 30;
    public const int Dexterity = 31;
    public const int Intelligence = 32;
    public const int Skills = 33;
    public const int Vitality = 53;
    public const int MaxVitality = 54;
    public const int Mana = 55;
    public const int MaxMana = 56;
    public const int CharacterLevel = 61;
    public const int ActiveSpells = 62;
    public const int RuneBag = 68;
    public const int Shelf = 71;
    public const int Weight = 74;
    public const int MaxWeight = 76;
    public const int Experience = 78;
    public const int SkillPoints = 82;
    public const int PositionX = 84;
    public const int PositionY = 86;
    public const int ZPosition = 88;
    public const int Heading = 90;
    public const int Level = 92;
    public const int PlayerObjectPlace = 2;
    public const int PlayerObjectTile = 22;

    public static void WriteName(
        byte[] pyRecord,
        string psName,
        int piMaxLength)
    {
        string lsName = psName ?? string.Empty;
        for (
            int liIndex = 0;
            liIndex < piMaxLength && liIndex < lsName.Length;
            liIndex++)
        {
            char lcCharacter = lsName[liIndex];
            pyRecord[liIndex] = (byte)(
                UWTextLine.IsStorable(lcCharacter) ? lcCharacter : '_');
        }
    }

    /// <summary>
    /// The position fields of the player object: height (clipped to 127),
    /// direction and the fine x and y in the first word, the tile x and y in
    /// the second word with its low four bits kept.
    /// </summary>
    public static void WritePlayerObjectPlace(
        byte[] pyBuffer,
        int piObject,
        int piPositionX,
        int piPositionY,
        int piZPosition,
        int piHeading)
    {
        // Height is the 16-bit z divided by 8; z 0x0400 gives 128, clipped to 127, filling bits 0
        // to 6.
        int liLevel = Math.Max(0, Math.Min(127, (piZPosition & 0xffff) >> 3));
        int liDirection = (piHeading & 0xffff) >> 13 & 7;
        // Bits 5 to 7 of each coordinate are the fine place within a tile, 0 to 7; x 0x0A60 gives
        // 3, and its high byte 0x0A is tile 10 in the second word.
        int liMapX = (piPositionX & 0xff) >> 5;
        int liMapY = (piPositionY & 0xff) >> 5;
        UWBinary.Write16(
            pyBuffer,
            piObject + PlayerObjectPlace,
            liLevel | (liDirection << 7) | (liMapY << 10) | (liMapX << 13));
        // The tile word is read first so its low four bits survive; bits 4 to 9 take the tile y
        // and bits 10 to 15 the tile x, each cut to six bits.
        int liTile = UWBinary.Read16OrZero(pyBuffer, piObject + PlayerObjectTile);
        UWBinary.Write16(
            pyBuffer,
            piObject + PlayerObjectTile,
            (liTile & 0xf) | (((piPositionY >> 8) & 0x3f) << 4) | (((piPositionX >> 8) & 0x3f) << 10));
    }
}
