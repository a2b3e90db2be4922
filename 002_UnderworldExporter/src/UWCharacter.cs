using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's character on the camera: the vitals kept from the session's player, the
/// weapon in hand, the paperdoll and the flasks of the classic screen, the protection of what is
/// worn, and what reaching no hit points does (spared, brought back at the silver tree, or the
/// end). The second game's is UWVitalsUw2.
/// </summary>
public sealed class UWCharacter : MonoBehaviour, IUWVitalsHost
{
    /// <summary>The final death's cutscene (its files are CS403.*, the number in octal).</summary>
    public const int FinalDeathCutscene = 259;

    private readonly UWTickClock mOClock = new UWTickClock(20f);
    private readonly UWArmourProtection.Status mOStatus = new UWArmourProtection.Status();
    private UWPlayerVitals mOVitals;
    private DataImport mOData;
    private UWPlayerCombatant mOCombatant;
    private bool mbDying;

    public UWWeaponView Weapon { get; } = new UWWeaponView();
    public UWPaperdollView Paperdoll { get; } = new UWPaperdollView();
    public UWFlaskView Flasks { get; } = new UWFlaskView();

    /// <summary>The character's vitals; empty (no record) until the loader hands the data over.</summary>
    public UWPlayerVitals Vitals => mOVitals ?? (mOVitals = new UWPlayerVitals(this));

    /// <summary>The body picture the paperdoll draws.</summary>
    public int CharIndex { get; private set; }

    /// <summary>The player as a defender; the worn protection is worked out again each time.</summary>
    public IUWAttackDefender Combatant
    {
        get
        {
            RefreshStatus();
            return mOCombatant ?? (mOCombatant = new UWPlayerCombatant(this));
        }
    }

    /// <summary>Whether the player's spell of frozen time holds the world still.</summary>
    public static bool TimeIsFrozen
    {
        get
        {
            UWPlayerVitals lOVitals = UWPlayerAvatar.CurrentVitals;
            return lOVitals != null && lOVitals.HasFrozenTime;
        }
    }

    /// <summary>A new day forgets what lore learned of the things in the level and in the pack.</summary>
    public static void ResetWorldIdentification()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        DataImport lOData = lOLoader != null ? lOLoader.UWDataImporter : null;
        if (lOData == null) return;
        if (lOLoader.CurrentLevel != null)
        {
            UWLoreCheck.ResetLevelAttempts(lOLoader.CurrentLevel.Masterlist, lOData.CommonObjectProperties);
        }
        UWInventoryModel lOInventory = UWPlayerAvatar.CurrentVitals != null && UWGameRun.IsSecondGameWorld && UWGameScreenUw2.Current != null
            ? UWGameScreenUw2.Current.Inventory
            : (UWScene.Inventory != null ? UWScene.Inventory.Model : null);
        if (lOInventory != null)
        {
            UWLoreCheck.ResetAttempts(lOInventory.EnumerateAll(), lOData.CommonObjectProperties);
        }
    }

    /// <summary>Takes the session's player as the character: vitals, weapon, paperdoll and flasks.</summary>
    public void Init(DataImport pOData)
    {
        mOData = pOData;
        mbDying = false;
        mOVitals = new UWPlayerVitals(this);
        Interaction lOInteraction = GetComponent<Interaction>();
        mOVitals.MessageDue += psLine => { if (lOInteraction != null) lOInteraction.AddMessage(psLine); };
        mOVitals.CombatShakeDue += UWScreenShake.ShakeOnDamage;
        mOVitals.StatusPassDue += OnStatusPassDue;
        mOVitals.Damaged += fOnDamaged;
        mOVitals.Died += fOnDied;
        mOVitals.IdentificationReset += ResetWorldIdentification;
        mOVitals.SwimCheckDue += () => { if (UWScene.PlayerTerrain != null) UWScene.PlayerTerrain.RunSwimCheck(); };
        mOVitals.FiveMinuteBlockDue += fOnFiveMinuteBlock;
        UWPlayerData lOPlayer = pOData.InitialPlayer;
        mOVitals.Initialise(pOData, UWPlayerVitals.StartValues.Default, lOPlayer);
        CharIndex = lOPlayer != null ? lOPlayer.Body : 0;

        FilterMode leFilter = UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.TextureFilterMode : FilterMode.Point;
        UWInventory lOInventory = GetComponent<UWInventory>();
        Weapon.Init(pOData, WeaponTypes.RightHandFist, leFilter);
        Paperdoll.Init(pOData, CharIndex, leFilter, lOInventory);
        Flasks.Init(pOData.Flasks, leFilter, mOVitals);
        RefreshStatus();
    }

    private void Update()
    {
        if (mOData == null || mOVitals == null || UWGameRun.IsSecondGameWorld)
        {
            return;
        }
        int liTicks = mOClock.Advance(Time.deltaTime);
        UWInventory lOInventory = UWScene.Inventory;
        for (int liTick = 0; liTick < liTicks; liTick++)
        {
            mOVitals.RunGameTick(5120, DamageTypeProof);
            if (lOInventory != null && lOInventory.Model != null)
            {
                lOInventory.Model.BurnTick(1, mOVitals.TickInCycle);
            }
        }
        Weapon.Tick(Time.deltaTime, UWScene.Interaction);
        Flasks.Tick(Time.deltaTime);
    }

    private void OnDestroy()
    {
        Paperdoll.Detach();
        Paperdoll.Release();
    }

    /// <summary>Works out again what the worn things and the spells give: armour, motion, light.</summary>
    public void RefreshStatus()
    {
        UWInventory lOInventory = GetComponent<UWInventory>();
        if (mOVitals != null && mOData != null)
        {
            UWArmourProtection.Compute(lOInventory != null ? lOInventory.Model : null, mOData, mOVitals.ActiveSpells, mOStatus);
            mOVitals.StealthBonus = mOStatus.StealthBonus;
        }
        if (UWScene.PlayerMovement != null)
        {
            UWScene.PlayerMovement.MagicalMotionAbilities = mOStatus.MotionAbilities;
        }
        if (UWScene.Lighting != null)
        {
            UWScene.Lighting.MagicBrightness = mOStatus.Brightness;
        }
    }

    /// <summary>Something changed what the worn things give (a gaze, a pearl): the status is worked out again.</summary>
    public void OnStatusPassDue()
    {
        RefreshStatus();
    }

    /// <summary>One blow against the character, through the damage pipeline.</summary>
    public void Damage(UWDamageRequest pORequest)
    {
        UWDamagePipeline.Apply(Vitals, in pORequest);
    }

    /// <summary>The height of the character's feet (ZPos).</summary>
    public int GetFeetZPos()
    {
        return FeetZPos;
    }

    /// <summary>How tall the player's body is, from the common properties of the player object (127).</summary>
    public int GetBodyHeightZ()
    {
        UWCommonObjectProperties.Entry lOEntry;
        return mOData == null || mOData.CommonObjectProperties == null
            || !mOData.CommonObjectProperties.TryGet(UWPlayerMotion.PlayerItemId, out lOEntry) ? 0 : lOEntry.Height;
    }

    public int GetArmourAt(int piPart)
    {
        return piPart < 0 || piPart >= mOStatus.Armour.Length ? 0 : mOStatus.Armour[piPart];
    }

    public int GetProtectionAt(int piPart)
    {
        return piPart < 0 || piPart >= mOStatus.Protection.Length ? 0 : mOStatus.Protection[piPart];
    }

    public int DamageTypeProof => mOStatus.DamageTypeProof;

    /// <summary>The defence the hit check rolls against: the defence skill with the readied weapon's.</summary>
    public int DefenceCheck => mOVitals != null ? UWPlayerCritterRow.GetDefence(mOVitals.Defence, mOVitals.GetSkill(mOStatus.WeaponSkill)) : 0;

    // ---- IUWVitalsHost ----

    public int WornRegeneration => mOStatus.RegenerationBits;

    public int DungeonLevelIndex => UWScene.LevelLoader != null ? UWScene.LevelLoader.CurrentLevelIndex : -1;

    public int PlayerTileX => UWScene.LevelLoader != null && UWScene.LevelLoader.CurrentLevel != null
        ? UWScene.LevelLoader.WorldPositionToTile(transform.position).X : -1;

    public bool IsMoving => UWScene.PlayerMovement != null && UWScene.PlayerMovement.IsMoving;

    public float MovementFraction => UWScene.PlayerMovement != null ? UWScene.PlayerMovement.MomentumFraction : 0f;

    public bool IsInMotionState
    {
        get
        {
            UWPlayerMovement lOMovement = UWScene.PlayerMovement;
            if (lOMovement != null && (lOMovement.IsOnLava || lOMovement.IsHovering || lOMovement.IsInWater))
            {
                return true;
            }
            UWScreenShake lOShake = GetComponent<UWScreenShake>();
            return lOShake != null && lOShake.IsShaking;
        }
    }

    private int FeetZPos => UWScene.PlayerMovement != null ? UWScene.PlayerMovement.FeetZPos : 0;

    private void fOnDamaged(UWDamageRequest pORequest, UWDamageOutcome pOOutcome)
    {
        if (!pOOutcome.Landed || pORequest.FlashColour == -1)
        {
            return;
        }
        UWWorld lOWorld = UWScene.World;
        if (lOWorld != null)
        {
            lOWorld.Presentation.FlashWindow(pORequest.FlashColour, pORequest.FlashSeconds);
        }
    }

    private void fOnFiveMinuteBlock()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        if (lOLoader == null || lOLoader.CurrentLevel == null)
        {
            return;
        }
        if (UWRespawnRules.RollOpportunity())
        {
            UWTriggerSystem.RespawnCreatures(lOLoader, false);
        }
        UWLevelExit.YearlyCheckup(lOLoader.TileQueries);
    }

    /// <summary>No hit points left: a talisman spares, the silver tree brings back, or it is the end.</summary>
    private void fOnDied()
    {
        if (mbDying)
        {
            return;
        }
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        int liLevel = lOLoader != null ? lOLoader.CurrentLevelIndex : 0;
        int liLevels = lOLoader != null ? lOLoader.LevelCount : 0;
        switch (UWDeathRules.Decide(fTalismansCarried(), UWGameFlags.SilverTreeLevel, liLevel, liLevels))
        {
            case UWDeathRules.Outcome.Spared:
                mOVitals.ApplyConversationValues(mOVitals.Hunger, UWDeathRules.SparedVitality, mOVitals.CurrentMana, 0);
                break;
            case UWDeathRules.Outcome.Resurrect:
                fResurrect(lOLoader);
                break;
            default:
                mbDying = true;
                StartCoroutine(fFinalDeath());
                break;
        }
    }

    private int fTalismansCarried()
    {
        UWInventory lOInventory = GetComponent<UWInventory>();
        int liCount = 0;
        if (lOInventory == null || lOInventory.Model == null || mOData == null) return 0;
        foreach (UWObject lOItem in lOInventory.Model.EnumerateAll())
        {
            if (lOItem != null && UWTalismans.GetName(lOItem.ID, mOData.Strings) != null) liCount++;
        }
        return liCount;
    }

    /// <summary>Back to life beside the silver tree, an eighth of the experience poorer.</summary>
    private void fResurrect(UWLevelLoader pOLoader)
    {
        int liTreeLevel = UWGameFlags.SilverTreeLevel - 1;
        mOVitals.ChangeExperience(-UWDeathRules.ExperienceLoss(mOVitals.Experience), liTreeLevel);
        mOVitals.EndAllSpells();
        mOVitals.ApplyConversationValues(mOVitals.Hunger, UWDeathRules.ResurrectionHitPoints(mOVitals.MaxHP),
            UWDeathRules.ResurrectionMana(mOVitals.MaxMana), 0);
        UWTilePos lOTree = pOLoader != null ? pOLoader.FindObjectTile(liTreeLevel, UWObjectIds.SilverTree) : new UWTilePos(-1, -1);
        if (pOLoader != null && lOTree.IsOnMap)
        {
            pOLoader.TravelTo(liTreeLevel, lOTree.X, lOTree.Y);
        }
    }

    private IEnumerator<object> fFinalDeath()
    {
        UWGameClock.Hold("death");
        UWIntroPlayer lOPlayer = UWScene.IntroPlayer;
        bool lbDone = false;
        if (lOPlayer != null)
        {
            lOPlayer.PlayCutscene(FinalDeathCutscene, () => lbDone = true);
        }
        while (lOPlayer != null && lOPlayer.IsPlaying && !lbDone)
        {
            yield return null;
        }
        UWGameStart.LeaveToMainMenu();
    }
}
