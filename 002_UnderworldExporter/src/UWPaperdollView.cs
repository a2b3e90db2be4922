/*
 * Builds and caches the paperdoll's textures: one for the body art and one for each of five armour
 * slots, drawn for the chosen body and its sex. Init stores the data source, builds the body, then
 * subscribes to the inventory so that every InventoryChanged rebuilds all five slots. Each picture
 * is tagged with a stamp made from its sprite numbers and the colour-vision version it was built
 * under, so only a changed look is uploaded again. Reading any texture property first checks
 * whether the colour-vision version has moved, and if so rebuilds everything. Every new upload
 * raises LookVersion.
 */
using System;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;
using UnityEngine;

public sealed class UWPaperdollView
{
    private DataImport         mOUWData;
    private UWInventory        mOInventory;
    private UWWearables.Sex    meSex;
    private FilterMode         meFilterMode;
    private int                miBodyIndex;

    private readonly UWVersionedTexture mOBody = new UWVersionedTexture();
    /// <summary>
    /// Indexed by (int)BodySlot, so the texture getters below need Head, Chest, Hand, Legs and Feet
    /// to convert to 0 through 4 in that order.
    /// </summary>
    private readonly UWVersionedTexture[] mOSlots = new[]
    { new UWVersionedTexture(), new UWVersionedTexture(),
      new UWVersionedTexture(), new UWVersionedTexture(),
      new UWVersionedTexture() };
    /// <summary>
    /// Static, so it is shared by every view and each LookVersion value is handed out only once
    /// across all of them.
    /// </summary>
    private static int msiLooks;
    /// <summary>
    /// -1 matches no colour-vision version, so the first texture read after Release, with data set
    /// again, rebuilds everything.
    /// </summary>
    private int miBuiltColours = -1;

    // A counter the rig reads to know a piece changed. The value itself matters
    // for nothing; only its change does.
    public int LookVersion { get; private set; }

    /// <summary>
    /// Each getter may rebuild before returning, so reading a texture can cost an upload.
    /// </summary>
    public Texture2D CharTexture  => fTexture(mOBody);
    public Texture2D HelmetTexture => fTexture(mOSlots[0]);
    public Texture2D GlovesTexture => fTexture(mOSlots[2]);
    public Texture2D ChestArmorTexture => fTexture(mOSlots[1]);
    public Texture2D LegsArmorTexture => fTexture(mOSlots[3]);
    public Texture2D BootsTexture => fTexture(mOSlots[4]);

    // The records the carried pieces came from, so the rig can ask for the
    // real dimensions of their sprites.
    public UWTexture HelmetSource { get; private set; }
    public UWTexture ChestSource  { get; private set; }
    public UWTexture GlovesSource { get; private set; }
    public UWTexture LegsSource   { get; private set; }
    public UWTexture BootsSource  { get; private set; }

    // The fit of the legs, derived in the same step that builds their texture.
    public int LegsDrop { get; private set; }

    public void Init(DataImport pOData,
                     int piBodyIndex,
                     FilterMode peFilterMode,
                     UWInventory pOInventory)
    {
        // Release also clears mOUWData, which is set again just below before any rebuild needs it.
        Release();

        mOUWData     = pOData;
        meFilterMode = peFilterMode;
        meSex        = UWPaperdollRules.GetSex(piBodyIndex);
        miBodyIndex  = piBodyIndex;
        fRebuildBody();

        // Unsubscribing the previous inventory before the swap means it no longer rebuilds this
        // view.
        Detach();
        mOInventory = pOInventory;

        if (mOInventory != null)
        {
            mOInventory.InventoryChanged += fRebuildAllArmorSlots;
        }
        fRebuildAllArmorSlots();
    }

    /// <summary>Stop listening to the inventory while keeping the body.</summary>
    public void Detach()
    {
        if (mOInventory != null)
        {
            mOInventory.InventoryChanged -= fRebuildAllArmorSlots;
        }
    }

    public void Release()
    {
        // With no data, fTexture skips its rebuild check until Init runs again.
        mOUWData = null;
        mOBody.Release();
        foreach (UWVersionedTexture PO in mOSlots)
        {
            PO.Release();
        }
        miBuiltColours = -1;
    }

    private Texture2D fTexture(UWVersionedTexture pOPicture)
    {
        // For example, if pictures were built under version 3 and the filter is now at 4, the body
        // and all five slots are restamped, and only those whose stamp differs are uploaded again.
        if (mOUWData != null && miBuiltColours != UWColourVision.Version)
        {
            fRebuildBody();
            fRebuildAllArmorSlots();
        }
        return pOPicture.Texture;
    }

    private void fRebuildBody()
    {
        // One look.
        UWArtStamp OLook = fStamp(miBodyIndex);
        if (mOBody.IsCurrent(OLook))
        {
            return;
        }

        UWTexture OBody = mOUWData.Textures.GetTextureByType(
            UWTexture.TextureTypes.BodyArt, miBodyIndex);
        mOBody.Set(OLook, UWTextureFactory.FromTexture(
            OBody, meFilterMode, "UWPaperdollView body", TextureWrapMode.Repeat));
        // Pre-increment, so the first upload gives 1 and each later one gives a new, higher
        // number.
        LookVersion = ++msiLooks;
    }

    // The look a piece is drawn in: which sprite, and the vision filter it was
    // treated with.
    private UWArtStamp fStamp(int piA, int piB = 0, int piC = 0)
    {
        _ = UWColourVision.Filter;
        // Reading the version here records it as the one every picture is now built under.
        miBuiltColours = UWColourVision.Version;
        return UWVersionedTexture.Colours(piA, piB, piC);
    }

    private void fRebuildArmorSlot(UWArmorItemMap.BodySlot peBodySlot)
    {
        UWPaperdollRules.SlotLook OSlotLook = UWPaperdollRules.GetSlotLook(
            mOInventory != null ? mOInventory.GetEquipped(peBodySlot) : null, meSex);
        // Drop is not part of the stamp, so a texture that is already current is not rebuilt here.
        int iDrop = OSlotLook.Drop;

        // An empty slot gets a clear scrap; the body shows through and nothing
        // stale remains drawn over the skin.
        UWTexture OSource = (int)OSlotLook.Type == -1
            ? null
            : mOUWData.Wearables.GetArmor(
                meSex, OSlotLook.Material, OSlotLook.Condition, OSlotLook.Type);

        UWVersionedTexture OPicture = mOSlots[(int)peBodySlot];
        UWArtStamp OLook = fStamp(
            (int)OSlotLook.Material, (int)OSlotLook.Condition, (int)OSlotLook.Type);
        // The source and the drop are still published when the texture is current, so the rig
        // always sees the equipped piece.
        if (!OPicture.IsCurrent(OLook))
        {
            OPicture.Set(OLook, fBuildArmorTexture(OSource, iDrop));
            LookVersion = ++msiLooks;
        }

        switch (peBodySlot)
        {
            case UWArmorItemMap.BodySlot.Head:   HelmetSource = OSource; break;
            case UWArmorItemMap.BodySlot.Chest:  ChestSource = OSource; break;
            case UWArmorItemMap.BodySlot.Hand:   GlovesSource = OSource; break;
            case UWArmorItemMap.BodySlot.Legs:   LegsSource = OSource; LegsDrop = iDrop; break;
            case UWArmorItemMap.BodySlot.Feet:   BootsSource = OSource; break;
        }
    }

    private void fRebuildAllArmorSlots()
    {
        fRebuildArmorSlot(UWArmorItemMap.BodySlot.Head);
        fRebuildArmorSlot(UWArmorItemMap.BodySlot.Chest);
        fRebuildArmorSlot(UWArmorItemMap.BodySlot.Hand);
        fRebuildArmorSlot(UWArmorItemMap.BodySlot.Legs);
        fRebuildArmorSlot(UWArmorItemMap.BodySlot.Feet);
    }

    private Texture2D fBuildArmorTexture(UWTexture pOSource, int piDrop)
    {
        if (pOSource == null)
        {
            return fBuildTransparentPlaceholder();
        }

        byte[] aiPixels = UWUploadPixels.FromTexture(
            pOSource, UWColourVision.Filter);
        int iDrop = piDrop;
        // A drop of zero or less leaves the sprite pixels unmoved; a drop of 3 moves them down 3
        // rows, and the width and height stay the same.
        if (iDrop > 0)
        {
            aiPixels = UWUploadPixels.MoveDown(
                aiPixels, pOSource.Width, pOSource.Height, iDrop);
        }

        return UWTextureFactory.Upload(
            aiPixels, pOSource.Width, pOSource.Height,
            meFilterMode, TextureWrapMode.Repeat,
            "UWPaperdollView armour", false);
    }

    private Texture2D fBuildTransparentPlaceholder()
    {
        // A single pixel of four zero bytes.
        return UWTextureFactory.Upload(new byte[4], 1, 1,
            meFilterMode, TextureWrapMode.Repeat,
            "UWPaperdollView empty slot", false);
    }

}
