using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's magic on the classic screen: the rune bag's page (the runes carried; a click
/// puts one on the shelf, the right button reads it, the strip at the foot clears the shelf), the
/// shelf of up to three runes in the hollow under the view, the active spells beside the power
/// gem, and the casting of the shelf, of a stored sequence, of a thing's spell and of a spell by
/// its class. It also answers the flasks' and the track key's reports.
/// </summary>
public sealed class UWHudRunes
{
    private const int RuneCount = 24;
    private const int FirstRuneObject = 232;
    private const int SpellNamesBlock = 6;
    /// <summary>Within this many tiles tracking finds a creature.</summary>
    private const int TrackTiles = 8;
    /// <summary>The first game's places of the flask report pieces, 14 lines before the second
    /// game's (as UWStatusReport reads them).</summary>
    private const int VitalityName = 103 - 14, ManaName = 104 - 14;
    private const int PoisonLead = 105 - 14, PoisonTail = 106 - 14, FirstPoisonWord = 98 - 14;

    private readonly UWGameUI mOUi;
    private readonly UWRuneShelfModel mOShelf = new UWRuneShelfModel();
    private RawImage[] mOShelfImages;
    private RawImage[] mORuneImages;
    private RawImage[] mOSpellImages;
    private readonly Dictionary<int, Texture2D> mOPictures = new Dictionary<int, Texture2D>();
    private int miSpellsShown = int.MinValue;
    private int miRunesShown = int.MinValue;
    private bool mbCastSinceRune;

    public UWHudRunes(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>The runes on the shelf.</summary>
    public UWRuneShelfModel Shelf
    {
        get { return mOShelf; }
    }

    /// <summary>Whether another input holds the pointer: a thing in hand, a spell waiting for its
    /// target, or a roaming sight.</summary>
    public bool InAnotherInputMode
    {
        get
        {
            Interaction lOInteraction = mOUi.fFindInteraction();
            return (mOUi.mOInventory != null && mOUi.mOInventory.CursorItem != null)
                || (lOInteraction != null && lOInteraction.IsSpellTargeting)
                || UWRoamingSight.IsAnyRunning;
        }
    }

    // ---- the shelf ---------------------------------------------------------------------------

    /// <summary>Takes the shelf the saved game left.</summary>
    internal void fLoadSelectedRunes()
    {
        if (mOUi.mOUWData != null) mOShelf.Load(mOUi.mOUWData.InitialPlayer);
        miRunesShown = int.MinValue;
    }

    /// <summary>Shows the shelf, the owned runes and the active spells afresh.</summary>
    internal void fRefreshSelectedRunes()
    {
        miRunesShown = int.MinValue;
        miSpellsShown = int.MinValue;
        fShowShelf();
        fRefreshSpellIconsIfChanged();
    }

    public void AddToShelf(int piRune)
    {
        if (piRune < 0 || piRune >= RuneCount || InAnotherInputMode || !fHasRune(piRune)) return;
        // A cast leaves the shelf showing its runes; the next rune starts it over.
        if (mbCastSinceRune) mOShelf.Clear();
        mbCastSinceRune = false;
        mOShelf.Add(piRune);
        fShowShelf();
    }

    public void PutOnShelf(IReadOnlyList<int> pORunes)
    {
        mOShelf.Put(pORunes);
        mbCastSinceRune = false;
        fShowShelf();
    }

    public void ClearRuneShelf()
    {
        mOShelf.Clear();
        mbCastSinceRune = false;
        fShowShelf();
    }

    /// <summary>Reads out what the rune is.</summary>
    public void LookAtRune(int piRune)
    {
        DataImport lOData = mOUi.mOUWData;
        Interaction lOInteraction = mOUi.fFindInteraction();
        if (lOData == null || lOInteraction == null || piRune < 0 || piRune >= RuneCount) return;
        int liObject = FirstRuneObject + piRune;
        lOInteraction.AddMessage(UWItemDescriptions.DescribeScenery(UWText.RawObjectName(lOData, liObject, string.Empty),
            null, new UWObject((ushort)liObject), lOData));
    }

    // ---- casting -----------------------------------------------------------------------------

    public void CastShelf()
    {
        if (InAnotherInputMode) return;
        IReadOnlyList<int> lORunes = mOShelf.Selected;
        if (lORunes.Count == 0) return;
        UWSpellCasting.CastRunes(mOShelf.RuneInSlot(0), mOShelf.RuneInSlot(1), mOShelf.RuneInSlot(2), fHost());
        mOShelf.NoteCast();
        mbCastSinceRune = true;
        fRefreshSelectedRunes();
    }

    /// <summary>Casts a stored sequence, the shelf left as it is.</summary>
    public void CastSequence(int piSequence)
    {
        if (InAnotherInputMode) return;
        List<int> lORunes = UWRuneShelfModel.RunesOf(piSequence);
        if (lORunes.Count == 0) return;
        UWSpellCasting.CastRunes(lORunes[0], lORunes.Count > 1 ? lORunes[1] : RuneCount,
            lORunes.Count > 2 ? lORunes[2] : RuneCount, fHost());
        fRefreshSpellIconsIfChanged();
    }

    /// <summary>Casts the spell a thing holds; whether it was cast.</summary>
    public bool CastSpellFromObject(int piSpellIndex, bool pbChecked)
    {
        bool lbCast = UWSpellCasting.CastFromObject(piSpellIndex, pbChecked, fHost());
        fRefreshSpellIconsIfChanged();
        return lbCast;
    }

    /// <summary>Casts a spell named by its class; whether it was cast.</summary>
    public bool CastSpellByClass(int piMajorClass, int piMinorClass)
    {
        bool lbCast = UWSpellCasting.CastByClass(piMajorClass, piMinorClass, fHost());
        fRefreshSpellIconsIfChanged();
        return lbCast;
    }

    private IUWSpellHost fHost()
    {
        return new UWSpellHostUw1(mOUi.fFindInteraction());
    }

    // ---- the active spells -------------------------------------------------------------------

    /// <summary>The active spell's name; empty for no spell there.</summary>
    public string ActiveSpellText(int piSlot)
    {
        UWActiveSpellEffect lOSpell;
        if (!fTryActive(piSlot, out lOSpell) || mOUi.mOUWData == null) return string.Empty;
        return UWText.Block(mOUi.mOUWData, SpellNamesBlock, ((lOSpell.MajorClass << 4) | lOSpell.MinorClass) + 1, string.Empty).Trim();
    }

    public void DescribeActiveSpell(int piSlot)
    {
        string lsText = ActiveSpellText(piSlot);
        Interaction lOInteraction = mOUi.fFindInteraction();
        if (!string.IsNullOrEmpty(lsText) && lOInteraction != null) lOInteraction.AddMessage(lsText);
    }

    public void CancelActiveSpell(int piSlot)
    {
        if (!fTryActive(piSlot, out UWActiveSpellEffect lOSpell) || InAnotherInputMode) return;
        mOUi.mCharacter.Vitals.CancelActiveSpell(piSlot);
        fRefreshSpellIconsIfChanged();
    }

    private bool fTryActive(int piSlot, out UWActiveSpellEffect pOSpell)
    {
        pOSpell = default(UWActiveSpellEffect);
        UWPlayerVitals lOVitals = mOUi.mCharacter != null ? mOUi.mCharacter.Vitals : null;
        if (lOVitals == null || piSlot < 0 || piSlot >= lOVitals.ActiveSpells.Count) return false;
        pOSpell = lOVitals.ActiveSpells[piSlot];
        return true;
    }

    /// <summary>Draws the active spells beside the power gem when they changed.</summary>
    internal void fRefreshSpellIconsIfChanged()
    {
        UWPlayerVitals lOVitals = mOUi.mCharacter != null ? mOUi.mCharacter.Vitals : null;
        if (lOVitals == null || mOUi.mGameFrame == null || mOUi.mOUWData == null) return;
        fEnsureBuilt();
        if (lOVitals.ActiveSpellVersion == miSpellsShown) return;
        miSpellsShown = lOVitals.ActiveSpellVersion;
        for (int i = 0; i < mOSpellImages.Length; i++)
        {
            Texture2D lOIcon = null;
            if (i < lOVitals.ActiveSpells.Count)
            {
                UWActiveSpellEffect lOSpell = lOVitals.ActiveSpells[i];
                int liIcon = UWRunicMagic.GetIconIndex(lOSpell.MajorClass, lOSpell.MinorClass);
                lOIcon = liIcon >= 0 && liIcon < 128 ? fPicture(UWTexture.TextureTypes.SpellIcons, liIcon) : null;
            }
            UWScreenUi.SetTexture(mOSpellImages[i], lOIcon);
            UWScreenUi.Place(mOSpellImages[i], UWClassicLayout.ActiveSpells.Right - i * UWClassicLayout.ActiveSpells.Pitch,
                UWClassicLayout.ActiveSpells.Top);
        }
    }

    // ---- the rune bag's page -----------------------------------------------------------------

    /// <summary>Whether the point lies on the rune bag's page while it is shown.</summary>
    public bool IsPointerOverRunes(Vector2 pOScreen)
    {
        return fTabletPoint(pOScreen, out int liX, out int liRow);
    }

    /// <summary>The page shown: the runes carried, and its clicks.</summary>
    internal void UpdatePage(bool pbShown)
    {
        if (mORuneImages == null) return;
        if (!pbShown)
        {
            foreach (RawImage lOImage in mORuneImages) lOImage.enabled = false;
            miRunesShown = int.MinValue;
            return;
        }
        int liOwned = 0;
        for (int i = 0; i < RuneCount; i++) liOwned |= fHasRune(i) ? 1 << i : 0;
        if (liOwned != miRunesShown)
        {
            miRunesShown = liOwned;
            UWRuneTabletGeometry lOTablet = UWRuneTabletGeometry.Uw1;
            for (int i = 0; i < RuneCount; i++)
            {
                UWScreenUi.SetTexture(mORuneImages[i], (liOwned >> i & 1) != 0 ? fPicture(UWTexture.TextureTypes.OBJECTS, FirstRuneObject + i) : null);
                UWScreenUi.Place(mORuneImages[i], UWClassicLayout.Panel.Left + lOTablet.SlotLeft(i), UWClassicLayout.Panel.Top + lOTablet.SlotTop(i));
            }
        }
        foreach (RawImage lOImage in mORuneImages)
        {
            if (lOImage.enabled) lOImage.transform.SetAsLastSibling();
        }
        fClickPage();
    }

    private void fClickPage()
    {
        bool lbLeft = UWMouseButtons.LeftPressed;
        bool lbRight = UWMouseButtons.RightPressed;
        if ((!lbLeft && !lbRight) || InAnotherInputMode || !fTabletPoint(UWPointer.Position, out int liX, out int liRow)) return;
        UWRuneTabletGeometry lOTablet = UWRuneTabletGeometry.Uw1;
        if (lOTablet.IsClearStrip(liRow))
        {
            ClearRuneShelf();
            return;
        }
        int liRune = lOTablet.RuneCellAt(liX, liRow, fHasRune);
        if (liRune < 0) return;
        if (lbRight) LookAtRune(liRune);
        else AddToShelf(liRune);
    }

    // The point in the page's own pixels, when the rune page stands still and the point is on it.
    private bool fTabletPoint(Vector2 pOScreen, out int piX, out int piRow)
    {
        piX = piRow = 0;
        if (!mOUi.Panel.IsAtRestOn(UWPanelTurn.SideEnum.Runes)
            || !mOUi.ClassicScreen.TryGetOriginalPoint(pOScreen, out int liX, out int liY)) return false;
        piX = liX - UWClassicLayout.Panel.Left;
        piRow = 199 - liY - UWClassicLayout.Panel.Top;
        UWRuneTabletGeometry lOTablet = UWRuneTabletGeometry.Uw1;
        return piX >= lOTablet.HitLeft && piX <= lOTablet.HitRight && piRow >= lOTablet.HitTop && piRow <= lOTablet.HitBottom;
    }

    private bool fHasRune(int piRune)
    {
        UWPlayerData lOPlayer = mOUi.mOUWData != null ? mOUi.mOUWData.InitialPlayer : null;
        return lOPlayer != null && lOPlayer.HasRune((UWPlayerData.Rune)piRune);
    }

    private void fShowShelf()
    {
        if (mOUi.mGameFrame == null || mOUi.mOUWData == null) return;
        fEnsureBuilt();
        for (int i = 0; i < mOShelfImages.Length; i++)
        {
            int liRune = mOShelf.RuneInSlot(i);
            UWScreenUi.SetTexture(mOShelfImages[i], liRune >= 0 && liRune < RuneCount ? fPicture(UWTexture.TextureTypes.OBJECTS, FirstRuneObject + liRune) : null);
            UWScreenUi.Place(mOShelfImages[i], UWClassicLayout.RuneHollow.RuneLeft + i * UWClassicLayout.RuneHollow.RunePitch,
                UWClassicLayout.RuneHollow.RuneTop);
        }
    }

    // ---- reports -----------------------------------------------------------------------------

    /// <summary>The flask's report: what it is, how full, and the poison in the blood.</summary>
    public void DescribeFlask(UWClickRules.FlaskPart pePart)
    {
        DataImport lOData = mOUi.mOUWData;
        Interaction lOInteraction = mOUi.fFindInteraction();
        UWPlayerVitals lOVitals = mOUi.mCharacter != null ? mOUi.mCharacter.Vitals : null;
        if (lOData == null || lOInteraction == null || lOVitals == null || pePart == UWClickRules.FlaskPart.None
            || pePart == UWClickRules.FlaskPart.Chain) return;
        bool lbVitality = pePart == UWClickRules.FlaskPart.VitalityFlask;
        if (lbVitality && lOVitals.Poison > 0)
        {
            lOInteraction.AddMessage(UWText.Block(lOData, 1, PoisonLead, string.Empty)
                + UWText.Block(lOData, 1, FirstPoisonWord + (lOVitals.Poison - 1) / 3, string.Empty)
                + UWText.Block(lOData, 1, PoisonTail, string.Empty));
        }
        string lsName = UWText.Block(lOData, 1, lbVitality ? VitalityName : ManaName, string.Empty).TrimEnd();
        int liValue = lbVitality ? lOVitals.CurrentHP : lOVitals.CurrentMana;
        int liMax = lbVitality ? lOVitals.MaxHP : lOVitals.MaxMana;
        lOInteraction.AddMessage(lsName + " " + liValue + UWText.T("msg.flask.out_of") + liMax);
    }

    /// <summary>
    /// The track key: a check of the track skill finds the nearest creature within eight tiles and
    /// names it with the compass words of where it lies.
    /// </summary>
    public void TrackByKey()
    {
        Interaction lOInteraction = mOUi.fFindInteraction();
        UWPlayerVitals lOVitals = mOUi.mCharacter != null ? mOUi.mCharacter.Vitals : null;
        UWWorld lOWorld = UWWorld.Of(UWScene.LevelLoader);
        if (lOInteraction == null || lOVitals == null || lOWorld == null || mOUi.mOUWData == null) return;
        UWSpot lOFeet = lOWorld.Player.FeetSpot;
        if (!lOFeet.IsOnMap) return;
        if (!UWSkillCheck.IsSuccess(UWSkillCheck.Check(lOVitals.GetSkill(UWPlayerData.Skill.Track), 0))) return;
        List<UWCreatureRef> lOFound = new List<UWCreatureRef>();
        lOWorld.FindCreatures(new UWTileArea(lOFeet.Tile.X - TrackTiles, lOFeet.Tile.Y - TrackTiles,
            lOFeet.Tile.X + TrackTiles, lOFeet.Tile.Y + TrackTiles, UWTileMeasure.Body), UWCreatureFilter.Living | UWCreatureFilter.HasObject, lOFound);
        UWCreatureRef lONearest = default(UWCreatureRef);
        int liBest = int.MaxValue;
        foreach (UWCreatureRef lOCreature in lOFound)
        {
            int liDistance = System.Math.Abs(lOCreature.BodyTile.X - lOFeet.Tile.X) + System.Math.Abs(lOCreature.BodyTile.Y - lOFeet.Tile.Y);
            if (liDistance < liBest)
            {
                liBest = liDistance;
                lONearest = lOCreature;
            }
        }
        if (lONearest.Object == null) return;
        int liDx = lONearest.BodyTile.X - lOFeet.Tile.X;
        int liDy = lONearest.BodyTile.Y - lOFeet.Tile.Y;
        string lsWhere = fDirection(liDx, liDy);
        lOInteraction.AddMessage(UWText.ObjectName(mOUi.mOUWData, lONearest.Object.ID, false, true) + (lsWhere.Length > 0 ? " " + lsWhere : string.Empty));
    }

    // The compass word of the eight around (north is +y), or none under the player.
    private string fDirection(int piDx, int piDy)
    {
        if (piDx == 0 && piDy == 0) return string.Empty;
        double ldAngle = System.Math.Atan2(piDx, piDy) * 180.0 / System.Math.PI;
        int liEighth = ((int)System.Math.Round(ldAngle / 45.0) + 8) % 8;
        return UWText.Block(mOUi.mOUWData, UWShrineRules.GeneralBlock, UWShrineRules.FirstDirectionWord + liEighth, string.Empty).Trim();
    }

    // ---- pictures ----------------------------------------------------------------------------

    private Texture2D fPicture(UWTexture.TextureTypes peType, int piIndex)
    {
        int liKey = ((int)peType << 16) | piIndex;
        if (!mOPictures.TryGetValue(liKey, out Texture2D lOTexture))
        {
            lOTexture = UWScreenUi.BuildTexture(mOUi.mOUWData.Textures, peType, piIndex, mOUi.TextureFilterMode, true);
            mOPictures[liKey] = lOTexture;
        }
        return lOTexture;
    }

    private void fEnsureBuilt()
    {
        if (mOShelfImages != null) return;
        mOShelfImages = new RawImage[UWRuneShelfModel.Capacity];
        for (int i = 0; i < mOShelfImages.Length; i++) mOShelfImages[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Shelf" + i, 0, 0);
        mOSpellImages = new RawImage[UWPlayerVitals.MaxActiveSpells];
        for (int i = 0; i < mOSpellImages.Length; i++) mOSpellImages[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "ActiveSpell" + i, 0, 0);
        mORuneImages = new RawImage[RuneCount];
        for (int i = 0; i < mORuneImages.Length; i++)
        {
            mORuneImages[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Rune" + i, 0, 0);
            mORuneImages[i].enabled = false;
        }
    }
}
