using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The eye the world is seen from, and the turns between the original's angles and the world's
/// directions: a heading byte (256 to a turn, 0 north, clockwise) and a 16-bit angle.
/// </summary>
public static class UWViewpoint
{
    /// <summary>The camera the player sees the world through; null before the scene has one.</summary>
    public static Camera Current
    {
        get { return Camera.main; }
    }

    /// <summary>Degrees as the original's 16-bit angle, not wrapped: -90 gives -16384.</summary>
    public static int DegreesToAngle(float pfDegrees)
    {
        return Mathf.RoundToInt(pfDegrees * 65536f / 360f);
    }

    /// <summary>The level direction a heading byte faces: 0 is north (+z), 64 east (+x).</summary>
    public static Vector3 HeadingByteToDirection(int piHeading)
    {
        (float lfSin, float lfCos) = UWHeadings.HeadingByteToDirection(piHeading);
        return new Vector3(lfSin, 0f, lfCos);
    }

    /// <summary>Where an object stands in the world: its tile, its eighths within it and its height.</summary>
    public static Vector3 SubTileToWorld(int piTileX, int piTileY, UWObject pOObject)
    {
        int liX = pOObject != null ? pOObject.XPos : 3;
        int liY = pOObject != null ? pOObject.YPos : 3;
        int liZ = pOObject != null ? pOObject.ZPos : 0;
        return new Vector3(UWUnits.SubTileToWorldAxis(piTileX, liX), UWUnits.ZPosToWorld(liZ), UWUnits.SubTileToWorldAxis(piTileY, liY));
    }
}
