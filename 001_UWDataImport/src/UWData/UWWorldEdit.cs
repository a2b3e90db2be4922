using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{

//
// The bookkeeping that has to accompany any change to what holds an object
//
// UWWorldEdit is the single place that puts objects onto tiles, moves them and takes them off again. The
// tile lists, the level's object slots and anything listening for changes are all kept up to date here, so
// they cannot disagree.
//
public sealed class UWWorldEdit
{
	//
	// Where the two ends of the link live. The object and tile queries are passed in rather than found from
	// a Data, so a level can be read on its own.
	//
	public UWWorldEdit (UWTileQueries poQueries)
	{
		Queries = poQueries;
	}

	//
	// The tile and object queries of the level being edited
	//
	public UWTileQueries Queries
	{
		get;
	}

	//
	// The level those queries read, if any
	//
	public UWLevel Level
	{
		get
		{
			return Queries == null ? null : Queries.Level;
		}
	}

	//
	// The objects the player is carrying and holding, which occupy static slots. Supplied by the host rather
	// than found here, because the inventory is not part of the level.
	//
	public Func<int> CarriedObjectCount
	{
		get;
		set;
	}

	//
	// Where the culling is taken from when nothing else is known: the window is built around the tile the
	// player is standing in. Supplied by the host, which keeps the party.
	//
	public Func<UWTilePos> PlayerTile
	{
		get;
		set;
	}

	//
	// Where output messages go
	//
	public Action<string> Log
	{
		get;
		set;
	}

	//
	// Hands an object that is about to go under water to whatever knows how to do that
	//
	// It is an action rather than a call so UWWorldEdit does not reach into the editor, and so a level can
	// still be read without one.
	//
	public Action<UWObject, int, int> PutInWater
	{
		get;
		set;
	}

	//
	// Where an object lands, so each end of the link can be maintained
	//
	public enum Arrival
	{
		Moved,      // from somewhere else, which forgets it there
		Landed,     // fell onto this tile, goes at the head
		Created,    // it did not exist before now
		PutAtPoint, // wherever the player pointed
		PutDown,    // the player is placing it; goes to the end
		InPlace,    // back where it was, at the index it is stored at
	}

	//
	// Whether an arrival takes the head of its tile's list rather than the end of it
	//
	// Everything but putting down and putting back in place goes to the head. Keeping this in one place is
	// what makes it impossible for two paths to disagree about it.
	//
	public static bool JoinsAtHead (Arrival peArrival)
	{
		return peArrival != Arrival.PutDown && peArrival != Arrival.InPlace;
	}

	//
	// Adds an object to a tile's list at the correct end for how it arrived
	//
	// It does nothing about the slot or listeners; those belong to the whole move, and this is only the share
	// of it every caller has in common.
	//
	private static void fLink (UWTile pOTile, UWObject pOObject, Arrival peArrival, int piInPlaceAt)
	{
		List<UWObject> oObjects = pOTile.ObjectsInTile;

		if (peArrival == Arrival.InPlace)
		{
			// Back to the spot it came from, or the end when that spot is no longer in the list.
			oObjects.Insert (piInPlaceAt < 0 || piInPlaceAt > oObjects.Count ? oObjects.Count : piInPlaceAt, pOObject);
			return;
		}

		if (UWWorldEdit.JoinsAtHead (peArrival))
			oObjects.Insert (0, pOObject);
		else
			oObjects.Add (pOObject);
	}

	//
	// Where an object sits within its tile's contents, or -1 if it is not in one
	//
	public int ListIndexOf (UWObject pOObject)
	{
		UWTile oTile = Queries != null ? Queries.FindTileHolding (pOObject) : null;
		return oTile == null ? -1 : oTile.ObjectsInTile.IndexOf (pOObject);
	}

	//
	// Raised once an object has been put onto a tile
	//
	public event Action<UWObject, int, int> ObjectPlaced;

	//
	// Raised once something has been taken off the level, AFTER it has truly been taken off
	//
	public event Action<UWObject> ObjectRemoved;

	//
	// Raised once an object has come off one tile and settled on another, so the part of the editor that
	// draws it on the map can give up the old spot and show the new one.
	//
	public event Action<UWObject, int, int, int, int> ObjectMoved;

	//
	// Raised once the level has been emptied of everything
	//
	public event Action LevelCleared;

	//
	// Reserves space for an object about to be added, displacing something more expendable when the level is full
	//
	// Re-adding an object already on a tile needs no room. What is still full after the local culling is a
	// level that really cannot take it, and the caller is then refused.
	//
	// * UWObjectLimitRules.Cull — the eligibility rules.
	//
	public bool ReserveSlot (UWObject pOObject)
	{
		// Level is null whenever Queries is, so Queries can be used once Level has been checked.
		// An object already on a tile holds its slot and only changes place.
		if (pOObject == null || Level == null || Queries.FindTileHolding (pOObject) != null)
			return true;

		bool lbNeedsMobile = UWObjectLimitRules.NeedsMobileSlot (pOObject);

		if (UWObjectLimitRules.HasFreeSlot (Level, lbNeedsMobile, fHeldStaticSlots ()))
			return true;

		UWTilePos oCentre = fPlayerTile ();
		// The window reaches 3 tiles around the player. At most 5 objects go when a mobile slot is
		// wanted and 10 when a static one is.
		int liCulled = UWObjectLimitRules.Cull (Level, oCentre.X, oCentre.Y, 3, lbNeedsMobile ? 5 : 10, fCullsForSpace, fRemoveCulled);

		// Culling can leave the level still full, and the caller is refused only on this second
		// check.
		bool lbNowFree = UWObjectLimitRules.HasFreeSlot (Level, lbNeedsMobile, fHeldStaticSlots ());
		Log?.Invoke (String.Format ("Level {0} full ({1} slots): culled {2}, {3}", Level.LevelNumber, lbNeedsMobile ? "mobile" : "static", liCulled, lbNowFree ? "slot free" : "object " + pOObject.ID + " refused"));

		return lbNowFree;
	}

	//
	// Makes room on the level for the objects the player is carrying, culling what is expendable around the
	// player
	//
	// Returns how many had to go.
	//
	// * UWObjectLimitRules.Cull — the eligibility rules.
	//
	public int MakeRoomForInventory (int piCarriedObjects, int piPlayerTileX, int piPlayerTileY)
	{
		if (Level == null || piCarriedObjects <= 0)
			return 0;

		return UWObjectLimitRules.MakeRoomForInventory (Level, piPlayerTileX, piPlayerTileY, piCarriedObjects, fCullsForSpace, fRemoveCulled);
	}

	//
	// The working slots things already added have taken, for the arithmetic that says what is still free
	//
	private int fHeldStaticSlots ()
	{
		// Carried objects and live effects take static slots that the level's own count does not
		// show. With 4 carried and 2 effects, 6 are held.
		return (CarriedObjectCount == null ? 0 : CarriedObjectCount ()) + mOEffectSlots.Count;
	}

	//
	// How many working slots effect-objects are holding right now
	//
	public int EffectSlotsHeld
	{
		get
		{
			return mOEffectSlots.Count;
		}
	}

	//
	// Takes a working slot for an effect-object the editor is about to create
	//
	// An effect-object is added directly rather than through ReserveSlot, so counting what effects hold keeps
	// the reservation above honest.
	//
	// Returns false when there is no room, which a caller can treat as a refusal.
	//
	public bool TryTakeEffectSlot (out int piToken)
	{
		piToken = 0;

		if (Level == null || !UWObjectLimitRules.HasFreeSlot (Level, false, fHeldStaticSlots ()))
			return false;

		// Pre-increment makes the first token 1, so the 0 given out on failure never names a live
		// token.
		piToken = ++miLastEffectToken;
		mOEffectSlots.Add (new KeyValuePair<int, int> (piToken, Level.TakeStaticSlot ()));

		return true;
	}

	//
	// Gives an effect its slot back once it has gone out
	//
	// By token rather than by slot, so however many effects are taken and returned together each comes back to
	// the hole it took.
	//
	public void ReleaseEffectSlot (int piToken)
	{
		int liIndex = mOEffectSlots.FindIndex (pOEntry => pOEntry.Key == piToken);

		if (liIndex < 0)
			return;

		int liSlot = mOEffectSlots[liIndex].Value;
		mOEffectSlots.RemoveAt (liIndex);

		// A slot of 0 is still counted while its token is held, but it is never handed back to the
		// level.
		if (liSlot > 0 && Level != null)
			Level.ReturnStaticSlot (liSlot);
	}

	//
	// Gives back every slot held and forgets the tokens
	//
	// For when the whole level is being taken apart rather than one effect ending.
	//
	public void ReleaseAllEffectSlots ()
	{
		// Walks backwards because each release removes its own entry, so the entries not yet
		// visited keep their indices.
		for (int liIndex = mOEffectSlots.Count - 1; liIndex >= 0; liIndex--)
			ReleaseEffectSlot (mOEffectSlots[liIndex].Key);
	}

	//
	// Where the player is standing, for whatever is reserving room and knows nowhere else to look
	//
	private UWTilePos fPlayerTile ()
	{
		// With no host callback, the centre is off the map, so the culling window takes in no
		// tiles and nothing is culled.
		return PlayerTile == null ? NoPlayerTile : PlayerTile ();
	}

	//
	// Culls expendable objects around where the player is standing, judged within piRange and up to piLimit
	//
	// Returns how many went.
	//
	// * UWObjectLimitRules.Cull — the eligibility rules.
	//
	public int CollectGarbage (int piRange, int piLimit)
	{
		if (Level == null)
			return 0;

		UWTilePos oCentre = fPlayerTile ();

		// piRange is used both for the window and for eligibility, whereas culling for space
		// always judges within 3.
		return UWObjectLimitRules.Cull (Level, oCentre.X, oCentre.Y, piRange, piLimit, pOCandidate => UWObjectLimitRules.Culls (pOCandidate, piRange, Queries.Data != null ? Queries.Data.CommonObjectProperties : null, Level.Masterlist), fRemoveCulled);
	}

	//
	// Whether an object may make room for something else, judged within the range used when space is needed
	//
	private bool fCullsForSpace (UWObject pOCandidate)
	{
		return UWObjectLimitRules.Culls (pOCandidate, 3, Queries.Data != null ? Queries.Data.CommonObjectProperties : null, Level.Masterlist);
	}

	//
	// Removes a culled object from the tile it was found on
	//
	private void fRemoveCulled (UWObject pOCulled, int piTileX, int piTileY)
	{
		// Remove finds the tile from the object's own coordinates, so they are set to the tile the
		// cull found it on first.
		pOCulled.TileX = piTileX;
		pOCulled.TileY = piTileY;

		Remove (pOCulled);
	}

	//
	// What came of placing an object
	//
	public enum PlaceResult
	{
		Refused,   // nothing went there
		Placed,
		Swallowed, // it was taken off again the moment it arrived, because the tile swallows it
	}

	//
	// Adds an object to a level one has been placed somewhere on
	//
	// Everything an object needs for being on a level at all is done here and done the same whichever editor
	// asked for it:
	//
	//	- a tile that does not exist on this level, or is solid, is refused
	//	- a water tile puts it in the water before it is considered as landing on one
	//	- an object the tile swallows is taken back off again
	//	- an animated object is added to the level's animations
	//
	public PlaceResult Place (UWObject pOObject, int piTileX, int piTileY, int piXPos, int piYPos, int piZPos, bool pbCanSink, Arrival peArrival, int piInPlaceAt = -1)
	{
		UWTile oTile = Level != null ? Level.GetTile (piTileX, piTileY) : null;

		if (pOObject == null || oTile == null || oTile.TileType == UWTile.TileTypeEnum.Solid)
			return PlaceResult.Refused;

		//
		// A full level makes room by displacing something more expendable. An object already on this level
		// needs nothing: it is only moving.
		//
		if (!ReserveSlot (pOObject))
			return PlaceResult.Refused;

		// An object still on a tile leaves it before joining the new one.
		if (Unlink (Queries, pOObject))
			Level.Animations.Remove (pOObject);

		//
		// An NPC not yet in the masterlist is given a free mobile slot.
		//
		if (pOObject is UWNpc lOPlaced && Level.Masterlist != null && Level.Masterlist.IndexOf (pOObject) < 0)
		{
			int liNumber;

			Level.TryPlaceInFreeMobileSlot (pOObject, out liNumber);
		}

		pOObject.TileX = piTileX;
		pOObject.TileY = piTileY;
		// The casts keep only the low 16 bits, so a negative or oversized position wraps.
		pOObject.XPos = (ushort)piXPos;
		pOObject.YPos = (ushort)piYPos;
		pOObject.ZPos = piZPos;

		//
		// Once the object claims its tile, test if it should be placed on water
		//
		if (pbCanSink && !(pOObject is UWNpc) && PutInWater != null && Queries.IsWaterTile (oTile))
			PutInWater (pOObject, piTileX, piTileY);

		//
		// Settle whether it will hold itself there BEFORE it joins the tile
		//
		bool lbSwallowed = pbCanSink && !(pOObject is UWNpc) && Queries.TileSwallows (oTile, pOObject);
		fLink (oTile, pOObject, peArrival, piInPlaceAt);

		//
		// An object that animates has to be known to the level's animations to run.
		//
		if (UWObjectIds.IsAnimated (pOObject.ID))
			Level.Animations.Add (pOObject, -1, piTileX, piTileY);

		//
		// Tell anything that is keeping its own record of what is on the level what has happened, now the
		// object is where it stays.
		//
		ObjectPlaced?.Invoke (pOObject, piTileX, piTileY);

		//
		// A swallowed object is taken off again only once its placement has been reported.
		//
		if (!lbSwallowed)
			return PlaceResult.Placed;

		// ObjectPlaced has already fired, so listeners see a placed event followed by a removed
		// one. The slot reserved above is not given back.
		oTile.ObjectsInTile.Remove (pOObject);
		Level.Animations.Remove (pOObject);

		ObjectRemoved?.Invoke (pOObject);

		return PlaceResult.Swallowed;
	}

	//
	// Gives an object a static number on the level and stores it there in the masterlist
	//
	// Returns 0 when there is no number to be had.
	//
	public int TakeStaticNumber (UWObject pOObject)
	{
		if (pOObject == null || Level == null || Level.Masterlist == null || !ReserveSlot (pOObject))
			return 0;

		List<UWObject> oMaster = Level.Masterlist;

		//
		// A number still held by an object on a tile is skipped; one the list does not reach yet is padded out
		// to.
		//
		int liNumber = Level.TakeStaticSlot ();

		while (liNumber > 0)
		{
			// With 5 entries and number 8, entries 5 to 8 are padded with null and the object is
			// stored at 8.
			if (liNumber >= oMaster.Count || oMaster[liNumber] == null || Queries.FindTileHolding (oMaster[liNumber]) == null)
			{
				while (oMaster.Count <= liNumber)
					oMaster.Add (null);

				oMaster[liNumber] = pOObject;

				return liNumber;
			}

			liNumber = Level.TakeStaticSlot ();
		}

		// No free number came back, so the masterlist is left unchanged.
		return 0;
	}

	//
	// Hands a static number back to the level
	//
	public void ReturnStaticNumber (int piIndex)
	{
		// 0 stands for no number, so it is never handed back.
		if (Level != null && piIndex > 0)
			Level.ReturnStaticSlot (piIndex);
	}

	//
	// Adds an object to the head of a tile's contents, without any of what placing on a level involves
	//
	// For an object arriving from somewhere that is not the level at all, so there is no slot to take and
	// no water or swallowing to consider; only the placement is reported. Placed objects are required to
	// come in through Place.
	//
	public bool AddAtHead (UWObject pOObject, int piTileX, int piTileY)
	{
		UWTile oTile = Level != null ? Level.GetTile (piTileX, piTileY) : null;

		if (pOObject == null || oTile == null || oTile.ObjectsInTile == null)
			return false;

		pOObject.TileX = piTileX;
		pOObject.TileY = piTileY;
		// Created joins at the head of the tile's list.
		fLink (oTile, pOObject, Arrival.Created, -1);

		ObjectPlaced?.Invoke (pOObject, piTileX, piTileY);

		return true;
	}

	//
	// Takes an object off the tile it is on and out of the level's animations, and reports it removed
	//
	// Returns whether it was really on the level, on its tile or held elsewhere.
	//
	public bool Remove (UWObject pOObject, bool pbHeldElsewhere = false)
	{
		// The tile is taken from the object's recorded coordinates, not searched for, so stale
		// coordinates miss the tile that really holds it.
		if (pOObject == null || Level == null || Level.TileData == null || !new UWTilePos (pOObject.TileX, pOObject.TileY).IsOnMap)
			return false;

		UWTile oTile = Level.GetTile (pOObject.TileX, pOObject.TileY);

		bool lbOnTile = oTile != null && oTile.ObjectsInTile.Remove (pOObject);
		fNoteWanderer (pOObject, "removed");

		// This and the event happen even when the object was not in the tile's list.
		Level.Animations.Remove (pOObject);

		ObjectRemoved?.Invoke (pOObject);

		// An object the caller says is held elsewhere counts as having been on the level, even
		// though no tile list held it.
		bool lbWasOnLevel = lbOnTile || pbHeldElsewhere;

		//
		// Only an NPC that was really on the level gives its mobile slot back.
		//
		if (lbWasOnLevel && pOObject is UWNpc)
			Level.ReleaseMobileSlot (pOObject);

		return lbWasOnLevel;
	}

	//
	// Notes in the trap log when a spawned NPC is taken off, with the methods that led there
	//
	private void fNoteWanderer (UWObject pOObject, string psHow)
	{
		UWNpc oNpc = pOObject as UWNpc;

		if (oNpc == null || !oNpc.NPCSpawned)
			return;

		System.Text.StringBuilder oCallers = new System.Text.StringBuilder ();
		// Skipping two frames leaves out this method and its direct caller. At most five frames
		// are named.
		System.Diagnostics.StackFrame[] oFrames = new System.Diagnostics.StackTrace (2, false).GetFrames ();

		for (int liIndex = 0; oFrames != null && liIndex < oFrames.Length && liIndex < 5; liIndex++)
		{
			System.Reflection.MethodBase oMethod = oFrames[liIndex].GetMethod ();

			if (oMethod == null)
				continue;

			if (oCallers.Length > 0)
				oCallers.Append (" < ");

			oCallers.Append (oMethod.DeclaringType != null ? oMethod.DeclaringType.Name + "." : "").Append (oMethod.Name);
		}

		UWTrapLog.Note (String.Format ("{0}: wanderer id 0x{1:X}, object {2}, hp {3}, on {4}/{5}, by {6}",
			psHow, oNpc.ID, Level != null && Level.Masterlist != null ? Level.Masterlist.IndexOf (oNpc) : -1, oNpc.HitPoints, oNpc.TileX, oNpc.TileY, oCallers));
	}

	//
	// Takes an object off whatever tile holds it, giving an NPC's mobile slot back, without reporting it
	// removed
	//
	public bool Forget (UWObject pOObject)
	{
		// Unlike Remove, this leaves the animations alone and raises no ObjectRemoved.
		bool lbRemoved = Unlink (Queries, pOObject);

		if (lbRemoved)
			fNoteWanderer (pOObject, "died");

		if (lbRemoved && pOObject is UWNpc && Level != null)
			Level.ReleaseMobileSlot (pOObject);

		return lbRemoved;
	}

	//
	// Puts an object onto another tile, taking it off the one it was on, and reports the move when the tile
	// changed
	//
	public void Move(UWObject pOObject, int piTileX, int piTileY)
	{
		UWTile oFrom;

		// The tile's Z is compared with the tile Y coordinate. fRelink succeeds even when the tile
		// did not change, so the event is kept to real moves.
		if (fRelink (Queries, pOObject, piTileX, piTileY, out oFrom) && (oFrom.X != piTileX || oFrom.Z != piTileY))
		{
			//
			// Anything which keeps its own record of where objects are must hear about the move.
			//
			ObjectMoved?.Invoke (pOObject, oFrom.X, oFrom.Z, piTileX, piTileY);
		}
	}

	//
	// Takes an object off the tile that holds it
	//
	// Static to reflect that no level is involved at all: queries are passed rather than a Level.
	//
	public static bool Unlink (UWTileQueries pOQueries, UWObject pOObject)
	{
		UWTile oHeld = pOQueries != null ? pOQueries.FindTileHolding (pOObject) : null;
		return oHeld != null && oHeld.ObjectsInTile.Remove (pOObject);
	}

	//
	// Puts an object onto the tile it has been moved to
	//
	public static bool Relink (UWTileQueries pOQueries, UWObject pOObject, int piTileX, int piTileY)
	{
		UWTile oFrom;

		return fRelink (pOQueries, pOObject, piTileX, piTileY, out oFrom);
	}

	//
	// The one shared move, reporting where the object had come off
	//
	// An object already on the destination keeps its place in the list, but its position is still set.
	//
	private static bool fRelink (UWTileQueries pOQueries, UWObject pOObject, int piTileX, int piTileY, out UWTile pOFrom)
	{
		pOFrom = null;

		if (pOQueries == null || pOObject == null)
			return false;

		// The destination is checked before the object is touched, so a bad tile leaves it where
		// it was.
		if (pOQueries.GetTile (piTileX, piTileY) == null)
			return false;

		UWTile oHeld = pOQueries.FindTileHolding (pOObject), oTarget = pOQueries.GetTile (piTileX, piTileY);

		// An object on no tile is not linked anywhere, and its coordinates are left alone.
		if (oHeld == null)
			return false;

		if (oHeld != oTarget)
		{
			//
			// Moved from another tile.
			//
			oHeld.ObjectsInTile.Remove (pOObject);
			fLink (oTarget, pOObject, Arrival.Moved, -1);
		}

		// These are set even when the tile is unchanged, so they agree with the tile the object is
		// in.
		pOObject.TileX = piTileX;
		pOObject.TileY = piTileY;

		pOFrom = oHeld;

		return true;
	}

	//
	// Empties every tile's contents and resets the level's object store
	//
	public void WipeAll ()
	{
		for (int liIndex = 0; Level != null && Level.TileData != null && liIndex < Level.TileData.Length; liIndex++)
		{
			UWTile oTile = Level.TileData[liIndex];

			if (oTile != null && oTile.ObjectsInTile != null)
				oTile.ObjectsInTile.Clear ();
		}

		// Effect slots are not given back here; ReleaseAllEffectSlots does that.
		if (Level != null)
			Level.ResetObjectStore ();

		// This is raised even when there was no level to clear.
		LevelCleared?.Invoke ();
	}

	//
	// What stands in for the player's position where there is none to ask
	//
	// Off the map, so nothing is ruled in by it.
	//
	private static readonly UWTilePos NoPlayerTile = new UWTilePos (-100, -100);

	//
	// The last token handed out for an effect slot
	//
	private int miLastEffectToken;

	//
	// The working slots effect-objects hold, by token
	//
	private readonly List<KeyValuePair<int, int>> mOEffectSlots = new List<KeyValuePair<int, int>> ();
}

}
