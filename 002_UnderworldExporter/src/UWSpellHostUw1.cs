/*
 * Adapts the first game's player to the spell-casting host interface by passing each call on to
 * one of a few parts. Vitals go to the character's Vitals, sounds to the world's presentation,
 * targeting and pending spells to the interaction, and level-wide effects to the loader. The
 * constructor takes the character and loader from the interaction when one is given, and from the
 * scene otherwise. The vitals members read mOCharacter.Vitals directly, so they expect HasPlayer
 * to hold.
 */
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's player as a caster (IUWSpellHost): the character's vitals, the interaction's
/// messages and pending spell, the loaded level. The runes panel casts through it
/// (UWSpellCasting.CastRunes, CastFromObject).
/// </summary>
public sealed class UWSpellHostUw1 : IUWSpellHost
{
    private const int CastSound = 16;
    private const int FailureSound = 22;

    private readonly Interaction mOInteraction;
    private readonly UWCharacter mOCharacter;
    private readonly UWLevelLoader mOLoader;
    private readonly IUWWorld mIWorld;
    /// <summary>
    /// Set only by BeginRoamingSightWithoutSpell, which keeps this reference to the component it
    /// starts.
    /// </summary>
    private UWRoamingSight mORoamingSight;

    public UWSpellHostUw1(Interaction pOInteraction)
    {
        mOInteraction = pOInteraction;
        // Without an interaction, the scene's character and loader are used instead, and the world
        // below is left unwrapped.
        mOCharacter = pOInteraction != null ? pOInteraction.Character : UWScene.Character;
        mOLoader = pOInteraction != null ? pOInteraction.LevelLoader : UWScene.LevelLoader;
        UWWorld lOWorld = UWWorld.Of(mOLoader);
        // Spell messages go to the interaction's scroll.
        mIWorld = lOWorld != null && pOInteraction != null ? UWScopedWorld.With(lOWorld, UWPresentation.For(lOWorld, pOInteraction)) : lOWorld;
    }

    public IUWWorld World
    {
        get { return mIWorld; }
    }

    public UWCastContext Cast
    {
        get { return UWCastContext.ThePlayer; }
    }

    public DataImport Data
    {
        get { return mOLoader != null ? mOLoader.UWDataImporter : null; }
    }

    public bool IsMagicBlocked
    {
        get
        {
            // With no world, the Nowhere spot keeps the player from being read, and the result is
            // false anyway.
            UWSpot lOFeet = mIWorld != null ? mIWorld.Player.FeetSpot : UWSpot.Nowhere;
            // Whether magic is blocked depends on the level, its index and the tile under the
            // player's feet.
            return mIWorld != null && UWEndgameRules.IsMagicBlocked(mIWorld.Level, mIWorld.LevelIndex, lOFeet.Tile);
        }
    }

    public bool HasPlayer
    {
        get { return mOCharacter != null && mOCharacter.Vitals != null; }
    }

    /// <summary>The first game knows no paralysis of the caster.</summary>
    public bool CanAct
    {
        get { return HasPlayer; }
    }

    public int PlayerLevel
    {
        get { return mOCharacter.Vitals.Level; }
    }

    public int PlayerMana
    {
        get { return mOCharacter.Vitals.CurrentMana; }
    }

    public int PlayerCastingSkill
    {
        get { return mOCharacter.Vitals.GetSkill(UWPlayerData.Skill.Casting); }
    }

    public long GameTicks
    {
        // Ticks come from the current session's schedule, not from this host.
        get { return UWGameSession.Current.Schedule.Now; }
    }

    public void SpendMana(int piAmount)
    {
        mOCharacter.Vitals.SpendMana(piAmount);
    }

    public void RestoreManaFromSpell(int piMinorClass)
    {
        mOCharacter.Vitals.RestoreManaFromSpell(piMinorClass);
    }

    public void Heal(int piAmount)
    {
        mOCharacter.Vitals.Heal(piAmount);
    }

    public void HealFully()
    {
        mOCharacter.Vitals.HealFully();
    }

    public bool TryAddActiveSpell(int piMajorClass, int piMinorClass, int piStability)
    {
        return mOCharacter.Vitals.TryAddActiveSpell(piMajorClass, piMinorClass, piStability);
    }

    public void BouncePlayerUp()
    {
        UWPlayerMovement lOMovement = UWScene.Player != null ? UWScene.Player.GetComponent<UWPlayerMovement>() : null;
        if (lOMovement != null)
        {
            lOMovement.SpellHop();
        }
    }

    public void BeginRoamingSightWithoutSpell()
    {
        GameObject lOOwner = mOInteraction != null ? mOInteraction.gameObject : null;
        if (lOOwner == null)
        {
            return;
        }

        // The roaming-sight component is reused when it is already on the interaction's object,
        // and added only when it is missing.
        mORoamingSight = lOOwner.GetComponent<UWRoamingSight>() ?? lOOwner.AddComponent<UWRoamingSight>();
        Camera lOCamera = Camera.main;
        // The start falls back from the player to the main camera to the origin, and the heading
        // takes the camera's yaw or 0.
        Vector3 lOPosition = UWScene.Player != null ? UWScene.Player.transform.position
            : lOCamera != null ? lOCamera.transform.position : Vector3.zero;
        mORoamingSight.Begin(lOPosition, lOCamera != null ? lOCamera.transform.eulerAngles.y : 0f, true);
    }

    public void CurePoison()
    {
        mOCharacter.Vitals.CurePoison();
    }

    public void StartHallucination()
    {
        mOCharacter.Vitals.StartHallucination();
    }

    public void PlaySpellSound()
    {
        mIWorld.Presentation.PlaySoundAtPlayer(CastSound, 0);
    }

    public void PlaySpellFailureSound()
    {
        mIWorld.Presentation.PlaySoundAtPlayer(FailureSound, 0);
    }

    public void RefreshSpellIcons()
    {
        UWGameUI lOUi = mOInteraction != null ? mOInteraction.GameUi : UWScene.GameUi;
        if (lOUi != null && lOUi.Runes != null)
        {
            lOUi.Runes.fRefreshSpellIconsIfChanged();
        }
    }

    public void BeginProjectileSpell(int piProjectileId, int piDamage, int piSpeed, int piManaCost)
    {
        if (mOInteraction != null)
        {
            mOInteraction.BeginSpellTargeting(piProjectileId, piDamage, piSpeed, piManaCost);
        }
    }

    public void BeginTargetSpell(int piMajorClass, int piMinorClass, int piManaCost = 0)
    {
        if (mOInteraction != null)
        {
            mOInteraction.BeginTargetSpell(piMajorClass, piMinorClass);
        }
    }

    public void FirePendingSpell()
    {
        // Nothing fires unless the interaction is targeting, so a call with no pending spell does
        // nothing.
        if (mOInteraction != null && mOInteraction.IsSpellTargeting)
        {
            mOInteraction.FirePendingSpell();
        }
    }

    /// <summary>The world's end: every creature of the level and everything lying there goes.</summary>
    public void Armageddon()
    {
        // Does nothing without a loader.
        if (mOLoader != null)
        {
            mOLoader.ApplyArmageddon();
        }
    }

    public bool FireLookTrigger(UWObject pOObject, int piSearchSkill)
    {
        // The look trigger gets this host's loader and interaction along with the search skill.
        return UWTriggerSystem.TryFireLookTrigger(pOObject, mOLoader, mOInteraction, piSearchSkill);
    }
}
