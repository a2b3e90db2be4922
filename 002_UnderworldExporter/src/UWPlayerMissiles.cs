using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
using UWData = UWDataImport.UWData;

// The player's missile weapons: ammunition lookup and launch.
public sealed class UWPlayerMissiles
{
    private readonly IUWMissileHost mIHost;

    // Ammunition objects begin at id 16.
    private const int FirstAmmunitionObjectId = 16;
    /// <summary>
    /// Together with the check against 15, this limits ammunition ids to 16..31.
    /// </summary>
    private const int AmmunitionWeaponType = 192;  // the ranged type of a weapon that fires nothing

    public UWPlayerMissiles(IUWMissileHost pIHost)
    {
        mIHost = pIHost;
    }

    private DataImport fData()                    { return mIHost.GameData; }
    private UWLevelLoader fLoader()               { return mIHost.LevelLoader; }
    private UWData.UWInventoryModel fInventory()  { return mIHost.MeleeInventory; }

    private int fMissileSkill()
    {
        return mIHost.MeleeVitals == null ? 0
            : mIHost.MeleeVitals.GetSkill(UWData.UWPlayerData.Skill.Missile);
    }

    // Fires the held launcher's ammunition. Returns false when the held weapon is no launcher.
    public bool TryShoot()
    {
        if (fInventory() == null || fData() == null || fData().ObjectProperties == null)
            return false;

        UWData.UWObject lODagger = fInventory().GetEquipped(fInventory().MainHandSlot);
        if (lODagger == null)
            return false;

        int liAmmunition;
        if (!TryGetAmmunitionId(lODagger.ID, out liAmmunition))
            return false;

        UWData.UWObject lOAmmunition = fFindAmmunition(liAmmunition);
        if (lOAmmunition == null)
        {
            // Out of ammunition is its own message.
            mIHost.AddMessage(UWData.UWItemMessages.NoAmmunition(fData(), liAmmunition));
            // The held weapon is a launcher, so the attack counts as handled even though nothing
            // fires.
            return true;
        }

        bool lbFired = fLaunchPlayerMissile(liAmmunition, lODagger.ID);
        // A shot that never launched keeps its ammunition.
        if (lbFired)
            fInventory().TryConsumeOne(lOAmmunition);

        // The twang depends on the launcher and on whether the shot left.
        if (UWData.UWGameSession.Current.Game.Combat.Twangs(lODagger.ID, lbFired))
            UWAudioService.PlayEffect(9);
        return true;
    }

    // A held launcher with no ammunition carried cannot begin an attack.
    public bool CheckAmmunitionToBegin()
    {
        // Missing data or a weapon that is not a launcher never blocks the start of an attack.
        if (fInventory() == null || fData() == null || fData().ObjectProperties == null)
            return true;

        UWData.UWObject lODagger = fInventory().GetEquipped(fInventory().MainHandSlot);
        int liAmmunition;
        if (lODagger == null || !TryGetAmmunitionId(lODagger.ID, out liAmmunition))
            return true;

        if (fFindAmmunition(liAmmunition) != null)
            return true;

        mIHost.AddMessage(UWData.UWItemMessages.NoAmmunition(fData(), liAmmunition));
        return false;
    }

    public bool HoldsLauncher()
    {
        if (fInventory() == null || fData() == null || fData().ObjectProperties == null)
            return false;

        UWData.UWObject lODagger = fInventory().GetEquipped(fInventory().MainHandSlot);
        int liAmmunition;
        return lODagger != null && TryGetAmmunitionId(lODagger.ID, out liAmmunition);
    }

    // Maps a weapon id (16..31) to its ammunition object id through its ranged type.
    public bool TryGetAmmunitionId(int piWeaponId, out int piAmmunitionId)
    {
        piAmmunitionId = -1;
        if (piWeaponId < FirstAmmunitionObjectId || piWeaponId > 31)
            return false;

        // Needs object properties loaded. Every caller in this class checks for them first.
        int liAmmunition = fData().ObjectProperties.GetRangedType(piWeaponId);
        if (liAmmunition == AmmunitionWeaponType || liAmmunition > 15)
            return false;

        // A ranged type of 2, for example, gives ammunition id 18.
        piAmmunitionId = FirstAmmunitionObjectId + liAmmunition;
        return true;
    }

    // The first carried item of the given ammunition id.
    private UWData.UWObject fFindAmmunition(int piAmmunitionId)
    {
        return fInventory().FindCarried(lOItem => lOItem.ID == piAmmunitionId);
    }

    // Launches a missile from the player along the host's aim. Returns false when the shot never
    // launched, so the caller keeps the ammunition.
    private bool fLaunchPlayerMissile(int piAmmunitionId, int piLauncherId)
    {
        // Without a main camera nothing launches, and the ammunition is kept.
        if (fLoader() == null || Camera.main == null)
            return false;

        int liSpeed = fData().ObjectProperties.GetRangedSpeed(piAmmunitionId);
        UWDataImport.UWData.IUWCombatVariant lOCombat = UWDataImport.UWData.UWGameSession.Current.Game.Combat;
        mIHost.AimMissile(liSpeed, out int azimuth, out int deflection);

        UWData.UWObject lOAmmunition = fFindAmmunition(piAmmunitionId);
        UWMissiles lOMissiles = UWMissiles.Ensure(fLoader());
        // A null missile means there was no room to fire. Quality 63 stands in when no ammunition
        // item is found.
        if (lOMissiles.LaunchFromPlayer(
            null, piAmmunitionId, azimuth, deflection, liSpeed,
            fGetMissileBaseDamage(piAmmunitionId), 64, -1, mIHost,
            lOAmmunition == null ? 63 : lOAmmunition.Quality,
            lOCombat.ShotSound(piLauncherId)) == null)
        {
            // -1 means the game has no sound for this case.
            if (lOCombat.NoRoomSound != -1) UWAudioService.PlayEffect(lOCombat.NoRoomSound);
            mIHost.AddGeneralMessage(lOCombat.NoRoomToFireString);
            return false;
        }

        return true;
    }

    private int fGetMissileBaseDamage(int piAmmunitionId)
    {
        return UWDataImport.UWData.UWPlayerAttack.GetMissileBaseDamage(
            fData(), piAmmunitionId, fMissileSkill());
    }

    // The base damage of a thrown object; -1 when no object properties are loaded.
    public int GetThrownMissileBaseDamage(int piObjectId)
    {
        if (fData() == null || fData().ObjectProperties == null)
            return -1;

        return UWDataImport.UWData.UWPlayerAttack.GetThrownMissileBaseDamage(
            fData(), piObjectId, fMissileSkill());
    }

    public int GetThrownMissileDamageType(int piObjectId)
    {
        return UWDataImport.UWData.UWPlayerAttack.GetMissileDamageType(
            fData(), piObjectId);
    }
}
