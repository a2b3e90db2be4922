namespace UWDataImport.UWData
{
	/// <summary>
	/// The byte offsets inside one level's common map block of LEV.ARK - its tiles, mobile and
	/// static object records, free lists, and active-mobile list - plus the map-note record layout.
	/// </summary>
	public static class UWLevArkLayout
	{
		/// <summary>
		/// Equals TileCount.
		/// </summary>
		public const int AutomapSize = 4096;
		/// <summary>
		/// 50 text bytes, then 2 bytes of x and 2 bytes of y.
		/// </summary>
		public const int MapNoteRecordSize = 54;
		public const int MapNoteTextSize = 50;
		public const int MapNoteXOffset = MapNoteRecordSize - 2 - 2; //x map coordinate
		public const int MapNoteYOffset = MapNoteRecordSize - 2; //y

		/// <summary>
		/// The common map block's size.
		/// </summary>
		public const int CommonBlockSize = 31752;
		public const int TileCount = 64 * 64;
		public const int TileRecordSize = 4;
		public const int TileMapSize = TileCount * TileRecordSize;
		/// <summary>
		/// A 32-bit tile record shifted right by 22 leaves 10 bits, which span 0..1023, the
		/// ObjectCount range.
		/// </summary>
		public const int TileFirstObjectShift = 22;
		public const int ObjectCount = MobileCount + StaticCount; //1024
		/// <summary>
		/// 256×27 + 768×8 = 6912 + 6144.
		/// </summary>
		public const int ObjectListSize = MobileCount * MobileRecordSize + StaticCount * StaticRecordSize; //13056
		/// <summary>
		/// 31750, so the magic fills the block's last two bytes, ending at CommonBlockSize 31752.
		/// </summary>
		public const int MagicOffset = StaticFreeTopOffset + 2;
		public const int Magic = 30071;
		public const int NullSlot = 0;
		public const int PlayerSlot = 1;
		public const int FirstFreeMobileSlot = PlayerSlot + 1;
		/// <summary>
		/// 16384 + 27 = 16411.
		/// </summary>
		public const int PlayerSlotOffset = MobileBase + PlayerSlot * MobileRecordSize;
		/// <summary>
		/// C# resolves constants regardless of declaration order, so constants used above may be
		/// declared further down.
		/// </summary>
		public const int MobileBase = TileMapSize; //16384
		public const int MobileRecordSize = 27;
		public const int MobileCount = 256;
		/// <summary>
		/// Follows the statics right away: 23296 + 768×8 = 29440. Its 254 two-byte entries end at
		/// 29948, where the static list starts; that one ends at 31484, where the active list
		/// starts.
		/// </summary>
		public const int MobileFreeListOffset = 29440;
		/// <summary>
		/// MobileCount less the null and player slots.
		/// </summary>
		public const int MobileFreeListCapacity = 254;
		public const int StaticBase = TileMapSize + MobileCount * MobileRecordSize; //23296
		public const int StaticRecordSize = 8;
		public const int StaticCount = 768;
		public const int StaticFreeListOffset = 29948;
		public const int StaticFreeListCapacity = 768;
		public const int ActiveMobileListOffset = 31484;
		public const int ActiveMobileListCapacity = 260;
		public const int ActiveMobileCountOffset = ActiveMobileListOffset + ActiveMobileListCapacity; //31744
		public const int MobileFreeTopOffset = ActiveMobileCountOffset + 2;
		public const int StaticFreeTopOffset = MobileFreeTopOffset + 2;

		public static bool IsMobileSlot(int piIndex)
		{
			return piIndex >= 0 && piIndex < MobileCount;
		}

		public static bool IsStaticSlot(int piIndex)
		{
			return piIndex >= MobileCount && piIndex < ObjectCount;
		}
		
		/// <summary>
		/// One object's record position - mobiles first, the statics after them.
		/// </summary>
		public static int ObjectOffset(int piIndex)
		{
			// piIndex must lie in 0..ObjectCount-1. Static 300 sits at 23296 + 44×8 = 23648, and
			// mobile 5 at 16384 + 135 = 16519.
			if (piIndex >= MobileCount)
			{
				return StaticBase
					+ (piIndex - MobileCount)
						* StaticRecordSize;
			}
			return MobileBase + piIndex * MobileRecordSize;
		}
	}
}
