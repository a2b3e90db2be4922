using System;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Repairing a worn weapon or piece of armour: the estimate asked before, and the attempt - the
/// skill against half the wear - that mends it wholly or partly, leaves it, or breaks it more.
/// The messages are the game's own pieces (IUWTextVariant) set into the repair frames.
/// </summary>
public static class UWRepairRules
{
    /// <summary>What an attempt did.</summary>
    public sealed class Result
    {
        public bool Destroyed;
        /// <summary>The line to show; null without game data.</summary>
        public string Message;
        /// <summary>The time the attempt took.</summary>
        public int Minutes;
    }

    private const int DifficultyWords = 5;
    /// <summary>Steps of the skill's margin over the target between two difficulty words.</summary>
    private const int DifficultyStep = 5;
    private const int BaseMinutes = 5;
    private const int WearPerMinute = 4;
    private const int CriticalDamageRoll = 8;

    /// <summary>Whether the thing can be repaired, and the estimate to ask with when it can.</summary>
    public static bool TryGetQuestion(UWObject pOItem, DataImport pOData, int piSkill, UWGame peGame, out string psQuestion)
    {
        psQuestion = null;
        if (!fRepairable(pOItem) || pOData == null)
        {
            return false;
        }

        IUWTextVariant lITexts = UWGameProfiles.Of(peGame).Texts;
        int liWear = UWObjectIds.MaxQuality - pOItem.Quality;
        int liMargin = piSkill - liWear / 2;
        // A big margin reads as easy, the first word; a deep shortfall as the last.
        int liWord = Math.Max(0, Math.Min(DifficultyWords - 1, 2 - (int)Math.Floor(liMargin / (double)DifficultyStep)));
        psQuestion = UWText.Sentence(pOData, "msg.repair.estimate",
            UWText.General(pOData, lITexts.RepairEstimatePrefix, string.Empty),
            UWText.General(pOData, lITexts.FirstRepairDifficultyWord + liWord, string.Empty),
            UWText.General(pOData, lITexts.RepairEstimateInfix, string.Empty),
            UWText.TheObject(pOData, pOItem.ID, UWGrammarCase.Accusative),
            UWText.General(pOData, lITexts.RepairEstimateSuffix, string.Empty));
        return true;
    }

    /// <summary>
    /// One attempt: a critical success mends it wholly, a success halves the wear, a failure
    /// changes nothing, a critical failure wears it further and may destroy it.
    /// </summary>
    public static Result Attempt(UWObject pOItem, DataImport pOData, int piSkill, UWGame peGame)
    {
        Result lOResult = new Result();
        if (!fRepairable(pOItem))
        {
            return lOResult;
        }

        IUWTextVariant lITexts = UWGameProfiles.Of(peGame).Texts;
        int liWear = UWObjectIds.MaxQuality - pOItem.Quality;
        lOResult.Minutes = BaseMinutes + liWear / WearPerMinute;
        int liPiece;
        switch (UWSkillCheck.Check(piSkill, liWear / 2))
        {
            case UWSkillCheck.ResultEnum.CriticalSuccess:
                pOItem.Quality = UWObjectIds.MaxQuality;
                liPiece = lITexts.CannotRepairMessage - 2;
                break;
            case UWSkillCheck.ResultEnum.Success:
                pOItem.Quality = (ushort)(pOItem.Quality + Math.Max(1, liWear / 2));
                liPiece = lITexts.CannotRepairMessage - 1;
                break;
            case UWSkillCheck.ResultEnum.Failure:
                liPiece = lITexts.CannotRepairMessage + 1;
                break;
            default:
                int liQuality = pOItem.Quality - 1 - UWRandom.Next(CriticalDamageRoll);
                lOResult.Destroyed = liQuality <= 0;
                pOItem.Quality = (ushort)Math.Max(0, liQuality);
                liPiece = lOResult.Destroyed ? lITexts.CannotRepairMessage + 3 : lITexts.CannotRepairMessage + 2;
                break;
        }

        if (pOData != null)
        {
            lOResult.Message = UWText.Sentence(pOData, "msg.repair.result", UWText.General(pOData, liPiece, string.Empty),
                UWText.TheObject(pOData, pOItem.ID, UWGrammarCase.Accusative));
        }

        return lOResult;
    }

    /// <summary>Worn weapons and armour with wear on them; a thing already whole is not.</summary>
    private static bool fRepairable(UWObject pOItem)
    {
        if (pOItem == null || pOItem.Quality >= UWObjectIds.MaxQuality || pOItem.Quality == 0)
        {
            return false;
        }

        UWObject.ObjectCategoryEnum leCategory = pOItem.GetCategory();
        return leCategory == UWObject.ObjectCategoryEnum.Weapon || leCategory == UWObject.ObjectCategoryEnum.Armour;
    }
}
