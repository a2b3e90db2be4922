/*
 * Packs and unpacks fixed 8-byte object records made of four 16-bit words, read and written
 * through UWBinary. Read fills a UWObject from all four words except the ID, which ReadId supplies
 * separately. The single-field readers pull one field straight from the buffer without building an
 * object. Write reverses Read, masking every field to its width before shifting it into place.
 */
namespace UWDataImport.UWData {
    public static class UWObjectRecordCodec {
        /// <summary>
        /// Word 0 holds ID bits 0-8, flags 9-12, door direction 13, invisible 14, quantity flag 15.
        /// </summary>
        public const int RecordSize = 8;
        public const int IdMask = 511;
        public const int FlagsShift = 9;
        public const int FlagsMask = 15;
        public const int EnchantedFlag = 8;
        public const int DoorDirectionBit = 8192;
        public const int InvisibleBit = 16384;
        public const int IsQuantityBit = 32768;
        /// <summary>
        /// Word 1 holds Z bits 0-6, heading 7-9, Y 10-12, X 13-15.
        /// </summary>
        public const int ZPosMask = 127;
        public const int HeadingShift = 7;
        public const int HeadingMask = 7;
        public const int YPosShift = 10;
        public const int XPosShift = 13;
        public const int FinePositionMask = 7;
        /// <summary>
        /// Word 2 holds quality in bits 0-5 and link in bits 6-15; word 3 holds owner in bits 0-5
        /// and quantity in bits 6-15.
        /// </summary>
        public const int QualityMask = 63;
        public const int LinkShift = 6;
        public const int LinkMask = 1023;
        public const int OwnerMask = 63;
        public const int QuantityShift = 6;
        public const int QuantityMask = 1023;
        public const int SpecialLinkBit = 512;

        public static int ReadId(byte[] pyData, int piAt) {
            // Example: word 0x8123 yields ID 0x123 (291), flags 0, quantity flag set.
            return UWBinary.Read16(pyData, piAt) & IdMask;
        }

        /// <summary>
        /// Leaves pOObject.ID unchanged, so callers wanting the ID must call ReadId.
        /// </summary>
        public static void Read(byte[] pyData, int piAt, UWObject pOObject) {
            int lWord = UWBinary.Read16(pyData, piAt);
            int lHeading = UWBinary.Read16(pyData, piAt + 2);
            int lQualityLink = UWBinary.Read16(pyData, piAt + 4);
            int lOwnerQuantity = UWBinary.Read16(pyData, piAt + 6);

            pOObject.Flags = (ushort)((lWord >> FlagsShift) & FlagsMask);
            pOObject.DoorDirection = (lWord & DoorDirectionBit) != 0;
            pOObject.IsHidden = (lWord & InvisibleBit) != 0;
            pOObject.HasQuantity = (lWord & IsQuantityBit) != 0;
            pOObject.ZPos = lHeading & ZPosMask;
            pOObject.Heading = (ushort)((lHeading >> HeadingShift) & HeadingMask);
            pOObject.YPos = (ushort)((lHeading >> YPosShift) & FinePositionMask);
            pOObject.XPos = (ushort)((lHeading >> XPosShift) & FinePositionMask);
            pOObject.Quality = (ushort)(lQualityLink & QualityMask);
            pOObject.Link = (ushort)((lQualityLink >> LinkShift) & LinkMask);
            pOObject.Owner = (ushort)(lOwnerQuantity & OwnerMask);
            pOObject.Quantity = (ushort)((lOwnerQuantity >> QuantityShift) & QuantityMask);
        }

        public static int ReadLink(byte[] pyData, int piAt) {
            return (UWBinary.Read16(pyData, piAt + 4) >> LinkShift) & LinkMask;
        }

        /// <summary>
        /// Returns the same 10 bits whether they hold a quantity or a link; ReadIsQuantity says
        /// which.
        /// </summary>
        public static int ReadQuantityOrLink(byte[] pyData, int piAt) {
            return (UWBinary.Read16(pyData, piAt + 6) >> QuantityShift) & QuantityMask;
        }

        public static bool ReadIsQuantity(byte[] pyData, int piAt) {
            return (UWBinary.Read16(pyData, piAt) & IsQuantityBit) != 0;
        }

        public static void Write(byte[] pyData, int piAt, UWObject pOObject) {
            Write(pyData, piAt, pOObject, pOObject.ID, pOObject.Link, pOObject.Quantity);
        }

        /// <summary>
        /// Lets callers store an ID, link or quantity other than the object's own. Out-of-range
        /// values are cut silently by their masks, so a link of 1024 is stored as 0.
        /// </summary>
        public static void Write(byte[] pyData, int piAt, UWObject pOObject, int piId, int piLink, int piQuantityOrLink) {
            int lWord = (piId & IdMask)
                | ((pOObject.Flags & FlagsMask) << FlagsShift)
                | (pOObject.DoorDirection ? DoorDirectionBit : 0)
                | (pOObject.IsHidden ? InvisibleBit : 0)
                | (pOObject.HasQuantity ? IsQuantityBit : 0);
            int lHeading = (pOObject.ZPos & ZPosMask)
                | ((pOObject.Heading & HeadingMask) << HeadingShift)
                | ((pOObject.YPos & FinePositionMask) << YPosShift)
                | ((pOObject.XPos & FinePositionMask) << XPosShift);
            int lQualityLink = (pOObject.Quality & QualityMask) | ((piLink & LinkMask) << LinkShift);
            int lOwnerQuantity = (pOObject.Owner & OwnerMask) | ((piQuantityOrLink & QuantityMask) << QuantityShift);

            UWBinary.Write16(pyData, piAt, lWord);
            UWBinary.Write16(pyData, piAt + 2, lHeading);
            UWBinary.Write16(pyData, piAt + 4, lQualityLink);
            UWBinary.Write16(pyData, piAt + 6, lOwnerQuantity);
        }

        public static void ClearId(byte[] pyData, int piAt) {
            // Zeroes only the 9 ID bits and keeps flags, door, invisible and quantity bits as they
            // were.
            UWBinary.Write16(pyData, piAt, UWBinary.Read16(pyData, piAt) & ~IdMask);
        }
    }
}
