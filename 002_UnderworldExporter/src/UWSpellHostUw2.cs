/**
 * @file
 * The engine binding a level casts into. The shared spell code reads and writes world state through
 * IUWSpellHost, and this is the host that gives those calls somewhere to land on a level: the
 * adventurer's vitals, the running clock, the tile under the player, the tiles and tables on the
 * current level.
 */

using UnityEngine;

using UWDataImport;
using UWDataImport.UWData;


/// <summary>
///
/// A host sitting over a loaded level. It takes the UWVitalsUw2 and UWLevelLoader the screen already
/// has and hands them back through the interface, so the spell code sees the same numbers the
/// status bars and the HUD show.
///
/// </summary>
public sealed class UWSpellHostUw2 : IUWSpellHost, IUWSpellHostUw2
{
    private readonly UWVitalsUw2 mOPlayer;
    private readonly UWLevelLoader mOLoader;
    private readonly IUWWorld mOWorld;


    /// <summary>Takes the screen's vitals and level loader; the world routes presentation back to them.</summary>
    public UWSpellHostUw2(UWVitalsUw2 pOPlayer, UWLevelLoader pOLoader, IUWPresentation pOPresentation)
    {
        mOPlayer = pOPlayer;
        mOLoader = pOLoader;
        // Presentation calls from spells, such as sounds, go through pOPresentation rather than
        // the loader's world directly.
        mOWorld = UWScopedWorld.With(UWWorld.Of(pOLoader), pOPresentation);
    }


    public IUWWorld World
    {
        get { return mOWorld; }
    }


    public UWCastContext Cast
    {
        get { return UWCastContext.ThePlayer; }
    }


    /// <summary>The game data, reached through the level loader the screen already holds.</summary>
    public DataImport Data { get { return mOLoader != null ? mOLoader.UWDataImporter : null; } }


    /// <summary>True when the tile under the viewpoint is an anti-magic tile.</summary>
    public bool IsMagicBlocked
    {
        get
        {
            // Each check guards the next; with no loader, level or viewpoint the tile counts as
            // not blocked, so casting is allowed.
            return mOLoader != null
                && mOLoader.CurrentLevel != null
                && UWViewpoint.Current != null
                && UWEndgameRules.IsAntiMagicTile(mOLoader.CurrentLevel,
                    mOLoader.WorldPositionToTile(UWViewpoint.Current.transform.position));
        }
    }


    /// <summary>True once a player object is in hand to cast from.</summary>
    public bool HasPlayer { get { return mOPlayer != null && mOPlayer.Vitals != null; } }
    /// <summary>
    /// These members dereference mOPlayer.Vitals without a check, so they hold only while HasPlayer
    /// is true.
    /// </summary>
    public int PlayerLevel { get { return mOPlayer.Vitals.Level; } }
    public int PlayerMana { get { return mOPlayer.Vitals.CurrentMana; } }
    public int PlayerCastingSkill { get { return mOPlayer.Vitals.GetSkill(UWPlayerData.Skill.Casting); } }
    public bool CanAct { get { return !mOPlayer.IsParalysed; } }


    public void SpendMana(int piAmount) { mOPlayer.Vitals.SpendMana(piAmount); }


    /// <summary>
    /// Unlike Record, this needs a current game session and throws without one.
    /// </summary>
    public long GameTicks { get { return UWGameSession.Current.Schedule.Now; } }


    public void RestoreManaFromSpell(int piMinorClass) { mOPlayer.Vitals.RestoreManaFromSpell(piMinorClass); }
    public void Heal(int piAmount) { mOPlayer.Vitals.Heal(piAmount); }
    public void HealFully() { mOPlayer.Vitals.HealFully(); }
    public bool TryAddActiveSpell(int piMajorClass, int piMinorClass, int piStability) { return mOPlayer.Vitals.TryAddActiveSpell(piMajorClass, piMinorClass, piStability); }


    public void BouncePlayerUp()
    {
        // With no movement component in the scene the hop is dropped silently.
        if (UWScene.PlayerMovement != null)
            UWScene.PlayerMovement.SpellHop();
    }


    public void BeginRoamingSightWithoutSpell()
    {
        if (mOPlayer != null)
            mOPlayer.BeginRoamingSight(true);
    }


    public void CurePoison() { mOPlayer.Vitals.CurePoison(); }
    public void StartHallucination() { mOPlayer.Vitals.StartHallucination(); }
    public void PlaySpellSound() { mOWorld.Presentation.PlaySoundAtPlayer(16, 0); }
    public void PlaySpellFailureSound() { mOWorld.Presentation.PlaySoundAtPlayer(22, 0); }


    public void RefreshSpellIcons()
    {
        mOPlayer.WriteToRecord();
        if (UWGameScreenUw2.Current != null)
            UWGameScreenUw2.Current.ShowRuneState();
    }


    public void BeginProjectileSpell(int piProjectileId, int piDamage, int piSpeed, int piManaCost)
    {
        // Without an attack component the spell does nothing, and no mana is taken here.
        if (UWAttackUw2.Current != null)
            UWAttackUw2.Current.BeginSpellMissile(piProjectileId, piDamage, piSpeed, piManaCost);
    }


    public void BeginTargetSpell(int piMajorClass, int piMinorClass, int piManaCost = 0)
    {
        if (UWAttackUw2.Current != null)
            UWAttackUw2.Current.BeginSpellTarget(piMinorClass, piManaCost, this);
    }


    public void FirePendingSpell()
    {
        if (UWAttackUw2.Current != null)
            UWAttackUw2.Current.FireSpellMissile();
    }


    /// <summary>Does nothing on this host.</summary>
    public void FireBullfrog(int piMode) { }


    /// <summary>Fires the look trigger behind a looked-at object: walks the object's chain on the
    /// current level for a look trigger (object 419) and runs it. Returns true when one was
    /// found.</summary>
    public bool FireLookTrigger(UWObject pOObject, int piSearchSkill)
    {
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        if (pOObject == null || lOLevel == null || pOObject.HasQuantity || pOObject.Quantity == 0)
            return false;

        // Only the first look trigger in the chain runs; the walk stops there.
        foreach (UWObject lOW in UWObjectChain.Walk(pOObject, lOLevel.Masterlist, lOLevel.Masterlist.Count, true))
        {
            if (lOW != null && lOW.ID == 419)
            {
                UWTriggerSystem.UseTriggerUw2(pOObject, lOW,
                    5,
                    mOLoader, piSearchSkill);
                return true;
            }
        }
        return false;
    }


    /// <summary>The UW2 save this level was opened from, or null when there is no game
    /// session.</summary>
    public UWPlayerFile Record
    {
        get
        {
            // Null outside a game session, so spell code must tolerate a missing record.
            return UWGameSession.Current != null
                ? UWGameSession.Current.PlayerFileUw2
                : null;
        }
    }


    public UWPlayerVitals Vitals { get { return mOPlayer.Vitals; } }


    /// <summary>True when the given tile can hold the adventurer.</summary>
    public bool PlayerFitsAt(UWTilePos pOTile)
    {
        return mOLoader != null && mOLoader.AdventurerFitsAt(pOTile.X, pOTile.Y);
    }


    /// <summary>Carries the adventurer to the given level and tile, when there is room for him
    /// there.</summary>
    public void MovePlayer(int piLevel, UWTilePos pOTile)
    {
        UWTeleportUw2.Target lOTarget = new UWTeleportUw2.Target
        {
            Level = piLevel,
            TileX = pOTile.X,
            TileY = pOTile.Y
        };
        // When the target tile has no room nothing moves, and the caller is not told.
        if (mOLoader != null && mOLoader.Uw2TeleportHasRoom(lOTarget))
            mOLoader.Uw2Teleport(lOTarget, true);
    }


    public void Armageddon()
    {
        UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;

        // The inventory and shelf are emptied and the level changed before RefreshStatus, so the
        // status shows the cleared state.
        if (lOScreen != null && lOScreen.Inventory != null)
            lOScreen.Inventory.ClearAll();
        if (lOScreen != null)
            lOScreen.ClearShelf();

        if (mOLoader != null)
            mOLoader.ApplyArmageddon();

        mOPlayer.RefreshStatus();
    }


    public void SwingView(int piSteps)
    {
        // No player, or no UWPlayerLook on it, means the swing is ignored.
        UWPlayerLook lOLook = UWScene.Player != null
            ? UWScene.Player.GetComponent<UWPlayerLook>()
            : null;

        if (lOLook != null)
            lOLook.Swing(piSteps);
    }
}
