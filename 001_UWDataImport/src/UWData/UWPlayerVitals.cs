namespace UWDataImport.UWData;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's living state while the game runs: attributes, skills, hit points, mana, hunger,
/// fatigue, poison, drink, experience and the active spells. It is taken from the player record
/// by Initialise and moved on by the player tick (RunGameTick); the host writes it back to the
/// record when VitalsChanged says so. The numbers the tick reads are in the current rules.
/// </summary>
public sealed class UWPlayerVitals
{
    // The original rule values; UWRules starts from these.
    public const int HungerPerBlockBase = 3;
    public const int HungerPerBlockRoll = 4;
    public const int NaturalHealingDifficulty = 15;
    public const int ManaRegenerationDifficulty = 10;
    public const int MaxMealHeal = 8;
    public const int MealHealBlocksPerPoint = 8;
    public const int DrinkHealAmount = 2;
    public const int DrinkShakeBase = 10;
    public const int ToadstoolPoison = 4;
    public const int ToadstoolPoisonLimit = 13;
    public const int SleepFlatMana = 6;
    public const int SleepIntoxicationRelief = 32;
    public const int InterruptedSleepIntoxicationRelief = 16;

    /// <summary>
    /// The roll range of a skill raise's extra point by governing attribute: Strength, Dexterity,
    /// Intelligence.
    /// </summary>
    public static readonly int[] msSkillRollRange = { 30, 30, 30 };

    // The record's ranges.
    public const int MaxByte = 255;
    public const int MaxPoison = 15;
    public const int MaxIntoxication = 63;
    public const int MaxHallucination = 3;
    public const int MaxSkill = 30;
    public const int MaxActiveSpells = 3;

    // Game clock ticks (256 a second) of a minute, a five-minute block and a day step.
    public const int MinuteClock = 60 * 256;
    public const int BlockClock = 5 * MinuteClock;
    public const int DayStepClock = UWPlayerRecordUw2.DayStepClock;

    // Drunk enough to stagger, and how long a noise takes to fade by one (scheduler ticks).
    public const int UnsteadyFrom = 16;
    public const int NoiseFadeTicks = 64;

    // The active effects of class 11 the world watches.
    public const int MotionSpellClass = 11;
    public const int FreezeTimeEffect = 0;
    public const int RoamingSightEffect = 1;
    public const int SpeedEffect = 2;
    public const int TelekinesisEffect = 3;

    // The attribute each record skill goes with: 0 Strength, 1 Dexterity, 2 Intelligence.
    internal static readonly int[] GoverningAttribute = { 0, 1, 0, 0, 0, 0, 1, 2, 2, 2, 1, 2, 2, 1, 1, 2, 1, 1, 2, 0 };

    public enum StartValues
    {
        // As the record holds them.
        Default
    }

    public enum DrinkResult
    {
        Nothing,
        Refreshing,
        PassedOut
    }

    private readonly int[] miSkills = new int[UWCharacterSheet.SkillEntries];
    private readonly List<UWActiveSpellEffect> mOSpells = new List<UWActiveSpellEffect>(MaxActiveSpells);
    private DataImport mOData;
    private string msName = string.Empty;
    private int miDamageThisTick;
    private int miNoise;
    private int miNoiseTicks;

    public UWPlayerVitals(IUWVitalsHost pIHost)
    {
        Host = pIHost;
    }

    public IUWVitalsHost Host { get; }

    public event Action<string> MessageDue;
    public event Action VitalsChanged;
    public event Action<bool> ExperienceChanged;
    public event Action<int> CombatShakeDue;
    public event Action<int> UnsteadyShakeDue;
    public event Action DayStepDue;
    public event Action StatusPassDue;
    public event Action<UWDamageRequest, UWDamageOutcome> Damaged;
    public event Action<bool> KillRewarded;
    public event Action FiveMinuteBlockDue;
    public event Action SwimCheckDue;
    public event Action IdentificationReset;
    // Hastened, roaming sight, time frozen, telekinesis.
    public event Action<bool, bool, bool, bool> ActiveSpellsChanged;
    public event Action Died;

    public int Strength { get; private set; }
    public int Dexterity { get; private set; }
    public int Intelligence { get; private set; }
    public int CurrentHP { get; private set; }
    public int MaxHP { get; private set; }
    public int CurrentMana { get; private set; }
    public int MaxMana { get; private set; }
    // 255 is full, 0 starving.
    public int Hunger { get; private set; }
    // Rises while awake; a night takes it off.
    public int Fatigue { get; private set; }
    public int Poison { get; private set; }
    public int Intoxication { get; private set; }
    public int Hallucination { get; private set; }
    // Five-minute blocks since the last meal, which the next meal heals by.
    public int MealHealCounter { get; private set; }
    // The player ticks counted so far (record byte 0x3C); the long cycle runs on it.
    public int Counter3C { get; private set; }
    public int ClockValue { get; private set; }
    public int Level { get; private set; }
    // In tenths.
    public int Experience { get; private set; }
    public int SkillPoints { get; private set; }
    public int SkillPointsTotal { get; private set; }
    public bool IsEasyDifficulty { get; private set; }
    // The stealth bits of what is worn, set by the host's status pass.
    public int StealthBonus { get; set; }
    public bool LogExperience { get; set; }
    // Moves whenever the active spells change.
    public int ActiveSpellVersion { get; private set; }

    public IReadOnlyList<UWActiveSpellEffect> ActiveSpells => mOSpells;

    public int Attack => miSkills[0];
    public int Defence => miSkills[1];

    public bool HasTelekinesis => fHasEffect(TelekinesisEffect);
    public bool HasSpeed => fHasEffect(SpeedEffect);
    public bool HasFrozenTime => fHasEffect(FreezeTimeEffect);

    public int TickInCycle => Counter3C % Math.Max(1, fVariant.LongCycleTicks);

    private static IUWPlayerVariant fVariant => UWGameSession.Current.Game.Player;

    /// <summary>
    /// Takes every value from the player's record. A player without a record leaves the vitals
    /// empty at level 1.
    /// </summary>
    public void Initialise(DataImport pOData, StartValues peStart, UWPlayerData pOPlayer)
    {
        mOData = pOData;
        mOSpells.Clear();
        Level = UWExperience.FirstLevel;
        UWPlayerFile lOFile = pOPlayer != null ? pOPlayer.PlayerFile : null;
        if (lOFile == null)
        {
            return;
        }
        msName = pOPlayer.Name;
        byte[] lyRecord = lOFile.Record;
        Strength = UWPlayerRecordUw2.Strength(lOFile);
        Dexterity = UWPlayerRecordUw2.Dexterity(lOFile);
        Intelligence = UWPlayerRecordUw2.Intelligence(lOFile);
        for (int liSkill = 0; liSkill < miSkills.Length; liSkill++)
        {
            miSkills[liSkill] = UWPlayerRecordUw2.Skill(lOFile, liSkill);
        }
        CurrentHP = UWPlayerRecordUw2.Vitality(lOFile);
        MaxHP = UWPlayerRecordUw2.MaxVitality(lOFile);
        CurrentMana = UWPlayerRecordUw2.Mana(lOFile);
        MaxMana = UWPlayerRecordUw2.MaxMana(lOFile);
        Hunger = lyRecord[UWPlayerRecordUw2.HungerOffset];
        Fatigue = lyRecord[UWPlayerRecordUw2.FatigueOffset];
        MealHealCounter = lyRecord[UWPlayerRecordUw2.FoodHealOffset];
        Counter3C = lyRecord[UWPlayerRecordUw2.FoodHealOffset + 1];
        Poison = UWPlayerRecordUw2.Poison(lOFile);
        Intoxication = UWPlayerRecordUw2.Drunk(lOFile);
        Hallucination = UWPlayerRecordUw2.Shrooms(lOFile);
        Level = Math.Max(UWExperience.FirstLevel, UWPlayerRecordUw2.CharacterLevel(lOFile));
        Experience = (int)UWPlayerRecordUw2.Experience(lOFile);
        SkillPoints = UWPlayerRecordUw2.SkillPoints(lOFile);
        SkillPointsTotal = lyRecord[UWPlayerRecordUw2.SkillPointsEarnedOffset];
        // The first game's record ends before the difficulty and the clock.
        IsEasyDifficulty = lyRecord.Length > UWPlayerRecordUw2.EasyOffset && lyRecord[UWPlayerRecordUw2.EasyOffset] != 0;
        ClockValue = lyRecord.Length >= UWPlayerRecordUw2.GameClockOffset + 4 ? UWPlayerRecordUw2.GameClock(lOFile) : 0;
        int liSpells = Math.Min(MaxActiveSpells, UWPlayerRecordUw2.ActiveSpellCount(lOFile));
        for (int liSpell = 0; liSpell < liSpells; liSpell++)
        {
            int liWord = UWPlayerRecordUw2.ActiveSpell(lOFile, liSpell);
            mOSpells.Add(new UWActiveSpellEffect(liWord & 15, (liWord >> 4) & 15, liWord >> 8));
        }
        ActiveSpellVersion++;
        fTellSpells();
    }

    // --- skills -----------------------------------------------------------

    public int GetSkill(UWPlayerData.Skill peSkill)
    {
        return GetSkillByNumber((int)peSkill + 2);
    }

    // Record skills 0 (Attack) to 19 (Swimming); any other number reads 0.
    public int GetSkillByNumber(int piSkill)
    {
        return piSkill >= 0 && piSkill < miSkills.Length ? miSkills[piSkill] : 0;
    }

    public void SetSkillByNumber(int piSkill, int piValue)
    {
        if (piSkill < 0 || piSkill >= miSkills.Length)
        {
            return;
        }
        miSkills[piSkill] = piValue & MaxByte;
        // The Mana skill sets the mana a player can hold.
        if (piSkill == (int)UWPlayerData.Skill.Mana + 2)
        {
            MaxMana = UWExperience.MaximumMana(miSkills[piSkill]);
        }
    }

    /// <summary>One point more, up to the skill's most; false when it was at the most already.</summary>
    public bool TryIncreaseSkill(int piSkill)
    {
        if (piSkill < 0 || piSkill >= miSkills.Length || miSkills[piSkill] >= MaxSkill)
        {
            return false;
        }
        SetSkillByNumber(piSkill, miSkills[piSkill] + 1);
        return true;
    }

    /// <summary>
    /// A skill point's advance: one point, and one more when a roll of the governing attribute's
    /// range comes up below half the attribute (UWSkillRaise decides how it rolls).
    /// </summary>
    public bool GrantSkillAdvance(int piSkill)
    {
        int liBefore = GetSkillByNumber(piSkill);
        if (!TryIncreaseSkill(piSkill))
        {
            return false;
        }
        int liAttribute = GoverningAttribute[piSkill];
        int[] liRanges = UWRules.Current.Experience.SkillRaise.ChanceRange;
        int liRange = liAttribute < liRanges.Length ? liRanges[liAttribute] : 0;
        int liValue = liAttribute == 0 ? Strength : liAttribute == 1 ? Dexterity : Intelligence;
        int liRoll = UWSkillRaise.Roll(liRange, piRange => (int)((long)UWRandom.Next(32768) * piRange / 32768),
            msName, Strength, Dexterity, Intelligence, piSkill, liBefore);
        if (liRange > 1 && liRoll < liValue / 2)
        {
            TryIncreaseSkill(piSkill);
        }
        if (LogExperience)
        {
            UWLog.Info("[Experience] skill " + piSkill + ": " + liBefore + " -> " + miSkills[piSkill]
                + " (roll " + liRoll + " of " + liRange + " against " + liValue / 2 + ")");
        }
        return true;
    }

    public void SpendSkillPoint()
    {
        SkillPoints = Math.Max(0, SkillPoints - 1);
    }

    // --- experience -------------------------------------------------------

    /// <summary>
    /// Adds experience (tenths) earned on a dungeon level: the game variant shapes the gain and
    /// decides whether it counts; a loss always counts and takes no level away.
    /// </summary>
    public void ChangeExperience(int piAmount, int piDungeonLevel)
    {
        fChangeExperience(piAmount, piDungeonLevel);
    }

    private bool fChangeExperience(int piAmount, int piDungeonLevel)
    {
        if (piAmount == 0)
        {
            return false;
        }
        UWExperienceGateEnum eGate = UWExperienceGateEnum.Count;
        int liGain = piAmount;
        if (piAmount > 0)
        {
            liGain = fVariant.ExperienceGain(piAmount, piDungeonLevel, Level);
            eGate = fVariant.ExperienceGate(UWRules.Current.Experience, Experience, liGain);
        }
        if (eGate == UWExperienceGateEnum.Ignore)
        {
            return false;
        }
        Experience = (int)Math.Max(0, Math.Min(int.MaxValue, (long)Experience + liGain));
        bool lbLevel = false;
        if (eGate == UWExperienceGateEnum.Count)
        {
            int liEarned = UWExperience.SkillPointsEarned(Experience);
            if (liEarned > SkillPointsTotal)
            {
                SkillPoints = Math.Min(MaxByte, SkillPoints + liEarned - SkillPointsTotal);
                SkillPointsTotal = Math.Min(MaxByte, liEarned);
            }
            int liLevel = UWExperience.LevelFor(Experience);
            if (liLevel > Level)
            {
                Level = liLevel;
                MaxHP = Math.Min(MaxByte, UWExperience.MaximumHealth(Strength, Level));
                lbLevel = true;
                MessageDue?.Invoke(UWText.General(mOData, fVariant.LevelUpString));
            }
        }
        if (LogExperience)
        {
            UWLog.Info("[Experience] " + piAmount + " on level " + piDungeonLevel + " counts " + liGain
                + " (" + eGate + "): " + Experience + ", level " + Level + ", " + SkillPoints + " points.");
        }
        ExperienceChanged?.Invoke(lbLevel);
        return true;
    }

    /// <summary>
    /// A kill's experience: the rules' factor times the creature's value plus two dice of it, a
    /// strong creature's scaled up by its roll.
    /// </summary>
    public void AwardKillExperience(UWObjectClassProperties.Critter pOStats, bool pbStrong, int piDungeonLevel)
    {
        int liValue = pOStats.Experience;
        int liAward = UWRules.Current.Experience.Kill.Factor * liValue + UWRandom.RollDice(2, liValue);
        if (pbStrong)
        {
            UWRulesCritter.StrongRules lORules = UWRules.Current.Critter.Strong;
            liAward = liAward * (lORules.ExperienceBase + UWRandom.Next(lORules.ExperienceRoll)) / lORules.ExperienceDivisor;
        }
        // The award counts whether or not anyone listens for it.
        bool lbCounted = fChangeExperience(liAward, piDungeonLevel);
        KillRewarded?.Invoke(lbCounted);
    }

    // --- hit points and mana ------------------------------------------------

    public void Heal(int piAmount)
    {
        if (piAmount <= 0 || CurrentHP <= 0)
        {
            return;
        }
        CurrentHP = Math.Min(MaxHP, CurrentHP + piAmount);
        VitalsChanged?.Invoke();
    }

    public void HealFully()
    {
        CurrentHP = MaxHP;
        VitalsChanged?.Invoke();
    }

    /// <summary>Restoration: full hit points, no poison, sober and clear-minded.</summary>
    public void Restore()
    {
        CurrentHP = MaxHP;
        Poison = 0;
        Intoxication = 0;
        Hallucination = 0;
        VitalsChanged?.Invoke();
    }

    public void SetMana(int piCurrent, int piMax)
    {
        MaxMana = Math.Max(0, piMax);
        CurrentMana = Math.Max(0, Math.Min(piCurrent, MaxMana));
        VitalsChanged?.Invoke();
    }

    public void SpendMana(int piAmount)
    {
        CurrentMana = Math.Max(0, CurrentMana - Math.Max(0, piAmount));
        VitalsChanged?.Invoke();
    }

    /// <summary>
    /// The mana spells and potions give sixteenths of the most: 3 a quarter, 7 a half, 15 all.
    /// </summary>
    public void RestoreManaFromSpell(int piMinorClass)
    {
        CurrentMana = Math.Min(MaxMana, CurrentMana + MaxMana * (piMinorClass + 1) / 16);
        VitalsChanged?.Invoke();
    }

    /// <summary>What a conversation or a wake sets straight; zero hit points is a death.</summary>
    public void ApplyConversationValues(int piHunger, int piHitPoints, int piMana, int piPoison)
    {
        Hunger = Math.Max(0, Math.Min(MaxByte, piHunger));
        CurrentMana = Math.Max(0, Math.Min(MaxByte, piMana));
        Poison = Math.Max(0, Math.Min(MaxPoison, piPoison));
        fSetHitPoints(Math.Min(MaxByte, piHitPoints));
        VitalsChanged?.Invoke();
    }

    public bool TakeHit(int piAmount, int piType)
    {
        miDamageThisTick += Math.Max(0, piAmount);
        return fSetHitPoints(CurrentHP - Math.Max(0, piAmount));
    }

    /// <summary>A backfire takes hit points down to the floor and never below it.</summary>
    public void TakeBackfire(int piDamage, int piFloor)
    {
        int liLeft = Math.Max(Math.Min(CurrentHP, piFloor), CurrentHP - Math.Max(0, piDamage));
        miDamageThisTick += CurrentHP - liLeft;
        fSetHitPoints(liLeft);
    }

    public bool TakeDrain(int piAmount)
    {
        return TakeHit(piAmount, 0);
    }

    /// <summary>The damage taken since the last call.</summary>
    public int TakeDamageThisTick()
    {
        int liDamage = miDamageThisTick;
        miDamageThisTick = 0;
        return liDamage;
    }

    public void TellDamaged(UWDamageRequest pORequest, UWDamageOutcome pOOutcome)
    {
        Damaged?.Invoke(pORequest, pOOutcome);
        VitalsChanged?.Invoke();
    }

    public void TellCombatShake(int piLevel)
    {
        CombatShakeDue?.Invoke(piLevel);
    }

    // True when this takes the player to zero.
    private bool fSetHitPoints(int piHitPoints)
    {
        bool lbWasAlive = CurrentHP > 0;
        CurrentHP = Math.Max(0, piHitPoints);
        if (lbWasAlive && CurrentHP == 0)
        {
            Died?.Invoke();
            return true;
        }
        return false;
    }

    // --- food, drink, poison ------------------------------------------------

    /// <summary>
    /// Eats food of this nutrition: refused (false) when the stomach cannot take it all. A meal
    /// heals a point per rules' blocks since the last one, up to the most.
    /// </summary>
    public bool ChangeHunger(int piNutrition)
    {
        if (piNutrition > 0 && Hunger + piNutrition > MaxByte)
        {
            return false;
        }
        Hunger = Math.Max(0, Math.Min(MaxByte, Hunger + piNutrition));
        if (piNutrition > 0)
        {
            UWRulesVitals.MealRules lORules = UWRules.Current.Vitals.Meal;
            int liHeal = Math.Min(lORules.MaxHeal, MealHealCounter / lORules.BlocksPerPoint);
            MealHealCounter = 0;
            Heal(liHeal);
        }
        VitalsChanged?.Invoke();
        return true;
    }

    /// <summary>What a night takes off: fatigue and drink, neither below zero.</summary>
    public void EaseAfterSleep(int piFatigue, int piIntoxication)
    {
        Fatigue = Math.Max(0, Fatigue - Math.Max(0, piFatigue));
        Intoxication = Math.Max(0, Intoxication - Math.Max(0, piIntoxication));
        VitalsChanged?.Invoke();
    }

    public void FeedTo(int piHunger)
    {
        Hunger = Math.Max(Hunger, Math.Min(MaxByte, piHunger));
        VitalsChanged?.Invoke();
    }

    /// <summary>
    /// A drink of this strength: past the most intoxication the drinker passes out; otherwise a
    /// critical Strength check against the intoxication refreshes.
    /// </summary>
    public DrinkResult Drink(int piStrength)
    {
        int liIntoxication = Intoxication + Math.Max(0, piStrength);
        Intoxication = Math.Min(MaxIntoxication, liIntoxication);
        VitalsChanged?.Invoke();
        if (liIntoxication > MaxIntoxication)
        {
            return DrinkResult.PassedOut;
        }
        if (UWSkillCheck.Check(Strength, Intoxication) == UWSkillCheck.ResultEnum.CriticalSuccess)
        {
            Heal(UWRules.Current.Vitals.Drink.HealAmount);
            return DrinkResult.Refreshing;
        }
        return DrinkResult.Nothing;
    }

    public void ShakeAfterPassingOut()
    {
        UnsteadyShakeDue?.Invoke(UWRules.Current.Vitals.Drink.ShakeBase + Intoxication / 6);
    }

    public void ApplyPoison(int piPoison)
    {
        Poison = Math.Max(0, Math.Min(MaxPoison, piPoison));
        VitalsChanged?.Invoke();
    }

    public void CurePoison()
    {
        Poison = 0;
        VitalsChanged?.Invoke();
    }

    public void StartHallucination()
    {
        SetHallucination(MaxHallucination);
    }

    public void SetHallucination(int piLevel)
    {
        Hallucination = Math.Max(0, Math.Min(MaxHallucination, piLevel));
        VitalsChanged?.Invoke();
    }

    // --- active spells ------------------------------------------------------

    /// <summary>
    /// Adds a timed effect; one already running takes the longer stability. False when all three
    /// places are taken.
    /// </summary>
    public bool TryAddActiveSpell(int piMajorClass, int piMinorClass, int piStability)
    {
        int liAt = fFindSpell(piMajorClass, piMinorClass);
        if (liAt >= 0)
        {
            mOSpells[liAt] = new UWActiveSpellEffect(piMajorClass, piMinorClass,
                Math.Max(mOSpells[liAt].Stability, piStability));
        }
        else if (mOSpells.Count >= MaxActiveSpells)
        {
            return false;
        }
        else
        {
            mOSpells.Add(new UWActiveSpellEffect(piMajorClass, piMinorClass, piStability));
        }
        fSpellsChanged();
        return true;
    }

    public void CancelActiveSpell(int piIndex)
    {
        if (piIndex < 0 || piIndex >= mOSpells.Count)
        {
            return;
        }
        mOSpells.RemoveAt(piIndex);
        fSpellsChanged();
    }

    public void EndSpellEffect(int piMajorClass, int piMinorClass)
    {
        CancelActiveSpell(fFindSpell(piMajorClass, piMinorClass));
    }

    public void EndAllSpells()
    {
        if (mOSpells.Count == 0)
        {
            return;
        }
        mOSpells.Clear();
        fSpellsChanged();
    }

    private int fFindSpell(int piMajorClass, int piMinorClass)
    {
        return mOSpells.FindIndex(o => o.MajorClass == piMajorClass && o.MinorClass == piMinorClass);
    }

    private bool fHasEffect(int piEffect)
    {
        return fFindSpell(MotionSpellClass, piEffect) >= 0;
    }

    private void fSpellsChanged()
    {
        ActiveSpellVersion++;
        fTellSpells();
        VitalsChanged?.Invoke();
    }

    private void fTellSpells()
    {
        ActiveSpellsChanged?.Invoke(fHasEffect(SpeedEffect), fHasEffect(RoamingSightEffect),
            fHasEffect(FreezeTimeEffect), fHasEffect(TelekinesisEffect));
    }

    // Each tick takes a point of stability off every effect; one at zero ends.
    private void fAgeSpells()
    {
        bool lbChanged = false;
        for (int liSpell = mOSpells.Count - 1; liSpell >= 0; liSpell--)
        {
            UWActiveSpellEffect lOSpell = mOSpells[liSpell];
            lbChanged = true;
            if (lOSpell.Stability <= 1)
            {
                mOSpells.RemoveAt(liSpell);
            }
            else
            {
                mOSpells[liSpell] = new UWActiveSpellEffect(lOSpell.MajorClass, lOSpell.MinorClass, lOSpell.Stability - 1);
            }
        }
        if (lbChanged)
        {
            ActiveSpellVersion++;
            fTellSpells();
        }
    }

    // --- noise and sight ----------------------------------------------------

    /// <summary>
    /// How loud the player is to creatures: the rules' base less Sneak, more for moving and for a
    /// motion state, plus what a recent noise still adds.
    /// </summary>
    public int Quietness
    {
        get
        {
            UWRulesCritter.NoiseRules lORules = UWRules.Current.Critter.Noise;
            int liSneak = GetSkill(UWPlayerData.Skill.Sneak);
            int liNoise = lORules.Base - liSneak / lORules.SneakDivisor;
            if (Host != null && Host.IsMoving)
            {
                liNoise += (int)(lORules.SpeedFactor * Host.MovementFraction) - lORules.MovingOffset;
            }
            if (Host != null && Host.IsInMotionState)
            {
                liNoise += lORules.MotionState;
            }
            // The first stealth bit halves what the steps make.
            if ((StealthBonus & 2) != 0)
            {
                liNoise /= 2;
            }
            return Math.Max(0, Math.Max(liNoise, miNoise));
        }
    }

    /// <summary>How plainly creatures see the player, 0 to 15; the other stealth bits hide more.</summary>
    public int Visibility
    {
        get
        {
            UWRulesCritter.NoiseRules lORules = UWRules.Current.Critter.Noise;
            if ((StealthBonus & 8) != 0)
            {
                return 0;
            }
            int liVisibility = lORules.VisibilityBase - GetSkill(UWPlayerData.Skill.Sneak) / lORules.VisibilitySneakDivisor;
            if ((StealthBonus & 4) != 0)
            {
                liVisibility /= 2;
            }
            return Math.Max(0, Math.Min(15, liVisibility));
        }
    }

    // A sudden noise (a blow, a repair): it holds at least this loud and fades with time.
    public void MakeNoise(int piLoudness)
    {
        miNoise = Math.Max(miNoise, piLoudness);
    }

    public void TickQuietness(int piTicks)
    {
        miNoiseTicks += Math.Max(0, piTicks);
        int liFade = miNoiseTicks / NoiseFadeTicks;
        miNoiseTicks -= liFade * NoiseFadeTicks;
        miNoise = Math.Max(0, miNoise - liFade);
    }

    // --- time ---------------------------------------------------------------

    /// <summary>
    /// One player tick of this many game clock ticks: the clock moves on with the minutes, blocks
    /// and day steps it passes, the active spells age, poison bites (against the proof), drink and
    /// hallucination wear off and worn regeneration works.
    /// </summary>
    public void RunGameTick(int piClockTicks, int piDamageTypeProof)
    {
        Counter3C = (Counter3C + 1) & MaxByte;
        fAdvanceClock(piClockTicks);
        fAgeSpells();
        if (Poison > 0 && CurrentHP > 0)
        {
            UWDamageRequest lORequest = UWDamageRequest.PoisonTick(1, piDamageTypeProof);
            UWDamagePipeline.Apply(this, lORequest);
            Poison--;
        }
        if (Intoxication > 0)
        {
            if (Intoxication >= UnsteadyFrom)
            {
                UnsteadyShakeDue?.Invoke(Intoxication / 4);
            }
            Intoxication--;
        }
        int liRegeneration = Host != null ? Host.WornRegeneration : 0;
        int liAmount = UWRules.Current.Vitals.WornRegeneration.Amount;
        if ((liRegeneration & UWWornRegeneration.HealthBit) != 0 && CurrentHP > 0)
        {
            CurrentHP = Math.Min(MaxHP, CurrentHP + liAmount);
        }
        if ((liRegeneration & UWWornRegeneration.ManaBit) != 0 && fMayRestoreMana())
        {
            CurrentMana = Math.Min(MaxMana, CurrentMana + liAmount);
        }
        SwimCheckDue?.Invoke();
        StatusPassDue?.Invoke();
        VitalsChanged?.Invoke();
    }

    /// <summary>Time passed at a task (a repair): the clock and what its minutes bring.</summary>
    public void AdvanceClockMinutes(int piMinutes)
    {
        fAdvanceClock(Math.Max(0, piMinutes) * MinuteClock);
        VitalsChanged?.Invoke();
    }

    /// <summary>The clock as moved elsewhere (a sleep, a jail); nothing the time brought is run.</summary>
    public void TakeClock(int piClock)
    {
        ClockValue = piClock;
    }

    private void fAdvanceClock(int piTicks)
    {
        long llFrom = (uint)ClockValue;
        long llTo = llFrom + Math.Max(0, piTicks);
        ClockValue = (int)(uint)llTo;
        for (long llMinute = llFrom / MinuteClock + 1; llMinute <= llTo / MinuteClock; llMinute++)
        {
            fMinute();
            if (llMinute * MinuteClock % BlockClock == 0)
            {
                fBlock();
            }
            if (llMinute * MinuteClock % DayStepClock == 0)
            {
                DayStepDue?.Invoke();
            }
            // A new day forgets what was identified.
            if (llMinute * MinuteClock % ((long)DayStepClock * UWPlayerRecordUw2.DaySteps) == 0)
            {
                IdentificationReset?.Invoke();
            }
        }
    }

    // A minute: the Mana check may give a point back.
    private void fMinute()
    {
        if (CurrentMana < MaxMana && fMayRestoreMana()
            && UWSkillCheck.IsSuccess(UWSkillCheck.Check(GetSkill(UWPlayerData.Skill.Mana), UWRules.Current.Vitals.ManaRegeneration.Difficulty)))
        {
            CurrentMana++;
        }
    }

    // Five minutes: hunger, fatigue, the meal counter, the Strength check that heals a point, a
    // starving body's hurt, the hallucination fading.
    private void fBlock()
    {
        UWRulesVitals lORules = UWRules.Current.Vitals;
        Hunger = Math.Max(0, Hunger - (lORules.Hunger.PerBlockBase + UWRandom.Next(lORules.Hunger.PerBlockRoll)));
        Fatigue = Math.Min(MaxByte, Fatigue + 1);
        MealHealCounter = Math.Min(MaxByte, MealHealCounter + 1);
        if (Hallucination > 0)
        {
            Hallucination--;
        }
        if (CurrentHP > 0 && CurrentHP < MaxHP && Hunger > 0
            && UWSkillCheck.IsSuccess(UWSkillCheck.Check(Strength, lORules.Healing.Difficulty)))
        {
            CurrentHP++;
        }
        if (Hunger == 0 && CurrentHP > 0)
        {
            UWDamageRequest lORequest = UWDamageRequest.Starvation(1);
            UWDamagePipeline.Apply(this, lORequest);
        }
        FiveMinuteBlockDue?.Invoke();
    }

    private bool fMayRestoreMana()
    {
        return Host == null || fVariant.MayRestoreMana(Host.DungeonLevelIndex + 1, Host.PlayerTileX);
    }
}
