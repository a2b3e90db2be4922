using System.Collections.Generic;

namespace UWDataImport.UWData {
// ================================================================
//  UWToolRulesUw2 — the UW2 per-tool 'use' behaviours.
//
//  Each tool behaviour is here as a pure function returning the
//  result (message lines, fuses, ...) instead of calling the text,
//  map or render code directly, so it is testable without a client.
//  Clock/audio side effects are fired by the caller — this class is
//  the pure behaviour kit.
// ================================================================
public static class UWToolRulesUw2 {

	// Tool ids (== the verb use cases).
	public const int Mandolin    = 0x123;
	public const int Flute       = 0x124;
	public const int Leeches     = 0x125;
	public const int RockHammer  = 0x128;
	public const int FishingPole = 0x12b;
	public const int OilFlask    = 0x12d;
	public const int Fountain    = 0x12e;

	// Oil: wood item ids 0xcc..0xcd + Lantern/Torch.
	private const int FirstWood = 0xcc, LastWood = 0xcd;
	private const int Lantern = 0x90, Torch = 0x91;
	private const int LitLantern = 0x94, LitTorch = 0x95;

	// Rock hammer: breakables from 0x153 (first boulder); small pieces
	// derive from id+1 up to 0x156, else the sling stone (0x10).
	private const int FirstBoulder = 0x153, MediumBoulder = 0x155,
			SmallBoulder = 0x156, SlingStone = 0x10;

	// Wood torch = Torch with quality 0x28.
	public const int WoodTorchQuality = 0x28;

	// Oil quality arithmetic.
	private const int OilFill = 0x20, FullQuality = 0x3f;

	private const int StrengthClass = 4;
	public const int LeechDice = 2;
	public const int PieceRange = 6;

	public const int LeechesString = 0xf0;       // "blood-sucking leeches burst from the ground!"
	public const int CannotOilString = 0xc1;     // "You cannot oil that, oaf!"
	private const int LitString = 0xc2, RefuelledString = 0xc3,
			FullString = 0xc4, WoodTorchString = 0xc5, TorchLines = 4;
	public const int RockBreaksString = 0x96;
	public const int NoEffectString = 0x93;
	public const int FountainDryString = 0x94;
	public const int FountainStrengthString = 0x109;
	public const int FountainRefreshString = 0xfd;
	public const int InstrumentStartString = 0x10a;  // begins to play
	public const int InstrumentEndString = 0x10b;    // trails off
	public const int FishCaughtString = 0x71;    // "You caught a fish!"
	public const int FishNoLuckString = 0x72;    // "You have no luck now."
	public const int FishNotThereString = 0x73;  // "There are no fish here."
	public const int FishGetsAwayString = 0x74;  // "The fish got away."

	// Gargoyle horn.
	public const int StopperedBottle = 0x116;  // bottle item id
	public const int StopperString = 0x8e;     // "first remove the stopper"
	public const int Horn = 0x111;             // item id
	public const int HornFailsString = 0x162;  // "The horn doesn't work anymore." (354)
	public const int HornPlayedString = 0x163; // "The horn lets out a fearsome wail." (355)
	public const int HornInstrument = 2;
	private const int HornDjinnStage = 6;

	// Key gems (0x118..0x11f).
	public const int FirstKeyGem = 0x118, LastKeyGem = 0x11f;

	// Key gem use: the gem must be used on the Large Blackrock Gem
	// (0x168) with an owner, not carried; each use records to player
	// file record 386 and shakes the screen.
	private const int LargeBlackrockGem = 0x168;
	private const int GemsXClock = 2, CastleXClock = 1, CastleGem = 4;
	public const int KeyGemFusesString = 0x153; // "...fuses together!"
	public const int KeyGemInertString = 0x15c; // "The gem appears to be inert"
	public const int KeyGemSound = 18;
	public const int KeyGemAfterSound = 42;
	public const int KeyGemAllSound = 44;
	public const int KeyGemSoundVolume = 40;
	public const int KeyGemAfterSoundVolume = 20;

	// Bones (0xc2..0xc6).
	public const int FirstBones = 0xc2, LastBones = 0xc6;

	// Pole vault.
	public const int Anvil = 0xd7, Pole = 0xd8, Gravestone = 0x165;
	public const int BonesRestString = 0x95;      // "Now rest!"
	public const int PoleTriggersString = 0xac;
	public const int PoleCannotString = 0xad;

	public static bool IsKeyGem(int piId) {
		return piId >= FirstKeyGem && piId <= LastKeyGem;
	}

	public static bool IsBones(int piId) {
		return piId >= FirstBones && piId <= LastBones;
	}

	// The switch class test: item index & 0x1f0 == 0x170, i.e. ids
	// 0x170-0x17f — not a bare range test.
	private const int SwitchClassMask = 0x1f0, SwitchClassBase = 0x170;
	public static bool IsSwitch(int piId) {
		return (piId & SwitchClassMask) == SwitchClassBase;
	}

	// Bones on a target: only the gravestone uses them up.
	public static int BonesOn(int piTargetId, out bool pbUsedUp) {
		// Any other target keeps the bones and gives the no-effect line.
		pbUsedUp = (piTargetId == Gravestone);
		return pbUsedUp ? BonesRestString : NoEffectString;
	}

	// Horn: sounds once the XClock[3] (djinn-deaf) counter has reached 6.
	public static bool HornSounds(UWPlayerFile pOFile) {
		// With no player file the horn never sounds.
		return pOFile != null
				&& UWPlayerRecordUw2.XClock(pOFile, 3) >= HornDjinnStage;
	}

	public struct KeyGemResult {
		public List<int> Lines;  // message line ids to emit
		public bool Fused;       // the gem fused
		public bool AllUsed;     // record 386 reached 0xff
		public int ShakeRounds;  // ((count*4)&0xff)<<1 — screen shake
	}

	public static KeyGemResult UseKeyGem(UWObject pOKeyGem, int piTargetId,
			bool pbCarried, UWPlayerFile pOFile) {
		KeyGemResult result = new KeyGemResult { Lines = new List<int>() };
		// A missing file or gem, a carried gem, a wrong target or a zero owner yields only the
		// inert line and leaves the player file untouched.
		bool inert = (pOFile == null) || (pOKeyGem == null) || pbCarried
				|| piTargetId != LargeBlackrockGem || pOKeyGem.Owner == 0;
		if (inert) {
			result.Lines.Add(KeyGemInertString);
			return result;
		}
		int p = (pOKeyGem.ID & 0xf) - 7;  // 1..8 gem index
		// Gem 4 (id 0x11b, 0xb - 7) also bumps the castle counter. That counter is separate from
		// the shared gem count read next.
		if (p == CastleGem) {
			UWPlayerRecordUw2.SetXClock(pOFile, CastleXClock,
					UWPlayerRecordUw2.XClock(pOFile, CastleXClock) + 1);
		}
		int count = UWPlayerRecordUw2.XClock(pOFile, GemsXClock);
		// The shake uses the count from before this use and is kept to one byte. Count 3 gives
		// 12<<1 = 24; count 40 gives 160<<1 = 320, masked to 64.
		result.ShakeRounds = ((count << 2 & 255) << 1) & 255;
		result.Lines.Add(KeyGemFusesString);
		int n = count + 1;
		UWPlayerRecordUw2.SetXClock(pOFile, GemsXClock, n);
		// The second line is offset by the new count, so the first fusion emits 0x153 and then
		// 0x154.
		result.Lines.Add(KeyGemFusesString + n);
		int bit = p;
		// Only gem indices 6 and 7 pass this test, since p is at most 8. 0xd - bit swaps them, so
		// gem 6 takes bit 7 and gem 7 takes bit 6.
		if ((bit & 6) == 6) {
			bit = 0xd - bit;
		}
		// The bit index is bit - 1, in 0..7, so record 0x182 collects one bit per gem. All eight
		// set gives 0xff and AllUsed.
		int bits = UWPlayerRecordUw2.GetNumbered(pOFile, 0x182) | (1 << (bit - 1));
		UWPlayerRecordUw2.SetNumbered(pOFile, 0x182, bits & 255);
		// Record 6 keeps the zero-based bit of the gem just used.
		UWPlayerRecordUw2.SetNumbered(pOFile, 6, bit - 1);
		result.Fused = true;
		result.AllUsed = ((bits & 255) == 255);
		return result;
	}

	// The fountain animations: low 4 bits 9 in the 0x1c* block.
	public static bool IsFountainAnimation(int piId) {
		// Among ids below 0x200 this matches 0x1c9, 0x1d9, 0x1e9 and 0x1f9.
		return (piId & 0x1c0) == 0x1c0 && (piId & 0xf) == 9;
	}

	public static bool IsBoulder(int piId) {
		return piId >= FirstBoulder && piId <= SmallBoulder;
	}

	public struct OilResult {
		public int Message;     // line id to emit
		public bool Changes;    // the oiled item's class/quality changes
		public int NewId;       // Lantern/Torch
		public int NewQuality;  // wood = WoodTorchQuality(0x28); fill = 0x20 steps; FULL = 0x3f
		public bool FlaskUsed;  // the flask is consumed
	}

	public static OilResult Oil(int piId, int piQuality) {
		// Torch lines sit four ids after the lantern ones, so a refuelled torch gives 0xc3 + 4 =
		// 0xc7. Wood returns before baseSel is used.
		int baseSel = (piId == Lantern || piId == LitLantern) ? 0 : 4;
		if (piId >= FirstWood && piId <= LastWood) {
			return new OilResult { Message = WoodTorchString, Changes = true,
					NewId = Torch, NewQuality = WoodTorchQuality, FlaskUsed = true };
		}
		if (piId == Lantern || piId == Torch) {
			if (piQuality == FullQuality) {
				return new OilResult { Message = baseSel + FullString };
			}
			// Below 0x20 one flask adds 0x20, so 0x10 becomes 0x30. From 0x20 up it tops out at
			// 0x3f, so 0x25 becomes 0x3f.
			return new OilResult { Message = baseSel + RefuelledString, Changes = true,
					NewId = piId, NewQuality = (piQuality < OilFill)
							? piQuality + OilFill : FullQuality, FlaskUsed = true };
		}
		// Lit items are not refilled and the flask is kept.
		if (piId == LitLantern || piId == LitTorch) {
			return new OilResult { Message = baseSel + LitString };
		}
		return new OilResult { Message = CannotOilString };
	}

	public struct RockPiece { public int ObjectId; public int Quantity; }

	// Returns the pieces a hammer hit yields (nothing for non-breakables).
	public static List<RockPiece> BreakRock(int piId, out bool pbBroken) {
		List<RockPiece> drops = new List<RockPiece>();
		pbBroken = IsBoulder(piId);
		if (!pbBroken) {
			return drops;
		}
		// The piece count is the random term plus 0x155 - id + 1. That adds 3 for 0x153 and 1 for
		// 0x155, and nothing for 0x156, which relies on the random term alone.
		for (int drop = UWRandom.Next(2) + (MediumBoulder - piId) + 1; drop > 0; drop--) {
			// Each piece is id + 1 + roll. Anything past 0x156 becomes a stack of (roll % 6) + 3
			// sling stones.
			int nxt = piId + UWRandom.Next(2) + 1;
			drops.Add(nxt > SmallBoulder
					? new RockPiece { ObjectId = SlingStone, Quantity = (UWRandom.Next(32768) % 6) + 3 }
					: new RockPiece { ObjectId = nxt });
		}
		return drops;
	}

	// The fountain: missing or quality 0 -> the dry line; an enchanted
	// fountain with major 4 -> the strength line; otherwise the drink
	// line. The caller applies the spell.
	public static int FountainLine(UWObject pOFountain,
			System.Collections.Generic.IList<UWObject> pORecords,
			out bool pbSpell, out int piMajor, out int piEffect) {
		pbSpell = false;
		piMajor = -1;
		piEffect = 0;
		if (pOFountain == null || pOFountain.Quality == 0) {
			return FountainDryString;
		}
		UWObject spell; bool corroded;
		// A fountain whose spell does not decode still gives the drink line, with pbSpell left
		// false.
		if (!UWObjectMechanics.TryDecodeSpell(pOFountain, pORecords, false, out spell,
				out piMajor, out piEffect, out corroded)) {
			return FountainRefreshString;
		}
		pbSpell = true;
		return piMajor == 4 ? FountainStrengthString : FountainRefreshString;
	}
}

}
