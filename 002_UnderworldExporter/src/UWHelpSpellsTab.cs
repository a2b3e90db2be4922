using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The help's Spells page: the game's spells by circle, each with its runes (grey while not in the
/// bag), its name and what it does; a click lays its runes on the shelf. The spells the manual does
/// not name stay behind a fold.
/// </summary>
public sealed class UWHelpSpellsTab : UWHelpTab
{
    private const int RunePicture = 232;
    private bool mbShowMore;
    private readonly Dictionary<int, Texture2D> mOBright = new Dictionary<int, Texture2D>();
    private readonly Dictionary<int, Texture2D> mOGrey = new Dictionary<int, Texture2D>();
    private UWDataImport.DataImport mOPicturesOf;

    public override UWHelpTabId Id => UWHelpTabId.Spells;
    public override string TitleId => "help.tab.spells";

    protected override void OnFlow(IUWHelpFlow pOFlow)
    {
        pOFlow.Line(UWText.T("help.spells.title"), UWHelpLookEnum.Heading);
        pOFlow.Line(UWText.T("help.spells.intro"), UWHelpLookEnum.Dim);
        UWDataImport.DataImport lOData = fData() ?? UWModernUi.Data;
        IUWModernMagic lOMagic = UWModernUi.Session != null ? UWModernUi.Session.Magic : null;
        if (lOData == null)
        {
            return;
        }
        IReadOnlyList<UWRunicMagic.Spell> lOSpells = UWGameSession.Current != null && UWGameSession.Current.Game != null
            ? UWGameSession.Current.Game.Magic.Spells : UWRunicMagic.FirstGameSpells;
        fDrawSpells(pOFlow, lOData, lOMagic, lOSpells, true);
        pOFlow.Space(10f);
        if (pOFlow.Fold(mbShowMore ? UWText.T("help.spells.hide_more") : UWText.T("help.spells.show_more")))
        {
            mbShowMore = !mbShowMore;
        }
        if (mbShowMore)
        {
            fDrawSpells(pOFlow, lOData, lOMagic, lOSpells, false);
        }
    }

    // The spells the manual names (a note of their own), or the others, circle by circle.
    private void fDrawSpells(IUWHelpFlow pOFlow, UWDataImport.DataImport pOData, IUWModernMagic pOMagic,
        IReadOnlyList<UWRunicMagic.Spell> pOSpells, bool pbNamed)
    {
        IReadOnlyList<int> lOShelf = pOMagic != null ? pOMagic.Shelf : null;
        int liCircle = 0;
        foreach (UWRunicMagic.Spell lOSpell in pOSpells)
        {
            if (lOSpell.Index < 0 || UWText.HasText(NoteId(lOSpell)) != pbNamed)
            {
                continue;
            }
            int liSpellCircle = lOSpell.Index / 6 + 1;
            if (liSpellCircle != liCircle)
            {
                liCircle = liSpellCircle;
                pOFlow.Space(6f);
                pOFlow.Line(UWText.F("help.spells.circle", liCircle, liCircle * UWRunicMagic.ManaPerCircle), UWHelpLookEnum.SubHeading);
            }
            List<int> lORunes = Runes(lOSpell.Sequence);
            List<Texture2D> lOIcons = new List<Texture2D>();
            foreach (int liRune in lORunes)
            {
                lOIcons.Add(fRune(pOData, liRune, pOMagic == null || pOMagic.HasRune(liRune)));
            }
            string lsText = "<b>" + fName(pOData, lOSpell) + "</b>";
            if (pbNamed) lsText += "  " + UWText.T(NoteId(lOSpell));
            if (lOShelf != null && fSame(lOShelf, lORunes)) lsText += "  " + UWText.T("help.spells.in_hollow");
            if (pOFlow.RuneRow(lOIcons, lsText, pOMagic != null) && pOMagic != null)
            {
                pOMagic.PutOnShelf(lORunes);
            }
        }
    }

    /// <summary>The text id of a spell's note.</summary>
    public static string NoteId(UWRunicMagic.Spell pOSpell)
    {
        return "help.spells.note." + pOSpell.Index;
    }

    /// <summary>The runes a sequence packs, first to last, empty places left out.</summary>
    public static List<int> Runes(int piSequence)
    {
        List<int> lORunes = new List<int>();
        foreach (int liRune in new[] { (piSequence >> 10) & 31, (piSequence >> 5) & 31, piSequence & 31 })
        {
            if (liRune < UWRunicMagic.RuneCount) lORunes.Add(liRune);
        }
        return lORunes;
    }

    private static bool fSame(IReadOnlyList<int> pOShelf, List<int> pORunes)
    {
        if (pOShelf.Count != pORunes.Count) return false;
        for (int i = 0; i < pORunes.Count; i++)
        {
            if (pOShelf[i] != pORunes[i]) return false;
        }
        return true;
    }

    private static string fName(UWDataImport.DataImport pOData, UWRunicMagic.Spell pOSpell)
    {
        try
        {
            // The spell names' block is read by the classes, as the stats page reads it.
            string lsName = pOData.Strings.Blocks[6].Strings[((pOSpell.MajorClass << 4) | pOSpell.MinorClass) + 1].Trim();
            if (lsName.Length > 0) return UWText.Capitalised(lsName);
        }
        catch
        {
            // A missing block or entry leaves "?" below.
        }
        return "?";
    }

    // A rune's picture, greyed while it is not in the bag; kept for the game's data.
    private Texture2D fRune(UWDataImport.DataImport pOData, int piRune, bool pbOwned)
    {
        if (mOPicturesOf != pOData)
        {
            mOPicturesOf = pOData;
            foreach (Texture2D lOGrey in mOGrey.Values) if (lOGrey != null) Object.Destroy(lOGrey);
            mOBright.Clear();
            mOGrey.Clear();
        }
        if (!mOBright.TryGetValue(piRune, out Texture2D lOBright))
        {
            UWTexture lOPicture = pOData.Textures != null ? pOData.Textures.Find(UWTexture.TextureTypes.OBJECTS, RunePicture + piRune) : null;
            lOBright = lOPicture != null ? UWIconCache.Texture(lOPicture, FilterMode.Point) : null;
            mOBright[piRune] = lOBright;
        }
        if (pbOwned || lOBright == null)
        {
            return lOBright;
        }
        if (!mOGrey.TryGetValue(piRune, out Texture2D lOGreyed))
        {
            Color32[] lOPixels = lOBright.GetPixels32();
            for (int i = 0; i < lOPixels.Length; i++)
            {
                byte lyGrey = (byte)((lOPixels[i].r * 30 + lOPixels[i].g * 59 + lOPixels[i].b * 11) / 100);
                lOPixels[i] = new Color32(lyGrey, lyGrey, lyGrey, (byte)(lOPixels[i].a / 2));
            }
            lOGreyed = UWTextureFactory.FromColours(lOPixels, lOBright.width, lOBright.height, FilterMode.Point, TextureWrapMode.Clamp, "Help rune grey " + piRune);
            mOGrey[piRune] = lOGreyed;
        }
        return lOGreyed;
    }
}
