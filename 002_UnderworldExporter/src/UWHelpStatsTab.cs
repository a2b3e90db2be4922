/*
 * Writes the player's stats page for either game world as rows in a help flow. OnFlow stores the
 * flow in a field for its helpers. It then reads the live vitals, the data import and the
 * inventory, binds a reused character sheet, and writes the identity, six attributes, carry
 * capacity and twenty skills. A click on the fold toggles a flag kept between passes, and only
 * while that flag is set do the hidden vitals, experience, load and worn magic follow. Worn magic
 * fills a reused status object from the equipped items and turns its totals and bit masks into
 * rows of spell names.
 */
using System.Collections.Generic;
using UWDataImport.UWData;
using UnityEngine;
using Mathf = UnityEngine.Mathf;


/// <summary>
/// The stats tab: identity, attributes and skills. Behind a fold sit the hidden vitals (food,
/// fatigue, poison, hallucination, the skill-point pool, experience, load), followed by worn magic.
/// Backed by the character sheet, the inventory, and the worn-armour readout.
/// </summary>
public sealed class UWHelpStatsTab : UWHelpTab
{
    public override UWDataImport.UWData.UWHelpTabId Id
    {
        get { return UWDataImport.UWData.UWHelpTabId.Stats; }
    }

    public override string TitleId
    {
        get { return "help.tab.stats"; }
    }


    /// <summary>Whether the hidden vitals ride along at the bottom of the sheet, behind the fold.</summary>
    private bool mbShowHiddenStats;

    /// <summary>The flow being written this pass.</summary>
    private IUWHelpFlow mOFlow;

    /// <summary>The second world's player file the cached player data was built from.</summary>
    private UWPlayerFile mOSecondFile;

    /// <summary>The player data built from the second world's player file.</summary>
    private UWPlayerData mOSecondPlayer;

    /// <summary>Spell-name classes used by the worn-magic readout.</summary>
    private const int LightClass = 0;
    private const int MotionClass = 1;
    private const int ResistanceClass = 2;
    private const int BonusClass = 3;

    protected override void OnFlow(IUWHelpFlow pOFlow)
    {
        // Every helper writes through this field, so it must be set before any of them runs.
        mOFlow = pOFlow;

        bool lbSecondGameWorld = UWGameRun.IsSecondGameWorld;
        UWPlayerVitals lOVitals = fVitals();

        UWDataImport.DataImport lOData = fData();

        // Without live vitals or a loaded level there is nothing to read, so the page shows only
        // its title and a note.
        if (lOVitals == null || lOData == null)
        {
            mOFlow.Line(UWText.T("help.stats.title"), UWHelpLookEnum.Heading);
            mOFlow.Line(UWText.T("help.stats.no_character"), UWHelpLookEnum.Dim);
            return;
        }

        // This must run before the condition line below, because in the second world it refreshes
        // mOSecondFile, which that line reads.
        UWPlayerData lOPlayerData = fPlayer(lOData);

        UWCharacterSheet lOSheet = mOSheet.Bind(lOData.Strings, lOPlayerData, lOVitals, lOData.GameData.Profile.Game);

        mOFlow.Line(lOSheet.Name, UWHelpLookEnum.Heading);
        mOFlow.Line(lOSheet.LevelWithClass, UWHelpLookEnum.Text);

        // The first world derives the condition from hunger and fatigue, while the second reads it
        // from the player file cached by fPlayer; an empty result writes no line.
        string lCondition = lbSecondGameWorld
            ? UWStatusReportUw2.ConditionLine(lOData, mOSecondFile)
            : UWStatusReport.GetConditionLine(lOData, lOVitals.Hunger, lOVitals.Fatigue);

        if (!string.IsNullOrEmpty(lCondition))
        {
            mOFlow.Line(lCondition.Trim(), UWHelpLookEnum.Dim);
        }

        mOFlow.Space(10f);
        mOFlow.Line(UWText.T("help.stats.attributes"), UWHelpLookEnum.SubHeading);

        // Six attribute rows, indices 0 to 5, labelled by the sheet's static labels.
        for (int liIndex = 0; liIndex < 6; liIndex++)
        {
            fStatRow(UWCharacterSheet.ValueLabel(liIndex), lOSheet.Value(liIndex));
        }


        int liCarriedTenths = -1; // Stays -1 while there is no inventory.

        UWInventoryModel lOInventory = fInventory();

        if (lOInventory != null)
        {
            // The weight is counted in tenths of a stone against the shared object properties, and
            // the same count feeds the load row behind the fold.
            liCarriedTenths = lOInventory.GetCarriedTenthStones(lOData.CommonObjectProperties);

            fStatRow(UWText.T("help.stats.can_carry"), UWText.F("help.stats.stones", UWInventoryWeight.RemainingStones(lOPlayerData, liCarriedTenths)));
        }


        mOFlow.Space(10f);
        mOFlow.Line(UWText.T("help.stats.skills"), UWHelpLookEnum.SubHeading);

        // The second world lists the skill-point pool with the skills, and the first keeps it with
        // the hidden vitals further down.
        if (lbSecondGameWorld)
        {
            fSkillPointRows(lOVitals);
        }

        // Twenty skill rows, indices 0 to 19, each named and valued by the sheet.
        for (int liIndex = 0; liIndex < 20; liIndex++)
        {
            string lsName;
            string lsValue;
            lOSheet.TryGetSkill(liIndex, out lsName, out lsValue);

            fStatRow(lsName, lsValue);
        }

        mOFlow.Space(16f);
        // Fold draws the toggle and reports a click, and its label names the action the click will
        // take; the flag lives on the tab, so the choice survives between passes.
        if (mOFlow.Fold(mbShowHiddenStats ? UWText.T("help.stats.hide_hidden") : UWText.T("help.stats.show_hidden")))
        {
            mbShowHiddenStats = !mbShowHiddenStats;
        }

        if (!mbShowHiddenStats)
        {
            return;
        }

        mOFlow.Space(10f);
        mOFlow.Line(UWText.T("help.stats.hidden_intro"), UWHelpLookEnum.Dim);

        mOFlow.Space(4f);
        // 0xFF is joined into the string as 255, on the same scale as the fatigue row.
        fStatRow(UWText.T("help.stats.food"), lOVitals.Hunger + " / " + 0xFF);
        mOFlow.Line(UWText.T("help.stats.food_note"), UWHelpLookEnum.Dim);

        fStatRow(UWText.T("help.stats.fatigue"), lOVitals.Fatigue + " / 255");
        mOFlow.Line(UWText.T("help.stats.fatigue_note"), UWHelpLookEnum.Dim);

        fStatRow(UWText.T("help.stats.poison"), lOVitals.Poison + " / 15");
        // The concatenation gives, for example, "2 / 3" followed by the renderer's effect suffix,
        // or nothing after the 3 when no render host is found.
        fStatRow(UWText.T("help.stats.hallucination"), lOVitals.Hallucination + " / " + 3 + fHallucinationEffectText());
        mOFlow.Line(UWText.T("help.stats.hallucination_note"), UWHelpLookEnum.Dim);

        if (!lbSecondGameWorld)
        {
            fSkillPointRows(lOVitals);
        }

        fStatRow(UWText.T("help.stats.experience"), fTenths(lOVitals.Experience));
        int liNextLevelExperience = UWExperience.GetNextLevelExperience(lOVitals.Level);
        // A negative value means there is no next level. In the second world, experience past the
        // award cap shows the cap in whole points instead of a target. Otherwise the row gives the
        // target in whole points and the remainder in tenths: a target of 3000 with 2725 earned
        // shows 300 and "27.5", and the Max turns an overshoot into "0.0".
        if (lbSecondGameWorld && liNextLevelExperience >= 0 && lOVitals.Experience > UWRules.Current.Experience.AwardCap)
        {
            fStatRow(UWText.T("help.stats.next_level"), UWText.F("help.stats.next_level_capped", (UWRules.Current.Experience.AwardCap / 10)));
        }
        else if (liNextLevelExperience < 0)
        {
            fStatRow(UWText.T("help.stats.next_level"), UWText.T("help.stats.next_level_none"));
        }
        else
        {
            fStatRow(UWText.T("help.stats.next_level_at"), UWText.F("help.stats.next_level_value", (liNextLevelExperience / 10), fTenths(Mathf.Max(0, liNextLevelExperience - lOVitals.Experience))));
        }

        // This row needs both a counted inventory and player data; both figures are tenths, so
        // 1234 and 1500 read "123.4" and "150.0".
        if (liCarriedTenths >= 0 && lOPlayerData != null)
        {
            fStatRow(UWText.T("help.stats.load"), UWText.F("help.stats.load_value", fTenths(liCarriedTenths), fTenths(lOPlayerData.MaxWeight)));
        }

        // Worn magic comes last and writes its own heading, even when there is no inventory.
        fDrawWornMagic(lOData, lOInventory, lbSecondGameWorld);
    }

    /// <summary>The skill-point count and its accrual note.</summary>
    private void fSkillPointRows(UWPlayerVitals pOVitals)
    {
        fStatRow(UWText.T("help.stats.skill_points"), pOVitals.SkillPoints.ToString());
        // The note key depends on the world, and the rate is divided by ten with integer division,
        // so 1500 becomes 150.
        mOFlow.Line(UWText.F(UWGameRun.IsSecondGameWorld ? "help.stats.skill_points_note_uw2" : "help.stats.skill_points_note", UWRules.Current.Experience.PerSkillPoint / 10), UWHelpLookEnum.Dim);
    }

    /// <summary>The player's vitals - the live game's, in either game.</summary>
    private static UWPlayerVitals fVitals()
    {
        return UWPlayerAvatar.CurrentVitals;
    }

    /// <summary>The player's inventory - the live game's, in either game - or null while not playing.</summary>
    private static UWInventoryModel fInventory()
    {
        // The second world keeps its inventory on the game screen and the first on the game UI's
        // inventory panel; if either is missing, null comes back, which callers treat as no
        // inventory.
        if (UWGameRun.IsSecondGameWorld)
        {
            if (UWGameScreenUw2.Current == null)
            {
                return null;
            }

            return UWGameScreenUw2.Current.Inventory;
        }

        UWGameUI lOGameUi = UWScene.GameUi;
        if (lOGameUi == null || lOGameUi.mOInventory == null)
        {
            return null;
        }

        return lOGameUi.mOInventory.Model;
    }

    /// <summary>The player data the sheet reads: the initial player in the first world, the session's player file in the second.</summary>
    private UWPlayerData fPlayer(UWDataImport.DataImport pOData)
    {
        // The first world uses the import's initial player record.
        if (!UWGameRun.IsSecondGameWorld)
        {
            return pOData.InitialPlayer;
        }


        // With no session, the file is null.
        UWPlayerFile lOFile = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;

        // Comparing as object tests reference identity, so the player data is rebuilt only when
        // the session hands over a different file instance, not on every pass. While no file has
        // appeared since the tab was created, the cache stays null and null is returned.
        if ((object)lOFile != (object)mOSecondFile)
        {
            mOSecondFile = lOFile;
            mOSecondPlayer = UWPlayerData.FromSecondGame(lOFile);
        }

        return mOSecondPlayer;
    }

    /// <summary>Worn magic: each permanently enchanted worn item by slot, then what they add up to.</summary>
    private void fDrawWornMagic(UWDataImport.DataImport pOData, UWInventoryModel pOInventory, bool pbSecondGame)
    {
        mOFlow.Space(10f);
        mOFlow.Line(UWText.T("help.stats.worn_magic"), UWHelpLookEnum.SubHeading);

        // Without an inventory there is nothing equipped to read, so a note takes the place of the
        // section.
        if (pOInventory == null)
        {
            mOFlow.Line(UWText.T("help.stats.no_inventory"), UWHelpLookEnum.Dim);
            return;
        }

        // Handedness decides which hand slot counts as the weapon hand and which as the shield
        // hand.
        bool lbLeftHanded = pOInventory.IsLeftHanded;
        UWArmorItemMap.BodySlot leWeaponSlot = UWArmourProtection.GetWeaponSlot(lbLeftHanded);
        UWArmorItemMap.BodySlot leShieldSlot = UWArmourProtection.GetShieldSlot(lbLeftHanded);
        bool lbAnyEnchanted = false;

        foreach (UWArmorItemMap.BodySlot leSlot in msWornMagicSlots)
        {
            UWObject lOItem = pOInventory.GetEquipped(leSlot);
            if (lOItem == null)
            {
                continue;
            }

            List<UWObject> lOContainer = null;
            UWEnchantment.Result lOEnchantment = UWEnchantment.Get(lOItem, lOContainer, pOData.Strings);
            // Only items with an enchantment and negative charges are listed; any charge count of
            // zero or more is skipped.
            if (!lOEnchantment.HasEnchantment || lOEnchantment.Charges >= 0)
            {
                continue;
            }

            string lsEffect = lOEnchantment.IsCursed ? UWText.T("help.stats.curse") : lOEnchantment.Name;
            // A weapon-hand enchantment is marked as working when striking, and one in the shield
            // hand is marked as not in effect unless the item's ID passes IsWornInShieldHand.
            if (leSlot == leWeaponSlot)
            {
                lsEffect = UWText.F("help.stats.when_striking", lsEffect);
            }
            else if (leSlot == leShieldSlot && !UWPlayerCritterRow.IsWornInShieldHand((int)lOItem.ID))
            {
                lsEffect = UWText.F("help.stats.not_in_effect", lsEffect);
            }

            fStatRow(fSlotName(leSlot, leWeaponSlot, leShieldSlot), lsEffect);
            lbAnyEnchanted = true;
        }

        // Totals are computed and shown only when at least one item was listed.
        if (!lbAnyEnchanted)
        {
            mOFlow.Line(UWText.T("help.stats.nothing_enchanted"), UWHelpLookEnum.Dim);
            return;
        }

        IReadOnlyList<UWActiveSpellEffect> lOActiveEffects = null;
        // No active spell effects are passed, so the totals cover worn items only; Compute fills
        // the reused status object that every row below reads.
        UWArmourProtection.Compute(pOInventory, pOData, lOActiveEffects, mOWornStatus);

        mOFlow.Space(6f);
        mOFlow.Line(UWText.T("help.stats.together"), UWHelpLookEnum.Dim);

        int[] laiProtection = mOWornStatus.Protection;
        // The four protection values are summed only to decide whether the row appears, and the
        // format receives index 3 first, then 0, 1 and 2.
        if (laiProtection[0] + laiProtection[1] + laiProtection[2] + laiProtection[3] > 0)
        {
            fStatRow(UWText.T("help.stats.protection"), UWText.F("help.stats.protection_value", laiProtection[3], laiProtection[0], laiProtection[1], laiProtection[2]));
        }

        if (mOWornStatus.DamageResistance > 0)
        {
            // Resistance and brightness are used directly as the minor within their spell class.
            fStatRow(UWText.T("help.stats.resistance"), fSpellName(pOData, ResistanceClass, mOWornStatus.DamageResistance));
        }

        if (mOWornStatus.Brightness > 0)
        {
            fStatRow(UWText.T("help.stats.light"), fSpellName(pOData, LightClass, mOWornStatus.Brightness));
        }

        // Each bit row maps a range of minors to the bit that marks it. Movement and stealth use
        // one bit per minor from the lowest, so minor 3 tests 1 << 2 = 4. Immunity takes its bits
        // from msProofBitOfMinor, so minor 6 tests 0x08. Regeneration, under major 11, asks
        // UWWornRegeneration for the bits of minors 14 and 15.
        fBitRow(pOData, UWText.T("help.stats.movement"), MotionClass, 1, 5, mOWornStatus.MotionAbilities, piMinor => 1 << (piMinor - 1));
        fBitRow(pOData, UWText.T("help.stats.stealth"), BonusClass, 2, 4, mOWornStatus.StealthBonus, piMinor => 1 << (piMinor - 1));
        fBitRow(pOData, UWText.T("help.stats.immunity"), BonusClass, 5, 9, mOWornStatus.DamageTypeProof, piMinor => msProofBitOfMinor[piMinor - 5]);
        fBitRow(pOData, UWText.T("help.stats.regeneration"), 11, 14, 15, mOWornStatus.RegenerationBits, piMinor => UWWornRegeneration.GetBits(11, piMinor));

        if (mOWornStatus.CurseDice > 0)
        {
            fStatRow(UWText.T("help.stats.curse"), UWText.F("help.stats.curse_value", mOWornStatus.CurseDice));
        }

        if (mOWornStatus.HasMazeNavigation)
        {
            fStatRow(UWText.T("help.stats.maze"), UWText.T("help.stats.maze_value"));
        }

        // Shown only in the first world.
        if (mOWornStatus.HasDragonSkinBoots && !pbSecondGame)
        {
            fStatRow(UWText.T("help.stats.dragon_boots"), UWText.T("help.stats.dragon_boots_value"));
        }
    }

    /// <summary>One row listing the spell names of every minor whose bit is set; nothing when none is.</summary>
    private void fBitRow(UWDataImport.DataImport pOData, string psLabel, int piMajor, int piFirstMinor, int piLastMinor, int piBits, System.Func<int, int> pFBitOf)
    {
        // Names follow minor order, lowest first.
        List<string> lONames = new List<string>();
        for (int liMinor = piFirstMinor; liMinor <= piLastMinor; liMinor++)
        {
            if ((piBits & pFBitOf(liMinor)) != 0)
            {
                lONames.Add(fSpellName(pOData, piMajor, liMinor));
            }
        }

        // A range with no set bits writes nothing.
        if (lONames.Count > 0)
        {
            fStatRow(psLabel, string.Join(", ", lONames));
        }
    }

    /// <summary>The spell name for a class and minor, from the spell-name strings block; "?" when missing.</summary>
    private static string fSpellName(UWDataImport.DataImport pOData, int piMajor, int piMinor)
    {
        try
        {
            // The index packs the class into the bits above the low four, puts the minor in the
            // low four, and adds one: class 1 with minor 3 gives (16 | 3) + 1 = 20.
            return pOData.Strings.Blocks[6].Strings[((piMajor << 4) | piMinor) + 1].Trim();
        }
        catch
        {
            return "?";
        }
    }

    /// <summary>The label of a worn slot; the hands are named by what they hold.</summary>
    private static string fSlotName(UWArmorItemMap.BodySlot peSlot, UWArmorItemMap.BodySlot peWeaponSlot, UWArmorItemMap.BodySlot peShieldSlot)
    {
        // The role checks come first, so a hand slot holding the weapon or shield role is named by
        // that role rather than as left or right.
        if (peSlot == peWeaponSlot)
        {
            return UWText.T("help.stats.slot.weapon_hand");
        }

        if (peSlot == peShieldSlot)
        {
            return UWText.T("help.stats.slot.shield_hand");
        }

        switch (peSlot)
        {
            case UWArmorItemMap.BodySlot.LeftRing: return UWText.T("help.stats.slot.left_ring");
            case UWArmorItemMap.BodySlot.RightRing: return UWText.T("help.stats.slot.right_ring");
            case UWArmorItemMap.BodySlot.Helm: return UWText.T("help.stats.slot.helmet");
            case UWArmorItemMap.BodySlot.Robe: return UWText.T("help.stats.slot.chest");
            case UWArmorItemMap.BodySlot.Gloves: return UWText.T("help.stats.slot.gloves");
            case UWArmorItemMap.BodySlot.Legs: return UWText.T("help.stats.slot.legs");
            case UWArmorItemMap.BodySlot.Boots: return UWText.T("help.stats.slot.boots");
            // Slots without a text key fall back to the enum name.
            default: return peSlot.ToString();
        }
    }

    /// <summary>The hallucination effect the renderer is showing, as a suffix; empty when there is none.</summary>
    private static string fHallucinationEffectText()
    {
        UWLevelLoader lOLevel = UWScene.LevelLoader;
        // The effect is read from the render host on the level loader's object, and with no loader
        // or no host there is no suffix.
        UWRenderPathHost lOHost = lOLevel != null ? lOLevel.GetComponent<UWRenderPathHost>() : null;
        if (lOHost == null)
        {
            return string.Empty;
        }

        // Effects 0, 1 and 2 map to text keys, with the palette effect also naming its palette;
        // any other value adds nothing.
        switch (lOHost.HallucinationEffect)
        {
            case 0: return ", " + UWText.T("help.stats.hallucination.scrambled");
            case 1: return ", " + UWText.F("help.stats.hallucination.palette", lOHost.HallucinationPalette);
            case 2: return ", " + UWText.T("help.stats.hallucination.light_table");
            default: return string.Empty;
        }
    }

    private void fStatRow(string psLabel, string psValue)
    {
        // Every row goes through the flow stored for this pass.
        mOFlow.StatRow(psLabel, psValue);
    }

    /// <summary>
    /// One decimal of a tenths count: 272 -> "27.2".
    /// </summary>
    private static string fTenths(int piTenths)
    {
        // Integer division gives the whole part and the remainder gives the single decimal digit.
        return (piTenths / 10).ToString() + "." + Mathf.Abs(piTenths % 10);
    }

    /// <summary>The character sheet, bound to the current data on every pass.</summary>
    private readonly UWCharacterSheet mOSheet = new UWCharacterSheet(UWCharacterSheet.SpellingEnum.Readable, 0);


    /// <summary>The worn-magic totals, reused by every readout.</summary>
    private readonly UWArmourProtection.Status mOWornStatus = new UWArmourProtection.Status();


    /// <summary>The worn slots, in order: helm, robe, gloves, legs, boots, two rings, both hands.</summary>
    private static readonly UWArmorItemMap.BodySlot[] msWornMagicSlots = new UWArmorItemMap.BodySlot[]
    {
        UWArmorItemMap.BodySlot.Helm,
        UWArmorItemMap.BodySlot.Robe,
        UWArmorItemMap.BodySlot.Gloves,
        UWArmorItemMap.BodySlot.Legs,
        UWArmorItemMap.BodySlot.Boots,
        UWArmorItemMap.BodySlot.LeftRing,
        UWArmorItemMap.BodySlot.RightRing,
        UWArmorItemMap.BodySlot.LeftHand,
        UWArmorItemMap.BodySlot.RightHand,
    };


    /// <summary>The damage-type-proof bit of each bonus minor 5..9.</summary>
    private static readonly int[] msProofBitOfMinor = new int[] { 0x40, 0x08, 0x10, 0x01, 0x02 };
}
