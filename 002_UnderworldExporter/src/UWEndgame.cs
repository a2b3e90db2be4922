using System.Collections.Generic;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Graves and the bones laid in them: a gravestone's words and picture, and bones put to rest at
/// a grave, which near the burial's tile sets off its trigger.
/// </summary>
public static class UWEndgame
{
    public const int GravestoneId = 357;
    /// <summary>The writings block the graves' words are in.</summary>
    public const int GraveBlock = 8;
    /// <summary>A gravestone's quantity from here up names its words.</summary>
    private const int SpecialLink = UWStackRules.SpecialPropertyThreshold;
    /// <summary>The grave pictures there are.</summary>
    private const int GraveFrames = 32;

    /// <summary>The words' number a gravestone carries; -1 for anything else.</summary>
    public static int GetGraveNumber(UWObject pOGrave)
    {
        if (pOGrave == null || pOGrave.ID != GravestoneId || !pOGrave.HasQuantity || pOGrave.Quantity < SpecialLink)
        {
            return -1;
        }

        return pOGrave.Quantity - SpecialLink;
    }

    public static string GetGraveText(DataImport pOData, int piNumber)
    {
        return piNumber >= 0 ? UWText.Block(pOData, GraveBlock, piNumber, string.Empty) : string.Empty;
    }

    /// <summary>The picture a grave shows, one per grave, repeating past the last.</summary>
    public static int GetGraveFrame(DataImport pOData, int piNumber)
    {
        return piNumber >= 0 ? piNumber % GraveFrames : 0;
    }

    /// <summary>
    /// Bones used on the world: at a grave they are laid to rest and spent, and a grave by the
    /// burial's tile fires its trigger; anywhere else nothing happens. True, the use is answered.
    /// </summary>
    public static bool UseBones(UWObject pOBones, UWEntityInfo pOTarget, Interaction pOInteraction, UWInventory pOInventory, UWLevelLoader pOLoader)
    {
        if (pOBones == null || pOTarget == null || pOInteraction == null)
        {
            return false;
        }

        bool lbUsedUp;
        UWObject lOGrave = pOTarget.ObjectData;
        int liMessage = UWToolRulesUw2.BonesOn(lOGrave != null && lOGrave.ID == GravestoneId ? UWToolRulesUw2.Gravestone : -1, out lbUsedUp);
        pOInteraction.AddGeneralMessage(liMessage);
        if (!lbUsedUp)
        {
            return true;
        }

        if (pOInventory != null)
        {
            pOInventory.RemoveItem(pOBones);
            pOInventory.NotifyChanged();
        }

        UWRulesStory.BurialTriggerRules lOBurial = UWGameSession.Current != null
            ? UWGameSession.Current.Rules.Story.BurialTrigger
            : new UWRulesStory.BurialTriggerRules();
        UWTile lOTile = pOLoader != null && pOLoader.CurrentLevel != null ? pOLoader.CurrentLevel.GetTile(lOBurial.TileX, lOBurial.TileY) : null;
        if (lOTile == null || System.Math.Abs(lOGrave.TileX - lOBurial.TileX) > 1 || System.Math.Abs(lOGrave.TileY - lOBurial.TileY) > 1)
        {
            return true;
        }

        foreach (UWObject lOTrigger in new List<UWObject>(lOTile.ObjectsInTile))
        {
            if (lOTrigger != null && UWObjectIds.IsTrigger(lOTrigger.ID))
            {
                UWTriggerSystem.FireTraps(lOTrigger, lOGrave, pOLoader, pOInteraction);
            }
        }

        return true;
    }
}
