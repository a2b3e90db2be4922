using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The classic screen widened to fill a wide screen: with the widescreen setting on, the picture
/// gains as many columns as the screen has room for, spread over the cuts of each row band
/// (UWClassicWideGeometry). The parts laid over the frame follow: a part in the view hole moves
/// with the hole's middle, a part placed as a column of a row moves as that column does, and the
/// scroll paper grows by the whole extra. A conversation or the map shows the plain 320-wide card.
/// </summary>
public static class UWClassicWide
{
    private sealed class Placed
    {
        public RectTransform Rect;
        public float BaseX;
        public float BaseWidth;
        public int Column;
        public int Row;
        public KindEnum Kind;
    }

    private enum KindEnum { Hole, Column, Widened }

    private static RectTransform msOFrame;
    private static UWClassicWideGeometry msOGeometry = UWClassicWideGeometry.Uw1;
    private static readonly List<Placed> msOPlaced = new List<Placed>();
    private static int msiExtra;

    /// <summary>The columns the picture is widened by now; 0 for the plain picture.</summary>
    public static int Extra
    {
        get { return msiExtra; }
    }

    /// <summary>The frame the parts hang on and its game's geometry (the first game's for null).
    /// The parts placed on an earlier frame are dropped.</summary>
    public static void Attach(RectTransform pOFrame, UWClassicWideGeometry pOGeometry)
    {
        if (msOFrame != pOFrame) msOPlaced.Clear();
        msOFrame = pOFrame;
        msOGeometry = pOGeometry ?? UWClassicWideGeometry.Uw1;
        msiExtra = 0;
    }

    /// <summary>
    /// A part in the view hole, which moves with the hole's middle. Its owner may place it afresh
    /// each frame, so it is moved into a holder of the frame's size, at its place in the drawing
    /// order, and the holder moves instead.
    /// </summary>
    public static void InHole(RectTransform pORect)
    {
        if (pORect == null || pORect.parent == null) return;
        GameObject lOHolder = new GameObject(pORect.name + " Hole", typeof(RectTransform));
        RectTransform lOHold = (RectTransform)lOHolder.transform;
        lOHold.SetParent(pORect.parent, false);
        lOHold.SetSiblingIndex(pORect.GetSiblingIndex());
        UWUiKit.Stretch(lOHold);
        pORect.SetParent(lOHold, false);
        fAdd(lOHold, KindEnum.Hole, 0, 0);
    }

    /// <summary>A part placed as this column of this row, which moves as the column does.</summary>
    public static void PlacedAs(RectTransform pORect, int piColumn, int piRow)
    {
        fAdd(pORect, KindEnum.Column, piColumn, piRow);
    }

    /// <summary>A part spanning its band, which grows by the whole extra.</summary>
    public static void Widened(RectTransform pORect)
    {
        fAdd(pORect, KindEnum.Widened, 0, 0);
    }

    /// <summary>
    /// Works out the extra for this frame and moves the parts: nothing is widened when the screen
    /// may not widen now or a plain card covers it.
    /// </summary>
    public static void Update(bool pbMayWiden, bool pbPlainCard)
    {
        int liExtra = 0;
        if (pbMayWiden && !pbPlainCard && UWUserSettings.Data != null
            && UWUserSettingsTable.ClassicWidescreen.Read(UWUserSettings.Data))
        {
            float lfFactor = UWClassicScreen.HorizontalPixelFactor;
            liExtra = lfFactor > 0f ? Mathf.Max(0, Mathf.FloorToInt(UWUiFit.CanvasWidth / lfFactor) - 320) : 0;
        }
        if (liExtra == msiExtra) return;
        msiExtra = liExtra;
        fPlaceAll();
    }

    /// <summary>The plain picture's column under a widened column; -1 inside a widening.</summary>
    public static int OriginalX(int piColumn, int piRow)
    {
        return msOGeometry.OriginalColumn(piColumn, piRow, msiExtra);
    }

    private static void fAdd(RectTransform pORect, KindEnum peKind, int piColumn, int piRow)
    {
        if (pORect == null) return;
        Placed lOPlaced = new Placed
        {
            Rect = pORect, BaseX = pORect.anchoredPosition.x, BaseWidth = pORect.sizeDelta.x,
            Column = piColumn, Row = piRow, Kind = peKind
        };
        msOPlaced.Add(lOPlaced);
        fPlace(lOPlaced);
    }

    private static void fPlaceAll()
    {
        // Parts destroyed with an old screen are forgotten.
        msOPlaced.RemoveAll(lOPlaced => lOPlaced.Rect == null);
        foreach (Placed lOPlaced in msOPlaced) fPlace(lOPlaced);
    }

    private static void fPlace(Placed pOPlaced)
    {
        Vector2 lOAt = pOPlaced.Rect.anchoredPosition;
        switch (pOPlaced.Kind)
        {
            case KindEnum.Hole:
                UWRectInt lOHole = msOGeometry.Hole;
                float lfShift = msOGeometry.ShiftX(lOHole.X + lOHole.Width / 2, lOHole.Y + lOHole.Height / 2, msiExtra);
                // The holder stretches over the frame; equal offsets move it without resizing it.
                pOPlaced.Rect.offsetMin = new Vector2(lfShift, 0f);
                pOPlaced.Rect.offsetMax = new Vector2(lfShift, 0f);
                return;
            case KindEnum.Column:
                lOAt.x = pOPlaced.BaseX + msOGeometry.ShiftX(pOPlaced.Column, pOPlaced.Row, msiExtra);
                break;
            case KindEnum.Widened:
                pOPlaced.Rect.sizeDelta = new Vector2(pOPlaced.BaseWidth + msiExtra, pOPlaced.Rect.sizeDelta.y);
                return;
        }
        pOPlaced.Rect.anchoredPosition = lOAt;
    }
}
