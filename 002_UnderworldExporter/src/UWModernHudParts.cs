/*
 * Declares the contract each modern interface part follows (build under a root, update with a
 * pixel scale, expose a screen rectangle) plus data for foe eyes and figure pieces.
 */
using UnityEngine;

public interface IUWModernPart
{
    Rect ScreenRect { get; }
    void Build(Transform pORoot);
    void Update(float pfPixelScale);
}
public struct UWModernFoeEyes
{
    public bool IsLit;
    public Texture2D Picture;
    public float Alpha;
    public string Name;
    public int Group;
    public int TopInHead;
}
public enum UWModernFigurePiece
{
    Body,
    Helmet,
    Gloves,
    Legs,
    Chest,
    Boots,
}
