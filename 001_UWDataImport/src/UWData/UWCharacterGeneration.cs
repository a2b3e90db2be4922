namespace UWDataImport.UWData;
using System;
using System.Collections.Generic;

/// <summary>
/// Character creation, one question at a time: sex, hand, class, (the attribute points when they
/// are given by hand), the skills of the class, body, difficulty, name and the last yes or no.
/// The questions and their answers are string numbers of the character words out of CHRGEN.DAT;
/// the skill groups each class chooses from come from SKILLS.DAT.
/// </summary>
public sealed class UWCharacterGeneration
{
    /// <summary>The stages in the order they come; callers compare them by that order.</summary>
    public enum Stage
    {
        Sex,
        Handedness,
        Class,
        Attributes,
        Skills,
        Body,
        Difficulty,
        NameCharacter,
        Confirm,
        Done
    }

    // The question numbers of CHRGEN.DAT.
    public const int SexQuestion = 0;
    public const int HandQuestion = 1;
    public const int ClassQuestion = 2;
    public const int SkillQuestion = 3;
    public const int BodyQuestion = 4;
    public const int DifficultyQuestion = 5;
    public const int NameQuestion = 6;
    public const int ConfirmQuestion = 7;
    public const int QuestionCount = 8;

    public const int ClassCount = 8;
    public const int BodyCount = 5;
    public const int SkillCount = 20;

    // The attribute words (18 on): Strength, Dexterity, Intelligence, Vitality.
    public const int FirstAttributeWord = 18;
    public const int AttributeLabelCount = 4;

    // Male and female.
    public const int FirstSexWord = 10;

    // A name is at most this long and must fit the question box with its prompt.
    public const int MaxNameLength = 29;
    public const int NameBoxWidth = UWClassicFit.Creation.QuestionWidth;

    // A rolled attribute is the class' base plus 0 to AttributeRoll - 1; by hand the base plus
    // ManualPoints spread over the three.
    public const int AttributeRoll = 6;
    public const int ManualPoints = 7;

    // A chosen skill gets this plus a fifth of its attribute.
    public const int SkillChoiceBase = 3;
    public const int SkillChoiceDivisor = 5;

    // Strength, Dexterity, Intelligence of each class before the roll.
    private static readonly int[,] miClassBase =
    {
        { 18, 12, 10 }, { 10, 12, 18 }, { 12, 14, 14 }, { 14, 16, 12 },
        { 12, 12, 16 }, { 16, 12, 12 }, { 14, 16, 12 }, { 12, 14, 12 }
    };

    private readonly UWStrings mOStrings;
    private readonly int[] miQuestion = new int[QuestionCount];
    private readonly int[][] miAnswers = new int[QuestionCount][];
    private readonly List<byte[]>[] mOSkillGroups = new List<byte[]>[ClassCount];
    private readonly int[] miSkills = new int[SkillCount];
    private readonly List<string> mOChoices = new List<string>();
    private readonly List<int> miChoiceValues = new List<int>();
    private int miGroup;
    private int miPointsLeft;
    private bool mbLeftHanded;
    private int miDifficulty;

    /// <summary>
    /// Reads the question table (CHRGEN.DAT) and the class skill groups (SKILLS.DAT) out of the
    /// misc data files. IsLoaded is false when either is missing or short.
    /// </summary>
    public UWCharacterGeneration(UWStrings pOStrings, UWMiscDataFiles pOMisc)
    {
        mOStrings = pOStrings;
        IsLoaded = pOMisc != null && fReadQuestions(pOMisc.CharacterGeneration)
            && pOMisc.SkillChoices != null && pOMisc.SkillChoices.IsLoaded;
        if (!IsLoaded)
        {
            return;
        }
        for (int liClass = 0; liClass < ClassCount; liClass++)
        {
            mOSkillGroups[liClass] = new List<byte[]>();
            foreach (byte[] lyGroup in pOMisc.SkillChoices.GetGroups(liClass))
            {
                if (lyGroup != null && lyGroup.Length > 0)
                {
                    mOSkillGroups[liClass].Add(lyGroup);
                }
            }
        }
    }

    public bool IsLoaded { get; }

    // Set before Begin: the attributes are spread by hand rather than rolled.
    public bool ManualAttributes { get; set; }

    public Stage CurrentStage { get; private set; }

    public IReadOnlyList<string> Choices => mOChoices;

    public string QuestionText { get; private set; } = string.Empty;

    public string Name { get; private set; } = string.Empty;

    public bool IsFemale { get; private set; }

    // -1 until a class is chosen.
    public int CharacterClass { get; private set; } = -1;

    public int Body { get; private set; }
    public int Strength { get; private set; }
    public int Dexterity { get; private set; }
    public int Intelligence { get; private set; }

    public int MaxVitality => UWExperience.MaximumHealth(Strength, UWExperience.FirstLevel);

    public int MaxMana => UWExperience.MaximumMana(miSkills[(int)UWPlayerData.Skill.Mana + 2]);

    public string SexName => fWord(FirstSexWord + (IsFemale ? 1 : 0));

    public string ClassName => UWCharacterText.ClassName(mOStrings, CharacterClass);

    public int QuestionStringIndex(int piQuestion)
    {
        return piQuestion >= 0 && piQuestion < QuestionCount ? miQuestion[piQuestion] : -1;
    }

    public IReadOnlyList<int> ChoiceStringIndices(int piQuestion)
    {
        return piQuestion >= 0 && piQuestion < QuestionCount && miAnswers[piQuestion] != null
            ? miAnswers[piQuestion] : Array.Empty<int>();
    }

    // Strength, Dexterity, Intelligence, Vitality.
    public string GetAttributeLabel(int piAttribute)
    {
        return piAttribute >= 0 && piAttribute < AttributeLabelCount ? fWord(FirstAttributeWord + piAttribute) : string.Empty;
    }

    // Record skill numbers 0 to 19.
    public int GetSkill(int piSkill)
    {
        return piSkill >= 0 && piSkill < SkillCount ? miSkills[piSkill] : 0;
    }

    public string GetSkillName(int piSkill)
    {
        return UWCharacterText.SkillName(mOStrings, piSkill);
    }

    /// <summary>A typed character is taken while the name stays short enough and fits its box.</summary>
    public static bool AcceptsNameCharacter(int piLength, int piWidth)
    {
        return piLength < MaxNameLength && piWidth <= NameBoxWidth;
    }

    /// <summary>Starts over at the first question with nothing chosen.</summary>
    public void Begin()
    {
        IsFemale = false;
        mbLeftHanded = false;
        CharacterClass = -1;
        Body = 0;
        miDifficulty = 0;
        Strength = 0;
        Dexterity = 0;
        Intelligence = 0;
        Name = string.Empty;
        Array.Clear(miSkills, 0, miSkills.Length);
        fEnter(Stage.Sex);
    }

    /// <summary>Takes the answer of this index to the current question and moves on.</summary>
    public void Choose(int piChoice)
    {
        if (piChoice < 0 || piChoice >= miChoiceValues.Count)
        {
            return;
        }
        int liValue = miChoiceValues[piChoice];
        switch (CurrentStage)
        {
            case Stage.Sex:
                IsFemale = piChoice == 1;
                fEnter(Stage.Handedness);
                break;
            case Stage.Handedness:
                mbLeftHanded = piChoice == 0;
                fEnter(Stage.Class);
                break;
            case Stage.Class:
                fTakeClass(piChoice);
                fEnter(ManualAttributes ? Stage.Attributes : Stage.Skills);
                break;
            case Stage.Attributes:
                fSpendPoint(liValue);
                break;
            case Stage.Skills:
                fAddSkill(liValue);
                miGroup++;
                fEnter(Stage.Skills);
                break;
            case Stage.Body:
                Body = piChoice;
                fEnter(Stage.Difficulty);
                break;
            case Stage.Difficulty:
                miDifficulty = piChoice;
                fEnter(Stage.NameCharacter);
                break;
            case Stage.Confirm:
                // The first answer accepts; any other starts over.
                if (piChoice == 0)
                {
                    fEnter(Stage.Done);
                }
                else
                {
                    Begin();
                }
                break;
        }
    }

    public void SetName(string psName)
    {
        if (CurrentStage != Stage.NameCharacter || string.IsNullOrEmpty(psName))
        {
            return;
        }
        Name = psName.Length > MaxNameLength ? psName.Substring(0, MaxNameLength) : psName;
        fEnter(Stage.Confirm);
    }

    /// <summary>The character as chosen, for UWPlayerRecordUw2.NewCharacter.</summary>
    public UWPlayerData.NewCharacter Result()
    {
        UWPlayerData.NewCharacter lOCharacter = new UWPlayerData.NewCharacter
        {
            Name = Name,
            Strength = Strength,
            Dexterity = Dexterity,
            Intelligence = Intelligence,
            Attack = miSkills[0],
            Defense = miSkills[1],
            MaxVitality = MaxVitality,
            MaxMana = MaxMana,
            IsLeftHanded = mbLeftHanded,
            IsFemale = IsFemale,
            Body = Body,
            CharacterClass = Math.Max(0, CharacterClass),
            Difficulty = miDifficulty
        };
        Array.Copy(miSkills, 2, lOCharacter.Skills, 0, lOCharacter.Skills.Length);
        return lOCharacter;
    }

    // Each question: its string, the count of answers and their strings, a byte each.
    private bool fReadQuestions(byte[] pyFile)
    {
        int liAt = 0;
        for (int liQuestion = 0; liQuestion < QuestionCount; liQuestion++)
        {
            if (pyFile == null || liAt + 2 > pyFile.Length || liAt + 2 + pyFile[liAt + 1] > pyFile.Length)
            {
                return false;
            }
            miQuestion[liQuestion] = pyFile[liAt];
            miAnswers[liQuestion] = new int[pyFile[liAt + 1]];
            for (int liAnswer = 0; liAnswer < miAnswers[liQuestion].Length; liAnswer++)
            {
                miAnswers[liQuestion][liAnswer] = pyFile[liAt + 2 + liAnswer];
            }
            liAt += 2 + miAnswers[liQuestion].Length;
        }
        return true;
    }

    private void fEnter(Stage peStage)
    {
        mOChoices.Clear();
        miChoiceValues.Clear();
        // The skill stage asks one question per group of two or more; a lone skill is given.
        if (peStage == Stage.Skills)
        {
            List<byte[]> lOGroups = CharacterClass >= 0 ? mOSkillGroups[CharacterClass] : null;
            while (lOGroups != null && miGroup < lOGroups.Count && lOGroups[miGroup].Length < 2)
            {
                fAddSkill(lOGroups[miGroup][0]);
                miGroup++;
            }
            if (lOGroups == null || miGroup >= lOGroups.Count)
            {
                peStage = Stage.Body;
            }
        }
        CurrentStage = peStage;
        QuestionText = fWord(fQuestionOf(peStage));
        switch (peStage)
        {
            case Stage.Attributes:
                for (int liAttribute = 0; liAttribute < 3; liAttribute++)
                {
                    fAddChoice(GetAttributeLabel(liAttribute).Trim().TrimEnd(':') + " +", liAttribute);
                }
                fAddChoice(UWText.T("msg.creation.done"), 3);
                QuestionText = UWText.T("msg.creation.points_left") + miPointsLeft;
                break;
            case Stage.Skills:
                foreach (byte lySkill in mOSkillGroups[CharacterClass][miGroup])
                {
                    fAddChoice(GetSkillName(lySkill), lySkill);
                }
                break;
            case Stage.Body:
                for (int liBody = 0; liBody < BodyCount; liBody++)
                {
                    fAddChoice(string.Empty, liBody);
                }
                break;
            case Stage.NameCharacter:
            case Stage.Done:
                break;
            default:
                int[] liAnswers = miAnswers[fQuestionNumber(peStage)];
                for (int liAnswer = 0; liAnswer < liAnswers.Length; liAnswer++)
                {
                    fAddChoice(fWord(liAnswers[liAnswer]), liAnswer);
                }
                break;
        }
    }

    private int fQuestionNumber(Stage peStage)
    {
        switch (peStage)
        {
            case Stage.Sex: return SexQuestion;
            case Stage.Handedness: return HandQuestion;
            case Stage.Class: return ClassQuestion;
            case Stage.Skills: return SkillQuestion;
            case Stage.Body: return BodyQuestion;
            case Stage.Difficulty: return DifficultyQuestion;
            case Stage.NameCharacter: return NameQuestion;
            case Stage.Confirm: return ConfirmQuestion;
            default: return -1;
        }
    }

    // The question's string, or -1 for a stage with none of its own.
    private int fQuestionOf(Stage peStage)
    {
        int liQuestion = fQuestionNumber(peStage);
        return liQuestion >= 0 ? miQuestion[liQuestion] : -1;
    }

    private void fAddChoice(string psText, int piValue)
    {
        mOChoices.Add(psText ?? string.Empty);
        miChoiceValues.Add(piValue);
    }

    private void fTakeClass(int piClass)
    {
        CharacterClass = Math.Max(0, Math.Min(ClassCount - 1, piClass));
        miGroup = 0;
        Array.Clear(miSkills, 0, miSkills.Length);
        Strength = miClassBase[CharacterClass, 0];
        Dexterity = miClassBase[CharacterClass, 1];
        Intelligence = miClassBase[CharacterClass, 2];
        miPointsLeft = ManualPoints;
        if (!ManualAttributes)
        {
            Strength += UWRandom.Next(AttributeRoll);
            Dexterity += UWRandom.Next(AttributeRoll);
            Intelligence += UWRandom.Next(AttributeRoll);
        }
    }

    // A point on an attribute (0 to 2), or Done (3): the skills follow once the points are spent
    // or Done is chosen.
    private void fSpendPoint(int piAttribute)
    {
        if (piAttribute < 3 && miPointsLeft > 0)
        {
            if (piAttribute == 0) Strength++;
            else if (piAttribute == 1) Dexterity++;
            else Intelligence++;
            miPointsLeft--;
        }
        fEnter(piAttribute == 3 || miPointsLeft == 0 ? Stage.Skills : Stage.Attributes);
    }

    private void fAddSkill(int piSkill)
    {
        if (piSkill < 0 || piSkill >= SkillCount)
        {
            return;
        }
        int liAttribute = UWPlayerVitals.GoverningAttribute[piSkill];
        int liValue = liAttribute == 0 ? Strength : liAttribute == 1 ? Dexterity : Intelligence;
        miSkills[piSkill] = Math.Min(UWPlayerVitals.MaxSkill, miSkills[piSkill] + SkillChoiceBase + liValue / SkillChoiceDivisor);
    }

    private string fWord(int piIndex)
    {
        return piIndex < 0 ? string.Empty : UWText.Block(mOStrings, UWCharacterText.CharacterWordsBlock, piIndex, string.Empty);
    }
}
