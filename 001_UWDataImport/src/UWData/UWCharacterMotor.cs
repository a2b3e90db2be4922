using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
// Sweeps a circle across the tile map and slides it along whatever it touches. Walls come in
// as segments: a closed side is a segment lying in one tile boundary, and an open diagonal
// supplies a segment along its slanted edge, so both slide the circle the same way. Solid
// objects add the four sides of their box. The circle steps up onto floors no more than a
// step above its feet and falls off drops deeper than that.
public sealed class UWCharacterMotor
{
	public double X;
	public double Y;
	public double Zf;
	public double Vx;
	public double Vy;
	public double Vz;
	public double Gravity;

	public int SelfIndex = 1;
	public double Radius = DefaultRadius;
	public int Step = DefaultStep;
	public int Height = DefaultHeight;
	public bool Grounded = true;
	// Stops a grounded move that would take the feet off a drop deeper than a step.
	public bool HoldAtLedges;
	// Leaves a character that walks off a ledge without gravity.
	public bool NoFall;
	// Negative for no bounce; otherwise the share, in fifteenths, of the speed kept off a wall.
	public int WallBounce = -1;
	public bool OnObject { get; private set; }
	public int GroundTerrain { get; private set; }
	public double LandedVz { get; private set; }
	public bool HitCeiling { get; private set; }
	public double WallImpact { get; private set; }
	// Set when a stretch was taken back because of a ledge or missing headroom.
	public bool StepHeld { get; private set; }
	// Set when the last move or advance met a wall or object.
	public bool Touched { get; private set; }
	public readonly List<double> Contacts = new List<double>(16);

	public const double DefaultRadius = 0.25;
	public const double Skin = 0.001953125; // kept between the circle and a wall it touches
	public const int MaxPasses = 4;
	public const double MaxStretch = 0.25;
	public const double Grazing = 1e-06;
	public const int DefaultStep = 8;
	public const int DefaultHeight = 23;

	public const double MaxRise = 8;
	public const int RisingBand = DefaultStep * 2;

	public const int SlopeHold = DefaultStep * 2;

	// Held this far off the side of a solid object.
	public const double ObjectPad = 0.125;

	// The object class of trigger objects.
	public const int TriggerClass = 6;

	// Extra reach when asking whether an object is touched.
	public const double TouchSlack = 0.00390625;

	private readonly IUWMotionWorld mOWorld;
	private readonly UWCommonObjectProperties mOProperties;
	// Handed to every body the motor finds; a result of true leaves that body out.
	public Func<int, UWMotionBody, bool> PassesThrough;
	public const int PushSpeed = 235;

	// Past this angle off the wall a bouncing character leaves at the angle it came in.
	public const double HeadOnBounceDegrees = 67.5;
	// A wall met within this angle of head on takes the whole speed as its impact.
	public const double GrazeFromHeadOnDegrees = 60;

	private bool mbLandedTouch;
	private bool mbGroundObject;
	private int miGroundTerrain;

	// The direction of the last stretch, as a unit vector.
	private double mfTryX, mfTryY;
	private const int Blocked = 0;
	private const int Ledge = -1;
	private readonly List<Segment> mOSegments = new List<Segment>(64);
	private readonly List<Segment> mOMerged = new List<Segment>(64);
	private readonly List<Box> mOBoxes = new List<Box>(32);
	private readonly List<UWMotionBody> mOBodies = new List<UWMotionBody>(16);
	private readonly List<Box> mOPushed = new List<Box>(4);

	// Objects to be triggered or used once the move is over.
	private readonly List<Box> mOTouched = new List<Box>(4);

	// Objects already touched since the circle last changed cell.
	private readonly HashSet<int> mOLeaning = new HashSet<int>();

	// The cell the circle last stood in, in eighths of a tile.
	private int miCellX = int.MinValue;

	// Where the last fall began and ended, so trigger objects passed on the way down still fire.
	private double mfFallFrom = double.NaN;
	private double mfFallTo = double.NaN;

	private int miCellY = int.MinValue;
	private int miContactOwner = -1;
	// The height of the feet before the current step of a fall.
	private double mfFeetBefore = double.NegativeInfinity;

	private bool[] mbUsed = new bool[64];

	public UWCharacterMotor(IUWMotionWorld pOWorld) : this(pOWorld, null)
	{
	}

	public UWCharacterMotor(IUWMotionWorld pOWorld, UWCommonObjectProperties pOProperties)
	{
		mOWorld = pOWorld;
		mOProperties = pOProperties;
	}

	public int Z
	{
		// The small bias lets a height a hair under a whole number read as that number.
		get { return (int)Math.Floor(Zf + 1e-9); }
	}

	public void Place(double pfX, double pfY, double pfZ)
	{
		X = pfX; Y = pfY; Zf = pfZ;
		fRest();
		fMarkCell();
	}

	// Places the motor with its feet on the floor at the point.
	public void PlaceOnFloor(double pfX, double pfY)
	{
		X = pfX; Y = pfY;
		int iCode, iLayout, iKind;
		if (mOWorld.TryGetTile((int)Math.Floor(pfX), (int)Math.Floor(pfY), out iCode, out iLayout, out iKind))
		{
			// This takes the flat floor height of the tile; fSettle then moves the feet onto a
			// slope or an object. If the point is off the map, Zf is left as it was.
			Zf = (iLayout & 15) * 64;
		}
		fRest();
		fSettle();
		fMarkCell();
	}

	// Records the cell the circle stands in, so standing still there does not read as entering it.
	private void fMarkCell()
	{
		miCellX = (int)Math.Floor(X * 8);
		miCellY = (int)Math.Floor(Y * 8);
	}

	// Back on the ground and standing still.
	private void fRest()
	{
		Grounded = true;
		Vz = 0f;
		Gravity = 0f;
	}

	// Removes from the velocity the part heading into each contact of the last move.
	public void DropSpeedIntoContacts()
	{
		for (int i = 0; i + 1 < Contacts.Count; i += 2)
		{
			double nx = Contacts[i], ny = Contacts[i + 1];
			double d = Vx * nx + Vy * ny;
			if (d < 0) { Vx -= nx * d; Vy -= ny * d; }
		}
		if (Vx * Vx + Vy * Vy < 1e-18) { Vx = 0f; Vy = 0f; }
	}

	public void Jump(double pfVz, double pfGravity)
	{
		Grounded = false;
		Vz = pfVz;
		Gravity = pfGravity;
	}

	public bool Move(double pfDx, double pfDy)
	{
		fBegin();
		double fLength = Math.Sqrt(pfDx * pfDx + pfDy * pfDy);
		// Example: a move of length 0.6 is taken as 3 stretches of 0.2, each followed by a settle
		// and a touch check.
		int iParts = Math.Max(1, (int)Math.Ceiling(fLength / MaxStretch));
		for (int i = 0; i < iParts; i++)
		{
			fStretchHeld(pfDx / iParts, pfDy / iParts);
			fSettle();
			fTouch();
		}
		fEnd(pfDx, pfDy);
		return Touched;
	}

	public bool Advance(double pfTicks)
	{
		fBegin();
		if (pfTicks <= 0) return false;
		double fSpeed = Math.Sqrt(Vx * Vx + Vy * Vy) * pfTicks;
		double fDepth = Grounded ? 0 : (Math.Abs(Vz) * pfTicks + 0.5 * Math.Abs(Gravity) * pfTicks * pfTicks) / 256.0;
		// Parts are chosen so that no stretch covers more than MaxStretch and no fall part drops
		// more than a step. Example: Vz -512 with gravity -4 over 4 ticks gives a depth of (2048 +
		// 32) / 256 = 8.125, so 2 parts.
		int iParts = Math.Max(1, Math.Max((int)Math.Ceiling(fSpeed / MaxStretch), (int)Math.Ceiling(fDepth / DefaultStep)));
		double fPart = pfTicks / iParts;
		for (int i = 0; i < iParts; i++)
		{
			if (!Grounded)
			{
				double fTry = Zf + (Vz * fPart + 0.5 * Gravity * fPart * fPart) / 256.0;
				// The level ceiling, (128 - 23) * 8 = 840 at the default height, and any overhead
				// object both cap the feet.
				double fCeiling = Math.Min((CeilingZ - Height) * 8, fHeadroom());
				// The position above uses the speed from the start of the part, so under constant
				// gravity the height is exact for any part length.
				Vz += Gravity * fPart;
				// Only rising moves are capped; a fall is never held up by the ceiling.
				if (fTry > fCeiling && fTry > Zf)
				{
					fTry = Math.Max(fCeiling, Zf);
					HitCeiling = true;
					if (Vz > 0) Vz = 0;
				}
				// While a fall step settles, the feet height from before the step still counts as
				// the feet. A top or floor the feet passed within one part is then still landed on
				// rather than met as a wall. It is reset once the step is done.
				mfFeetBefore = Zf;
				Zf = fTry;
				fSettle();
				if (Zf < mfFeetBefore) { mfFallFrom = mfFeetBefore; mfFallTo = Zf; }
				mfFeetBefore = double.NegativeInfinity;
			}
			fStretchHeld(Vx * fPart, Vy * fPart);
			fSettle();
			fTouch();
		}
		fEnd(Vx, Vy);
		return Touched;
	}

	private void fBegin()
	{
		Touched = false;
		Contacts.Clear();
		LandedVz = 0;
		HitCeiling = false;
		WallImpact = 0;
		StepHeld = false;
		mOPushed.Clear();
		mOTouched.Clear();
	}

	// Hands the pushes and touches gathered over the move to the world.
	private void fEnd(double pfDx, double pfDy)
	{
		// The angle runs 0 to 65535 for a full turn, measured from +Y toward +X. A move of (1,0)
		// gives 16384, (0,-1) gives 32768 and (-1,0) gives 49152. A zero move gives 0.
		int iAngle = (int)Math.Round(Math.Atan2(pfDx, pfDy) * 65536.0 / (2.0 * Math.PI)) & 65535;
		foreach (Box pushed in mOPushed)
		{
			if (pushed.Mass != 0) mOWorld.PushObject(pushed.Index, iAngle, PushSpeed, 0, pushed.TileX, pushed.TileY);
		}

		foreach (Box touched in mOTouched)
		{
			if (touched.UsedOnMover) mOWorld.UseOnMover(touched.Index, SelfIndex, touched.TileX, touched.TileY);
			else mOWorld.TriggerMove(SelfIndex, touched.Index, touched.TileX, touched.TileY);
		}
	}

	// Gathers the trigger objects the circle has reached: those passed in a fall, those under it
	// when it enters a new cell or lands, and those it is pressed against when it met or pushed something.
	private void fTouch()
	{
		int iCx = (int)Math.Floor(X * 8), iCy = (int)Math.Floor(Y * 8);
		bool bStood = iCx != miCellX || iCy != miCellY || mbLandedTouch;
		mbLandedTouch = false;

		if (!double.IsNaN(mfFallFrom) && mOProperties != null)
		{
			double fFrom = mfFallFrom;
			double fTo = mfFallTo;
			mfFallFrom = double.NaN;
			mfFallTo = double.NaN;
			fCollect(X - 1, Y - 1, X + 1, Y + 1);
			foreach (Box fallen in mOBoxes)
			{
				double fTop = fallen.Top * 8;
				// Only triggers whose top lies between the start and end heights of the fall
				// count, both ends included.
				if (fallen.Trigger && fTop <= fFrom + 1e-9 && fTop >= fTo - 1e-9 && fOnGrid(fallen)) fAddTouched(fallen);
			}
		}
		bool bThrown = Touched;

		if (mOProperties == null || !bStood && mOPushed.Count == 0 && !bThrown) return;

		bool bShoving = !bStood && mOPushed.Count > 0;
		// A thrown or blocked circle reaches out by its radius; standing or shoving reaches only
		// by the object pad.
		double fPad = (bThrown && !bShoving ? Math.Max(Radius, ObjectPad) : ObjectPad) + TouchSlack;
		// Entering a new cell forgets what was leaned on, so it must happen before the loop below.
		if (bStood) { miCellX = iCx; miCellY = iCy; mOLeaning.Clear(); }
		fCollect(X - 1, Y - 1, X + 1, Y + 1);

		// A shove is asked of from a pad ahead of the circle, in the direction it was heading.
		double fAtX = bShoving ? X + mfTryX * ObjectPad : X;
		double fAtY = bShoving ? Y + mfTryY * ObjectPad : Y;

		bool bUse = bStood && !bThrown && mOPushed.Count == 0;
		foreach (Box box in mOBoxes)
		{
			if (!box.Trigger && !box.UsedOnMover) continue;
			if (!fInHeight(box)) continue;
			if (bUse ? !fOnGrid(box) : fBoxDistance(box, fAtX, fAtY) > fPad) continue;
			// Add returns false for an object already touched in this cell. Such an object fires
			// again only on entering a new cell, landing or pushing, so leaning on a trigger does
			// not fire it every stretch.
			if (!mOLeaning.Add(box.Index) && !bStood && mOPushed.Count == 0) continue;
			fAddTouched(box);
		}
	}

	// Several points can ask of the same object, and it is still one use.
	private void fAddTouched(Box pOBox)
	{
		foreach (Box asked in mOTouched) if (asked.Index == pOBox.Index) return;
		mOTouched.Add(pOBox);
	}

	// Whether the box overlaps the eighth-cells the circle covers.
	private bool fOnGrid(Box pOBox)
	{
		int iCx = (int)Math.Floor(X * 8), iCy = (int)Math.Floor(Y * 8);
		// With radius 0.25 the reach is floor(2.5) - 1 = 1, so the circle covers its own
		// eighth-cell and one on each side.
		int iReach = Math.Max(0, (int)Math.Floor(Radius * 8 + 0.5) - 1);
		int iX0 = (int)Math.Floor(pOBox.X0 * 8 + 0.5), iY0 = (int)Math.Floor(pOBox.Y0 * 8 + 0.5);
		// The box ends are rounded to eighths, and the far end is made inclusive. A box from 2.0
		// to 2.25 covers eighth-cells 16 and 17.
		int iX1 = (int)Math.Floor(pOBox.X1 * 8 + 0.5) - 1, iY1 = (int)Math.Floor(pOBox.Y1 * 8 + 0.5) - 1;
		return iX1 >= iCx - iReach && iX0 <= iCx + iReach && !(iY0 > iCy + iReach) && iY1 >= iCy - iReach;
	}

	// How high the feet may rise before the head meets the underside of a solid object overhead.
	private double fHeadroom()
	{
		double fCap = double.MaxValue;
		if (mOProperties == null) return fCap;
		fCollect(X - 1, Y - 1, X + 1, Y + 1);
		foreach (Box box in mOBoxes)
		{
			if (!box.Solid || box.Bottom * 8 < Zf + Height * 8 - 1e-9) continue;
			if (fBoxDistance(box) >= ObjectPad) continue;
			// The feet are capped so that head height plus feet reaches exactly the bottom of the
			// object.
			fCap = Math.Min(fCap, (box.Bottom - Height) * 8);
		}
		return fCap;
	}

	// One stretch, taken back when a grounded circle would walk off a held ledge or up under
	// something its head does not clear.
	private void fStretchHeld(double pfDx, double pfDy)
	{
		double fFromX = X, fFromY = Y;
		double fLength = Math.Sqrt(pfDx * pfDx + pfDy * pfDy);
		if (fLength > 1e-12) { mfTryX = pfDx / fLength; mfTryY = pfDy / fLength; }

		fStretch(pfDx, pfDy);
		if (!Grounded) return;

		double fDrop = fGround();
		if ((HoldAtLedges && fDrop < Zf - Step * 8 - 1e-9) || (fDrop > Zf + 1e-9 && fNoHeadroom(fDrop)))
		{
			X = fFromX;
			Y = fFromY;
			StepHeld = true;
		}
	}

	// Whether feet raised to that height would put the head into a solid object overhead.
	private bool fNoHeadroom(double pfFeet)
	{
		foreach (Box box in mOBoxes)
		{
			if (!box.Solid || box.Bottom * 8 < Zf + Height * 8 - 1e-9) continue;
			// Only objects above the head now but below the head after the step count.
			if (box.Bottom * 8 >= pfFeet + Height * 8 - 1e-9) continue;
			if (fBoxDistance(box) >= ObjectPad) continue;
			return true;
		}
		return false;
	}

	// Rests the circle on what it has come to: a grounded circle follows the ground when that is
	// no more than a step below and starts to fall otherwise; a falling circle lands once the
	// ground reaches its feet.
	private void fSettle()
	{
		double fDrop = fGround();
		if (Grounded)
		{
			// The fall starts with no vertical speed. Under NoFall it has no gravity either, so
			// the circle hangs at its height.
			if (fDrop < Zf - Step * 8 - 1e-9) { Grounded = false; Vz = 0; Gravity = NoFall ? 0 : FallGravity; }
			else { Zf = fDrop; OnObject = mbGroundObject; GroundTerrain = miGroundTerrain; }
			return;
		}
		if (fDrop < Zf)
		{
			return;
		}
		Zf = fDrop;
		// Only a downward speed is recorded as the landing speed.
		LandedVz = Math.Min(0, Vz);
		mbLandedTouch = true;  // landing counts as entering, so what it lands on is touched
		OnObject = mbGroundObject;
		GroundTerrain = miGroundTerrain;
		fRest();
	}

	// How far the circle is from the nearest wall or solid object, negative where it overlaps one.
	public double Clearance()
	{
		fBuild(X - Radius - 1, Y - Radius - 1, X + Radius + 1, Y + Radius + 1);
		double fDepth = double.MaxValue;
		foreach (Segment segment in mOMerged)
		{
			double dx = segment.Bx - segment.Ax, dy = segment.By - segment.Ay;
			double fLength2 = dx * dx + dy * dy;
			double fHit = Math.Max(0, Math.Min(1, ((X - segment.Ax) * dx + (Y - segment.Ay) * dy) / fLength2));
			double fClosestX = X - (segment.Ax + dx * fHit), fClosestY = Y - (segment.Ay + dy * fHit);
			double fDist = Math.Sqrt(fClosestX * fClosestX + fClosestY * fClosestY);
			// Ledges and object sides are left out; behind a wall the depth counts as negative.
			if (segment.Pad == 0 || segment.Owner >= 0) continue;
			double fDepthIn = segment.Nx * (X - segment.Ax) + segment.Ny * (Y - segment.Ay);
			if (fDepthIn < 0 && fHit > 0 && fHit < 1)
			{
				// A centre more than the pad behind a wall is on its far side and does not count
				// as overlapping it.
				if (fDepthIn < -segment.Pad) continue;
				fDist = fDepthIn;
			}
			fDepth = Math.Min(fDepth, fDist - segment.Pad);
		}

		foreach (Box box in mOBoxes)
		{
			if (!fBlocks(box)) continue;
			double fDist = fBoxDistance(box);
			// Inside the box the depth is the distance to its nearest side, counted negative.
			if (fDist == 0) fDist = -Math.Min(Math.Min(X - box.X0, box.X1 - X), Math.Min(Y - box.Y0, box.Y1 - Y));
			fDepth = Math.Min(fDepth, fDist - ObjectPad);
		}
		return fDepth;
	}


	// One stretch: up to MaxPasses contacts, each taken back to the point of first contact.
	private void fStretch(double pfDx, double pfDy)
	{
		double fReach = Math.Sqrt(pfDx * pfDx + pfDy * pfDy) + Radius + 1;
		fBuild(X - fReach, Y - fReach, X + fReach, Y + fReach);
		fPushOut();

		// Each contact slides the rest of the move along its tangent.
		double dx = pfDx, dy = pfDy;
		double fThrown = 0f, fThrownNy = 0f;
		bool bPrevious = false;
		for (int iPass = 0; iPass < MaxPasses; iPass++)
		{
			if (dx * dx + dy * dy < 1e-14) break;
			double fFraction, fNormalX, fNormalY;
			if (!fFirstContact(dx, dy, out fFraction, out fNormalX, out fNormalY))
			{
				X += dx; Y += dy;
				return;
			}
			Touched = true;
			Contacts.Add(fNormalX); Contacts.Add(fNormalY);

			// Airborne against a wall: the speed into it is recorded as impact and removed.
			if (!Grounded && miContactOwner < 0)
			{
				double fInto = Vx * fNormalX + Vy * fNormalY;
				if (fInto < 0)
				{
					double fSpeed = Math.Sqrt(Vx * Vx + Vy * Vy);
					// msfGrazeCos is cos 60°, 0.5. Example: at speed 2, a component of 1.2 into
					// the wall records the whole 2; a component of 0.6 records only 0.6. Both are
					// scaled by 65536.
					WallImpact += (-fInto >= fSpeed * msfGrazeCos ? fSpeed : -fInto) * 65536;
					Vx -= fNormalX * fInto;
					Vy -= fNormalY * fInto;
					if (Vx * Vx + Vy * Vy < 1e-18) { Vx = 0f; Vy = 0f; }
				}
			}
			if (miContactOwner >= 0) fPushed(miContactOwner);

			X += dx * fFraction;
			Y += dy * fFraction;
			dx *= 1f - fFraction;
			dy *= 1f - fFraction;

			if (Grounded && WallBounce >= 0)
			{
				double fInto = Vx * fNormalX + Vy * fNormalY;
				if (fInto < 0)
				{
					double fSpeed = Math.Sqrt(Vx * Vx + Vy * Vy), fLeft = Math.Sqrt(dx * dx + dy * dy);
					fBounce(fNormalX, fNormalY, fInto);
					// After a bounce, the rest of the stretch follows the new velocity with the
					// same remaining length.
					if (fSpeed > 1e-12) { dx = Vx * fLeft / fSpeed; dy = Vy * fLeft / fSpeed; }
					else { dx = 0; dy = 0; }
					fThrown = fNormalX; fThrownNy = fNormalY;
					bPrevious = true;
					continue;
				}
			}

			double fSlide = dx * fNormalX + dy * fNormalY;
			if (fSlide < 0) { dx -= fNormalX * fSlide; dy -= fNormalY * fSlide; }
			// A slide that turns back into the previous contact stops the stretch.
			if (bPrevious && dx * fThrown + dy * fThrownNy < -Grazing * Math.Sqrt(dx * dx + dy * dy)) { dx = 0; dy = 0; }
			fThrown = fNormalX; fThrownNy = fNormalY; bPrevious = true;
		}
	}

	// Turns the velocity off a wall: met more than HeadOnBounceDegrees off the surface it leaves at
	// the angle it came in, otherwise at that angle scaled by WallBounce fifteenths; the speed is
	// scaled by WallBounce fifteenths either way.
	private void fBounce(double pfNx, double pfNy, double pfVn)
	{
		double fSpeed = Math.Sqrt(Vx * Vx + Vy * Vy);
		double fTx = Vx - pfNx * pfVn, fTy = Vy - pfNy * pfVn;
		double fTangent = Math.Sqrt(fTx * fTx + fTy * fTy);
		if (fTangent > 1e-12) { fTx /= fTangent; fTy /= fTangent; }
		else { fTx = -pfNy; fTy = pfNx; }
		double fTurn = Math.Atan2(-pfVn, fTangent);
		// 1.1780972450961724 rad is HeadOnBounceDegrees, 67.5°. fTurn is the angle of approach off
		// the surface, and the new velocity leaves at fAngle from the tangent, away from the wall.
		// Example: with WallBounce 5, a 30° approach leaves at 10° with a third of the speed. With
		// WallBounce 15, the bounce is a mirror reflection at full speed.
		double fAngle = fTurn > 1.1780972450961724 ? fTurn : fTurn * WallBounce / 15.0;
		double fLeft = fSpeed * WallBounce / 15.0;
		WallImpact += fSpeed * 65536;
		Vx = (fTx * Math.Cos(fAngle) + pfNx * Math.Sin(fAngle)) * fLeft;
		Vy = (fTy * Math.Cos(fAngle) + pfNy * Math.Sin(fAngle)) * fLeft;
	}

	// The first a move makes contact with any of the segments, as a fraction of the move (capped at
	// one) and the contact's outward normal, or false when it makes none. A segment answers a move
	// only while the move is heading at it.
	private bool fFirstContact(double pfMx, double pfMy, out double pfT, out double pfNx, out double pfNy)
	{
		double fBest = double.MaxValue;
		double fLength = Math.Sqrt(pfMx * pfMx + pfMy * pfMy);
		pfT = 0; pfNx = 0; pfNy = 0;
		miContactOwner = -1;
		foreach (Segment segment in mOMerged)
		{
			double fPad = segment.Pad + Skin;

			double fDot = segment.Nx * pfMx + segment.Ny * pfMy;
			if (fDot < -Grazing * fLength)
			{
				// fStart is the signed distance of the centre from the wall's line along its
				// normal. fT is the fraction of the move at which that distance falls to the pad.
				// Example: fStart 0.5, pad 0.25 plus Skin, move 0.5 straight in: fT is (0.5 -
				// 0.252) / 0.5, about 0.496.
				double fStart = segment.Nx * (X - segment.Ax) + segment.Ny * (Y - segment.Ay);
				double fT = (fStart - fPad) / -fDot;
				if (fT < 0) fT = 0;
				// A centre more than the pad behind the line is on the wall's far side and is not
				// stopped by it.
				if (fT <= 1 && fT < fBest && fStart > -fPad)
				{
					double fAtX = X + pfMx * fT, fAtY = Y + pfMy * fT;

					double fEdgeX = segment.Bx - segment.Ax, fEdgeY = segment.By - segment.Ay;
					double fAlong = (fAtX - segment.Ax) * fEdgeX + (fAtY - segment.Ay) * fEdgeY;
					double fEdgeLength = fEdgeX * fEdgeX + fEdgeY * fEdgeY;
					// Only contacts that land within the segment's span count here; past either
					// end, the corner tests below take over.
					if (fAlong >= 0 && fAlong <= fEdgeLength)
					{
						fBest = fT;
						pfNx = segment.Nx; pfNy = segment.Ny;
						miContactOwner = segment.Owner;
					}
				}
			}

			// Each endpoint is a corner the padded circle has to slide around.
			double fBefore = fBest;
			fCorner(segment.Ax, segment.Ay, pfMx, pfMy, fPad, ref fBest, ref pfNx, ref pfNy);
			fCorner(segment.Bx, segment.By, pfMx, pfMy, fPad, ref fBest, ref pfNx, ref pfNy);
			// A contact found at an endpoint is charged to that segment's owner, so touching a box
			// corner still counts as a push.
			if (fBest != fBefore) miContactOwner = segment.Owner;
		}
		if (fBest == double.MaxValue) return false;
		pfT = fBest;
		return true;
	}

	// A moved object counts once however many walls it meets.
	private void fPushed(int piIndex)
	{
		foreach (Box pushed in mOPushed) if (pushed.Index == piIndex) return;
		foreach (Box box in mOBoxes)
		{
			if (box.Index != piIndex) continue;
			mOPushed.Add(box);
			return;
		}
	}

	private void fCorner(double pfCx, double pfCy, double pfMx, double pfMy, double pfR, ref double pfBest, ref double pfNx, ref double pfNy)
	{
		double sx = X - pfCx, sy = Y - pfCy;
		double a = pfMx * pfMx + pfMy * pfMy;
		double b = sx * pfMx + sy * pfMy;
		double fSs = sx * sx + sy * sy - pfR * pfR;

		// Same tolerance as the wall test, for the same reason: a glance past the corner grazes
		// zero without being one.
		if (a < 1e-18 || b >= -Grazing * Math.Sqrt(a * (fSs + pfR * pfR))) return;

		// Already inside the padded corner: the contact is at once.
		double fFraction;
		if (fSs <= 0f)
		{
			fFraction = 0f;
		}
		else
		{
			// This solves |s + t·m| = pad for the earlier root, a·t² + 2·b·t + fSs = 0. When b is
			// zero or positive the move is not closing on the corner, and the earlier test has
			// already returned.
			double fAs = b * b - a * fSs;
			if (fAs < 0f) return;
			fFraction = (-b - Math.Sqrt(fAs)) / a;
			if (fFraction < 0f) fFraction = 0f;
		}

		if (fFraction > 1f || fFraction >= pfBest) return;

		// The contact normal points from the corner to the centre at the moment of contact, so a
		// glancing hit slides the circle round the corner.
		double fNewX = X + pfMx * fFraction - pfCx, fNewY = Y + pfMy * fFraction - pfCy;
		double fLength = Math.Sqrt(fNewX * fNewX + fNewY * fNewY);
		if (fLength < 1e-12) return;

		pfBest = fFraction;
		pfNx = fNewX / fLength;
		pfNy = fNewY / fLength;
	}

	// Pushes the circle out of anything it already overlaps, since a move can land it inside a
	// wall at a corner even when no single boundary was the one it was heading for.
	private void fPushOut()
	{
		// At most three passes, because pushing out of one wall can put the circle into another.
		for (int iPass = 0; iPass < 3; iPass++)
		{
			bool bMoved = fPushOutOfBoxes();
			foreach (Segment segment in mOMerged)
			{
				double fPad = segment.Pad + Skin;
				double dx = segment.Bx - segment.Ax, dy = segment.By - segment.Ay;
				double fLength2 = dx * dx + dy * dy;
				double fHit = (X - segment.Ax) * dx + (Y - segment.Ay) * dy;
				if (fHit < 0 || fHit > fLength2) continue;
				double fDepth = segment.Nx * (X - segment.Ax) + segment.Ny * (Y - segment.Ay);
				// Only an overlap less than the pad deep is pushed out, to exactly the pad. A
				// centre past the far side is left, so it is not dragged through a wall.
				if (fDepth >= fPad - 1e-12 || fDepth <= -fPad) continue;
				X += segment.Nx * (fPad - fDepth);
				Y += segment.Ny * (fPad - fDepth);
				bMoved = true;
			}
			if (!bMoved) break;
		}
	}

	private bool fPushOutOfBoxes()
	{
		bool bMoved = false;
		double fClearance = 0.126953125f;  // ObjectPad plus Skin
		foreach (Box box in mOBoxes)
		{
			if (!fBlocks(box)) continue;
			double fDistance = fBoxDistance(box);
			if (fDistance >= fClearance - 1e-12) continue;
			if (fDistance > 1e-12)
			{
				double fCx = Math.Max(box.X0, Math.Min(box.X1, X));
				double fCy = Math.Max(box.Y0, Math.Min(box.Y1, Y));
				// Outside the box, the offset from its nearest point is stretched to the
				// clearance. Inside, the circle leaves by the nearest side.
				X = fCx + (X - fCx) * fClearance / fDistance;
				Y = fCy + (Y - fCy) * fClearance / fDistance;
			}
			else
			{
				double fLeft = X - box.X0, fRight = box.X1 - X, fDown = Y - box.Y0, fUp = box.Y1 - Y;
				double fSmallest = Math.Min(Math.Min(fLeft, fRight), Math.Min(fDown, fUp));
				if (fSmallest == fLeft) X = box.X0 - fClearance;
				else if (fSmallest == fRight) X = box.X1 + fClearance;
				else if (fSmallest == fDown) Y = box.Y0 - fClearance;
				else Y = box.Y1 + fClearance;
			}
			bMoved = true;
		}
		return bMoved;
	}

	// The height of the ground under the circle: the highest floor of the tiles its footprint
	// reaches, or the top of an object it can stand on. A sloped tile under the centre wins when
	// nothing else is more than two steps above it.
	private double fGround()
	{
		double fBest = double.NegativeInfinity;
		double fAt = double.NegativeInfinity;
		int iTerrain = 0;
		mbGroundObject = false;
		miGroundTerrain = 0;
		int iX0 = (int)Math.Floor(X - Radius), iY0 = (int)Math.Floor(Y - Radius);
		int iX1 = (int)Math.Floor(X + Radius), iY1 = (int)Math.Floor(Y + Radius);
		int iCx = (int)Math.Floor(X), iCy = (int)Math.Floor(Y);
		for (int iTy = iY0; iTy <= iY1; iTy++)
		{
			for (int iTx = iX0; iTx <= iX1; iTx++)
			{
				// Measured from the circle to the open part of the tile, not from the centre.
				int iTile = fKind(iTx, iTy, false, false);
				if (iTile == 0 || fOpenDistance(iTx, iTy, iTile) >= Radius - 1e-9) continue;
				// The point is clamped into the tile so that a slope step stays within 0 to 255.
				double fU = Math.Max(0, Math.Min(0.999999, X - iTx));
				double fV = Math.Max(0, Math.Min(0.999999, Y - iTy));
				double fGroundZ = fFloorAt(iTx, iTy, iTile, fU, fV);
				int iGroundTerrain = fTerrain(iTx, iTy);
				// A tile of kind 6 or above under the centre is kept apart. Its height wins unless
				// the best other ground is more than two steps above it.
				if (iTx == iCx && iTy == iCy && iTile >= 6) { fAt = fGroundZ; iTerrain = iGroundTerrain; }
				if (fGroundZ > fBest) { fBest = fGroundZ; miGroundTerrain = iGroundTerrain; }
			}
		}

		if (mOProperties != null)
		{
			fCollect(X - 1, Y - 1, X + 1, Y + 1);
			foreach (Box box in mOBoxes)
			{
				if (!fCarries(box)) continue;
				if (fBoxDistance(box) >= ObjectPad) continue;
				double fTop = box.Top * 8;
				// An object top at or above the best floor replaces it, and ties go to the object.
				if (fTop < fBest - 1e-9) continue;
				fBest = fTop;
				mbGroundObject = true;
			}
		}

		if (fAt != double.NegativeInfinity && fBest <= fAt + DefaultStep * 2)
		{
			mbGroundObject = false;
			miGroundTerrain = iTerrain;
			return fAt;
		}
		return fBest;
	}

	// The terrain bits of a tile, or none outside the map.
	private int fTerrain(int piTx, int piTy)
	{
		int iKind, iLayout, iFlags;
		if (!mOWorld.TryGetTile(piTx, piTy, out iKind, out iLayout, out iFlags)) return 0;
		return iFlags & 3;
	}

	// Whether the circle could stand at the point: clear of walls and objects, with ground no more
	// than a step above the feet and, unless it may drop, no more than a step below.
	public bool TryStand(double pfX, double pfY, bool pbMayDrop, out double pfGround, out bool pbOnObject, out int piTerrain)
	{
		// The circle is read at the point and put back afterwards.
		double fX = X, fY = Y;
		// fGround and Clearance rebuild the shared walls and boxes, and they set the ground fields
		// from wherever X and Y stand, hence the swap and restore.
		X = pfX; Y = pfY;
		pfGround = fGround();
		pbOnObject = mbGroundObject;
		piTerrain = miGroundTerrain;
		bool bStood = Clearance() >= 0
			&& pfGround != double.NegativeInfinity
			&& pfGround <= Zf + Step * 8 + 1e-9
			&& (pbMayDrop || pfGround >= Zf - Step * 8 - 1e-9);
		X = fX; Y = fY;
		return bStood;
	}


	// Gathers the boxes of the objects in and around the area, leaving out the motor's own body,
	// switches, flat still objects and whatever PassesThrough excludes.
	private void fCollect(double pfX0, double pfY0, double pfX1, double pfY1)
	{
		mOBoxes.Clear();
		if (mOProperties == null) return;
		// The search reaches one tile further each way, since an object placed in a neighbouring
		// tile can extend into the area.
		int iTx0 = (int)Math.Floor(pfX0) - 1, iTy0 = (int)Math.Floor(pfY0) - 1;
		int iTx1 = (int)Math.Floor(pfX1) + 1, iTy1 = (int)Math.Floor(pfY1) + 1;
		for (int iTy = iTy0; iTy <= iTy1; iTy++)
		{
			for (int iTx = iTx0; iTx <= iTx1; iTx++)
			{
				mOBodies.Clear();
				mOWorld.GetBodiesInTile(iTx, iTy, mOBodies);
				foreach (UWMotionBody body in mOBodies)
				{
					if (body.Index == SelfIndex) continue;
					UWCommonObjectProperties.Entry entry;
					if (!mOProperties.TryGet(body.ItemId, out entry)) continue;
					if (PassesThrough != null && PassesThrough(SelfIndex, body)) continue;
					if (body.IsMobile && !body.IsCreature && body.CollidedWithMobile) continue;
					if (entry.IsSwitch) continue;
					if (entry.Height == 0 && !body.IsMobile) continue;
					int iRadius = entry.Radius & 7;
					// The trigger test reads bits 6 to 8 of ItemId. Tile coordinates are kept to 0
					// to 63 for the world calls.
					Box box = new Box { Bottom = body.ZPos & 127, Solid = entry.IsSolid, Model = entry.Is3DModel, Trigger = (body.ItemId >> 6 & 7) == TriggerClass, UsedOnMover = entry.UsedWhenThrown, Index = body.Index, TileX = iTx & 63, TileY = iTy & 63, Mass = entry.MassTenthStones & 4095 };
					// A body with height zero still gets a top one unit above its bottom.
					box.Top = box.Bottom + entry.Height + (entry.Height == 0 ? 1 : 0);
					if (iRadius == 4)
					{
						box.X0 = iTx; box.Y0 = iTy;
						box.X1 = iTx + 1; box.Y1 = iTy + 1;
					}
					else
					{
						// A creature's box is one eighth smaller.
						if (body.IsCreature && iRadius > 0) iRadius--;
						// The centre is at (pos + 0.5) / 8 of the tile, and the half width is
						// (radius + 0.5) / 8. Example: XPos 3 and radius 2 give a centre at
						// +0.4375 and an extent from +0.125 to +0.75.
						double fScale = iTx + (body.XPos + 0.5f) / 8f, fScaleY = iTy + (body.YPos + 0.5f) / 8f, fHalf = (iRadius + 0.5f) / 8f;
						box.X0 = fScale - fHalf; box.Y0 = fScaleY - fHalf;
						box.X1 = fScale + fHalf; box.Y1 = fScaleY + fHalf;
					}
					mOBoxes.Add(box);
				}
			}
		}
	}

	// Whether a body occupies the circle's height span at all.
	private bool fInHeight(Box pOBox)
	{
		return pOBox.Top * 8 > Zf + 1e-9 && pOBox.Bottom * 8 < Zf + Height * 8 - 1e-9;
	}

	// Whether a body's top is a floor the circle stands on rather than a wall it meets: any solid
	// body whose top is not above the feet, and a 3D model whose top is within a step.
	private bool fCarries(Box pOBox)
	{
		if (!pOBox.Solid) return false;
		double fTop = pOBox.Top * 8;
		// The higher of the current feet and the feet before this fall step counts, for the reason
		// given in Advance.
		if (fTop <= Math.Max(Zf, mfFeetBefore) + 1e-9) return true;
		if (pOBox.Model && (Grounded || Vz == 0))
		{
			if (fTop > Zf + Step * 8 + 1e-9) return false;
			return !fHeadThrough(fTop);
		}
		return false;
	}

	// Whether rising to that height would put the head above the level's ceiling.
	private bool fHeadThrough(double pfFeet)
	{
		// 1024 is CeilingZ in the units of Zf, eight per object height unit. With height 23, feet
		// above 840 would put the head through.
		return pfFeet > Zf + 1e-9 && pfFeet + Height * 8 > 1024.000000001;
	}

	// What the sweep is met by: a solid body in the circle's height span that it does not stand on.
	private bool fBlocks(Box pOBox)
	{
		return pOBox.Solid && fInHeight(pOBox) && !fCarries(pOBox);
	}

	private double fBoxDistance(Box pOBox)
	{
		return fBoxDistance(pOBox, X, Y);
	}

	private static double fBoxDistance(Box pOBox, double pfX, double pfY)
	{
		double fDx = Math.Max(0, Math.Max(pOBox.X0 - pfX, pfX - pOBox.X1));
		double fDy = Math.Max(0, Math.Max(pOBox.Y0 - pfY, pfY - pOBox.Y1));
		return Math.Sqrt(fDx * fDx + fDy * fDy);
	}

	private void fAddBoxWalls()
	{
		foreach (Box box in mOBoxes)
		{
			if (!fBlocks(box)) continue;
			mOMerged.Add(new Segment { Ax = box.X0, Ay = box.Y1, Bx = box.X1, By = box.Y1, Ny = 1, Pad = ObjectPad, Owner = box.Index });
			mOMerged.Add(new Segment { Ax = box.X1, Ay = box.Y0, Bx = box.X1, By = box.Y1, Nx = 1, Pad = ObjectPad, Owner = box.Index });
			mOMerged.Add(new Segment { Ax = box.X0, Ay = box.Y0, Bx = box.X1, By = box.Y0, Ny = -1, Pad = ObjectPad, Owner = box.Index });
			mOMerged.Add(new Segment { Ax = box.X0, Ay = box.Y0, Bx = box.X0, By = box.Y1, Nx = -1, Pad = ObjectPad, Owner = box.Index });
		}
	}

	// Height of the floor a tile carries at the fractional point (pfU, pfV) within it. Kinds 6 to
	// 9 are slopes rising a quarter of a height step over the tile, along V for 6 and 7 and along
	// U for 8 and 9; every other kind is flat.
	private double fFloorAt(int piTx, int piTy, int piKind, double pfU, double pfV)
	{
		int code, layout, kind;
		mOWorld.TryGetTile(piTx, piTy, out code, out layout, out kind);
		int iStep;
		switch (piKind)
		{
		case 6:
			iStep = (int)(pfV * 256);
			break;
		case 7:
			iStep = 255 - (int)(pfV * 256);
			break;
		case 8:
			iStep = (int)(pfU * 256);
			break;
		case 9:
			iStep = 255 - (int)(pfU * 256);
			break;
		default:
			iStep = 0;
			break;
		}
		// A flat floor is the layout height times 64, and a slope adds up to 255 >> 2 = 63.
		// Example: layout 3, kind 8 at U 0.5 gives 192 + 32 = 224.
		return (layout & 15) * 64 + (iStep >> 2);
	}

	// How far the circle's centre is from the open part of a tile: the whole square, or for the
	// diagonal kinds 2 to 5 their open triangle.
	private double fOpenDistance(int piTx, int piTy, int piType)
	{
		double a = X - piTx, b = Y - piTy;
		if (piType < 2 || piType > 5)
		{
			double dx = Math.Max(0, Math.Max(-a, a - 1)), dy = Math.Max(0, Math.Max(-b, b - 1));
			return Math.Sqrt(dx * dx + dy * dy);
		}
		double[] t = OpenTriangles[piType - 2];
		bool bInside = true;
		double fDistance = double.MaxValue;
		double fSense = 0;
		for (int i = 0; i < 3; i++)
		{
			double ax = t[i * 2], ay = t[i * 2 + 1];
			double bx = t[(i + 1) % 3 * 2], by = t[(i + 1) % 3 * 2 + 1];
			// Inside when the point lies on the same side of every edge.
			double d = (bx - ax) * (b - ay) - (by - ay) * (a - ax);
			if (i == 0) fSense = d;
			else if ((d < 0) != (fSense < 0) && Math.Abs(d) > 1e-12) bInside = false;
			double fEx = bx - ax, fEy = by - ay;
			double fHit = Math.Max(0, Math.Min(1, ((a - ax) * fEx + (b - ay) * fEy) / (fEx * fEx + fEy * fEy)));
			double fDx = a - (ax + fEx * fHit), fDy = b - (ay + fEy * fHit);
			fDistance = Math.Min(fDistance, Math.Sqrt(fDx * fDx + fDy * fDy));
		}
		return bInside ? 0 : fDistance;
	}

	// The kind of a tile as the circle meets it: Blocked for solid rock, a floor above a step or
	// one the head could not clear, and for a falling circle ground above its feet; Ledge, when
	// asked and held, for a drop deeper than a step.
	private int fKind(int piTx, int piTy, bool pbLedges, bool pbAir = true)
	{
		int iKind, iLayout, iFlags;
		if (!mOWorld.TryGetTile(piTx, piTy, out iKind, out iLayout, out iFlags)) return Blocked;
		iKind &= 15;
		double fFloor = (iLayout & 15) * 64;
		if (iKind >= 6) fFloor = fFloorAt(piTx, piTy, iKind, Math.Max(0, Math.Min(0.999999, X - piTx)), Math.Max(0, Math.Min(0.999999, Y - piTy)));
		// Blocked is 0, the same value as tile kind 0, so solid rock and shut-out floors read
		// alike. Ledge, -1, lies outside the kinds because they are masked to 0 to 15.
		if (iKind == 0 || fFloor > Zf + Step * 8 + 1e-9 || fHeadThrough(fFloor)) return Blocked;

		// In the air, ground above the feet is a wall while falling, and while rising until it is
		// more than the rising band above the feet.
		if (pbAir && !Grounded && fFloor > Math.Max(Zf, mfFeetBefore) + 1e-9)
		{
			if (Vz < 0 || Vz > 0 && fFloor < Zf + RisingBand) return Blocked;
		}

		if (pbLedges && HoldAtLedges && Grounded && fFloor < Zf - Step * 8 - 1e-9) return Ledge;

		return iKind;
	}

	// The kind of a tile with the ledge reading.
	private int fKind(int piTx, int piTy)
	{
		return fKind(piTx, piTy, true);
	}

	// Whether the given side of a diagonal tile is open; the other two are shut.
	private static bool fSideOpen(int piType, int piSide)
	{
		switch (piType) {
			case 2: return piSide == 2 || piSide == 1;
			case 3: return piSide == 2 || piSide == 3;
			case 4: return piSide == 0 || piSide == 1;
			default: return piSide == 0 || piSide == 3;
		}
	}

	// Whether the given side of a tile can be passed from within it.
	private bool fSideFree(int piTx, int piTy, int piSide)
	{
		int iKind = fKind(piTx, piTy, false);
		if (iKind == Blocked) return false;
		return iKind < 2 || iKind > 5 || fSideOpen(iKind, piSide);
	}

	private static bool fOpenSide(int piKind, int piSide)
	{
		return piKind < 2 || piKind > 5 || fSideOpen(piKind, piSide);
	}


	// Builds the wall list from scratch for the area: the sides of blocked tiles facing open ones,
	// held ledges, the slanted faces and shut sides of diagonal tiles, and then the object boxes.
	private void fBuild(double pfX0, double pfY0, double pfX1, double pfY1)
	{
		mOSegments.Clear();
		int iTx0 = (int)Math.Floor(pfX0), iTy0 = (int)Math.Floor(pfY0);
		int iTx1 = (int)Math.Floor(pfX1), iTy1 = (int)Math.Floor(pfY1);
		for (int iTy = iTy0; iTy <= iTy1; iTy++)
		{
			for (int iTx = iTx0; iTx <= iTx1; iTx++)
			{
				int iKind = fKind(iTx, iTy, false);
				if (iKind == Blocked)
				{
					for (int iSide = 0; iSide < 4; iSide++)
					{
						// "iSide + 2 & 3" groups as (iSide + 2) & 3, the side opposite. Sides 0 to
						// 3 face +Y, +X, -Y and -X, as in SideDx and SideDy.
						if (fSideFree(iTx + SideDx[iSide], iTy + SideDy[iSide], iSide + 2 & 3)) fAddSide(iTx, iTy, iSide, false);
					}
					continue;
				}
				if (fKind(iTx, iTy) != Ledge)
				{
					for (int iSide = 0; iSide < 4; iSide++)
					{
						int iNx = iTx + SideDx[iSide], iNy = iTy + SideDy[iSide];
						if (fKind(iNx, iNy) == Ledge && fOpenSide(iKind, iSide) && fOpenSide(fKind(iNx, iNy, false), iSide + 2 & 3)) fAddSide(iTx, iTy, iSide, true);
					}
				}
				if (iKind >= 2 && iKind <= 5)
				{
					fAddDiagonal(iTx, iTy, iKind);
					for (int iSide = 0; iSide < 4; iSide++)
					{
						if (!fSideOpen(iKind, iSide) && fSideFree(iTx + SideDx[iSide], iTy + SideDy[iSide], iSide + 2 & 3)) fAddSide(iTx, iTy, iSide, false);
					}
				}
			}
		}
		// fMerge clears mOMerged, so the object sides must be appended after it. Appending them
		// here also keeps them unmerged and keeps their Owner, which fFirstContact uses to report
		// a push.
		fMerge();                 // fewer walls to ask in the contact loops
		fCollect(pfX0, pfY0, pfX1, pfY1);
		fAddBoxWalls();
	}

	// A side of a tile as a wall padded by the radius, or as a ledge with no pad facing back into the tile.
	private void fAddSide(int piTx, int piTy, int piSide, bool pbLedge)
	{
		Segment segment = new Segment { Pad = pbLedge ? 0 : Radius, Owner = -1 };
		switch (piSide)
		{
			case 0: { segment.Ax = piTx; segment.Ay = piTy + 1; segment.Bx = piTx + 1; segment.By = piTy + 1; segment.Ny = 1; break; }
			case 1: { segment.Ax = piTx + 1; segment.Ay = piTy; segment.Bx = piTx + 1; segment.By = piTy + 1; segment.Nx = 1; break; }
			case 2: { segment.Ax = piTx; segment.Ay = piTy; segment.Bx = piTx + 1; segment.By = piTy; segment.Ny = -1; break; }
			default: { segment.Ax = piTx; segment.Ay = piTy; segment.Bx = piTx; segment.By = piTy + 1; segment.Nx = -1; break; }
		}
		// A ledge has no pad, and it faces back into the tile, so the centre stops right at the
		// boundary of the drop.
		if (pbLedge) { segment.Nx = -segment.Nx; segment.Ny = -segment.Ny; }
		mOSegments.Add(segment);
	}

	// The slanted edge of a diagonal tile, facing its open half and padded by the radius.
	private void fAddDiagonal(int piTx, int piTy, int piType)
	{
		Segment segment = new Segment { Pad = Radius, Owner = -1 };
		if (piType == 2 || piType == 5)
		{
			segment.Ax = piTx; segment.Ay = piTy; segment.Bx = piTx + 1; segment.By = piTy + 1;
			segment.Nx = piType == 2 ? 0.7071067811865476 : -0.7071067811865476;
			segment.Ny = piType == 2 ? -0.7071067811865476 : 0.7071067811865476;
		}
		else
		{
			segment.Ax = piTx + 1; segment.Ay = piTy; segment.Bx = piTx; segment.By = piTy + 1;
			segment.Nx = piType == 4 ? 0.7071067811865476 : -0.7071067811865476;
			segment.Ny = piType == 4 ? 0.7071067811865476 : -0.7071067811865476;
		}
		mOSegments.Add(segment);
	}

	// Joins walls with the same facing and pad that lie along one line and touch or overlap, so
	// the seams between them do not catch the circle.
	private void fMerge()
	{
		mOMerged.Clear();
		// The scratch flags grow to twice the segment count, so a few more walls next time do not
		// force a new array. Only the first Count entries are cleared, because only those are
		// read.
		if (mbUsed.Length < mOSegments.Count) mbUsed = new bool[mOSegments.Count * 2];
		bool[] bUsed = mbUsed;
		Array.Clear(bUsed, 0, mOSegments.Count);
		for (int iSeed = 0; iSeed < mOSegments.Count; iSeed++)
		{
			if (bUsed[iSeed]) continue;
			Segment seed = mOSegments[iSeed];
			// The tangent is the normal turned a quarter turn. fLine is the line's signed distance
			// from the origin along the unit normal, and fMin0/fMax0 are the seed's extent along
			// the tangent. Example: side 0 of tile (3,5) has normal (0,1), so fLine is 6, the
			// tangent is (-1,0) and the extent runs from -4 to -3.
			double fTanX = -seed.Ny, fTanY = seed.Nx;
			double fLine = seed.Nx * seed.Ax + seed.Ny * seed.Ay;
			double fMin0 = Math.Min(fTanX * seed.Ax + fTanY * seed.Ay, fTanX * seed.Bx + fTanY * seed.By);
			double fMax0 = Math.Max(fTanX * seed.Ax + fTanY * seed.Ay, fTanX * seed.Bx + fTanY * seed.By);
			bUsed[iSeed] = true;
			bool bGrown = true;
			while (bGrown)
			{
				bGrown = false;
				for (int i = 0; i < mOSegments.Count; i++)
				{
					if (bUsed[i]) continue;
					Segment other = mOSegments[i];
					if (Math.Abs(other.Nx - seed.Nx) > 1e-9 || Math.Abs(other.Ny - seed.Ny) > 1e-9 || other.Pad != seed.Pad) continue;
					if (Math.Abs(other.Nx * other.Ax + other.Ny * other.Ay - fLine) > 1e-9) continue;
					double fMin1 = fTanX * other.Ax + fTanY * other.Ay, fMax1 = fTanX * other.Bx + fTanY * other.By;
					double fMin = Math.Min(fMin1, fMax1), fMax = Math.Max(fMin1, fMax1);
					// Spans that only touch within 1e-9 still join, so two neighbouring tile sides
					// become one wall with no seam at the shared corner.
					if (fMin > fMax0 + 1e-9 || fMax < fMin0 - 1e-9) continue;
					fMin0 = Math.Min(fMin0, fMin); fMax0 = Math.Max(fMax0, fMax);
					bUsed[i] = true; bGrown = true;
				}
			}
			// The normal times fLine is the point of the line nearest the origin, which holds only
			// for unit normals. That is why diagonals carry 0.7071 components. The example above
			// rebuilds to the ends (4,6) and (3,6).
			double fPointX = seed.Nx * fLine, fPointY = seed.Ny * fLine;
			mOMerged.Add(new Segment
			{
				Ax = fPointX + fTanX * fMin0, Ay = fPointY + fTanY * fMin0,
				Bx = fPointX + fTanX * fMax0, By = fPointY + fTanY * fMax0,
				Nx = seed.Nx, Ny = seed.Ny, Pad = seed.Pad, Owner = -1,
			});
		}
	}

	public const int CeilingZ = 128;
	public const int FallGravity = -4;
	private struct Box { public double X0, Y0, X1, Y1; public int Bottom, Top; public bool Solid, Model, Trigger, UsedOnMover; public int Index, TileX, TileY, Mass; }
	private struct Segment { public double Ax, Ay, Bx, By, Nx, Ny, Pad; public int Owner; }
	private static readonly double msfGrazeCos = Math.Cos(GrazeFromHeadOnDegrees * Math.PI / 180.0);
	private static readonly double[][] OpenTriangles = new double[][]
	{
		new double[] { 0, 0, 1, 0, 1, 1 },	// OpenSouthEast
		new double[] { 0, 0, 1, 0, 0, 1 },	// OpenSouthWest
		new double[] { 1, 0, 1, 1, 0, 1 },	// OpenNorthEast
		new double[] { 0, 0, 1, 1, 0, 1 },	// OpenNorthWest
	};
	private static readonly int[] SideDx = { 0, 1, 0, -1 };
	private static readonly int[] SideDy = { 1, 0, -1, 0 };
}
}
