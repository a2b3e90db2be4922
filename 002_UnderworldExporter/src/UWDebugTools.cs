using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The debug panel's Tools page: a jump to a level and tile, and the game's spells found by name
/// and cast at once. Shift+F7 puts the keyboard in the jump's level field and Shift+F10 in the
/// spell search; while one of its fields has the keyboard the game's keys wait.
/// </summary>
public sealed class UWDebugTools
{
    private const string LevelField = "DebugJumpLevel";
    private const string XField = "DebugJumpX";
    private const string YField = "DebugJumpY";
    private const string SearchField = "DebugSpellSearch";
    private const float Row = 26f;
    private const float Gap = 6f;

    private static UWKitRows msOTypingIn;

    private readonly Keys mOKeys;
    private string msLevel = "1";
    private string msX = "32";
    private string msY = "32";
    private string msSearch = string.Empty;
    private string msFocus;
    private string msResult = string.Empty;
    private Vector2 mOScroll;

    public UWDebugTools()
    {
        mOKeys = new Keys(this);
    }

    /// <summary>A field of the tools has the keyboard.</summary>
    public static bool IsTyping
    {
        get
        {
            return msOTypingIn != null && (msOTypingIn.FieldHasKeys(LevelField) || msOTypingIn.FieldHasKeys(XField)
                || msOTypingIn.FieldHasKeys(YField) || msOTypingIn.FieldHasKeys(SearchField));
        }
    }

    /// <summary>Draws the page into the area, and reads its keys.</summary>
    public void DrawTab(UWKitRows pOKit, Rect pOArea)
    {
        msOTypingIn = pOKit;
        UWHotkeys.Route(UWHotkeySite.DebugTools, mOKeys);
        if (msFocus != null)
        {
            pOKit.FocusField(msFocus, msFocus == SearchField ? msSearch : msLevel);
            msFocus = null;
        }
        float lfY = pOArea.y;
        float lfField = 56f;
        pOKit.Label(new Rect(pOArea.x, lfY, 120f, Row), "Jump to level");
        msLevel = pOKit.TextField(new Rect(pOArea.x + 124f, lfY, lfField, Row), LevelField, msLevel, 2);
        pOKit.Label(new Rect(pOArea.x + 124f + lfField + Gap, lfY, 30f, Row), "x");
        msX = pOKit.TextField(new Rect(pOArea.x + 160f + lfField + Gap, lfY, lfField, Row), XField, msX, 2);
        pOKit.Label(new Rect(pOArea.x + 160f + 2f * (lfField + Gap), lfY, 30f, Row), "y");
        msY = pOKit.TextField(new Rect(pOArea.x + 196f + 2f * (lfField + Gap), lfY, lfField, Row), YField, msY, 2);
        bool lbGo = pOKit.Action(new Rect(pOArea.x + 196f + 3f * (lfField + Gap), lfY, 60f, Row), "Go")
            || pOKit.EnterIn(LevelField) || pOKit.EnterIn(XField) || pOKit.EnterIn(YField);
        if (lbGo)
        {
            msResult = Jump(msLevel, msX, msY);
        }
        lfY += Row + Gap;
        pOKit.Info(new Rect(pOArea.x, lfY, pOArea.width, Row), msResult, UWRowInfoEnum.Dim);
        lfY += Row + Gap;

        pOKit.Label(new Rect(pOArea.x, lfY, 120f, Row), "Spells");
        msSearch = pOKit.TextField(new Rect(pOArea.x + 124f, lfY, pOArea.width - 124f, Row), SearchField, msSearch, 24);
        lfY += Row + Gap;
        List<KeyValuePair<string, UWRunicMagic.Spell>> lOFound = FindSpells(UWModernUi.Data, msSearch);
        Rect lOView = new Rect(pOArea.x, lfY, pOArea.width, Mathf.Max(Row, pOArea.yMax - lfY));
        mOScroll = pOKit.BeginScroll(lOView, mOScroll, new Rect(0f, 0f, pOArea.width - 16f, lOFound.Count * Row));
        for (int i = 0; i < lOFound.Count; i++)
        {
            if (pOKit.Item(new Rect(0f, i * Row, pOArea.width - 16f, Row), lOFound[i].Key))
            {
                msResult = Cast(lOFound[i].Value);
            }
        }
        pOKit.EndScroll();
    }

    /// <summary>Moves the player to a level (counted from 1) and tile; the line to show after.</summary>
    public static string Jump(string psLevel, string psX, string psY)
    {
        if (!int.TryParse(psLevel, out int liLevel) || !int.TryParse(psX, out int liX) || !int.TryParse(psY, out int liY)
            || liLevel < 1 || liX < 0 || liX > 63 || liY < 0 || liY > 63)
        {
            return "Level 1 and up, tiles 0 to 63.";
        }
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        if (lOLoader == null)
        {
            return "No level is loaded.";
        }
        lOLoader.TeleportTo(liLevel - 1, liX, liY);
        return "Jumped to level " + liLevel + ", tile " + liX + ", " + liY + ".";
    }

    /// <summary>The first game's spells whose names hold the text, in circle order.</summary>
    public static List<KeyValuePair<string, UWRunicMagic.Spell>> FindSpells(UWDataImport.DataImport pOData, string psText)
    {
        List<KeyValuePair<string, UWRunicMagic.Spell>> lOFound = new List<KeyValuePair<string, UWRunicMagic.Spell>>();
        string lsText = (psText ?? string.Empty).Trim();
        foreach (UWRunicMagic.Spell lOSpell in UWRunicMagic.FirstGameSpells)
        {
            string lsName = fSpellName(pOData, lOSpell);
            if (lsText.Length == 0 || lsName.IndexOf(lsText, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                lOFound.Add(new KeyValuePair<string, UWRunicMagic.Spell>(lsName, lOSpell));
            }
        }
        return lOFound;
    }

    private static string Cast(UWRunicMagic.Spell pOSpell)
    {
        Interaction lOInteraction = UWScene.Interaction;
        UWGameUI lOUi = lOInteraction != null ? lOInteraction.GetComponent<UWGameUI>() : null;
        if (lOUi == null || lOUi.Runes == null)
        {
            return "No game to cast in.";
        }
        return lOUi.Runes.CastSpellByClass(pOSpell.MajorClass, pOSpell.MinorClass) ? "Cast." : "The spell did not take.";
    }

    // The spell names' string block names a spell by its classes; the place in the list stands in.
    private static string fSpellName(UWDataImport.DataImport pOData, UWRunicMagic.Spell pOSpell)
    {
        try
        {
            string lsName = pOData.Strings.Blocks[6].Strings[((pOSpell.MajorClass << 4) | pOSpell.MinorClass) + 1].Trim();
            if (lsName.Length > 0) return lsName;
        }
        catch
        {
            // A missing block or entry falls back to the number below.
        }
        return "Spell " + (pOSpell.Index + 1);
    }

    /// <summary>The tools' keys: the jump's and the search's fields.</summary>
    private sealed class Keys : UWHotkeyHost
    {
        private readonly UWDebugTools mOTools;

        public Keys(UWDebugTools pOTools)
        {
            mOTools = pOTools;
        }

        protected override UWControls Controls => UWControlScheme.SharedControls;

        public override bool Gate(UWHotkeyGate peGate, UWHotkeyRow pORow)
        {
            switch (peGate)
            {
                case UWHotkeyGate.OtherTyping: return UWKitRows.IsTyping && !IsTyping;
                case UWHotkeyGate.DebugKeysOff: return !UWUserSettings.DebugKeys;
                default: return false;
            }
        }

        public override bool Run(UWHotkeyHandler peHandler)
        {
            switch (peHandler)
            {
                case UWHotkeyHandler.ToggleDebugJump: mOTools.msFocus = LevelField; return true;
                case UWHotkeyHandler.ToggleDebugSearch: mOTools.msFocus = SearchField; return true;
                default: return false;
            }
        }
    }
}
