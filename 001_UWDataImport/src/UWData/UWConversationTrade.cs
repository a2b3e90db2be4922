using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A barter opened by a conversation: the partner's goods laid out in his slots, the player's
    /// offer in his, the marks on both, and the partner's threshold, patience and appraisal that
    /// judge an offer. Goods the partner gave up stay in his slots, marked bought, for the player
    /// to take; what is left when the barter ends goes back where it came from.
    /// </summary>
    public sealed class UWConversationTrade
    {
        public const string SetupFunction = "setup_to_barter";

        // The original's values of the trade rules (UWRulesTrade); the rules file may change them.
        public const int ThresholdPerPoint = 6;
        public const int ThresholdNoiseLow = -25;
        public const int ThresholdNoiseHigh = 25;
        public const int ThresholdCharmFactor = 2;
        public const int PatienceNoiseLow = -20;
        public const int PatienceNoiseHigh = 100;
        public const int PatienceCharmDivisor = 2;
        public const int InsultPatienceCost = 2;
        public const int TooLittlePatienceCost = 1;
        public const int AppraisalBase = 15;
        public const int AppraisalPerPoint = 6;
        public const int AppraisalNoiseLow = -25;
        public const int AppraisalNoiseHigh = 50;
        public const int BarterLookLimit = 40;
        public const int BarterOverflowRoll = 8;
        public const int BarterOverflowSkipBelow = 5;
        public const int DemandCharmDivisor = 6;
        public const int DemandWeaponBonus = 1;
        public const int DemandGoodsDivisor = 10;
        public const int JudgementAccuracyBase = 50;
        public const int JudgementAppraiseNumerator = 45;
        public const int JudgementAppraiseDenominator = 30;

        /// <summary>
        /// The evaluations (what the player gets for a hundred of what he gives) the verdicts
        /// start above, best first; below them all the ninth, the worst.
        /// </summary>
        public static readonly int[] miJudgementVerdictAbove = { 200, 150, 120, 100, 85, 70, 50, 30 };

        // The partner's patience before Charm, and how many offers he hears at least.
        private const int BasePatience = 10;
        private const int SlotsUw1 = 4;
        private const int SlotsUw2 = 6;

        private readonly UWConversationSession mOSession;
        private int miPatience;
        private int miThreshold;
        private int miAppraisal;
        private int miLastOffer = -1;

        public UWObject[] NpcItems { get; }
        public UWObject[] PlayerItems { get; }
        public bool[] NpcSelected { get; }
        public bool[] PlayerSelected { get; }
        public bool[] NpcBought { get; }

        /// <summary>Goods of the partner's were given up and may be taken from his slots.</summary>
        public bool NpcGoodsBought { get; private set; }

        /// <summary>Rises with every change the screens must draw again.</summary>
        public int Version { get; private set; }

        public UWConversationTrade(UWConversationSession pOSession)
        {
            mOSession = pOSession;
            int liSlots = pOSession.Game.Game.Game == UWGame.Uw2 ? SlotsUw2 : SlotsUw1;
            NpcItems = new UWObject[liSlots];
            PlayerItems = new UWObject[liSlots];
            NpcSelected = new bool[liSlots];
            PlayerSelected = new bool[liSlots];
            NpcBought = new bool[liSlots];
        }

        private UWRulesTrade fRules => UWRules.Current.Trade;
        private IUWRandom fRandom => mOSession.Game.Random;
        private List<UWObject> fNpcGoods => mOSession.Npc?.Contents;

        private int fSkill(UWPlayerData.Skill peSkill) => mOSession.Host != null ? mOSession.Host.GetPlayerSkill(peSkill) : 0;

        // A percentage move within the rule's ends.
        private int fNoise(int piValue, int piLow, int piHigh)
        {
            return piValue + piValue * fRandom.Next(Math.Min(piLow, piHigh), Math.Max(piLow, piHigh) + 1) / 100;
        }

        /// <summary>
        /// The partner's row level stands for his points in trade: the threshold he asks above the
        /// goods' worth and how well he knows his own goods.
        /// </summary>
        private int fPartnerPoints()
        {
            UWObjectClassProperties loProperties = mOSession.Data?.ObjectClassProperties;
            return mOSession.Npc != null && loProperties != null && loProperties.TryGetCritter(mOSession.Npc.ID, out UWObjectClassProperties.Critter loCritter)
                ? loCritter.Level : 0;
        }

        /// <summary>What goods are worth: the table's value for each item of the stack.</summary>
        public int ValueOf(UWObject pOItem)
        {
            UWCommonObjectProperties loCommon = mOSession.Data?.CommonObjectProperties;
            return pOItem != null && loCommon != null && loCommon.TryGet(pOItem.ID, out UWCommonObjectProperties.Entry loEntry)
                ? loEntry.Value * UWStackRules.CountAtLeastOne(pOItem) : 0;
        }

        // ------------------------------------------------------------------
        // Setting out and ending
        // ------------------------------------------------------------------

        /// <summary>
        /// The partner lays out his goods: the first ones he looks at fill his slots, and once
        /// they are full a roll may put a later good in a random slot instead.
        /// </summary>
        private void fSetUp()
        {
            UWNpc loNpc = mOSession.Npc;
            if (loNpc != null && loNpc.Contents == null)
            {
                IList<UWObject> loMaster = mOSession.Host?.World?.Level?.Masterlist;
                if (loMaster != null) loNpc.EnsureContentsLoaded(loMaster);
                else loNpc.SetContents(new List<UWObject>());
            }
            List<UWObject> loGoods = fNpcGoods ?? new List<UWObject>();
            int liFilled = 0;
            for (int liGood = 0; liGood < loGoods.Count && liGood < fRules.Layout.LookLimit; liGood++)
            {
                UWObject loGood = loGoods[liGood];
                if (loGood == null) continue;
                if (liFilled < NpcItems.Length)
                {
                    NpcItems[liFilled++] = loGood;
                    continue;
                }
                int liRoll = fRandom.Next(Math.Max(1, fRules.Layout.OverflowRoll));
                if (liRoll < fRules.Layout.OverflowSkipBelow) continue;
                NpcItems[fRandom.Next(NpcItems.Length)] = loGood;
            }
            int liPoints = fPartnerPoints();
            int liCharm = fSkill(UWPlayerData.Skill.Charm);
            miThreshold = Math.Max(0, fNoise(liPoints * fRules.Threshold.PerPoint, fRules.Threshold.NoiseLow, fRules.Threshold.NoiseHigh)
                - liCharm * fRules.Threshold.CharmFactor);
            miPatience = Math.Max(1, fNoise(BasePatience, fRules.Patience.NoiseLow, fRules.Patience.NoiseHigh)
                + liCharm / Math.Max(1, fRules.Patience.CharmDivisor));
            miAppraisal = Math.Max(0, fNoise(Math.Max(0, fRules.Appraisal.Base - liPoints) * fRules.Appraisal.PerPoint,
                fRules.Appraisal.NoiseLow, fRules.Appraisal.NoiseHigh));
            Version++;
        }

        /// <summary>
        /// Ends the barter: bought goods still in the partner's slots and the player's own goods
        /// go to the player; the rest stays the partner's.
        /// </summary>
        internal void End()
        {
            for (int liSlot = 0; liSlot < NpcItems.Length; liSlot++)
            {
                if (NpcItems[liSlot] != null && NpcBought[liSlot])
                {
                    fNpcGoods?.Remove(NpcItems[liSlot]);
                    fGiveToPlayer(NpcItems[liSlot]);
                }
                NpcItems[liSlot] = null;
                if (PlayerItems[liSlot] != null) fGiveToPlayer(PlayerItems[liSlot]);
                PlayerItems[liSlot] = null;
                NpcSelected[liSlot] = PlayerSelected[liSlot] = NpcBought[liSlot] = false;
            }
            NpcGoodsBought = false;
            Version++;
        }

        private void fGiveToPlayer(UWObject pOItem)
        {
            IUWWorld loWorld = mOSession.Host?.World;
            if (loWorld == null)
            {
                UWLog.Warning("[Trade] no world to hand object " + pOItem.ID + " back to.");
                return;
            }
            if (!loWorld.GiveToHand(pOItem, true)) loWorld.DropAtPlayer(pOItem);
        }

        // ------------------------------------------------------------------
        // The slots, as the screens move goods
        // ------------------------------------------------------------------

        private bool fIsSlot(int piSlot) => piSlot >= 0 && piSlot < NpcItems.Length;

        /// <summary>
        /// Puts a good onto a player slot. Gives back what the slot held (swapped out), or the good
        /// itself when the slot does not exist.
        /// </summary>
        public UWObject DropOnPlayerSlot(int piSlot, UWObject pOItem)
        {
            if (!fIsSlot(piSlot)) return pOItem;
            UWObject loWas = PlayerItems[piSlot];
            PlayerItems[piSlot] = pOItem;
            PlayerSelected[piSlot] = pOItem != null;
            Version++;
            return loWas;
        }

        /// <summary>Puts a good on an empty player slot.</summary>
        public void PutInPlayerSlot(int piSlot, UWObject pOItem)
        {
            if (!fIsSlot(piSlot) || PlayerItems[piSlot] != null) return;
            PlayerItems[piSlot] = pOItem;
            PlayerSelected[piSlot] = pOItem != null;
            Version++;
        }

        public UWObject TakeFromPlayerSlot(int piSlot)
        {
            if (!fIsSlot(piSlot)) return null;
            UWObject loItem = PlayerItems[piSlot];
            PlayerItems[piSlot] = null;
            PlayerSelected[piSlot] = false;
            Version++;
            return loItem;
        }

        /// <summary>Part of a player slot's stack was taken; an emptied stack leaves the slot.</summary>
        public void PlayerSlotPartTaken(int piSlot)
        {
            if (!fIsSlot(piSlot)) return;
            if (PlayerItems[piSlot] != null && PlayerItems[piSlot].HasQuantity && PlayerItems[piSlot].Quantity == 0)
            {
                PlayerItems[piSlot] = null;
                PlayerSelected[piSlot] = false;
            }
            Version++;
        }

        /// <summary>Takes a bought good from the partner's slot; it leaves his inventory.</summary>
        public UWObject TakeFromNpcSlot(int piSlot)
        {
            if (!fIsSlot(piSlot) || !NpcBought[piSlot]) return null;
            UWObject loItem = NpcItems[piSlot];
            fNpcGoods?.Remove(loItem);
            NpcItems[piSlot] = null;
            NpcBought[piSlot] = false;
            NpcSelected[piSlot] = false;
            Version++;
            return loItem;
        }

        /// <summary>A good taken from the partner's slot goes back onto it, still bought.</summary>
        public void ReturnToNpcSlot(int piSlot, UWObject pOItem)
        {
            if (!fIsSlot(piSlot) || pOItem == null || NpcItems[piSlot] != null) return;
            NpcItems[piSlot] = pOItem;
            NpcBought[piSlot] = true;
            List<UWObject> loGoods = fNpcGoods;
            if (loGoods != null && !loGoods.Contains(pOItem)) loGoods.Add(pOItem);
            Version++;
        }

        /// <summary>Part of a partner slot's stack was taken; an emptied stack leaves the slot.</summary>
        public void NpcSlotChanged(int piSlot)
        {
            if (!fIsSlot(piSlot)) return;
            UWObject loItem = NpcItems[piSlot];
            if (loItem != null && loItem.HasQuantity && loItem.Quantity == 0)
            {
                fNpcGoods?.Remove(loItem);
                NpcItems[piSlot] = null;
                NpcBought[piSlot] = NpcSelected[piSlot] = false;
            }
            Version++;
        }

        public void ToggleNpcSelected(int piSlot)
        {
            if (!fIsSlot(piSlot) || NpcItems[piSlot] == null || NpcBought[piSlot]) return;
            NpcSelected[piSlot] = !NpcSelected[piSlot];
            Version++;
        }

        public void TogglePlayerSelected(int piSlot)
        {
            if (!fIsSlot(piSlot) || PlayerItems[piSlot] == null) return;
            PlayerSelected[piSlot] = !PlayerSelected[piSlot];
            Version++;
        }

        // ------------------------------------------------------------------
        // Judging an offer
        // ------------------------------------------------------------------

        private int fOfferedValue()
        {
            int liValue = 0;
            for (int liSlot = 0; liSlot < PlayerItems.Length; liSlot++)
                if (PlayerSelected[liSlot]) liValue += ValueOf(PlayerItems[liSlot]);
            return liValue;
        }

        private int fAskedValue()
        {
            int liValue = 0;
            for (int liSlot = 0; liSlot < NpcItems.Length; liSlot++)
                if (NpcSelected[liSlot]) liValue += ValueOf(NpcItems[liSlot]);
            return liValue;
        }

        private bool fHasAsked()
        {
            foreach (bool lbSelected in NpcSelected) if (lbSelected) return true;
            return false;
        }

        /// <summary>What the partner takes the asked goods to be worth, by his appraisal.</summary>
        private int fPartnerAsks()
        {
            int liAsked = fAskedValue();
            return liAsked + liAsked * (miThreshold + miAppraisal) / 100;
        }

        public enum OfferEnum
        {
            Accepted = 1,
            TooLittle = 0,
            Insult = -1,
            NoPatience = -2,
            NothingAsked = -3
        }

        /// <summary>
        /// The partner judges the offer: enough and the goods change hands; less than last time
        /// an insult, else too little, each costing patience until none is left.
        /// </summary>
        public OfferEnum Offer()
        {
            if (!fHasAsked()) return OfferEnum.NothingAsked;
            if (miPatience <= 0) return OfferEnum.NoPatience;
            int liOffered = fOfferedValue();
            if (liOffered >= fPartnerAsks())
            {
                fCloseDeal(true);
                return OfferEnum.Accepted;
            }
            bool lbInsult = miLastOffer >= 0 && liOffered <= miLastOffer;
            miPatience -= lbInsult ? fRules.Patience.InsultCost : fRules.Patience.TooLittleCost;
            miLastOffer = liOffered;
            Version++;
            return miPatience <= 0 ? OfferEnum.NoPatience : lbInsult ? OfferEnum.Insult : OfferEnum.TooLittle;
        }

        /// <summary>
        /// The player demands the asked goods for nothing. The partner gives in when the player's
        /// roll (and Charm, and a drawn weapon) beats his (and the goods' worth).
        /// </summary>
        public bool Demand()
        {
            if (!fHasAsked()) return false;
            int liPlayer = fRandom.Next(1, 21) + fSkill(UWPlayerData.Skill.Charm) / Math.Max(1, fRules.Demand.CharmDivisor)
                + (mOSession.Host != null && mOSession.Host.PlayerWeaponDrawn ? fRules.Demand.WeaponBonus : 0);
            int liPartner = fRandom.Next(1, 21) + fAskedValue() / Math.Max(1, fRules.Demand.GoodsDivisor);
            UWNpc loNpc = mOSession.Npc;
            if (!mOSession.Variant.DemandGivesIn(liPlayer, liPartner, loNpc != null && loNpc.NPCIsAlly)) return false;
            fCloseDeal(false);
            if (loNpc != null && mOSession.Variant.GivingInLowersAttitude(loNpc.NPCAttitude)) loNpc.NPCAttitude = (byte)(loNpc.NPCAttitude - 1);
            return true;
        }

        /// <summary>The player lets it go: the marks are cleared.</summary>
        public void Decline()
        {
            for (int liSlot = 0; liSlot < NpcSelected.Length; liSlot++) NpcSelected[liSlot] = PlayerSelected[liSlot] = false;
            Version++;
        }

        /// <summary>
        /// The player's own judgement of the deal as marked, 0 (best) to 8: his appraisal of the
        /// evaluation is off by up to AccuracyBase per cent less what his Appraise skill takes off.
        /// </summary>
        public int Judgement()
        {
            int liOffered = fOfferedValue();
            int liAsked = fAskedValue();
            int liEvaluation = liOffered <= 0 ? (liAsked > 0 ? int.MaxValue / 2 : 100) : liAsked * 100 / liOffered;
            UWRulesTrade.JudgementRules loRules = fRules.Judgement;
            int liError = Math.Max(0, loRules.AccuracyBase - fSkill(UWPlayerData.Skill.Appraise) * loRules.AppraiseNumerator / Math.Max(1, loRules.AppraiseDenominator));
            liEvaluation = fNoise(liEvaluation, -liError, liError);
            int[] lyAbove = loRules.VerdictAbove ?? miJudgementVerdictAbove;
            for (int liVerdict = 0; liVerdict < lyAbove.Length; liVerdict++)
            {
                if (liEvaluation > lyAbove[liVerdict]) return liVerdict;
            }
            return lyAbove.Length;
        }

        // The marked goods change hands: the player's go to the partner, his become bought.
        private void fCloseDeal(bool pbPaid)
        {
            for (int liSlot = 0; liSlot < NpcItems.Length; liSlot++)
            {
                if (pbPaid && PlayerSelected[liSlot] && PlayerItems[liSlot] != null)
                {
                    fNpcGoods?.Add(PlayerItems[liSlot]);
                    PlayerItems[liSlot] = null;
                    PlayerSelected[liSlot] = false;
                }
                if (NpcSelected[liSlot] && NpcItems[liSlot] != null)
                {
                    NpcBought[liSlot] = true;
                    NpcSelected[liSlot] = false;
                    NpcGoodsBought = true;
                }
            }
            miLastOffer = -1;
            Version++;
        }

        // ------------------------------------------------------------------
        // The functions
        // ------------------------------------------------------------------

        public static void RegisterFunctions(UWConversationFunctionTable pOTable)
        {
            const UWConversationFunctionTable.Provider Trade = UWConversationFunctionTable.Provider.Trade;
            pOTable
                .Register(SetupFunction, Trade, (s, c) =>
                {
                    s.Trade?.End();
                    s.Trade = new UWConversationTrade(s);
                    s.Trade.fSetUp();
                    return 1;
                })
                .Register("end_barter", Trade, (s, c) => { s.Trade.End(); s.Trade = null; return 1; })
                .Register("do_offer", Trade, (s, c) => (int)s.Trade.Offer())
                .Register("do_demand", Trade, (s, c) => s.Trade.Demand() ? 1 : 0)
                .Register("do_decline", Trade, (s, c) => { s.Trade.Decline(); return 0; })
                .Register("do_judgement", Trade, (s, c) => s.Trade.Judgement())
                // Fills the two lists with the slots and the object ids of the player's marked goods.
                .Register("show_inv", Trade, (s, c) =>
                {
                    UWConversationTrade loTrade = s.Trade;
                    int liCount = 0;
                    for (int liSlot = 0; liSlot < loTrade.PlayerItems.Length; liSlot++)
                    {
                        if (!loTrade.PlayerSelected[liSlot] || loTrade.PlayerItems[liSlot] == null) continue;
                        if (c.Addresses.Count > 0) s.Vm.Write(c.Addresses[0] + liCount, liSlot + 1);
                        if (c.Addresses.Count > 1) s.Vm.Write(c.Addresses[1] + liCount, loTrade.PlayerItems[liSlot].ID);
                        liCount++;
                    }
                    return liCount;
                })
                // The player's goods in the listed slots (counted from 1) go to the partner.
                .Register("give_to_npc", Trade, (s, c) =>
                {
                    UWConversationTrade loTrade = s.Trade;
                    int liGiven = 0;
                    for (int liAt = 0; c.Addresses.Count > 0 && liAt < c.Argument(1); liAt++)
                    {
                        int liSlot = s.Vm.Read(c.Addresses[0] + liAt) - 1;
                        UWObject loItem = loTrade.TakeFromPlayerSlot(liSlot);
                        if (loItem == null) continue;
                        loTrade.fNpcGoods?.Add(loItem);
                        liGiven++;
                    }
                    return liGiven;
                })
                // The first of the partner's goods of an object id goes to the player.
                .Register("take_from_npc", Trade, (s, c) =>
                {
                    List<UWObject> loGoods = s.Trade.fNpcGoods;
                    UWObject loItem = loGoods?.Find(o => o != null && o.ID == c.Argument(0));
                    if (loItem == null) return 0;
                    for (int liSlot = 0; liSlot < s.Trade.NpcItems.Length; liSlot++)
                    {
                        if (s.Trade.NpcItems[liSlot] == loItem) { s.Trade.NpcItems[liSlot] = null; s.Trade.NpcSelected[liSlot] = s.Trade.NpcBought[liSlot] = false; }
                    }
                    loGoods.Remove(loItem);
                    s.Trade.fGiveToPlayer(loItem);
                    s.Trade.Version++;
                    return 1;
                })
                // How many of an object id the player offers, counting stacks.
                .Register("count_inv", Trade, (s, c) =>
                {
                    int liCount = 0;
                    for (int liSlot = 0; liSlot < s.Trade.PlayerItems.Length; liSlot++)
                    {
                        UWObject loItem = s.Trade.PlayerItems[liSlot];
                        if (loItem != null && s.Trade.PlayerSelected[liSlot] && loItem.ID == c.Argument(0)) liCount += UWStackRules.CountAtLeastOne(loItem);
                    }
                    return liCount;
                })
                // The partner gets a new good; the first game adds it to a stack he carries.
                .Register("do_inv_create", Trade, (s, c) =>
                {
                    List<UWObject> loGoods = s.Trade.fNpcGoods;
                    if (loGoods == null) return 0;
                    UWObject loStack = s.Variant.InvCreateJoinsStack
                        ? loGoods.Find(o => o != null && o.ID == c.Argument(0) && UWStackRules.IsStackable(o)) : null;
                    if (loStack != null)
                    {
                        loStack.Quantity = (ushort)(UWStackRules.CountAtLeastOne(loStack) + 1);
                        loStack.HasQuantity = true;
                    }
                    else loGoods.Add(new UWObject((ushort)c.Argument(0)) { HasQuantity = true, Quantity = 1 });
                    s.Trade.Version++;
                    return 1;
                })
                .Register("do_inv_delete", Trade, (s, c) =>
                {
                    List<UWObject> loGoods = s.Trade.fNpcGoods;
                    UWObject loItem = loGoods?.Find(o => o != null && o.ID == c.Argument(0));
                    if (loItem == null) return 0;
                    loGoods.Remove(loItem);
                    for (int liSlot = 0; liSlot < s.Trade.NpcItems.Length; liSlot++)
                        if (s.Trade.NpcItems[liSlot] == loItem) s.Trade.NpcItems[liSlot] = null;
                    s.Trade.Version++;
                    return 1;
                })
                // The player slot (from 1) that holds an object id, 0 when none does.
                .Register("find_barter", Trade, (s, c) =>
                {
                    for (int liSlot = 0; liSlot < s.Trade.PlayerItems.Length; liSlot++)
                        if (s.Trade.PlayerItems[liSlot] != null && s.Trade.PlayerItems[liSlot].ID == c.Argument(0)) return liSlot + 1;
                    return 0;
                })
                .Register("find_barter_total", Trade, (s, c) =>
                {
                    int liCount = 0;
                    foreach (UWObject loItem in s.Trade.PlayerItems)
                        if (loItem != null && loItem.ID == c.Argument(0)) liCount += UWStackRules.CountAtLeastOne(loItem);
                    return liCount;
                });
        }

        /// <summary>
        /// The second game barters through the first game's functions, over six slots a side
        /// instead of four (the constructor); it imports no barter function of its own.
        /// </summary>
        public static void RegisterFunctionsUw2(UWConversationFunctionTable pOTable)
        {
            if (!pOTable.Contains(SetupFunction)) RegisterFunctions(pOTable);
        }
    }
}
