/*
 * Builds the mantras help tab. In the first game it lists the manual's mantra groups, then shows
 * either only what the player has learned or, with the show-all setting, every mantra behind a
 * fold toggle. In the second game, which is detected by a second-game player file in the current
 * session, it lists teachers instead: met ones in level order, unmet ones only with show-all.
 * Lines are sent to the flow in draw order on every pass. The fold state is the only state kept on
 * the instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
using static UWDataImport.UWData.UWKnowledge;
public sealed class UWHelpMantrasTab : UWHelpTab
{
    /// <summary>
    /// Flipped each time the Fold button reports a press; kept on the instance so the expanded
    /// state lasts between draws.
    /// </summary>
    private bool mbShowMoreMantras;
    private const int LevelsPerWorld = 8;
    /// <summary>
    /// World name ids indexed by world number; their count sets WorldCount, and fPlace falls back
    /// to a bare level number past it.
    /// </summary>
    private static readonly string[] WorldIds = new string[]
    {
        "help.world.0", "help.world.1", "help.world.2", "help.world.3", "help.world.4",
        "help.world.5", "help.world.6", "help.world.7", "help.world.8",
    };
    public override UWHelpTabId Id { get { return UWHelpTabId.Mantras; } }
    public override string TitleId
    {
        get
        {
            return fIsSecondGame ? "help.tab.teachers" : "help.tab.mantras";
        }
    }
    /// <summary>
    /// True only when a session exists and holds a second-game player file.
    /// </summary>
    private static bool fIsSecondGame
    {
        get
        {
            return UWGameSession.Current != null && UWGameSession.Current.PlayerFileUw2 != null;
        }
    }
    protected override void OnFlow(IUWHelpFlow pOFlow)
    {
        DataImport loData = fData();
        if (fIsSecondGame)
        {
            fDrawTeachers(pOFlow, loData);
            return;
        }
        pOFlow.Line(UWText.T("help.mantras.title"), UWHelpLookEnum.Heading);
        pOFlow.Line(UWText.T("help.mantras.intro"), UWHelpLookEnum.Dim);
        pOFlow.Space(10f);
        // For each manual mantra: the word in bold, then the group name with its skills in dim
        // text.
        foreach (KeyValuePair<int, string> loMantra in UWHelpContent.ManualMantras)
        {
            pOFlow.Line("<b>" + UWShrineRules.GetMantra(loMantra.Key, loData) + "</b>", UWHelpLookEnum.Text);
            pOFlow.Line(UWText.F("help.mantras.group",
                UWText.T(loMantra.Value), fGroupSkills(loMantra.Key, loData)), UWHelpLookEnum.Dim);
            pOFlow.Space(8f);
        }
        pOFlow.Space(16f);
        // Without show-all: the learned list, then only the lizard words already learned.
        if (!UWUserSettings.KnowledgeShowAll)
        {
            fDrawLearned(pOFlow, loData);
            fDrawLizardWords(pOFlow, false);
            return;
        }
        fDrawLizardWords(pOFlow, true);
        pOFlow.Space(10f);
        // Fold reports a press; the flipped state changes the label and the section on the next
        // draw.
        if (pOFlow.Fold(mbShowMoreMantras ? UWText.T("help.mantras.hide_more") : UWText.T("help.mantras.show_more")))
        {
            mbShowMoreMantras = !mbShowMoreMantras;
        }
        if (!mbShowMoreMantras)
        {
            return;
        }
        pOFlow.Space(10f);
        pOFlow.Line(UWText.T("help.mantras.single"), UWHelpLookEnum.SubHeading);
        int liIndex;
        // Indices 0 to 19 are the single-skill mantras; 20 and 21 are the two quest mantras shown
        // below with their notes.
        for (liIndex = 0; liIndex < 20; liIndex++)
        {
            pOFlow.Line(string.Format("<b>{0}</b>   <color=#{1}>{2}</color>",
                UWShrineRules.GetMantra(liIndex, loData), UWGuiTheme.AccentHex,
                UWShrineRules.GetSkillName(liIndex, loData)), UWHelpLookEnum.Text);
        }
        pOFlow.Space(10f);
        pOFlow.Line(UWText.T("help.mantras.quests"), UWHelpLookEnum.SubHeading);
        pOFlow.Line("<b>" + UWShrineRules.GetMantra(20, loData) + "</b>", UWHelpLookEnum.Text);
        pOFlow.Line(UWText.T("help.mantras.note.cup_of_wonder"), UWHelpLookEnum.Dim);
        pOFlow.Space(8f);
        pOFlow.Line("<b>" + UWShrineRules.GetMantra(21, loData) + "</b>", UWHelpLookEnum.Text);
        pOFlow.Line(UWText.T("help.mantras.note.key_of_truth"), UWHelpLookEnum.Dim);
    }
    private static void fDrawLearned(IUWHelpFlow pOFlow, DataImport pOData)
    {
        UWKnowledge loK = UWKnowledge.Current;
        // Found is counted against a total of 22: 20 single mantras plus the two quest ones.
        int liFound = 0;
        int liTotal = 0;
        Entry loEntry = default(Entry);
        pOFlow.Line(UWText.T("help.knowledge.learned"), UWHelpLookEnum.SubHeading);
        int liIndex;
        for (liIndex = 0; liIndex < 20; liIndex++)
        {
            ++liTotal;
            if (!loK.KnowsMantra(liIndex, out loEntry))
            {
                continue;
            }
            ++liFound;
            pOFlow.Line(string.Format("<b>{0}</b>   <color=#{1}>{2}</color>",
                UWShrineRules.GetMantra(liIndex, pOData), UWGuiTheme.AccentHex,
                UWShrineRules.GetSkillName(liIndex, pOData)), UWHelpLookEnum.Text);
            pOFlow.Line(UWHelpKnowledge.SourceText(loEntry), UWHelpLookEnum.Dim);
            pOFlow.Space(8f);
        }
        // The two quest mantras count towards the total whether or not they are known.
        liTotal += 2;
        loEntry = default(Entry);
        if (loK.KnowsMantra(20, out loEntry))
        {
            ++liFound;
            pOFlow.Line("<b>" + UWShrineRules.GetMantra(20, pOData) + "</b>", UWHelpLookEnum.Text);
            pOFlow.Line(UWText.T("help.knowledge.insahn"), UWHelpLookEnum.Dim);
            pOFlow.Line(UWHelpKnowledge.SourceText(loEntry), UWHelpLookEnum.Dim);
            pOFlow.Space(8f);
        }
        else if (loK.Pieces().Count > 0)
        {
            pOFlow.Line("<b>" + string.Join("  ", loK.Pieces()) + "</b>", UWHelpLookEnum.Text);
            pOFlow.Line(UWText.T("help.mantras.pieces"), UWHelpLookEnum.Dim);
            pOFlow.Space(8f);
        }
        bool lbFanlo = false;
        loEntry = default(Entry);
        // Mantra 21 counts as found only once chanted. Before that it shows book text 172 when
        // data exists, plus a hint, and sets lbFanlo.
        if (loK.KnowsMantra(21, out loEntry))
        {
            if (loK.ChantedFanlo)
            {
                ++liFound;
                pOFlow.Line("<b>" + UWShrineRules.GetMantra(21, pOData) + "</b>", UWHelpLookEnum.Text);
                pOFlow.Line(UWText.T("help.mantras.note.key_of_truth"), UWHelpLookEnum.Dim);
            }
            else
            {
                lbFanlo = true;
                if (pOData != null)
                {
                    pOFlow.Line("<i>" + pOData.GetBookText(172) + "</i>", UWHelpLookEnum.Text);
                }
                pOFlow.Line(UWText.T("help.knowledge.fanlo"), UWHelpLookEnum.Dim);
            }
            pOFlow.Line(UWHelpKnowledge.SourceText(loEntry), UWHelpLookEnum.Dim);
            pOFlow.Space(8f);
        }
        // Shown only when nothing was found, no hint was drawn and no pieces exist.
        if (liFound == 0 && !lbFanlo && loK.Pieces().Count == 0)
        {
            pOFlow.Line(UWText.T("help.knowledge.none_yet"), UWHelpLookEnum.Dim);
        }
        // For example, 5 single mantras plus mantra 20 gives 6 found, so 16 are left to find.
        if (liFound < liTotal)
        {
            pOFlow.Line(UWText.F("help.knowledge.to_find", liTotal - liFound), UWHelpLookEnum.Dim);
        }
    }
    private void fDrawTeachers(IUWHelpFlow pOFlow, DataImport pOData)
    {
        pOFlow.Line(UWText.T("help.teachers.title"), UWHelpLookEnum.Heading);
        pOFlow.Line(UWText.T("help.teachers.intro"), UWHelpLookEnum.Dim);
        UWPlayerFile loFile = UWGameSession.Current.PlayerFileUw2;
        pOFlow.Space(10f);
        pOFlow.Line(UWText.F("help.teachers.points", UWPlayerRecordUw2.SkillPoints(loFile)), UWHelpLookEnum.Text);
        pOFlow.Space(16f);
        // Maps each teacher id to its skill list; conversations are passed as null when no data is
        // loaded.
        Dictionary<int, List<int>> loAll = UWTrainersUw2.All(pOData != null ? pOData.Conversations : null);
        UWKnowledge loK = UWKnowledge.Current;
        bool lbAll = UWUserSettings.KnowledgeShowAll;
        List<KeyValuePair<int, Met>> loMet = new List<KeyValuePair<int, Met>>();
        List<int> loUnmet = new List<int>();
        Met loMeta = default(Met);
        foreach (int liTeacher in loAll.Keys)
        {
            if (loK.HasMetTeacher(liTeacher, out loMeta))
            {
                loMet.Add(new KeyValuePair<int, Met>(liTeacher, loMeta));
            }
            else
            {
                loUnmet.Add(liTeacher);
            }
        }
        // Sorts by met level, then by id: (level 3, id 9), (level 3, id 4), (level 1, id 12)
        // become 12, 4, 9. Unmet teachers are sorted by id alone.
        loMet.Sort(delegate (KeyValuePair<int, Met> pOA, KeyValuePair<int, Met> pOB)
        {
            if (pOA.Value.Level == pOB.Value.Level)
            {
                return pOA.Key.CompareTo(pOB.Key);
            }
            return pOA.Value.Level.CompareTo(pOB.Value.Level);
        });
        loUnmet.Sort();
        foreach (KeyValuePair<int, Met> loPair in loMet)
        {
            fDrawTeacher(pOFlow, pOData, loAll[loPair.Key],
                string.IsNullOrEmpty(loPair.Value.Who) ? UWText.T("help.teachers.unknown") : loPair.Value.Who,
                UWText.F("help.teachers.met", fPlace(loPair.Value.Level)));
        }
        // With show-all, unmet teachers are drawn with their looked-up name or a placeholder, and
        // the summary lines are skipped.
        if (lbAll)
        {
            foreach (int liTeacher in loUnmet)
            {
                string lsName = UWTrainersUw2.NameOf(pOData, liTeacher);
                fDrawTeacher(pOFlow, pOData, loAll[liTeacher],
                    lsName.Length > 0 ? lsName : UWText.T("help.teachers.unknown"),
                    UWText.T("help.teachers.not_met"));
            }
            return;
        }
        // Otherwise only counts appear, and both lines can show together.
        if (loMet.Count == 0)
        {
            pOFlow.Line(UWText.T("help.knowledge.none_yet"), UWHelpLookEnum.Dim);
        }
        if (loUnmet.Count > 0)
        {
            pOFlow.Line(UWText.F("help.teachers.to_find", loUnmet.Count), UWHelpLookEnum.Dim);
        }
    }
    private static void fDrawTeacher(
        IUWHelpFlow pOFlow,
        DataImport pOData,
        List<int> pOSkills,
        string psName,
        string psWhere)
    {
        List<string> loNames = new List<string>();
        foreach (int liSkill in pOSkills)
        {
            // Skill names are trimmed; when data is missing, null strings are passed.
            loNames.Add(UWCharacterText.SkillName(pOData?.Strings, liSkill, "").Trim());
        }
        pOFlow.Line("<b>" + UWText.Capitalised(psName) + "</b>", UWHelpLookEnum.Text);
        pOFlow.Line(string.Format("<color=#{0}>{1}</color>",
            UWGuiTheme.AccentHex, string.Join(", ", loNames)), UWHelpLookEnum.Text);
        pOFlow.Line(psWhere, UWHelpLookEnum.Dim);
        pOFlow.Space(8f);
    }
    /// <summary>
    /// Level 10: world (10-1)/8 = 1 and level (9 % 8)+1 = 2 within it. Below 1 gives the
    /// unknown-place text, and level 73 gives world 9, which is past the 9 ids, so the raw level is
    /// shown.
    /// </summary>
    private static string fPlace(int piLevel)
    {
        if (piLevel < 1)
        {
            return UWText.T("help.teachers.unknown_place");
        }
        int liWorld = (piLevel - 1) / LevelsPerWorld;
        if (liWorld >= WorldCount)
        {
            return UWText.F("help.teachers.level", piLevel);
        }
        return UWText.F("help.teachers.place", UWText.T(WorldIds[liWorld]),
            (piLevel - 1) % LevelsPerWorld + 1);
    }
    private static int WorldCount { get { return WorldIds.Length; } }
    private void fDrawLizardWords(IUWHelpFlow pOFlow, bool pbAll)
    {
        // Nothing is drawn in the second game, or when the lizard word mode is not Standard.
        if (UWGameSession.Current != null && UWGameSession.Current.PlayerFileUw2 != null)
        {
            return;
        }
        if (UWLizardWords.Mode != UWLizardWordsEnum.Standard)
        {
            return;
        }
        UWKnowledge loK = UWKnowledge.Current;
        bool lbShown = false;
        pOFlow.Space(16f);
        pOFlow.Line(UWText.T("help.lizard.title"), UWHelpLookEnum.SubHeading);
        // With pbAll every word is listed; otherwise only words whose knowledge flag is set.
        foreach (UWLizardWords.Word loWord in UWLizardWords.Words)
        {
            bool lbLearned = loK.HasFlag(loWord.Flag);
            if (!pbAll && !lbLearned)
            {
                continue;
            }
            lbShown = true;
            pOFlow.Line(string.Format("<b>{0}</b>   <color=#{1}>{2}</color>",
                loWord.Text, UWGuiTheme.AccentHex, UWText.T(loWord.TextId)), UWHelpLookEnum.Text);
        }
        // When no word was shown, the none-yet line replaces the note about where the words are
        // learned.
        if (!lbShown)
        {
            pOFlow.Line(UWText.T("help.lizard.none_yet"), UWHelpLookEnum.Dim);
            return;
        }
        if (!pbAll)
        {
            pOFlow.Line(UWText.T("help.lizard.learned_from"), UWHelpLookEnum.Dim);
        }
    }
    /// <summary>
    /// Lists the names of skills liFirst up to liFirst+liCount-1, so first 3 with count 3 gives
    /// skills 3, 4 and 5. A mantra with no group gives an empty string.
    /// </summary>
    private static string fGroupSkills(int piMantra, DataImport pOData)
    {
        int liFirst;
        int liCount;
        int liQuest;
        if (!UWShrineRules.TryGetGroup(piMantra, out liFirst, out liCount, out liQuest))
        {
            return string.Empty;
        }
        List<string> loNames = new List<string>();
        int liSkill;
        for (liSkill = liFirst; liSkill < liFirst + liCount; liSkill++)
        {
            loNames.Add(UWShrineRules.GetSkillName(liSkill, pOData).Trim());
        }
        return string.Join(", ", loNames);
    }
}
