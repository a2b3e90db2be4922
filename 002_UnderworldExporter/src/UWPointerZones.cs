using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Where the pointer stands over the first game's view: a 172 by 113 grid over the movement area
/// (the view less its border), counted from its bottom-left corner as the second game counts its
/// 208 by 128 one. A press held in the view moves the player by this place; the pointer picture
/// shows the way it goes.
/// </summary>
public sealed class UWPointerZones
{
    public const int AreaWidth = 172;
    public const int AreaHeight = 113;

    private readonly UWGameUI mOUi;
    private UWPlayerMovement mOMovement;

    public UWPointerZones(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    public int CursorAreaX { get; private set; }
    public int CursorAreaY { get; private set; }

    /// <summary>Whether the last Update found a press moving the player.</summary>
    public bool IsMoving { get; private set; }

    /// <summary>The arrow for the pointer's place, meant while IsMoving.</summary>
    public UWCursors.CursorEnum Region { get; private set; } = UWCursors.CursorEnum.Arrow;

    public void Attach(UWPlayerMovement pOMovement)
    {
        mOMovement = pOMovement;
    }

    public void Update()
    {
        IsMoving = mOMovement != null && mOMovement.Input != null && mOMovement.Input.IsCursorMovementInProgress;
        if (!UWPointer.HasMouse)
        {
            return;
        }
        Rect lOArea = mOUi.ClassicScreen.MovementAreaRect;
        if (lOArea.width <= 0f || lOArea.height <= 0f)
        {
            return;
        }
        // While moving, a pointer that left the area still steers from its edge.
        Vector2 lOPointer = IsMoving ? UWPointer.ClampTo(lOArea) : UWPointer.Position;
        if (!IsMoving && !lOArea.Contains(lOPointer))
        {
            return;
        }
        CursorAreaX = Mathf.Clamp(Mathf.FloorToInt((lOPointer.x - lOArea.xMin) / lOArea.width * AreaWidth), 0, AreaWidth - 1);
        CursorAreaY = Mathf.Clamp(Mathf.FloorToInt((lOPointer.y - lOArea.yMin) / lOArea.height * AreaHeight), 0, AreaHeight - 1);
        Region = RegionCursor(CursorAreaX, CursorAreaY);
    }

    /// <summary>
    /// The arrow for a place of the area: the old game's bands, a third across on each side
    /// (UWClassicLayout.PointerZones) and the strafe and walk bands counted down from the view's top.
    /// </summary>
    public static UWCursors.CursorEnum RegionCursor(int piX, int piY)
    {
        bool lbLeft = piX < UWClassicLayout.PointerZones.LeftBorderColumn;
        bool lbRight = piX >= UWClassicLayout.PointerZones.RightBorderColumn;
        // The area's rows count up from its bottom; the bands down from its top.
        int liFromTop = AreaHeight - 1 - piY;
        if (liFromTop < UWClassicLayout.PointerZones.StrafeBandRows)
        {
            return lbLeft ? UWCursors.CursorEnum.TopLeft : lbRight ? UWCursors.CursorEnum.TopRight : UWCursors.CursorEnum.Top;
        }
        if (liFromTop < UWClassicLayout.PointerZones.WalkBandRows)
        {
            return lbLeft ? UWCursors.CursorEnum.Left : lbRight ? UWCursors.CursorEnum.Right : UWCursors.CursorEnum.Center;
        }
        return lbLeft ? UWCursors.CursorEnum.BottomLeft : lbRight ? UWCursors.CursorEnum.BottomRight : UWCursors.CursorEnum.Bottom;
    }
}
