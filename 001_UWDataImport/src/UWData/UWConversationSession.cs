using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One talk with one partner: his conversation's code run by the VM, the lines it has said so
    /// far (the store the views read), the answers it waits on, the trade it opened, and what it
    /// changes in the world and the player when it ends.
    /// </summary>
    public sealed class UWConversationSession
    {
        /// <summary>One line of the history: the partner's, the player's answer, or a picture.</summary>
        public sealed class Line
        {
            public string Text;
            public bool IsNpc;
            public bool IsPlayer;
            // An answer printed back into the history.
            public bool IsReprint;
            // A picture (a face) instead of text; 0 for text.
            public int Picture;
        }

        private readonly DataImport mOData;
        private readonly UWConversations.Conversation mOConversation;
        private readonly UWConversationVM mOVm;
        private readonly UWConversationFunctionTable mOTable;
        private readonly List<string> mOStrings = new List<string>();
        private readonly List<Line> mOLines = new List<Line>();
        private readonly List<string> mOChoices = new List<string>();
        private readonly List<int> mOChoiceAnswers = new List<int>();
        private readonly List<string> mOMissing = new List<string>();
        private readonly List<string> mORulesToCome = new List<string>();
        private bool mbStarted;
        private bool mbEnded;
        private bool mbRemoveTalker;
        private bool mbTimedPause;

        private static UWConversationFunctionTable msDefaultTable;
        private static UWConversationFunctionTable msUw2Table;

        public UWConversationSession(DataImport pOData, UWNpc pONpc, int piSlot, IUWConversationHost pIHost, UWGameSession pOGame)
        {
            mOData = pOData;
            Npc = pONpc;
            Slot = piSlot;
            Host = pIHost;
            Game = pOGame ?? UWGameSession.Current;
            UWGame leGame = Game.Game.Game;
            Variant = Game.Game.Conversation;
            mOTable = leGame == UWGame.Uw2
                ? msUw2Table ?? (msUw2Table = UWConversationFunctionTable.CreateUw2())
                : msDefaultTable ?? (msDefaultTable = UWConversationFunctionTable.CreateDefault());
            PartnerName = fPartnerName();
            try
            {
                mOConversation = pOData?.Conversations?.GetConversation(piSlot);
            }
            catch (Exception lOEx)
            {
                Error = "conversation " + piSlot + " could not be read: " + lOEx.Message;
            }
            if (mOConversation == null || mOConversation.Code == null || mOConversation.Code.Length == 0)
            {
                IsFinished = true;
                mbEnded = true;
                return;
            }
            UWStringBlock loBlock = null;
            pOData.Strings?.Blocks.TryGetValue(mOConversation.StringBlock, out loBlock);
            // The code numbers the strings from 0; the block keeps an empty entry before them.
            if (loBlock != null && loBlock.Strings != null)
            {
                for (int liString = 1; liString < loBlock.Strings.Count; liString++) mOStrings.Add(loBlock.Strings[liString]);
            }
            if (Game.ConversationMemory == null) Game.ConversationMemory = new UWConversationGlobals(Game.Data?.DataPath ?? pOData.GameData?.DataPath, null);
            ushort[] lyGlobals = Game.ConversationMemory.Get(piSlot);
            int[] lyMemory = null;
            if (lyGlobals != null)
            {
                lyMemory = new int[lyGlobals.Length];
                for (int liAt = 0; liAt < lyGlobals.Length; liAt++) lyMemory[liAt] = (short)lyGlobals[liAt];
            }
            mOVm = new UWConversationVM(mOConversation, lyMemory) { Calls = fCall, Says = fSay };
            fSetVariables();
        }

        public UWNpc Npc { get; }
        public int Slot { get; }
        public string PartnerName { get; }
        public IUWConversationHost Host { get; }
        public UWGameSession Game { get; }
        public IUWConversationVariant Variant { get; }
        public DataImport Data => mOData;
        public UWConversationVM Vm => mOVm;

        public IReadOnlyList<Line> Lines => mOLines;

        /// <summary>The answers offered now, as shown; empty while none is asked for.</summary>
        public IReadOnlyList<string> Choices => mOChoices;

        /// <summary>The trade the partner opened; null while there is none.</summary>
        public UWConversationTrade Trade { get; internal set; }

        public bool IsFinished { get; private set; }

        public bool IsAskingText { get; private set; }

        /// <summary>Why the conversation stopped early; null when it did not.</summary>
        public string Error { get; private set; }

        /// <summary>The functions the code called that no table has.</summary>
        public IReadOnlyList<string> MissingFunctions => mOMissing;

        /// <summary>The functions the code called that are known but whose rules are not yet made.</summary>
        public IReadOnlyList<string> RulesToCome => mORulesToCome;

        /// <summary>The last text ended on a timed pause, so the ending holds it a while.</summary>
        public bool EndsWithTimedPause
        {
            get
            {
                for (int liLine = mOLines.Count - 1; liLine >= 0; liLine--)
                {
                    if (mOLines[liLine].Picture != 0) continue;
                    string lsText = (mOLines[liLine].Text ?? string.Empty).TrimEnd();
                    return mbTimedPause || lsText.EndsWith(UWConversationLayout.PageBreaks[1], StringComparison.Ordinal);
                }
                return mbTimedPause;
            }
        }

        public bool HasTalkerTeleport { get; private set; }
        public int TalkerTeleportX { get; private set; }
        public int TalkerTeleportY { get; private set; }
        public bool HasPlayerTeleport { get; private set; }
        public int TeleportLevel { get; private set; }
        public int TeleportX { get; private set; }
        public int TeleportY { get; private set; }

        /// <summary>Starts the code, or runs it on when it is not waiting for the player.</summary>
        public void Advance()
        {
            if (mbEnded || mOVm == null) return;
            if (!mbStarted)
            {
                mbStarted = true;
                mOVm.Run();
            }
            fAfterRun();
        }

        /// <summary>The player picks answer n, counted from 1; any other number is ignored.</summary>
        public void Choose(int piChoice)
        {
            if (mbEnded || IsAskingText || piChoice < 1 || piChoice > mOChoices.Count || !mOVm.IsSuspended) return;
            string lsChosen = mOChoices[piChoice - 1];
            int liAnswer = mOChoiceAnswers[piChoice - 1];
            mOChoices.Clear();
            mOChoiceAnswers.Clear();
            mOLines.Add(new Line { Text = lsChosen, IsPlayer = true, IsReprint = true });
            mbTimedPause = false;
            mOVm.Resume(liAnswer);
            fAfterRun();
        }

        /// <summary>The player's typed answer to an asked question.</summary>
        public void SupplyText(string psText)
        {
            if (mbEnded || !IsAskingText) return;
            IsAskingText = false;
            string lsText = psText ?? string.Empty;
            mOLines.Add(new Line { Text = lsText, IsPlayer = true, IsReprint = true });
            mbTimedPause = false;
            mOVm.Resume(AddString(lsText));
            fAfterRun();
        }

        /// <summary>Ends the talk where it stands; what it did stays done.</summary>
        public void Abort()
        {
            if (mOVm != null && !mOVm.IsFinished) mOVm.Stop();
            mOChoices.Clear();
            mOChoiceAnswers.Clear();
            IsAskingText = false;
            fEnd();
        }

        /// <summary>The player looks at a good on his own side of the trade.</summary>
        public void LookAtOwnTradeItem(UWObject pOItem)
        {
            fLookAtTradeItem(pOItem, UWRules.Current.Trade.Lore.OwnTarget);
        }

        /// <summary>The player looks at a good on the partner's side.</summary>
        public void LookAtPartnerTradeItem(UWObject pOItem)
        {
            fLookAtTradeItem(pOItem, UWRules.Current.Trade.Lore.PartnerTarget);
        }

        private void fLookAtTradeItem(UWObject pOItem, int piTarget)
        {
            if (pOItem == null || Host == null) return;
            UWCommonObjectProperties loCommon = mOData?.CommonObjectProperties;
            // The trade's own Lore check: a good not identifiable reads as unknown.
            int liDetail = UWLoreCheck.ResultUnknown;
            if (UWLoreCheck.CanBeIdentified(pOItem, loCommon))
            {
                liDetail = Math.Min(UWLoreCheck.ResultNamed, Math.Max(UWLoreCheck.ResultUnknown,
                    (int)UWSkillCheck.Check(Host.GetPlayerSkill(UWPlayerData.Skill.Lore), piTarget) + 1));
            }
            string lsText = Host.DescribeItem(pOItem, liDetail);
            if (!string.IsNullOrEmpty(lsText)) Host.ShowLookText(lsText);
        }

        // ------------------------------------------------------------------
        // The code's strings
        // ------------------------------------------------------------------

        /// <summary>A string by the code's number; empty for one out of range.</summary>
        public string String(int piId)
        {
            return piId >= 0 && piId < mOStrings.Count ? mOStrings[piId] ?? string.Empty : string.Empty;
        }

        /// <summary>Adds a string for the code (a typed answer, a name) and gives its number.</summary>
        public int AddString(string psText)
        {
            mOStrings.Add(psText ?? string.Empty);
            return mOStrings.Count - 1;
        }

        /// <summary>
        /// A string with its fields filled in: @ then G (a variable), S (a frame word) or P (the
        /// word a frame word points at), then S (a string number) or I (a number), then the
        /// address or offset.
        /// </summary>
        public string Format(string psText)
        {
            if (string.IsNullOrEmpty(psText) || psText.IndexOf('@') < 0 || mOVm == null) return psText ?? string.Empty;
            StringBuilder loOut = new StringBuilder(psText.Length);
            for (int liAt = 0; liAt < psText.Length; liAt++)
            {
                int liEnd = liAt + 3;
                if (psText[liAt] != '@' || liAt + 3 >= psText.Length || "GSP".IndexOf(psText[liAt + 1]) < 0 || "SI".IndexOf(psText[liAt + 2]) < 0)
                {
                    loOut.Append(psText[liAt]);
                    continue;
                }
                if (liEnd < psText.Length && psText[liEnd] == '-') liEnd++;
                int liDigits = liEnd;
                while (liEnd < psText.Length && char.IsDigit(psText[liEnd])) liEnd++;
                if (liEnd == liDigits)
                {
                    loOut.Append(psText[liAt]);
                    continue;
                }
                int liNumber = int.Parse(psText.Substring(liAt + 3, liEnd - liAt - 3), CultureInfo.InvariantCulture);
                int liValue;
                switch (psText[liAt + 1])
                {
                    case 'G': liValue = mOVm.Read(liNumber); break;
                    case 'S': liValue = mOVm.Read(mOVm.BasePointer + liNumber); break;
                    default: liValue = mOVm.Read(mOVm.Read(mOVm.BasePointer + liNumber) & 0xFFFF); break;
                }
                loOut.Append(psText[liAt + 2] == 'S' ? String(liValue) : liValue.ToString(CultureInfo.InvariantCulture));
                liAt = liEnd - 1;
            }
            return loOut.ToString();
        }

        // ------------------------------------------------------------------
        // Running
        // ------------------------------------------------------------------

        private int fCall(UWConversationFunctionTable.Call pOCall)
        {
            if (!mOTable.TryGet(pOCall.Name, out UWConversationFunctionTable.Entry loEntry))
            {
                if (!mOMissing.Contains(pOCall.Name)) mOMissing.Add(pOCall.Name);
                return 0;
            }
            if (loEntry.Provider == UWConversationFunctionTable.Provider.Trade && Trade == null && pOCall.Name != UWConversationTrade.SetupFunction)
            {
                // A trade function before the trade was set up has nothing to act on.
                return 0;
            }
            return loEntry.Function(this, pOCall);
        }

        private void fSay(int piString)
        {
            fSaid(piString, true);
        }

        // A string of the code said: into the history, and into what the player knows (the
        // strings count from 1 there, after the block's empty first entry).
        private void fSaid(int piString, bool pbNpc)
        {
            AddLine(String(piString), pbNpc);
            if (mOConversation != null && piString >= 0 && piString < mOStrings.Count)
                UWKnowledge.Current.SawString(mOConversation.StringBlock, piString + 1, PartnerName);
        }

        /// <summary>
        /// A line of text into the history, the partner's or the narrator's; in a lizard man's
        /// talk the words the player may read are translated.
        /// </summary>
        public void AddLine(string psText, bool pbNpc)
        {
            string lsText = Format(psText);
            if (UWLizardWords.IsLizardConversation(Slot)) lsText = UWLizardWords.Shown(lsText, UWKnowledge.Current);
            mOLines.Add(new Line { Text = lsText, IsNpc = pbNpc });
            mbTimedPause = false;
        }

        private void fAfterRun()
        {
            if (mOVm.IsFinished)
            {
                if (mOVm.Error != null && Error == null) Error = mOVm.Error;
                fEnd();
            }
        }

        private void fAsk(IList<int> pOStrings, IList<int> pOAnswers)
        {
            mOChoices.Clear();
            mOChoiceAnswers.Clear();
            for (int liChoice = 0; liChoice < pOStrings.Count; liChoice++)
            {
                string lsChoice = Format(String(pOStrings[liChoice]));
                mOChoices.Add(UWLizardWords.IsLizardConversation(Slot) ? UWLizardWords.Shown(lsChoice, UWKnowledge.Current) : lsChoice);
                mOChoiceAnswers.Add(pOAnswers[liChoice]);
            }
            if (mOChoices.Count == 0)
            {
                Error = "a menu with no answers";
                mOVm.Stop();
                return;
            }
            mOVm.Suspend();
        }

        // The words of a list in memory up to its closing 0.
        private List<int> fList(int piAddress)
        {
            List<int> loWords = new List<int>();
            for (int liAt = piAddress; liAt < piAddress + 256; liAt++)
            {
                int liWord = mOVm.Read(liAt);
                if (liWord == 0) break;
                loWords.Add(liWord);
            }
            return loWords;
        }

        private void fEnd()
        {
            if (mbEnded) return;
            mbEnded = true;
            IsFinished = true;
            Trade?.End();
            Trade = null;
            fGetVariables();
            Game.ConversationMemory?.Set(Slot, mOVm.Globals());
            if (Npc != null) Npc.NPCTalkedTo = true;
            if (mbRemoveTalker && Npc != null && Host?.World != null) Host.World.Remove(Npc);
        }

        private string fPartnerName()
        {
            string lsName = UWText.PartnerName(mOData, UWConversations.GetPartnerNameIndex(Slot), null);
            if (!string.IsNullOrEmpty(lsName)) return lsName;
            // A generic speaker goes by his kind.
            return Npc != null ? UWText.Capitalised(UWText.ObjectName(mOData, Npc.ID, false, false, string.Empty)) : string.Empty;
        }

        // ------------------------------------------------------------------
        // The imported variables
        // ------------------------------------------------------------------

        private int fDungeonLevel => Host?.World != null ? Host.World.LevelIndex + 1 : 0;

        private void fSetVariables()
        {
            foreach (UWConversations.Import loImport in mOConversation.Imports)
            {
                if (loImport.IsFunction) continue;
                int? liValue = fVariable(loImport.Name);
                if (liValue.HasValue) mOVm.Write(loImport.IdOrAddress, liValue.Value);
            }
        }

        private int? fVariable(string psName)
        {
            bool lbPlayer = Host != null && Host.HasPlayer;
            switch (psName)
            {
                case "play_hunger": return lbPlayer ? Host.PlayerHunger : (int?)null;
                case "play_health": return lbPlayer ? Host.PlayerMaxHitPoints : (int?)null;
                case "play_hp": return lbPlayer ? Host.PlayerHitPoints : (int?)null;
                case "play_arms": return lbPlayer ? Host.PlayerAttack : (int?)null;
                case "play_power": return lbPlayer ? Host.PlayerStrength : (int?)null;
                case "play_mana": return lbPlayer ? Host.PlayerMana : (int?)null;
                case "play_level": return lbPlayer ? Host.PlayerLevel : (int?)null;
                case "play_poison": return lbPlayer ? Host.PlayerPoison : (int?)null;
                case "play_drawn": return lbPlayer ? (Host.PlayerWeaponDrawn ? 1 : 0) : (int?)null;
                case "play_sex": return fPlayerIsFemale() ? 1 : 0;
                case "play_name": return AddString(fPlayerName());
                case "new_player_exp": return 0;
                case "game_time": return lbPlayer ? Host.PlayerClock : (int?)null;
                case "dungeon_level": return fDungeonLevel;
                case "npc_name": return AddString(PartnerName);
                case "npc_whoami": return Npc != null ? Npc.NPCwhoami : Slot;
                case "npc_attitude": return Npc?.NPCAttitude;
                case "npc_goal": return Npc?.NPCGoal;
                case "npc_gtarg": return Npc?.NPCGTarg;
                case "npc_talkedto": return Npc != null ? (Npc.NPCTalkedTo ? 1 : 0) : (int?)null;
                case "npc_level": return Npc?.NPCLevel;
                case "npc_hunger": return Npc?.NPCHunger;
                case "npc_hp": return Npc?.HitPoints;
                case "npc_xhome": return Npc?.NPCXHome;
                case "npc_yhome": return Npc?.NPCYHome;
                default: return null;
            }
        }

        private void fGetVariables()
        {
            if (mOVm == null) return;
            int liHunger = -1, liHitPoints = -1, liMana = -1, liPoison = -1;
            foreach (UWConversations.Import loImport in mOConversation.Imports)
            {
                if (loImport.IsFunction) continue;
                int liValue = mOVm.Read(loImport.IdOrAddress);
                switch (loImport.Name)
                {
                    case "play_hunger": liHunger = liValue; break;
                    case "play_hp": liHitPoints = liValue; break;
                    case "play_mana": liMana = liValue; break;
                    case "play_poison": liPoison = liValue; break;
                    case "new_player_exp": if (liValue != 0) Host?.ChangeExperience(liValue, fDungeonLevel); break;
                    case "npc_attitude": if (Npc != null) Npc.NPCAttitude = (byte)liValue; break;
                    case "npc_goal": if (Npc != null) Npc.NPCGoal = (byte)liValue; break;
                    case "npc_gtarg": if (Npc != null) Npc.NPCGTarg = (byte)liValue; break;
                    case "npc_hunger": if (Npc != null) Npc.NPCHunger = (byte)liValue; break;
                    case "npc_xhome": if (Npc != null) Npc.NPCXHome = (byte)liValue; break;
                    case "npc_yhome": if (Npc != null) Npc.NPCYHome = (byte)liValue; break;
                }
            }
            if (Host != null && Host.HasPlayer && (liHunger >= 0 || liHitPoints >= 0 || liMana >= 0 || liPoison >= 0))
            {
                Host.ApplyConversationValues(liHunger >= 0 ? liHunger : Host.PlayerHunger, liHitPoints >= 0 ? liHitPoints : Host.PlayerHitPoints,
                    liMana >= 0 ? liMana : Host.PlayerMana, liPoison >= 0 ? liPoison : Host.PlayerPoison);
            }
        }

        private UWPlayerData fPlayer => Game.Player ?? mOData?.InitialPlayer;

        private string fPlayerName()
        {
            if (Game.PlayerFileUw2 != null) return UWPlayerRecordUw2.Name(Game.PlayerFileUw2);
            return fPlayer != null ? fPlayer.Name : string.Empty;
        }

        private bool fPlayerIsFemale()
        {
            if (Game.PlayerFileUw2 != null) return UWPlayerRecordUw2.IsFemale(Game.PlayerFileUw2);
            return fPlayer != null && fPlayer.IsFemale;
        }

        // ------------------------------------------------------------------
        // The functions
        // ------------------------------------------------------------------

        // Known functions with no rules yet: a call is noted and answers 0.
        private static readonly string[] msRulesToCome =
        {
            "set_likes_dislikes", "x_obj_pos", "x_obj_stuff", "place_object", "respond", "plural"
        };

        private void fSetString(int piId, string psText)
        {
            if (piId >= 0 && piId < mOStrings.Count) mOStrings[piId] = psText ?? string.Empty;
        }

        // The live door in the tile acts as the gronk mode says (UWDoorRules.GronkTogglesDoor).
        private int fGronkDoor(int piTileX, int piTileY, int piMode)
        {
            IUWDoors lIDoors = Host?.World?.Doors;
            if (lIDoors == null) return 0;
            foreach (IUWDoor lIDoor in lIDoors.All)
            {
                if (lIDoor.Data == null || lIDoor.Data.TileX != piTileX || lIDoor.Data.TileY != piTileY) continue;
                if (!UWDoorRules.GronkTogglesDoor(piMode, lIDoor.IsHeadingClosed, lIDoor.IsMoving)) return 0;
                lIDoor.Toggle(UWTrapRules.Setter.Thing);
                return 1;
            }
            return 0;
        }

        // Every active creature of the race on the level whose attitude is not locked; how many.
        private int fSetRaceAttitude(int piAttitude, int piRace)
        {
            UWLevel loLevel = Host?.World?.Level;
            if (loLevel == null || loLevel.Masterlist == null || loLevel.ActiveMobiles == null) return 0;
            int liCount = 0;
            foreach (int liIndex in loLevel.ActiveMobiles)
            {
                UWNpc loNpc = liIndex > 0 && liIndex < loLevel.Masterlist.Count ? loLevel.Masterlist[liIndex] as UWNpc : null;
                if (loNpc == null || !UWObjectIds.IsCreature(loNpc.ID) || new UWCritterRecord(loNpc).AttitudeLocked
                    || UWScheduleRulesUw2.RaceOf(loNpc, mOData?.ObjectClassProperties) != piRace) continue;
                loNpc.NPCAttitude = (byte)piAttitude;
                liCount++;
            }
            return liCount;
        }

        // The record's sixteen clocks after UWPlayerRecordUw2.XClocksOffset.
        private const int XClockCount = 16;

        // The second game's numbered clocks (UWPlayerRecordUw2.XClock); a value outside a byte only reads.
        private int fXClock(int piClock, int piValue)
        {
            UWPlayerFile loFile = Game.PlayerFileUw2;
            if (loFile == null || piClock < 0 || piClock >= XClockCount) return 0;
            if (piValue >= 0 && piValue <= byte.MaxValue) UWPlayerRecordUw2.SetXClock(loFile, piClock, piValue);
            return UWPlayerRecordUw2.XClock(loFile, piClock);
        }

        public static void RegisterFunctions(UWConversationFunctionTable pOTable)
        {
            const UWConversationFunctionTable.Provider Session = UWConversationFunctionTable.Provider.Session;
            pOTable
                .Register("babl_menu", Session, (s, c) =>
                {
                    List<int> loStrings = s.fList(c.Addresses.Count > 0 ? c.Addresses[0] : 0);
                    List<int> loNumbers = new List<int>();
                    for (int liChoice = 1; liChoice <= loStrings.Count; liChoice++) loNumbers.Add(liChoice);
                    s.fAsk(loStrings, loNumbers);
                    return 0;
                })
                .Register("babl_fmenu", Session, (s, c) =>
                {
                    // Only the answers whose flag is set are offered; the one taken answers with its string.
                    List<int> loAll = s.fList(c.Addresses.Count > 0 ? c.Addresses[0] : 0);
                    List<int> loShown = new List<int>();
                    for (int liChoice = 0; liChoice < loAll.Count; liChoice++)
                    {
                        if (c.Addresses.Count < 2 || s.mOVm.Read(c.Addresses[1] + liChoice) != 0) loShown.Add(loAll[liChoice]);
                    }
                    s.fAsk(loShown, loShown);
                    return 0;
                })
                .Register("print", Session, (s, c) => { s.fSaid(c.Argument(0), false); return 0; })
                .Register("say", Session, (s, c) => { s.fSaid(c.Argument(0), true); return 0; })
                .Register("babl_ask", Session, (s, c) => { s.IsAskingText = true; s.mOVm.Suspend(); return 0; })
                .Register("compare", Session, (s, c) =>
                    string.Equals(s.String(c.Argument(0)).Trim(), s.String(c.Argument(1)).Trim(), StringComparison.OrdinalIgnoreCase) ? 1 : 0)
                .Register("contains", Session, (s, c) =>
                    s.String(c.Argument(1)).IndexOf(s.String(c.Argument(0)), StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : 0)
                .Register("length", Session, (s, c) => s.String(c.Argument(0)).Length)
                .Register("val", Session, (s, c) =>
                    int.TryParse(s.String(c.Argument(0)).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int liValue) ? liValue : 0)
                // 1 to the argument.
                .Register("random", Session, (s, c) => c.Argument(0) < 1 ? 0 : s.Game.Random.Next(1, c.Argument(0) + 1))
                .Register("get_quest", Session, (s, c) => s.Game.Quests.Get(c.Argument(0)))
                .Register("set_quest", Session, (s, c) => { s.Game.Quests.Set(c.Argument(1), c.Argument(0)); return c.Argument(0); })
                // The female string for a woman, the other for a man.
                .Register("sex", Session, (s, c) => s.fPlayerIsFemale() ? c.Argument(0) : c.Argument(1))
                .Register("x_skills", Session, (s, c) => s.Variant.XSkills(s.Host, c.Argument(0), c.Argument(1)))
                .Register("x_traps", Session, (s, c) => s.Variant.XTraps(s.Game, c.Argument(0), c.Argument(1)))
                .Register("x_exp", Session, (s, c) => { s.Host?.ChangeExperience(c.Argument(0), s.fDungeonLevel); return 0; })
                .Register("pause", Session, (s, c) => { s.mbTimedPause = true; return 0; })
                .Register("set_attitude", Session, (s, c) =>
                {
                    UWNpc loNpc = s.Npc != null && s.Npc.NPCwhoami == c.Argument(1) ? s.Npc
                        : UWTrapRules.FindActiveByWhoAmI(s.Host?.World?.Level, c.Argument(1));
                    if (loNpc == null) return 0;
                    loNpc.NPCAttitude = (byte)c.Argument(0);
                    return 1;
                })
                .Register("remove_talker", Session, (s, c) => { s.mbRemoveTalker = true; return 1; })
                // The strings count as the code numbers them; the first argument is the one changed.
                .Register("append", Session, (s, c) => { s.fSetString(c.Argument(0), s.String(c.Argument(0)) + s.String(c.Argument(1))); return c.Argument(0); })
                .Register("copy", Session, (s, c) => { s.fSetString(c.Argument(0), s.String(c.Argument(1))); return c.Argument(0); })
                // Where the first string stands in the second, from 1 (as contains asks); 0 when it does not.
                .Register("find", Session, (s, c) =>
                    s.String(c.Argument(1)).IndexOf(s.String(c.Argument(0)), StringComparison.OrdinalIgnoreCase) + 1)
                // The door in tile (x, y): mode 0 opens, 1 closes, 2 toggles.
                .Register("gronk_door", Session, (s, c) => s.fGronkDoor(c.Argument(0), c.Argument(1), c.Argument(2)))
                // As set_attitude, for a race instead of one whoami.
                .Register("set_race_attitude", Session, (s, c) => s.fSetRaceAttitude(c.Argument(0), c.Argument(1)))
                .Register("x_clock", Session, (s, c) => s.fXClock(c.Argument(0), c.Argument(1)));
            foreach (string lsName in msRulesToCome)
            {
                pOTable.Register(lsName, Session, (s, c) =>
                {
                    if (!s.mORulesToCome.Contains(c.Name)) s.mORulesToCome.Add(c.Name);
                    return 0;
                });
            }
        }

        /// <summary>The second game's own functions: pictures and teleports.</summary>
        public static void RegisterFunctionsUw2(UWConversationFunctionTable pOTable)
        {
            const UWConversationFunctionTable.Provider Session = UWConversationFunctionTable.Provider.Session;
            pOTable
                .Register("switch_pic", Session, (s, c) =>
                {
                    s.mOLines.Add(new Line { Picture = c.Argument(0) });
                    return 0;
                })
                .Register("teleport_talker", Session, (s, c) =>
                {
                    s.HasTalkerTeleport = true;
                    s.TalkerTeleportX = c.Argument(0);
                    s.TalkerTeleportY = c.Argument(1);
                    return 1;
                })
                .Register("teleport_player", Session, (s, c) =>
                {
                    s.HasPlayerTeleport = true;
                    s.TeleportLevel = c.Argument(0);
                    s.TeleportX = c.Argument(1);
                    s.TeleportY = c.Argument(2);
                    return 1;
                });
        }

        /// <summary>Moves the partner where the conversation sent him; false when no room was found.</summary>
        public bool DoTalkerTeleport()
        {
            if (!HasTalkerTeleport || Npc == null || Host?.World == null) return false;
            UWObjectClassProperties loProperties = mOData?.ObjectClassProperties;
            bool lbFlier = loProperties != null && loProperties.TryGetCritter(Npc.ID, out UWObjectClassProperties.Critter loCritter) && loCritter.IsFlier;
            return UWConversationRulesUw2.TeleportCritter(Host.World, Npc, TalkerTeleportX, TalkerTeleportY, lbFlier);
        }
    }
}
