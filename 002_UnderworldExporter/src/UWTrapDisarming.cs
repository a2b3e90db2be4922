using System.Collections.Generic;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's trap search and disarm on a thing: the skill against the level's trap
/// difficulty. A disarmed trap leaves its chain; a fumbled one is set off (the caller fires it).
/// </summary>
public static class UWTrapDisarming
{
    /// <summary>What a disarm did: the line to show and, when fumbled, the trap and trigger to set off.</summary>
    public sealed class Result
    {
        public string Message;
        public UWObject TrapToFire;
        public UWObject TriggerToFire;
    }

    /// <summary>Whether the player's search finds a trap on the thing.</summary>
    public static bool Detect(UWObject pOThing, List<UWObject> pOMasterlist, int piSkill)
    {
        UWObject lOTrigger, lOTrap;
        if (!UWObjectSpellRulesUw2.TryFindTrap(pOThing, pOMasterlist, out lOTrigger, out lOTrap) || lOTrap == null)
        {
            return false;
        }

        return UWSkillCheck.IsSuccess(UWSkillCheck.Check(piSkill, UWObjectSpellRulesUw2.DetectTarget(fDungeonLevel())));
    }

    /// <summary>Whether a trap-finding spell meets a trap on the thing: it always finds one there.</summary>
    public static bool SpellFinds(UWObject pOThing, List<UWObject> pOMasterlist)
    {
        UWObject lOTrigger, lOTrap;
        return UWObjectSpellRulesUw2.TryFindTrap(pOThing, pOMasterlist, out lOTrigger, out lOTrap) && lOTrap != null;
    }

    /// <summary>The disarm roll on the thing's trap: a pass takes the trap out, a critical failure sets it off.</summary>
    public static Result Disarm(UWObject pOThing, UWLevel pOLevel, int piSkill, DataImport pOData)
    {
        Result lOResult = new Result();
        UWObject lOTrigger, lOTrap;
        if (pOLevel == null || !UWObjectSpellRulesUw2.TryFindTrap(pOThing, pOLevel.Masterlist, out lOTrigger, out lOTrap) || lOTrap == null)
        {
            lOResult.Message = UWText.T("msg.trap.failed");
            return lOResult;
        }

        string lsTrap = UWObjectSpellRulesUw2.TrapName(pOData, lOTrap);
        UWSkillCheck.ResultEnum leCheck = UWSkillCheck.Check(piSkill, UWObjectSpellRulesUw2.DisarmTarget(pOLevel.LevelNumber > 0 ? pOLevel.LevelNumber : fDungeonLevel()));
        if (UWSkillCheck.IsSuccess(leCheck))
        {
            lOResult.Message = UWText.F("msg.trap.disarmed", lsTrap, UWText.ObjectName(pOData, pOThing.ID, false, false, "", UWGrammarCase.Nominative));
            UWTrapChainRemoval.AfterOneShotTrigger(lOTrigger, lOTrap, pOLevel, UWGameSession.Current != null ? UWGameSession.Current.Game.Traps : null);
            return lOResult;
        }

        if (leCheck == UWSkillCheck.ResultEnum.CriticalFailure)
        {
            lOResult.Message = UWText.F("msg.trap.set_off", lsTrap);
            lOResult.TrapToFire = lOTrap;
            lOResult.TriggerToFire = lOTrigger;
            return lOResult;
        }

        lOResult.Message = UWText.T("msg.trap.failed");
        return lOResult;
    }

    /// <summary>The level the player is on, counted from 1.</summary>
    private static int fDungeonLevel()
    {
        return UWScene.LevelLoader != null ? UWScene.LevelLoader.CurrentLevelIndex + 1 : 1;
    }
}
