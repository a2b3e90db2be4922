/*
 * Steers a flying dart each step: Steer asks FindTarget for the nearest creature in a few tiles
 * ahead, then turns the heading and vertical slope toward it, or lets both wander at random when
 * none is found. Positions are compared in eighths of a tile, made from the tile number shifted
 * left by 3 plus the low three bits of the in-tile position. Each step may also draw a trail
 * effect and wears down Hp, which a Loner record loses at once.
 */
using System;
using System.Collections.Generic;
using MathOps = UWDataImport.UWData.UWVanillaMath;

namespace UWDataImport.UWData;

///<summary>Steering rules for the homing dart, item 27.</summary>
public static class UWHomingDartRules
{
	public const int ItemId = 27;
	public const int TrailEffectId = 462;
	public const int TrailFrames = 3;
	private const int MapSize = 64;
	private const int NoDistance = short.MaxValue;

	public static void Steer(UWMobileRecord pORecord, IUWMotionWorld pIWorld, IUWMobileObjectHost pIHost)
	{
		if (pORecord == null || pIWorld == null) return;

		int x8 = (pORecord.TileX << 3) + (pORecord.XPos & 7);
		int y8 = (pORecord.TileY << 3) + (pORecord.YPos & 7);

		if (FindTarget(pORecord, pIWorld, x8, y8,
			out int targetX8, out int targetY8, out int targetZ, out int lowDistance))
		{
			int theta = GetTheta(x8, y8, targetX8, targetY8);
			// Nearer targets give a smaller cap, which shifts the merge weight from 40/64
			// (distance under 12) to 56/64 (32 or more) of the way toward the target.
			int turnCap = lowDistance < 12 ? 2 : lowDistance < 32 ? 4 : 6;
			pORecord.HeadingByte = MergeAngles(pORecord.HeadingByte & 255, (theta >> 8) & 255, (turnCap + 8) << 2);
			int slope = pORecord.VzField & 31;
			// The z difference is read as a signed 16-bit value, so a target below gives a slope
			// under 16.
			int targetSlope = ((short)(targetZ - pORecord.ZPos & 65535) / 24) + 16;
			// The weights always sum to 12; with turnCap 2 the new slope is the plain average of
			// the old and target slopes.
			int newSlope = ((slope * (turnCap + 4)) + (targetSlope * (8 - turnCap))) / 12;
			pORecord.VzField = newSlope & 31;
		}
		else
		{
			// The heading drifts by -3 to +4 units of 256.
			pORecord.HeadingByte = (pORecord.HeadingByte + (pIWorld.Random() & 7) - 3) & 255;
			int slope = pORecord.VzField & 31;

			// About half the time the slope is nudged back toward the 14 to 18 band, then jittered
			// inside it.
			if ((pIWorld.Random() & 4) == 0)
			{
				if (slope < 14) slope++;
				else if (slope > 18) slope--;
				else slope += (pIWorld.Random() & 3) - 1;
			}

			pORecord.VzField = slope & 31;
		}

		if ((pIWorld.Random() & 2) == 0 && pIHost != null)
			pIHost.ShowEffectAtObject(TrailEffectId, pORecord, TrailFrames);

		if (pORecord.Loner)
		{
			pORecord.Hp = 0;
			return;
		}

		if ((pIWorld.Random() & 3) == 0 && pORecord.Hp != 0) pORecord.Hp--;
	}

	public static bool FindTarget(
		UWMobileRecord pORecord,
		IUWMotionWorld pIWorld,
		int piX8,
		int piY8,
		out int piTargetX8,
		out int piTargetY8,
		out int piTargetZ,
		out int piDistance)
	{
		piTargetX8 = 0;
		piTargetY8 = 0;
		piTargetZ = 0;
		piDistance = NoDistance;
		bool foundTarget = false;
		int startX = pORecord.TileX - 1;
		int startY = pORecord.TileY - 1;
		int width = 3;
		int height = 3;
		// Quadrant 0 to 3 picks which side the 3 by 3 box gains an extra row or column, so the
		// search leans toward the direction of travel.
		int quadrant = ((pORecord.Octant + 1) & 7) >> 1;

		if (quadrant > 1)
		{
			if (quadrant == 3) startX--;
			else startY--;
		}

		if ((quadrant & 1) != 0) width++;
		else height++;

		if (startX >= MapSize || startX + width < 0 || startY >= MapSize || startY + height < 0) return false;

		if (startX < 0)
		{
			width -= -startX;
			startX = 0;
		}
		else if (startX + width >= MapSize)
		{
			width -= startX + width - MapSize;
		}

		if (startY < 0)
		{
			height -= -startY;
			startY = 0;
		}
		else if (startY + height > MapSize)
		{
			height -= startY + height - MapSize;
		}

		if (width <= 0 || height <= 0) return false;

		List<UWMotionBody> bodies = new List<UWMotionBody>();

		for (int tileX = startX; tileX < startX + width; tileX++)
		{
			for (int tileY = startY; tileY < startY + height; tileY++)
			{
				if (tileX < 0 || tileX >= MapSize || tileY < 0 || tileY >= MapSize) continue;

				bodies.Clear();
				pIWorld.GetBodiesInTile(tileX, tileY, bodies);

				foreach (UWMotionBody body in bodies)
				{
					if (!body.IsCreature || body.Index == pORecord.Owner || body.Index == pORecord.Index) continue;

					int x8 = (tileX << 3) + (body.XPos & 7);
					int y8 = (tileY << 3) + (body.YPos & 7);
					// Manhattan distance in eighths; on a tie the first body found is kept.
					int distance = Math.Abs(x8 - piX8) + Math.Abs(y8 - piY8);

					if (distance >= piDistance) continue;

					piTargetX8 = x8;
					piTargetY8 = y8;
					piTargetZ = body.ZPos;
					piDistance = distance;
					foundTarget = true;
				}
			}
		}

		return foundTarget;
	}

	public static int GetTheta(int piSx, int piSy, int piX, int piY)
	{
		int deltaX = piX - piSx;
		int deltaY = piY - piSy;
		int distance = MathOps.Sqrt(deltaX * deltaX + deltaY * deltaY);

		if (distance == 0) return 0;

		// The delta is scaled to a 32767-long vector before the arctangent.
		int x = (int)((long)deltaX * 32767 / distance);
		int y = (int)((long)deltaY * 32767 / distance);
		return MathOps.Atan2(x, y) & 65535;
	}

	public static int MergeAngles(int piSrc, int piDst, int piMagnitude)
	{
		// Blends piSrc toward piDst by piMagnitude/64 the short way round: src 10, dst 30,
		// magnitude 48 gives 25; src 250, dst 10 lifts dst to 266 and gives 262 & 255 = 6.
		if (piDst - piSrc > 128)
		{
			piSrc += 256;
			piMagnitude = MapSize - piMagnitude;
			int swap = piSrc;
			piSrc = piDst;
			piDst = swap;
		}
		else if (piDst - piSrc < -128)
		{
			piDst += 256;
		}

		return (255 & (piMagnitude * (piDst - piSrc) / MapSize + piSrc));
	}
}
