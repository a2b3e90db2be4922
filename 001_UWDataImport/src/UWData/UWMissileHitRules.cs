namespace UWDataImport.UWData;

using System.Numerics;

using static System.Diagnostics.Debug;


//----------------------------------------------------------------------------------------
//m What a shot does when it hits something, and what someone walking into one gets
public static class UWMissileHitRules {
	/// <summary>
	/// Both ends of the band are inclusive, so ids 16 through 31 are sixteen ids.
	/// </summary>
	public const int FirstMissileObjectId = 16;
	public const int LastMissileObjectId = 31;
	//The owner value that marks the player
	public const int PlayerOwner = 1;
	//Extra reach allowed on each side when checking touch, in eighths
	public const int TouchSlackEighths = 1;
	//Walking into one, you get hit at most this often, in ticks
	public const int WalkInHitIntervalTicks = 8;


	//E Only ids in the missile band hurt what they hit
	public static bool HurtsWhatItHits(int piItemId) {
		return piItemId >= UWMissileHitRules.FirstMissileObjectId && piItemId <= UWMissileHitRules.LastMissileObjectId;
	} //HurtsWhatItHits


	//E A missile detonates when it has blast data
	public static bool Detonates(int piItemId) {
		// Only whether blast data exists matters here; the radius, damage and sound are discarded.
		int lnRadius, lnDamage, lnSound;
		return UWObjectDamageRules.TryGetBlast(piItemId, out lnRadius, out lnDamage, out lnSound);
	} //Detonates


	//----------------------------------------------------------------------------------------
	//m Hitting a person – armour turns what's dealt into what they lose

	public static int DamageAfterArmour(int piDamage, int piArmour) => UWCritterCombat.SubtractArmour(piDamage, piArmour);

	//Same loudness as hand-to-hand hits
	public static int HitSoundVolume(int piDamageBeforeArmour) => UWAttackResolution.HitVolume(piDamageBeforeArmour);

	//A hit the armour stopped entirely marks nothing
	public static bool LeavesTrace(int piDamageAfterArmour) => piDamageAfterArmour > 0;

	//Which part gets the bolt, from the height ranges of player and missile
	public static int PickPlayerBodyPart(int piPlayerFeet, int piPlayerBodyHeight, int piMissileZ, int piMissileHeight) => UWArmourProtection.PickBodyPart(piPlayerFeet, piPlayerFeet+piPlayerBodyHeight, piMissileZ, piMissileZ+piMissileHeight);

	//Whose weapon it was – the owner field; the player's value means the player, anything above it a creature, anything else nobody
	public static int AttackerOf(int piOwner) => piOwner==UWMissileHitRules.PlayerOwner ? UWMissileHitRules.PlayerOwner : ( piOwner>UWMissileHitRules.PlayerOwner ? piOwner : 0 );


	//----------------------------------------------------------------------------------------
	//m Walking into one – a usable missile of the band hurts whoever walks into it
	public static bool HurtsWhoWalksIntoIt(int piItemId, bool pbUsable) => pbUsable && UWMissileHitRules.HurtsWhatItHits(piItemId);

	//Hit if never hit before or the interval has passed
	public static bool WalkInHitDue(long plNow, long plLastHit) => plLastHit<0 || plNow-plLastHit >= UWMissileHitRules.WalkInHitIntervalTicks;

	//Whether the missile touches the player: footprints within reach and columns overlapping
	public static bool InTouchReach(int piPlayerX8, int piPlayerY8, int piPlayerFeet, int piPlayerRadius, int piPlayerHeight, int piMissileX8, int piMissileY8, int piMissileZ, int piMissileRadius, int piMissileHeight) {

		//The missile's square against the player's, plus a little slack, in eighths
		int lnReach = piPlayerRadius+piMissileRadius+UWMissileHitRules.TouchSlackEighths;
		// The offsets are signed, so the test below checks each side separately.
		int lnX = piPlayerX8-piMissileX8, lnY = piPlayerY8-piMissileY8;
		// The reach is tested as a square, not a circle, and an offset exactly equal to the reach
		// still touches. For example, radii 2 and 3 plus 1 slack give a reach of 6: an offset of 6
		// touches, 7 does not.
		if (lnX>lnReach || -lnX>lnReach || lnY>lnReach || -lnY>lnReach) {
			return false;
		}

		//And the column overlaps the player's – the missile's top reaching the player's feet, its bottom not above; a flat missile counts as one unit high
		return piMissileZ+( piMissileHeight>0 ? piMissileHeight : 1 )>=piPlayerFeet && piMissileZ<=piPlayerFeet+piPlayerHeight;
	} //InTouchReach


	//Whether the player fired it
	public static bool IsPlayersOwn(int piOwner) => piOwner==UWMissileHitRules.PlayerOwner;


	//Who sets the music – the player's own weapon, a creature's, or nobody's
	public static UWDamageMusic MusicFor(int piOwner) => piOwner==UWMissileHitRules.PlayerOwner ? UWDamageMusic.Player : ( piOwner>UWMissileHitRules.PlayerOwner ? UWDamageMusic.Creature : UWDamageMusic.None );


	//The z a flash is seated at – the missile's middle, lifted above a door that stands higher
	public static int ObjectFlashZ(int piMissileZ, int piMissileHeight, bool pbDoor, int piObjectZ) {
		// Integer division rounds the middle down. At z 10, height 5 gives 12, and height 0 leaves
		// the flash at the missile's own z.
		int lnZ = piMissileZ+piMissileHeight/2;
		// Only a door standing above that middle lifts the flash, to two units over the door's z.
		// For example, a middle of 12 and a door at 15 give 17.
		return pbDoor && piObjectZ>lnZ ? piObjectZ+2 : lnZ;
	} //ObjectFlashZ


	//----------------------------------------------------------------------------------------
	//m The orb rock
	public static bool IsOrbRock(int piItemId) => piItemId==274;


	//The orb rock smashes the orb
	public static bool SmashesOrb(int piMissileId, int piTargetId) => UWMissileHitRules.IsOrbRock(piMissileId) && piTargetId==279;

} //UWMissileHitRules
