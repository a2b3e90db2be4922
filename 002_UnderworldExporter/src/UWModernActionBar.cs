using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The modern interface's action bar: ten slots under the heading, each holding a carried thing
/// dropped on it, used by its number key or a click and looked at by the right button. A thing
/// that leaves the pack leaves its slot.
/// </summary>
public sealed class UWModernActionBar : MonoBehaviour
{
    public const int Slots = 10;
    private const int SlotTexels = 17;
    private const int GapTexels = 3;
    private const float TopMargin = 32f;
    private const float Squeeze = 0.8333333f;

    public static UWModernActionBar Instance { get; private set; }

    private readonly UWObject[] mOBound = new UWObject[Slots];
    private readonly Rect[] mOSlotRects = new Rect[Slots];
    private Canvas mOCanvas;
    private RawImage[] mOSlots;
    private RawImage[] mOIcons;
    private Text[] mOKeys;
    private readonly UWVersionedTexture mOSlotArt = new UWVersionedTexture();

    /// <summary>Where the bar stands; empty while hidden.</summary>
    public Rect ScreenRect { get; private set; }

    /// <summary>A ring of white, soft at both edges: for the hold meter and the slots' marks.</summary>
    public static Texture2D BuildRing(int piSize, float pfRadius, float pfWidth)
    {
        Color32[] lOPixels = new Color32[piSize * piSize];
        float lfCentre = (piSize - 1) * 0.5f;
        for (int liY = 0; liY < piSize; liY++)
        {
            for (int liX = 0; liX < piSize; liX++)
            {
                float lfDistance = Mathf.Sqrt((liX - lfCentre) * (liX - lfCentre) + (liY - lfCentre) * (liY - lfCentre));
                // Opaque between radius - width and radius, fading over one pixel at each edge.
                float lfOuter = Mathf.Clamp01(pfRadius + 0.5f - lfDistance);
                float lfInner = Mathf.Clamp01(lfDistance - (pfRadius - pfWidth) + 0.5f);
                lOPixels[liY * piSize + liX] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255f * lfOuter * lfInner));
            }
        }
        return UWTextureFactory.FromColours(lOPixels, piSize, piSize, FilterMode.Bilinear, TextureWrapMode.Clamp, "Modern ring");
    }

    /// <summary>The slot under the point.</summary>
    public bool TryGetSlotAt(Vector2 pOPointer, out int piSlot)
    {
        piSlot = -1;
        if (ScreenRect.width <= 0f || !ScreenRect.Contains(pOPointer))
        {
            return false;
        }
        for (int i = 0; i < Slots; i++)
        {
            if (mOSlotRects[i].Contains(pOPointer))
            {
                piSlot = i;
                return true;
            }
        }
        return false;
    }

    /// <summary>Puts a carried thing on a slot (it stays where it is carried); a container is refused.</summary>
    public bool TryBind(int piSlot, UWObject pOItem)
    {
        if (piSlot < 0 || piSlot >= Slots || pOItem == null)
        {
            return false;
        }
        if (pOItem.GetCategory() == UWObject.ObjectCategoryEnum.Container && pOItem.ID != UWObjectIds.RuneBag)
        {
            UWModernUi.Session?.Messages.Say(UWText.T("prompt.not_on_action_bar"));
            return false;
        }
        // A thing stands on one slot at a time.
        for (int i = 0; i < Slots; i++)
        {
            if (mOBound[i] == pOItem) mOBound[i] = null;
        }
        mOBound[piSlot] = pOItem;
        return true;
    }

    /// <summary>Uses the thing on the slot under the point; true when a slot was there.</summary>
    public bool TryUseAt(Vector2 pOPointer)
    {
        if (!TryGetSlotAt(pOPointer, out int liSlot))
        {
            return false;
        }
        fUse(liSlot);
        return true;
    }

    /// <summary>Tells of the thing on the slot under the point; true when a slot was there.</summary>
    public bool TryLookAt(Vector2 pOPointer)
    {
        if (!TryGetSlotAt(pOPointer, out int liSlot))
        {
            return false;
        }
        UWObject lOItem = fBound(liSlot);
        if (lOItem != null && UWModernUi.Session != null)
        {
            UWModernUi.Session.Inventory.SayLook(lOItem);
        }
        return true;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        mOSlotArt.Release();
    }

    private void LateUpdate()
    {
        bool lbShown = UWModernUi.IsShowing && UWModernUi.Data != null && UWModernUi.Has(UWModernPartEnum.ActionBar)
            && !UWModernClassicFrame.IsActive && !UWInterfaceHide.IsHidden
            && !UWUserSettingsTable.ActionBarHidden.Read(UWUserSettings.Data);
        if (!lbShown)
        {
            ScreenRect = Rect.zero;
            if (mOCanvas != null) mOCanvas.enabled = false;
            return;
        }
        if (mOCanvas == null) fBuild();
        mOCanvas.enabled = true;
        fLayout();
        fUpdateInput();
    }

    private void fLayout()
    {
        UWArtStamp lOStamp = UWVersionedTexture.Backs(SlotTexels, SlotTexels, 2);
        if (!mOSlotArt.IsCurrent(lOStamp))
        {
            mOSlotArt.Set(lOStamp, UWModernHudArt.BuildPartSlot(UWModernLayout.ElementEnum.ActionBar, UWModernUi.Data.Textures, UWModernUi.Filter));
        }
        float lfScale = UWModernUi.PixelScale * UWModernLayout.Scale(UWModernLayout.ElementEnum.ActionBar);
        float lfStep = (SlotTexels + GapTexels) * lfScale;
        float lfSlot = SlotTexels * lfScale;
        float lfWidth = Slots * lfStep - GapTexels * lfScale;
        Rect lORect = UWModernLayout.Place(UWModernLayout.ElementEnum.ActionBar,
            new Rect(Mathf.Round((Screen.width - lfWidth) * 0.5f), Screen.height - TopMargin * UWModernUi.PixelScale - lfSlot, lfWidth, lfSlot));
        UWModernLayout.Report(UWModernLayout.ElementEnum.ActionBar, lORect);
        ScreenRect = lORect;
        for (int i = 0; i < Slots; i++)
        {
            Rect lOSlot = new Rect(lORect.x + i * lfStep, lORect.y, lfSlot, lfSlot);
            mOSlotRects[i] = lOSlot;
            mOSlots[i].texture = mOSlotArt.Texture;
            UWUiKit.SetRect(mOSlots[i].rectTransform, lOSlot.x, lOSlot.y, lOSlot.width, lOSlot.height);
            UWObject lOItem = fBound(i);
            UWTexture lOIcon = lOItem != null ? (lOItem.Icon ?? lOItem.Texture) : null;
            mOIcons[i].enabled = lOIcon != null;
            if (lOIcon != null)
            {
                Texture2D lOTexture = UWIconCache.Texture(lOIcon, UWModernUi.Filter);
                mOIcons[i].texture = lOTexture;
                float lfIconWidth = lOTexture.width * Squeeze * lfScale, lfIconHeight = lOTexture.height * lfScale;
                UWUiKit.SetRect(mOIcons[i].rectTransform, lOSlot.center.x - lfIconWidth * 0.5f, lOSlot.center.y - lfIconHeight * 0.5f, lfIconWidth, lfIconHeight);
            }
            mOKeys[i].fontSize = Mathf.Max(9, Mathf.RoundToInt(4f * lfScale));
            mOKeys[i].text = ((i + 1) % 10).ToString();
            UWUiKit.SetRect(mOKeys[i].rectTransform, lOSlot.x, lOSlot.y - 5f * lfScale, lOSlot.width, 5f * lfScale);
        }
    }

    private void fUpdateInput()
    {
        if (!UWModernUi.HudTakesInput)
        {
            return;
        }
        for (int i = 0; i < Slots; i++)
        {
            if (UWInput.Pressed((UWAct)((int)UWAct.ModernSlot1 + i)))
            {
                fUse(i);
            }
        }
        if (!UWModernPointer.IsFree || !UWPointer.HasMouse || UWModernUi.IsHelpUnderPointer)
        {
            return;
        }
        // A thing in hand is dropped on the bar by the bags; a bare click uses.
        UWInventoryModel lOInventory = UWModernUi.Inventory;
        bool lbHolding = lOInventory != null && lOInventory.CursorItem != null;
        Vector2 lOPointer = UWPointer.Position;
        if (UWMouseButtons.LeftPressed && !lbHolding && !(UWModernBags.Instance != null && UWModernBags.Instance.IsUsing))
        {
            TryUseAt(lOPointer);
        }
        else if (UWMouseButtons.RightPressed && !lbHolding)
        {
            TryLookAt(lOPointer);
        }
    }

    private void fUse(int piSlot)
    {
        UWObject lOItem = fBound(piSlot);
        if (lOItem != null && UWModernUi.Session != null)
        {
            UWModernUi.Session.Inventory.Use(lOItem, UWCarriedItemUse.Context.ActionBar);
        }
    }

    // The slot's thing while it is still carried; one that left the pack leaves the slot.
    private UWObject fBound(int piSlot)
    {
        UWObject lOItem = mOBound[piSlot];
        UWInventoryModel lOInventory = UWModernUi.Inventory;
        if (lOItem != null && (lOInventory == null || !lOInventory.IsCarried(lOItem)))
        {
            mOBound[piSlot] = null;
            return null;
        }
        return lOItem;
    }

    private void fBuild()
    {
        mOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Modern action bar", UWUiSorting.ModernActionBar);
        mOSlots = new RawImage[Slots];
        mOIcons = new RawImage[Slots];
        mOKeys = new Text[Slots];
        for (int i = 0; i < Slots; i++)
        {
            mOSlots[i] = UWUiKit.CreateRawImage(mOCanvas.transform, "Bar slot " + i, true);
            UWPixelArtUI.Apply(mOSlots[i]);
            mOIcons[i] = UWUiKit.CreateRawImage(mOCanvas.transform, "Bar icon " + i, false);
            UWIconPalette.ApplySmooth(mOIcons[i]);
            mOKeys[i] = UWUiKit.CreateText(mOCanvas.transform, "Bar key " + i, TextAnchor.UpperCenter, UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
        }
    }
}
