using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The places where the games paste a text piece into another string at run time. The piece
    /// and the string have their own grammar frames, so the translators need one text per
    /// filling rather than the pieces alone. UW1 and UW2 sit these pieces at different
    /// indices - the per-game values live on IUWTextVariant.
    /// </summary>
    public static class UWTextFragments
    {
        /// <summary>
        /// One place where the games paste a text piece into another string. Frame names the
        /// string the piece goes into, Argument the piece's own place among that string's
        /// arguments, and Arguments describes all of them.
        /// </summary>
        public sealed class Use
        {
            public int Block = 0;
            public int First = 0;
            public int Last = 0;
            public string Frame;
            public int Argument = 0;
            public string Arguments;
            public UWGame Game = UWGame.Uw1;
        }

        private const string RepairResult = "{0} this piece, {1} the thing (accusative)";
        private const string Angered = "{0} the creature with its indefinite article (nominative), {1} this piece";

        /// <summary>
        /// Holds the uses of every game profile together, so TakesFragments answers for either
        /// game. Each profile builds its own list on first read.
        /// </summary>
        public static readonly Use[] Uses = fAll();
        public static readonly string[] WordIds = new string[] { "grammar.word.magical", "grammar.word.cursed" };

        private static Use[] fAll()
        {
            var aoUses = new List<Use>();
            foreach (var oGame in UWGameProfiles.All)
                aoUses.AddRange(oGame.Texts.FragmentUses);
            return aoUses.ToArray();
        }

        internal static Use[] Build(UWGame peGame, IUWTextVariant pITexts)
        {
            var aoUses = new List<Use>();
            // The estimate's argument guide, built from the game's indices. For UW1 it reads "{0}
            // 1:217, {1} the difficulty word 1:220-224, {2} 1:218, {3} the thing (accusative), {4}
            // 1:219".
            string sRepairEstimateArguments = "{0} 1:" + pITexts.RepairEstimatePrefix.ToString()
                + ", {1} the difficulty word 1:" + pITexts.FirstRepairDifficultyWord.ToString() + "-" + (pITexts.FirstRepairDifficultyWord + 5 - 1).ToString()
                + ", {2} 1:" + pITexts.RepairEstimateInfix.ToString() + ", {3} the thing (accusative)"
                + ", {4} 1:" + pITexts.RepairEstimateSuffix.ToString();
            // A negative index means the game has no such message, as UW2 has for both shrine
            // messages, so no use is added for it.
            if (pITexts.ShrineAdvancedGreatlyMessage >= 0)
                aoUses.Add(new Use { Block = 1, First = pITexts.ShrineAdvancedGreatlyMessage, Last = pITexts.ShrineAdvancedGreatlyMessage
                    , Frame = "msg.shrine.advanced_greatly", Argument = 0, Arguments = "{0} this piece, {1} the skill" });
            if (pITexts.ShrineAdvancedMessage >= 0)
                aoUses.Add(new Use { Block = 1, First = pITexts.ShrineAdvancedMessage, Last = pITexts.ShrineAdvancedMessage
                    , Frame = "msg.shrine.advanced", Argument = 0, Arguments = "{0} this piece, {1} the skills" });
            // The repair results lie on both sides of the cannot-repair message and leave that
            // message out. In UW1, 143 gives 141-142 here and 144-146 below. Both ranges fill one
            // frame, so Of returns two uses for it.
            aoUses.Add(new Use { Block = 1, First = pITexts.CannotRepairMessage - 2, Last = pITexts.CannotRepairMessage - 1, Frame = "msg.repair.result", Argument = 0, Arguments = RepairResult });
            aoUses.Add(new Use { Block = 1, First = pITexts.CannotRepairMessage + 1, Last = pITexts.CannotRepairMessage + 3, Frame = "msg.repair.result", Argument = 0, Arguments = RepairResult });
            aoUses.Add(new Use { Block = 1, First = pITexts.LevelUpMessage, Last = pITexts.LevelUpMessage, Frame = "msg.level_up", Argument = 0, Arguments = "{0} this piece, {1} the level (a blank before one digit)" });
            // Five taste messages, First to First + 4 (UW1 173-177). The piece is argument 1,
            // after the food.
            aoUses.Add(new Use { Block = 1, First = pITexts.FirstTasteMessage, Last = pITexts.FirstTasteMessage + 4, Frame = "msg.item.taste", Argument = 1, Arguments = "{0} the food (nominative), {1} this piece" });
            aoUses.Add(new Use { Block = 1, First = pITexts.RepairEstimatePrefix, Last = pITexts.RepairEstimatePrefix, Frame = "msg.repair.estimate", Argument = 0, Arguments = sRepairEstimateArguments });
            aoUses.Add(new Use { Block = 1, First = pITexts.RepairEstimateInfix, Last = pITexts.RepairEstimateInfix, Frame = "msg.repair.estimate", Argument = 2, Arguments = sRepairEstimateArguments });
            aoUses.Add(new Use { Block = 1, First = pITexts.RepairEstimateSuffix, Last = pITexts.RepairEstimateSuffix, Frame = "msg.repair.estimate", Argument = 4, Arguments = sRepairEstimateArguments });
            // Five difficulty words, inclusive: UW1 220-224, UW2 235-239.
            aoUses.Add(new Use { Block = 1, First = pITexts.FirstRepairDifficultyWord, Last = pITexts.FirstRepairDifficultyWord + 5 - 1, Frame = "msg.repair.estimate", Argument = 1, Arguments = sRepairEstimateArguments });
            // Three theft messages, base to base + 2.
            aoUses.Add(new Use { Block = 1, First = pITexts.TheftMessageBase, Last = pITexts.TheftMessageBase + 2, Frame = "msg.item.angered", Argument = 1, Arguments = Angered });
            // The game is set after all uses are made, so every use carries the game whose indices
            // built it.
            foreach (var oUse in aoUses)
                oUse.Game = peGame;
            return aoUses.ToArray();
        }

        /// <summary>
        /// Grammar words rather than sentences - a translator inserts these into other texts.
        /// </summary>
        public static bool IsWord(string psId)
        {
            return Array.IndexOf(WordIds, psId) >= 0;
        }

        /// <summary>
        /// The use of this game that covers the string at this block and index, or null.
        /// </summary>
        public static Use Find(int piBlock, int piIndex, UWGame peGame)
        {
            // Searches this game's uses only. First and Last are both inclusive, and the first
            // matching use wins.
            foreach (var oUse in UWGameProfiles.Of(peGame).Texts.FragmentUses)
            {
                if (oUse.Block == piBlock && piIndex >= oUse.First && piIndex <= oUse.Last)
                    return oUse;
            }
            return null;
        }

        /// <summary>
        /// Whether the string with this frame is handed text pieces in either game.
        /// </summary>
        public static bool TakesFragments(string psFrame)
        {
            // Searches the uses of both games, not one game's list.
            foreach (var oUse in Uses)
            {
                if (oUse.Frame == psFrame)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Every use of this game that fills into the string with this frame - the repair
        /// result has two, for instance.
        /// </summary>
        public static List<Use> Of(string psFrame, UWGame peGame)
        {
            var aoUses = new List<Use>();
            foreach (var oUse in UWGameProfiles.Of(peGame).Texts.FragmentUses)
            {
                if (oUse.Frame == psFrame)
                    aoUses.Add(oUse);
            }
            return aoUses;
        }
    }
}
