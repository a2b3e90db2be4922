using System;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The two dragons on the frame beside the scroll (DRAGONS.GR): each has its neck, its tail and a
/// head that moves. A line scrolling off the scroll makes them nod once; a heavy blow makes them
/// rear back for a moment. Requests come from anywhere (the scroll, the damage) and the strongest
/// since the last frame wins.
/// </summary>
public sealed class UWHudDragons
{
    /// <summary>A nod, as the scroll moves.</summary>
    public const int Nod = 1;
    /// <summary>A rearing back, as the player is hurt.</summary>
    public const int Rear = 3;

    private const int HeadFrames = 4;
    private const float StepSeconds = 0.125f;
    private static readonly int[] msNod = { 1, 2, 1, 0 };
    private static readonly int[] msRear = { 3, 3, 3, 3, 3, 3, 2, 1, 0 };

    private static int msiRequested;

    private readonly Func<int, Sprite> mFSprite;
    private readonly Image[] mOHeads = new Image[2];
    private readonly Image[] mONecks = new Image[2];
    private readonly Image[] mOTails = new Image[2];
    private int[] miyPlaying;
    private int miStep;
    private float mfNext;
    private bool mbVisible = true;

    public UWHudDragons(RectTransform pOFrame, Func<int, Sprite> pFSprite)
    {
        mFSprite = pFSprite;
        for (int liSide = 0; liSide < 2; liSide++)
        {
            mONecks[liSide] = fImage(pOFrame, "DragonNeck" + liSide, UWClassicLayout.Dragons.Neck[liSide], 2 * HeadFrames + liSide);
            mOTails[liSide] = fImage(pOFrame, "DragonTail" + liSide, UWClassicLayout.Dragons.Tail[liSide], 2 * HeadFrames + 2 + liSide);
            mOHeads[liSide] = fImage(pOFrame, "DragonHead" + liSide, UWClassicLayout.Dragons.Head[liSide], liSide * HeadFrames);
        }
    }

    /// <summary>Asks the dragons to move; the stronger of two requests in one frame is kept.</summary>
    public static void Request(int piKind)
    {
        msiRequested = Math.Max(msiRequested, piKind);
    }

    public void SetVisible(bool pbVisible)
    {
        mbVisible = pbVisible;
        for (int liSide = 0; liSide < 2; liSide++)
        {
            fShow(mONecks[liSide]);
            fShow(mOTails[liSide]);
            fShow(mOHeads[liSide]);
        }
    }

    /// <summary>Takes a request and steps the moving heads.</summary>
    public void Tick()
    {
        int liRequested = msiRequested;
        msiRequested = 0;
        // A request starts its movement afresh, unless a rearing is under way.
        if (liRequested >= Rear || (liRequested >= Nod && miyPlaying != msRear))
        {
            miyPlaying = liRequested >= Rear ? msRear : msNod;
            miStep = 0;
            mfNext = 0f;
        }
        if (miyPlaying == null || Time.unscaledTime < mfNext) return;
        mfNext = Time.unscaledTime + StepSeconds;
        int liFrame = miyPlaying[miStep];
        for (int liSide = 0; liSide < 2; liSide++) fSetSprite(mOHeads[liSide], liSide * HeadFrames + liFrame);
        if (++miStep >= miyPlaying.Length) miyPlaying = null;
    }

    private Image fImage(RectTransform pOFrame, string psName, (int X, int Y) pOAt, int piPicture)
    {
        Image lOImage = UWUiKit.CreateFrameImage(pOFrame, psName, pOAt.X, -pOAt.Y, 1f, 1f, Color.white);
        fSetSprite(lOImage, piPicture);
        return lOImage;
    }

    private void fSetSprite(Image pOImage, int piPicture)
    {
        Sprite lOSprite = mFSprite != null ? mFSprite(piPicture) : null;
        pOImage.sprite = lOSprite;
        if (lOSprite != null) pOImage.rectTransform.sizeDelta = new Vector2(lOSprite.rect.width, lOSprite.rect.height);
        fShow(pOImage);
    }

    private void fShow(Image pOImage)
    {
        pOImage.enabled = mbVisible && pOImage.sprite != null;
    }
}
