using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The first game's shrines: a chanted mantra spends a skill point on its skill (0..19, raised
    /// greatly) or on one of its group's (23 combat, 24 magic, 25 the rest), tells where the Cup
    /// of Wonder lies (20) or gives the Key of Truth (21). The mantras' words are the game's own,
    /// read from its strings.
    /// </summary>
    public static class UWShrineRules
    {
        /// <summary>The original value; the rules start from it (quirks.groupMantraSpendsPointRegardless).</summary>
        public const bool GroupMantraSpendsPointRegardless = true;

        public const int SkillMantras = 20;
        public const int CupMantra = 20;
        public const int KeyMantra = 21;
        public const int CombatMantra = 23;
        public const int MagicMantra = 24;
        public const int OtherMantra = 25;
        public const int MantraCount = 26;

        /// <summary>The mantras' words: the character-words block, after the twenty skill names.</summary>
        public const int MantraBlock = 2;
        public const int FirstMantraString = 52;
        /// <summary>The general messages' block.</summary>
        public const int GeneralBlock = 1;

        // General messages of the shrine, around its raise messages (IUWTextVariant.ShrineAdvanced*).
        public const int NotAMantraMessage = 26;
        public const int NotReadyMessage = 27;
        public const int NothingRoseMessage = 28;
        public const int CupLead = 31;
        public const int KeyGivenMessage = 32;
        /// <summary>The eight compass words, north first and clockwise.</summary>
        public const int FirstDirectionWord = 78;
        /// <summary>Within this many tiles the cup is "very near".</summary>
        public const int CupVeryNearTiles = 2;

        /// <summary>The line the shrine asks with.</summary>
        public static string Prompt
        {
            get { return UWText.T("msg.shrine.prompt"); }
        }

        /// <summary>The mantra's words; empty when the strings lack them.</summary>
        public static string GetMantra(int piMantra, DataImport pOData)
        {
            return GetMantra(piMantra, pOData != null ? pOData.Strings : null);
        }

        public static string GetMantra(int piMantra, UWStrings pOStrings)
        {
            if (piMantra < 0 || piMantra >= MantraCount || pOStrings == null)
            {
                return string.Empty;
            }

            return UWText.Block(pOStrings, MantraBlock, FirstMantraString + piMantra, string.Empty).Trim();
        }

        /// <summary>A record skill's name (0 Attack .. 19 Swimming).</summary>
        public static string GetSkillName(int piSkill, DataImport pOData)
        {
            return pOData != null ? UWCharacterText.SkillName(pOData.Strings, piSkill) : string.Empty;
        }

        /// <summary>The record skills a group mantra raises one of; false for a mantra that is no group.</summary>
        public static bool TryGetGroup(int piMantra, out int piFirst, out int piCount, out int piQuest)
        {
            // No group mantra asks for a quest first.
            piQuest = -1;
            switch (piMantra)
            {
                case CombatMantra:
                    piFirst = 0;
                    piCount = 7;
                    return true;
                case MagicMantra:
                    piFirst = 7;
                    piCount = 3;
                    return true;
                case OtherMantra:
                    piFirst = 10;
                    piCount = 10;
                    return true;
                default:
                    piFirst = 0;
                    piCount = 0;
                    return false;
            }
        }

        /// <summary>The mantra the words are, matched without case or spaces around; -1 for none.</summary>
        public static int FindMantra(string psMantra, UWStrings pOStrings)
        {
            string lsWords = (psMantra ?? string.Empty).Trim();
            for (int liMantra = 0; lsWords.Length > 0 && liMantra < MantraCount; liMantra++)
            {
                string lsMantra = GetMantra(liMantra, pOStrings);
                if (lsMantra.Length > 0 && string.Equals(lsMantra, lsWords, StringComparison.OrdinalIgnoreCase))
                {
                    return liMantra;
                }
            }

            return -1;
        }

        /// <summary>
        /// The mantra chanted at the shrine: what it does, told through pfSay (general messages)
        /// and pfSayText (lines of text). The world gives the player's place and hands.
        /// </summary>
        public static void Chant(string psMantra, UWPlayerVitals pOVitals, DataImport pOData, Action<int> pfSay, Action<string> pfSayText, IUWWorld pIWorld)
        {
            Chant(psMantra, pOVitals, pOData != null ? pOData.Strings : null,
                pOData != null && pOData.GameData != null ? pOData.GameData.Profile.Texts : UWGameProfiles.Uw1.Texts, pfSay, pfSayText, pIWorld);
        }

        /// <summary>The chant over the game's strings and its message places.</summary>
        public static void Chant(string psMantra, UWPlayerVitals pOVitals, UWStrings pOStrings, IUWTextVariant pITexts, Action<int> pfSay, Action<string> pfSayText, IUWWorld pIWorld)
        {
            if (pOVitals == null || pfSay == null || pfSayText == null)
            {
                return;
            }

            int liMantra = FindMantra(psMantra, pOStrings);
            if (liMantra < 0)
            {
                pfSay(NotAMantraMessage);
                return;
            }

            if (UWKnowledge.Current != null)
            {
                UWKnowledge.Current.Chanted(liMantra);
            }

            switch (liMantra)
            {
                case CupMantra:
                    pfSayText(CupDirection(pOStrings, pIWorld));
                    return;
                case KeyMantra:
                    fGiveKey(pIWorld, pfSay);
                    return;
            }

            int liFirst, liCount, liQuest;
            bool lbGroup = TryGetGroup(liMantra, out liFirst, out liCount, out liQuest);
            if (!lbGroup && liMantra >= SkillMantras)
            {
                pfSay(NotAMantraMessage);
                return;
            }

            if (pOVitals.SkillPoints <= 0)
            {
                pfSay(NotReadyMessage);
                return;
            }

            if (!lbGroup)
            {
                // A single skill's mantra raises it greatly: two advances for the one point.
                bool lbRose = pOVitals.GrantSkillAdvance(liMantra);
                pOVitals.GrantSkillAdvance(liMantra);
                pOVitals.SpendSkillPoint();
                pfSayText(lbRose
                    ? UWText.F("msg.shrine.advanced_greatly", UWText.Block(pOStrings, GeneralBlock, pITexts.ShrineAdvancedGreatlyMessage, string.Empty), fSkillName(liMantra, pOStrings))
                    : UWText.Block(pOStrings, GeneralBlock, NothingRoseMessage, string.Empty));
                return;
            }

            // A group mantra advances one of its skills, drawn among those that can still rise.
            List<int> lOCanRise = new List<int>();
            for (int liSkill = liFirst; liSkill < liFirst + liCount; liSkill++)
            {
                if (pOVitals.GetSkillByNumber(liSkill) < UWPlayerVitals.MaxSkill)
                {
                    lOCanRise.Add(liSkill);
                }
            }

            bool lbSpends = UWGameSession.Current != null ? UWGameSession.Current.Rules.Quirks.GroupMantraSpendsPointRegardless : GroupMantraSpendsPointRegardless;
            if (lOCanRise.Count == 0)
            {
                if (lbSpends)
                {
                    pOVitals.SpendSkillPoint();
                }

                pfSay(NothingRoseMessage);
                return;
            }

            int liRaised = lOCanRise[UWRandom.Next(lOCanRise.Count)];
            pOVitals.GrantSkillAdvance(liRaised);
            pOVitals.SpendSkillPoint();
            pfSayText(UWText.F("msg.shrine.advanced", UWText.Block(pOStrings, GeneralBlock, pITexts.ShrineAdvancedMessage, string.Empty), fSkillName(liRaised, pOStrings)));
        }

        /// <summary>Where the Cup of Wonder lies from the player: the compass words, or "very near".</summary>
        public static string CupDirection(UWStrings pOStrings, IUWWorld pIWorld)
        {
            UWRules lORules = UWGameSession.Current != null ? UWGameSession.Current.Rules : new UWRules();
            string lsLead = UWText.Block(pOStrings, GeneralBlock, CupLead, string.Empty);
            UWSpot lOFeet = pIWorld != null && pIWorld.Player != null ? pIWorld.Player.FeetSpot : UWSpot.Nowhere;
            if (!lOFeet.IsOnMap)
            {
                return lsLead + UWText.T("msg.shrine.cup_end");
            }

            int liDx = lORules.Story.Cup.TileX - lOFeet.Tile.X;
            int liDy = lORules.Story.Cup.TileY - lOFeet.Tile.Y;
            bool lbSameLevel = pIWorld.LevelIndex == lORules.Levels.CupOfWonder;
            if (lbSameLevel && Math.Abs(liDx) <= CupVeryNearTiles && Math.Abs(liDy) <= CupVeryNearTiles)
            {
                return lsLead + UWText.T("msg.shrine.cup_very_near") + UWText.T("msg.shrine.cup_end");
            }

            // North is +y; the words run clockwise from it.
            List<string> lOWords = new List<string>();
            if (liDy != 0)
            {
                lOWords.Add(UWText.Block(pOStrings, GeneralBlock, FirstDirectionWord + (liDy > 0 ? 0 : 4), string.Empty));
            }

            if (liDx != 0)
            {
                lOWords.Add(UWText.Block(pOStrings, GeneralBlock, FirstDirectionWord + (liDx > 0 ? 2 : 6), string.Empty));
            }

            return lsLead + string.Join(UWText.T("msg.shrine.cup_and"), lOWords) + UWText.T("msg.shrine.cup_end");
        }

        private static string fSkillName(int piSkill, UWStrings pOStrings)
        {
            return pOStrings != null ? UWCharacterText.SkillName(pOStrings, piSkill) : string.Empty;
        }

        private static void fGiveKey(IUWWorld pIWorld, Action<int> pfSay)
        {
            UWObject lOKey = pIWorld != null ? UWObjectFactory.Create(UWObjectIds.KeyOfTruth, pIWorld.Data) : null;
            if (lOKey != null && pIWorld.GiveToHand(lOKey, true))
            {
                pfSay(KeyGivenMessage);
                return;
            }

            pfSay(NotReadyMessage);
        }
    }
}
