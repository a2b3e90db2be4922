using System;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The health of a scene object that takes blows: a creature, a door, a barrel. A creature's
/// blow goes to its brain (CreatureTakesBlow), which owns the hit points through the record;
/// anything else loses the blow off its own health and is destroyed at none. The health is read
/// from the object's data the first time it is asked for.
/// </summary>
public class UWDamageable : MonoBehaviour
{
    private UWHealth mOHealth;

    /// <summary>Decides TakesBlows when set; a creature sets it to its actor's own answer.</summary>
    public Func<bool> TakesBlowsRule;

    /// <summary>Offered each blow first, with its damage and type; true when it took the blow itself.</summary>
    public Func<int, int, bool> TakesBlowFirst;

    // A door beaten open still takes blows.
    public bool TakesBlowsWhenBroken;

    /// <summary>A creature's blow: the damage after resistances and who struck.</summary>
    public event Action<int, int> CreatureTakesBlow;
    public event Action<UWDamageable> Damaged;
    public event Action<UWDamageable> Destroyed;

    public bool IsDestroyed { get; private set; }

    public UWHealth Health
    {
        get { return mOHealth ?? (mOHealth = fReadHealth()); }
    }

    public int CurrentHealth => Health.CurrentHealth;
    public int InitialHealth => Health.InitialHealth;
    public int MaxHealth => Health.MaxHealth;
    public int Armour => Health.Armour;
    public int Defence => Health.Defence;

    public bool TakesBlows
    {
        get
        {
            if (TakesBlowsRule != null)
                return TakesBlowsRule();
            return !IsDestroyed || TakesBlowsWhenBroken;
        }
    }

    /// <summary>
    /// One blow: offered first to TakesBlowFirst, scaled by the resistances, then handed to the
    /// creature's brain, or taken off the health past the armour. In the first game doors take
    /// no damage.
    /// </summary>
    public void ApplyDamage(int piDamage, int piDamageType, int piAttacker)
    {
        if (!TakesBlows)
            return;
        if (TakesBlowFirst != null && TakesBlowFirst(piDamage, piDamageType))
            return;
        int liDamage = UWDamageTypes.Scale(Health.Resistances, piDamage, piDamageType);
        if (CreatureTakesBlow != null)
        {
            CreatureTakesBlow(liDamage, piAttacker);
            Damaged?.Invoke(this);
            return;
        }
        if (GetComponent<UWDoor>() != null && !UWGameSession.Current.Game.Combat.DoorsTakeDamage)
            return;
        Health.TakeDamage(UWCritterCombat.SubtractArmour(liDamage, Health.Armour));
        Damaged?.Invoke(this);
        if (Health.IsDepleted)
            MarkDestroyed();
    }

    /// <summary>Marks the body destroyed once; the Destroyed event tells who listens.</summary>
    public void MarkDestroyed()
    {
        if (IsDestroyed)
            return;
        IsDestroyed = true;
        Destroyed?.Invoke(this);
    }

    /// <summary>The condition word's index for the health left, as an item of the object's kind.</summary>
    public int GetConditionStringIndex()
    {
        UWObject lOData = fObjectData();
        DataImport lOImport = fImport();
        UWCommonObjectProperties.Entry lOEntry = default(UWCommonObjectProperties.Entry);
        bool lbKnown = lOData != null && lOImport != null && lOImport.CommonObjectProperties != null
            && lOImport.CommonObjectProperties.TryGet(lOData.ID, out lOEntry);
        float lfFraction = MaxHealth > 0 ? (float)CurrentHealth / MaxHealth : 0f;
        return UWCombat.GetConditionStringIndex(lbKnown ? lOEntry.QualityType : 0,
            UWCombat.GetQualityFromHealthFraction(lfFraction), lbKnown ? lOEntry.QualityClass : 0);
    }

    /// <summary>
    /// A creature starts with its record's hit points, its kind's vitality as the top and its
    /// defence and resistances; any other object with its quality.
    /// </summary>
    private UWHealth fReadHealth()
    {
        UWObject lOData = fObjectData();
        if (lOData == null)
            return new UWHealth(1);
        UWNpc lONpc = lOData as UWNpc;
        DataImport lOImport = fImport();
        UWObjectClassProperties.Critter lOStats;
        if (lONpc != null && UWObjectIds.IsCreature(lONpc.ID) && lOImport != null && lOImport.ObjectClassProperties != null
            && lOImport.ObjectClassProperties.TryGetCritter(lONpc.ID, out lOStats))
        {
            UWHealth lOHealth = new UWHealth(lONpc.HitPoints, 0, lOStats.DefensePower, lOStats.Resistances);
            lOHealth.MaxHealth = Math.Max(lOStats.Vitality, lONpc.HitPoints);
            return lOHealth;
        }
        return new UWHealth(lONpc != null ? lONpc.HitPoints : lOData.Quality);
    }

    private UWObject fObjectData()
    {
        UWEntityInfo lOInfo = GetComponentInParent<UWEntityInfo>();
        return lOInfo != null ? lOInfo.ObjectData : null;
    }

    private static DataImport fImport()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        return lOLoader != null ? lOLoader.UWDataImporter : null;
    }
}
