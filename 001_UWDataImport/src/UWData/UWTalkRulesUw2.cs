namespace UWDataImport.UWData
{
    /// <summary>
    /// The named speaker and backot rules of UW2, on its own string catalogs.
    /// </summary>
    public static class UWTalkRulesUw2
    {
        /// <summary>
        /// UW2 block 7: generic greetings by class, then named refusals 186 to 198.
        /// </summary>
        public const int RefusalBlock = 7;
        public const int NotACreatureString = 0;
        public const int NoResponseString = 1;

        /// <summary>
        /// The visual Wisp on Dagmaalen's isle: conversation taken, body 64.
        /// </summary>
        public const int WispId = 461;
        public const int WispBodyId = 64;
        public const int WispWhoami = 48;
        public const int WispAttitude = 3;
        public const int WispGoal = 10;

        /// <summary>
        /// The roaming Wisps say nothing: free roam and 15.
        /// </summary>
        private const int SilentGoal = 15;

        /// <summary>
        /// The Isle of the Wisps sign, a page of block 4.
        /// </summary>
        public const int NothingFirstString = 166;
        public const int NothingTalk = 4;

        /// <summary>
        /// First string of the thirty-one generic greetings of block 1, one per class.
        /// </summary>
        public const int GenericFirstSlot = 256;
        private const int ClassMask = 63;

        public static bool IsWisp(UWObject pOThing)
        {
            return pOThing != null && pOThing.ID == WispId;
        }

        /// <summary>
        /// Initiate what the creature would say. Slot is the named speaker of its
        /// whoami (0 for a generic one). Nothing refuses at all.
        /// </summary>
        public static AnswerEnum Answer(UWObject pOThing, UWConversations pOConversations,
            bool pbTimeStands, IUWConversationVariant pIVariant, out int piSlot)
        {
            // Slot stays 0 on every answer but Talks.
            piSlot = 0;
            UWNpc lONpc = pOThing as UWNpc;
            if (lONpc == null)
            {
                return AnswerEnum.NotACreature;
            }
            // The silent goal and stopped time are checked first, so neither case reaches the
            // click rules.
            if (lONpc.NPCGoal == SilentGoal || pbTimeStands)
            {
                return AnswerEnum.NoResponse;
            }
            int lWhoami = lONpc.NPCwhoami;
            if (!UWClickRules.CreatureAnswers(lWhoami, lONpc.NPCGoal, lONpc.NPCGTarg,
                lONpc.NPCAttitude, lONpc.NPCIsAlly, pIVariant))
            {
                return AnswerEnum.NoResponse;
            }
            // A whoami of 0 takes the generic slot given by the low six bits of the object id: id
            // 70 gives 256 + 6 = 262.
            piSlot = lWhoami == 0 ? GenericFirstSlot + (lONpc.ID & ClassMask) : lWhoami;
            // Without catalogs, a creature that passes the checks always talks. With them, a slot
            // past the count or one with no code answers NoResponse.
            if (pOConversations != null)
            {
                UWConversations.Conversation lOConversation = piSlot < pOConversations.SlotCount
                    ? pOConversations.GetConversation(piSlot) : null;
                if (lOConversation == null || lOConversation.Code == null || lOConversation.Code.Length == 0)
                {
                    return AnswerEnum.NoResponse;
                }
            }
            return AnswerEnum.Talks;
        }

        /// <summary>
        /// The visible Wisp as the speaker of its whoami 48.
        /// </summary>
        public static UWNpc WispSpeaker()
        {
            // The body id is both the constructor argument and the object id.
            UWNpc lONpc = new UWNpc(WispBodyId);
            lONpc.ID = WispBodyId;
            lONpc.NPCwhoami = WispWhoami;
            lONpc.NPCAttitude = WispAttitude;
            lONpc.NPCGoal = WispGoal;
            return lONpc;
        }

        public enum AnswerEnum
        {
            Talks,
            NotACreature, //String 0: "That's not a creature".
            NoResponse //String 1: "It doesn't seem to respond."
        }
    }
}
