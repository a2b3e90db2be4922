using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// What a dead creature leaves: what it carried falls where it died, and now and then its
/// remains (a corpse, bones, a pool of blood) as its class row names them; the creature itself
/// goes from the level.
/// </summary>
public sealed class UWCritterRemains : MonoBehaviour
{
    /// <summary>The low four bits of the blood and remains byte name the remains in steps of two from this id on.</summary>
    private const int RemainsBaseId = 217;

    public void CompleteDeath()
    {
        UWEntityInfo lOInfo = GetComponent<UWEntityInfo>();
        UWObject lONpc = lOInfo != null ? lOInfo.ObjectData : null;
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        if (lONpc != null && lOLoader != null && lOLoader.CurrentLevel != null)
        {
            Vector3 lOAt = transform.position;
            lONpc.EnsureContentsLoaded(lOLoader.CurrentLevel.Masterlist);
            List<UWObject> lOCarried = lONpc.Contents != null ? new List<UWObject>(lONpc.Contents) : new List<UWObject>();
            lONpc.SetContents(new List<UWObject>());
            lOLoader.RemoveObjectFromWorld(lONpc);
            foreach (UWObject lOThing in lOCarried)
            {
                lOLoader.SpawnDroppedObject(lOThing, lOAt);
            }
            fLeaveRemains(lOLoader, lONpc, lOAt);
        }
        Destroy(gameObject);
    }

    private static void fLeaveRemains(UWLevelLoader pOLoader, UWObject pONpc, Vector3 pOAt)
    {
        DataImport lOData = pOLoader.UWDataImporter;
        if (lOData == null || lOData.ObjectClassProperties == null
            || !lOData.ObjectClassProperties.TryGetCritter(pONpc.ID, out UWObjectClassProperties.Critter lOStats))
        {
            return;
        }
        int liRemains = lOStats.BloodAndRemains & 0x0F;
        UWRulesCritter.CorpseRules lORule = UWRules.Current.Critter.Corpse;
        if (liRemains == 0 || UWRandom.Next(lORule.Roll) >= lORule.Chance)
        {
            return;
        }
        UWObject lORemains = UWObjectFactory.Create(RemainsBaseId + (liRemains >> 1), lOData);
        if (lORemains != null)
        {
            pOLoader.SpawnDroppedObject(lORemains, pOAt);
        }
    }
}
