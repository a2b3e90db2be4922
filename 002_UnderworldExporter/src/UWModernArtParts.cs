/*
 * Lists the modern interface parts and the art records for the vitals shelf and the weapon view
 * frame, with textures, pixel offsets and sizes.
 */
using UnityEngine;

public enum UWModernPartEnum
{
    Weapon,
    Vitals,
    Messages,
    Crosshair,
    ActiveSpells,
    Heading,
    Compass,
    RuneHollow,
    StoneShelf,
    Backs,
    ViewPicture,
    StatsPage,
    CharacterPage,
    ClassicFrame,
    Bags,
    ActionBar,
    CharacterPanel,
    RunePanel,
    Minimap,
    Question,
    GameMenu,
    LayoutEditor,
    HudInput,
    HudPointer,
    PadHints,
    SpellHollow,
}
public struct UWModernVitalsArt
{
    public Texture2D Shelf;
    public UWModernHudArt.ShelfLayout Layout;
    public Texture2D GemStand;
    public Vector2Int GemOnStand;
    /// <summary>
    /// The flask, free-flask and gem masks are separate bool arrays, so each region is tested on
    /// its own.
    /// </summary>
    public bool[] FlaskMask;
    public bool[] FreeFlaskMask;
    public bool[] GemMask;
}
public struct UWModernWeaponFrame
{
    public Texture2D Texture;
    /// <summary>
    /// ViewWidth and ViewHeight are the view area, used with ClipToView; Size, OffsetX and OffsetY
    /// place the main texture.
    /// </summary>
    public float ViewWidth;
    public float ViewHeight;
    public bool ClipToView;
    public Vector2 Size;
    public int OffsetX;
    public int OffsetY;
    public float Sway;
    public float Ready;
    /// <summary>
    /// The extended texture has its own left and top offsets and size, independent of OffsetX and
    /// OffsetY.
    /// </summary>
    public Texture2D Extended;
    public int ExtendedLeft;
    public int ExtendedTop;
    public Vector2 ExtendedSize;
}
