/*
 * Keeps the player's vitals in step with the second game's player file, frame by frame. Update
 * takes the session's player file and builds a fresh UWPlayerVitals whenever that file object
 * changes. Each frame it reads values back from the record, counts down paralysis and runs one
 * vitals tick and one inventory burn tick per clock tick. When ticks elapsed it writes the results
 * back to the record. One shared armour Status, refilled in place by RefreshStatus, feeds defence,
 * armour, stealth, motion, lighting and the Defender handed to combat, while events from the
 * vitals are routed to messages, shakes, day steps, damage and music.
 */
using System;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

public sealed class UWVitalsUw2 : MonoBehaviour, IUWVitalsHost
{
    /// <summary>
    /// Advance turns frame time into a count of whole ticks; Update runs that many vitals ticks and
    /// may run none in a given frame.
    /// </summary>
    private readonly UWTickClock mOClock = new UWTickClock(20f);
    /// <summary>
    /// A single Status instance that Compute fills in place, so every reader sees the result of the
    /// latest RefreshStatus.
    /// </summary>
    private readonly UWArmourProtection.Status mOStatus = new UWArmourProtection.Status();
    private UWPlayerVitals mOVitals;
    private UWPlayerFile mOFile;
    private DataImport mOData;
    private Defender mODefender;
    /// <summary>
    /// Set by the ActiveSpellsChanged handler and cleared by the next Update that acts on it.
    /// </summary>
    private bool mbSpellsChanged;
    private bool mbRoaming;
    private UWRoamingSight mORoamingSight;
    private bool mbTimeFrozen;
    /// <summary>
    /// Fraction of a second carried between frames, so paralysis drops one whole second at a time.
    /// </summary>
    private float mfParalysisSeconds;
    /// <summary>
    /// Schedule time of the last quietness tick; starts at zero.
    /// </summary>
    private long mlLastNoiseTicks;
    private bool mbFirstStatusDone;
    private const int ValorBase = 10;
    private const int ValorCastingDivisor = 5;
    private const int PoisonWeaponBase = 30;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this instance.
    /// </summary>
    public static UWVitalsUw2 Current { get; private set; }

    public IUWAttackDefender Combatant
    {
        get
        {
            // Refreshes status first so the defender reads current gear; the Defender is created
            // once and reused.
            RefreshStatus();
            return mODefender ?? (mODefender = new Defender(this));
        }
    }

    public void RefreshStatus()
    {
        UWInventoryModel oInventory = UWGameScreenUw2.Current != null
            ? UWGameScreenUw2.Current.Inventory : null;
        // Before fStart has run, Compute is skipped, but movement and lighting still receive
        // whatever mOStatus already holds.
        if (mOVitals != null)
        {
            UWArmourProtection.Compute(oInventory, mOData, mOVitals.ActiveSpells, mOStatus);
            mOVitals.StealthBonus = mOStatus.StealthBonus;
        }
        if (UWScene.PlayerMovement != null)
            UWScene.PlayerMovement.MagicalMotionAbilities = mOStatus.MotionAbilities;
        if (UWScene.Lighting != null)
            UWScene.Lighting.MagicBrightness = mOStatus.Brightness;
    }

    public Transform EyeTransform => UWViewpoint.Current != null
        ? UWViewpoint.Current.transform : null;

    public int FeetZPos => UWScene.PlayerMovement != null
        ? UWScene.PlayerMovement.FeetZPos : 0;

    public int BodyHeightZ
    {
        get
        {
            UWCommonObjectProperties.Entry oEntry;
            // Returns 0 when the data, the property table or entry 127 is missing.
            return mOData == null || mOData.CommonObjectProperties == null
                || !mOData.CommonObjectProperties.TryGet(127, out oEntry)
                    ? 0 : oEntry.Height;
        }
    }

    private int fDefence => UWPlayerCritterRow.GetDefence(
        mOVitals.Defence, mOVitals.GetSkill(mOStatus.WeaponSkill));

    public bool IsParalysed => mOFile != null && UWPlayerRecordUw2.Paralysis(mOFile) != 0;

    public static bool PlayerParalysed => Current != null && Current.IsParalysed;

    public static bool PlayerAsleepInVoid => UWGameSession.Current != null
        && UWVoidRulesUw2.IsAsleepInVoid(UWGameSession.Current.PlayerFileUw2);

    private void fTickParalysis()
    {
        // Example: the record holds 3, the carry is 0.7 and the frame is 0.5. The carry becomes
        // 1.2, one second is taken, 0.2 is kept and 2 is written. While options are open the
        // countdown pauses with its carry intact.
        int iSeconds = UWPlayerRecordUw2.Paralysis(mOFile);
        if (iSeconds <= 0 || UWGameScreenUw2.IsOptionsOpen)
        { if (iSeconds <= 0) mfParalysisSeconds = 0f; return; }
        mfParalysisSeconds += Time.deltaTime;
        while (mfParalysisSeconds >= 1f && iSeconds > 0)
        { mfParalysisSeconds -= 1f; iSeconds--; }
        UWPlayerRecordUw2.SetParalysis(mOFile, iSeconds);
    }

    public UWPlayerVitals Vitals => mOVitals;

    private void Awake() { Current = this; }

    private void OnDestroy() { if (Current == this) Current = null; }

    private void Update()
    {
        UWPlayerFile oFile = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;
        UWLevelLoader oLoader = UWScene.LevelLoader;
        if (oFile == null || oLoader == null || oLoader.UWDataImporter == null)
            return;
        // Compares by reference, so a different file object rebuilds the vitals and rewires every
        // handler.
        if (oFile != mOFile)
            fStart(oFile, oLoader.UWDataImporter);

        // The record is read before ticking so that values changed in the record since the last
        // frame win over the vitals' own.
        fTakeFromRecord();
        fTickParalysis();
        int iTicks = mOClock.Advance(Time.deltaTime);
        UWInventoryModel oInventory = UWGameScreenUw2.Current != null
            ? UWGameScreenUw2.Current.Inventory : null;
        // The first refresh waits until an inventory exists, since Compute reads the worn items
        // from it.
        if (!mbFirstStatusDone && oInventory != null)
        { mbFirstStatusDone = true; RefreshStatus(); }
        for (int i = 0; i < iTicks; i++)
        {
            mOVitals.RunGameTick(5120, DamageTypeProof);
            if (oInventory != null)
                oInventory.BurnTick(1, mOVitals.TickInCycle);
        }
        // Runs after the ticks so that a pass requested during them is handled in the same frame.
        fRunStatusPass();

        // Spell changes are written at once, and roaming sight is started or stopped to match the
        // latest flags.
        if (mbSpellsChanged)
        {
            mbSpellsChanged = false;
            UWPlayerRecordUw2.WriteActiveSpells(mOFile, mOVitals.ActiveSpells);
            if (mbRoaming)
                BeginRoamingSight(false);
            else if (mORoamingSight != null)
                mORoamingSight.Stop();
            if (UWScene.Lighting != null)
                UWScene.Lighting.RoamingSightLight = mbRoaming;
            if (UWGameScreenUw2.Current != null)
                UWGameScreenUw2.Current.ShowRuneState();
        }
        // Status refresh and the full record write happen only in frames where at least one tick
        // ran.
        if (iTicks > 0)
        {
            RefreshStatus();
            mOVitals.StealthBonus = mOStatus.StealthBonus;
            WriteToRecord();
        }
        fTickQuietness();
    }

    private void fTickQuietness()
    {
        // Session is non-null here because Update returned early without it. Example: last 100,
        // now 130 gives 30; a clock that went backwards gives 0, and a gap too large for an int is
        // clamped to int.MaxValue.
        long lNow = UWGameSession.Current.Schedule.Now;
        int iOld = lNow >= mlLastNoiseTicks
            ? (int)Math.Min(int.MaxValue, lNow - mlLastNoiseTicks) : 0;
        mlLastNoiseTicks = lNow;
        mOVitals.TickQuietness(iOld);
    }

    private void fStart(UWPlayerFile pOFile, DataImport pOData)
    {
        mOFile = pOFile;
        mOData = pOData;
        mOVitals = new UWPlayerVitals(this);
        // Cleared so the new file gets its own first status refresh once an inventory exists.
        mbFirstStatusDone = false;
        mOVitals.MessageDue += UWGameScreenUw2.Say;
        mOVitals.VitalsChanged += WriteToRecord;
        mOVitals.ExperienceChanged += fExperienceChanged;
        mOVitals.CombatShakeDue += UWScreenShake.ShakeOnDamage;
        mOVitals.UnsteadyShakeDue += fShakeUnsteady;
        mOVitals.DayStepDue += fStepDay;
        mOVitals.StatusPassDue += RequestStatusPass;
        mOVitals.Damaged += fOnDamaged;
        mOVitals.KillRewarded += fOnKill;
        mOVitals.FiveMinuteBlockDue += fOnFiveMinuteBlock;
        // The swim check also drives the Killorn countdown and the void sleep, waking the player
        // when TickSleep returns true.
        mOVitals.SwimCheckDue += () =>
        {
            if (UWScene.PlayerTerrain != null)
                UWScene.PlayerTerrain.RunSwimCheck();
            fKillornCountdown();
            if (UWVoidRulesUw2.TickSleep(mOFile))
                UWSleepUw2.WakeFromVoid();
        };
        mOVitals.IdentificationReset += UWCharacter.ResetWorldIdentification;
        // Only the roaming sight and time-freeze flags are kept; hastened and telekinesis are
        // ignored here.
        mOVitals.ActiveSpellsChanged += (pbHastened, pbRoamingSight, pbTimeFrozen, pbTelekinesis) =>
        {
            mbSpellsChanged = true;
            mbRoaming = pbRoamingSight;
            mbTimeFrozen = pbTimeFrozen;
        };
        // A static hook, so combat reads armour from whichever instance ran fStart last.
        UWCombatVariantUw2.PlayerArmour = GetArmourAt;
        // Handlers are attached first, so any event Initialise raises is already routed.
        mOVitals.Initialise(pOData, UWPlayerVitals.StartValues.Default,
            UWPlayerData.FromSecondGame(pOFile));
    }

    private void fOnFiveMinuteBlock()
    {
        UWLevelLoader oLoader = UWScene.LevelLoader;
        // Without a loaded level, neither respawn nor the checkup runs.
        if (oLoader == null || oLoader.CurrentLevel == null)
            return;
        if (UWRespawnRules.RollOpportunity())
            UWTriggerSystem.RespawnCreatures(oLoader, false);
        UWLevelExit.YearlyCheckup(oLoader.TileQueries);
    }

    public void BeginRoamingSight(bool pbWithoutSpell)
    {
        // The component is found or added only once, along with its spell-ender and pointer
        // callbacks.
        if (mORoamingSight == null)
        {
            mORoamingSight = gameObject.GetComponent<UWRoamingSight>();
            if (mORoamingSight == null)
                mORoamingSight = gameObject.AddComponent<UWRoamingSight>();
            mORoamingSight.SpellEnder = () =>
            {
                if (mOVitals != null)
                    mOVitals.EndSpellEffect(11, 1);
            };
            mORoamingSight.PointerCell = fRoamingPointerCell;
        }
        Transform oPlayer = UWScene.Player != null ? UWScene.Player.transform : null;
        Camera oCamera = Camera.main;
        // Starts at the player, else the main camera, else the origin, and faces along the
        // camera's yaw or 0.
        Vector3 oPosition = oPlayer != null ? oPlayer.position
            : (oCamera != null ? oCamera.transform.position : Vector3.zero);
        float fHeading = oCamera != null ? oCamera.transform.eulerAngles.y : 0f;
        mORoamingSight.Begin(oPosition, fHeading, pbWithoutSpell);
    }

    // The cell the pointer is over in the view, within the screen's own 3x3.
    private static bool fRoamingPointerCell(out int piColumn, out int piRow)
    {
        // The centre cell (1, 1) is what callers get whenever this returns false.
        piColumn = 1;
        piRow = 1;
        UWGameScreenUw2 oScreen = UWGameScreenUw2.Current;
        if (oScreen == null || !UWPointer.HasMouse || !UWPointer.LeftHeld
            || !oScreen.IsInViewWindow(UWPointer.Position))
            return false;
        // Example: across 0.5 gives floor(1.5) = 1; height 0.9 gives floor(0.3) = 0, so row 0 is
        // the top. A value of exactly 1.0 gives 3 and is clamped to 2.
        piColumn = Mathf.Clamp(Mathf.FloorToInt(
            oScreen.ViewAcrossOf(UWPointer.Position) * 3f), 0, 2);
        piRow = Mathf.Clamp(Mathf.FloorToInt(
            (1f - oScreen.ViewHeightOf(UWPointer.Position)) * 3f), 0, 2);
        return true;
    }

    private void fOnDamaged(UWDamageRequest pORequest, UWDamageOutcome pOOutcome)
    {
        // Music hears of damage only when the request asks for it and the player survived.
        if (pORequest.TellsMusic && !pOOutcome.Died)
            UWAudioService.MusicUw2?.PlayerDamaged(
                mOVitals.CurrentHP, mOVitals.MaxHP, false);
        // The window flashes only for a blow that landed with a colour other than -1.
        if (!pOOutcome.Landed || pORequest.FlashColour == -1)
            return;
        UWWorld oWorld = UWWorld.Of(UWScene.LevelLoader);
        if (oWorld != null)
            oWorld.Presentation.FlashWindow(pORequest.FlashColour, pORequest.FlashSeconds);
    }

    private void fOnKill(bool pbRewarded)
    {
        UWAudioService.MusicUw2?.Request(6);
    }

    /// <summary>
    /// While the countdown is active, the screen shakes on each swim-check tick. On Crash, all
    /// scheduled events run and the player takes a plain 255-point hit.
    /// </summary>
    private void fKillornCountdown()
    {
        UWVoidRulesUw2.CountdownEnum eState = UWVoidRulesUw2.KillornCountdown(
            mOFile, mbTimeFrozen);
        // None means no countdown is running, so there is neither shake nor crash.
        if (eState == UWVoidRulesUw2.CountdownEnum.None)
            return;
        UWScreenShake oShake = UWScreenShake.Ensure();
        if (oShake != null)
            oShake.Shake(1, 88);
        if (eState != UWVoidRulesUw2.CountdownEnum.Crash)
            return;
        Debug.Log("[Session] Killorn Keep crashes.");
        // All scheduled events are flushed before the crash damage is dealt.
        UWScheduleHostUw2.RunAll(null);
        UWWorld oWorld = UWWorld.Of(UWScene.LevelLoader);
        if (oWorld != null)
        {
            UWDamageRequest oRequest = UWDamageRequest.Plain(255, 0);
            oWorld.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(ref oRequest));
        }
    }

    private void fStepDay()
    {
        // The record's day clock steps before the schedule host does.
        UWPlayerRecordUw2.StepDayClock(mOFile);
        UWScheduleHostUw2.StepDay();
    }

    private void fShakeUnsteady(int piDuration)
    {
        UWScreenShake oShake = UWScreenShake.Ensure();
        if (oShake != null)
            oShake.Shake(1, piDuration);
    }

    private void fExperienceChanged(bool pbLevel)
    {
        // On a level gain the new maxima are stored before the general write.
        if (pbLevel)
            UWPlayerRecordUw2.WriteMaxima(mOFile, mOVitals.MaxHP, mOVitals.MaxMana);
        WriteToRecord();
    }

    private void fTakeFromRecord()
    {
        int iHunger = mOFile.Record[57];
        int iHealth = UWPlayerRecordUw2.Vitality(mOFile);
        int iMana = UWPlayerRecordUw2.Mana(mOFile);
        int iPoison = UWPlayerRecordUw2.Poison(mOFile);
        // All four values are applied together, and only when any of them differs from the vitals.
        if (iHunger != mOVitals.Hunger || iHealth != mOVitals.CurrentHP
            || iMana != mOVitals.CurrentMana || iPoison != mOVitals.Poison)
            mOVitals.ApplyConversationValues(iHunger, iHealth, iMana, iPoison);
        // The game clock is compared and taken on its own, separately from the four values above.
        if (UWPlayerRecordUw2.GameClock(mOFile) != mOVitals.ClockValue)
            mOVitals.TakeClock(UWPlayerRecordUw2.GameClock(mOFile));
    }

    public void WriteToRecord()
    {
        // Does nothing until fStart has set both the file and the vitals.
        if (mOFile == null || mOVitals == null)
            return;
        UWPlayerRecordUw2.WriteVitals(mOFile, mOVitals.Hunger, mOVitals.CurrentHP,
            mOVitals.CurrentMana, mOVitals.Poison, mOVitals.Fatigue, mOVitals.MealHealCounter,
            mOVitals.Counter3C, mOVitals.ClockValue);
        UWPlayerRecordUw2.WriteDrink(mOFile, mOVitals.Intoxication,
            mOVitals.Hallucination);
        UWPlayerRecordUw2.WriteActiveSpells(mOFile, mOVitals.ActiveSpells);
        UWPlayerRecordUw2.WriteExperience(mOFile, mOVitals.Experience, mOVitals.Level,
            mOVitals.SkillPoints, mOVitals.SkillPointsTotal);
    }

    public void WriteSkillsToRecord()
    {
        if (mOFile == null || mOVitals == null)
            return;
        // Skills go first, then maxima, then the rest of the vitals.
        UWPlayerRecordUw2.WriteSkills(mOFile, mOVitals.GetSkillByNumber);
        UWPlayerRecordUw2.WriteMaxima(mOFile, mOVitals.MaxHP, mOVitals.MaxMana);
        WriteToRecord();
    }

    public int DungeonLevelIndex => UWScene.LevelLoader != null
        ? UWScene.LevelLoader.CurrentLevelIndex : -1;

    /// <summary>
    /// Returns -1 when no level is loaded or there is no viewpoint.
    /// </summary>
    public int PlayerTileX => UWScene.LevelLoader != null
        && UWScene.LevelLoader.CurrentLevel != null && UWViewpoint.Current != null
        ? UWScene.LevelLoader.WorldPositionToTile(UWViewpoint.Current.transform.position).X : -1;

    public int WornRegeneration => mOStatus.RegenerationBits;

    public bool IsMoving => UWScene.PlayerMovement != null && UWScene.PlayerMovement.IsMoving;

    public float MovementFraction => UWScene.PlayerMovement != null
        ? UWScene.PlayerMovement.MomentumFraction : 0f;

    public bool IsInMotionState
    {
        get
        {
            UWPlayerMovement oMovement = UWScene.PlayerMovement;
            // Lava, hovering, or water without bit 8 of the magical motion abilities count as
            // motion; otherwise any running screen shake does.
            if (oMovement != null
                && (oMovement.IsOnLava || oMovement.IsHovering
                    || (oMovement.IsInWater
                        && (oMovement.MagicalMotionAbilities & 8) == 0)))
                return true;
            UWScreenShake oShake = UWScreenShake.Ensure();
            return oShake != null && oShake.IsShaking;
        }
    }

    private bool mbStatusPassDue;

    /// <summary>
    /// Only sets a flag, so several requests in one frame lead to a single pass.
    /// </summary>
    public void RequestStatusPass() { mbStatusPassDue = true; }

    private void fRunStatusPass()
    {
        if (!mbStatusPassDue)
            return;
        mbStatusPassDue = false;
        RefreshStatus();
        // After the refresh, a positive curse dice count is dealt to the vitals as curse damage.
        if (mOStatus.CurseDice > 0)
        {
            UWDamageRequest oRequest = UWDamageRequest.Curse(mOStatus.CurseDice);
            UWDamagePipeline.Apply(mOVitals, ref oRequest);
        }
    }

    public bool IsChargingAttack => false;

    public int GetArmourAt(int piPart)
    {
        // Any part outside the Armour array gives 0.
        if (piPart < 0 || piPart >= mOStatus.Armour.Length)
            return 0;
        return mOStatus.Armour[piPart];
    }

    public int DamageTypeProof => mOStatus.DamageTypeProof;

    public UWArmourProtection.Status WornStatus => mOStatus;

    public int DefenceCheck => fDefence;

    /// <summary>
    /// Integer division applies to the skill alone. Example: melee skill 17 gives 10 + 17 / 5 = 13.
    /// </summary>
    public int Valor => mOStatus.HasValor && mOVitals != null
        ? ValorBase + mOVitals.GetSkill(UWPlayerData.Skill.OffenceMelee)
            / ValorCastingDivisor
        : 0;

    /// <summary>
    /// Example: melee skill 12 gives 12 + 30 = 42.
    /// </summary>
    public int PoisonWeaponShare => mOStatus.HasPoisonWeapon && mOVitals != null
        ? mOVitals.GetSkill(UWPlayerData.Skill.OffenceMelee) + PoisonWeaponBase
        : 0;

    /// <summary>
    /// Holds no state of its own and reads the owner's status and vitals live at each call.
    /// </summary>
    private sealed class Defender : IUWAttackDefender
    {
        private readonly UWVitalsUw2 mOOwner;
        public Defender(UWVitalsUw2 pOOwner) { mOOwner = pOOwner; }

        public UWDefenderKind DefenderKind => UWDefenderKind.ThePlayer;

        public int Defence => mOOwner.fDefence;

        public int ProtectionAt(int piPart)
        {
            // Reads the Protection array, which is separate from the Armour array behind ArmourAt.
            var oProtection = mOOwner.mOStatus.Protection;
            return piPart >= 0 && piPart < oProtection.Length ? oProtection[piPart] : 0;
        }

        public int ArmourAt(int piPart) { return mOOwner.GetArmourAt(piPart); }

        public bool IsArmourMetalAt(int piPart)
        {
            UWInventoryModel oInventory = UWGameScreenUw2.Current != null
                ? UWGameScreenUw2.Current.Inventory : null;
            if (oInventory == null)
                return false;
            UWArmorItemMap.BodySlot eBody;
            // Part 0 is the head, 1 the torso and 2 the legs; any other value, negative ones
            // included, maps to the feet.
            switch (piPart)
            {
                case 0: eBody = UWArmorItemMap.BodySlot.Head; break;
                case 1: eBody = UWArmorItemMap.BodySlot.Torso; break;
                case 2: eBody = UWArmorItemMap.BodySlot.Leg; break;
                default: eBody = UWArmorItemMap.BodySlot.Foot; break;
            }
            UWObject oArmour = oInventory.GetEquipped(eBody);
            // Counts as metal only when something is equipped in that slot and it is not leather.
            return oArmour != null && !UWCritterCombat.IsLeatherArmour((int)oArmour.ID);
        }

        public void OnCriticalHit(int piPart)
        {
            // Wear is passed on only while an attack component exists.
            if (UWAttackUw2.Current != null)
                UWAttackUw2.Current.WearOnCriticalHit(piPart);
        }
    }
}
