namespace UWEngine
{
    using System.Collections.Generic;
    using UnityEngine;
    using UWDataImport;
    using UWDataImport.Presentation;
    using UWDataImport.UWData;
    using UnderworldExporter;

    /// <summary>
    /// The adapter between the modern UI and the game's own services,
    /// in the shape the runlog decides. The bindings resolve against the
    /// same objects the classic screen asks, and the same formulas answer
    /// them, so neither can drift from UWGameScreenUw2.
    ///
    /// A missing service answers, never throws: a pocket with no screen
    /// under it has a modern UI open, and that is a legitimate state.
    /// </summary>
    public sealed class UWModernSessionUw2 :
        IUWModernSession,
        IUWModernCharacter,
        IUWModernInventory,
        IUWModernMagic,
        IUWModernMessages,
        IUWModernWorld,
        IUWModernArt
    {
        private readonly UWGameScreenUw2 mOScreen;
        private IUWModernConversationHost mOConversation;
        private UWPlayerFile mOSheetFile;
        private UWPlayerData mOSheetPlayer;
        private UWAutomapPicturesUw2 mOAutomap;
        private DataImport mOArtData;

        public UWModernSessionUw2(UWGameScreenUw2 pOScreen)
        {
            mOScreen = pOScreen;
        }

        private static UWPlayerFile fFile
        {
            get { return UWGameSession.Current == null ? null : UWGameSession.Current.PlayerFileUw2; }
        }

        public DataImport Data
        {
            get { return mOScreen.ModernData; }
        }

        public FilterMode Filter
        {
            get { return FilterMode.Point; }
        }

        public UWGameUI TextUi
        {
            get { return null; }
        }

        public IUWModernCharacter Character
        {
            get { return this; }
        }

        public IUWModernInventory Inventory
        {
            get { return this; }
        }

        public IUWModernMagic Magic
        {
            get { return this; }
        }

        public IUWModernMessages Messages
        {
            get { return this; }
        }

        public IUWModernWorld World
        {
            get { return this; }
        }

        public IUWModernArt Art
        {
            get { return this; }
        }

        public IUWModernConversationHost Conversation
        {
            // Built on first read and kept for the session's life.
            get { return mOConversation ?? (mOConversation = new UWModernConversationHostUw2(mOScreen)); }
        }

        public bool Has(UWModernPartEnum pePart)
        {
            // Every modern part has its service here (this game has the spell hollow too).
            return true;
        }

        public bool Supports(UWModernLayout.PresetEnum pePreset)
        {
            return true;
        }

        public int HitPoints
        {
            get { return fFile == null ? 0 : UWPlayerRecordUw2.Vitality(fFile); }
        }

        public int MaxHitPoints
        {
            get { return fFile == null ? 0 : UWPlayerRecordUw2.MaxVitality(fFile); }
        }

        public int Mana
        {
            get { return fFile == null ? 0 : UWPlayerRecordUw2.Mana(fFile); }
        }

        public int MaxMana
        {
            get { return fFile == null ? 0 : UWPlayerRecordUw2.MaxMana(fFile); }
        }

        public void DescribeFlask(UWClickRules.FlaskPart pePart)
        {
            if (pePart == UWClickRules.FlaskPart.VitalityFlask || pePart == UWClickRules.FlaskPart.ManaFlask)
            {
                mOScreen.SayFlask(pePart == UWClickRules.FlaskPart.VitalityFlask);
            }
        }

        public void ReportStatus()
        {
            mOScreen.ModernReportStatus();
        }

        public bool IsLoaded
        {
            get { return fFile != null; }
        }

        public int MaxLoad
        {
            get { return fFile == null ? 0 : UWPlayerRecordUw2.MaxWeight(fFile); }
        }

        public UWCharacterSheet BindSheet(UWCharacterSheet pOSheet)
        {
            var oFile = fFile;
            var oData = Data;
            if (oFile != mOSheetFile)
            {
                mOSheetFile = oFile;
                // The sheet data is rebuilt only when the file object itself changes. New contents
                // in the same object keep the cached UWPlayerData.
                mOSheetPlayer = oFile == null ? null : UWPlayerData.FromSecondGame(oFile);
            }
            return pOSheet.Bind(
                oData == null ? null : oData.Strings,
                mOSheetPlayer,
                UWVitalsUw2.Current == null ? null : UWVitalsUw2.Current.Vitals,
                UWGame.Uw2);
        }

        public UWInventoryModel Model
        {
            get { return mOScreen.Inventory; }
        }

        public bool CanUse
        {
            get { return mOScreen.Inventory != null; }
        }

        public bool Use(UWObject pOItem, UWCarriedItemUse.Context peContext)
        {
            // Only an action bar use goes through the attack state. It picks the world or carried
            // source and calls back into ModernUse. Every other context, or no attack state, uses
            // the item directly.
            if (peContext == UWCarriedItemUse.Context.ActionBar
                && UWAttackUw2.Current != null)
            {
                return UWAttackUw2.Current.UseFrom(
                    UWToolUseUw2.TargetsWorld(pOItem)
                        ? UWAttackUw2.UseOnFromEnum.World
                        : UWAttackUw2.UseOnFromEnum.Carried,
                    delegate { return mOScreen.ModernUse(pOItem); });
            }
            return mOScreen.ModernUse(pOItem);
        }

        public bool UseOn(UWObject pOItem, UWObject pOCarriedTarget)
        {
            if (UWAttackUw2.Current != null)
            {
                UWAttackUw2.Current.ApplyHandedOn(pOItem, pOCarriedTarget);
            }
            return false;
        }

        public void UseOnWorld(UWObject pOItem, Vector2 pOScreenPoint)
        {
            if (UWAttackUw2.Current != null)
            {
                UWAttackUw2.Current.ApplyHandedAt(pOItem, pOScreenPoint);
            }
        }

        public void SayUsePrompt(UWObject pOItem)
        {
            var oData = Data;
            if (UWAttackUw2.Current != null && oData != null && pOItem != null)
            {
                UWAttackUw2.Current.AddMessage(UWItemMessages.UseOnWhat(
                    oData, (int)pOItem.ID));
            }
        }

        public void ContainerOpened(UWObject pOContainer)
        {
            mOScreen.ModernContainerOpened(pOContainer);
        }

        public bool TryConsumePointerItem()
        {
            return mOScreen.ModernEatFromPointer();
        }

        public bool DropOrThrowPointerItem(Vector2 pOScreenPoint)
        {
            return mOScreen.ModernDrop(pOScreenPoint);
        }

        public List<UWObject> ItemRecords
        {
            get { return mOScreen.WorkspaceRecords; }
        }

        public string Describe(UWObject pOItem)
        {
            return string.Empty;
        }

        public bool TryRead(UWObject pOItem, bool pbLooking)
        {
            // The scroll on a pocket replaces the look for a scroll; the
            // modern UI speaks instead the moment it leaves the pocket, when
            // it does at all.
            return false;
        }

        public void SayLook(UWObject pOItem)
        {
            mOScreen.ModernLook(pOItem);
        }

        public bool IsItemSpellPending
        {
            get { return UWAttackUw2.Current != null && UWAttackUw2.Current.IsTargetSpellWaiting; }
        }

        public UWPendingSpellState.InventoryClickOutcome CastPendingSpellOn(UWObject pOItem)
        {
            if (!IsItemSpellPending)
            {
                return UWPendingSpellState.InventoryClickOutcome.Unhandled;
            }
            // With a spell waiting, a null item and a refused target both fall back to the world
            // rather than reporting Unhandled.
            return pOItem != null && UWAttackUw2.Current.ApplyTargetToItem(pOItem)
                ? UWPendingSpellState.InventoryClickOutcome.Consumed
                : UWPendingSpellState.InventoryClickOutcome.FailedBackToWorld;
        }

        public int ActiveSpellVersion
        {
            get
            {
                var oFile = fFile;
                if (oFile == null)
                {
                    return 0;
                }

                // A fold, not a sum, so the same spells in another order
                // still reshoot, and a missing file reads as zero spells.
                int iCount = UWPlayerRecordUw2.ActiveSpellCount(oFile);
                // The count seeds the fold, so no spells gives 0, the same as a missing file.
                int iVersion = iCount;
                for (int iSlot = 0; iSlot < iCount; iSlot++)
                {
                    // The +1 keeps a spell record of 0 from vanishing from the fold. Example, two
                    // spells 5 then 9: 2, then 2*31+6 = 68, then 68*31+10 = 2118. In the order 9,
                    // 5 it is 72, then 2238. Overflow wraps in C#'s default unchecked context.
                    iVersion = iVersion * 31 + UWPlayerRecordUw2.ActiveSpell(oFile, iSlot) + 1;
                }
                return iVersion;
            }
        }

        public int ActiveSpellCount
        {
            get { return fFile == null ? 0 : UWPlayerRecordUw2.ActiveSpellCount(fFile); }
        }

        public int ActiveSpellPicture(int piSlot)
        {
            var oFile = fFile;
            // -1 for no file or a slot outside the current spell count.
            if (oFile == null || piSlot < 0 || piSlot >= UWPlayerRecordUw2.ActiveSpellCount(oFile))
            {
                return -1;
            }

            // The spell's own cell: the rune's first cell plus the tier tint.
            int iRecord = UWPlayerRecordUw2.ActiveSpell(oFile, piSlot);
            // Plus binds tighter than the mask, so 0xFF applies to the sum. The low nibble picks
            // the class's first cell and the high nibble adds the tier. Example: record 0x23 is
            // the first cell of class 3, plus 2.
            int iIndex = UWClassicLayoutUw2.Runes.SpellClassFirst[iRecord & 0x0F]
                + ((iRecord & 0xF0) >> 4) & 0xFF;

            // Past the page it is nowhere.
            return iIndex < 30 ? iIndex : -1;
        }

        public string ActiveSpellText(int piSlot)
        {
            return mOScreen.ActiveSpellLine(piSlot);
        }

        public void DescribeActiveSpell(int piSlot)
        {
            mOScreen.ModernDescribeActiveSpell(piSlot);
        }

        public void CancelActiveSpell(int piSlot)
        {
            mOScreen.ModernCancelActiveSpell(piSlot);
        }

        public bool IsReady
        {
            get { return mOScreen.ModernRunesReady; }
        }

        public bool IsHeldByAnotherInput
        {
            get { return mOScreen.IsInAnotherInputMode; }
        }

        public int RuneCount
        {
            get { return 24; }
        }

        public int RuneObject(int piRune)
        {
            // A plain offset: rune 0 maps to 232 and rune 23 to 255. HasRune accepts only 0 to 23.
            return 232 + piRune;
        }

        public bool HasRune(int piRune)
        {
            return fFile != null
                && piRune >= 0
                && piRune < 24
                && UWPlayerRecordUw2.HasRune(fFile, piRune);
        }

        public bool HasRunes(int piSequence)
        {
            if (fFile == null)
            {
                return false;
            }
            var aRequired = UWRuneShelfModel.RunesOf(piSequence);
            foreach (int pass in aRequired)
            {
                if (!HasRune(pass))
                {
                    return false;
                }
            }
            return true;
        }

        public int Circle
        {
            get
            {
                return UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null
                    ? UWSpellCasting.CircleOf(UWVitalsUw2.Current.Vitals.Level)
                    : 0;
            }
        }

        public UWSpellCasting.CastCheckEnum CastCheck(int piSequence)
        {
            var oVitals = UWVitalsUw2.Current;
            // Missing vitals report MissingRune, the same as an absent rune.
            if (oVitals == null || oVitals.Vitals == null || !HasRunes(piSequence))
            {
                return UWSpellCasting.CastCheckEnum.MissingRune;
            }
            return UWSpellCasting.CanCast(
                piSequence, oVitals.Vitals.Level, oVitals.Vitals.CurrentMana, null);
        }

        public IReadOnlyList<int> Shelf
        {
            // Unreadable while the screen is mid-rebuild.
            get { return mOScreen.ModernRunesReady ? mOScreen.ShelfSelected : null; }
        }

        public void AddToShelf(int piRune)
        {
            mOScreen.ModernAddRune(piRune);
        }

        public void PutOnShelf(IReadOnlyList<int> pORunes)
        {
            // Ignored while another input mode holds the screen. AddToShelf passes through without
            // that check.
            if (!mOScreen.IsInAnotherInputMode)
            {
                mOScreen.PutOnShelf(pORunes);
            }
        }

        public void ClearShelf()
        {
            if (!mOScreen.IsInAnotherInputMode)
            {
                mOScreen.ClearShelf();
            }
        }

        public void LookAtRune(int piRune)
        {
            mOScreen.ModernLookAtRune(piRune);
        }

        public void CastShelf()
        {
            mOScreen.ModernCastShelf();
        }

        public void CastSequence(int piSequence)
        {
            mOScreen.ModernCastSequence(piSequence);
        }

        public UWTexture SpellPicture(int piSequence)
        {
            UWRunicMagic.Spell oSpell;
            var oData = Data;
            // Not yet loaded is no effect art, the one empty pocket cell the
            // classic draws too.
            if (oData == null
                || UWGameSession.Current == null
                || !UWRunicMagic.TryGetSpell(piSequence, out oSpell))
            {
                return null;
            }

            // The effect's own cell, the class page Bad_table names for its
            // minor class, and the frame row the spell tier picks in it; one
            // bad table picking two art sets.
            int iMinorClass = UWRunicMagic.GetEffectMinor(oSpell.MinorClass);

            // The one class whose page follows no name tier: a projectile
            // reuses a fixed cell, one the whole spellbook repeats per tier,
            // and the book reads the volley's own record instead.
            if (oSpell.MajorClass == UWRunicMagic.MagicClassProjectile)
            {
                // A negative projectile id means the minor class has no projectile art.
                int iProjectile = UWGameSession.Current.Game.Magic.GetProjectileId(iMinorClass);
                return iProjectile < 0
                    ? null
                    : oData.Textures.GetTextureByType(UWTexture.TextureTypes.Projectile, iProjectile);
            }

            // The two nameless classes page their universal set, and each
            // bad row answers a different name of it: the figure art of
            // objects.dat is the one set with a zero of its own, and a
            // monster's shot is nowhere but Summon creature.
            int iUniversal;
            switch (oSpell.MajorClass)
            {
                case UWRunicMagic.MagicClassWord: // Say_words / Runes.dat
                    switch (iMinorClass)
                    {
                        case 0: iUniversal = 2; break; // 0/0x11 light | 0x20 fire, Illumination
                        case 7: iUniversal = 1; break;
                        case 8: iUniversal = 3; break;
                        case 11: iUniversal = 0; break;
                        default: return null;
                    }
                    break;
                case UWRunicMagic.MagicClassShield: // Summon_table
                    if (iMinorClass == UWRunicMagic.ShieldSummonTakenHit)
                    {
                        return null; // its effect word is absent (runlog.md)
                    }
                    // 1..2 creatures, 3..4 the body of the dead; tier 5's
                    // dragon, 53, is not on the page.
                    iUniversal = iMinorClass < 3 ? 4 : 5;
                    break;
                default:
                    iUniversal = -1;
                    break;
            }

            // Anything left past the known classes belongs to no page, and
            // the page's depth decides the rest: Say has no page 4.
            if (oSpell.MajorClass >= UWClassicLayoutUw2.Runes.SpellClassFirst.Length)
            {
                // This guards the SpellClassFirst read below.
                return null;
            }

            // Same shape as the active spell cell: the first cell of the major class plus the low
            // nibble of the minor class, masked to a byte.
            int iCell = UWClassicLayoutUw2.Runes.SpellClassFirst[oSpell.MajorClass] + (iMinorClass & 0x0F) & 0xFF;
            var aUniversal = oData.Textures.GetTexturesByType(UWTexture.TextureTypes.RuneFigure);
            // Any class that left iUniversal at -1, and any cell past the RuneFigure list, draws
            // nothing.
            return iUniversal < 0 || aUniversal == null || iCell >= aUniversal.Count
                ? null
                : aUniversal[iCell];
        }

        /// <summary>
        /// One bit per hidden spell, all set: three entries give (1 &lt;&lt; 3) - 1 = 7.
        /// </summary>
        public int ShownHiddenSpells
        {
            // Each unlocked rune glows in, in order; a complete names the
            // spells that rune hides, and only those (runlog.md).
            get { return (1 << UWKnowledgeSources.HiddenSpells.Length) - 1; }
        }

        public IReadOnlyList<string> Lines
        {
            get { return UWGameScreenUw2.SaidLines; }
        }

        private readonly List<float> mOLineTimes = new List<float>();
        private readonly List<string> mOTimedLines = new List<string>();
        private readonly List<float> mONewTimes = new List<float>();

        public IReadOnlyList<float> LineTimes
        {
            get
            {
                // When each line arrived. The speaker keeps no time per line,
                // so a line keeps the time it arrived with, while its words
                // stay in place: the previous array's longest tail below is
                // those words, anywhere inside it.
                var aLines = UWGameScreenUw2.SaidLines;
                float fLast = UWGameScreenUw2.LastSaidAt;
                int iTail = 0;
                int iTailStart = mOTimedLines.Count;
                // Finds the earliest start in the last snapshot whose tail equals the head of the
                // current lines, which is the longest overlap. The start runs up to Count
                // inclusive, so an empty tail always matches and the loop always breaks. Example:
                // old A, B, C at times 1, 2, 3 and now B, C, D with LastSaidAt 5. Start 0 fails on
                // A and start 1 matches B, C, so the times become 2, 3, 5.
                for (int iStart = 0; iStart <= mOTimedLines.Count; iStart++)
                {
                    int iLength = mOTimedLines.Count - iStart;
                    if (iLength > aLines.Count)
                    {
                        continue; // a trim can only have removed words
                    }
                    bool bWordsKept = true;
                    for (int iWord = 0; iWord < iLength && bWordsKept; iWord++)
                    {
                        bWordsKept = string.Equals(
                            mOTimedLines[iStart + iWord], aLines[iWord]);
                    }
                    if (bWordsKept)
                    {
                        iTailStart = iStart;
                        iTail = iLength;
                        break; // the longest keeping tail
                    }
                }

                // Without the new take's own arrays: what a clear or a trim
                // forgot would otherwise have its time while its line is gone.
                mONewTimes.Clear();
                for (int iLine = 0; iLine < aLines.Count; iLine++)
                {
                    // Every line past the kept tail takes LastSaidAt, so several lines arriving
                    // between two reads share one time. With no overlap at all, every line takes
                    // it.
                    mONewTimes.Add(iLine < iTail ? mOLineTimes[iTailStart + iLine] : fLast);
                }
                // The new times are built apart first because they read mOLineTimes at the old
                // offsets.
                mOLineTimes.Clear();
                mOLineTimes.AddRange(mONewTimes);
                mOTimedLines.Clear();
                for (int iLine = 0; iLine < aLines.Count; iLine++)
                {
                    mOTimedLines.Add(aLines[iLine]);
                }
                // The same list is refilled on every read, so a caller holding the returned list
                // sees it change.
                return mOLineTimes;
            }
        }

        public long LinesSaid
        {
            get { return UWGameScreenUw2.ScrollSaid; }
        }

        public long LinesCleared
        {
            get { return UWGameScreenUw2.ScrollCleared; }
        }

        public bool IsWaitingForPage
        {
            get { return UWGameScreenUw2.IsMoreShown; }
        }

        public int PromptLine
        {
            get
            {
                // The prompt is the last line. With no lines at all this is also -1, the same as
                // no prompt.
                return mOScreen.IsTypingLine || UWGameScreenUw2.IsAskingYesNo
                    ? UWGameScreenUw2.SaidLines.Count - 1
                    : -1;
            }
        }

        public bool ShowsPromptCursor
        {
            get { return mOScreen.IsTypingLine; }
        }

        public bool IsAskingYesNo
        {
            get { return UWGameScreenUw2.IsAskingYesNo; }
        }

        public string YesNoQuestion
        {
            get { return mOScreen.ModernYesNoQuestion; }
        }

        public void AnswerYesNo(bool pbYes)
        {
            mOScreen.ModernAnswerYesNo(pbYes);
        }

        public bool IsChanting
        {
            get { return false; } // absent under this port (notes2.md); reserved
        }

        public string MantraPrompt
        {
            get { return string.Empty; }
        }

        public string MantraText
        {
            get { return string.Empty; }
        }

        public void FinishMantra(bool pbCancel)
        {
            // No mantra under this port (notes2.md); reserved for when it exists.
        }

        public bool IsPromptActive
        {
            get { return mOScreen.IsTypingLine || UWGameScreenUw2.IsAskingYesNo; }
        }

        public void Say(string psMessage)
        {
            UWGameScreenUw2.Say(psMessage);
        }

        public void SayGeneral(int piIndex)
        {
            string sMessage = General(piIndex);
            if (!string.IsNullOrEmpty(sMessage))
            {
                UWGameScreenUw2.Say(sMessage);
            }
        }

        public string General(int piIndex)
        {
            var oData = Data;
            int iText = oData == null ? -1 : oData.GameData.Profile.Texts.GeneralMessage(piIndex);
            return iText < 0 || oData == null ? string.Empty : UWText.General(oData, iText);
        }

        public bool IsMapOpen
        {
            get { return UWMapScreenUw2.IsOpen || mOScreen.IsClassicCovering; }
        }

        public bool IsConversationOpen
        {
            get { return UWConversationScreenUw2.IsOpen; }
        }

        public string TargetName
        {
            get
            {
                var oData = Data;
                var oPointed = UWWorldViewUw2.Current == null
                    ? null
                    : UWWorldViewUw2.Current.PointedEntity();
                if (oPointed != null && oPointed.ObjectData != null)
                {
                    // The pointer's own rule before the name's (modern.md: a
                    // hidden thing is words empty, yet the pointer still reads
                    // one; a panel text answers no noun): no target line.
                    if (UWModernWorldInput.HidesFromCrosshair(oPointed.ObjectData.ID)
                        || UWModernWorldInput.IsWallPanel(oPointed.ObjectData.ID))
                    {
                        return null;
                    }
                }
                string sNoun = oData == null ? null : UWModernWorldInput.CrosshairName(oData, oPointed);
                return string.IsNullOrEmpty(sNoun) ? null : UWText.Capitalised(sNoun);
            }
        }

        public bool TryGetTargetLock(out int piKeyId)
        {
            piKeyId = -1;
            return UWWorldViewUw2.Current != null
                && UWWorldViewUw2.Current.CrosshairLock(out piKeyId);
        }

        public string TargetPadVerb
        {
            get { return UWWorldViewUw2.Current == null ? null : UWWorldViewUw2.Current.CrosshairPadVerb(); }
        }

        public float UseHoldProgress
        {
            get { return UWWorldViewUw2.Current == null ? -1f : UWWorldViewUw2.Current.UseHoldProgress; }
        }

        public bool IsFightMode
        {
            get { return UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.Fight; }
        }

        public void ToggleFightMode()
        {
            mOScreen.ModernToggleFight();
        }

        public bool IsSpellAiming
        {
            get { return UWAttackUw2.Current != null && UWAttackUw2.Current.IsAnySpellWaiting; }
        }

        public void CancelSpellAim()
        {
            var oAttack = UWAttackUw2.Current;
            if (oAttack == null)
            {
                return;
            }
            // The missile wait is checked first, so one call cancels at most one of the two.
            if (oAttack.IsSpellWaiting)
            {
                oAttack.CancelSpellMissile();
            }
            else if (oAttack.IsTargetSpellWaiting)
            {
                oAttack.CancelSpellTarget();
            }
        }

        public void UseThing(UWEntityInfo pOTarget, UWEntityInfo pOPickableBehind)
        {
            if (UWWorldViewUw2.Current != null)
            {
                UWWorldViewUw2.Current.UseFromMenu(pOTarget);
            }
        }

        public void LookAt(UWEntityInfo pOTarget)
        {
            if (UWWorldViewUw2.Current != null)
            {
                UWWorldViewUw2.Current.LookAtThing(pOTarget);
            }
        }

        public bool TakeToPointer(UWEntityInfo pOTarget, int piCount = 0)
        {
            return UWWorldViewUw2.Current != null && UWWorldViewUw2.Current.TakeToPointer(pOTarget, piCount);
        }

        public bool CarriesMap
        {
            get { return mOScreen.ModernCarriesMap; }
        }

        public bool OpenMap()
        {
            return mOScreen.ModernOpenMap();
        }

        public IUWMinimapPictures Automap
        {
            get
            {
                // The delegate reads Data on every call, so the automap follows a data change
                // without being rebuilt.
                return mOAutomap
                    ?? (mOAutomap = new UWAutomapPicturesUw2(delegate { return Data; }));
            }
        }

        public int CompassStep
        {
            get { return mOScreen.CompassStepNow; }
        }

        public UWModernFoeEyes FoeEyes
        {
            get { return mOScreen.ModernFoeEyes(); }
        }

        public void Track()
        {
        }

        public void Camp()
        {
            if (CanCamp)
            {
                UWSleepUw2.Current.Camp(mOScreen.Inventory);
            }
        }

        public bool RefusesMenu()
        {
            return mOScreen.ModernRefusesMenu();
        }

        public bool RefusesToSave()
        {
            return mOScreen.ModernRefusesToSave();
        }

        public void ShowPointerForBags(bool pbShow)
        {
            // Shown over the bags rather than the world, both ways: the
            // classic screen writes the pointer's visibility once per
            // transition and shows it again over the view (runlog.md).
            UWModernPointer.ShowForBags(pbShow);
            mOScreen.ModernThingIsPointer(!pbShow);
        }

        public bool IsMouseInWorld
        {
            // False while the inventory owns the click: grabs the pointer the
            // classic screen already released for the bags, and stops the
            // release, which opens the bags, from dropping the bags' pick.
            get
            {
                return !UWModernPointer.IsFree
                    || UWModernPointer.WorldTakesClicks()
                    || (IsFightMode && UWModernPointer.FreePointerOnWorld());
            }
        }

        public bool IsPointerFree
        {
            get { return UWModernPointer.IsFree; }
        }

        public bool HoldsPanels
        {
            get { return UWVitalsUw2.PlayerParalysed || UWVitalsUw2.PlayerAsleepInVoid; }
        }

        public bool CanCamp
        {
            get
            {
                return UWSleepUw2.Current != null
                    && !UWVitalsUw2.PlayerParalysed
                    && !UWVitalsUw2.PlayerAsleepInVoid;
            }
        }

        public bool OffersCamp
        {
            get { return true; } // Sleep enabled (notes2.md ch.49); the modern camp (modern.md Q37) next.
        }

        public bool OffersTrack
        {
            get { return false; } // Left in version 8: modern Track is future.
        }

        public string SaveSlotName(int piSlot)
        {
            return mOScreen.ModernSaveSlotName(piSlot);
        }

        public bool HasSave(int piSlot)
        {
            return mOScreen.ModernHasSave(piSlot);
        }

        public string WriteSave(int piSlot, string psName)
        {
            return mOScreen.ModernWriteSave(piSlot, psName);
        }

        public void ReportSave(string psError)
        {
            mOScreen.ModernReportSave(psError);
        }

        public void ReportNoSave()
        {
            mOScreen.ModernReportNoSave();
        }

        public void LoadSave(int piSlot)
        {
            mOScreen.ModernLoadSave(piSlot);
        }

        public void QuitToMainMenu()
        {
            mOScreen.ModernQuit();
        }

        private int miArtColours = -1;

        /// <summary>
        /// The colour vision version the art below was built for, and
        /// again over a session on another data set: the textures change
        /// freely for a reason the art does not share.
        /// </summary>
        private void fCheckArt()
        {
            var oData = Data;
            // Both the colour vision version and the data object must match. A change in either
            // drops every cached flask and gem.
            if (miArtColours == UWColourVision.Version && mOArtData == oData)
            {
                return;
            }

            miArtColours = UWColourVision.Version;
            mOArtData = oData;
            // The classic art's own rule (UWGameScreenUw2.fAmbientDecayChange):
            // a colour change leaves no picture of its former self in use.
            // The set, not its values: corruption heals out of the keys.
            foreach (var oTexture in mOFlasks.Values)
            {
                // Destroyed before the dictionaries are cleared: these textures are owned here,
                // and clearing alone would leave them alive with no key to reach them.
                UnityEngine.Object.Destroy(oTexture);
            }
            foreach (var oTexture in mOGems.Values)
            {
                UnityEngine.Object.Destroy(oTexture);
            }
            mOFlasks.Clear();
            mOGems.Clear();
        }

        /// <summary>
        /// The class conventions of the two art composers below, factored
        /// for two call sites each: the flask reads the pocket's own levels
        /// in the preset's base colour (fUw2FlaskColours), and both places
        /// take a HUD picture only when the data holds one
        /// (UWModernSessionUw19.fPicture). Mana's base is the RGBA path's
        /// own 25% grey (RGBAHudCopy, :434); the mirror's drawn mana flask
        /// is this same flask.
        /// </summary>
        public UnityEngine.Texture2D HealthFlask
        {
            get { return fFlask(true); }
        }

        public UnityEngine.Texture2D ManaFlask
        {
            get { return fFlask(false); }
        }

        private UnityEngine.Texture2D fFlask(bool pbVitality)
        {
            var oData = Data;
            var oFile = fFile;
            if (oData == null || oData.Textures == null)
            {
                return null;
            }

            // This must run before the key lookup, so a colour vision or data change empties the
            // cache before it can hand back an old picture.
            fCheckArt();
            int iCurrent = oFile == null ? 0 : pbVitality
                ? UWPlayerRecordUw2.Vitality(oFile)
                : UWPlayerRecordUw2.Mana(oFile);
            int iMaximum = oFile == null ? 0 : pbVitality
                ? UWPlayerRecordUw2.MaxVitality(oFile)
                : UWPlayerRecordUw2.MaxMana(oFile);
            bool bPoisoned = pbVitality && oFile != null && UWPlayerRecordUw2.IsPoisoned(oFile);
            bool bHighlight = bPoisoned && UWUserSettings.MarkPoison;
            // Mana's base is its own grey (RGBAHudCopy, UWGameScreenUw2.cs:434);
            // a poisoned vitality flask takes its own.
            int iBaseScale = !pbVitality ? 25 : bPoisoned ? 50 : 0;

            // The two bubbles swell with a magic show on either flask, so
            // health's swell captures the flask for mana as well (runlog.md).
            // Reading the automaton this screen owns, not a second FlaskGauge:
            // a second one would eat the transition's owed change through its
            // ShownsChange and let the classic flask miss mana's frames.
            int iShownLevel = iMaximum > 0
                ? UnityEngine.Mathf.Clamp(iCurrent * 12 / iMaximum, 0, 12)
                : 0;
            // -1 means no bubble. Without a gauge reading, the level is the share in twelfths,
            // rounded down: 30 of 45 gives 360 / 45 = 8. A zero maximum gives 0 rather than
            // dividing.
            int iBubbleFrame = -1;
            var oGauge = mOScreen != null && oFile != null ? mOScreen.FlaskGauge : null;
            if (oGauge != null)
            {
                int iGaugeLevel = pbVitality ? oGauge.ShownHealthLevel : oGauge.ShownManaLevel;
                // A negative gauge level keeps the computed level and no bubble.
                if (iGaugeLevel >= 0)
                {
                    iShownLevel = iGaugeLevel;
                    iBubbleFrame = pbVitality ? oGauge.HealthBubbleFrame : oGauge.ManaBubbleFrame;
                }
            }

            // The key packs the base scale from bit 16 (0, 25 or 50) and the bubble frame plus one
            // in bits 8 to 15, so -1 becomes 0. It adds the poison highlight at 0x80 and the shown
            // level in the low bits. Example: mana with no bubble at level 6 gives (25 << 16) | 6
            // = 1638406. Keys stay distinct only while the bubble frame is below 255 and the level
            // below 128.
            int iKey = (iBaseScale << 16)
                | ((iBubbleFrame + 1) << 8)
                | (bHighlight ? 0x80 : 0)
                | iShownLevel;

            UnityEngine.Texture2D oSaved;
            // A Unity object destroyed elsewhere compares equal to null, so a stale entry is
            // rebuilt rather than returned.
            if (mOFlasks.TryGetValue(iKey, out oSaved) && oSaved != null)
            {
                return oSaved;
            }

            var oTexture = UWDataImport.UWData.UWFlasksUw2.Compose(
                oData.Textures, iBaseScale, iShownLevel, bHighlight, iBubbleFrame);
            if (oTexture == null)
            {
                return null;
            }

            UnityEngine.Texture2D oTexture2D = UWTextureFactory.Upload(
                UWDataImport.UWData.UWFlasksUw2.ToRgba(oTexture, UWColourVision.Filter),
                oTexture.Width,
                oTexture.Height,
                UnityEngine.FilterMode.Point,
                UnityEngine.TextureWrapMode.Clamp,
                "UW2 modern flask " + iKey,
                false);
            mOFlasks[iKey] = oTexture2D;
            return oTexture2D;
        }

        /// <summary>
        /// A picture by its catalogue key, raw palette indices: the shelf is
        /// cut in index space, and the colour vision composes with each cut
        /// piece after, exactly as the classic frame composer does.
        /// </summary>
        private static UWTexture fPicture(DataImport pOData, UWTexture.TextureTypes peType, int piId)
        {
            var oTexture = pOData == null || pOData.Textures == null ? null
                : pOData.Textures.Find(peType, piId);
            // Only a picture with palette indices and a positive size counts; anything else reads
            // as absent.
            return oTexture == null || oTexture.PaletteIndices == null
                || oTexture.Width <= 0 || oTexture.Height <= 0 ? null : oTexture;
        }

        /// <summary>
        /// The power gem at the frame the classic bubble holds right now,
        /// composed the way classic UWHUD composes it: its own keyed path,
        /// its own ambient key, the 16 levels (UWHUD.cs:1945-1958; runlog.md).
        /// </summary>
        public UnityEngine.Texture2D PowerGem
        {
            get
            {
                var oData = Data;
                if (oData == null || oData.Textures == null)
                {
                    return null;
                }

                fCheckArt();
                int iFrame = mOScreen.PowerFrame;
                UnityEngine.Texture2D oGem;
                if (!mOGems.TryGetValue(iFrame, out oGem) || oGem == null)
                {
                    oGem = UWScreenUi.BuildPicture(
                        oData.Textures, UWTexture.TextureTypes.Bubbles, iFrame);
                    // Kept per frame until fCheckArt drops the set.
                    mOGems[iFrame] = oGem;
                }
                return oGem;
            }
        }

        private const int VitalsGap = 4; // UWHUD.cs:1879-1888

        /// <summary>
        /// The vitals layout in display rows, row zero at the bottom: the two
        /// flasks sized by the backpanel picture, the gem between them unless
        /// it is drawn apart, the columns spaced by a fixed gap. The shelf
        /// itself is a single clear pixel.
        /// </summary>
        public UWModernVitalsArt BuildVitalsArt(bool pbGemApart)
        {
            var oData = Data;
            var oBackpanel = oData != null && oData.Textures != null
                ? fPicture(oData, UWTexture.TextureTypes.VitalBackPanel, 75) : null;
            var oGem = oData != null && oData.Textures != null
                ? fPicture(oData, UWTexture.TextureTypes.Bubbles, 0) : null;
            int iFlaskWidth = oBackpanel != null ? oBackpanel.Width : 0;
            int iFlaskHeight = oBackpanel != null ? oBackpanel.Height : 0;
            int iGemWidth = oGem != null ? oGem.Width : 0;
            int iGemHeight = oGem != null ? oGem.Height : 0;
            // At least one row, so missing pictures still give a one-pixel layout rather than
            // zero.
            int iHeight = Mathf.Max(1, Mathf.Max(iFlaskHeight, iGemHeight));

            UWModernVitalsArt oArt = default(UWModernVitalsArt);
            // Worked layout with a 24x48 flask and a 16x20 gem. The height is 48 and health sits
            // at (0,0). The gem sits at (28,28), top-aligned with the flasks since rows count up
            // from the bottom. Mana sits at x 24+4+20 = 48, and the width is 2*24+4+20 = 72. With
            // the gem apart the gap is 0, so mana moves to x 28 and the width drops to 52.
            int iGemGap = pbGemApart ? 0 : iGemWidth + VitalsGap;
            oArt.Layout = new UWModernHudArt.ShelfLayout
            {
                HealthFlask = new Vector2Int(0, iHeight - iFlaskHeight),
                Gem = new Vector2Int(iFlaskWidth + VitalsGap, iHeight - iGemHeight),
                ManaFlask = new Vector2Int(iFlaskWidth + VitalsGap + iGemGap, iHeight - iFlaskHeight),
                Width = Mathf.Max(1, 2 * iFlaskWidth + VitalsGap + iGemGap),
                Height = iHeight,
            };
            // Each call uploads a new 1x1 clear texture that is not cached here; whoever receives
            // it owns it.
            oArt.Shelf = UWTextureFactory.Upload(
                new byte[] { 0, 0, 0, 0 }, 1, 1,
                FilterMode.Point, TextureWrapMode.Clamp,
                "UW2 modern shelf (clear)",
                false);
            return oArt;
        }

        /// <summary>
        /// The weapon's sheet and its landing offset and sway, clipped to
        /// the classic's 208x128 weapon window.
        /// </summary>
        public bool TryGetWeapon(out UWModernWeaponFrame pOFrame)
        {
            pOFrame = default(UWModernWeaponFrame);
            UnityEngine.Sprite oSprite;
            float fOffsetX;
            int iOffsetY;
            if (!mOScreen.TryGetModernWeapon(out oSprite, out fOffsetX, out iOffsetY)
                || oSprite.texture == null)
            {
                return false;
            }

            pOFrame.Texture = oSprite.texture;
            pOFrame.ViewWidth = 208f;
            pOFrame.ViewHeight = 128f;
            pOFrame.ClipToView = true;
            // The sprite's own extents, always.
            pOFrame.Size = new UnityEngine.Vector2(
                oSprite.rect.width / oSprite.pixelsPerUnit,
                oSprite.rect.height / oSprite.pixelsPerUnit);
            // FloorToInt splits the offset into whole pixels and a sway in [0, 1). For example,
            // 12.75 gives 12 and 0.75, and -3.25 gives -4 and 0.75.
            pOFrame.OffsetX = Mathf.FloorToInt(fOffsetX);
            pOFrame.Sway = fOffsetX - Mathf.FloorToInt(fOffsetX);
            pOFrame.OffsetY = iOffsetY;
            pOFrame.Ready = 1f;
            return true;
        }

        /// <summary>
        /// The pointer art is built lazily when first asked, one of three:
        /// plain, aim and target. A changed data set drops all three.
        /// </summary>
        private UnityEngine.Texture2D mOPointerPlain;
        private UnityEngine.Texture2D mOPointerAim;
        private UnityEngine.Texture2D mOPointerTarget;
        private UWDataImport.DataImport mOPointerData;
        public UnityEngine.Texture2D Crosshair(bool pbLocked)
        {
            // Shown only behind the lock.
            var oData = Data;
            if (!pbLocked || oData == null || oData.Textures == null
                || !UWPointer.IsLookLocked)
            {
                return null;
            }
            // A new data set drops all three references, so each is rebuilt from it on next use.
            if (mOPointerData != oData)
            {
                mOPointerData = oData;
                mOPointerPlain = null;
                mOPointerAim = null;
                mOPointerTarget = null;
            }

            var oAttack = UWAttackUw2.Current;
            // Aiming takes priority over a waiting target spell when both hold. Each pointer is
            // built once per data set.
            if (oAttack != null && (oAttack.IsAiming || oAttack.IsSpellWaiting))
            {
                return mOPointerAim ?? (mOPointerAim = fPointer(
                    oData, UWCursors.CursorEnum.CUR_ATTACK));
            }
            if (oAttack != null && oAttack.IsTargetSpellWaiting)
            {
                return mOPointerTarget ?? (mOPointerTarget = fPointer(
                    oData, UWCursors.CursorEnum.CUR_TARGET));
            }
            return mOPointerPlain ?? (mOPointerPlain = fPointer(
                oData, UWCursors.CursorEnum.CUR_LOOK));
        }

        private static UnityEngine.Texture2D fPointer(
            DataImport pOData, UWCursors.CursorEnum pePointer)
        {
            return UWScreenUi.BuildTexture(
                pOData.Textures, UWTexture.TextureTypes.Cursors, (int)pePointer,
                FilterMode.Point, true);
        }

        /// <summary>
        /// Every DAT picture below is a catalogue read and a colour vision
        /// conversion on first use, keyed by what is asked: right at the
        /// screens that paint them, with per-frame work in plain C# state.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, UnityEngine.Texture2D> mOFlasks =
            new System.Collections.Generic.Dictionary<int, UnityEngine.Texture2D>();
        private readonly System.Collections.Generic.Dictionary<int, UnityEngine.Texture2D> mOGems =
            new System.Collections.Generic.Dictionary<int, UnityEngine.Texture2D>();

        /// <summary>
        /// The frame and the faces behind it, in the sequence the classic
        /// composes them: UWCompass.UpdateCanvas (UWCompass.cs:328-408): the
        /// shadow, then compass6 over it, then the direction and
        /// triangle-or-radar faces (core.cs:5283-5328), then the glint
        /// move's own white, then word and triangle over it, everything
        /// through the page CLUT (UWCompass.cs:303).
        /// </summary>
        public UnityEngine.Texture2D Compass(int piStep, bool pbFreed)
        {
            var oData = Data;
            UWDataImport.UWData.UWPicture oPicture = oData != null && oData.Textures != null
                ? UWCompassDiscBuilder.ComposeUw2Compass(oData.Textures, piStep, pbFreed)
                : null;
            if (oPicture == null)
            {
                return null;
            }

            // Each call uploads a new texture. Nothing here keeps or destroys it, so whoever
            // receives it owns it.
            return UWTextureFactory.Upload(
                UWUploadPixels.FromPicture(oPicture, UWColourVision.Filter),
                oPicture.Width,
                oPicture.Height,
                this.Filter,
                TextureWrapMode.Clamp,
                "UW2 modern compass " + piStep,
                false);
        }

        public Sprite ViewPicture
        {
            // No view panel and no dragon under this port; absent, reserved.
            get { return null; }
        }

        public Sprite DragonSprite(int piIndex)
        {
            return null;
        }

        /// <summary>
        /// The figure on the compass column, the classic's recipe in the
        /// classic's order: the body, then the armour pieces worn in each
        /// slot. Worn state comes from the inventory's equipped items.
        /// </summary>
        public int FigureBody
        {
            // The women's bodies follow the men's.
            get
            {
                var oFile = fFile;
                // Example: a female body 2 gives 5 + 2 = 7. No file gives body 0.
                return oFile == null
                    ? 0
                    : (UWPlayerRecordUw2.IsFemale(oFile) ? FemaleBodies : 0)
                        + UWPlayerRecordUw2.Body(oFile);
            }
        }

        private int fArmourPicture(UWDataImport.UWData.UWArmorItemMap.BodySlot peSlot)
        {
            var oEquipped = mOScreen.Inventory == null ? null : mOScreen.Inventory.GetEquipped(peSlot);
            if (oEquipped == null)
            {
                // -1 marks an empty slot; FigureSource and FigureTexture treat any negative as no
                // picture.
                return -1;
            }
            // The icon the item carries, with the quality folded in as the
            // tone; a class past 14 always takes the last tone.
            int iClass = oEquipped.ID & 0x1F;
            // The low five bits are the class and the quality's high nibble is the tone, each tone
            // a run of 15 pictures. Example: class 6 with quality 0x25 gives tone 2, so picture 6
            // + 30 = 36. Class 16 gives tone 3, so picture 16 + 45 = 61.
            int iTone = iClass > 14 ? 3 : (oEquipped.Quality >> 4);
            return iClass + iTone * 15;
        }

        /// <summary>
        /// Any object that would change which pictures fill the figure;
        /// Quality sits inside the icon's own key and needs none (runlog.md).
        /// </summary>
        public int FigureVersion
        {
            get
            {
                int iVersion = FigureBody;
                foreach (var peSlot in msFigureSlots)
                {
                    // The +1 makes an empty slot (-1) count as 0 and picture 0 count as 1, so
                    // taking an item off changes the version. The fold follows msFigureSlots
                    // order, so the same pictures in other slots give another value.
                    iVersion = iVersion * 131 + fArmourPicture(peSlot) + 1;
                }
                return iVersion;
            }
        }

        public int FigureLegsDrop
        {
            // Legs never drop under UW2: only head, hands and feet carry a
            // drop (UWHUD.cs:2160-2172: drops static 0,8,0,6,6).
            get { return 0; }
        }

        /// <summary>
        /// The figure's sources in index space, the classic's types and
        /// indices. The baked compositor reads the indices; FigureTexture
        /// colours them for the drawn backend.
        /// </summary>
        public UWTexture FigureSource(UWModernFigurePiece pePiece)
        {
            var oData = Data;
            var oFile = fFile;
            // A piece value maps to the msFigureSlots entry one below it, so 1 is the head. Any
            // value out of range, including Body, returns null.
            int iSlot = (int)pePiece - 1;
            if (oData == null || oData.Textures == null
                || oFile == null || iSlot < 0 || iSlot >= msFigureSlots.Length)
            {
                return null;
            }

            int iPicture = fArmourPicture(msFigureSlots[iSlot]);
            return iPicture < 0 ? null : fPicture(oData,
                UWPlayerRecordUw2.IsFemale(oFile) ? UWTexture.TextureTypes.PlayerFemale
                    : UWTexture.TextureTypes.PlayerMale,
                iPicture);
        }

        public Texture2D FigureTexture(UWModernFigurePiece pePiece)
        {
            var oData = Data;
            var oFile = fFile;
            if (oData == null || oData.Textures == null || oFile == null)
            {
                return null;
            }

            // Body: the women's pictures follow the men's (FigureBody).
            if (pePiece == UWModernFigurePiece.Body)
            {
                return UWGrTextures.Get(oData.Textures,
                    UWTexture.TextureTypes.InventoryFigure, FigureBody,
                    this.Filter, UWGrTextures.ModeEnum.ZeroClear);
            }

            int iSlot = (int)pePiece - 1;
            if (iSlot < 0 || iSlot >= msFigureSlots.Length)
            {
                return null;
            }

            int iPicture = fArmourPicture(msFigureSlots[iSlot]);
            return iPicture < 0 ? null : UWGrTextures.Get(oData.Textures,
                UWPlayerRecordUw2.IsFemale(oFile) ? UWTexture.TextureTypes.PlayerFemale
                    : UWTexture.TextureTypes.PlayerMale,
                iPicture, this.Filter, UWGrTextures.ModeEnum.ZeroClear);
        }

        private const int FemaleBodies = 5; // The men's bodies before the women's.

        // The classic's draw order: head, feet, hands, body, legs
        // (UWHUD.cs:2137-2172).
        private static readonly UWDataImport.UWData.UWArmorItemMap.BodySlot[] msFigureSlots =
        {
            UWDataImport.UWData.UWArmorItemMap.BodySlot.Head,
            UWDataImport.UWData.UWArmorItemMap.BodySlot.Foot,
            UWDataImport.UWData.UWArmorItemMap.BodySlot.Hand,
            UWDataImport.UWData.UWArmorItemMap.BodySlot.Torso,
            UWDataImport.UWData.UWArmorItemMap.BodySlot.Legs,
        };
    }
}
