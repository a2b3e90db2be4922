using System;
using System.Collections.Generic;
using System.Linq;

namespace UWDataImport.UWData
	{
	/// <summary>
	/// One game's running state, kept outside the data files and the player file: the running world – the lit things, the doors
	/// that are open, the map changes made so far – the quest and game variables (QUEST_VARS / GAME_VARS), the story flags, the
	/// rules, the player and the critter services. Normal play uses Current; each playthrough starts by Begin; a test may build
	/// its own and adopt it by MakeCurrent.
	///
	/// The quest and game variables keep what a save delivers too (SeedFrom); the story flags are rebuilt from the player file.
	/// </summary>
	public sealed class UWGameSession : ICritterServices
		{
		/// <summary>
		/// The current session: normal play, made on first use for UWGameProfiles.Uw1 when no game was begun.
		/// </summary>
		public static UWGameSession Current
			{
			// Made lazily on first read, with no data and a clock-seeded roll. Because Data is
			// null, ReplacePlayer assigns no textures.
			get { return msCurrent ?? ( msCurrent = new UWGameSession( UWGameProfiles.Uw1 ) ); }
			}

		/// <summary>
		/// Puts a new session to hand and returns it: one per game a program plays.
		/// </summary>
		/// <example><code>
		/// UWGameSession sOSession = UWGameSession.Begin( sOData );     // then apply placement, the player file, the start
		/// </code></example>
		public static UWGameSession Begin( UWGameData pOData )
			{
			// Replaces the current session outright. Code that kept the old one goes on using it,
			// while helpers that read Current (UWThingSpellWait, UWGameVariables) move to this
			// one.
			msCurrent = new UWGameSession( pOData );

			return msCurrent;
			}

		/// <summary>
		/// Sets ready-made state as the current session. The port's tests build that state and adopt it, so a test does not read
		/// the level the previous test left behind it.
		/// </summary>
		public static void MakeCurrent( UWGameSession pOSession )
			{
			// After a null here, the next read of Current builds a fresh UW1 session.
			msCurrent = pOSession;
			}

		/// <summary>
		/// A plain game's state, its roll drawn from the clock. A test or a catalogue that names its roll takes
		/// UWGameSession( pOData, piSeed ).
		/// </summary>
		public UWGameSession( UWGameData pOData )
			: this( pOData, UWSessionRandom.ClockSeed( ) )
			{
			}

		/// <summary>
		/// A session on a game's data: its game is the data's, so the game's state and data say one game. The roll is given too, so
		/// a test names it.
		/// </summary>
		public UWGameSession( UWGameData pOData, int piSeed )
			: this( pOData ?? throw new ArgumentNullException( nameof( pOData ), "a session without data names its game" ), pOData.Profile, piSeed )
			{
			}

		/// <summary>
		/// A session with the state of a game but no data: the game chosen at startup and the tests. The roll is drawn from the clock.
		/// </summary>
		public UWGameSession( IUWGameProfile pOGame )
			: this( pOGame, UWSessionRandom.ClockSeed( ) )
			{
			}

		/// <summary>
		/// With the roll given by a test or a catalogue.
		/// </summary>
		public UWGameSession( IUWGameProfile pOGame, int piSeed )
			: this( null, pOGame ?? throw new ArgumentNullException( nameof( pOGame ), "name the session's game" ), piSeed )
			{
			}

		/// <summary>
		/// The running game world – lit things, open doors, map changes (UWSessionWorld).
		/// </summary>
		public UWSessionWorld World { get; } = new UWSessionWorld( );

		/// <summary>
		/// The quest variables (QUEST_VARS): each starts with all bits on.
		/// </summary>
		public UWSessionNumbers Quests { get; } = new UWSessionNumbers( -1 );

		/// <summary>
		/// The game variables (GAME_VARS): each keeps six bits (UWGameVariables.ValueMask).
		/// </summary>
		public UWSessionNumbers Variables { get; } = new UWSessionNumbers( UWGameVariables.ValueMask );

		/// <summary>
		/// The story flags (STORY_FLAGS). Each marks a step of the story (UWStoryFlags).
		/// </summary>
		public UWStoryFlags Story { get; } = new UWStoryFlags( );

		/// <summary>
		/// The critters' clock, renewed by ResetCritterServices.
		/// </summary>
		public UWCritterClock CritterClock { get; private set; } = new UWCritterClock( 0, 0L );

		/// <summary>
		/// The critters' alarm, renewed by ResetCritterServices.
		/// </summary>
		public UWCritterAlarm CritterAlarm { get; private set; } = new UWCritterAlarm( );

		/// <summary>
		/// Set only by the constructor, UseRules and ApplyRulesFile.
		/// </summary>
		public UWRules Rules { get; private set; }
		/// <summary>
		/// Null until ApplyRulesFile runs; UseRules leaves it as it was.
		/// </summary>
		public UWRulesReport RulesReport { get; private set; }

		public void UseRules( UWRules pORules )
			{
			// Null restores the original rules of the session's game.
			Rules = pORules ?? UWRules.CreateOriginal( Game );
			}

		public UWRulesReport ApplyRulesFile( string psPath, bool pbFixOriginalBugs = true, bool pbRemoveExploits = false )
			{
			// Starts from fresh original rules each time, so a second file does not stack on the
			// first.
			UWRules sORules = UWRules.CreateOriginal( Game );
			// These switches are set before the file is applied.
			sORules.Deviations.SetOriginalBugFixes( pbFixOriginalBugs );
			sORules.Deviations.SetExploitFixes( pbRemoveExploits );
			// Rules and RulesReport change only after ApplyFile returns. If it throws, both stay
			// as they were.
			RulesReport = UWRulesJson.ApplyFile( sORules, psPath );
			Rules = sORules;

			return RulesReport;
			}

		/// <summary>
		/// The hunters' path slots (UWCritterPathSlots), cleared by ResetCritterServices.
		/// </summary>
		public UWCritterPathSlots CritterPaths { get; } = new UWCritterPathSlots( );

		/// <summary>
		/// The player as the data carries it and as the curses have changed it up till now. Null with no game in hand.
		/// </summary>
		public UWPlayerData Player { get; internal set; }

		/// <summary>
		/// The player file of an Underworld II session; null in a UW1 session.
		/// </summary>
		public UWPlayerFile PlayerFileUw2 { get; internal set; }

		/// <summary>
		/// The variables the game remembers between its conversations – the globals a player file answers into and speakers'
		/// conditions read. Null in a session nothing was saved to.
		/// </summary>
		public UWConversationGlobals ConversationMemory { get; internal set; }

		/// <summary>
		/// Takes a player as the game will play it: with data in hand, the player's textures are assigned from the data's.
		/// A null player leaves the present one.
		/// </summary>
		public void ReplacePlayer( UWPlayerData pOPlayer )
			{
			if (pOPlayer == null)
				{
				return;
				}

			Player = pOPlayer;

			// A session made only from a profile has no data, and the player's textures then stay
			// as they came.
			if (Data != null)
				{
				Player.AssignTextures( Data.Textures );
				}
			}

		/// <summary>
		/// Starts the critter services anew: a new clock, a new alarm and cleared path slots.
		/// </summary>
		public void ResetCritterServices( )
			{
			// The clock and alarm are replaced by new objects. The path slots are cleared in place
			// because CritterPaths has no setter. ICritterServices reads the properties on each
			// call and so sees the new ones.
			CritterClock = new UWCritterClock( 0, 0L );
			CritterAlarm = new UWCritterAlarm( );
			CritterPaths.Clear( );
			}

		/// <summary>
		/// The game's schedule (UWWorldScheduler): the clock, the alarms and the critters' timers.
		/// </summary>
		public UWWorldScheduler Schedule { get; } = new UWWorldScheduler( );

		/// <summary>
		/// The epilogue the winning plays (UWEndgameSequence). Restarting a game is a new session, so it starts anew with it.
		/// </summary>
		public UWEndgameSequence Endgame { get; } = new UWEndgameSequence( );

		/// <summary>
		/// What the game keeps between casts and frames (UWSessionQuirks).
		/// </summary>
		public UWSessionQuirks Quirks { get; } = new UWSessionQuirks( );

		/// <summary>
		/// What the run learned by hearing it change: the last trap trigger it ran, and the trap triggers it ran so far (UWTrapLog).
		/// </summary>
		public UWSessionDiagnostics Diagnostics { get; } = new UWSessionDiagnostics( );

		/// <summary>
		/// The light colours the game remembers by the object's identity (UWObjectLightColour.Cache).
		/// </summary>
		public UWObjectLightColour.Cache LightColours { get; } = new UWObjectLightColour.Cache( );

		/// <summary>
		/// Mixed into the seed of the presentation roll, so it draws apart from the game's roll.
		/// </summary>
		const int PresentationSeedMask = 0x5A5A;

		UWSessionRandom _random;

		UWSessionRandom _presentationRandom;

		static UWGameSession msCurrent;

		UWGameSession( UWGameData pOData, IUWGameProfile pOGame, int piSeed )
			{
			Data = pOData;
			Game = pOGame;
			_random = new UWSessionRandom( piSeed );
			// XOR with a nonzero mask keeps the two seeds apart. Example: seed 1000 (0x03E8) gives
			// 0x59B2 = 22962 for the presentation roll.
			_presentationRandom = new UWSessionRandom( piSeed ^ PresentationSeedMask );
			Rules = UWRules.CreateOriginal( pOGame );
			}

		/// <summary>
		/// The game's data. Null with a session made only of the game's profile (the startup and the tests).
		/// </summary>
		public UWGameData Data { get; }

		/// <summary>
		/// The game the session plays.
		/// </summary>
		public IUWGameProfile Game { get; }

		/// <summary>
		/// The game's random number (UWSessionRandom): drops, sizes, particle phases. Seeded from the clock per session, or by a
		/// test or a catalogue with UWGameSession( pOData, piSeed ).
		/// </summary>
		public UWSessionRandom Random
			{
			get { return _random; }
			}

		/// <summary>
		/// The presentation roll (UWSessionRandom): only how things look, never the gameplay's. Its own stream, so painting a map
		/// draws from this one, not from Random, and a run's gameplay does not shift depending on whether it paints its maps.
		/// Seeded per session like the game's roll.
		/// </summary>
		public UWSessionRandom PresentationRandom
			{
			get { return _presentationRandom; }
			}

		/// <summary>
		/// The critter services the game's AI code runs on: its roll, its clock, its alarm and its hunter paths.
		/// </summary>
		IUWRandom ICritterServices.Random
			{
			// Critters draw from the game's roll, not the presentation roll, so their draws
			// interleave with drops and sizes in one stream.
			get { return _random; }
			}

		long ICritterServices.Clock
			{
			// Read through the property each time, so the new clock is seen after
			// ResetCritterServices.
			get { return CritterClock.Clock; }
			}

		UWCritterAlarm ICritterServices.Alarm
			{
			get { return CritterAlarm; }
			}

		UWCritterPathSlots ICritterServices.PathSlots
			{
			get { return CritterPaths; }
			}

		/// <summary>
		/// A playthrough as the save file that is loaded begins it: the quest and game variables from its globals and the story
		/// flags reconstructed from it (UWStoryFlags.SeedFrom). Without a player the variables stay cleared.
		/// </summary>
		/// <example><code>
		/// UWGameSession sOSession = UWGameSession.Begin( sOData );
		/// UWPlayerData sOPlayer = new UWPlayerFile( fInput ).ReadUW1( );
		/// sOSession.SeedFrom( sOPlayer );
		/// </code></example>
		public void SeedFrom( UWPlayerData pOPlayer )
			{
			// Cleared first so nothing from an earlier save survives into the new one.
			Quests.Clear( );
			Variables.Clear( );
			// Runs before the null return, so a null player still reaches the story flags.
			Story.SeedFrom( pOPlayer );

			if (pOPlayer == null)
				{
				return;
				}

			for (int snI = 0; snI < pOPlayer.QuestFlags; snI++)
				{
				int snValue = pOPlayer.GetQuestFlag( snI );

				// Only non-zero values are set; a zero leaves the variable as Clear left it.
				if (snValue != 0)
					{
					Quests.Set( snI, snValue );
					}
				}

			for (int snI = 0; snI < pOPlayer.GameVariables; snI++)
				{
				int snValue = pOPlayer.GetGameVariable( snI );

				if (snValue != 0)
					{
					Variables.Set( snI, snValue );
					}
				}
			}
		}

	/// <summary>
	/// The marks the game keeps between casts and frames: the casting delay, the wait of the thing spells, the clock's extra
	/// ticks and the lava flags kept between cast frames.
	/// </summary>
	public sealed class UWSessionQuirks
		{
		/// <summary>
		/// The clock tick of the last cast.
		/// </summary>
		public long LastCastTicks;

		/// <summary>
		/// By how many ticks casting keeps the critter timers back.
		/// </summary>
		public int CastDelayTicks;

		/// <summary>
		/// The clock at which the critters may next go to their things (UWThingSpellWait).
		/// </summary>
		public long NextThingSpellTicks;

		/// <summary>
		/// The ticks the game has stepped ahead of the clock in all (UWThingSpellWait.AddEasyStep).
		/// </summary>
		public long ClockExtraTicks;

		/// <summary>
		/// The lava flags kept between the casting frames.
		/// </summary>
		public readonly bool[] LavaFlagKept = new bool[ 3 ];
		}

	/// <summary>
	/// The wait after a thing spell: a critter that casts a thing spell waits for his next cast a turn's worth of clock ticks
	/// (Wait), measured on the schedule's clock plus the ticks the game has stepped ahead.
	/// </summary>
	public static class UWThingSpellWait
		{
		/// <summary>
		/// One thing spell's turn in clock ticks.
		/// </summary>
		public const int Wait = 765;

		/// <summary>
		/// How far the clock is pushed at one step of the easy modes.
		/// </summary>
		public const int EasyStepTicks = 64;

		/// <summary>
		/// Read from Current on every use, so the wait follows Begin and MakeCurrent.
		/// </summary>
		static UWSessionQuirks fQuirks
			{
			get { return UWGameSession.Current.Quirks; }
			}

		/// <summary>
		/// The game clock in ticks, by which the thing-spell waits are measured: the schedule's plus the time the game has stepped
		/// ahead.
		/// </summary>
		public static long Clock
			{
			// Example: schedule at 10000 with two easy steps taken gives 10000 + 128 = 10128.
			get { return UWGameSession.Current.Schedule.Now + fQuirks.ClockExtraTicks; }
			}

		/// <summary>
		/// Steps the game ahead by one step.
		/// </summary>
		public static void AddEasyStep( )
			{
			// Each step adds 64 ticks for good; nothing here takes them back.
			fQuirks.ClockExtraTicks += EasyStepTicks;
			}

		public static bool IsWaiting
			{
			get { return IsWaitingAt( Clock ); }
			}

		/// <summary>
		/// Whether the critters would still stand off a thing spell, at that clock.
		/// </summary>
		public static bool IsWaitingAt( long plClock )
			{
			// Strictly less than. After StartAt(1000) the wait ends at 1765, so 1764 still waits
			// and 1765 does not.
			return plClock < fQuirks.NextThingSpellTicks;
			}

		/// <summary>
		/// Stands the critters off for a turn's worth of a thing spell from now.
		/// </summary>
		public static void Start( )
			{
			StartAt( Clock );
			}

		public static void StartAt( long plClock )
			{
			// Overwrites rather than extends, so a new start runs from its own clock.
			fQuirks.NextThingSpellTicks = plClock + Wait;
			}

		/// <summary>
		/// Lifts the wait.
		/// </summary>
		public static void Clear( )
			{
			// Zero lifts the wait for any clock at or above zero.
			fQuirks.NextThingSpellTicks = 0;
			}
		}

	/// <summary>
	/// What the run learned by hearing it change: the last trap trigger it ran, the trap triggers it ran and the writers' warnings.
	/// </summary>
	public sealed class UWSessionDiagnostics
		{
		public string TrapDetail;

		/// <summary>
		/// The trap triggers the game ran, in run order (UWTrapLog).
		/// </summary>
		public readonly System.Collections.Generic.List<UWTrapLog.Entry> TrapLog = new System.Collections.Generic.List<UWTrapLog.Entry>( );

		/// <summary>
		/// The trap triggers that ran before the present level's last marking (UWTrapLog).
		/// </summary>
		public readonly System.Collections.Generic.List<UWTrapLog.Entry> MarkedTrapLog = new System.Collections.Generic.List<UWTrapLog.Entry>( );

		/// <summary>
		/// The warnings the writers gave while the run went on.
		/// </summary>
		public readonly System.Collections.Generic.List<string> WriterWarnings = new System.Collections.Generic.List<string>( );
		}

	/// <summary>
	/// The texts the game shows on the game's own strings, in a language the owner saved under Languages/, in this game's folder
	/// (UWGameTextPack.FolderOf): one file by the language's code.
	///
	/// One string per line: block TAB index TAB text, in decimal as the port numbers them – index 1 is a block's first string –
	/// empty texts skipped and counted apart. In a text \n is a line break, \r a carriage return and \t a TAB, \\ a backslash;
	/// every other backslash is the game's code and stays.
	/// </summary>
	public sealed class UWGameTextPack
		{
		public const string FileSuffix = ".strings.tsv";

		/// <summary>
		/// The mark of the line a row's English checksum is written in, before the row (UWGameTextPack.ChecksumOf): the mark, one
		/// space, the checksum.
		/// </summary>
		public const string ChecksumMark = "#@";

		/// <summary>
		/// The word block of the game's strings.
		/// </summary>
		const int WordBlock = 5;

		/// <summary>
		/// The game's own language folder a language's files keep in (TextPackFolder of the game's profile); empty for files at
		/// the root of Languages/.
		/// </summary>
		public static string FolderOf( UWGame peGame )
			{
			return UWGameProfiles.Of( peGame ).TextPackFolder;
			}

		public static string PathOf( string psLanguagesFolder, UWGame peGame, string psCode )
			{
			string sFolder = FolderOf( peGame );

			// With an empty folder the file goes straight into psLanguagesFolder. Example: code
			// "de" gives psLanguagesFolder/de.strings.tsv, otherwise
			// psLanguagesFolder/folder/de.strings.tsv.
			return System.IO.Path.Combine( sFolder.Length == 0 ? psLanguagesFolder : System.IO.Path.Combine( psLanguagesFolder, sFolder ),
			                               psCode + FileSuffix );
			}

		/// <summary>
		/// The place a language's file is at beside the game: "Languages/code.strings.tsv" at the root, or
		/// "Languages/folder/code.strings.tsv" for a game with its own folder.
		/// </summary>
		public static string PlaceOf( UWGame peGame, string psCode )
			{
			string sFolder = FolderOf( peGame );

			// Always uses forward slashes for messages and headers, unlike the system path from
			// PathOf.
			return "Languages/" + ( sFolder.Length == 0 ? string.Empty : sFolder + "/" ) + psCode + FileSuffix;
			}

		/// <summary>
		/// The texts file (code.tsv) belonging to a language's pack: looked at where the pack sits, and, when the pack sits in
		/// UW2's folder, in the folder above it. Null when neither has one.
		/// </summary>
		public static string OwnTextsOf( string psPackPath )
			{
			// With no language code in the pack's name, there is no texts file.
			string sCode = UWGrammar.CodeOfPackFile( psPackPath );

			if (string.IsNullOrEmpty( sCode ))
				{
				return null;
				}

			// GetFullPath comes first, so a bare file name still has a folder.
			string sFolder = System.IO.Path.GetDirectoryName( System.IO.Path.GetFullPath( psPackPath ) );
			string sBeside = System.IO.Path.Combine( sFolder, sCode + ".tsv" );

			if (System.IO.File.Exists( sBeside ))
				{
				return sBeside;
				}

			string sParent = System.IO.Path.GetDirectoryName( sFolder );

			// Only a pack in UW2's own folder, matched by name and ignoring case, looks one folder
			// up. A null parent means the pack's folder is a root.
			if (sParent == null || !string.Equals( System.IO.Path.GetFileName( sFolder ), FolderOf( UWGame.Uw2 ),
			                                       System.StringComparison.OrdinalIgnoreCase ))
				{
				return null;
				}

			string sOther = System.IO.Path.Combine( sParent, sCode + ".tsv" );

			return System.IO.File.Exists( sOther ) ? sOther : null;
			}

		/// <summary>
		/// How many rows had an empty text and keep the English.
		/// </summary>
		public int EmptyRows { get; private set; }

		/// <summary>
		/// How many strings the last Apply applied.
		/// </summary>
		public int Applied { get; private set; }

		/// <summary>
		/// How many rows left their English because what the pack translated is no longer what the game writes – an edited English, a
		/// mod's or another release's game data (UWGameTextPack.ChecksumOf). A row with no checksum is not counted: it translates
		/// whatever the game writes.
		/// </summary>
		public int Mismatched { get; private set; }

		/// <summary>
		/// The file's path (UWGameTextPack.Load).
		/// </summary>
		public string FilePath { get; private set; }

		/// <summary>
		/// The rows the file took, in file order; the validation looks through them against the game.
		/// </summary>
		public readonly List<Row> Rows = new List<Row>( );

		/// <summary>
		/// The lines the file could not use: a malformed line, a bad index – and, after Apply, a string the file names the game's
		/// data has no place for.
		/// </summary>
		public readonly List<string> Problems = new List<string>( );

		readonly List<Finding> mOSkipped = new List<Finding>( );

		/// <summary>
		/// Reads the file's text: one string per line – block TAB index TAB text, in decimal like the port's numbers, index 1 a
		/// block's first string – an empty text keeping the English (counted in EmptyRows), lines starting with # comments, and
		/// the #@ lines' checksums for the row after them (UWGameTextPack.ChecksumOf). Apply puts the rows into the strings;
		/// Validate checks them against the English.
		/// </summary>
		public static UWGameTextPack Parse( string psContent )
			{
			UWGameTextPack sOPack = new UWGameTextPack( );

			if ( string.IsNullOrEmpty( psContent ) )
				{
				return sOPack;
				}

			// Splits on '\n' alone and trims '\r' from each line, so LF and CRLF files read alike.
			// A BOM is trimmed at the start of any line.
			string[] saLine = psContent.Split( '\n' );
			string sChecksum = null;

			for (int snI = 0; snI < saLine.Length; snI++)
				{
				string sLine = saLine[snI].TrimEnd( '\r' ).TrimStart( '\uFEFF' );

				// Checked before the comment test below. Every "#@" line also starts with '#' and
				// would otherwise be skipped as a comment.
				if (sLine.StartsWith( ChecksumMark, System.StringComparison.Ordinal ))
					{
					// Lowercased because ChecksumOf writes lowercase hex ("x8"), so a checksum
					// written in uppercase still matches.
					sChecksum = sLine.Substring( ChecksumMark.Length ).Trim( ).ToLowerInvariant( );

					// A bare "#@" counts as no checksum, and the row after it is applied whatever
					// the English is.
					if (sChecksum.Length == 0)
						{
						sChecksum = null;
						}

					continue;
					}

				// A comment or blank line leaves a pending checksum in place, so the "#@" line may
				// stand above a comment and still reach the row after it.
				if (string.IsNullOrWhiteSpace( sLine ) || sLine[ 0 ] == '#')
					{
					continue;
					}

				// Taken and cleared before the row is checked, so a checksum belongs only to the
				// next data line. A malformed or empty row uses it up and never passes it on to a
				// later row.
				string sThisChecksum = sChecksum;
				sChecksum = null;
				// Split into at most three parts, so TABs inside the text stay in the text.
				string[] saPart = sLine.Split( new[] { '\t' }, 3 );

				// "block TAB index" with no second TAB reads as an empty text and is counted in
				// EmptyRows.
				if (saPart.Length == 2)
					{
					saPart = new[] { saPart[ 0 ], saPart[ 1 ], string.Empty };
					}

				if (saPart.Length != 3)
					{
					sOPack.fSkip( snI + 1, "not block, TAB, index, TAB, text" );
					continue;
					}

				// NumberStyles.Integer accepts surrounding blanks and a sign. A zero or negative
				// index passes here and is refused later by fHasString.
				if (!int.TryParse( saPart[ 0 ], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int snBlock ) ||
				    !int.TryParse( saPart[ 1 ], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int snIndex ))
					{
					sOPack.fSkip( snI + 1, "block or index is no number" );
					continue;
					}

				// An empty text is not a row, so its checksum is dropped with it and Apply leaves
				// the English.
				if (saPart[ 2 ].Length == 0)
					{
					sOPack.EmptyRows++;

					continue;
					}

				// Line is 1-based, the number a translator sees in an editor.
				sOPack.Rows.Add( new Row { Line = snI + 1, Block = snBlock, Index = snIndex, Text = Unescape( saPart[ 2 ] ),
				                           Checksum = sThisChecksum } );
				}

			return sOPack;
			}

		void fSkip( int piLine, string psWhy )
			{
			Problems.Add( "line " + piLine + ": " + psWhy );
			mOSkipped.Add( new Finding { Line = piLine, Key = string.Empty, IsError = true, Message = psWhy } );
			}

		/// <summary>
		/// Applies the rows to the strings by block and index, and returns how many were applied. A row whose checksum does not
		/// match the English keeps the English.
		/// </summary>
		public int Apply( UWStrings pOStrings )
			{
			// Only the counters restart. Problems keeps what Parse and earlier calls added, so
			// each call appends its own lines.
			Applied = 0;
			Mismatched = 0;

			// With no blocks at all, nothing is applied and nothing is reported.
			if (pOStrings == null || pOStrings.Blocks == null)
				{
				return 0;
				}

			HashSet<string> saKey = new HashSet<string>( );

			foreach (Row sORow in Rows)
				{
				if (!fHasString( pOStrings, sORow.Block, sORow.Index ))
					{
					Problems.Add( "line " + sORow.Line + ": no string " + sORow.Key );
					continue;
					}

				// Compared with the string as it stands in pOStrings at this moment, not with a
				// separate English copy.
				if (sORow.Checksum != null && sORow.Checksum != ChecksumOf( pOStrings.Blocks[ sORow.Block ].Strings[ sORow.Index ] ))
					{
					Mismatched++;
					Problems.Add( "line " + sORow.Line + ": " + sORow.Key +
					              " translates other English (its checksum), left English" );
					continue;
					}

				// Runs only for rows that passed the checksum, so a mismatched row does not mark
				// its key as seen. A duplicate is still written, so the later row wins.
				if (!saKey.Add( sORow.Key ))
					{
					Problems.Add( "line " + sORow.Line + ": " + sORow.Key + " again, the later text counts" );
					}

				// The port's 1-based index is used directly as the list index, so slot 0 of a
				// block is never written (fHasString refuses it).
				pOStrings.Blocks[ sORow.Block ].Strings[ sORow.Index ] = sORow.Text;
				Applied++;
				}

			return Applied;
			}

		/// <summary>
		/// Reads a language's file and applies it to the strings there are; null when the file cannot be read.
		/// </summary>
		public static UWGameTextPack Load( string psPath, UWStrings pOStrings )
			{
			UWGameTextPack sOPack;

			// Any read failure, such as a missing file or no access, gives null. Apply is outside
			// the try, so its exceptions reach the caller.
			try
				{
				sOPack = Parse( System.IO.File.ReadAllText( psPath, System.Text.Encoding.UTF8 ) );
				}
			catch (System.Exception)
				{
				return null;
				}

			sOPack.FilePath = psPath;
			sOPack.Apply( pOStrings );

			return sOPack;
			}

		static bool fHasString( UWStrings pOStrings, int piBlock, int piIndex )
			{
			// Index 0 is refused because a block's first string is index 1. A missing block, a
			// null block or a null list gives false rather than an exception.
			return pOStrings.Blocks.TryGetValue( piBlock, out UWStringBlock sOBlock ) &&
			       sOBlock != null && sOBlock.Strings != null && piIndex >= 1 && piIndex < sOBlock.Strings.Count;
			}

		/// <summary>
		/// The English's checksum a pack line carries under its #@ mark: the game uses the line only where its English is that one
		/// (UWGameTextPack.Apply). FNV-1a over the UTF-8 bytes, written as eight hex digits.
		/// </summary>
		public static string ChecksumOf( string psEnglish )
			{
			// FNV-1a 32-bit: offset basis 0x811C9DC5, prime 0x01000193, and the product wraps
			// modulo 2^32 in unchecked arithmetic. Example: "A" (byte 0x41) gives "c40bf6cc". Null
			// hashes like an empty text.
			uint snHash = 0x811C9DC5u;

			foreach (byte snB in System.Text.Encoding.UTF8.GetBytes( psEnglish ?? string.Empty ))
				{
				snHash = (snHash ^ snB) * 0x01000193u;
				}

			return snHash.ToString( "x8", System.Globalization.CultureInfo.InvariantCulture );
			}

		/// <summary>
		/// Writes the #@ checksum line of each row's English before the row where the file has none; with pbRenew the old checksum
		/// lines are dropped and written anew. piAdded counts the lines written, piKept the rows that kept theirs. A row whose string
		/// the English does not have gets none.
		/// </summary>
		public static string AddChecksums( string psContent, UWStrings pOEnglish, bool pbRenew, out int piAdded, out int piKept )
			{
			piAdded = 0;
			piKept = 0;

			if (string.IsNullOrEmpty( psContent ))
				{
				// Null or "" comes back as given, with both counts zero.
				return psContent;
				}

			// The output keeps the input's line breaks: CRLF if any CRLF is present, else LF.
			string sBreak = psContent.Contains( "\r\n" ) ? "\r\n" : "\n";
			string[] saLine = psContent.Replace( "\r\n", "\n" ).Split( '\n' );
			List<string> sOOut = new List<string>( saLine.Length + 1024 );
			// Set by a kept "#@" line, so the next data row counts in piKept and gets no second
			// checksum. As in Parse, comments and blank lines in between do not clear it.
			bool bKept = false;

			foreach (string sLine in saLine)
				{
				// The BOM is trimmed only to test the line; the line itself is written back
				// unchanged.
				string sTrimmed = sLine.TrimStart( '\uFEFF' );

				if (sTrimmed.StartsWith( ChecksumMark, System.StringComparison.Ordinal ))
					{
					// With pbRenew every old checksum line is dropped and bKept is never set, so
					// each row with an English string gets a fresh one.
					if (!pbRenew)
						{
						bKept = true;
						sOOut.Add( sLine );
						}

					continue;
					}

				if (string.IsNullOrWhiteSpace( sTrimmed ) || sTrimmed[ 0 ] == '#')
					{
					sOOut.Add( sLine );
					continue;
					}

				// A malformed row, or one naming no English string, is written back without a
				// checksum line.
				string[] saPart = sTrimmed.Split( new[] { '\t' }, 3 );

				if (bKept)
					{
					piKept++;
					}
				else if (saPart.Length >= 2 &&
				         int.TryParse( saPart[ 0 ], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int snBlock ) &&
				         int.TryParse( saPart[ 1 ], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int snIndex ) &&
				         fHasString( pOEnglish, snBlock, snIndex ))
					{
					sOOut.Add( ChecksumMark + " " +
					           ChecksumOf( pOEnglish.Blocks[ snBlock ].Strings[ snIndex ] ) );
					piAdded++;
					}

				bKept = false;
				sOOut.Add( sLine );
				}

			return string.Join( sBreak, sOOut );
			}

		/// <summary>
		/// A text in the file's format: line breaks, carriage returns and TABs written as \n, \r and \t, and a backslash before
		/// n, r, t or another backslash doubled, so the game's own codes read apart; Unescape undoes it.
		/// </summary>
		public static string Escape( string psText )
			{
			if (string.IsNullOrEmpty( psText ))
				{
				return string.Empty;
				}

			System.Text.StringBuilder sOOut = new System.Text.StringBuilder( psText.Length + 8 );

			for (int snI = 0; snI < psText.Length; snI++)
				{
				char snC = psText[ snI ];

				if (snC == '\n')
					{
					sOOut.Append( @"\n" );

					continue;
					}

				if (snC == '\r')
					{
					sOOut.Append( @"\r" );

					continue;
					}

				if (snC == '\t')
					{
					sOOut.Append( @"\t" );

					continue;
					}

				// A backslash is doubled only before n, r, t or another backslash, where Unescape
				// would read an escape. Before anything else, as in the game's \m, it stays
				// single. Example: the two characters \n are written \\n, while a real line break
				// is written \n.
				if (snC == '\\' && snI + 1 < psText.Length && @"nrt\".IndexOf( psText[ snI + 1 ] ) >= 0)
					{
					sOOut.Append( @"\\" );

					continue;
					}

				sOOut.Append( snC );
				}

			return sOOut.ToString( );
			}

		/// <summary>
		/// A file text read back: \n is a line break, \r a carriage return, \t a TAB, \\ a backslash; a \ any other way stays – the
		/// game's own code (\p, \m, \0) stays.
		/// </summary>
		public static string Unescape( string psText )
			{
			if (psText.IndexOf( '\\' ) < 0)
				{
				return psText;
				}

			System.Text.StringBuilder sOOut = new System.Text.StringBuilder( psText.Length );

			for (int snI = 0; snI < psText.Length; snI++)
				{
				char snC = psText[ snI ];

				if (snC != '\\' || snI + 1 >= psText.Length)
					{
					sOOut.Append( snC );
					continue;
					}

				char snAfter = psText[ snI + 1 ];

				if (snAfter == 'n')
					{
					sOOut.Append( '\n' );
					}
				else if (snAfter == 'r')
					{
					sOOut.Append( '\r' );
					}
				else if (snAfter == 't')
					{
					sOOut.Append( '\t' );
					}
				else if (snAfter == '\\')
					{
					sOOut.Append( '\\' );
					}
				else
					{
					sOOut.Append( '\\' ); // a code of the game - kept as it is
					// Leaves snI where it is, so the character after the backslash is copied on
					// the next round rather than swallowed.
					continue;
					}

				snI++; // the one after the backslash is taken
				}

			return sOOut.ToString( );
			}

		/// <summary>
		/// The file written out of the English strings, in the port's block and index numbering, each row under its checksum line,
		/// with a header naming the file; pbEmpty leaves the texts empty and writes the English as a comment above each row.
		/// </summary>
		public static string Template( UWStrings pOStrings, string psCode, bool pbEmpty, UWGame peGame )
			{
			System.Text.StringBuilder sOOut = new System.Text.StringBuilder( );

			// Every header line starts with "# ", never "#@", so Parse skips them all and takes
			// none of them as a checksum.
			sOOut.Append( "# Underworld Revisited, the texts of " ).Append( peGame == UWGame.Uw2 ? "Ultima Underworld II" : "Ultima Underworld I" ).Append( " (STRINGS.PAK) in the language " ).Append( psCode )
			     .Append( ": " ).Append( PlaceOf( peGame, psCode ) ).Append( " beside the game." ).Append( '\n' );
			sOOut.Append( "# One string per line: block TAB index TAB text, in decimal as Underworld Revisited numbers them (index 1 is a block's first string)." ).Append( '\n' );
			sOOut.Append( "# In the text \\n is a line break, \\t a TAB, \\\\ a backslash before n, r, t or another backslash;" ).Append( '\n' );
			sOOut.Append( "# every other backslash is the game's own code (\\m, \\p, \\0) and stays. Keep the placeholders (@SS1, @GI3C2)." ).Append( '\n' );
			sOOut.Append( "# An empty text keeps the English; lines starting with # are comments." ).Append( '\n' );
			sOOut.Append( "# A line #@ before an entry is the checksum of the English it translates: the game uses the entry only" ).Append( '\n' );
			sOOut.Append( "# where its English is that one, so a mod or another release that changed a line keeps its own text. Leave it be." ).Append( '\n' );
			sOOut.Append( "# Made from the player's own STRINGS.PAK (uwdump strings-template): the original's text, not to be published as it is." ).Append( '\n' );
			sOOut.Append( "# block\tindex\ttext" ).Append( '\n' );

			// Blocks go out in ascending order, and indexes start at 1, as fHasString and Apply
			// number them.
			List<int> sOBlocks = new List<int>( pOStrings.Blocks.Keys );
			sOBlocks.Sort( );

			foreach (int snBlockId in sOBlocks)
				{
				List<string> sOStrings = pOStrings.Blocks[ snBlockId ].Strings;

				for (int snI = 1; sOStrings != null && snI < sOStrings.Count; snI++)
					{
					string sText = sOStrings[ snI ];

					// An empty English string gets no row; such a row would read as an empty text
					// anyway.
					if (string.IsNullOrEmpty( sText ))
						{
						continue;
						}

					string sKey = snBlockId.ToString( System.Globalization.CultureInfo.InvariantCulture ) + "\t" + snI.ToString( System.Globalization.CultureInfo.InvariantCulture ) + "\t";
					// Lines end with '\n' only, whatever the platform.
					string sChecksum = ChecksumMark + " " + ChecksumOf( sText ) + "\n";

					if (pbEmpty)
						{
						// The English is escaped so a multi-line string stays on one comment line.
						// The checksum sits directly before the row, and the empty row counts in
						// EmptyRows until a translator fills it.
						sOOut.Append( "# " + Escape( sText ) ).Append( '\n' ).Append( sChecksum ).Append( sKey ).Append( '\n' );
						}
					else
						{
						sOOut.Append( sChecksum ).Append( sKey ).Append( Escape( sText ) ).Append( '\n' );
						}
					}
				}

			return sOOut.ToString( );
			}

		// ---- validation -------------------------------------------------------------------------------

		/// <summary>
		/// The text's placeholders (@SS1...), sorted and joined by commas.
		/// </summary>
		public static string PlaceholderSignature( string psText )
			{
			// Example: "@SS1" and "@GI3C2" both match. Each is @, S or G, one character (S or I),
			// digits, then an optional C part such as C2.
			return fSignature( msPlaceholder, psText );
			}

		/// <summary>
		/// The text's escape and format codes (\n, %d...), sorted and joined by commas.
		/// </summary>
		public static string CodeSignature( string psText )
			{
			// Matches a backslash before a letter or digit as two characters in the text, not a
			// real line break, plus printf specifiers such as %d or %2$s. Real line breaks are
			// counted separately in Validate.
			return fSignature( msCode, psText );
			}

		static string fSignature( System.Text.RegularExpressions.Regex pORegex, string psText )
			{
			List<string> saFound = new List<string>( );

			foreach (System.Text.RegularExpressions.Match sOMatch in pORegex.Matches( psText ?? string.Empty ))
				{
				saFound.Add( sOMatch.Value );
				}

			// Sorted ordinally, so the order in the text does not matter but the count does.
			// Example: "%s %d" gives "%d,%s", and "@SS1 @SS1" differs from "@SS1".
			saFound.Sort( System.StringComparer.Ordinal );

			return string.Join( ",", saFound );
			}

		// The game's placeholders: @ plus G, S or P, one character, the number (a sign for the few below zero), then optional
		// SI and C parts.
		static readonly System.Text.RegularExpressions.Regex msPlaceholder = new System.Text.RegularExpressions.Regex(
			@"@[GSP][\s\S]-?[0-9]+(?:SI[0-9]*)?(?:C[0-9]+)?", System.Text.RegularExpressions.RegexOptions.CultureInvariant );

		// The escapes (\n, \0...) and the printf specifiers: one of them translated out or dropped is a bug a player sees.
		static readonly System.Text.RegularExpressions.Regex msCode =
			new System.Text.RegularExpressions.Regex( @"\\[A-Za-z0-9]|%[0-9]*[$]?[dfs]", System.Text.RegularExpressions.RegexOptions.CultureInvariant );

		// The blocks whose texts are checked as name formats besides block 4.
		static readonly int[] msNameBlocks = new[] { 1, 7, 10 };

		public sealed class Row
			{
			public int Line;
			public int Block;
			public int Index;
			public string Text;
			public string Checksum;

			/// <summary>
			/// Example: "3:12" for block 3, index 12. Apply and Validate use it to find a string
			/// given twice.
			/// </summary>
			public string Key
				{
				get { return Block.ToString( System.Globalization.CultureInfo.InvariantCulture ) + ":" + Index.ToString( System.Globalization.CultureInfo.InvariantCulture ); }
				}
			}

		/// <summary>
		/// One thing found checking a file's text, named by line and string.
		/// </summary>
		public sealed class Finding
			{
			public int Line;
			public string Key;
			public bool IsError;
			public string Message;

			public override string ToString( )
				{
				return (IsError ? "error" : "warning") + " line " + Line + ( string.IsNullOrEmpty( Key ) ? string.Empty : " (" + Key + ")" ) + ": " + Message;
				}
			}

		/// <summary>
		/// Checks the file against the English text the port writes: the syntax (fSkip), the duplicates, and per string: that the
		/// English has one, that it is not empty, that it translates this English (the file's checksum, UWGameTextPack.ChecksumOf),
		/// that it keeps the English's placeholders (@SS1...) and format codes (\n, %d...), the line breaks, the blanks before or
		/// after a line and the control characters; the names against the grammar (IUWGrammar.CheckName) where one is given; the
		/// pieces of the frames (fValidateFrames) and a text's own braces (fValidateSlots).
		/// </summary>
		public List<Finding> Validate( UWStrings pOEnglish, UWGame peGame, IUWGrammar pIGrammar = null, System.Func<string, string> pFrame = null,
		                               string psPluralCode = null )
			{
			// Starts from the parse's own findings, which carry a line but no key.
			List<Finding> sOFound = new List<Finding>( mOSkipped );

			fValidateFrames( sOFound, pOEnglish, pFrame, peGame );

			HashSet<string> saDone = new HashSet<string>( );

			foreach (Row sORow in Rows)
				{
				if (!fHasString( pOEnglish, sORow.Block, sORow.Index ))
					{
					fFind( sOFound, sORow, true, "the English has no string " + sORow.Key );
					continue;
					}

				// Only the first row of a key goes on to the checks below.
				if (!saDone.Add( sORow.Key ))
					{
					fFind( sOFound, sORow, true, "given twice (the later counts)" );
					continue;
					}

				string sEnglish = pOEnglish.Blocks[ sORow.Block ].Strings[ sORow.Index ] ?? string.Empty;
				string sTranslated = sORow.Text;

				if (sEnglish.Length == 0)
					{
					fFind( sOFound, sORow, true, "the English string is empty" );
					continue;
					}

				if (sORow.Checksum != null && sORow.Checksum != ChecksumOf( sEnglish ))
					{
					fFind( sOFound, sORow, true, "translates other English than this game's (checksum " + sORow.Checksum + ", this English " +
					       ChecksumOf( sEnglish ) + ") - the game shows the English; translate it anew and write the checksum anew" );
					continue;
					}

				// A text equal to the English is taken as not yet translated and skips the
				// remaining checks.
				if (sTranslated == sEnglish)
					{
					continue; // the English itself - not translated yet, and that is no bug
					}

				string sWanted = PlaceholderSignature( sEnglish );
				string sCarried = PlaceholderSignature( sTranslated );

				if (sWanted != sCarried)
					{
					fFind( sOFound, sORow, true, "placeholders [" + sCarried + "], the English has [" + sWanted + "]" );
					}

				sWanted = CodeSignature( sEnglish );
				sCarried = CodeSignature( sTranslated );

				if (sWanted != sCarried)
					{
					fFind( sOFound, sORow, true, "codes [" + sCarried + "], the English has [" + sWanted + "]" );
					}

				// A differing final line break is an error. A differing count of line breaks is
				// only a warning, and is looked at only when the final breaks agree.
				if (sEnglish.EndsWith( "\n", System.StringComparison.Ordinal ) != sTranslated.EndsWith( "\n", System.StringComparison.Ordinal ))
					{
					fFind( sOFound, sORow, true, sEnglish.EndsWith( "\n", System.StringComparison.Ordinal ) ?
					                             @"the English ends with a line break (\n), the text does not" :
					                             @"the text ends with a line break (\n), the English does not" );
					}
				else if (fCount( sEnglish, '\n' ) != fCount( sTranslated, '\n' ))
					{
					fFind( sOFound, sORow, false, fCount( sTranslated, '\n' ) + " line breaks, the English has " + fCount( sEnglish, '\n' ) );
					}

				// A piece of a frame with braces is not checked for its blanks.
				bool bPiece = sTranslated.IndexOf( '{' ) >= 0 && UWTextFragments.Find( sORow.Block, sORow.Index, peGame ) != null;

				if (!bPiece && fStartsBlank( sEnglish ) != fStartsBlank( sTranslated ))
					{
					fFind( sOFound, sORow, false, fStartsBlank( sEnglish ) ? "the English starts with a blank, the text does not" :
					                              "the text starts with a blank, the English does not" );
					}

				if (!bPiece && fEndsBlank( sEnglish ) != fEndsBlank( sTranslated ))
					{
					fFind( sOFound, sORow, false, fEndsBlank( sEnglish ) ? "the English ends with a blank, the text does not" :
					                              "the text ends with a blank, the English does not" );
					}

				// Each control character below space, other than a line break, must occur
				// somewhere in the text. Presence is checked, not count, and only the first
				// missing one is reported.
				foreach (char snC in sEnglish)
					{
					if (snC < ' ' && snC != '\n' && sTranslated.IndexOf( snC ) < 0)
						{
						fFind( sOFound, sORow, false, "the English's control character 0x" + ((int)snC).ToString( "X2", System.Globalization.CultureInfo.InvariantCulture ) + " is missing" );
						break;
						}
				}

				// With a grammar, block 4 is always checked as names. Blocks 1, 7 and 10 are
				// checked only when the text parses as a name format, and that result replaces
				// this one, which is null for them.
				string sProblem = pIGrammar != null && sORow.Block == 4 ? pIGrammar.CheckName( sTranslated ) : null;

				// The texts of the name blocks that carry a name format are checked as names too.
				if (pIGrammar != null && sORow.Block != 4 && System.Array.IndexOf( msNameBlocks, sORow.Block ) >= 0 &&
				    UWNameFormat.Parse( sTranslated, "mfncp" ) != null)
					{
					sProblem = pIGrammar.CheckName( sTranslated );
					}

				if (sProblem != null)
					{
					// pIGrammar is non-null here, since sProblem is only set when a grammar is
					// given.
					fFind( sOFound, sORow, false, "name format (" + pIGrammar.Code + "): " + sProblem );
					}

				// Plural rules come from psPluralCode, else from the grammar's code, else none.
				fValidateSlots( sOFound, sORow, psPluralCode ?? ( pIGrammar != null ? pIGrammar.Code : null ), peGame );
				}

			return new List<Finding>( sOFound.OrderBy( pOFinding => pOFinding.Line ) );
			}

		/// <summary>
		/// The text's own braces: checked against the frame the text is a piece of, or as a word beside a name in block 5;
		/// elsewhere a brace is shown as written.
		/// </summary>
		static void fValidateSlots( List<Finding> pOFound, Row pORow, string psPluralCode, UWGame peGame )
			{
			string sTranslated = pORow.Text;

			if (sTranslated.IndexOf( '{' ) < 0 && sTranslated.IndexOf( '}' ) < 0)
				{
				return;
				}

			UWTextFragments.Use sOUse = UWTextFragments.Find( pORow.Block, pORow.Index, peGame );
			int snSlots;
			string sWhat;

			if (sOUse != null)
				{
				snSlots = UWText.PlaceholderCount( UWText.English( sOUse.Frame ) );
				sWhat = "a piece of the frame " + sOUse.Frame + " (" + sOUse.Arguments + ")";
				}
			else if (pORow.Block == 5)
				{
				// Block 5's words stand beside a name, with one slot: {0}, the name.
				snSlots = 1;
				sWhat = @"a word beside a name ({0} the name)";
				}
			else
				{
				// Outside frames and block 5, a brace is only a warning.
				fFind( pOFound, pORow, false, @"a brace in a string that is no piece of a frame: the game shows it as written" );

				return;
				}

			foreach (UWMessageFormat.Problem sOProblem in UWMessageFormat.Check( sTranslated, snSlots, psPluralCode ))
				{
				fFind( pOFound, pORow, sOProblem.IsError, "slots of " + sWhat + ": " + sOProblem.Message );
				}
			}

		/// <summary>
		/// The pieces the frames' texts are laid on: for every frame of the game that leaves arguments to its pieces, each piece –
		/// the file's row or else the English – must name every argument the frame leaves out.
		/// </summary>
		void fValidateFrames( List<Finding> pOFound, UWStrings pOEnglish, System.Func<string, string> pFrame, UWGame peGame )
			{
			if (pFrame == null)
				{
				return;
				}

			List<string> saFrames = new List<string>( );

			foreach (UWTextFragments.Use sOTake in UWTextFragments.Uses)
				{
				if (sOTake.Game == peGame && !saFrames.Contains( sOTake.Frame ))
					{
					saFrames.Add( sOTake.Frame );
					}
				}

			foreach (string sFrame in saFrames)
				{
				// Read below as a comma-separated list of argument numbers; an empty result means
				// the frame leaves nothing to its pieces.
				string sLeftOut = UWTextLanguageFile.LeftOut( sFrame, pFrame( sFrame ) );

				if (sLeftOut.Length == 0)
					{
					continue; // the frame leaves nothing to its pieces
					}

				foreach (UWTextFragments.Use sOTake in UWTextFragments.Of( sFrame, peGame ))
					{
					for (int snAt = sOTake.First; snAt <= sOTake.Last; snAt++)
						{
						// Uses the file's last row for the piece, as Apply lets the later row win.
						// Without a row, the English piece is checked.
						Row sOLast = fLastRow( sOTake.Block, snAt );
						string sPiece = sOLast != null ? sOLast.Text : UWText.Block( pOEnglish, sOTake.Block, snAt );

						if (sPiece == null)
							{
							continue; // no such piece in the English
							}

						System.Collections.Generic.SortedSet<int> sOSlots = UWMessageFormat.Arguments( sPiece );

						foreach (string sNumber in sLeftOut.Split( ',' ))
							{
							if (!sOSlots.Contains( int.Parse( sNumber, System.Globalization.CultureInfo.InvariantCulture ) ))
								{
								string sKey = sOTake.Block.ToString( System.Globalization.CultureInfo.InvariantCulture ) + ":" + snAt.ToString( System.Globalization.CultureInfo.InvariantCulture );
								pOFound.Add( new Finding { Line = sOLast != null ? sOLast.Line : 0, Key = sKey, IsError = true,
								                          Message = "the frame " + sFrame + " leaves {" + sNumber + "} to its pieces (" + sOTake.Arguments +
								                                    "), this one does not name it" + ( sOLast == null ? " (the pack leaves it English)" : string.Empty ) } );
								}
							}
						}
					}
				}
			}

		/// <summary>
		/// The file's last row for a block and index; null when the pack leaves it English.
		/// </summary>
		Row fLastRow( int piBlock, int piIndex )
			{
			Row sORow = null;

			// Scans every row, so the last match wins, as it does in Apply.
			foreach (Row sORowStep in Rows)
				{
				if (sORowStep.Block == piBlock && sORowStep.Index == piIndex)
					{
					sORow = sORowStep;
					}
				}

			return sORow;
			}

		static void fFind( List<Finding> pOFound, Row pORow, bool pbError, string psMessage )
			{
			pOFound.Add( new Finding { Line = pORow.Line, Key = pORow.Key, IsError = pbError, Message = psMessage } );
			}

		static int fCount( string psText, char pcWanted )
			{
			int snCount = 0;

			foreach (char snC in psText)
				{
				if (snC == pcWanted)
					{
					snCount++;
					}
				}

			return snCount;
			}

		// A blank the game shows before or after a line's own text; the end is looked at before the trailing line breaks.
		static bool fStartsBlank( string psText )
			{
			// Only a space counts here, not a TAB.
			return psText.Length > 0 && psText[ 0 ] == ' ';
			}

		static bool fEndsBlank( string psText )
			{
			// Trailing line breaks are trimmed first, so "Hello \n" ends with a blank and
			// "Hello\n" does not.
			string sText = psText.TrimEnd( '\n' );

			return sText.Length > 0 && sText[ sText.Length - 1 ] == ' ';
			}
		}
	}
