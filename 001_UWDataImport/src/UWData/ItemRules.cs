using System;
using System.Collections.Generic;

namespace UWDataImport.UWData;

/// <summary>
/// Builds look and examine text for items, scenery, creatures, keys and bones.
/// </summary>
public static class UWItemDescriptions
{
    // General message that names owner race 0; the others follow, one per race.
    public const int FirstOwnerNameMessage = 371;
    // Low bits that name a creature race. The high bits are owner data too, but
    // never name one - and an empty low group does not mean an empty owner either.
    public const int OwnerRaceMask = 31;
    public const int LastOwnerValue = 27;

    // Every owner bit. An unowned item has none of them.
    private const int OwnerFieldMask = 63;

    // Attitude words in the look block, one per attitude.
    private const int AttitudeWordsIndex = 97;
    private const int VoidCreatureWhoami = 240;

    // Creatures from VoidCreatureWhoami up show no attitude, except this one.
    private const int NoAttitudeExceptWhoami = 255;

    public const int DetailFromLoreCheck = -1;

    // Object class (ID >> 4) of decals. One without a look description says nothing,
    // except the kinds whose low bits are 4-6 or 14-15.
    private const int DecalClass = 22;
    private const int LastTextureDescription = 511;

    // The bridge takes the look of an ordinary tile floor or wall. The flag says it is
    // doing so now; the other half of the test is checked against the tile itself.
    private const int BridgeFloorFlags = 2;
    private const int BridgeId = 356;

    // String block holding look words.
    private const int LookBlock = 5;

    // Keys get no descriptions of their own. Every key uses look message
    // 100 + lock + 1, a sentence saying which lock it opens.
    private const int FirstKeyId = 256;
    private const int LastKeyId = 271;
    private const int KeyLookFirst = 100;

    // Bones name the creature they were. The last id is always spoken of
    // in the plural, as is any stack of more than one.
    private const int FirstBonesId = 194;
    private const int LastBonesId = 198;
    private const int PileOfBonesId = 198;

    // These owners get no bones line at all.
    private const int NoBonesOwner = 40;
    private const int FirstSilentBonesOwner = 60;

    // Bones of this owner are an adventurer's and get their own line.
    private const int AdventurerBonesOwner = 63;
    private const int FirstCreatureId = 64;

    public static string DescribeItem(UWObject pOItem, DataImport pOData, int piLoreSkill,
        List<UWObject> pOObjectList, int piDetail = DetailFromLoreCheck)
    {
        if (pOItem == null || pOData == null)
        {
            return null;
        }

        // An explicit detail of 0 still counts as 1. Only a negative value asks for the lore
        // check.
        int liDetail = piDetail >= 0
            ? Math.Max(1, piDetail)
            : UWLoreCheck.Evaluate(pOItem, piLoreSkill, pOData.CommonObjectProperties);

        // Lore 3 names the actual talisman - and leaves the enchantment line alone.
        string lsTalisman = liDetail == 3 ? UWTalismans.GetName(pOItem.ID, pOData.Strings) : null;
        IUWGrammar loGrammar = UWGrammar.Of(pOData);
        // A named talisman replaces the whole line: no count, condition, enchantment or owner.
        if (!string.IsNullOrEmpty(lsTalisman))
        {
            return loGrammar.LookSentence(loGrammar.LiteralPhrase(lsTalisman));
        }

        int liCount = UWStackRules.CountAtLeastOne(pOItem);
        UWEnchantment.Result loEnchantment = UWEnchantment.Get(pOItem, pOObjectList, pOData.Strings);
        string lsText = loGrammar.ItemPhrase(UWText.RawObjectName(pOData, pOItem.ID, ""), liCount,
            fConditionWords(pOItem, pOData), liDetail == 3 && loEnchantment.IsCursed,
            liDetail == 2 && loEnchantment.HasCarrier);
        lsText += EnchantmentSuffix(loEnchantment, liDetail, loGrammar);
        lsText += DescribeOwner(pOItem, pOData);

        return loGrammar.LookSentence(lsText);
    }

    // The enchantment line an item looks, lore permitting. A cursed item reads as
    // cursed, so its enchantment goes unnamed then.
    public static string EnchantmentSuffix(UWEnchantment.Result pOEnchantment, int piDetail,
        IUWGrammar pIGrammar)
    {
        // Only detail 3 adds anything. A cursed item still passes its charges; only the name is
        // withheld. A null grammar falls back to English.
        return piDetail != 3 ? string.Empty
            : (pIGrammar ?? UWGrammar.English).EnchantmentPart(
                pOEnchantment.IsCursed ? null : pOEnchantment.Name, pOEnchantment.Charges);
    }

    // The subject an examine line describes: name, plural if stacked, magical or
    // cursed, enchantment. No sentence - the look message owns that.
    public static string IdentifyName(UWObject pOItem, DataImport pOData,
        List<UWObject> pOObjectList, bool pbArticle, int piDetail)
    {
        if (pOItem == null || pOData == null)
        {
            return string.Empty;
        }

        // This uses Count, not CountAtLeastOne as DescribeItem does. Missing input gives an empty
        // string here, not null.
        int liCount = UWStackRules.Count(pOItem);
        UWEnchantment.Result loEnchantment = UWEnchantment.Get(
            pOItem, pOObjectList, pOData.Strings);
        IUWGrammar loGrammar = UWGrammar.Of(pOData);

        return loGrammar.IdentifyName(UWText.RawObjectName(pOData, pOItem.ID, null), liCount,
                   piDetail == 2 && loEnchantment.HasCarrier,
                   piDetail == 3 && loEnchantment.IsCursed, pbArticle)
               + EnchantmentSuffix(loEnchantment, piDetail, loGrammar);
    }

    // The owner part of a look line, for items that can have an owner.
    public static string DescribeOwner(UWObject pOItem, DataImport pOData)
    {
        if (pOItem == null || pOData == null || pOData.CommonObjectProperties == null)
        {
            return string.Empty;
        }

        if (!pOData.CommonObjectProperties.TryGet(pOItem.ID, out UWCommonObjectProperties.Entry
                lsObject) || !lsObject.CanHaveOwner)
        {
            return string.Empty;
        }

        // Race is the low five bits, but ownership is judged on all six. Owner 32 has race 0 yet
        // is owned, so it shows message 371; owner 0 shows nothing.
        int liOwner = pOItem.Owner & OwnerRaceMask;
        // The highest nameable race comes from the running game, so a current game session with a
        // game loaded must exist here.
        int liLastOwnerValue = UWGameSession.Current.Game.Objects.LastOwnerRace;
        if ((pOItem.Owner & OwnerFieldMask) == 0 || liOwner > liLastOwnerValue)
        {
            return string.Empty;
        }

        // There is one message per race from 371 up, so race 5 reads message 376.
        string lsOwner = UWText.General(pOData, FirstOwnerNameMessage + liOwner, "");
        return UWGrammar.Of(pOData).OwnerPart(lsOwner);
    }

    // The list an item's enchantment objects are found in: the player's inventory
    // in a savegame, else the level's master list.
    public static List<UWObject> ItemObjectList(DataImport pOData, UWLevel pOLevel)
    {
        // A savegame with a player reads from the inventory. Any other case needs a level, and no
        // level gives null.
        if (pOData != null && pOData.IsSavegame && pOData.InitialPlayer != null)
        {
            return pOData.InitialPlayer.InventoryRecords;
        }

        if (pOLevel == null)
        {
            return null;
        }

        return pOLevel.Masterlist;
    }

    public static bool LookSaysNothing(UWObject pOObject, DataImport pOData)
    {
        // Only decals, IDs 352-367, that lack a look description can be silent. Everything else
        // says something.
        if (pOObject == null || pOObject.ID >> 4 != DecalClass || pOData == null
            || pOData.CommonObjectProperties == null
            || !pOData.CommonObjectProperties.TryGet(pOObject.ID, out UWCommonObjectProperties.Entry loObject)
            || loObject.HasLookDescription)
        {
            return false;
        }

        // The kind is the low four bits. ID 356, the bridge, is kind 4 and so still speaks, and
        // 366 is kind 14.
        int liKind = pOObject.ID & 15;
        if ((liKind >= 4 && liKind <= 6) || liKind >= 14)
        {
            return false;
        }

        return true;
    }

    // The texture description a bridge shows, or -1 if it shows none.
    public static int BridgeTextureDescription(UWObject pOObject)
    {
        // Flags of 2 or more mean the bridge takes a tile's look now.
        if (pOObject == null || pOObject.ID != BridgeId || pOObject.Flags < BridgeFloorFlags
            || pOObject.Texture == null)
        {
            return -1;
        }

        UWTexture.TextureTypes leType = pOObject.Texture.TextureType;
        if (leType != UWTexture.TextureTypes.FLOOR && leType != UWTexture.TextureTypes.WALL)
        {
            return -1;
        }

        // Descriptions count down from 511 by texture index, so index 10 gives description 501.
        return LastTextureDescription - pOObject.Texture.Index;
    }

    public static bool BridgeLooksLikeItsFloor(UWObject pOObject, UWLevel pOLevel)
    {
        if (pOLevel == null || BridgeTextureDescription(pOObject) < 0)
        {
            return false;
        }

        UWTile loTile = pOLevel.GetTile(pOObject.TileX, pOObject.TileY);
        // This matches against the tile's floor texture only, even when the bridge's texture is a
        // wall.
        return loTile != null && loTile.TextureFloor == pOObject.Texture.Index;
    }

    public static string DescribeScenery(string psRaw, string psCondition, UWObject pOItem, DataImport pOData)
    {
        IUWGrammar loGrammar = UWGrammar.Of(pOData);
        return loGrammar.LookSentence(loGrammar.ScenePhrase(psRaw, psCondition) + DescribeOwner(pOItem, pOData));
    }

    public static string DescribeChunk(string psText, DataImport pOData)
    {
        IUWGrammar loGrammar = UWGrammar.Of(pOData);
        return loGrammar.LookSentence(loGrammar.ChunkPhrase(psText));
    }

    // A creature's look: attitude, kind and, for a named creature, its name.
    public static string DescribeCreature(UWNpc pONpc, string psRaw, DataImport pOData)
    {
        if (pONpc == null || pOData == null)
        {
            return null;
        }

        int liWhoami = pONpc.NPCwhoami;
        string lsKind = fNonEmpty(psRaw);
        string lsAttitude = null;
        // The game's nameless-creature string from block 1 is used only when the raw kind is blank
        // and a game is loaded.
        int liKindString = lsKind == null && UWGameSession.Current != null && UWGameSession.Current.Game != null
            ? UWGameSession.Current.Game.Objects.NamelessCreatureKindString(pONpc)
            : -1;
        if (liKindString >= 0)
        {
            lsKind = fNonEmpty(UWText.Block(pOData, 1, liKindString, (string)null));
        }

        string lsName = null;
        // Whoami 240-254 get no attitude word, but 255 does.
        if (liWhoami < VoidCreatureWhoami || liWhoami == NoAttitudeExceptWhoami)
        {
            // Only the low two attitude bits count, so attitude 2 reads word 99.
            lsAttitude = fNonEmpty(UWText.Block(pOData, LookBlock,
                AttitudeWordsIndex + (pONpc.NPCAttitude & 3), (string)null));
        }

        // Whoami 0 has no name.
        if (liWhoami > 0)
        {
            lsName = fNonEmpty(UWText.Block(pOData, 7,
                UWConversations.GetPartnerNameIndex(liWhoami), (string)null));
        }

        return UWGrammar.Of(pOData).CreatureLook(lsAttitude, lsKind, lsName);
    }

    private static string fNonEmpty(string psText)
    {
        // Blank or whitespace becomes null, so the grammar sees an absent part rather than an
        // empty one.
        string lsText = psText != null ? psText.Trim() : null;
        return string.IsNullOrEmpty(lsText) ? null : lsText;
    }

    // The line keys and bones look with instead of a description, or null.
    public static string SpecialLookLine(UWObject pOItem, DataImport pOData)
    {
        if (pOItem == null || pOData == null)
        {
            return null;
        }

        int liId = pOItem.ID;
        if (liId >= FirstKeyId && liId <= LastKeyId)
        {
            // Keys read the whole six-bit owner field, not just the race bits. Owner 3 gives look
            // string 104 in block 5, and owner 0 gives 101.
            return UWText.Block(pOData, LookBlock, KeyLookFirst + (pOItem.Owner & OwnerFieldMask) + 1, (string)null);
        }

        if (liId < FirstBonesId || liId > LastBonesId)
        {
            return null;
        }

        int liOwner = pOItem.Owner & OwnerFieldMask;
        // After masking the owner is 0-63, so this silences 0, 40 and 60-62, while 63 goes on to
        // the adventurer line.
        if (liOwner == 0 || liOwner == NoBonesOwner
            || (liOwner >= FirstSilentBonesOwner && liOwner != AdventurerBonesOwner))
        {
            return null;
        }

        // The plural lead is the message one past BonesLeadString. It is used for a pile, or for
        // two or more of any bones.
        bool lbPlural = liId == PileOfBonesId || pOItem.Quantity > 1;
        string lsLead = UWText.General(pOData,
            UWGameSession.Current.Game.Objects.BonesLeadString + (lbPlural ? 1 : 0), null);
        // Any other owner names creature object 64 + owner in the dative, so owner 5 names object
        // 69.
        string lsOwner = liOwner == AdventurerBonesOwner
            ? UWText.T("grammar.bones.adventurer")
            : UWText.ObjectName(pOData, FirstCreatureId + liOwner, false, true, null, UWGrammarCase.Dative);
        // A missing lead or name gives no line at all rather than a partial one.
        if (lsLead == null || string.IsNullOrEmpty(lsOwner))
        {
            return null;
        }

        return lsLead + lsOwner + ".";
    }

    public static string GetConditionWord(int piConditionStringIndex, DataImport pOData)
    {
        if (pOData == null)
        {
            return null;
        }

        try
        {
            // Condition strings sit one past the index, so index 0 reads string 1. Any lookup
            // failure or blank text gives null, and trailing line breaks are trimmed.
            string lsWord = pOData.GetObjectLookAndQualityDescription(piConditionStringIndex + 1);
            return string.IsNullOrWhiteSpace(lsWord) ? null : lsWord.TrimEnd('\r', '\n');
        }
        catch
        {
            return null;
        }
    }

    public static string GetItemConditionWord(UWObject pOItem, DataImport pOData)
    {
        if (pOData == null || pOData.CommonObjectProperties == null
            || !pOData.CommonObjectProperties.TryGet(pOItem.ID, out UWCommonObjectProperties.Entry loObject))
        {
            return null;
        }

        // The quality passes through the game's LookQuality before it picks a condition string.
        int liQuality = UWGameSession.Current.Game.Objects.LookQuality(pOItem.ID, pOItem.Quality);
        return GetConditionWord(
            UWCombat.GetConditionStringIndex(loObject.QualityType, liQuality, loObject.QualityClass), pOData);
    }

    // The condition word followed by the item's own name word, if it has one.
    private static string fConditionWords(UWObject pOItem, DataImport pOData)
    {
        string lsCondition = GetItemConditionWord(pOItem, pOData);
        int liNameWord = UWGameSession.Current.Game.Objects.NameWordString(pOItem);
        string lsNameWord = liNameWord >= 0 ? UWText.General(pOData, liNameWord, null) : null;
        // Without a name word the condition stands alone and may be null. With no condition, the
        // name word stands alone.
        if (string.IsNullOrWhiteSpace(lsNameWord))
        {
            return lsCondition;
        }

        if (!string.IsNullOrEmpty(lsCondition))
        {
            return lsCondition + " " + lsNameWord.Trim();
        }

        return lsNameWord.Trim();
    }

    // Puts the condition after the article part (up to '_') of a raw description.
    public static string InsertCondition(string psRawDescription, string psCondition)
    {
        // Null or empty text comes back as it is.
        if (string.IsNullOrEmpty(psRawDescription))
        {
            return psRawDescription;
        }

        // The underscore stays, so "a_sword" with "worn" becomes "a_worn sword". Without an
        // underscore the condition goes in front.
        int liSplit = psRawDescription.IndexOf('_');
        if (liSplit >= 0)
        {
            return psRawDescription.Substring(0, liSplit + 1) + psCondition + " "
                   + psRawDescription.Substring(liSplit + 1);
        }

        return psCondition + " " + psRawDescription;
    }
}

/// <summary>
/// Ready-made sentences for use, container, taste and anger messages.
/// </summary>
public static class UWItemMessages
{
    // General message of the first taste; the taste step is added to it.
    public const int FirstTasteMessage = 173;

    public static string UnnamedItem
    {
        get { return UWText.T("msg.item.unnamed"); }
    }

    public static string CannotBeUsedOnThat(DataImport pOData, int piObjectId)
    {
        return UWText.Sentence(pOData, "msg.item.cannot_use_on", new object[] { fName(pOData, piObjectId) });
    }

    public static string IsTooFull(DataImport pOData, int piObjectId)
    {
        return UWText.Sentence(pOData, "msg.item.too_full", new object[] { fName(pOData, piObjectId) });
    }

    public static string IsLocked(DataImport pOData, int piObjectId)
    {
        return UWText.Sentence(pOData, "msg.item.locked", new object[] { fName(pOData, piObjectId) });
    }

    public static string IsEmpty(DataImport pOData, int piObjectId)
    {
        return UWText.Sentence(pOData, "msg.item.empty", new object[] { fName(pOData, piObjectId) });
    }

    public static string Emptied(DataImport pOData, int piObjectId)
    {
        return UWText.Sentence(pOData, "msg.item.emptied", new object[]
        {
            UWText.TheObject(pOData, piObjectId, UWGrammarCase.Accusative, UnnamedItem)
        });
    }

    // The message for an object a container refuses.
    public static string ContainerRejection(UWContainerCapacity.ResultEnum peResult, UWObject pOContainer,
        DataImport pOData)
    {
        // Without data, the Uw1 profile maps the general message numbers.
        IUWTextVariant loTexts = pOData != null ? pOData.GameData.Profile.Texts : UWGameProfiles.Uw1.Texts;
        switch (peResult)
        {
            case UWContainerCapacity.ResultEnum.RunesOnly:
                return UWText.General(pOData, loTexts.GeneralMessage(248), "");
            case UWContainerCapacity.ResultEnum.WrongType:
                return UWText.General(pOData, loTexts.GeneralMessage(249), "");
            case UWContainerCapacity.ResultEnum.TooHeavy:
                // A too-heavy result needs the container to name it. Without one there is no
                // message.
                return pOContainer == null ? null : IsTooFull(pOData, pOContainer.ID);
            // Any other result gets no message.
            default:
                return null;
        }
    }

    public static string UseOnWhat(DataImport pOData, int piObjectId)
    {
        return UWText.Sentence(pOData, "prompt.use_on_what", new object[]
        {
            UWText.TheObject(pOData, piObjectId, UWGrammarCase.Accusative, UnnamedItem)
        });
    }

    public static string ReadHeader(DataImport pOData, int piObjectId)
    {
        return UWText.Sentence(pOData, "msg.item.read", new object[]
        {
            UWText.TheObject(pOData, piObjectId, UWGrammarCase.Accusative, UWText.T("msg.item.read_unnamed"))
        });
    }

    public static string Taste(DataImport pOData, int piObjectId, int piStep)
    {
        // The taste message is FirstTasteMessage + step, so step 2 reads message 175.
        return Taste(pOData, piObjectId, piStep, FirstTasteMessage);
    }

    public static string Taste(DataImport pOData, int piObjectId, int piStep, int piFirstTaste)
    {
        return UWText.Sentence(pOData, "msg.item.taste", new object[]
        {
            UWText.TheObject(pOData, piObjectId, UWGrammarCase.Nominative, ""),
            UWText.Fragment(UWText.General(pOData, piFirstTaste + piStep, ""))
        });
    }

    public static string NoAmmunition(DataImport pOData, int piAmmunitionId)
    {
        return UWText.Sentence(pOData, "msg.item.no_ammunition", new object[]
        {
            UWText.ObjectAddedPlural(pOData, piAmmunitionId)
        });
    }

    public static string Angered(DataImport pOData, int piCreatureId, int piAttitude)
    {
        // The attitude picks a message from 226 up, so attitude 1 reads 227.
        return Angered(pOData, piCreatureId, piAttitude, 226);
    }

    public static string Angered(DataImport pOData, int piCreatureId, int piAttitude, int piMessageBase)
    {
        return UWText.Sentence(pOData, "msg.item.angered", new object[]
        {
            UWText.ObjectPhrase(pOData, piCreatureId, false, true, UWGrammarCase.Nominative),
            UWText.Fragment(UWText.General(pOData, piMessageBase + piAttitude, ""))
        });
    }

    private static UWNamePhrase fName(DataImport pOData, int piObjectId)
    {
        return UWText.TheObject(pOData, piObjectId, UWGrammarCase.Nominative, UnnamedItem);
    }
}

/// <summary>
/// Decides what a readied item may target and what using it there does.
/// </summary>
public static class UWItemTargetRules
{
    public const int PoleTriggersSwitchMessage = 158;
    public const int PoleCannotBeUsedMessage = 159;

    // What a prepared item may act on: a thing in the world, a carried thing, or
    // nothing. An item that casts a spell acts on nothing here.
    public static TargetKind Classify(UWObject pOItem, DataImport pOData)
    {
        if (pOItem == null)
        {
            return TargetKind.None;
        }

        int liId = pOItem.ID;
        // These IDs are settled before the spell check, so a spell on them never turns them into
        // None.
        if (TakesCarriedTarget(liId))
        {
            return TargetKind.Carried;
        }
        if (liId == 216 || liId == 295 || liId == 296 || liId == 274
            || liId == 231 || UWEndgameRules.IsBones(liId))
        {
            return TargetKind.World;
        }

        if (UWItemUse.SpellOf(pOItem, pOData).Exists)
        {
            return TargetKind.None;
        }

        // Any other lock-category item acts in the world unless it casts a spell. 271 is left out.
        if (pOItem.GetCategory() == UWObject.ObjectCategoryEnum.KeysLockpickLock
            && liId != UWLockRules.LockObjectId)
        {
            return TargetKind.World;
        }

        return TargetKind.None;
    }

    // Items whose target is a carried object.
    public static bool TakesCarriedTarget(int piItemId)
    {
        return piItemId == 301 || piItemId == 215;
    }

    // What sort of target the item is used on.
    public static TargetSort SortOf(int piTargetId, bool pbIsDoor)
    {
        if (pbIsDoor)
        {
            return TargetSort.Door;
        }

        return UWObjectMechanics.IsWorldContainer(piTargetId)
            ? TargetSort.WorldContainer
            : TargetSort.Thing;
    }

    // What using the item on a target of that sort does.
    public static Action OnTarget(UWObject pOItem, TargetSort peTarget)
    {
        if (pOItem == null)
        {
            return Action.Ignore;
        }

        int liItem = pOItem.ID;
        if (liItem == 215)
        {
            // 215 and 301 act only on carried things. On anything else they do nothing.
            return peTarget == TargetSort.Carried ? Action.Repair : Action.Ignore;
        }
        if (liItem == 301)
        {
            return peTarget == TargetSort.Carried ? Action.Oil : Action.Ignore;
        }

        bool lbAgainstCarried = peTarget == TargetSort.Carried;
        switch (liItem)
        {
            case 216: return lbAgainstCarried ? Action.PoleOnCarried : Action.FireSwitch;
            // Picking (257) and spiking (295) ignore the target sort.
            case 257: return Action.PickLock;
            case 231: return lbAgainstCarried ? Action.NoEffect : Action.KeyOfInfinity;
            case 295: return Action.Spike;
            case 296: return lbAgainstCarried ? Action.Ignore : Action.BreakRock;
            case 274: return lbAgainstCarried ? Action.NoEffect : Action.OrbRock;
        }
        if (UWEndgameRules.IsBones(liItem))
        {
            return lbAgainstCarried ? Action.NoEffect : Action.Bones;
        }

        // This is checked after the bones test. 271 falls through with ordinary items.
        bool lbIsLock = pOItem.GetCategory() == UWObject.ObjectCategoryEnum.KeysLockpickLock;
        if (lbIsLock && liItem != UWLockRules.LockObjectId)
        {
            return Action.ToggleLock;
        }

        // Leftover items give NotApplicable in the world and Ignore on carried things.
        if (!lbAgainstCarried)
        {
            return Action.NotApplicable;
        }

        return Action.Ignore;
    }

    // Whether the item stays ready for use after the action.
    public static bool KeepsUseMode(Action peAction)
    {
        // Every other action ends use mode.
        return peAction == Action.PoleOnCarried;
    }

    public enum Action { Ignore, NotApplicable, FireSwitch, PickLock, KeyOfInfinity,
        Bones, Spike, BreakRock, OrbRock, ToggleLock, Repair, Oil, NoEffect, PoleOnCarried }
    /// <summary>
    /// SortOf never yields Carried.
    /// </summary>
    public enum TargetSort { Thing, Door, WorldContainer, Carried }
    public enum TargetKind { None, World, Carried }
}
