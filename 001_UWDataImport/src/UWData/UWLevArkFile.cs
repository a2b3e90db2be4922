namespace UWDataImport.UWData
{
	/// <summary>
	/// One game's LEV.ARK layout - how many levels it holds and where each kind of block begins.
	/// </summary>
	public sealed class UWLevArkFile
	{
		/// <summary>
		/// uw1 has nine dungeon levels.
		/// </summary>
		public const int Uw1LevelCount = 9;

		/// <summary>
		/// uw1's animation blocks start at block nine, one per level.
		/// </summary>
		public const int Uw1AnimationFirstBlock = 9;

		/// <summary>
		/// uw1's texture-map blocks start at block eighteen, one per level.
		/// </summary>
		public const int Uw1TextureMapFirstBlock = 18;

		/// <summary>
		/// uw1's automap blocks start at block twenty-seven, one per level.
		/// </summary>
		public const int Uw1AutomapFirstBlock = 27;

		/// <summary>
		/// uw1's map-note blocks start at block thirty-six.
		/// </summary>
		public const int Uw1MapNoteFirstBlock = 36;

		/// <summary>
		/// uw1's map-note blocks cover ninety-nine levels.
		/// </summary>
		public const int Uw1MapNoteLevelCount = 99;

		/// <summary>
		/// uw1's texture-map blocks are 122 bytes.
		/// </summary>
		public const int Uw1TextureMapSize = 122;

		/// <summary>
		/// uw2 has eighty dungeon levels.
		/// </summary>
		public const int Uw2LevelCount = 80;

		/// <summary>
		/// uw2's texture-map blocks start at block eighty.
		/// </summary>
		public const int Uw2TextureMapFirstBlock =
			Uw2LevelCount;

		/// <summary>
		/// uw2's automap blocks start at block 160.
		/// </summary>
		public const int Uw2AutomapFirstBlock = 160;

		/// <summary>
		/// uw2's map-note blocks start at block 240, one per level.
		/// </summary>
		public const int Uw2MapNoteFirstBlock = 240;

		/// <summary>
		/// uw2's common map block is 512 bytes larger than uw1's.
		/// </summary>
		public const int Uw2BlockSize = 32264;

		/// <summary>
		/// uw2's texture-map blocks are 134 bytes.
		/// </summary>
		public const int Uw2TextureMapSize = 134;

		/// <summary>
		/// Where uw2's common map block holds its level-overlay bytes.
		/// </summary>
		public const int Uw2OverlayOffset = 31752;

		/// <summary>
		/// Where uw2's common map block holds its countdown timers.
		/// </summary>
		public const int Uw2TimerOffset = 32136;
		/// <summary>
		/// From TimerOffset to the block's end is 32264 - 32136 = 128 bytes for these 64 timers.
		/// </summary>
		public const int Uw2TimerCount = 64;

		/// <summary>
		/// -1 marks a kind of block the game lacks; only the animation block is checked for it.
		/// </summary>
		private readonly int miAnimationFirstBlock;
		private readonly int miTextureMapFirstBlock;
		private readonly int miAutomapFirstBlock;
		private readonly int miMapNoteFirstBlock;

		/// <summary>
		/// uw1's layout - its common map block is 31752 bytes, with no overlay or timers.
		/// </summary>
		public static readonly UWLevArkFile Uw1 =
			new UWLevArkFile(
				piLevelCount: Uw1LevelCount,
				piAnimationFirstBlock: Uw1AnimationFirstBlock,
				piTextureMapFirstBlock: Uw1TextureMapFirstBlock,
				piAutomapFirstBlock: Uw1AutomapFirstBlock,
				piMapNoteFirstBlock: Uw1MapNoteFirstBlock,
				piMapNoteLevelCount: Uw1MapNoteLevelCount,
				piBlockSize:
					31752,
				piTextureMapSize:
					Uw1TextureMapSize,
				piOverlayOffset: -1,
				piTimerOffset: -1,
				piTimerCount: 0);

		/// <summary>
		/// uw2's layout - it has no animation blocks.
		/// </summary>
		public static readonly UWLevArkFile Uw2 =
			new UWLevArkFile(
				piLevelCount: Uw2LevelCount,
				piAnimationFirstBlock: -1,
				piTextureMapFirstBlock: Uw2TextureMapFirstBlock,
				piAutomapFirstBlock:
					Uw2AutomapFirstBlock,
				piMapNoteFirstBlock: Uw2MapNoteFirstBlock,
				piMapNoteLevelCount:
					Uw2LevelCount,
				piBlockSize:
					Uw2BlockSize,
				piTextureMapSize:
					Uw2TextureMapSize,
				piOverlayOffset:
					Uw2OverlayOffset,
				piTimerOffset:
					Uw2TimerOffset,
				piTimerCount: Uw2TimerCount);

		/// <summary>
		/// The level's index is the block's own index - its map leads the archive.
		/// </summary>
		public int MapBlock(int piLevelIndex)
		{
			// Map blocks are 0 to LevelCount-1.
			return piLevelIndex;
		}
		/// <summary>
		/// -1 for uw2, which has no animation blocks.
		/// </summary>
		public int AnimationBlock(int piLevelIndex)
		{
			if (miAnimationFirstBlock >= 0)
			{
				return miAnimationFirstBlock + piLevelIndex;
			}
			return -1;
		}

		/// <summary>
		/// piLevelIndex must lie in 0..LevelCount-1; uw1 level 2 gives block 20.
		/// </summary>
		public int TextureMapBlock(int piLevelIndex)
		{
			return miTextureMapFirstBlock + piLevelIndex;
		}

		public int AutomapBlock(int piLevelIndex)
		{
			return miAutomapFirstBlock + piLevelIndex;
		}

		/// <summary>
		/// uw1 notes run from block 36 to 134, which is DeclaredBlockCount 135. uw2's run from 240
		/// to 319, which is 320.
		/// </summary>
		public int MapNoteBlock(int piLevelIndex)
		{
			return miMapNoteFirstBlock + piLevelIndex;
		}

		public int MapLevelOf(int piBlock)
		{
			if (piBlock < 0 || piBlock >= LevelCount)
			{
				return -1;
			}
			return piBlock;
		}

		/// <summary>
		/// Always -1 for uw2.
		/// </summary>
		public int AnimationLevelOf(int piBlock)
		{
			return fLevelOf(
				piBlock,
				miAnimationFirstBlock,
				LevelCount);
		}

		public int AutomapLevelOf(int piBlock)
		{
			return fLevelOf(
				piBlock,
				miAutomapFirstBlock,
				LevelCount);
		}

		public int MapNoteLevelOf(int piBlock)
		{
			return fLevelOf(
				piBlock,
				miMapNoteFirstBlock,
				MapNoteLevelCount);
		}

		public int LevelCount { get; }

		/// <summary>
		/// How many levels the map-note blocks cover.
		/// </summary>
		public int MapNoteLevelCount { get; }

		/// <summary>
		/// The block the map-note blocks start at.
		/// </summary>
		public int MapNoteFirstBlock => miMapNoteFirstBlock;

		/// <summary>
		/// The blocks the game's LEV.ARK declares - up to its last map-note block.
		/// </summary>
		public int DeclaredBlockCount =>
			miMapNoteFirstBlock + MapNoteLevelCount;

		/// <summary>
		/// The size of a level's common map block.
		/// </summary>
		public int BlockSize { get; }

		/// <summary>
		/// The size of a level's texture-map block.
		/// </summary>
		public int TextureMapSize { get; }

		/// <summary>
		/// Where the common block holds a level overlay's bytes - -1 where it holds none.
		/// </summary>
		public int OverlayOffset { get; }

		/// <summary>
		/// Where the common block holds its countdown timers - -1 where it holds none.
		/// </summary>
		public int TimerOffset { get; }

		/// <summary>
		/// How many countdown timers the game has - none where there are none.
		/// </summary>
		public int TimerCount { get; }

		/// <summary>
		/// Private: Uw1 and Uw2 are the only layouts.
		/// </summary>
		private UWLevArkFile(
			int piLevelCount,
			int piAnimationFirstBlock,
			int piTextureMapFirstBlock,
			int piAutomapFirstBlock,
			int piMapNoteFirstBlock,
			int piMapNoteLevelCount,
			int piBlockSize,
			int piTextureMapSize,
			int piOverlayOffset,
			int piTimerOffset,
			int piTimerCount)
		{
			LevelCount =
				piLevelCount;
			miAnimationFirstBlock =
				piAnimationFirstBlock;
			miTextureMapFirstBlock =
				piTextureMapFirstBlock;
			miAutomapFirstBlock =
				piAutomapFirstBlock;
			miMapNoteFirstBlock =
				piMapNoteFirstBlock;
			MapNoteLevelCount =
				piMapNoteLevelCount;
			BlockSize =
				piBlockSize;
			TextureMapSize =
				piTextureMapSize;
			OverlayOffset =
				piOverlayOffset;
			TimerOffset =
				piTimerOffset;
			TimerCount =
				piTimerCount;
		}

		/// <summary>
		/// Which level a block indexes, -1 where it indexes none.
		/// </summary>
		private static int fLevelOf(
			int piBlock,
			int piFirst,
			int piCount)
		{
			// uw1 automap block 30 gives level 3; block 36 is past the automap range and gives -1.
			if (piFirst < 0
				|| piBlock < piFirst
				|| piBlock >= piFirst + piCount)
			{
				return -1;
			}
			return piBlock - piFirst;
		}
	}
}
