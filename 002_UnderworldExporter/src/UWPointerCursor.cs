using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's pointer pictures (CURSORS.GR): which one the pointer wears over the classic
/// screen and under the modern interface, scaled to the screen and kept until the scale changes.
/// </summary>
public sealed class UWPointerCursor
{
    private const int ClearPointerSize = 16;

    private readonly UWGameUI mOUi;
    private readonly List<Texture2D> mOPictures = new List<Texture2D>();
    private Texture2D[] mOScaled;
    private int miScale;
    private float mfStretch;
    private Texture2D mOClear;
    private int miThingIsPointerFrame = -10;

    public UWPointerCursor(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>The pictures as read, in the file's order.</summary>
    public List<Texture2D> Pictures => mOPictures;

    /// <summary>Screen pixels per picture pixel of the modern pointer: the interface's whole pixel scale.</summary>
    public static int ModernPointerScale => Mathf.Max(1, Mathf.FloorToInt(UWModernUi.PixelScale));

    public void Load(DataImport pOData, FilterMode peFilter)
    {
        ReleaseScaledCursors();
        foreach (Texture2D lOOld in mOPictures)
        {
            if (lOOld != null) Object.Destroy(lOOld);
        }
        mOPictures.Clear();
        List<UWTexture> lOTextures = pOData != null && pOData.Textures != null
            ? pOData.Textures.GetTexturesByType(UWTexture.TextureTypes.CURSORS)
            : null;
        if (lOTextures == null) return;
        for (int i = 0; i < lOTextures.Count; i++)
        {
            // A missing picture keeps its place so the indexes stay the file's.
            mOPictures.Add(UWScreenUi.BuildTexture(lOTextures[i], peFilter, true));
        }
    }

    /// <summary>
    /// The classic pointer: the arrow for the way the player goes while a press in the view moves
    /// them, else the command's pointer. A held thing is drawn by the drag icon, not here.
    /// </summary>
    public void ApplyClassic(Interaction pOInteraction)
    {
        UWCursors.CursorEnum leCursor = mOUi.PointerZones.IsMoving
            ? mOUi.PointerZones.Region
            : UWCursors.CursorEnum.Arrow;
        if (pOInteraction != null)
        {
            // Later checks win: a command mode over the region arrow, aiming over both, and a
            // waiting target spell over all.
            if (pOInteraction.IsRedXCursorMode)
            {
                leCursor = UWCursors.CursorEnum.CUR_ATTACK;
            }
            else if (pOInteraction.IsCommandModeActive)
            {
                leCursor = UWCursors.CursorEnum.Command;
            }
            if (pOInteraction.IsRangedTargeting)
            {
                leCursor = UWCursors.CursorEnum.Aim;
            }
            if (pOInteraction.IsSpellTargeting)
            {
                leCursor = UWCursors.CursorEnum.TargetSpell;
            }
        }
        fShow(fScaled((int)leCursor, Mathf.Max(1, Mathf.FloorToInt(UWUiFit.Scale)), 1f));
    }

    /// <summary>
    /// The modern pointer: the arrow at the interface's scale, clear while the bags draw the thing
    /// in hand in its place; the layout editor's pointer wins over both.
    /// </summary>
    public void ApplyModern(Interaction pOInteraction)
    {
        if (TryShowEditorPointer())
        {
            return;
        }
        Texture2D lOPicture;
        if (Time.frameCount - miThingIsPointerFrame <= 1
            || (UWModernBags.Instance != null && UWModernBags.Instance.DrawsPointerThing(UWModernUi.Inventory)))
        {
            lOPicture = fClearPointer();
        }
        else
        {
            lOPicture = fScaled((int)UWCursors.CursorEnum.Arrow, ModernPointerScale, UWClassicScreen.VgaPixelAspectCorrection);
        }
        fShow(lOPicture);
    }

    /// <summary>
    /// The picture at the view centre while the look is locked: the aim while a bow is drawn, the
    /// target pointer while a spell waits for one, else the look pointer. Null when not locked.
    /// </summary>
    public Texture2D CrosshairPicture(Interaction pOInteraction, bool pbLocked)
    {
        if (!pbLocked || !UWPointer.IsLookLocked || pOInteraction == null)
        {
            return null;
        }
        UWCursors.CursorEnum lePicture = UWCursors.CursorEnum.CUR_LOOK;
        if (pOInteraction.IsRangedTargeting)
        {
            lePicture = UWCursors.CursorEnum.CUR_ATTACK;
        }
        else if (pOInteraction.IsSpellTargeting)
        {
            lePicture = UWCursors.CursorEnum.CUR_TARGET;
        }
        int liIndex = (int)lePicture;
        return liIndex < mOPictures.Count ? mOPictures[liIndex] : null;
    }

    /// <summary>The system pointer over the bags; off them the carried icon stands for it.</summary>
    public void ShowSystemPointerForBags(bool pbShow)
    {
        UWModernPointer.ShowForBags(pbShow);
        // Frame counts are never negative, so -10 never matches.
        miThingIsPointerFrame = pbShow ? -10 : Time.frameCount;
    }

    public void ReleaseScaledCursors()
    {
        if (mOScaled != null)
        {
            foreach (Texture2D lOScaled in mOScaled)
            {
                if (lOScaled != null)
                {
                    UWPointer.ReleasePicture(lOScaled);
                    Object.Destroy(lOScaled);
                }
            }
        }
        mOScaled = null;
    }

    /// <summary>
    /// A picture grown piScale times, its width further by pfStretch (the modern pointer takes the
    /// old screen's narrow pixels), nearest pixel.
    /// </summary>
    public static Texture2D ScalePicture(Texture2D pOSource, int piScale, float pfStretch, TextureWrapMode peWrap, string psName)
    {
        if (pOSource == null)
        {
            return null;
        }
        int liWidth = Mathf.Max(1, Mathf.RoundToInt(pOSource.width * piScale * pfStretch));
        int liHeight = Mathf.Max(1, pOSource.height * piScale);
        Texture2D lOScaled = UWGameScreenUw2.ScaledCopy(pOSource, liWidth, liHeight, psName);
        lOScaled.wrapMode = peWrap;
        return lOScaled;
    }

    /// <summary>Shows the layout editor's pointer while it has one; true when it did.</summary>
    public static bool TryShowEditorPointer()
    {
        UWModernLayoutEditor lOEditor = UWModernLayoutEditor.Instance;
        Texture2D lOPicture = lOEditor != null ? lOEditor.PointerPicture : null;
        if (lOPicture == null)
        {
            return false;
        }
        UWPointer.SetPicture(lOPicture, new Vector2(lOPicture.width * 0.5f, lOPicture.height * 0.5f));
        return true;
    }

    private Texture2D fScaled(int piIndex, int piScale, float pfStretch)
    {
        if (piIndex < 0 || piIndex >= mOPictures.Count || mOPictures[piIndex] == null)
        {
            return null;
        }
        // Any change of scale or stretch throws every cached arrow away.
        if (mOScaled == null || mOScaled.Length != mOPictures.Count || miScale != piScale || mfStretch != pfStretch)
        {
            ReleaseScaledCursors();
            mOScaled = new Texture2D[mOPictures.Count];
            miScale = piScale;
            mfStretch = pfStretch;
        }
        if (mOScaled[piIndex] == null)
        {
            mOScaled[piIndex] = ScalePicture(mOPictures[piIndex], piScale, pfStretch, TextureWrapMode.Clamp, "UW1 pointer " + piIndex);
        }
        return mOScaled[piIndex];
    }

    private Texture2D fClearPointer()
    {
        if (mOClear == null)
        {
            mOClear = UWTextureFactory.FromColours(new Color32[ClearPointerSize * ClearPointerSize],
                ClearPointerSize, ClearPointerSize, FilterMode.Point, TextureWrapMode.Clamp, "UW1 clear pointer");
        }
        return mOClear;
    }

    private static void fShow(Texture2D pOPicture)
    {
        if (pOPicture != null)
        {
            // The hotspot is the picture's centre, as the second game's.
            UWPointer.SetPicture(pOPicture, new Vector2(pOPicture.width * 0.5f, pOPicture.height * 0.5f));
        }
    }
}
