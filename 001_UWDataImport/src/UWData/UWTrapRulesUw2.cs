/*
 * Runs level traps and triggers. A trigger (class 6 with minor bit 2 set) is checked against its
 * mode from a sixteen-entry table, against the setter's flag bit and, for hidden look triggers,
 * against a search roll. Its linked trap then runs through the session's trap-kind table, and the
 * chain is followed link by link until a trap ends it, the level changes, a link is missing or the
 * depth passes sixteen. Check traps (variable, inventory, skill, proximity) decide before they run
 * whether the chain goes on the else link instead. CreateTrapTable and CreateDoActionTable build
 * sealed tables that map trap ids and hack numbers to the private fire methods, while plates,
 * movers, timers and used objects feed UseTrigger and CheckTrap. Every floor, wall and height
 * change goes through ChangeTerrain, which also carries objects, creatures and the player with a
 * moving floor; record state is read and written through UWPlayerRecordUw2.
 */
using System;
using System.Collections.Generic;
using UWDataImport;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The trap and trigger taxonomy of Ultima Underworld II: chain dispatch, the sixteen trigger modes, skill and inventory checks, proximity, the variables.
    /// </summary>
    public static class UWTrapRulesUw2
    {
        /// <summary>
        /// Trigger mode numbers, compared with what ModeOf returns. For plates only the low three
        /// bits matter: ExitMode 14 shares 6 with EnterMode and ReleaseMode 15 shares 7 with
        /// PressureMode, which is how CheckPlates treats each pair as one class.
        /// </summary>
        public const int MoveMode = 0;
        public const int PickUpMode = 2;
        public const int UseMode = 4;
        public const int LookMode = 5;
        public const int EnterMode = 6;
        public const int PressureMode = 7;
        public const int OpenMode = 8;
        public const int CloseMode = 9;
        public const int TimerMode = 10;
        public const int UnlockMode = 11;
        public const int ScheduledMode = 12;
        public const int ExitMode = 14;
        public const int ReleaseMode = 15;
        /// <summary>The mode a chained trigger is used in: no mode check.</summary>
        public const int ChainMode = -1;
        /// <summary>Mode table offset within the level save: sixteen bytes, one per trigger number.</summary>
        public const int ModeTableOffset = 0xd92;
        /// <summary>Entries in the mode table.</summary>
        public const int ModeTableLength = 16;
        /// <summary>Flag bit 0: things may set the trigger off.</summary>
        public const int ThingSetsOffFlag = 0x01;
        /// <summary>The longest a chain may grow.</summary>
        private const int MaxDepth = 16;
        /// <summary>Flag bit 1: repeatable, does not run down with use.</summary>
        public const int RepeatableFlag = 0x02;
        /// <summary>
        /// An id whose bits under the mask equal SwitchClassBase is a two-state switch, and
        /// SwitchOnBit tells on from off. For example 0x178 &amp; 0x1F0 = 0x170, so it is a switch,
        /// and 0x178 &amp; 8 is nonzero, so it is on.
        /// </summary>
        private const int SwitchClassMask = 0b111110000;
        private const int SwitchClassBase = 0b101110000;
        private const int SwitchOnBit = 0x08;
        /// <summary>First quest bit: bundle numbers at and above it flip a player record bit.</summary>
        public const int FirstQuestBit = 0x100;
        /// <summary>First quest byte.</summary>
        public const int FirstQuestByte = 0x180;
        /// <summary>First secondary clock.</summary>
        public const int FirstXClock = 0x190;
        /// <summary>The secondary clock the set-variable trap counts up when it marks a change.</summary>
        public const int ChangedXClock = 15;
        /// <summary>Record offset of the byte holding the text-shown bit.</summary>
        private const int TextFlagOffset = 98;
        /// <summary>The text-shown bit.</summary>
        private const int TextFlagBit = 1 << 5;
        /// <summary>The highest stepped height: a trap never reads or produces more.</summary>
        public const int MaxTerrainHeight = 14;
        /// <summary>The highest stepped floor kind.</summary>
        public const int FloorLimit = 15;
        /// <summary>The highest, and absent, wall kind.</summary>
        public const int WallLimit = 63;
        /// <summary>The highest terrain type.</summary>
        public const int TypeLimit = 10;
        /// <summary>Punt radius in quarter tiles.</summary>
        private const int PuntRange = 10;
        /// <summary>Object major class 5.</summary>
        private const int RectMajorClass = 5;
        /// <summary>
        /// The create-object trap treats an NPC template with this id as a castle-monster slot. The
        /// player's radius and body mass are also read from this id's common properties entry.
        /// </summary>
        public const int AdventurerTemplateId = 0x7f;
        /// <summary>The Tombs' world number.</summary>
        public const int TombsWorld = 6;
        /// <summary>
        /// Quest bit read with GetQuest. Once it is nonzero, create-object traps on any level of
        /// world TombsWorld do nothing.
        /// </summary>
        public const int TombsClearedQuest = 7;
        /// <summary>
        /// Groups dungeon level numbers into worlds: (level - 1) / 8 gives the world, so levels 49
        /// to 56 are world 6. RollCastleMonster also uses it to find the level within its world.
        /// </summary>
        private const int LevelsPerWorld = 8;
        /// <summary>The castle clock.</summary>
        public const int CastleXClock = 1;
        /// <summary>The first creature object id.</summary>
        private const int FirstCreature = 0x40;
        /// <summary>The spell class a trap never casts.</summary>
        private const int TargetSpellClass = 7;
        /// <summary>The string the game says when a trap is found.</summary>
        public const int TrapFoundString = 0x104;
        /// <summary>
        /// Trap ids that match keys CreateTrapTable registers. EndsChain and fTakesElseBranch
        /// switch on literal ids for the same traps.
        /// </summary>
        public const int SpecialEffectTrapId = 0x184;
        public const int SkillTrapId = 0x18A;
        public const int ExperienceTrapId = 0x191;
        public const int JumpTrapId = 0x192;
        public const int ChangeFromTrapId = 0x193;
        public const int ChangeToTrapId = 0x194;
        public const int OscillatorTrapId = 0x195;
        public const int ProximityTrapId = 0x196;
        public const int PitTrapId = 0x197;
        public const int BridgeTrapId = 0x198;
        /// <summary>The first sound slot the special effect uses.</summary>
        private const int SoundBase = 100;
        /// <summary>How long a flash lasts.</summary>
        private const float FlashSeconds = 0.25f;
        /// <summary>
        /// Only on this level does an oscillator that reaches its low bound run
        /// fCheckSunkenMoongate.
        /// </summary>
        public const int SunkenMoongateLevel = 68;
        /// <summary>
        /// The object id the bridge trap places and searches for; fFindBridge also requires a
        /// matching heading and z.
        /// </summary>
        public const int BridgeId = 0x164;

        /// <summary>The weight a light plate must exceed.</summary>
        public const int LightPlate = 4;
        /// <summary>The weight a heavy plate must exceed.</summary>
        public const int HeavyPlate = 84;

        public const bool EveryEnterExitTriggerApplied = true;
        /// <summary>
        /// TickTimers masks its returned tick with 0x7f, which wraps at this value.
        /// </summary>
        public const int TimerTickWrap = 128;
        /// <summary>
        /// fNear uses the same reach of eight squares, written as a literal.
        /// </summary>
        public const int TimerReach = 8;
        /// <summary>
        /// Registered as the null trap: it logs and returns true, so the chain runs straight on to
        /// its link.
        /// </summary>
        public const int NullTrapId = 0x18F;
        /// <summary>
        /// Hack numbers used as keys of CreateDoActionTable. A hack trap (id 0x183) hands its
        /// firing to the session's DoActions table, and fEightPositionSwitch tells its tile form
        /// from its object form by comparing the trap's quality with EightPositionTileHack.
        /// </summary>
        public const int CrystalBallHack = 2;
        public const int EightPositionTileHack = 3;
        public const int EightPositionObjectHack = 4;
        /// <summary>
        /// A tile target changes only while z plus eight per switch position stays below 104, so
        /// the height written, liHeight &gt;&gt; 3, is at most 12.
        /// </summary>
        private const int EightPositionHeightLimit = 104;
        /// <summary>
        /// The low ten bits of a trap's quantity, which several hacks read as a master-list index
        /// (up to 1023) and not through the usual link lookup.
        /// </summary>
        private const int EightPositionLinkMask = 0x3ff;
        public const int VendSelectHack = 40;
        public const int VendBuyHack = 41;
        public const int VendShowHack = 42;
        public const int SleepHack = 44;
        public const int ArenaRunsHack = 30;
        public const int ArenaFireHack = 31;
        /// <summary>
        /// String numbers passed to UWText.Block with block 1 and to UWText.General, each with a
        /// fallback text that is passed alongside.
        /// </summary>
        public const int VendSelectionString = 350;
        public const int VendFullStopString = 97;
        /// <summary>
        /// A bought item is created at quality 63 and dropped from z 118 at fine position 3/3. If
        /// DropThing refuses it, the item is spawned at the floor instead.
        /// </summary>
        private const int VendDropZ = 118;
        private const int VendQuality = 63;
        /// <summary>
        /// A quantity bit. On an object with HasQuantity it marks the number as something other
        /// than a count, so weighing and coin counting take the stack as one item, and the
        /// inventory count test ignores it.
        /// </summary>
        private const int SpecialLink = 0x200;
        public const int TrespassHack = 5;
        public const int RaiseObjectsHack = 21;
        public const int RaiseObjectHack = 22;
        public const int SetOwnerHack = 23;
        public const int SetQualityHack = 27;
        public const int SetOwnerHackB = 28;
        public const int InvisibleHack = 39;
        public const int GoalByWhoamiHack = 43;
        public const int UnseenHack = 45;
        public const int SetterGoalHack = 62;
        /// <summary>
        /// Hack number, then the ids fBestWeapon can turn the square's weapon into, one for each
        /// winning skill.
        /// </summary>
        public const int BestWeaponHack = 10;
        private const int ManiStoneId = 244;
        private const int WoodenShieldId = 60;
        private const int LeatherGlovesId = 38;
        private const int SlingStoneId = 16;
        private const int ShortswordId = 4;
        private const int HandAxeId = 0;
        private const int CudgelId = 7;
        /// <summary>
        /// fCrystalBall compares the Search skill with this exact value; any other value, higher or
        /// lower, still sees the vision.
        /// </summary>
        private const int RevealSearch = 45;
        public const int FrazniumHack = 11;
        public const int CycleFloorHack = 14;
        public const int ThinIceHack = 17;
        /// <summary>
        /// The fraznium hack looks for these ids in the equipment slots HandsSlot and HeadSlot,
        /// then raises or lowers every ForceFieldId object it finds on the square.
        /// </summary>
        public const int FrazniumGauntletsId = 51;
        public const int FrazniumCircletId = 52;
        public const int ForceFieldId = 0x16D;
        private const int HandsSlot = 2;
        private const int HeadSlot = 0;
        public const int StandingWaveHack = 12;
        public const int SwitchFlipHack = 18;
        public const int ArrowPillarsHack = 19;
        public const int PillarsHack = 20;
        public const int ForceFieldHack = 26;
        public const int RandomSwitchesHack = 29;
        public const int LightSpheresHack = 35;
        public const int GemRotateHack = 54;
        public const int GemTripHack = 55;
        /// <summary>
        /// The sound FlipSwitch plays at the player after each flip.
        /// </summary>
        private const int SwitchClickSound = 19;
        /// <summary>
        /// Light spheres get quality 63 from the recharge hack, and RechargeEffectId is shown once
        /// on each top-level object that holds one.
        /// </summary>
        public const int LightSphereId = 0x93;
        public const int RechargeEffectId = 460;
        public const int GraffitiHack = 24;
        public const int BliySkupHack = 25;
        public const int QbertHack = 32;
        public const int BottlesHack = 33;
        public const int CourtyardHack = 34;
        public const int CastleDayHack = 36;
        public const int SchedulesHack = 37;
        public const int CurePotionsHack = 38;
        /// <summary>
        /// Ids that the graffiti, bottle-return, cure-potion and courtyard hacks look for or write
        /// into objects.
        /// </summary>
        public const int WallPictureId = 0x16E;
        public const int BottleId = 0x13D;
        public const int CoinId = 0xA0;
        public const int RedPotionId = 0xE5;
        public const int GreenPotionId = 0xE4;
        public const int BottleOfWaterId = 188;
        public const int PlantId = 217;
        public const int WiltedPlantId = 218;
        public const int DebrisPileId = 214;
        public const int GrassId = 193;
        public const int MushroomId = 185;
        public const int FountainWaterId = 457;
        public const int FountainId = 302;
        /// <summary>
        /// A bit per castle-clock stage that fCourtyard has already run. It is reset whenever
        /// msODriedSession no longer matches the host's session, so each session starts with no
        /// stage done. Being static, the mask is shared by every host in the process.
        /// </summary>
        private static int msiDried;
        private static object msODriedSession;
        /// <summary>
        /// Quest bit that fBliySkup requires to be nonzero; it is cleared once the crystals have
        /// moved, so the chamber acts once for each time the bit is set.
        /// </summary>
        public const int BliySkupQuest = 122;
        /// <summary>
        /// Numbered record variables from 100 up hold the pyramid floor's state. fQbertGet(at)
        /// reads variable 100 + at: slots 0 to 6 hold the colour run, slot 7 a done flag and slot 8
        /// the last square stepped on.
        /// </summary>
        private const int QbertFirstVariable = 100;
        private const int QbertDone = 107;
        private const int QbertLastSquare = 108;
        /// <summary>
        /// Corner of the pyramid. Rows run up from y 51 and each row runs toward lower x from x 49.
        /// </summary>
        private const int QbertCornerX = 49;
        private const int QbertCornerY = 51;
        /// <summary>
        /// The square number of the corner, y × 64 + x: 51 × 64 + 49 = 3313 = 0xcf1. Stepping on it
        /// resets the monitor pictures.
        /// </summary>
        private const int QbertResetSquare = 0xcf1;
        private const int QbertLevel = 0x45;
        /// <summary>
        /// GemFacetVariable is numbered variable 6. The used and visited bits sit at FirstQuestByte
        /// plus 2 and plus 13, that is 386 and 397, which fGemRotate and fGemTrip pass as literals.
        /// </summary>
        public const int GemFacetVariable = 6;
        public const int GemsUsedQuestByte = 2;
        public const int WorldsVisitedQuestByte = 13;
        /// <summary>
        /// The gem's place in eighths of a square: 227 = 28 × 8 + 3 and 323 = 40 × 8 + 3, the
        /// middle of square 28/40.
        /// </summary>
        private const int GemX8 = 227;
        private const int GemY8 = 323;
        public const int GemOpaqueString = 349;

        /// <summary>The mode of a trigger number, from the mode table.</summary>
        public static int ModeOf(int piTriggerId)
        {
            // Only the low four bits of the id index the table, so any two ids that agree in those
            // bits share a mode. The table is not in mode order: entry 4 gives PressureMode and
            // entry 5 ReleaseMode, and entries 13 to 15 give 0.
            return miModes[piTriggerId & 0xf];
        }

        public static bool IsTrigger(int piObjectId)
        {
            // Class 6 holds both traps and triggers, and minor bit 2 splits them. For any class 6
            // id exactly one of IsTrigger and IsTrap holds; for any other class neither does.
            return UWObjectIds.Major(piObjectId) == 6 && (UWObjectIds.Minor(piObjectId) & 2) != 0;
        }

        public static bool IsTrap(int piObjectId)
        {
            return UWObjectIds.Major(piObjectId) == 6 && (UWObjectIds.Minor(piObjectId) & 2) == 0;
        }

        /// <summary>Whether the firing's kind may set the trigger off at all.</summary>
        public static bool MaySetOff(UWObject pOTrigger, UWTrapRules.Setter peSetter)
        {
            if (pOTrigger == null)
            {
                return false;
            }

            // The setter picks which flag bit is needed: 4 for the player, 8 for a creature, and
            // bit 0 (ThingSetsOffFlag) for any other setter. A null trigger never fires.
            switch (peSetter)
            {
                case UWTrapRules.Setter.Player:
                    return (pOTrigger.Flags & 4) != 0;
                case UWTrapRules.Setter.Creature:
                    return (pOTrigger.Flags & 8) != 0;
                default:
                    return (pOTrigger.Flags & ThingSetsOffFlag) != 0;
            }
        }

        /// <summary>Who did the firing, for the flag bits.</summary>
        private static UWTrapRules.Setter fSetter(IUWTrapHost pIHost)
        {
            // The firing record belongs to the host, so a wrapper host such as UWTrapHostAsPlayer
            // can present a different setter to the same chain.
            return pIHost.Firing.Opener;
        }

        /// <summary>Fires a trigger by hand or by chain: checks the mode, then sets off the chain its link names.</summary>
        public static bool UseTrigger(UWObject pOStart, UWObject pOTrigger, int piMode, IUWTrapHost pIHost, int piSearchSkill = 0)
        {
            // Entry point at depth 0. Callers that pass ChainMode (RemoveTrap, FireTriggerAt,
            // chain links) skip the mode, setter and search checks below.
            return fUseTrigger(pOStart, pOTrigger, piMode, pIHost, piSearchSkill, 0);
        }

        private static bool fUseTrigger(UWObject pOStart, UWObject pOTrigger, int piMode, IUWTrapHost pIHost, int piSearchSkill, int piDepth)
        {
            UWLevel lOLevel = pIHost != null && pIHost.World != null ? pIHost.World.Level : null;
            // Gives false without side effects when there is no level, the object is not a
            // trigger, or the depth has passed MaxDepth. Every step into a trigger or trap adds
            // one to the depth, so a chain that loops back on itself stops.
            if (pOTrigger == null || lOLevel == null || !IsTrigger(pOTrigger.ID) || piDepth > MaxDepth)
            {
                return false;
            }

            // A negative mode (ChainMode) skips every check in this block, so a trigger reached
            // from inside a chain fires whatever its own mode is.
            if (piMode >= 0)
            {
                if (pOStart != null && (pOStart.ID & SwitchClassMask) == SwitchClassBase
                    && (pOStart.ID & SwitchOnBit) != 0 && pOTrigger.Link != 0)
                {
                    // a switch set on passes its move to the next trigger instead of running this one
                    UWObject lONext = pOTrigger.GetNextObjectInLine(lOLevel.Masterlist);
                    // The forwarded call keeps the same start object, so the next trigger also
                    // sees the switch and may forward again. A missing next object ends the
                    // attempt with false.
                    return lONext != null && fUseTrigger(pOStart, lONext, piMode, pIHost, piSearchSkill, piDepth + 1);
                }

                // The mode must match exactly: a trigger whose table entry gives UseMode ignores a
                // look, and the setter's flag bit must be set as well.
                if (ModeOf(pOTrigger.ID) != piMode || !MaySetOff(pOTrigger, fSetter(pIHost)))
                {
                    return false;
                }

                // A look trigger with z above zero is hidden. The player's search skill is checked
                // against z, and anything short of a success leaves it unused; creature and thing
                // setters skip the check.
                if (piMode == LookMode && fSetter(pIHost) == UWTrapRules.Setter.Player
                    && pOTrigger.ZPos > 0
                    && !UWSkillCheck.IsSuccess(UWSkillCheck.Check(piSearchSkill, pOTrigger.ZPos)))
                {
                    return false;
                }
            }

            // The trigger's link names its first trap. With nothing linked, the trigger fires
            // nothing and returns false, which also skips the one-shot removal.
            UWObject lOTrap = UWObjectMechanics.GetLinkedObject(pOTrigger, lOLevel.Masterlist);
            if (lOTrap == null)
            {
                return false;
            }

            int liLevel = UWTrapRules.LevelIndexOf(pIHost);
            // BeginChain and EndChain bracket the log for this chain, and the finally block closes
            // it even if a trap throws.
            UWTrapLog.BeginChain(pOTrigger, pIHost, null);
            try
            {
                fSetOffTrap(lOTrap, pOTrigger, pOStart, pIHost, piDepth + 1);
            }
            finally
            {
                UWTrapLog.EndChain();
            }
            // the host may have changed level during the chain; the quantity belongs to the record it started from
            bool lbFired = true;
            // A trigger without RepeatableFlag and with a nonzero quantity is one-shot. After its
            // chain, AfterOneShotTrigger takes it out of the level it fired on, using the trap
            // profile of the second game.
            if ((pOTrigger.Flags & RepeatableFlag) == 0 && pOTrigger.Quantity > 0 && UWTrapRules.LevelIndexOf(pIHost) == liLevel)
            {
                UWTrapChainRemoval.AfterOneShotTrigger(pOTrigger, lOTrap, pIHost.World.Level, UWGameProfiles.Uw2.Traps);
            }

            return lbFired;
        }

        /// <summary>Runs one trap in a chain and walks into the next link, whatever the trap did; a host change ends the chain.</summary>
        private static bool fSetOffTrap(UWObject pOTrap, UWObject pOTrigger, UWObject pOStart, IUWTrapHost pIHost, int piDepth)
        {
            // Guards the recursion with the same depth limit as fUseTrigger; a null trap ends the
            // chain quietly.
            if (pOTrap == null || piDepth > MaxDepth)
            {
                return false;
            }

            int liLevel = UWTrapRules.LevelIndexOf(pIHost);
            // Clearing Detail first makes the log line for this trap carry only what its own fire
            // method wrote.
            UWTrapLog.Detail = null;
            // The else decision is taken before the trap runs, from the state as the chain found
            // it. A trap that changes the record or the player cannot change its own branch.
            bool lbElse = fTakesElseBranch(pOTrap, pOTrigger, pIHost);
            // The trap runs through the session's trap-kind table. Its result is logged and
            // returned but does not decide whether the chain goes on.
            bool lbFired = pIHost.World.Session.Game.TrapKinds.Run(pOTrap, pOTrigger, pOStart, pIHost);
            UWTrapLog.Record(pOTrap, pOTrigger, pIHost.World.Data, lbFired);
            // A trap that moved the host to another level ends the chain here; the master list
            // read below would belong to the new level.
            if (UWTrapRules.LevelIndexOf(pIHost) != liLevel)
            {
                return lbFired;
            }

            List<UWObject> lOMaster = pIHost.World.Level.Masterlist;
            if (lbElse)
            {
                // a failed check runs the else link
                fRunElseChain(pOTrap, pOTrigger, pOStart, pIHost, piDepth);
                return lbFired;
            }

            // Traps that end a chain do so whether or not they did anything.
            if (EndsChain(pOTrap))
            {
                return lbFired;
            }

            // A trap with zero quantity has no next link. The next object must be class 6: a
            // trigger is used in ChainMode so its own mode is not checked, and a trap is run
            // directly with the same trigger and start.
            UWObject lONext = pOTrap.Quantity > 0 ? UWObjectMechanics.GetLinkedObject(pOTrap, lOMaster) : null;
            if (lONext == null || UWObjectIds.Major(lONext.ID) != 6)
            {
                return lbFired;
            }

            if (IsTrigger(lONext.ID))
            {
                fUseTrigger(pOStart, lONext, ChainMode, pIHost, 0, piDepth + 1);
            }
            else
            {
                fSetOffTrap(lONext, pOTrigger, pOStart, pIHost, piDepth + 1);
            }

            return lbFired;
        }

        /// <summary>Runs the chain a failed check's else branch runs: the link past the quantity object.</summary>
        private static void fRunElseChain(UWObject pOTrap, UWObject pOTrigger, UWObject pOStart, IUWTrapHost pIHost, int piDepth)
        {
            // For a check trap the link names an object whose next object in line is the else
            // target. That object having link 0 means there is no else chain, and a target outside
            // class 6 ends it too.
            List<UWObject> lOMaster = pIHost.World.Level.Masterlist;
            UWObject lOQuantity = UWObjectMechanics.GetLinkedObject(pOTrap, lOMaster);
            if (lOQuantity == null || lOQuantity.Link == 0)
            {
                return;
            }

            UWObject lONext = lOQuantity.GetNextObjectInLine(lOMaster);
            if (lONext == null || UWObjectIds.Major(lONext.ID) != 6)
            {
                return;
            }

            // The else target is handled like a normal next link: a trigger fires in ChainMode, a
            // trap runs with the same trigger and start, one step deeper.
            if (IsTrigger(lONext.ID))
            {
                fUseTrigger(pOStart, lONext, ChainMode, pIHost, 0, piDepth + 1);
            }
            else
            {
                fSetOffTrap(lONext, pOTrigger, pOStart, pIHost, piDepth + 1);
            }
        }

        /// <summary>Whether a trap ends the chain, whatever it did.</summary>
        public static bool EndsChain(UWObject pOTrap)
        {
            // Create object (0x187), 0x189 and delete object (0x18B) always end a chain. A door
            // trap (0x188) ends it only when its owner is nonzero, the same field that decides its
            // lock swap.
            switch (pOTrap.ID)
            {
                case 0x187:
                case 0x189:
                case 0x18B:
                    return true;
                case 0x188:
                    return pOTrap.Owner != 0;
                default:
                    return false;
            }
        }

        /// <summary>Whether a check trap runs its else branch.</summary>
        private static bool fTakesElseBranch(UWObject pOTrap, UWObject pOTrigger, IUWTrapHost pIHost)
        {
            // A check with zero quantity has no link at all. There is nothing to branch to, and
            // the normal path stops too, because fSetOffTrap needs a quantity to follow the next
            // link.
            if (pOTrap.Quantity <= 0)
            {
                return false;
            }

            switch (pOTrap.ID)
            {
                // Each case gives true for the else path: a variable that does not match, a
                // missing or short inventory item, or the setter standing outside the proximity
                // window. The skill check is the one that branches on a pass, because fSkillPasses
                // returns true when the check passed.
                case 0x18E: // variable check: false runs the else branch
                    return !CheckVariableHolds(pOTrap, fRecord(pIHost));
                case 0x18C:
                    return InventoryTrips(pOTrap, pIHost);
                case 0x18A:
                    return fSkillPasses(pOTrap, pIHost);
                case 0x196:
                    // proximity: the else branch when outside
                    return !fWithinProximity(pOTrap, pOTrigger, pIHost);
                default:
                    return false;
            }
        }

        private static UWPlayerFile fRecord(IUWTrapHost pIHost)
        {
            // Null whenever any step from host to session is missing, and callers treat null as no
            // record.
            return pIHost != null && pIHost.World != null && pIHost.World.Session != null
                ? pIHost.World.Session.PlayerFileUw2
                : null;
        }

        /// <summary>The math trap's operation: ops 0..7.</summary>
        public static int DoMathOp(int piValue, int piOp, int piRight)
        {
            // Op 2 ignores the old value, so it is a plain assignment. Op 7 counts matches: value
            // 3 against right 3 gives 4, anything else resets to 0. Ops outside 0 to 7 leave the
            // value unchanged, and op 6 follows C# shift rules, so a count of 32 or more is taken
            // modulo 32.
            switch (piOp)
            {
                case 0:
                    return piValue + piRight;
                case 1:
                    return piValue - piRight;
                case 2:
                    return piRight;
                case 3:
                    return piValue & piRight;
                case 4:
                    return piValue | piRight;
                case 5:
                    return piValue ^ piRight;
                case 6:
                    return piValue << piRight;
                case 7:
                    // counts occurrences
                    return piValue == piRight ? piValue + 1 : 0;
                default:
                    return piValue;
            }
        }

        /// <summary>Writes or changes a quest bit or record number.</summary>
        public static void SetNumbered(UWPlayerFile pOFile, int piIndex, int piOp, int piRight)
        {
            // A null file or a negative index writes nothing.
            if (pOFile == null || piIndex < 0)
            {
                return;
            }

            // Indexes 0x100 to 0x17F are single quest bits. Op 5 flips the bit, op 1 leaves it,
            // and any other op sets it to 1 when right is positive and to 0 otherwise: index 0x105
            // with op 2 and right 3 sets quest bit 5.
            if (piIndex >= FirstQuestBit && piIndex < FirstQuestByte)
            {
                int liBit = piIndex - FirstQuestBit;
                if (piOp == 5)
                {
                    UWPlayerRecordUw2.SetQuest(pOFile, liBit, UWPlayerRecordUw2.GetQuest(pOFile, liBit) ^ 1);
                }
                else if (piOp != 1)
                {
                    UWPlayerRecordUw2.SetQuest(pOFile, liBit, piRight > 0 ? 1 : 0);
                }

                return;
            }

            // Every other index, including 0x180 and above, reads the numbered word, applies
            // DoMathOp and writes the result back.
            UWPlayerRecordUw2.SetNumbered(pOFile, piIndex, DoMathOp(UWPlayerRecordUw2.GetNumbered(pOFile, piIndex), piOp, piRight));
        }

        /// <summary>The word the set-variable trap writes: z plus x shifted up seven.</summary>
        public static int SetVariableIndex(UWObject pOTrap)
        {
            // z gives the low seven bits and x the rest: x 3 and z 5 give 3 × 128 + 5 = 389.
            return pOTrap.ZPos + (pOTrap.XPos << 7);
        }

        /// <summary>The value the set-variable trap applies.</summary>
        public static int SetVariableValue(UWObject pOTrap)
        {
            // Quality 2 and owner 10 give 2 × 64 + 10 = 138.
            return (pOTrap.Quality << 6) + (int)pOTrap.Owner;
        }

        private static bool fFireSetVariable(UWObject pOTrap, IUWTrapHost pIHost)
        {
            // With no record there is nothing to write, and the trap reports failure.
            UWPlayerFile lOFile = fRecord(pIHost);
            if (lOFile == null)
            {
                return false;
            }

            int liIndex = SetVariableIndex(pOTrap);
            int liBefore = UWPlayerRecordUw2.GetNumbered(lOFile, liIndex);
            // Heading is the op passed to SetNumbered, so msOps[heading & 7] names it in the log;
            // liBefore is read first only for that log.
            SetNumbered(lOFile, liIndex, pOTrap.Heading, SetVariableValue(pOTrap));
            // Any nonzero y also counts up secondary clock 15, numbered word 0x190 + 15 = 0x19F.
            bool lbChanged = pOTrap.YPos != 0;
            if (lbChanged)
            {
                UWPlayerRecordUw2.SetNumbered(lOFile, FirstXClock + ChangedXClock, UWPlayerRecordUw2.GetNumbered(lOFile, FirstXClock + ChangedXClock) + 1);
            }

            UWTrapLog.Detail = string.Format("-> var 0x{0:X}: {1} {2} {3} = {4}{5}", liIndex, liBefore,
                msOps[pOTrap.Heading & 7], SetVariableValue(pOTrap), UWPlayerRecordUw2.GetNumbered(lOFile, liIndex), lbChanged ? ", changed clock up" : string.Empty);
            return true;
        }

        /// <summary>The first word a check reads: z, with the x low bits above it.</summary>
        public static int CheckVariableFirst(UWObject pOTrap)
        {
            // Only x's low two bits extend z, so the first word lies in 0 to 511: x 6 and z 10
            // give (6 & 3) << 7 | 10 = 266.
            return pOTrap.ZPos | ((pOTrap.XPos & 3) << 7);
        }

        /// <summary>The value the check compares to: quality, owner and y.</summary>
        public static int CheckVariableExpected(UWObject pOTrap)
        {
            // Quality, owner and y are packed together: quality 1, owner 2 and y 3 give ((32 | 2)
            // << 3) | 3 = 275.
            return ((pOTrap.Quality << 5 | pOTrap.Owner) << 3) | pOTrap.YPos;
        }

        /// <summary>The value read from the range: whole words summed when x bit 2 is set, three bits each otherwise.</summary>
        public static int CheckVariableValue(UWObject pOTrap, UWPlayerFile pOFile)
        {
            int liFirst = CheckVariableFirst(pOTrap);
            int liValue = 0;
            // Heading counts the extra words: heading 0 reads one word and heading 2 reads three.
            // With x of 4 or more the words are summed; otherwise each gives its low three bits
            // with the first ending highest, so words 1, 2, 3 give 64 + 16 + 3 = 83.
            for (int liAt = liFirst; liAt <= liFirst + pOTrap.Heading; liAt++)
            {
                int liWord = UWPlayerRecordUw2.GetNumbered(pOFile, liAt);
                liValue = pOTrap.XPos >> 2 != 0 ? liValue + liWord : (liValue << 3) | (liWord & 7);
            }

            return liValue;
        }

        /// <summary>Whether the check holds: a player with no record holds it.</summary>
        public static bool CheckVariableHolds(UWObject pOTrap, UWPlayerFile pOFile)
        {
            // A missing record counts as holding, so fTakesElseBranch then keeps to the main path.
            if (pOFile == null)
            {
                return true;
            }

            return CheckVariableValue(pOTrap, pOFile) == CheckVariableExpected(pOTrap);
        }

        private static bool fFireCheckVariable(UWObject pOTrap, IUWTrapHost pIHost)
        {
            // The branch has already been chosen by fTakesElseBranch. This fire method only logs
            // the comparison and returns true whenever a record exists.
            UWPlayerFile lOFile = fRecord(pIHost);
            if (lOFile == null)
            {
                return false;
            }

            bool lbHolds = CheckVariableHolds(pOTrap, lOFile);
            UWTrapLog.Detail = string.Format("-> var 0x{0:X}..0x{1:X} = {2}, expected {3} -> {4}",
                CheckVariableFirst(pOTrap), CheckVariableFirst(pOTrap) + pOTrap.Heading,
                CheckVariableValue(pOTrap, lOFile), CheckVariableExpected(pOTrap), lbHolds ? "on" : pOTrap.Quantity > 0 ? "else branch" : "stops");
            return true;
        }

        /// <summary>The text's string number: low six quality bits, then five owner bits.</summary>
        public static int TextIndex(UWObject pOTrap)
        {
            // Quality 1 and owner 3 give ((1 << 5) | 3) + 1 = 36; the + 1 shifts every index off
            // zero.
            return (((pOTrap.Quality & 0x3f) << 5) | (pOTrap.Owner & 0x1f)) + 1;
        }

        /// <summary>Fires a text trap: shows the string unless owner bit 5 is set and the text-shown bit is clear.</summary>
        private static bool fFireText(UWObject pOTrap, IUWTrapHost pIHost)
        {
            UWPlayerFile lOFile = fRecord(pIHost);
            // An owner of 32 or more makes the text conditional on bit 5 of record byte 98, and
            // with no record such a text stays silent. Owners below 32 always show.
            bool lbShow = pOTrap.Owner >> 5 == 0 || (lOFile != null && (lOFile.Record[TextFlagOffset] & TextFlagBit) != 0);
            UWTrapLog.Detail = string.Format("-> text {0}{1}", TextIndex(pOTrap), lbShow ? string.Empty : " (owner bit 5, silent)");
            // Silent texts, hosts that show no messages and a missing data source all return true,
            // so the chain carries on.
            if (!lbShow || !pIHost.World.Presentation.ShowsMessages || pIHost.World.Data == null)
            {
                return true;
            }

            try
            {
                string lsText = pIHost.World.Data.GetLevelMessage(TextIndex(pOTrap));
                // Blank strings add nothing; line ends are trimmed so the message shows as a
                // single entry.
                if (!string.IsNullOrWhiteSpace(lsText))
                {
                    pIHost.World.Presentation.AddMessage(lsText.TrimEnd('\r', '\n'));
                }
            }
            catch
            {
                // a string the level file does not have says nothing
            }

            return true;
        }

        /// <summary>Fires a teleport trap: only for the player.</summary>
        private static bool fFireTeleport(UWObject pOTrap, IUWTrapHost pIHost)
        {
            // Creature and thing setters are never moved. The trap still reports success so the
            // chain carries on.
            if (fSetter(pIHost) != UWTrapRules.Setter.Player)
            {
                UWTrapLog.Detail = "-> not the player: nobody moved";
                return true;
            }

            UWTeleportUw2.Target lOTarget = UWTeleportUw2.Decode(pOTrap);
            // A target level of 0 means the current level, which the log writes as "this".
            UWTrapLog.Detail = string.Format("-> level {0}, tile {1}/{2}{3}{4}", lOTarget.Level == 0 ? "this" : lOTarget.Level.ToString(),
                lOTarget.TileX, lOTarget.TileY, lOTarget.Falls ? ", from above" : string.Empty, lOTarget.AutomapOff ? ", map off" : string.Empty);
            pIHost.World.TeleportSecondGame(lOTarget);
            return true;
        }

        public static UWTrapTable CreateTrapTable()
        {
            // Each handler receives the trap, the trigger, the start or switch object and the
            // host. Handlers that aim at a square read it with GetTriggerTargetTile from the
            // trigger, so a SquareCarrier passed as the trigger steers them to its square. Seal is
            // called last, after every Register.
            UWTrapTable lOTable = new UWTrapTable()
                .Register(0x180, "damage", (pOTrap, pOTrigger, pOSwitch, pIHost) => UWTrapRules.FireDamageTrap(pOTrap, pIHost))
                .Register(0x181, "teleport", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireTeleport(pOTrap, pIHost))
                .Register(0x182, "arrow", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return pIHost.FireArrowTrap(pOTrap, liTargetX, liTargetY);
                })
                .Register(0x185, "change terrain", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireChangeTerrain(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x186, "spell", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireSpell(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x187, "create object", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireCreateObject(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x188, "door", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireDoor(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x18B, "delete object", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireDeleteObject(pOTrap, pIHost))
                .Register(0x18C, "inventory", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    // This handler only logs. InventoryTrips is evaluated again here for the
                    // message, while the branch itself was chosen in fTakesElseBranch before the
                    // trap ran.
                    UWTrapLog.Detail = string.Format("-> item 0x{0:X3}{1}{2}: {3}", UWObjectMechanics.GetInventoryTrapItemId(pOTrap),
                        pOTrap.XPos != 0 ? ", worn" : string.Empty, pOTrap.ZPos > 0 ? ", at least " + pOTrap.ZPos : string.Empty,
                        InventoryTrips(pOTrap, pIHost) ? "missing, else branch" : "there, on");
                    return true;
                })
                .Register(0x184, "special effect", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireSpecialEffect(pOTrap, pIHost))
                .Register(0x18a, "skill", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    // left to the chain's check
                    return true;
                })
                .Register(0x191, "experience", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireExperience(pOTrap, pIHost))
                .Register(0x192, "jump", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireJump(pOTrap, pIHost))
                .Register(0x193, "change from", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireChangeFrom(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x194, "change to", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    // passes straight along
                    return true;
                })
                .Register(0x195, "oscillator", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireOscillator(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x196, "proximity", (pOTrap, pOTrigger, pOSwitch, pIHost) => true)
                .Register(0x197, "pit", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFirePit(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x198, "bridge", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireBridge(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(0x183, "hack", (pOTrap, pOTrigger, pOSwitch, pIHost) => pIHost.World.Session.Game.DoActions.Run(pOTrap, pOTrigger, pOSwitch, pIHost))
                .Register(0x18d, "set variable", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireSetVariable(pOTrap, pIHost))
                .Register(0x18e, "check variable", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireCheckVariable(pOTrap, pIHost))
                .Register(NullTrapId, "null", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    UWTrapLog.Detail = "-> nothing, the chain goes on";
                    return true;
                })
                .Register(0x190, "text string", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireText(pOTrap, pIHost));
            lOTable.Seal();
            return lOTable;
        }

        /// <summary>Fires a change-terrain trap at the trigger's square.</summary>
        private static bool fFireChangeTerrain(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            // The tile type is heading × 2 plus quality's low bit. 15 becomes TypeLimit (10),
            // which ChangeTerrain reads as leave the type: heading 7 with an odd quality gives 15,
            // so 10.
            int liType = (pOTrap.Heading << 1) + (pOTrap.Quality & 1);
            if (liType == 15)
            {
                liType = TypeLimit;
            }

            // Owner is the wall and quality without its low bit the floor. z in eighths is the
            // height, and x and y add width and depth, so x 2 and y 0 change three squares in a
            // row.
            bool lbChanged = ChangeTerrain(piTileX, piTileY, pOTrap.Owner, pOTrap.Quality >> 1, pOTrap.ZPos >> 3, liType, pOTrap.XPos, pOTrap.YPos, pIHost);
            UWTrapLog.Detail = string.Format("-> {0}/{1}+{2}/{3}: height {4}, floor {5}, wall {6}, type {7}", piTileX, piTileY,
                pOTrap.XPos, pOTrap.YPos, pOTrap.ZPos >> 3, pOTrap.Quality >> 1, pOTrap.Owner, liType);
            return lbChanged;
        }

        /// <summary>Changes the tile range [piX..piX+piDx, piY..piY+piDy] and moves what stands on a changed floor.</summary>
        /// <param name="piWall">63 and above leaves the wall.</param>
        /// <param name="piFloor">15 and above leaves the floor.</param>
        /// <param name="piType">10 and above leaves the tile type.</param>
        public static bool ChangeTerrain(int piX, int piY, int piWall, int piFloor, int piHeight, int piType,
            int piDx, int piDy, IUWTrapHost pIHost, int piAdjust = 0)
        {
            // Nothing changes and the result is false when the level or its tile data is missing.
            UWLevel lOLevel = pIHost.World.Level;
            if (lOLevel == null || lOLevel.TileData == null)
            {
                return false;
            }

            bool lbLiquid = false;
            bool lbAnything = false;
            UWTerrain lOTerrain = pIHost.World.Data != null ? pIHost.World.Data.Terrain : null;
            // Both ranges are inclusive, so dx and dy of 0 change one square. Squares that GetTile
            // returns null for are skipped, and the result is true when at least one square
            // existed.
            for (int liX = piX; liX <= piX + piDx; liX++)
            {
                for (int liY = piY; liY <= piY + piDy; liY++)
                {
                    UWTile lOTile = lOLevel.GetTile(liX, liY);
                    if (lOTile == null)
                    {
                        continue;
                    }

                    lbAnything = true;
                    // FloorHeight stores the height in its high bits, height << 4, so height 5 is
                    // stored as 80.
                    int liOldHeight0 = lOTile.FloorHeight >> 4;
                    bool lbWasSolid = lOTile.TileType == UWTile.TileTypeEnum.solid;

                    // adjust 1 and 3 derive the height from the tile's own floor, not the parameter
                    if (piAdjust == 1 || piAdjust == 3)
                    {
                        // Adjust 1 raises by one and adjust 3 lowers by one, from each square's
                        // own old height: old 5 gives 6 or 4. Since it is recomputed for each
                        // square, every square in the range moves relative to its own floor.
                        piHeight = liOldHeight0 + 2 - piAdjust;
                    }

                    // Heights outside 0 to 14 leave the floor height alone. Height 15 is written
                    // only with adjust 4, which the oscillator and pit pass, and is stored as 15
                    // << 4 = 240.
                    if (piHeight >= 0 && piHeight <= MaxTerrainHeight)
                    {
                        lOTile.FloorHeight = (ushort)(piHeight << 4);
                    }

                    if (piHeight == FloorLimit && piAdjust == 4)
                    {
                        lOTile.FloorHeight = (ushort)((FloorLimit << 4) | 0);
                    }

                    // Floor slots of 15 or more are left. Below that, the slot plus the tile's
                    // FloorSlotBase must fall inside the level's texture list.
                    if (piFloor < FloorLimit && lOLevel.TextureInfos != null && piFloor + lOTile.FloorSlotBase < lOLevel.TextureInfos.Length)
                    {
                        lOTile.SetFloorTexture(piFloor, lOLevel.TextureInfos);
                        UWTerrain.TerrainType lTerrain = lOTerrain != null ? lOTerrain.GetFloorTerrain(lOTile.TextureFloor) : UWTerrain.TerrainType.Normal;
                        // Water always marks the change as liquid, lava on about half the rolls,
                        // and a tile turned solid further down does too. The flag is never cleared
                        // inside the loops, so once set it holds for every later square of the
                        // range, and fMoveWithFloor only culls objects when it is set.
                        if (lTerrain == UWTerrain.TerrainType.Lava)
                        {
                            lbLiquid = (UWRandom.Next(32768) & 1) != 0;
                        }
                        else if (lTerrain == UWTerrain.TerrainType.Water)
                        {
                            lbLiquid = true;
                        }
                    }

                    // Wall slot 63 and above, or one past the texture list, leaves the wall.
                    if (piWall < WallLimit && lOLevel.TextureInfos != null && piWall < lOLevel.TextureInfos.Length)
                    {
                        lOTile.SetWallTexture(piWall, lOLevel.TextureInfos);
                    }

                    if (piType < TypeLimit)
                    {
                        lOTile.TileType = (UWTile.TileTypeEnum)piType;
                        // Types 6 and above get slope 16 and lower types slope 0; types 10 and
                        // above leave type and slope alone.
                        lOTile.Slope = (byte)(piType >= 6 ? 16 : 0);
                        if (lOTile.TileType == UWTile.TileTypeEnum.solid)
                        {
                            lbLiquid = true;
                        }
                    }

                    if (lbWasSolid && lOTile.TileType != UWTile.TileTypeEnum.solid)
                    {
                        // A square that stops being solid spawns whatever the host holds pending
                        // for it.
                        pIHost.SpawnPendingObjectsInTile(liX, liY);
                    }

                    int liNewHeight = lOTile.FloorHeight >> 4;
                    if (liNewHeight != liOldHeight0)
                    {
                        // Only a changed height moves anything. The host moves creatures, with
                        // heights converted to object z (height << 3), before the player and the
                        // loose objects follow.
                        pIHost.MoveCreaturesWithFloor(liX, liY, liOldHeight0 << 3, liNewHeight << 3);

                        // everyone standing on the tile moves with the floor, the player too
                        fMovePlayerWithFloor(liX, liY, liOldHeight0, liNewHeight, piAdjust, pIHost);

                        // objects on the neighbouring tiles that reach over the changed one move with it as well
                        int liNearX0 = liX == piX && liX > 1 ? liX - 1 : liX;
                        int liNearX1 = liX == piX + piDx && liX < 63 ? liX + 1 : liX;
                        int liNearY0 = liY == piY && liY > 1 ? liY - 1 : liY;
                        int liNearY1 = liY == piY + piDy && liY < 63 ? liY + 1 : liY;
                        for (int liNx = liNearX0; liNx <= liNearX1; liNx++)
                        {
                            for (int liNy = liNearY0; liNy <= liNearY1; liNy++)
                            {
                                fMoveWithFloor(lOLevel.GetTile(liNx, liNy), liX, liY, liOldHeight0, liNewHeight, lbLiquid, pIHost);
                            }
                        }
                    }
                }
            }

            // Geometry is rebuilt once for the whole range, after every square has changed.
            if (lbAnything)
            {
                pIHost.RebuildGeometry();
            }

            return lbAnything;
        }

        /// <summary>Objects on a tile beside the one whose floor changed sink or rise with it.</summary>
        private static void fMoveWithFloor(UWTile pONear, int piChangedX, int piChangedY, int piOld, int piNew, bool pbSolid, IUWTrapHost pIHost)
        {
            if (pONear == null || pONear.ObjectsInTile == null)
            {
                return;
            }

            UWLevel lOLevel = pIHost.World.Level;
            UWCommonObjectProperties lOCommon = pIHost.World.Data != null ? pIHost.World.Data.CommonObjectProperties : null;
            int liNewHeight = piNew << 3;
            int liOldHeight = piOld << 3;
            // Iterating over a copy allows culling to remove objects from the tile during the
            // loop.
            foreach (UWObject lOObject in new List<UWObject>(pONear.ObjectsInTile))
            {
                // Creatures are left to MoveCreaturesWithFloor, and TerrainMoves decides for
                // everything else.
                if (lOObject == null || lOObject is UWNpc || !TerrainMoves(lOObject, pONear.X, pONear.Z, piChangedX, piChangedY, piOld, piNew, lOCommon))
                {
                    continue;
                }

                // Only objects at master-list index 256 or above may be culled below. An object
                // not in the list gets -1 and never is.
                bool lbInPlay = lOLevel.Masterlist.IndexOf(lOObject) >= FirstQuestBit;
                bool lbMove;
                if (piNew > piOld)
                {
                    // an object pushed against the ceiling is crushed
                    UWCommonObjectProperties.Entry lOEntry;
                    // When a floor rises, an object whose new z plus its height exceeds 64 + 63 =
                    // 127 is dealt a 255-point trap blow.
                    if (lOCommon != null && lOCommon.TryGet(lOObject.ID, out lOEntry) && liNewHeight + lOEntry.Height > FirstCreature + 63)
                    {
                        pIHost.World.Damage(UWDamageTarget.ObjectOf(lOObject, null), UWBlow.Trap(255, 0));
                    }

                    // A rising floor lifts anything below the new height. A sinking floor takes
                    // only what sat exactly on the old floor, so an object resting higher stays
                    // where it is.
                    lbMove = lOObject.ZPos < liNewHeight;
                }
                else
                {
                    lbMove = lOObject.ZPos == liOldHeight;
                }

                if (!lbMove)
                {
                    continue;
                }

                int liWas = lOObject.ZPos;
                lOObject.ZPos = (ushort)liNewHeight;
                pIHost.OnObjectHeightChanged(lOObject, liWas);
                // Only after a liquid or solid change, and only for objects in play, the culling
                // test may remove the moved object, with a cap of 10 and the shared random source.
                if (lbInPlay && pbSolid && UWObjectLimitRules.CullingTest(lOObject, 10, lOCommon, lOLevel.Masterlist, () => UWRandom.Next(32768)))
                {
                    pIHost.World.Remove(lOObject);
                }
            }
        }

        /// <summary>Whether an object on a tile near the changed one moves with its floor: never a trap or a class 5 object.</summary>
        public static bool TerrainMoves(UWObject pOObject, int piNearX, int piNearY, int piChangedX, int piChangedY, int piOld, int piNew, UWCommonObjectProperties pOCommon)
        {
            // Traps and triggers (class 6) and class 5 objects never move. With no properties
            // entry the radius is 0.
            int liClass = UWObjectIds.Major(pOObject.ID);
            if (liClass == 6 || liClass == RectMajorClass)
            {
                return false;
            }

            UWCommonObjectProperties.Entry lOEntry;
            int liRadius = pOCommon != null && pOCommon.TryGet(pOObject.ID, out lOEntry) ? lOEntry.Radius : 0;
            return TerrainMovesAt(piNearX, piNearY, piChangedX, piChangedY, piOld, piNew, pOObject.XPos, pOObject.YPos, pOObject.ZPos, liRadius);
        }

        /// <summary>The sinking rule on its own numbers: the floor height boundary and the fine-position reach.</summary>
        public static bool TerrainMovesAt(int piNearX, int piNearY, int piChangedX, int piChangedY, int piOld, int piNew, int piFineX, int piFineY, int piZPos, int piRadius)
        {
            // An object on the changed square itself always moves.
            if (piNearX == piChangedX && piNearY == piChangedY)
            {
                return true;
            }

            // When sinking, z must equal old height × 8. When rising, z must lie in [old × 8, new
            // × 8): old 2 and new 4 take z 16 to 31.
            if (piOld > piNew ? piZPos != piOld << 3 : piZPos < piOld << 3 || piZPos >= piNew << 3)
            {
                return false;
            }

            // Distance in eighths from the changed square's low edge: one square lower in x at
            // fine x 6 gives -8 + 6 = -2, and a radius of 2 reaches 0, so the object counts. Past
            // the high edge the distance is above 7 and must come back to 7 within the radius.
            int liDx = (piNearX - piChangedX << 3) + piFineX;
            int liDy = (piNearY - piChangedY << 3) + piFineY;
            // The same row or column always counts on that axis, so only the axes where the object
            // lies on a neighbouring square need the reach test.
            bool lbInX = liDx < 0 && liDx + piRadius >= 0 || liDx > 7 && liDx - piRadius <= 7 || piNearX == piChangedX;
            bool lbInY = liDy < 0 && liDy + piRadius >= 0 || liDy > 7 && liDy - piRadius <= 7 || piNearY == piChangedY;
            return lbInX && lbInY;
        }

        /// <summary>The player standing on or over a tile whose floor changed moves with it.</summary>
        private static void fMovePlayerWithFloor(int piChangedX, int piChangedY, int piOld, int piNew, int piAdjust, IUWTrapHost pIHost)
        {
            IUWPlayerAvatar lOPlayer = pIHost.World != null ? pIHost.World.Player : null;
            if (lOPlayer == null || !lOPlayer.HasBody)
            {
                return;
            }

            UWSpot lOFeet = lOPlayer.FeetSpot;
            // Only a player whose feet are within one square on each axis is tested; off the map
            // nothing moves.
            if (!lOFeet.IsOnMap || Math.Abs(lOFeet.Tile.X - piChangedX) > 1 || Math.Abs(lOFeet.Tile.Y - piChangedY) > 1)
            {
                return;
            }

            UWCommonObjectProperties lOCommon = pIHost.World.Data != null ? pIHost.World.Data.CommonObjectProperties : null;
            UWCommonObjectProperties.Entry lOEntry;
            // The player's reach comes from the common properties of AdventurerTemplateId, or is 0
            // without them.
            int liRadius = lOCommon != null && lOCommon.TryGet(AdventurerTemplateId, out lOEntry) ? lOEntry.Radius : 0;
            if (!TerrainMovesAt(lOFeet.Tile.X, lOFeet.Tile.Y, piChangedX, piChangedY, piOld, piNew, lOFeet.FineX, lOFeet.FineY, lOFeet.ZPos, liRadius))
            {
                return;
            }

            // FollowFloor gets heights in object z and a flag that is set for the relative adjusts
            // 1 and 3.
            lOPlayer.FollowFloor(piOld << 3, piNew << 3, piAdjust == 1 || piAdjust == 3);
        }

        /// <summary>Fires a create-object trap: rolls, checks for creatures about, copies the linked object to the trigger's square.</summary>
        private static bool fFireCreateObject(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            // The host can force every create-object trap to fire; otherwise a roll from 0 to
            // 32767 against quality can stop it. Every case that creates nothing returns true, so
            // the chain carries on.
            if (!pIHost.AlwaysFireCreateObjectTraps && UWTrapRules.CreateObjectRollFails(UWRandom.Next(32768), pOTrap.Quality))
            {
                UWTrapLog.Detail = "-> the roll: nothing";
                return true;
            }

            // A trap flagged HasQuantity creates nothing.
            if (pOTrap.HasQuantity)
            {
                UWTrapLog.Detail = "-> quantity bit: nothing";
                return true;
            }

            UWLevel lOLevel = pIHost.World.Level;
            UWObject lOObject = UWObjectMechanics.GetLinkedObject(pOTrap, lOLevel.Masterlist);
            UWPlayerFile lOFile = fRecord(pIHost);
            if (lOObject == null)
            {
                return false;
            }

            // a spawned creature near the template stops the copy
            if (UWObjectIds.IsCreature(lOObject.ID)
                && pIHost.World.FindCreatures(UWTileArea.Around(new UWTilePos(lOObject.TileX, lOObject.TileY),
                        pIHost.World.Session.Rules.Respawn.CrowdTilesBack, pIHost.World.Session.Rules.Respawn.CrowdTilesForward, UWCreatureTile.Body),
                    UWCreatureFilter.Spawned, new List<UWCreatureRef>()) > 0)
            {
                UWTrapLog.Detail = "-> a wandering creature is about: nothing";
                return true;
            }

            // Level numbers are counted from 1, so (level - 1) / 8 is the world; in world
            // TombsWorld with the cleared quest bit set, nothing is created.
            if (lOFile != null
                && (lOLevel.LevelNumber - 1) / LevelsPerWorld == TombsWorld
                && UWPlayerRecordUw2.GetQuest(lOFile, TombsClearedQuest) != 0)
            {
                UWTrapLog.Detail = "-> the Tombs are cleared: nothing";
                return true;
            }

            // An NPC template with id 0x7f is a castle slot. A monster id is rolled and written
            // onto the template for as long as Clone needs to copy it, and the template gets 0x7f
            // back straight after.
            bool lbCastle = lOObject.ID == AdventurerTemplateId && lOObject is UWNpc;
            if (lbCastle)
            {
                // Without a record the roll uses castle clock 0 and character level 1.
                int liId = RollCastleMonster(lOLevel.LevelNumber, lOFile != null ? UWPlayerRecordUw2.XClock(lOFile, CastleXClock) : 0,
                    lOFile != null ? UWPlayerRecordUw2.CharacterLevel(lOFile) : 1, pIHost.World.Data != null ? pIHost.World.Data.ObjectClassProperties : null);
                if (liId < 0)
                {
                    UWTrapLog.Detail = "-> no castle monster fits";
                    return false;
                }

                // the roll becomes the copy's subject through the linked template, which is left as it was
                lOObject.ID = (ushort)liId;
                UWCritterRecord lORecord = new UWCritterRecord((UWNpc)lOObject);
                UWObjectClassProperties.Critter lOCritter;
                // InitialiseAsNew gets the critter's vitality (0 without data) and a random number
                // from 0 to 23. The hit points it gives are written into the template's NPC_HP
                // before the clone, so the copy starts with them.
                lORecord.InitialiseAsNew(pIHost.World.Data != null && pIHost.World.Data.ObjectClassProperties.TryGetCritter(liId, out lOCritter) ? lOCritter.Vitality : 0, UWRandom.Next(24));
                lORecord.AttitudeLocked = true;
                ((UWNpc)lOObject).NPC_HP = (byte)lORecord.HitPoints;
            }

            UWObject lONew = UWObject.Clone(lOObject, lOLevel.Masterlist);
            if (lbCastle)
            {
                lOObject.ID = AdventurerTemplateId;
            }

            if (lONew == null)
            {
                return false;
            }

            if (lbCastle && lONew is UWNpc)
            {
                UWNpc lONpc = (UWNpc)lONew;
                new UWCritterRecord(lONpc).Attitude = 0;
                lONpc.NPCAttitude = 0;
                lONpc.NPCSpawned = true;
            }

            // PutAt looks for room around the trigger's square with a spread of 4, and its result
            // becomes the trap's result.
            bool lbPlaced = pIHost.World.PutAt(lONew, new UWTilePos(piTileX, piTileY), 4);
            UWTrapLog.Detail = string.Format("-> 0x{0:X3}{1} {2}", lONew.ID, lbCastle ? " (castle monster)" : string.Empty, lbPlaced ? "placed" : "found no room");
            return lbPlaced;
        }

        /// <summary>Rolls a castle monster for a dungeon level, the castle clock and the character level; -1 when none fits.</summary>
        public static int RollCastleMonster(int piDungeonLevel, int piCastleClock, int piCharacterLevel, UWObjectClassProperties pOProperties)
        {
            // Rows come from the level within its world and the clock: level 12 with clock 3 gives
            // ((11 % 8 + 1) × 3 + 3) / 9 = 15 / 9 = 1. Columns are character level plus clock plus
            // one, capped at 16: level 5 with clock 3 gives 9.
            int liRows = (((piDungeonLevel - 1) % LevelsPerWorld + 1) * 3 + piCastleClock) / 9;
            int liColumns = Math.Min(16, piCharacterLevel + piCastleClock + 1);
            if (liRows < 1)
            {
                liRows = 1;
            }

            // Rows are at least 1. No properties or no columns gives -1.
            if (pOProperties == null || liColumns < 1)
            {
                return -1;
            }

            for (int liTry = 0; liTry < 4096; liTry++)
            {
                // The id is row × 16 + column + 0x40: row 1 and column 2 give 16 + 2 + 64 = 82.
                int liId = ((UWRandom.Next(32768) % liRows) << 4) + UWRandom.Next(32768) % liColumns + FirstCreature;
                UWObjectClassProperties.Critter lOCritter;
                // A candidate is taken only if it has critter data with nonzero power, and then
                // with a chance of 1 in power. After 4096 failed tries the method gives -1.
                if (pOProperties.TryGetCritter(liId, out lOCritter) && lOCritter.Power != 0 && UWRandom.Next(32768) % lOCritter.Power == 0)
                {
                    return liId;
                }
            }

            return -1;
        }

        /// <summary>Sets off a wandering create-object trap from the game itself.</summary>
        public static bool FireWanderingTrap(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost != null && pIHost.World != null ? pIHost.World.Level : null;
            // Only a create-object trap (0x187) with no low flag bits and a quantity from 1 to 255
            // qualifies.
            if (pOTrap == null || lOLevel == null || pOTrap.ID != 0x187 || (pOTrap.Flags & 15) != 0 || pOTrap.Quantity <= 0 || pOTrap.Quantity >= FirstQuestBit)
            {
                return false;
            }

            // A linked NPC template is marked spawned before the trap runs.
            UWNpc lONpc = UWObjectMechanics.GetLinkedObject(pOTrap, lOLevel.Masterlist) as UWNpc;
            if (lONpc != null)
            {
                lONpc.NPCSpawned = true;
            }

            UWObject lOCarrier = SquareCarrier(piTileX, piTileY);
            UWTrapLog.BeginChain(lOCarrier, pIHost, "the game");
            try
            {
                // The trap runs at depth 0 with a SquareCarrier for the square as its trigger and
                // no start object.
                return fSetOffTrap(pOTrap, lOCarrier, null, pIHost, 0);
            }
            finally
            {
                UWTrapLog.EndChain();
            }
        }

        /// <summary>Fires a door trap: moves the door on the square and may swap its lock.</summary>
        private static bool fFireDoor(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            // No door on the square, or no live door for it, does nothing and lets the chain
            // continue.
            UWObject lODoor = UWTrapRules.FindDoorInTile(piTileX, piTileY, pIHost.World.Level);
            IUWDoor lIDoor = lODoor != null ? pIHost.World.Doors.Find(lODoor) : null;
            if (lIDoor == null)
            {
                UWTrapLog.Detail = "-> no door there";
                return true;
            }

            // DoorTrap decides from quality and the door's current direction and motion whether
            // the door toggles; the toggle is credited to the firing's opener.
            UWDoorRules.TrapOutcome lOutcome = UWDoorRules.DoorTrap(pOTrap.Quality, lIDoor.IsHeadingClosed, lIDoor.IsMoving);
            if (lOutcome.Toggle)
            {
                lIDoor.Toggle(pIHost.Firing.Opener);
            }

            // Owner decides, through the session's trap rules, whether the lock is swapped. A trap
            // without HasQuantity passes its linked object as the new lock, otherwise null.
            bool lbSwapped = pIHost.World.Session.Game.Traps.SwapsLock(pOTrap.Owner);
            if (lbSwapped)
            {
                lIDoor.ReplaceLock(!pOTrap.HasQuantity ? UWObjectMechanics.GetLinkedObject(pOTrap, pIHost.World.Level.Masterlist) : null);
            }

            UWTrapLog.Detail = string.Format("-> door {0}/{1}: {2}{3}", piTileX, piTileY, lOutcome.Toggle ? "moves" : "stays", lbSwapped ? ", lock swapped" : string.Empty);
            return true;
        }

        /// <summary>Fires a delete-object trap: removes the linked object, or takes a linked trap out of its chain.</summary>
        private static bool fFireDeleteObject(UWObject pOTrap, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            UWObject lOObject = UWObjectMechanics.GetLinkedObject(pOTrap, lOLevel.Masterlist);
            if (lOObject == null)
            {
                return false;
            }

            UWTrapLog.Detail = string.Format("-> 0x{0:X3} on {1}/{2}", lOObject.ID, pOTrap.Quality, pOTrap.Owner);
            // A linked trap or trigger is taken out of its chain through UWTrapChainRemoval, with
            // quality and owner naming the tile it sits in. Anything else is removed from the
            // world, and that removal's result is returned.
            if (UWObjectIds.Major(lOObject.ID) == 6)
            {
                UWTrapChainRemoval.DeleteTrapObject(lOObject, lOLevel.GetTile(pOTrap.Quality, pOTrap.Owner), lOLevel, UWGameProfiles.Uw2.Traps);
                return true;
            }

            return pIHost.World.Remove(lOObject);
        }

        /// <summary>Whether the inventory check fails: the item missing, not worn when it must be, or fewer than asked for.</summary>
        public static bool InventoryTrips(UWObject pOTrap, IUWTrapHost pIHost)
        {
            // The trap's item id is looked up among carried things, with the slot reported back
            // for the worn test.
            int liId = UWObjectMechanics.GetInventoryTrapItemId(pOTrap);
            int liSlot;
            UWObject lOItem = UWTrapRules.FindCarriedLikeFindObj(pIHost.World.Player.Inventory, liId,
                pIHost.World.Level != null ? pIHost.World.Level.Masterlist : null, out liSlot);
            if (lOItem == null)
            {
                return true;
            }

            UWPlayerFile lOFile = fRecord(pIHost);
            // A nonzero x means the item must be worn; the worn test takes the record's
            // left-handed bit.
            if (pOTrap.XPos != 0 && !ObjWorn(liId, liSlot, lOFile != null && UWPlayerRecordUw2.LeftyBit(lOFile)))
            {
                return true;
            }

            // A z above zero asks for a count: an item with quantity 3 against z 5 trips. An item
            // without a plain count (no HasQuantity, or SpecialLink set) satisfies any count.
            return pOTrap.ZPos > 0 && lOItem.HasQuantity && (lOItem.Quantity & SpecialLink) == 0 && pOTrap.ZPos > lOItem.Quantity;
        }

        /// <summary>Whether an item in an inventory slot counts as worn.</summary>
        public static bool ObjWorn(int piId, int piSlot, bool pbLefty)
        {
            // Slots 0 to 4, 9 and 10 always count as worn.
            if (piSlot >= 0 && piSlot <= 4 || piSlot == 9 || piSlot == 10)
            {
                return true;
            }

            // Slot 7, or slot 8 for a left-handed record, counts only for an id below 64 whose
            // bits 4 to 5 are 2 or 3 and whose low nibble is 11 or more: 0x2B qualifies, 0x1B does
            // not.
            if ((pbLefty ? 1 : 0) + 7 != piSlot)
            {
                return false;
            }

            return piId >> 6 == 0 && (piId & 0x30) >> 4 >= 2 && (piId & 0x0f) >= 11;
        }

        /// <summary>Fires a spell trap at the trigger's square.</summary>
        private static bool fFireSpell(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            // Quality is the spell class and owner its number within the class.
            int liMajor = pOTrap.Quality;
            int liMinor = pOTrap.Owner;
            if (!SpellTrapCasts(liMajor, liMinor))
            {
                UWTrapLog.Detail = string.Format("-> spell {0}/{1}: nothing with a trap as the caster", liMajor, liMinor);
                return true;
            }

            UWTrapLog.Detail = string.Format("-> spell {0}/{1}", liMajor, liMinor);
            return pIHost.FireSpellTrap(pOTrap, piTileX, piTileY, liMajor, liMinor);
        }

        /// <summary>Whether a spell class and number can be cast by a trap.</summary>
        public static bool SpellTrapCasts(int piMajor, int piMinor)
        {
            // Classes 0 to 4, 9, 10 and 7 never cast, class 11 casts only number 9 in its low six
            // bits, and every other class casts. For example 11/73 casts, since 73 & 63 = 9.
            if (piMajor <= 4 || piMajor == 9 || piMajor == 10)
            {
                return false;
            }

            if (piMajor == TargetSpellClass)
            {
                return false;
            }

            return piMajor != 11 || (piMinor & 0x3f) == 9;
        }

        /// <summary>Walks the traps linked to a used object: triggers are used in turn, a bare trap is set off and taken out of the chain.</summary>
        public static void CheckTrap(UWObject pOObject, int piMode, int piTileX, int piTileY, IUWTrapHost pIHost, int piSearchSkill = 0)
        {
            UWLevel lOLevel = pIHost != null && pIHost.World != null ? pIHost.World.Level : null;
            // Nothing happens for a null object, a missing level, an object with HasQuantity or
            // one with zero quantity, since none of these links to a chain.
            if (pOObject == null || lOLevel == null || pOObject.HasQuantity || pOObject.Quantity == 0)
            {
                return;
            }

            // The chain is copied into a list, so changes it makes to contents or links do not
            // affect this walk.
            List<UWObject> lOChain = fChainOf(pOObject, lOLevel.Masterlist);
            int liAt = fNextTrapClass(lOChain, 0);
            bool lbWalkOn = true;
            int liLevel = UWTrapRules.LevelIndexOf(pIHost);
            if ((pOObject.ID & SwitchClassMask) == SwitchClassBase)
            {
                // a switch uses one trigger only; a switch set on skips the first
                lbWalkOn = false;
                // lbWalkOn false makes the loop stop after the first trigger it uses.
                if ((pOObject.ID & SwitchOnBit) != 0 && liAt >= 0)
                {
                    int liSecond = fNextTrapClass(lOChain, liAt + 1);
                    if (liSecond >= 0)
                    {
                        liAt = liSecond;
                    }
                }
            }

            // At most 16 steps. The next index is found before UseTrigger, and the walk stops if
            // the host changed level.
            for (int liStep = 0; liAt >= 0 && liStep < MaxDepth; liStep++)
            {
                UWObject lOLink = lOChain[liAt];
                if (IsTrigger(lOLink.ID))
                {
                    int liNext = fNextTrapClass(lOChain, liAt + 1);
                    UseTrigger(pOObject, lOLink, piMode, pIHost, piSearchSkill);
                    if (UWTrapRules.LevelIndexOf(pIHost) != liLevel || !lbWalkOn)
                    {
                        return;
                    }

                    liAt = liNext;
                }
                else
                {
                    // A bare trap is set off only in UseMode, with no low flag bits and not as a
                    // door trap, and then leaves the chain, so it fires only once. In every case
                    // the walk ends at the first bare trap.
                    if ((lOLink.Flags & 15) == 0 && piMode == UseMode && lOLink.ID != 0x188)
                    {
                        fSetOffTrap(lOLink, SquareCarrier(piTileX, piTileY), pOObject, pIHost, 0);
                        UWTrapChainRemoval.RemoveTrapFromChain(pOObject, lOLink, lOLevel);
                    }

                    return;
                }
            }
        }

        /// <summary>A stand-in trigger whose quality and owner name a square.</summary>
        public static UWObject SquareCarrier(int piTileX, int piTileY)
        {
            // Quality and owner carry the tile x and y. The object is created fresh and is not put
            // into any list.
            return new UWObject(0x1A2) { Quality = (ushort)piTileX, Owner = (ushort)piTileY };
        }

        private static List<UWObject> fChainOf(UWObject pOObject, List<UWObject> pORecords)
        {
            // Contents, when present, is used as it is; otherwise the chain is walked through the
            // master list.
            return pOObject.Contents == null
                ? new List<UWObject>(UWObjectChain.Walk(pOObject, pORecords, pORecords.Count, true))
                : new List<UWObject>(pOObject.Contents);
        }

        private static int fNextTrapClass(List<UWObject> pOChain, int piFrom)
        {
            // Gives the index of the next class 6 object from piFrom on, or -1; null entries are
            // passed over.
            for (int liAt = piFrom; liAt < pOChain.Count; liAt++)
            {
                if (pOChain[liAt] != null && UWObjectIds.Major(pOChain[liAt].ID) == 6)
                {
                    return liAt;
                }
            }

            return -1;
        }

        /// <summary>The search for a trap on a thing: null when it has none.</summary>
        public static UWSkillCheck.ResultEnum? DetectTrap(UWObject pOThing, IList<UWObject> pORecords, int piSkill, int piDungeonLevel)
        {
            UWObject lOTrigger;
            UWObject lOTrap;
            if (!UWObjectSpellRulesUw2.TryFindTrap(pOThing, pORecords, out lOTrigger, out lOTrap))
            {
                return null;
            }

            // The trap found only proves that there is one. The roll's target depends on the
            // dungeon level alone.
            return UWSkillCheck.Check(piSkill, UWObjectSpellRulesUw2.DetectTarget(piDungeonLevel));
        }

        /// <summary>The attempt to disarm a thing's trap: null when it has none; a critical failure sets it off.</summary>
        public static UWSkillCheck.ResultEnum? RemoveTrap(UWObject pOThing, int piSkill, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            DataImport lOData = pIHost.World.Data;
            UWObject lOTrigger;
            UWObject lOTrap;
            if (lOLevel == null || !UWObjectSpellRulesUw2.TryFindTrap(pOThing, lOLevel.Masterlist, out lOTrigger, out lOTrap))
            {
                return null;
            }

            // The disarm target depends on the level number. Success removes trigger and trap as a
            // spent one-shot and reports it with general string 361.
            UWSkillCheck.ResultEnum lResult = UWSkillCheck.Check(piSkill, UWObjectSpellRulesUw2.DisarmTarget(lOLevel.LevelNumber));
            IUWPresentation lOPresentation = pIHost.World.Presentation;
            string lsTrapName = UWObjectSpellRulesUw2.TrapName(lOData, lOTrap);
            if (UWSkillCheck.IsSuccess(lResult))
            {
                lOPresentation.AddMessage("The " + lsTrapName + " on the " + UWText.ObjectName(lOData, pOThing.ID, false, false, "", UWGrammarCase.Nominative)
                    + UWText.General(lOData, 361, ""));
                if (lOTrap != null)
                {
                    UWTrapChainRemoval.AfterOneShotTrigger(lOTrigger, lOTrap, lOLevel, UWGameProfiles.Uw2.Traps);
                }

                return lResult;
            }

            // A critical failure names the trap with strings 359 and 97 and sets the trigger off
            // in ChainMode with the thing as start. Any other failure shows string 360 and leaves
            // the trap in place.
            if (lResult == UWSkillCheck.ResultEnum.CriticalFailure)
            {
                lOPresentation.AddMessage(UWText.General(lOData, 359, "") + lsTrapName + UWText.General(lOData, VendFullStopString, "."));
                UseTrigger(pOThing, lOTrigger, ChainMode, pIHost);
                return lResult;
            }

            lOPresentation.AddGeneralMessage(360);
            return lResult;
        }

        /// <summary>The special effect trap: flash, sound, or a shake of the screen.</summary>
        private static bool fFireSpecialEffect(UWObject pOTrap, IUWTrapHost pIHost)
        {
            int liType = pOTrap.Quality;
            int liParameter = pOTrap.Owner;
            IUWPresentation lOPresentation = pIHost.World.Presentation;
            // Quality picks the effect and owner its parameter. Types 5 to 8 flash in colour owner
            // + 64 × (8 - type), so type 6 with owner 3 gives 131. Type 2 plays sound (owner +
            // 100) & 255, type 4 shakes by owner × 2 cut to a byte, and every other type does
            // nothing but returns true.
            switch (liType)
            {
                case 5:
                case 6:
                case 7:
                case 8:
                    lOPresentation.FlashWindow(liParameter + FirstCreature * (8 - liType), FlashSeconds);
                    UWTrapLog.Detail = string.Format("-> flash in colour {0}", liParameter + FirstCreature * (8 - liType));
                    return true;
                case 2:
                    lOPresentation.PlaySoundAtPlayer((liParameter + SoundBase) & 0xff, 0f);
                    UWTrapLog.Detail = string.Format("-> sound 0x{0:X}", (liParameter + SoundBase) & 0xff);
                    return true;
                case 4:
                    lOPresentation.ShakeScreen((liParameter << 1) & 0xff);
                    UWTrapLog.Detail = string.Format("-> shake {0}", (liParameter << 1) & 0xff);
                    return true;
                default:
                    UWTrapLog.Detail = string.Format("-> type {0}: nothing", liType);
                    return true;
            }
        }

        /// <summary>The skill check trap: an attribute, a fixed number or a skill against three times owner; a pass takes the else branch.</summary>
        private static bool fSkillPasses(UWObject pOTrap, IUWTrapHost pIHost)
        {
            UWPlayerVitals lOVitals = pIHost.World.Player.Vitals;
            int liSkill = pOTrap.Quality;
            // Quality 0, 1 and 2 read strength, dexterity and intelligence, 3 a fixed 15, and 4 or
            // more skill number quality - 4. With no vitals the value is 0.
            int liValue = lOVitals != null
                ? liSkill == 3 ? 15 : liSkill == 2 ? lOVitals.Intelligence : liSkill == 1 ? lOVitals.Dexterity : liSkill == 0 ? lOVitals.Strength : lOVitals.GetSkillByNumber(liSkill - 4)
                : 0;
            // The target is owner × 3, so owner 5 gives 15.
            int liTarget = pOTrap.Owner * 3;
            // Heading 1 rolls UWSkillCheck against the target and counts Failure or anything
            // ordered below it as failing. Any other heading compares directly, so 14 against 15
            // fails and 15 passes.
            bool lbFailed = pOTrap.Heading == 1 ? UWSkillCheck.Check(liValue, liTarget) <= UWSkillCheck.ResultEnum.Failure : liValue < liTarget;
            UWTrapLog.Detail = string.Format("-> {0} {1} against {2}{3}: {4}", liSkill < 3 ? "attribute" : liSkill == 3 ? "fixed" : "skill",
                liValue, liTarget, pOTrap.Heading == 1 ? " (rolled)" : string.Empty, lbFailed ? "failed, on" : "passed, else branch");
            return !lbFailed;
        }

        /// <summary>The proximity test: the setter's tile against the trap's window; a setter that is not the player measures its own position.</summary>
        private static bool fWithinProximity(UWObject pOTrap, UWObject pOTrigger, IUWTrapHost pIHost)
        {
            (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
            // A creature or thing setter is measured at its own spot, and the player at her feet.
            UWSpot lOSpot = pIHost.Firing.ByCreature || pIHost.Firing.ByThing ? pIHost.Firing.SetterSpot : pIHost.World.Player.FeetSpot;
            bool lbInside = ProximityHolds(pOTrap, liX, liY, lOSpot);
            UWTrapLog.Detail = string.Format("-> {0} {1}/{2} z {3}: {4}", pIHost.Firing.ByCreature ? "creature" : pIHost.Firing.ByThing ? "thing" : "player",
                lOSpot.Tile.X, lOSpot.Tile.Y, lOSpot.ZPos, lbInside ? "inside, on" : "outside, else branch");
            return lbInside;
        }

        /// <summary>Whether a spot lies in the proximity trap's window.</summary>
        public static bool ProximityHolds(UWObject pOTrap, int piX, int piY, UWSpot pOSpot)
        {
            // A spot off the map is never inside the window.
            if (!pOSpot.IsOnMap)
            {
                return false;
            }

            int liX = pOSpot.Tile.X;
            int liY = pOSpot.Tile.Y;
            int liZ = pOSpot.ZPos;
            // The window runs from the named square up to quality squares in x and owner squares
            // in y, inclusive: from 10/10 with quality 2 and owner 1 it covers 10 to 12 by 10 to
            // 11. x zero caps z at the trap's z, y zero needs z above it, so both zero never holds
            // and both nonzero drop the height test.
            return liX >= piX && liY >= piY && liX - piX <= pOTrap.Quality && liY - piY <= pOTrap.Owner
                && (pOTrap.XPos != 0 || liZ <= pOTrap.ZPos) && (pOTrap.YPos != 0 || liZ > pOTrap.ZPos);
        }

        /// <summary>The experience trap's amount: quality and three owner bits less 256, times two to the owner's high bits.</summary>
        public static int ExperienceOf(UWObject pOTrap)
        {
            // Quality 40 with owner 0x0B gives (320 + 3 - 256) × 2 = 134. Quality below 32 gives a
            // negative amount, so the trap can also take experience away.
            return ((pOTrap.Quality << 3) + (pOTrap.Owner & 7) - 256) * (1 << (pOTrap.Owner >> 3));
        }

        private static bool fFireExperience(UWObject pOTrap, IUWTrapHost pIHost)
        {
            UWPlayerVitals lOVitals = pIHost.World.Player.Vitals;
            if (lOVitals == null)
            {
                return false;
            }

            // The change is applied with the current level number.
            lOVitals.ChangeExperience(ExperienceOf(pOTrap), pIHost.World.Level.LevelNumber);
            UWTrapLog.Detail = string.Format("-> experience {0}", ExperienceOf(pOTrap));
            return true;
        }

        /// <summary>The jump trap on the player.</summary>
        private static bool fFireJump(UWObject pOTrap, IUWTrapHost pIHost)
        {
            // Only the player jumps. A creature or thing setter makes the trap return false, while
            // a jump that fails for lack of speed still returns true.
            if (pIHost.Firing.ByCreature || pIHost.Firing.ByThing)
            {
                UWTrapLog.Detail = "-> not the player: not built";
                return false;
            }

            bool lbJumped = pIHost.World.Player.Jump(pOTrap.Quality, pOTrap.Owner != 0, pOTrap.Heading);
            UWTrapLog.Detail = string.Format("-> {0} {1}{2} from speed {3}", lbJumped ? "jump" : "too slow, no jump",
                pOTrap.Quality, pOTrap.Owner != 0 ? ", stopping" : string.Empty, pOTrap.Heading * 47);
            return true;
        }

        /// <summary>The change trap's four fields: wall, floor, tile type and height.</summary>
        public static int[] ChangeFields(UWObject pOTrap)
        {
            // The fields come in the order wall, floor, type, height. The floor is heading plus z
            // bit 4 moved to bit 3, and the height is z's low four bits: heading 5 with z 0x13
            // gives floor 13 and height 3.
            return new[] { pOTrap.Quality, pOTrap.Heading + ((pOTrap.ZPos & 0x10) >> 1), (int)pOTrap.Owner, pOTrap.ZPos & 0x0f };
        }

        /// <summary>Fires a change-from trap: every square in its rectangle that matches it changes into the linked template.</summary>
        private static bool fFireChangeFrom(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            UWObject lOTemplate = UWObjectMechanics.GetLinkedObject(pOTrap, lOLevel.Masterlist);
            if (lOTemplate == null || lOLevel.TileData == null)
            {
                return false;
            }

            // The trap says what to match and the linked template what to write, both read with
            // ChangeFields.
            int[] liWant = ChangeFields(pOTrap);
            int[] liInto = ChangeFields(lOTemplate);
            int liX = piX;
            int liY = piY;
            int liWidth = pOTrap.XPos;
            int liDepth = pOTrap.YPos;
            if (liWidth == 0)
            {
                // a width of zero means the whole level
                liX = 1;
                liY = 1;
                liWidth = 62;
                liDepth = 62;
            }
            else if (liDepth == 0)
            {
                // A width with a zero depth makes the range square.
                liDepth = liWidth;
            }

            int liChanged = 0;
            // Unlike ChangeTerrain the bounds here are exclusive: a width of 3 covers three
            // squares.
            for (int liAtX = liX; liAtX < liX + liWidth; liAtX++)
            {
                for (int liAtY = liY; liAtY < liY + liDepth; liAtY++)
                {
                    UWTile lOTile = lOLevel.GetTile(liAtX, liAtY);
                    if (lOTile == null)
                    {
                        continue;
                    }

                    int[] liHere = { WallSlot(lOTile), FloorSlot(lOTile), (int)lOTile.TileType, lOTile.FloorHeight >> 4 };
                    bool lbMatches = true;
                    for (int liField = 0; liField < 4; liField++)
                    {
                        // A template field at its limit (63, 15, 10, 15) leaves that field
                        // untouched and unchecked. Otherwise the square must equal the trap's
                        // field, or the trap's field is at its limit and matches anything; the
                        // template's value is then written into liHere.
                        if (liInto[liField] >= miFieldLimits[liField])
                        {
                            continue;
                        }

                        lbMatches &= liWant[liField] == liHere[liField] || liWant[liField] == miFieldLimits[liField];
                        liHere[liField] = liInto[liField];
                    }

                    // Untouched fields carry the square's current values back into ChangeTerrain.
                    // Each matched square changes on its own, and the count only feeds the log,
                    // since the trap always returns true.
                    if (lbMatches && ChangeTerrain(liAtX, liAtY, liHere[0], liHere[1], liHere[3], liHere[2], 0, 0, pIHost))
                    {
                        liChanged++;
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} squares changed", liChanged);
            return true;
        }

        /// <summary>The wall slot in the raw tile word.</summary>
        public static int WallSlot(UWTile pOTile)
        {
            // Bits 16..21 of the raw word; the word is a uint, so the shift does not carry the sign.
            return (int)(pOTile.RawTileData >> 16) & 0x3f;
        }

        public static int FloorSlot(UWTile pOTile)
        {
            // The floor slot is bits 10 to 13 of the raw word, read the same way WallSlot reads
            // the wall.
            return (int)(pOTile.RawTileData >> 10) & 0x0f;
        }

        /// <summary>The oscillator trap: raises or lowers height, floor or wall one step, within its bounds.</summary>
        private static bool fFireOscillator(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            UWTile lOTile = lOLevel.GetTile(piX, piY);
            if (lOTile == null)
            {
                return false;
            }

            // x bits 1 to 2 choose the field (0 height, 1 floor, 2 wall) and bit 0 the direction:
            // x 3 steps the floor up and x 4 steps the wall down.
            int liMode = (pOTrap.XPos & 6) >> 1;
            int liDirection = (pOTrap.XPos & 1) != 0 ? 1 : -1;
            // Fields left at 15, 63 or above mean leave alone in ChangeTerrain, so only the chosen
            // field changes.
            int liFloor = 15;
            int liWall = 63;
            int liHeight = 63;
            int liType = 15;
            int liLimit = 63;
            int liCurrent = 0;
            switch (liMode)
            {
                case 0:
                    // The height limit is 15, or 63 when owner is 16. A solid square stepping down
                    // opens as type 1 at the top height, written with adjust 4. An open square
                    // stepping up to 16 becomes type 0 with its height left alone.
                    liLimit = 15;
                    liCurrent = liHeight = (lOTile.FloorHeight >> 4) + liDirection;
                    if (lOTile.TileType == UWTile.TileTypeEnum.solid && liDirection < 0)
                    {
                        liType = 1;
                        liHeight = 15;
                    }
                    else if (lOTile.TileType == UWTile.TileTypeEnum.open && liHeight == 16)
                    {
                        liType = 0;
                    }

                    if (pOTrap.Owner == 16)
                    {
                        liLimit = 63;
                    }

                    break;
                case 1:
                    liCurrent = liFloor = FloorSlot(lOTile) + liDirection;
                    break;
                case 2:
                    liCurrent = liWall = WallSlot(lOTile) + liDirection;
                    break;
            }

            // The stepped value must lie within [quality, owner]. Outside it nothing is written,
            // but the bound checks below still run.
            bool lbInRange = pOTrap.Quality <= liCurrent && !(pOTrap.Owner < liCurrent);
            if (lbInRange)
            {
                ChangeTerrain(piX, piY, liWall, liFloor, liHeight, liType, 0, 0, pIHost, 4);
            }

            if (liDirection == 1)
            {
                // Reaching owner turns the direction down and reaching quality turns it back up;
                // each turn also needs the opposite bound below the field's limit.
                if (pOTrap.Owner == liCurrent && pOTrap.Quality < liLimit)
                {
                    // at the high bound the direction bit clears
                    pOTrap.XPos = (ushort)(pOTrap.XPos & 6);
                }
            }
            else if (pOTrap.Quality == liCurrent && pOTrap.Owner < liLimit)
            {
                // at the low bound the direction bit sets again, and the sunken moongate is checked
                pOTrap.XPos = (ushort)((pOTrap.XPos & 6) + 1);
                if (lOLevel.LevelNumber == SunkenMoongateLevel)
                {
                    fCheckSunkenMoongate(pIHost);
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} {1} to {2}{3}", liMode == 1 ? "floor" : liMode == 0 ? "height" : "wall",
                liDirection > 0 ? "up" : "down", liCurrent, lbInRange ? string.Empty : " (beyond its range, stays)");
            return true;
        }

        /// <summary>The sunken moongate's check: unless the square at 24,2 is at height zero, two areas are reshaped.</summary>
        private static void fCheckSunkenMoongate(IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(24, 2);
            if (lOTile == null || (lOTile.FloorHeight >> 4) == 0)
            {
                return;
            }

            // Argument order is wall, floor, height, type, then extra width and depth. The first
            // call sets wall 23, floor 4, height 0 and type 1 over x 24 to 30 and y 2 to 7, the
            // second a single square 2/21 to height 4.
            ChangeTerrain(24, 2, 23, 4, 0, 1, 6, 5, pIHost);
            ChangeTerrain(2, 21, 20, 4, 4, 1, 0, 0, pIHost);
        }

        /// <summary>The pit trap: a floor at height zero rises to the trap's height, any other sinks to zero.</summary>
        private static bool fFirePit(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            if (lOTile == null)
            {
                return false;
            }

            int liHeight;
            int liFloor;
            // A square at height 0 rises to x plus y's low three bits × 8, so x 2 and y 1 give 10,
            // with its floor from owner. Any other square drops to 0 with its floor from quality.
            if ((lOTile.FloorHeight >> 4) == 0)
            {
                liHeight = pOTrap.XPos + ((pOTrap.YPos & 7) << 3);
                liFloor = (int)pOTrap.Owner;
            }
            else
            {
                liHeight = 0;
                liFloor = pOTrap.Quality;
            }

            // Above 15 the type becomes 0. Otherwise a square that is not open becomes type 1, and
            // an open one keeps its type, since 63 is past TypeLimit.
            int liType = liHeight > FloorLimit ? 0 : lOTile.TileType != UWTile.TileTypeEnum.open ? 1 : 63;
            // Adjust 4 lets height 15 be written as well.
            ChangeTerrain(piX, piY, WallLimit, liFloor, liHeight, liType, 0, 0, pIHost, 4);
            UWTrapLog.Detail = string.Format("-> {0}/{1} to height {2}, floor {3}", piX, piY, liHeight, liFloor);
            return true;
        }

        /// <summary>The bridge trap: places or removes pieces of bridge in a row, from the corner along its own heading.</summary>
        private static bool fFireBridge(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            // The heading is cut to bits 1 to 2 and written back into the trap, so it is 0, 2, 4
            // or 6. Headings 0 and 2 step +1 and 4 and 6 step -1, and bit 1 picks the x axis:
            // heading 2 walks +x, heading 4 walks -y.
            pOTrap.Heading = (ushort)(pOTrap.Heading & 6);
            int liHeading = pOTrap.Heading;
            int liStep = liHeading < 4 ? 1 : -1;
            int liDx = (liHeading & 2) != 0 ? liStep : 0;
            int liDy = (liHeading & 2) != 0 ? 0 : liStep;
            // Owner's high bits pick the action: 1 places, 2 removes, and anything else only walks
            // quality squares.
            int liAction = pOTrap.Owner >> 4;
            int liCount = 0;
            int liAtX = piX;
            int liAtY = piY;
            int liWidth = pOTrap.Quality;
            while (liWidth > 0)
            {
                if (liAction == 1)
                {
                    UWObject lOFound = fPlaceBridge(liAtX, liAtY, pOTrap.ZPos, liHeading, pIHost);
                    if (lOFound != null)
                    {
                        // Placed or reused pieces take owner's low four bits as their flags.
                        lOFound.Flags = (ushort)(pOTrap.Owner & 0x0f);
                        liCount++;
                    }
                }
                else if (liAction == 2)
                {
                    UWObject lOFound = fFindBridge(liAtX, liAtY, pOTrap.ZPos, liHeading, pIHost.World.Level);
                    if (lOFound != null && pIHost.World.Remove(lOFound))
                    {
                        liCount++;
                    }
                }

                liWidth--;
                liAtX += liDx;
                liAtY += liDy;
            }

            UWTrapLog.Detail = string.Format("-> {0} bridges {1}", liCount, liAction == 2 ? "removed" : liAction == 1 ? "placed" : "(nothing to do)");
            return true;
        }

        private static UWObject fFindBridge(int piX, int piY, int piZ, int piHeading, UWLevel pOLevel)
        {
            UWTile lOTile = pOLevel.GetTile(piX, piY);
            if (lOTile == null || lOTile.ObjectsInTile == null)
            {
                return null;
            }

            // A piece matches only with the same heading and z, so pieces at other heights on the
            // square are left alone.
            return lOTile.ObjectsInTile.Find(o => o != null && o.ID == BridgeId
                && o.Heading == piHeading && o.ZPos == piZ);
        }

        private static UWObject fPlaceBridge(int piX, int piY, int piZ, int piHeading, IUWTrapHost pIHost)
        {
            // An existing matching piece is reused and counted as placed.
            UWObject lOExisting = fFindBridge(piX, piY, piZ, piHeading, pIHost.World.Level);
            if (lOExisting != null)
            {
                return lOExisting;
            }

            if (pIHost.World.Level.GetTile(piX, piY) == null)
            {
                return null;
            }

            UWObject lOBridge = UWObjectFactory.Create(BridgeId, pIHost.World.Data, -1, 0);
            if (lOBridge == null)
            {
                return null;
            }

            // Fine position 3 or 4 on each axis: x 4 for headings above 2, y 4 for headings 2 and
            // 4, so heading 6 gives 4/3.
            lOBridge.XPos = (ushort)(3 + (piHeading > 2 ? 1 : 0));
            lOBridge.YPos = (ushort)(3 + (piHeading == 2 || piHeading == 4 ? 1 : 0));
            lOBridge.ZPos = piZ;
            lOBridge.Heading = (ushort)piHeading;
            return pIHost.World.Spawn(lOBridge, new UWTilePos(piX, piY)) ? lOBridge : null;
        }

        /// <summary>Whether the opt-in rule has every enter and exit trigger fire at once.</summary>
        private static bool fEveryEnterExitTrigger(IUWTrapHost pIHost)
        {
            UWRules lORules = pIHost.World.Session != null ? pIHost.World.Session.Rules : null;
            // False whenever the session or its rules are missing.
            return lORules != null && lORules.Deviations.EveryEnterExitTrigger;
        }

        /// <summary>The triggers on one tile: enter triggers fire, and a pressure plate whose weight test turns fires and changes state.</summary>
        public static bool CheckPlates(UWTile pOTile, int piZ, int piMode, IUWTrapHost pIHost)
        {
            if (pOTile == null || pOTile.ObjectsInTile == null || pIHost == null || pIHost.World == null)
            {
                return false;
            }

            int liMode = piMode;
            bool lbFound = false;
            bool lbMatched = false;
            UWObject lONextDown = null;
            // The wrapper remembers the tile, which fQbertPlate reads back; only the pressure
            // firing below uses it.
            UWTrapHostAsPlayer lOPlate = new UWTrapHostAsPlayer(pIHost){PlateTile = pOTile};
            // Both enter and exit passes qualify, since ExitMode & 7 equals EnterMode.
            bool lbEveryEnterExit = (piMode & 7) == EnterMode && fEveryEnterExitTrigger(pIHost);

            // Iterates over a copy because triggers it fires may add to or remove from the tile.
            foreach (UWObject lOObject in new List<UWObject>(pOTile.ObjectsInTile))
            {
                if (lOObject == null || !IsTrigger(lOObject.ID))
                {
                    continue;
                }

                int liOwn = ModeOf(lOObject.ID);
                if (liOwn == liMode && (liMode & 7) == EnterMode)
                {
                    UseTrigger(null, lOObject, liMode, pIHost);
                }
                else if (lbEveryEnterExit && liOwn == piMode)
                {
                    UseTrigger(null, lOObject, piMode, pIHost);
                }

                if ((liMode & 7) == EnterMode)
                {
                    // After the first trigger in the list, an enter or exit pass becomes a
                    // pressure or release pass (6 to 7, 14 to 15). Without the opt-in rule, only
                    // the first trigger on the tile can fire as enter or exit.
                    liMode++;
                }

                // A plate of the current pass's mode is found. It fires only at the exact height
                // and when its weight test turns, and the plate state changes only if the chain
                // actually fired.
                if ((liMode & 7) == PressureMode && liOwn == liMode)
                {
                    lbFound = true;
                    if (lOObject.ZPos == piZ && fPlateTurns(lOObject, liMode, pOTile, pIHost))
                    {
                        if (UseTrigger(null, lOObject, liMode, lOPlate))
                        {
                            UpdatePlate(lOObject, pOTile, pIHost);
                        }

                        lbMatched = true;
                    }
                }
                else if ((liMode & 7) == PressureMode && (liOwn & 7) == PressureMode)
                {
                    lONextDown = lOObject;
                }
            }

            // When no plate of the pass's own mode turned, the other plate's state may still
            // change, but without firing and without a height check.
            if (lONextDown != null && !lbMatched)
            {
                lbFound = true;
                if (fPlateTurns(lONextDown, liMode, pOTile, pIHost))
                {
                    UpdatePlate(lONextDown, pOTile, pIHost);
                }
            }

            return lbFound;
        }

        /// <summary>Whether a plate turns over on the weight it holds: a plate with y bit 0 on release, one without on pressure.</summary>
        private static bool fPlateTurns(UWObject pOPlate, int piMode, UWTile pOTile, IUWTrapHost pIHost)
        {
            // y bit 0 records which state a plate is in: set means it reacts to release, clear to
            // pressure.
            bool lbTriggerOnly = (pOPlate.YPos & 0x01) != 0;
            if (!(lbTriggerOnly && piMode == ReleaseMode) && !(!lbTriggerOnly && piMode == PressureMode))
            {
                return false;
            }

            // A plate turns on pressure when the weight exceeds its threshold, or on release when
            // it does not. With weights in tenth stones, a light plate (4) turns under 5; y bit 2
            // raises the threshold to 84.
            return WeightOn(pOTile, pOPlate.ZPos, pIHost) > ((pOPlate.YPos & 0x04) != 0 ? HeavyPlate : LightPlate) == (piMode == PressureMode);
        }

        /// <summary>The plates' next state on the tile, and the floor texture swap when y bit 1 is set.</summary>
        public static void UpdatePlate(UWObject pOPlate, UWTile pOTile, IUWTrapHost pIHost)
        {
            // Every pressure-class trigger on the tile takes the same next state in y bit 0,
            // opposite to this plate's, and keeps bits 1 to 2.
            int liNextDown = (pOPlate.YPos & 0x01) == 0 ? 1 : 0;
            foreach (UWObject lOObject in pOTile.ObjectsInTile)
            {
                if (lOObject != null && IsTrigger(lOObject.ID) && (ModeOf(lOObject.ID) & 7) == PressureMode)
                {
                    lOObject.YPos = (ushort)(liNextDown + (lOObject.YPos & 6));
                }
            }

            if ((pOPlate.YPos & 0x02) == 0)
            {
                return;
            }

            UWLevel lOLevel = pIHost.World.Level;
            // y bit 1 also steps the floor slot, +1 when the plates go down and -1 when they come
            // back, as long as the new slot stays within the texture list.
            int liNextFloor = FloorSlot(pOTile) + (liNextDown != 0 ? 1 : -1);
            if (lOLevel != null && lOLevel.TextureInfos != null && liNextFloor >= 0 && liNextFloor + pOTile.FloorSlotBase < lOLevel.TextureInfos.Length)
            {
                pOTile.SetFloorTexture(liNextFloor, lOLevel.TextureInfos);
                pIHost.RebuildGeometry();
            }
        }

        /// <summary>The weight on a tile at one height: objects with their contents, the creatures standing there and the player.</summary>
        public static int WeightOn(UWTile pOTile, int piZ, IUWTrapHost pIHost)
        {
            IUWWorld lOWorld = pIHost.World;
            UWCommonObjectProperties lOCommon = lOWorld.Data != null ? lOWorld.Data.CommonObjectProperties : null;
            List<UWObject> lOMaster = lOWorld.Level != null ? lOWorld.Level.Masterlist : null;
            int liWeight = 0;
            // Creatures are skipped here because the creature search below counts them by record.
            foreach (UWObject lOObject in pOTile.ObjectsInTile)
            {
                if (lOObject != null && !(lOObject is UWNpc))
                {
                    liWeight += fWeightAt(lOObject, piZ, lOCommon, lOMaster, 0);
                }
            }

            List<UWCreatureRef> lOCreatures = new List<UWCreatureRef>();
            // Creatures come from a zero-extent area around this tile and count by their object
            // id's mass, only when their record z equals the height.
            lOWorld.FindCreatures(UWTileArea.Around(new UWTilePos(pOTile.X, pOTile.Z), 0, 0, UWCreatureTile.Record), UWCreatureFilter.Living, lOCreatures);
            foreach (UWCreatureRef lORef in lOCreatures)
            {
                if (lORef.Record != null && lORef.Record.ZPos == piZ)
                {
                    liWeight += fMass(lORef.ObjectId, lOCommon);
                }
            }

            UWSpot lOFeet = lOWorld.Player.FeetSpot;
            if (lOFeet.IsOnMap && lOFeet.Tile.X == pOTile.X && lOFeet.Tile.Y == pOTile.Z && lOFeet.ZPos == piZ)
            {
                UWPlayerFile lOFile = lOWorld.Session != null ? lOWorld.Session.PlayerFileUw2 : null;
                UWObject lOHeld = lOWorld.Player.Inventory != null ? lOWorld.Player.Inventory.CursorItem : null;
                // the adventurer's own body mass plus her carried load and the item in hand
                liWeight += fMass(AdventurerTemplateId, lOCommon) + (lOFile != null ? UWPlayerRecordUw2.Weight(lOFile) : 0)
                    + (lOHeld != null ? UWInventoryWeight.GetItemTenthStones(lOHeld, lOCommon, lOMaster) : 0);
            }

            return liWeight;
        }

        private static int fMass(int piId, UWCommonObjectProperties pOCommon)
        {
            UWCommonObjectProperties.Entry lOEntry;
            return pOCommon != null && pOCommon.TryGet(piId, out lOEntry) ? lOEntry.MassTenthStones : 0;
        }

        private static int fWeightAt(UWObject pOObject, int piZ, UWCommonObjectProperties pOCommon, List<UWObject> pOMaster, int piDepth)
        {
            // Only objects at exactly this height count, and nesting deeper than 8 adds nothing.
            if (pOObject.ZPos != piZ || piDepth > 8)
            {
                return 0;
            }

            if (pOObject.HasQuantity)
            {
                // A stack with a plain count weighs mass × count, so 3 items of mass 10 weigh 30;
                // with SpecialLink set it weighs as one item.
                return fMass(pOObject.ID, pOCommon) * (((pOObject.Quantity & SpecialLink) != 0) ? 1 : (int)pOObject.Quantity);
            }

            // the object's mass plus whatever is inside it, but not what a trap links to
            int liWeight = fMass(pOObject.ID, pOCommon);
            // Traps are not walked, so what a trap links to adds no weight.
            if (pOMaster != null && pOObject.Quantity > 0 && UWObjectIds.Major(pOObject.ID) != 6)
            {
                foreach (UWObject lOContent in pOObject.Contents ?? UWObjectChain.Walk(pOObject, pOMaster, pOMaster.Count, true))
                {
                    if (lOContent != null)
                    {
                        liWeight += fWeightAt(lOContent, piZ, pOCommon, pOMaster, piDepth + 1);
                    }
                }
            }

            return liWeight;
        }

        /// <summary>A mover's step: exit on the tile it leaves and enter on the one it enters, or release and pressure on the same tile.</summary>
        public static void MoverMoved(UWTile pOFrom, int piFromZ, UWTile pOTo, int piToZ, IUWTrapHost pIHost)
        {
            // Moving between tiles gives an exit on the old tile at its height, then an enter on
            // the new one.
            if (pOFrom != pOTo)
            {
                CheckPlates(pOFrom, piFromZ, ExitMode, pIHost);
                CheckPlates(pOTo, piToZ, EnterMode, pIHost);
            }
            else if (piFromZ != piToZ && CheckPlates(pOTo, piFromZ, ReleaseMode, pIHost))
            {
                CheckPlates(pOTo, piToZ, PressureMode, pIHost);
            }
        }

        /// <summary>The player's step off a tile.</summary>
        public static void PlayerSetUp(UWTile pOFrom, int piFromZ, IUWTrapHost pIHost)
        {
            // A null tile is ignored; no enter pass follows, unlike MoverMoved.
            if (pOFrom != null)
            {
                CheckPlates(pOFrom, piFromZ, ExitMode, pIHost);
            }
        }

        /// <summary>The per-object timer count: each timer's z counts the frames between firings, and it fires near the player or the eye.</summary>
        public static int TickTimers(int piTick, int piFrames, UWTilePos pOPlayer, UWTilePos pOEye, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            if (lOLevel != null && lOLevel.Timers != null)
            {
                foreach (int liLink in new List<int>(lOLevel.Timers))
                {
                    // Timers holds master-list indices, and index 0 and indices out of range are
                    // skipped.
                    UWObject lOTimer = liLink > 0 && liLink < lOLevel.Masterlist.Count ? lOLevel.Masterlist[liLink] : null;
                    if (lOTimer == null)
                    {
                        continue;
                    }

                    // The firings owed are the multiples of z + 1 passed in this step: tick 10, 5
                    // frames and z 3 give 15 / 4 - 10 / 4 = 3 - 2 = 1.
                    int liCount = (piTick + piFrames) / (lOTimer.ZPos + 1) - piTick / (lOTimer.ZPos + 1);
                    // Only timers within eight squares of the player or the eye fire, measured
                    // from the timer's quality and owner. All firings owed run at once, each in
                    // TimerMode; a far timer's firings are lost, not saved up.
                    if (liCount > 0 && (fNear(pOPlayer, lOTimer) || fNear(pOEye, lOTimer)))
                    {
                        while (liCount > 0)
                        {
                            UseTrigger(null, lOTimer, TimerMode, pIHost);
                            liCount--;
                        }
                    }
                }
            }

            // The caller passes the returned tick, wrapped to 0 to 127, back in next time.
            return (piTick + piFrames) & 0x7f;
        }

        private static bool fNear(UWTilePos pOAt, UWObject pOTimer)
        {
            // A position off the map is never near; the timer's quality and owner are read as its
            // square.
            return pOAt.IsOnMap && Math.Abs(pOAt.X - pOTimer.Quality) < 8 && Math.Abs(pOAt.Y - pOTimer.Owner) < 8;
        }

        public static UWDoActionTable CreateDoActionTable()
        {
            // Most handlers read their square from the trigger through fAt or
            // GetTriggerTargetTile. SetOwnerHack and SetOwnerHackB share one handler, and both
            // eight-position hacks go to fEightPositionSwitch.
            UWDoActionTable lOTable = new UWDoActionTable()
                .Register(CrystalBallHack, "crystal ball", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fCrystalBall(pOTrap, liTargetX, liTargetY, pIHost);
                })
                .Register(EightPositionTileHack, "eight-position switch (tile)", (pOTrap, pOTrigger, pOSwitch, pIHost) => fEightPositionSwitch(pOTrap, pOTrigger, pOSwitch, pIHost))
                .Register(EightPositionObjectHack, "eight-position switch (object)", (pOTrap, pOTrigger, pOSwitch, pIHost) => fEightPositionSwitch(pOTrap, pOTrigger, pOSwitch, pIHost))
                .Register(TrespassHack, "trespass", (pOTrap, pOTrigger, pOSwitch, pIHost) => fTrespass(pOTrap, pIHost))
                .Register(VendSelectHack, "vending: choose", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fVend(VendSelectHack, pOTrap, piX, piY, pOSwitch, pIHost)))
                .Register(VendBuyHack, "vending: buy", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fVend(VendBuyHack, pOTrap, piX, piY, pOSwitch, pIHost)))
                .Register(VendShowHack, "vending: show", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fVend(VendShowHack, pOTrap, piX, piY, pOSwitch, pIHost)))
                .Register(SleepHack, "sleep", (pOTrap, pOTrigger, pOSwitch, pIHost) => fSleepHack(pOTrap, pIHost))
                .Register(ArenaRunsHack, "arena: running", (pOTrap, pOTrigger, pOSwitch, pIHost) => fArena(ArenaRunsHack, pIHost))
                .Register(ArenaFireHack, "arena: fire", (pOTrap, pOTrigger, pOSwitch, pIHost) => fArena(ArenaFireHack, pIHost))
                .Register(RaiseObjectsHack, "raise two objects", (pOTrap, pOTrigger, pOSwitch, pIHost) => fToggleObjectHeight(pOTrap, true, pIHost))
                .Register(RaiseObjectHack, "raise an object", (pOTrap, pOTrigger, pOSwitch, pIHost) => fToggleObjectHeight(pOTrap, false, pIHost))
                .Register(SetOwnerHack, "set owner", (pOTrap, pOTrigger, pOSwitch, pIHost) => fSetLinkedField(pOTrap, false, pIHost))
                .Register(SetOwnerHackB, "set owner", (pOTrap, pOTrigger, pOSwitch, pIHost) => fSetLinkedField(pOTrap, false, pIHost))
                .Register(SetQualityHack, "set quality", (pOTrap, pOTrigger, pOSwitch, pIHost) => fSetLinkedField(pOTrap, true, pIHost))
                .Register(InvisibleHack, "show or hide", (pOTrap, pOTrigger, pOSwitch, pIHost) => fSetInvisible(pOTrap, pIHost))
                .Register(GoalByWhoamiHack, "goal by whoami", (pOTrap, pOTrigger, pOSwitch, pIHost) => fGoalByWhoami(pOTrap, pIHost))
                .Register(UnseenHack, "map unseen", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fMakeUnseen(liTargetX, liTargetY, pOTrap.Owner, pIHost);
                })
                .Register(SetterGoalHack, "the setter's goal", (pOTrap, pOTrigger, pOSwitch, pIHost) => fSetterGoal(pOTrap, pIHost))
                .Register(BestWeaponHack, "best weapon", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fBestWeapon(piX, piY, pOTrap.Owner, pIHost)))
                .Register(FrazniumHack, "fraznium field", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFraznium(liTargetX, liTargetY, pOTrap.Owner, pIHost);
                })
                .Register(CycleFloorHack, "texture cycle", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liTargetX, int liTargetY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fCycleFloor(liTargetX, liTargetY, pOTrap.XPos * 2, pOTrap.YPos * 2, pOTrap.Owner, pOTrap.ZPos, pOTrap.Heading != 0, pIHost);
                })
                .Register(ThinIceHack, "thin ice", (pOTrap, pOTrigger, pOSwitch, pIHost) => fThinIce(pOTrap, pIHost))
                .Register(StandingWaveHack, "standing wave", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fStandingWave(pOTrap, piX, piY, pIHost)))
                .Register(SwitchFlipHack, "flip a switch", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fSwitchFlip(piX, piY, pOTrap.Owner, pIHost)))
                .Register(ArrowPillarsHack, "arrow pillars", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fResetArrowPillars(piX, piY, pOTrap.Owner != 0, pIHost)))
                .Register(PillarsHack, "Scintillus pillars", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fTogglePillars(pOTrap, piX, piY, pIHost)))
                .Register(ForceFieldHack, "force field", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fToggleForceFields(piX, piY, pIHost)))
                .Register(RandomSwitchesHack, "random switches", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fPlayWithSwitches(piX, piY, pIHost)))
                .Register(LightSpheresHack, "light spheres", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fRechargeLights(piX, piY, pIHost)))
                .Register(GemRotateHack, "gem facet", (pOTrap, pOTrigger, pOSwitch, pIHost) => fGemRotate(pIHost))
                .Register(GemTripHack, "gem travel", (pOTrap, pOTrigger, pOSwitch, pIHost) => fGemTrip(pIHost))
                .Register(GraffitiHack, "graffiti", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fGraffiti(piX, piY, pOTrap.Owner, pIHost)))
                .Register(BottlesHack, "bottle return", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fRedeemBottles(piX, piY, pIHost)))
                .Register(CurePotionsHack, "spoiled cure potions", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fRuinCurePotions(piX, piY, pIHost)))
                .Register(CourtyardHack, "Britannia goes dry", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                    fAt(pOTrigger, (piX, piY) => fCourtyard(pOTrap, piX, piY, pIHost)))
                .Register(BliySkupHack, "Bliy Skup's chamber", (pOTrap, pOTrigger, pOSwitch, pIHost) => fBliySkup(pIHost))
                .Register(CastleDayHack, "the castle's day", (pOTrap, pOTrigger, pOSwitch, pIHost) => fCastleDay(pIHost))
                .Register(SchedulesHack, "the schedules", (pOTrap, pOTrigger, pOSwitch, pIHost) => fRunSchedules(pIHost))
                .Register(QbertHack, "q*bert floor", (pOTrap, pOTrigger, pOSwitch, pIHost) => fQbert(pOTrap.Owner, pIHost));
            lOTable.Seal();
            return lOTable;
        }

        /// <summary>The eight-position switch: the switch's position sets a tile's height or an object's height.</summary>
        private static bool fEightPositionSwitch(UWObject pOTrap, UWObject pOTrigger, UWObject pOSwitch, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            // Without the switch that started the chain there is no position to read, so the hack
            // fails.
            if (pOSwitch == null || lOLevel == null)
            {
                return false;
            }

            // The switch's low four flag bits are its position: z 16 at position 3 gives 16 + 24 =
            // 40, tile height 5.
            int liHeight = pOTrap.ZPos + ((pOSwitch.Flags & 15) << 3);
            if (pOTrap.Quality == EightPositionTileHack)
            {
                (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                UWTrapLog.Detail = string.Format("-> tile {0}/{1} height {2}", liX, liY, liHeight >> 3);
                // 255 for wall, floor and type leaves all three as they are.
                return liHeight < EightPositionHeightLimit && ChangeTerrain(liX, liY, 255, 255, liHeight >> 3, 255, 0, 0, pIHost);
            }

            // The object form uses the quantity's low ten bits as a master-list index and sets z
            // directly.
            int liLink = pOTrap.Quantity & EightPositionLinkMask;
            UWObject lOObject = liLink > 0 && liLink < lOLevel.Masterlist.Count ? lOLevel.Masterlist[liLink] : null;
            if (lOObject == null)
            {
                return false;
            }

            lOObject.ZPos = liHeight;
            pIHost.World.RedrawObject(lOObject);
            UWTrapLog.Detail = string.Format("-> z {0} for object {1}", liHeight, liLink);
            return true;
        }

        /// <summary>A vending machine's price for an object value.</summary>
        public static int VendPrice(int piValue)
        {
            // Half the value rounded up, plus one, cut to a byte: value 9 gives 5 + 1 = 6, and
            // value 0 gives 1.
            return ((((piValue + 1) >> 1) + 1) & 0xff);
        }

        /// <summary>The vending machine: choose an item, show it, or buy it with the coins on the square.</summary>
        private static bool fVend(int piWhich, UWObject pOTrap, int piX, int piY, UWObject pOSwitch, IUWTrapHost pIHost)
        {
            UWPlayerFile lOFile = fRecord(pIHost);
            // Owner names the machine, and the same number is the record variable that holds its
            // current choice.
            int liMachine = pOTrap.Owner;
            if (lOFile == null)
            {
                return false;
            }

            if (piWhich == VendSelectHack)
            {
                // Choosing stores the switch's low three flag bits, or 0 with no switch.
                int liChoice = pOSwitch != null ? pOSwitch.Flags & 7 : 0;
                UWPlayerRecordUw2.SetNumbered(lOFile, liMachine, liChoice);
                UWTrapLog.Detail = string.Format("-> machine {0} chooses {1}", liMachine, liChoice);
                return true;
            }

            // The choice indexes VendItems by its low three bits. The price comes from the item's
            // common value, which is 0 when missing and gives a price of 1.
            int liItem = VendItems[UWPlayerRecordUw2.GetNumbered(lOFile, liMachine) & 7];
            UWCommonObjectProperties.Entry lOEntry;
            int liPrice = VendPrice(pIHost.World.Data.CommonObjectProperties.TryGet(liItem, out lOEntry) ? lOEntry.Value : 0);
            if (piWhich == VendShowHack)
            {
                string lsName = UWText.ObjectName(pIHost.World.Data, liItem, false, true, "", UWGrammarCase.Nominative);
                if (lsName.Length > 0)
                {
                    lsName = char.ToUpperInvariant(lsName[0]).ToString() + lsName.Substring(1);
                }

                pIHost.World.Presentation.AddMessage(lsName + UWText.Block(pIHost.World.Data, 1, VendSelectionString, " is the current selection ")
                    + "(" + liPrice + " gp)" + UWText.Block(pIHost.World.Data, 1, VendFullStopString, "."));
                UWTrapLog.Detail = string.Format("-> machine {0} shows 0x{1:X} for {2}", liMachine, liItem, liPrice);
                return true;
            }

            // Buying first only counts the coins; when they cover the price a second pass takes
            // them, and then the item is made.
            if (!fVendGold(piX, piY, liPrice, true, pIHost))
            {
                UWTrapLog.Detail = string.Format("-> 0x{0:X} for {1}: not enough coins on {2}/{3}", liItem, liPrice, piX, piY);
                return true;
            }

            fVendGold(piX, piY, liPrice, false, pIHost);
            UWObject lOItem = UWObjectFactory.Create(liItem, pIHost.World.Data, -1, VendQuality);
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            if (lOItem != null && lOTile != null)
            {
                lOItem.XPos = 3;
                lOItem.YPos = 3;
                lOItem.ZPos = VendDropZ;
                lOItem.WasSpawned = true;
                if (!pIHost.World.DropThing(lOItem, piX, piY))
                {
                    // FloorHeight >> 1 is height × 8, the floor in object z.
                    lOItem.ZPos = (ushort)(lOTile.FloorHeight >> 1);
                    pIHost.World.Spawn(lOItem, new UWTilePos(piX, piY));
                }
            }

            UWTrapLog.Detail = string.Format("-> machine {0} sells 0x{1:X} for {2}", liMachine, liItem, liPrice);
            return true;
        }

        /// <summary>Counts, or takes, the coins on a square up to a sum; true when the sum is covered.</summary>
        private static bool fVendGold(int piX, int piY, int piMoney, bool pbCheck, IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            int liLeft = piMoney;
            if (lOTile == null || lOTile.ObjectsInTile == null)
            {
                // With no tile or no objects, only a price of 0 counts as covered.
                return liLeft == 0;
            }

            foreach (UWObject lOCoin in new List<UWObject>(lOTile.ObjectsInTile))
            {
                if (liLeft <= 0)
                {
                    break;
                }

                if (lOCoin == null || lOCoin.ID != CoinId)
                {
                    continue;
                }

                // A coin object without a plain count counts as one coin.
                int liCount = !lOCoin.HasQuantity || (lOCoin.Quantity & SpecialLink) != 0 ? 1 : (int)lOCoin.Quantity;
                // Whole stacks are taken while they fit within what is left, and the stack that
                // covers the rest is only reduced: 7 left against a stack of 10 leaves 3.
                if (liLeft >= liCount)
                {
                    if (!pbCheck)
                    {
                        pIHost.World.Remove(lOCoin);
                    }

                    liLeft -= liCount;
                }
                else
                {
                    if (!pbCheck)
                    {
                        lOCoin.Quantity = (ushort)(liCount - liLeft);
                        pIHost.World.RedrawObject(lOCoin);
                    }

                    liLeft = 0;
                }
            }

            return liLeft == 0;
        }

        private static bool fSleepHack(UWObject pOTrap, IUWTrapHost pIHost)
        {
            UWTrapLog.Detail = string.Format("-> sleep {0}", pOTrap.Owner);
            // Owner is passed to the host unchanged.
            pIHost.SleepByTrap(pOTrap.Owner);
            return true;
        }

        /// <summary>The pit fights: an opponent or the player running from the arena.</summary>
        private static bool fArena(int piHack, IUWTrapHost pIHost)
        {
            // Nothing happens outside a pit fight; the fire hack then only logs.
            if (!UWPlayerRecordUw2.IsInPits(fRecord(pIHost)))
            {
                UWTrapLog.Detail = "-> not in a pit fight: nothing";
                return true;
            }

            if (piHack == ArenaFireHack)
            {
                UWTrapLog.Detail = "-> the arena's fire: not built (the original's rescue reads past the map)";
                return true;
            }

            UWPlayerFile lOFile = fRecord(pIHost);
            UWLevel lOLevel = pIHost.World.Level;
            // A creature setter is looked up by its master-list index, which must be a creature,
            // and is reported to OpponentRuns.
            if (pIHost.Firing.ByCreature)
            {
                int liIndex = pIHost.Firing.SetterIndex;
                UWNpc lONpc = lOLevel != null && liIndex > 0 && liIndex < lOLevel.Masterlist.Count ? lOLevel.Masterlist[liIndex] as UWNpc : null;
                UWArenaRulesUw2.OpponentRuns(lOFile, lONpc, liIndex);
                UWTrapLog.Detail = string.Format("-> opponent {0} runs: pit record {1}", liIndex, UWPlayerRecordUw2.GetQuest(lOFile, 129));
                return true;
            }

            if (pIHost.Firing.ByThing)
            {
                UWTrapLog.Detail = "-> set off by a thing: nothing";
                return true;
            }

            // For the player, PlayerRuns picks a fighter, and the callback starts a conversation
            // with it when there is one.
            int liFighter = UWArenaRulesUw2.PlayerRuns(lOFile, lOLevel, lONpc =>
            {
                if (lONpc != null)
                {
                    pIHost.TalkTo(lONpc);
                }
            });
            UWTrapLog.Detail = string.Format("-> the player runs: fighter {0} talks", liFighter);
            return true;
        }

        private static bool fTrespass(UWObject pOTrap, IUWTrapHost pIHost)
        {
            // Owner names the race to anger near the player, and 0 angers nobody. The 7 and 8 are
            // passed through as they stand.
            int liAngered = pOTrap.Owner != 0 ? pIHost.AngerRaceNearPlayer(pOTrap.Owner, 7, 8) : 0;
            UWTrapLog.Detail = string.Format("-> owner {0}: {1} angered", pOTrap.Owner, liAngered);
            return true;
        }

        /// <summary>Turns the weapon on a square into one fitting the player's best fighting or magic skill.</summary>
        private static bool fBestWeapon(int piX, int piY, int piOwner, IUWTrapHost pIHost)
        {
            UWPlayerVitals lOVitals = pIHost.World.Player.Vitals;
            UWTile lOTile = pIHost.World.Level != null ? pIHost.World.Level.GetTile(piX, piY) : null;
            // The weapon looked for is the object whose id equals owner's low four bits.
            UWObject lOWeapon = lOTile != null && lOTile.ObjectsInTile != null
                ? lOTile.ObjectsInTile.Find(o => o != null && o.ID == (piOwner & 15))
                : null;
            if (lOVitals == null || lOWeapon == null)
            {
                UWTrapLog.Detail = string.Format("-> no weapon {0} on {1}/{2}", piOwner & 15, piX, piY);
                return true;
            }

            UWPlayerData.Skill[] lSkills = { UWPlayerData.Skill.Unarmed, UWPlayerData.Skill.Sword, UWPlayerData.Skill.Axe, UWPlayerData.Skill.Mace, UWPlayerData.Skill.Missile };
            int liBest = -1;
            UWPlayerData.Skill lBest = UWPlayerData.Skill.Unarmed;
            // The highest of five fighting skills wins, the earlier one on ties.
            foreach (UWPlayerData.Skill lSkill in lSkills)
            {
                if (lOVitals.GetSkill(lSkill) > liBest)
                {
                    liBest = lOVitals.GetSkill(lSkill);
                    lBest = lSkill;
                }
            }

            int liMagic = Math.Max(lOVitals.GetSkill(UWPlayerData.Skill.Casting), lOVitals.GetSkill(UWPlayerData.Skill.Mana));
            int liId;
            int liQuality = -1;
            int liCount = 0;
            // Magic (the higher of Casting and Mana) wins ties with fighting. Magic above zero
            // gives ManiStoneId, and with every skill at 0 the shield is chosen, both at quality
            // 63.
            if (liMagic >= liBest)
            {
                liId = liMagic > 0 ? ManiStoneId : WoodenShieldId;
                liQuality = 63;
            }
            else
            {
                switch (lBest)
                {
                    case UWPlayerData.Skill.Unarmed:
                        liId = LeatherGlovesId;
                        liQuality = 63;
                        break;
                    case UWPlayerData.Skill.Missile:
                        liId = SlingStoneId;
                        // Sling stones come as a stack of 30 to 40: 30 plus 0 to 7 plus 0 to 3.
                        liCount = UWRandom.Next(32768) * 8 / 32768 + UWRandom.Next(32768) * 4 / 32768 + 30;
                        break;
                    case UWPlayerData.Skill.Sword:
                        liId = ShortswordId;
                        break;
                    case UWPlayerData.Skill.Axe:
                        liId = HandAxeId;
                        break;
                    default:
                        liId = CudgelId;
                        break;
                }
            }

            // The object's id is rewritten in place, so its place in the tile and its links stay.
            lOWeapon.ID = (ushort)liId;
            if (liQuality != -1)
            {
                lOWeapon.Quality = (ushort)liQuality;
            }

            if (liCount > 0)
            {
                lOWeapon.HasQuantity = true;
                lOWeapon.Quantity = (ushort)liCount;
            }

            pIHost.World.RedrawObject(lOWeapon);
            UWTrapLog.Detail = string.Format("-> best skill {0} ({1}), magic {2}: 0x{3:X3}{4}", lBest, liBest, liMagic, liId, liCount > 0 ? " x" + liCount : string.Empty);
            return true;
        }

        /// <summary>The crystal ball: a vision from the named square, unless the player's Search is 45.</summary>
        private static bool fCrystalBall(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            UWPlayerVitals lOVitals = pIHost.World.Player.Vitals;
            if (lOVitals != null && lOVitals.GetSkill(UWPlayerData.Skill.Search) == RevealSearch)
            {
                UWTrapLog.Detail = "-> Search 45 (Reveal): no vision";
                return true;
            }

            UWTrapLog.Detail = string.Format("-> vision at {0}/{1}, z {2}, facing {3}", piX, piY, pOTrap.ZPos, pOTrap.Heading);
            // The vision uses the trap's own z and heading, read by the camera trap.
            return pIHost.FireCameraTrap(pOTrap, piX, piY);
        }

        /// <summary>Raises one object and, for two, the next object of its five-wide block as well.</summary>
        private static bool fToggleObjectHeight(UWObject pOTrap, bool pbTwo, IUWTrapHost pIHost)
        {
            List<UWObject> lOMaster = pIHost.World.Level.Masterlist;
            int liFirst = pOTrap.Quantity & EightPositionLinkMask;
            for (int liAt = 0; liAt <= (pbTwo ? 1 : 0); liAt++)
            {
                // The first index is the quantity's low ten bits, and the second stays in the same
                // block of five, wrapping: first 14 gives 14, then 10.
                int liIndex = liFirst / 5 * 5 + (liFirst + liAt) % 5;
                UWObject lOObject = liIndex > 0 && liIndex < lOMaster.Count ? lOMaster[liIndex] : null;
                if (lOObject != null)
                {
                    int liHeight = pOTrap.ZPos;
                    // An object at or below z goes to z + owner, any other to z, so repeated
                    // firings toggle between the two heights.
                    if (lOObject.ZPos <= liHeight)
                    {
                        liHeight += (int)pOTrap.Owner;
                    }

                    int liWas = lOObject.ZPos;
                    lOObject.ZPos = liHeight;
                    pIHost.OnObjectHeightChanged(lOObject, liWas);
                }
            }

            UWTrapLog.Detail = string.Format("-> object {0}{1} height", liFirst, pbTwo ? " and its neighbour" : string.Empty);
            return true;
        }

        /// <summary>Writes owner or quality into the trap's linked object.</summary>
        private static bool fSetLinkedField(UWObject pOTrap, bool pbQuality, IUWTrapHost pIHost)
        {
            UWObject lOObject = UWObjectMechanics.GetLinkedObject(pOTrap, pIHost.World.Level.Masterlist);
            if (lOObject == null)
            {
                return false;
            }

            // Owner is the value written in both cases.
            if (pbQuality)
            {
                lOObject.Quality = pOTrap.Owner;
            }
            else
            {
                lOObject.Owner = (ushort)pOTrap.Owner;
            }

            UWTrapLog.Detail = string.Format("-> 0x{0:X3} {1} {2}", lOObject.ID, pbQuality ? "quality" : "owner", pOTrap.Owner);
            return true;
        }

        /// <summary>Shows or hides the linked object.</summary>
        private static bool fSetInvisible(UWObject pOTrap, IUWTrapHost pIHost)
        {
            UWObject lOObject = UWObjectMechanics.GetLinkedObject(pOTrap, pIHost.World.Level.Masterlist);
            if (lOObject == null)
            {
                return false;
            }

            // Owner bit 0 set hides the object and clear shows it.
            pIHost.World.SetObjectHidden(lOObject, (pOTrap.Owner & 1) != 0);
            UWTrapLog.Detail = string.Format("-> 0x{0:X3} {1}", lOObject.ID, (pOTrap.Owner & 1) != 0 ? "hidden" : "shown");
            return true;
        }

        /// <summary>Sets the goal of the first, or every, creature with a given whoami.</summary>
        /// <remarks>The target is 1 when y is set, otherwise the setter's own index.</remarks>
        private static bool fGoalByWhoami(UWObject pOTrap, IUWTrapHost pIHost)
        {
            // Heading above zero adds 128 to z: heading 1 with z 5 gives whoami 133.
            int liWhoami = ((pOTrap.Heading > 0 ? 1 : 0) << 7) + pOTrap.ZPos;
            bool lbAll = pOTrap.XPos > 0;
            int liTarget = pOTrap.YPos > 0 ? 1 : fSetterIndex(pIHost);
            List<UWCreatureRef> lOFound = new List<UWCreatureRef>();
            int liChanged = 0;
            pIHost.World.FindCreatures(UWTileArea.WholeLevel, UWCreatureFilter.Living, lOFound);
            foreach (UWCreatureRef lORef in lOFound)
            {
                UWNpc lONpc = lORef.Object as UWNpc;
                if (lONpc != null && lONpc.NPCwhoami == liWhoami)
                {
                    // Without x set only the first match, in FindCreatures order, is tried,
                    // whether or not SetCreatureGoal succeeds.
                    if (pIHost.World.SetCreatureGoal(lORef.Object, pOTrap.Owner, liTarget, -1))
                    {
                        liChanged++;
                    }

                    if (!lbAll)
                    {
                        break;
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> whoami {0}: goal {1}, target {2} ({3} changed)", liWhoami, pOTrap.Owner, liTarget, liChanged);
            return true;
        }

        private static int fSetterIndex(IUWTrapHost pIHost)
        {
            // 1 for the player, 0 for a thing, and the creature's master-list index for a
            // creature.
            return pIHost.Firing.ByCreature ? pIHost.Firing.SetterIndex : pIHost.Firing.ByThing ? 0 : 1;
        }

        /// <summary>The setter's own goal: only when a creature set it off, and only the named one.</summary>
        private static bool fSetterGoal(UWObject pOTrap, IUWTrapHost pIHost)
        {
            if (!pIHost.Firing.ByCreature)
            {
                UWTrapLog.Detail = "-> not set off by a creature";
                return true;
            }

            // The quantity's low ten bits name the creature, and 1 accepts any creature setter.
            int liTarget = pOTrap.Quantity & EightPositionLinkMask;
            if (liTarget != 1 && liTarget != pIHost.Firing.SetterIndex)
            {
                UWTrapLog.Detail = "-> another creature";
                return true;
            }

            List<UWCreatureRef> lOFound = new List<UWCreatureRef>();
            pIHost.World.FindCreatures(UWTileArea.WholeLevel, UWCreatureFilter.Any, lOFound);
            // Searches all creatures, living or not, for the setter's index and writes owner as
            // its goal.
            foreach (UWCreatureRef lORef in lOFound)
            {
                if (lORef.Index == pIHost.Firing.SetterIndex && lORef.Record != null)
                {
                    lORef.Record.Goal = pOTrap.Owner;
                    UWTrapLog.Detail = string.Format("-> the creature's goal {0}", pOTrap.Owner);
                    return true;
                }
            }

            return true;
        }

        /// <summary>Raises or lowers the force field on a square by whether fraznium gauntlets or circlet are worn.</summary>
        private static bool fFraznium(int piX, int piY, int piOwner, IUWTrapHost pIHost)
        {
            bool lbWorn = false;
            UWInventoryModel lOInventory = pIHost.World.Player.Inventory;
            // Owner 0 checks the worn gear; any other owner counts as not worn.
            if (piOwner == 0 && lOInventory != null)
            {
                UWObject[] lOWorn = lOInventory.GetSavegameEquipment();
                lbWorn = lOWorn.Length > HandsSlot && lOWorn[HandsSlot] != null && lOWorn[HandsSlot].ID == FrazniumGauntletsId
                    || lOWorn.Length > HeadSlot && lOWorn[HeadSlot] != null && lOWorn[HeadSlot].ID == FrazniumCircletId;
            }

            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            UWObject lOField = lOTile != null && lOTile.ObjectsInTile != null
                ? lOTile.ObjectsInTile.Find(o => o != null && o.ID == ForceFieldId)
                : null;
            if (lOField == null)
            {
                return false;
            }

            int liWas = lOField.ZPos;
            // Worn raises the first force field on the square to z 127, otherwise it sits at 0.
            lOField.ZPos = lbWorn ? 127 : 0;
            pIHost.OnObjectHeightChanged(lOField, liWas);
            UWTrapLog.Detail = lbWorn ? "-> fraznium worn: the field rises" : "-> the field stands";
            return true;
        }

        /// <summary>Advances the floor, or floor and wall, textures of a range one slot, wrapping from highest to lowest.</summary>
        private static bool fCycleFloor(int piX, int piY, int piWidth, int piDepth, int piFirst, int piLast, bool pbWalls, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            if (lOLevel.TextureInfos == null)
            {
                return false;
            }

            // Both ranges are inclusive and come doubled from the trap's x and y. Owner and z give
            // the first and last slot, so slots 4 to 6 cycle 4, 5, 6, 4.
            for (int liX = piX; liX <= piX + piWidth; liX++)
            {
                for (int liY = piY; liY <= piY + piDepth; liY++)
                {
                    UWTile lOTile = lOLevel.GetTile(liX, liY);
                    if (lOTile == null)
                    {
                        continue;
                    }

                    int liFloor = FloorSlot(lOTile);
                    if (liFloor >= piFirst && liFloor <= piLast)
                    {
                        lOTile.SetFloorTexture(liFloor + 1 > piLast ? piFirst : liFloor + 1, lOLevel.TextureInfos);
                    }

                    int liWall = WallSlot(lOTile);
                    // Walls cycle only when the trap's heading is nonzero.
                    if (pbWalls && liWall >= piFirst && liWall <= piLast)
                    {
                        lOTile.SetWallTexture(liWall + 1 > piLast ? piFirst : liWall + 1, lOLevel.TextureInfos);
                    }
                }
            }

            pIHost.RebuildGeometry();
            UWTrapLog.Detail = string.Format("-> textures {0}..{1} cycled", piFirst, piLast);
            return true;
        }

        /// <summary>The thin ice: a player on its texture who critically fails an acrobatics check breaks it, lowering the floor.</summary>
        private static bool fThinIce(UWObject pOTrap, IUWTrapHost pIHost)
        {
            UWSpot lOFeet = pIHost.World.Player.FloorSpot;
            UWTile lOTile = lOFeet.IsOnMap ? pIHost.World.Level.GetTile(lOFeet.Tile.X, lOFeet.Tile.Y) : null;
            UWPlayerVitals lOVitals = pIHost.World.Player.Vitals;
            UWPlayerFile lOFile = fRecord(pIHost);
            if (lOTile == null || lOVitals == null)
            {
                return false;
            }

            // Carried weight / 12 becomes the difficulty only above 20, so a light load rolls
            // against 0.
            int liCarried = (lOFile != null ? UWPlayerRecordUw2.Weight(lOFile) : 0) / 12;
            UWSkillCheck.ResultEnum lCheck = UWSkillCheck.Check(lOVitals.GetSkill(UWPlayerData.Skill.Acrobat), liCarried > 20 ? liCarried : 0);
            // Only a critical failure while standing on a floor slot equal to owner breaks the
            // ice.
            if (FloorSlot(lOTile) != pOTrap.Owner || lCheck != UWSkillCheck.ResultEnum.CriticalFailure)
            {
                UWTrapLog.Detail = "-> the ice holds";
                return true;
            }

            int liFloor = Math.Max(0, (lOTile.FloorHeight >> 4) - 1);
            // Height drops by one, not below 0. The new floor slot is y × 8 | x, and 16 leaves the
            // type.
            ChangeTerrain(lOFeet.Tile.X, lOFeet.Tile.Y, WallLimit, (pOTrap.YPos << 3) | pOTrap.XPos, liFloor, 16, 0, 0, pIHost);
            UWTrapLog.Detail = "-> the ice breaks";
            return true;
        }

        /// <summary>Runs an action on the tile a trigger names.</summary>
        private static bool fAt(UWObject pOTrigger, Func<int, int, bool> pFAction)
        {
            (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
            // Keeps the handlers short: each gets the trigger's square without unpacking the tuple
            // itself.
            return pFAction(liX, liY);
        }

        /// <summary>The standing wave: the column of seven south of the square rises and falls over its sixteen-state life.</summary>
        private static bool fStandingWave(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            int[] liShape = { 0, 1, 2, 1, 0, -1, -2, -1 };
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            if (lOTile == null)
            {
                return false;
            }

            int liWallHeight = lOTile.FloorHeight >> 4;
            int liPhase = pOTrap.Owner;
            // The amplitude follows owner's sixteen-step phase: 0, 1, 2, 3, 4, 3, 2, 1 for phases
            // 0 to 7, and 0, -1, -2, -3, -4, -3, -2, -1 for 8 to 15.
            int liAmplitude = liPhase < 8 ? 4 - Math.Abs(4 - liPhase) : Math.Abs(12 - liPhase) - 4;
            for (int liStep = 1; liStep < 8; liStep++)
            {
                // Square y - step gets the named square's height plus amplitude × shape / 2,
                // rounded toward zero: amplitude 3 at step 2 gives +3.
                ChangeTerrain(piX, piY - liStep, WallLimit, 15, liWallHeight + liAmplitude * liShape[liStep] / 2, 15, 0, 0, pIHost);
            }

            // The phase advances modulo 16 and is stored back in the trap.
            pOTrap.Owner = (ushort)((liPhase + 1) & 0x0f);
            UWTrapLog.Detail = string.Format("-> wave phase {0}", liPhase);
            return true;
        }

        /// <summary>Whether an object is a two-state switch, by its id's class.</summary>
        private static bool fIsSwitch(UWObject pOObject)
        {
            return pOObject != null && (pOObject.ID & SwitchClassMask) == SwitchClassBase;
        }

        /// <summary>Flips one switch: state 3 toggles whatever it is, 1 and 2 only an on switch, above 3 only an off one.</summary>
        public static bool FlipSwitch(UWObject pOSwitch, int piState, IUWTrapHost pIHost)
        {
            // State 0 and anything that is not a switch never flip.
            if (piState == 0 || !fIsSwitch(pOSwitch))
            {
                return false;
            }

            bool lbOn = (pOSwitch.ID & SwitchOnBit) != 0;
            // State 3 always flips. State 1 or 2 flips only a switch that is off, and a state
            // above 3 only one that is on.
            if (piState != 3 && lbOn != piState > 2)
            {
                return false;
            }

            // visual first, identity second: when the visual toggle leaves the id alone, the on bit flips here
            int liOldId = pOSwitch.ID;
            pIHost.ToggleSwitchVisual(pOSwitch);
            if (pOSwitch.ID == liOldId)
            {
                pOSwitch.ID = (ushort)(pOSwitch.ID ^ SwitchOnBit);
            }

            // The click plays at the player whatever the switch's distance.
            pIHost.World.Presentation.PlaySoundAtPlayer(SwitchClickSound, 0f);
            return true;
        }

        /// <summary>Flips the switch on a square and uses it as a thing would.</summary>
        private static bool fSwitchFlip(int piX, int piY, int piState, IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            UWObject lOSwitch = lOTile != null && lOTile.ObjectsInTile != null ? lOTile.ObjectsInTile.Find(fIsSwitch) : null;
            if (lOSwitch == null || !FlipSwitch(lOSwitch, piState, pIHost))
            {
                UWTrapLog.Detail = "-> no switch flipped";
                return true;
            }

            // The flipped switch then walks its own chain in UseMode through a host wrapper with
            // its own firing record.
            CheckTrap(lOSwitch, UseMode, piX, piY, new UWTrapHostAsPlayer(pIHost, new UWTrapFiring(false, true)));
            UWTrapLog.Detail = string.Format("-> switch {0}/{1} flipped", piX, piY);
            return true;
        }

        /// <summary>Flips the switches of a five-by-two area at random.</summary>
        private static bool fPlayWithSwitches(int piX, int piY, IUWTrapHost pIHost)
        {
            int liFlipped = 0;
            // Covers five squares in x by two in y from the named square; each switch flips in
            // state 3 on a coin toss.
            for (int liDx = 0; liDx < 5; liDx++)
            {
                for (int liDy = 0; liDy < 2; liDy++)
                {
                    UWTile lOTile = pIHost.World.Level.GetTile(piX + liDx, piY + liDy);
                    if (lOTile == null || lOTile.ObjectsInTile == null)
                    {
                        continue;
                    }

                    foreach (UWObject lOObject in new List<UWObject>(lOTile.ObjectsInTile))
                    {
                        if (fIsSwitch(lOObject) && UWRandom.Next(2) != 0 && FlipSwitch(lOObject, 3, pIHost))
                        {
                            liFlipped++;
                        }
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} switches flipped", liFlipped);
            return true;
        }

        /// <summary>The arrow pillars: every pillar whose square is not at its own height is reset to it.</summary>
        private static bool fResetArrowPillars(int piX, int piY, bool pbFloors, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            int liReset = 0;
            // Scans from the named square up to 62 on each axis. A missing square ends its column,
            // a solid square ends it too, and a solid square in the first row ends the whole scan.
            for (int liX = piX; liX < WallLimit; liX++)
            {
                for (int liY = piY; liY < WallLimit; liY++)
                {
                    UWTile lOTile = lOLevel.GetTile(liX, liY);
                    if (lOTile == null)
                    {
                        break;
                    }

                    if (lOTile.TileType == UWTile.TileTypeEnum.solid)
                    {
                        if (liY == piY)
                        {
                            liX = WallLimit;
                        }

                        break;
                    }

                    // Pillars are ids 420 and 436. One whose z / 8 already equals the square's
                    // height is left.
                    UWObject lOPillar = lOTile.ObjectsInTile != null ? lOTile.ObjectsInTile.Find(o => o != null && (o.ID == 420 || o.ID == 436)) : null;
                    if (lOPillar == null || (lOTile.FloorHeight >> 4) == (lOPillar.ZPos >> 3))
                    {
                        continue;
                    }

                    int liDx = lOPillar.Quality - liX;
                    int liDy = lOPillar.Owner - liY;
                    // With owner nonzero, the floor slot says where the pillar's own square lies:
                    // bit 0 when in the same row (dy 0) and bit 1 when at lower x or y. Otherwise
                    // 15 leaves the floor.
                    int liFloors = pbFloors ? ((liDy == 0 ? 1 : 0) | ((liDx < 0 || liDy < 0) ? 2 : 0)) : 15;
                    ChangeTerrain(liX, liY, WallLimit, liFloors, lOPillar.ZPos >> 3, 16, 0, 0, pIHost);
                    liReset++;
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} pillars reset", liReset);
            return true;
        }

        /// <summary>Scintillus's pillars: the squares the trap's bits name toggle between a low height and a high one.</summary>
        private static bool fTogglePillars(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            // Low is (owner bits 0 to 1 + 1) × 2, and high adds 2 plus owner bits 2 to 4 × 2:
            // owner 5 gives low 4 and high 8.
            int liLow = ((pOTrap.Owner & 3) + 1) * 2;
            int liHigh = liLow + 2 + ((pOTrap.Owner & 28) >> 1);
            // Fifteen square bits are packed from x, y, heading and z at offsets 0, 3, 6 and 9.
            // Bit row × 3 + column picks the square that many three-square steps from the named
            // one.
            int liSquare = pOTrap.XPos | (pOTrap.YPos << 3) | (pOTrap.Heading << 6) | (pOTrap.ZPos << 9);
            for (int liRow = 0; liRow < 5; liRow++)
            {
                for (int liColumn = 0; liColumn < 3; liColumn++)
                {
                    if ((liSquare & (1 << (liRow * 3 + liColumn))) == 0)
                    {
                        continue;
                    }

                    UWTile lOTile = pIHost.World.Level.GetTile(piX + liRow * 3, piY + liColumn * 3);
                    if (lOTile == null)
                    {
                        continue;
                    }

                    // A square at or below low goes high, and anything else goes low.
                    int liHeight = (lOTile.FloorHeight >> 4) <= liLow ? liHigh : liLow;
                    ChangeTerrain(piX + liRow * 3, piY + liColumn * 3, WallLimit, 15, liHeight, 15, 0, 0, pIHost);
                }
            }

            UWTrapLog.Detail = string.Format("-> pillars {0:X} between {1} and {2}", liSquare, liLow, liHigh);
            return true;
        }

        /// <summary>The force fields of a square toggled between heights 0 and 127.</summary>
        private static bool fToggleForceFields(int piX, int piY, IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            int liFields = 0;
            if (lOTile != null && lOTile.ObjectsInTile != null)
            {
                // fDeep also reaches fields stacked inside other objects.
                foreach (UWObject lOObject in fDeep(lOTile.ObjectsInTile, pIHost.World.Level.Masterlist))
                {
                    if (lOObject.ID == ForceFieldId)
                    {
                        int liWas = lOObject.ZPos;
                        lOObject.ZPos = lOObject.ZPos < 127 ? (ushort)127 : (ushort)0;
                        pIHost.OnObjectHeightChanged(lOObject, liWas);
                        liFields++;
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} force fields toggled", liFields);
            return true;
        }

        /// <summary>The light spheres of a tile recharged: quality to sixty-three, with the recharge effect.</summary>
        private static bool fRechargeLights(int piX, int piY, IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            int liLights = 0;
            if (lOTile != null && lOTile.ObjectsInTile != null)
            {
                foreach (UWObject lOObject in fDeep(lOTile.ObjectsInTile, pIHost.World.Level.Masterlist))
                {
                    if (lOObject.ID == LightSphereId)
                    {
                        lOObject.Quality = 63;
                        liLights++;
                    }
                }

                // The effect is shown once on each top-level object that is a sphere or holds one.
                foreach (UWObject lOTop in new List<UWObject>(lOTile.ObjectsInTile))
                {
                    if (lOTop != null && fDeep(new List<UWObject>{lOTop}, pIHost.World.Level.Masterlist).Exists(o => o.ID == LightSphereId))
                    {
                        pIHost.World.ShowEffectAtCreature(lOTop, RechargeEffectId, 0.7f);
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} light spheres recharged", liLights);
            return true;
        }

        /// <summary>The objects of a list and everything stacked into them, nested to a few levels down.</summary>
        private static List<UWObject> fDeep(List<UWObject> pOList, List<UWObject> pOMaster)
        {
            List<UWObject> lOFound = new List<UWObject>();
            foreach (UWObject lOObject in new List<UWObject>(pOList))
            {
                fCollect(lOObject, pOMaster, lOFound, 0);
            }

            return lOFound;
        }

        private static void fCollect(UWObject pOObject, List<UWObject> pOMaster, List<UWObject> pOInto, int piDepth)
        {
            if (pOObject == null || piDepth > 8)
            {
                return;
            }

            pOInto.Add(pOObject);
            // Each object is added before its contents. Recursion stops at counted stacks, empty
            // quantities, creatures, class 6 objects and depths past 8.
            if (pOObject.HasQuantity || pOObject.Quantity <= 0 || pOObject is UWNpc || UWObjectIds.Major(pOObject.ID) == 6)
            {
                return;
            }

            foreach (UWObject lOContent in pOObject.Contents ?? UWObjectChain.Walk(pOObject, pOMaster, pOMaster.Count, true))
            {
                fCollect(lOContent, pOMaster, pOInto, piDepth + 1);
            }
        }

        /// <summary>The castle's day: castle people are sent to their activity squares.</summary>
        private static bool fCastleDay(IUWTrapHost pIHost)
        {
            if (pIHost.Schedules == null)
            {
                return false;
            }

            UWTrapLog.Detail = "-> " + UWScheduleRulesUw2.MoveFolksAround(pIHost.Schedules) + " castle people sent";
            return true;
        }

        /// <summary>All schedule clocks set from the session's schedule book.</summary>
        private static bool fRunSchedules(IUWTrapHost pIHost)
        {
            // The schedule book comes from the static current session, not from the host.
            UWScheduleBookUw2 lOBook = UWGameSession.Current != null && UWGameSession.Current.World != null ? UWGameSession.Current.World.Schedules : null;
            if (pIHost.Schedules == null || lOBook == null)
            {
                return false;
            }

            UWTrapLog.Detail = "-> schedules " + UWScheduleRulesUw2.SetAllClocks(lOBook, pIHost.Schedules, true);
            return true;
        }

        /// <summary>The graffiti: wall pictures of one owner in a nine-by-nine run change to another, each by chance.</summary>
        private static bool fGraffiti(int piX, int piY, int piOwner, IUWTrapHost pIHost)
        {
            int liFrom;
            int liTo;
            int liChance;
            // Owner picks the from and to picture owners and a chance out of 16: owner 1 turns 62
            // into 37 every time, and owner 3 turns 61 into 60 six times in 16.
            switch (piOwner)
            {
                case 1:
                    liFrom = 62;
                    liTo = 37;
                    liChance = 16;
                    break;
                case 2:
                    liFrom = 63;
                    liTo = 42;
                    liChance = 10;
                    break;
                case 3:
                    liFrom = 61;
                    liTo = 60;
                    liChance = 6;
                    break;
                case 4:
                    liFrom = 59;
                    liTo = 58;
                    liChance = 6;
                    break;
                case 5:
                    liFrom = 41;
                    liTo = 42;
                    liChance = 16;
                    break;
                default:
                    return true;
            }

            int liChanged = 0;
            // Both ranges are inclusive, nine squares by nine.
            for (int liX = piX; liX <= piX + 8; liX++)
            {
                for (int liY = piY; liY <= piY + 8; liY++)
                {
                    UWTile lOTile = pIHost.World.Level.GetTile(liX, liY);
                    if (lOTile == null || lOTile.ObjectsInTile == null)
                    {
                        continue;
                    }

                    foreach (UWObject lOObject in new List<UWObject>(lOTile.ObjectsInTile))
                    {
                        if (lOObject != null && lOObject.ID == WallPictureId && lOObject.Owner == liFrom && UWRandom.Next(32768) % 16 < liChance)
                        {
                            lOObject.Owner = (ushort)liTo;
                            pIHost.World.RedrawObject(lOObject);
                            liChanged++;
                        }
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} wall pictures changed", liChanged);
            return true;
        }

        /// <summary>The bottle return: every bottle on the square turns into a coin.</summary>
        private static bool fRedeemBottles(int piX, int piY, IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            int liRedeemed = 0;
            if (lOTile != null && lOTile.ObjectsInTile != null)
            {
                foreach (UWObject lOObject in fDeep(lOTile.ObjectsInTile, pIHost.World.Level.Masterlist))
                {
                    // Only the id changes; the quantity and the place in the tile stay.
                    if (lOObject.ID == BottleId)
                    {
                        lOObject.ID = CoinId;
                        pIHost.World.RedrawObject(lOObject);
                        liRedeemed++;
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} bottles redeemed", liRedeemed);
            return true;
        }

        /// <summary>The cure-potion spoiler: every marked red potion on the square, and the player's own when she stands there, turns into a green potion of damage.</summary>
        private static bool fRuinCurePotions(int piX, int piY, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            UWTile lOTile = lOLevel.GetTile(piX, piY);
            List<UWObject> lOList = lOTile != null && lOTile.ObjectsInTile != null
                ? fDeep(lOTile.ObjectsInTile, lOLevel.Masterlist)
                : new List<UWObject>();
            UWSpot lOPlayerSpot = pIHost.World.Player.FloorSpot;
            UWInventoryModel lOInventory = pIHost.World.Player.Inventory;
            // The player's carried things join the list only while she stands on the named square;
            // empty equipment slots are dropped before the deep walk.
            if (lOPlayerSpot.IsOnMap && lOPlayerSpot.Tile.X == piX && lOPlayerSpot.Tile.Y == piY && lOInventory != null)
            {
                List<UWObject> lOPlayerObjects = new List<UWObject>(lOInventory.GetSavegameEquipment());
                lOPlayerObjects.AddRange(lOInventory.Backpack);
                if (lOInventory.CursorItem != null)
                {
                    lOPlayerObjects.Add(lOInventory.CursorItem);
                }

                // empty equipment slots are skipped
                lOPlayerObjects.RemoveAll(o => o == null);
                lOList.AddRange(fDeep(lOPlayerObjects, lOLevel.Masterlist));
            }

            int liSpoiled = 0;
            foreach (UWObject lOObject in lOList)
            {
                // Only red potions with a counted nonzero quantity and flag value 4 set are
                // spoiled.
                if (lOObject.ID == RedPotionId && lOObject.HasQuantity && (lOObject.Flags & 4) != 0 && lOObject.Quantity != 0)
                {
                    // A damage trap (0x180) with quality 1 to 8 and owner 1 becomes the potion's
                    // only content, and the potion turns green. If no trap can be made, the potion
                    // becomes a bottle of water instead.
                    UWObject lODamage = UWObjectFactory.Create(0x180, pIHost.World.Data, -1, -1);
                    if (lODamage == null)
                    {
                        lOObject.ID = BottleOfWaterId;
                    }
                    else
                    {
                        lODamage.Quality = (ushort)(UWRandom.Next(32768) % 8 + 1);
                        lODamage.Owner = 1;
                        lOObject.HasQuantity = false;
                        lOObject.Quantity = 0;
                        lOObject.SetContents(new List<UWObject> { lODamage });
                        lOObject.ID = GreenPotionId;
                    }

                    pIHost.World.RedrawObject(lOObject);
                    liSpoiled++;
                }
            }

            UWTrapLog.Detail = string.Format("-> {0} cure potions spoiled", liSpoiled);
            return true;
        }

        /// <summary>Britannia goes dry: once per castle clock stage, plants wilt; later stages dry the fountains or spread toadstools.</summary>
        private static bool fCourtyard(UWObject pOTrap, int piX, int piY, IUWTrapHost pIHost)
        {
            UWPlayerFile lOFile = fRecord(pIHost);
            if (lOFile == null)
            {
                return false;
            }

            // The done mask resets whenever a different session is seen. The stage is castle clock
            // 1, and each stage runs at most once per session.
            if (msODriedSession != (object)pIHost.World.Session)
            {
                msODriedSession = pIHost.World.Session;
                msiDried = 0;
            }

            int liStage = UWPlayerRecordUw2.XClock(lOFile, 1);
            if ((msiDried & (1 << liStage)) != 0)
            {
                UWTrapLog.Detail = string.Format("-> stage {0} done already", liStage);
                return true;
            }

            msiDried |= 1 << liStage;
            UWLevel lOLevel = pIHost.World.Level;
            // The range is inclusive, with the trap's x and y as extra width and depth.
            for (int liX = piX; liX <= piX + pOTrap.XPos; liX++)
            {
                for (int liY = piY; liY <= piY + pOTrap.YPos; liY++)
                {
                    UWTile lOTile = lOLevel.GetTile(liX, liY);
                    if (lOTile == null || lOTile.ObjectsInTile == null)
                    {
                        continue;
                    }

                    foreach (UWObject lOObject in fDeep(lOTile.ObjectsInTile, lOLevel.Masterlist))
                    {
                        if (fKillPlant(lOObject))
                        {
                            pIHost.World.RedrawObject(lOObject);
                        }
                    }

                    // From stage 13, each square has a 43 in 100 chance of a toadstool at fine
                    // position 1 to 6 if CanPlace allows. Stages 3 to 12 remove fountain water,
                    // set the floor from owner's low four bits and set fountain quality 0; stages
                    // 0 to 2 only wilt plants.
                    if (liStage >= 13)
                    {
                        if (UWRandom.Next(32768) * 100 / 32768 < 43)
                        {
                            int liInnerX = UWRandom.Next(32768) * 6 / 32768 + 1;
                            int liInnerY = UWRandom.Next(32768) * 6 / 32768 + 1;
                            int liSquareHeight = (lOTile.FloorHeight >> 4) << 3;
                            if (pIHost.World.CanPlace(MushroomId, (liX << 3) + liInnerX, (liY << 3) + liInnerY, liSquareHeight, false, 0))
                            {
                                UWObject lOMushroom = UWObjectFactory.Create(MushroomId, pIHost.World.Data, -1, -1);
                                if (lOMushroom != null)
                                {
                                    lOMushroom.XPos = (ushort)liInnerX;
                                    lOMushroom.YPos = (ushort)liInnerY;
                                    lOMushroom.ZPos = liSquareHeight;
                                    pIHost.World.Spawn(lOMushroom, new UWTilePos(liX, liY));
                                }
                            }
                        }
                    }
                    else if (liStage >= 3)
                    {
                        UWObject lOWater = lOTile.ObjectsInTile.Find(o => o != null && o.ID == FountainWaterId);
                        if (lOWater != null)
                        {
                            pIHost.World.Remove(lOWater);
                            if (lOLevel.TextureInfos != null)
                            {
                                lOTile.SetFloorTexture(pOTrap.Owner & 0x0f, lOLevel.TextureInfos);
                                pIHost.RebuildGeometry();
                            }
                        }

                        UWObject lOFountain = lOTile.ObjectsInTile.Find(o => o != null && o.ID == FountainId);
                        if (lOFountain != null)
                        {
                            lOFountain.Quality = 0;
                        }
                    }
                }
            }

            UWTrapLog.Detail = string.Format("-> the courtyard at stage {0}", liStage);
            return true;
        }

        private static bool fKillPlant(UWObject pOObject)
        {
            // One roll in three lets an object change, and every object, plant or not, uses up
            // that roll.
            if (UWRandom.Next(32768) * 3 / 32768 != 0)
            {
                return false;
            }

            int liId;
            // A plant wilts. A wilted plant becomes debris, grass or a mushroom by two coin
            // tosses, the later toss winning, and grass uses up one roll and stays.
            switch (pOObject.ID)
            {
                case PlantId:
                    liId = WiltedPlantId;
                    break;
                case WiltedPlantId:
                    liId = DebrisPileId;
                    if (UWRandom.Next(32768) * 2 / 32768 != 0)
                    {
                        liId = GrassId;
                    }

                    if (UWRandom.Next(32768) * 2 / 32768 != 0)
                    {
                        liId = MushroomId;
                    }

                    break;
                case GrassId:
                    UWRandom.Next(32768);
                    return false;
                default:
                    return false;
            }

            pOObject.ID = (ushort)liId;
            // Fine positions not at an edge (0 or 7) shift by -1, 0 or +1.
            if (pOObject.XPos != 0 && pOObject.XPos != 7)
            {
                pOObject.XPos = (ushort)(pOObject.XPos + UWRandom.Next(32768) * 2 / 32768 + UWRandom.Next(32768) * 2 / 32768 - 1);
            }

            if (pOObject.YPos != 0 && pOObject.YPos != 7)
            {
                pOObject.YPos = (ushort)(pOObject.YPos + UWRandom.Next(32768) * 2 / 32768 + UWRandom.Next(32768) * 2 / 32768 - 1);
            }

            return true;
        }

        /// <summary>Bliy Skup's chamber: the crystals move into place when he is dead.</summary>
        private static bool fBliySkup(IUWTrapHost pIHost)
        {
            UWPlayerFile lOFile = fRecord(pIHost);
            UWLevel lOLevel = pIHost.World.Level;
            if (lOFile == null || UWPlayerRecordUw2.GetQuest(lOFile, BliySkupQuest) == 0)
            {
                UWTrapLog.Detail = "-> Bliy Skup lives: nothing";
                return true;
            }

            // Capsule 174 at 58/4 and crystals 161 at 57/4 and 59/4; both crystals need quality 2
            // or 6.
            UWObject lOCapsule = fFirstOf(lOLevel, 58, 4, 174);
            UWObject lOLeftCrystal = fFirstOf(lOLevel, 57, 4, 161);
            UWObject lORightCrystal = fFirstOf(lOLevel, 59, 4, 161);
            if (lOCapsule == null || lOLeftCrystal == null || lORightCrystal == null
                || lOLeftCrystal.Quality != 2 && lOLeftCrystal.Quality != 6
                || lORightCrystal.Quality != 2 && lORightCrystal.Quality != 6)
            {
                UWTrapLog.Detail = "-> the crystals are not in place";
                return true;
            }

            UWTile lODest = lOLevel.GetTile(58, 3);
            int liFloor = lODest != null ? (lODest.FloorHeight >> 4) << 3 : 0;
            // Each crystal that is removed goes to the middle of 58/3 at that square's floor.
            foreach (UWObject lOCrystal in new[] { lOLeftCrystal, lORightCrystal })
            {
                if (pIHost.World.Remove(lOCrystal))
                {
                    lOCrystal.XPos = 3;
                    lOCrystal.YPos = 3;
                    lOCrystal.ZPos = liFloor;
                    pIHost.World.PutAt(lOCrystal, new UWTilePos(58, 3), 3);
                }
            }

            // The first trigger or trap on 58/5 then fires, and the quest bit is cleared.
            FireTriggerAt(58, 5, new UWTrapHostAsPlayer(pIHost, new UWTrapFiring(false, true)));
            UWPlayerRecordUw2.SetQuest(lOFile, BliySkupQuest, 0);
            UWTrapLog.Detail = "-> the crystals move to the middle";
            return true;
        }

        private static UWObject fFirstOf(UWLevel pOLevel, int piX, int piY, int piId)
        {
            UWTile lOTile = pOLevel.GetTile(piX, piY);
            return lOTile == null || lOTile.ObjectsInTile == null
                ? null
                : lOTile.ObjectsInTile.Find(o => o != null && o.ID == piId);
        }

        /// <summary>Fires the first trigger or trap on one square.</summary>
        public static bool FireTriggerAt(int piX, int piY, IUWTrapHost pIHost)
        {
            UWTile lOTile = pIHost.World.Level.GetTile(piX, piY);
            UWObject lOObject = lOTile != null && lOTile.ObjectsInTile != null
                ? lOTile.ObjectsInTile.Find(o => o != null && UWObjectIds.Major(o.ID) == 6)
                : null;
            if (lOObject == null)
            {
                return false;
            }

            // A bare trap runs with a SquareCarrier for its square, and a trigger is used in
            // ChainMode, so its mode is not checked.
            if (!IsTrigger(lOObject.ID))
            {
                return fSetOffTrap(lOObject, SquareCarrier(piX, piY), null, pIHost, 0);
            }

            return UseTrigger(null, lOObject, ChainMode, pIHost);
        }

        private static int fQbertGet(UWPlayerFile pOFile, int piAt)
        {
            // Read as a signed 16-bit number, so -1 marks an empty slot.
            return (short)UWPlayerRecordUw2.GetNumbered(pOFile, QbertFirstVariable + piAt);
        }

        private static void fQbertSet(UWPlayerFile pOFile, int piAt, int piValue)
        {
            // Writes a 16-bit word straight into the record at 249 + index × 2, so variable 100
            // lands at byte 449.
            UWBinary.Write16(pOFile.Record, 249 + (QbertFirstVariable + piAt) * 2, piValue & 0xffff);
        }

        /// <summary>The Q*bert floor: numbered variables remember the colours learnt, a plate walks the pattern, and the rest are ways out or visions.</summary>
        private static bool fQbert(int piOwner, IUWTrapHost pIHost)
        {
            UWPlayerFile lOFile = fRecord(pIHost);
            UWLevel lOLevel = pIHost.World.Level;
            if (lOFile == null)
            {
                return false;
            }

            if (fQbertGet(lOFile, 0) != 6)
            {
                // until the first variable reads six, it is set and the rest are cleared
                fQbertSet(lOFile, 0, 6);
                // The reset leaves slot 0 holding 6 and slots 1 to 6 empty (-1).
                for (int liAt = 1; liAt < 7; liAt++)
                {
                    fQbertSet(lOFile, liAt, -1);
                }
            }

            // Owner 63 is the plate, 0 to 9 teaches a colour, 10 to 19 are ways out, and anything
            // higher shows a vision of colour owner - 30.
            if (piOwner == 0x3f)
            {
                return fQbertPlate(lOFile, lOLevel, pIHost);
            }
            if (piOwner < 10)
            {
                // note a new colour, unless it is noted already
                int liRun = 0;
                // Walks the colour run to the first empty slot or a match, stopping at slot 6.
                while (liRun < 6 && fQbertGet(lOFile, liRun) != -1 && fQbertGet(lOFile, liRun) != piOwner)
                {
                    liRun++;
                }

                if (fQbertGet(lOFile, liRun) != piOwner)
                {
                    fQbertSet(lOFile, liRun, piOwner);
                    // Learning into slot 4 also writes 5 into slot 5.
                    if (liRun == 4)
                    {
                        fQbertSet(lOFile, liRun + 1, 5);
                    }
                }

                // After learning, the player is sent to the pyramid corner on level QbertLevel.
                pIHost.World.TeleportSecondGame(UWTeleportUw2.FromWord(QbertLevel, QbertCornerX, QbertCornerY, 0x3d));
                UWTrapLog.Detail = string.Format("-> colour {0} learnt, to the pyramid", piOwner);
                return true;
            }
            if (piOwner < 20)
            {
                return fQbertTeleport(piOwner, lOLevel, pIHost);
            }

            int liWanted = piOwner - 30;
            for (int liAt = 0; liAt < 7; liAt++)
            {
                if (fQbertGet(lOFile, liAt) == liWanted)
                {
                    // Slot i maps to 29 - (6 - i)(7 - i) / 2, so slot 6 gives 29, slot 5 gives 28
                    // and slot 0 gives 8. This is passed as the camera's y with x 32, from a fresh
                    // 0x183 object with fine 3/3 and z 0x74.
                    int liType = 29 - (6 - liAt) * (7 - liAt) / 2;
                    pIHost.FireCameraTrap(new UWObject(0x183) { XPos = 3, YPos = 3, ZPos = 0x74 }, 32, liType);
                    UWTrapLog.Detail = string.Format("-> a vision of colour {0}", liWanted);
                }
            }
            return true;
        }

        /// <summary>The plate under the player: her square on the pattern, a repeat ignored, a complete pyramid opening the way.</summary>
        private static bool fQbertPlate(UWPlayerFile pOFile, UWLevel pOLevel, IUWTrapHost pIHost)
        {
            // Only the host that CheckPlates builds for a pressure plate carries PlateTile.
            UWTile lOTile = (pIHost as UWTrapHostAsPlayer)?.PlateTile;
            if (lOTile == null || pOLevel.TextureInfos == null)
            {
                UWTrapLog.Detail = "-> not from a plate";
                return true;
            }

            // The square number is y × 64 + x, so the corner 49/51 gives 3313, QbertResetSquare.
            int liSquare = (lOTile.Z << 6) + lOTile.X;
            if (liSquare == QbertResetSquare)
            {
                // the start square resets the wall pictures naming a learnt colour
                for (int liMonitor = 29; liMonitor <= 35; liMonitor++)
                {
                    // Monitors are wall pictures at x 29 to 35, y 4; one whose owner matches any
                    // learnt colour is set to owner 5.
                    UWObject lOMonitor = fFirstOf(pOLevel, liMonitor, 4, WallPictureId);
                    for (int liAt = 0; lOMonitor != null && liAt < 7 && fQbertGet(pOFile, liAt) != -1; liAt++)
                    {
                        if (fQbertGet(pOFile, liAt) == lOMonitor.Owner)
                        {
                            lOMonitor.Owner = 5;
                            pIHost.World.RedrawObject(lOMonitor);
                        }
                    }
                }
            }

            // Stepping on the same square again does nothing; the last square is kept in slot 8.
            if (fQbertGet(pOFile, 8) == liSquare)
            {
                return true;
            }

            fQbertSet(pOFile, 8, liSquare);
            int liFloor = FloorSlot(lOTile);
            int liRun = 0;
            // Looks for the square's floor slot among the learnt colours.
            while (liRun < 6 && fQbertGet(pOFile, liRun) != liFloor && fQbertGet(pOFile, liRun) != -1)
            {
                liRun++;
            }

            if (fQbertGet(pOFile, liRun) != liFloor)
            {
                // a square of an unknown colour returns to the first colour
                if (fQbertGet(pOFile, 0) > 0)
                {
                    fSetFloor(lOTile, fQbertGet(pOFile, 0), pOLevel, pIHost);
                }

                return true;
            }

            // The next colour in the run, wrapping to slot 0 past slot 6 or at the first empty
            // slot: with slots 6, 2, 4 and the rest empty, a square of 4 becomes 6 and one of 6
            // becomes 2.
            liRun++;
            if (liRun > 6 || fQbertGet(pOFile, liRun) == -1)
            {
                liRun = 0;
            }

            // the square takes the next colour, then the pyramid is checked for one colour throughout
            fSetFloor(lOTile, fQbertGet(pOFile, liRun), pOLevel, pIHost);
            int liExpected = -1;
            int liActual = -1;
            bool lbComplete = true;
            // The pyramid is rows y 0 to 4 from the corner, row y covering 5 - y squares toward
            // lower x, fifteen in all. It is complete when every square shares the first one's
            // slot, and a missing tile reads -2.
            for (int liY = 0; liY < 5 & lbComplete; liY++)
            {
                for (int liX = 0; liX > liY - 5 & lbComplete; liX--)
                {
                    UWTile lOLit = pOLevel.GetTile(liX + QbertCornerX, liY + QbertCornerY);
                    liActual = lOLit != null ? FloorSlot(lOLit) : -2;
                    if (liExpected == -1)
                    {
                        liExpected = liActual;
                    }
                    else if (liExpected != liActual)
                    {
                        lbComplete = false;
                    }
                }
            }

            bool lbComplete4C0D = liExpected == liActual && lbComplete;
            List<UWObject> lOMaster = pOLevel.Masterlist;
            if (lbComplete4C0D)
            {
                // On completion the wall slots of a larger triangle take the colour: rows 0 to 5,
                // of 6 down to 1 squares.
                for (int liX = 0; liX < 6; liX++)
                {
                    for (int liY = 0; liY > liX - 6; liY--)
                    {
                        UWTile lOHint = pOLevel.GetTile(liY + QbertCornerX, liX + QbertCornerY);
                        if (lOHint != null && liExpected >= 0)
                        {
                            lOHint.SetWallTexture(liExpected, pOLevel.TextureInfos);
                        }
                    }
                }

                // Slot 7 becomes 0 and object 972 rises to z 96.
                fQbertSet(pOFile, 7, 0);
                fSetZ(fAtIndex(lOMaster, 972), 96, pIHost);
                UWObject lOMarker = fAtIndex(lOMaster, 973);
                // Marker 973 gets quality 32, owner 25 and heading 0 for colour 5. Other colours
                // give quality 4 and owner colour × 6 + 4, so colour 2 gives 16.
                if (lOMarker != null)
                {
                    if (liExpected == 5)
                    {
                        lOMarker.Quality = 32;
                        lOMarker.Owner = 25;
                        lOMarker.Heading = 0;
                    }
                    else
                    {
                        lOMarker.Quality = 4;
                        lOMarker.Owner = (ushort)(liExpected * 6 + 4);
                        // If slot 4 holds the finished colour, object 666 is shown and object 633
                        // lifted to its z.
                        if (fQbertGet(pOFile, 4) == liExpected)
                        {
                            UWObject lOYellow = fAtIndex(lOMaster, 666);
                            UWObject lOBridge = fAtIndex(lOMaster, 633);
                            if (lOYellow != null)
                            {
                                pIHost.World.SetObjectHidden(lOYellow, false);
                                if (lOBridge != null)
                                {
                                    fSetZ(lOBridge, lOYellow.ZPos, pIHost);
                                }
                            }
                        }
                    }
                }

                UWObject lOGate = fAtIndex(lOMaster, 974);
                // Gate 974 gets a SpecialLink quantity taken from miQbertGates by colour, and is
                // shown.
                if (lOGate != null && liExpected >= 0 && liExpected < miQbertGates.Length)
                {
                    lOGate.HasQuantity = true;
                    lOGate.Quantity = (ushort)(SpecialLink | miQbertGates[liExpected]);
                    pIHost.World.SetObjectHidden(lOGate, false);
                    pIHost.World.RedrawObject(lOGate);
                }
            }

            // An incomplete pyramid, while slot 7's low byte is 0, sets it to 1, drops 972 to z 0
            // and hides 974, undoing a completion.
            if ((fQbertGet(pOFile, 7) & 0xff) == 0 && !lbComplete4C0D)
            {
                fQbertSet(pOFile, 7, 1);
                fSetZ(fAtIndex(lOMaster, 972), 0, pIHost);
                UWObject lOMarker = fAtIndex(lOMaster, 974);
                if (lOMarker != null)
                {
                    pIHost.World.SetObjectHidden(lOMarker, true);
                }
            }

            pIHost.RebuildGeometry();
            UWTrapLog.Detail = string.Format("-> pyramid square {0}/{1} to colour {2}{3}", lOTile.X, lOTile.Z, FloorSlot(lOTile), lbComplete4C0D ? ", complete" : string.Empty);
            return true;
        }

        /// <summary>A way out of the Q*bert floor, rolled from the destinations a column of squares encodes, away from where the player stands.</summary>
        private static bool fQbertTeleport(int piOwner, UWLevel pOLevel, IUWTrapHost pIHost)
        {
            // Column x = owner + 46 holds the exits in wall slots: square y 1 the count, squares y
            // 2 and up the target y, squares y 32 and up the target x.
            int liX = piOwner + 46;
            UWTile lOSquareOne = pOLevel.GetTile(liX, 1);
            int liChoices = lOSquareOne != null ? WallSlot(lOSquareOne) : 0;
            UWSpot lOSpot = pIHost.World.Player.FloorSpot;
            if (liChoices <= 0)
            {
                return false;
            }

            UWTile lOSquareA;
            UWTile lOSquareB;
            int liTargetX;
            int liTargetY;
            int liTries = 0;
            do
            {
                // The roll is in 0 to count × 1.5 - 1, and rolls past the count fold to 1: with
                // count 4 it rolls 0 to 5, and 4 and 5 become 1.
                int liRoll = UWRandom.Next(32768) % (liChoices * 3 / 2);
                if (liRoll >= liChoices)
                {
                    liRoll = 1;
                }

                lOSquareA = pOLevel.GetTile(liX, liRoll + 32);
                lOSquareB = pOLevel.GetTile(liX, liRoll + 2);
                liTargetX = lOSquareA != null ? WallSlot(lOSquareA) : 0;
                liTargetY = lOSquareB != null ? WallSlot(lOSquareB) : 0;
            }
            // Up to four rolls, stopping early once the target lies 3 or more squares away on
            // either axis.
            while (++liTries < 4 && Math.Abs(liTargetX - lOSpot.Tile.X) < 3
                && Math.Abs(liTargetY - lOSpot.Tile.Y) < 3);
            if (lOSquareA == null || lOSquareB == null)
            {
                return false;
            }

            // The heading is (B's floor + 8) << 2 plus A's floor bit 3. The level is QbertLevel
            // minus A's floor low three bits, so floor 3 gives level 66.
            int liHeading = (FloorSlot(lOSquareB) + 8 << 2) + ((FloorSlot(lOSquareA) & 8) >> 3);
            int liLevel = QbertLevel - (FloorSlot(lOSquareA) & 7);
            pIHost.World.TeleportSecondGame(UWTeleportUw2.FromWord(liLevel, liTargetX, liTargetY, liHeading));
            UWTrapLog.Detail = string.Format("-> to level {0}, {1}/{2}", liLevel, liTargetX, liTargetY);
            return true;
        }

        /// <summary>Sets a floor slot from the level's own texture list.</summary>
        private static void fSetFloor(UWTile pOTile, int piFloor, UWLevel pOLevel, IUWTrapHost pIHost)
        {
            // A negative slot, or one past the texture list, changes nothing.
            if (piFloor < 0 || piFloor + pOTile.FloorSlotBase >= pOLevel.TextureInfos.Length)
            {
                return;
            }

            pOTile.SetFloorTexture(piFloor, pOLevel.TextureInfos);
            pIHost.RebuildGeometry();
        }

        private static UWObject fAtIndex(List<UWObject> pOMaster, int piIndex)
        {
            // Indices past the end give null, which fSetZ and the callers check for.
            return piIndex >= pOMaster.Count ? null : pOMaster[piIndex];
        }

        private static void fSetZ(UWObject pOObject, int piZ, IUWTrapHost pIHost)
        {
            if (pOObject == null)
            {
                return;
            }

            int liWas = pOObject.ZPos;
            pOObject.ZPos = piZ;
            // Every height change is reported to the host with the old z.
            pIHost.OnObjectHeightChanged(pOObject, liWas);
        }

        /// <summary>The gem's facet: a new facet other than the old one and those already used.</summary>
        private static bool fGemRotate(IUWTrapHost pIHost)
        {
            UWPlayerFile lOFile = fRecord(pIHost);
            if (lOFile == null)
            {
                return false;
            }

            // Reads the current facet from numbered 6, the castle clock, and the used-facet bits
            // from 386.
            int liFacet = GemRotate(UWPlayerRecordUw2.GetNumbered(lOFile, 6), UWPlayerRecordUw2.XClock(lOFile, 1), UWPlayerRecordUw2.GetNumbered(lOFile, 386));
            UWPlayerRecordUw2.SetNumbered(lOFile, 6, liFacet);
            UWTrapLog.Detail = string.Format("-> the gem shows facet {0}", liFacet);
            return true;
        }

        /// <summary>Picks the next facet from the castle clock, skipping the old one and any already used; 8 when none is left.</summary>
        public static int GemRotate(int piOld, int piCastle, int piUsed)
        {
            // Facets open with the castle clock: 1 below 4, 3 below 8, 6 below 13, and 8 after
            // that.
            int liCount = piCastle < 4 ? 1 : piCastle < 8 ? 3 : piCastle < 13 ? 6 : 8;
            int liPick = UWRandom.Next(32768) % liCount;
            int liSkip = 0;
            // The pick moves up, wrapping, past the old facet and any used one, and after eight
            // skips gives 8. Clock 5 with old 0 and used 0b10 turns pick 0 into 1, used, then 2;
            // clock below 4 with old 0 leaves nothing, so 8.
            while ((liPick == piOld || (1 << liPick & piUsed) != 0) && liSkip++ < 8)
            {
                liPick = (liPick + 1) % liCount;
            }

            return liSkip < 8 ? liPick : 8;
        }

        /// <summary>The gem's direction test: which facet, 0..7, the player's position in eighths faces.</summary>
        public static int GemFacet(int piPlayerX8, int piPlayerY8)
        {
            int liDx = piPlayerX8 - GemX8;
            int liDy = piPlayerY8 - GemY8;
            // Player at 227/333 (dx 0, dy 10): 0 < 10 gives 1, dy above 0 turns it to 0, and dx is
            // not negative, so facet 0. Player at 217/323 (dx -10, dy 0): 0, then 2, and dx below
            // 0 gives 7 - 2 = 5.
            int liFacet = Math.Abs(liDx) < Math.Abs(liDy) ? 1 : 0;
            if (liDy > 0)
            {
                liFacet = 1 - liFacet;
            }
            else
            {
                liFacet += 2;
            }

            return liDx < 0 ? 7 - liFacet : liFacet;
        }

        /// <summary>The gem's travel: the facet's own world, or the opaque message.</summary>
        private static bool fGemTrip(IUWTrapHost pIHost)
        {
            UWPlayerFile lOFile = fRecord(pIHost);
            UWSpot lOSpot = pIHost.World.Player.FloorSpot;
            if (lOFile == null || !lOSpot.IsOnMap)
            {
                return false;
            }

            int liFacet = GemFacet(lOSpot.EighthsX, lOSpot.EighthsY);
            int liUsed = UWPlayerRecordUw2.GetNumbered(lOFile, 386);
            // A facet opens only if it is marked used or equals numbered 6's low three bits;
            // otherwise general string 349 shows.
            if (!(((1 << liFacet) & liUsed) != 0 || (UWPlayerRecordUw2.GetNumbered(lOFile, 6) & 7) == liFacet))
            {
                pIHost.World.Presentation.AddGeneralMessage(GemOpaqueString);
                UWTrapLog.Detail = string.Format("-> facet {0}: opaque", liFacet);
                return true;
            }

            // facets five and six trade places in the visited bits
            int liStone = liFacet == 6 ? 5 : liFacet == 5 ? 6 : liFacet;
            // Visited bits live in numbered 397.
            UWPlayerRecordUw2.SetNumbered(lOFile, 397, UWPlayerRecordUw2.GetNumbered(lOFile, 397) | (1 << liStone));
            // Each miGemWorlds row gives the level, x, y and heading word for FromWord, one row
            // per facet.
            pIHost.World.TeleportSecondGame(UWTeleportUw2.FromWord(miGemWorlds[liFacet, 0], miGemWorlds[liFacet, 1], miGemWorlds[liFacet, 2], miGemWorlds[liFacet, 3]));
            UWTrapLog.Detail = string.Format("-> facet {0}: to level {1}", liFacet, miGemWorlds[liFacet, 0]);
            return true;
        }

        /// <summary>Makes part of the automap unseen: states up to five are raised by ten.</summary>
        private static bool fMakeUnseen(int piX, int piY, int piSize, IUWTrapHost pIHost)
        {
            UWLevel lOLevel = pIHost.World.Level;
            byte[] lOMap = lOLevel != null ? lOLevel.AutomapTiles : null;
            if (lOMap == null)
            {
                return false;
            }

            // Squares sit at y × 64 + x, and the loops stop at 64. The range is inclusive, with
            // owner as the extra size.
            for (int liX = piX; liX <= piX + piSize && liX < FirstCreature; liX++)
            {
                for (int liY = piY; liY <= piY + piSize && liY < FirstCreature; liY++)
                {
                    int liAt = liY * FirstCreature + liX;
                    int liState = lOMap[liAt] & 0x0f;
                    // The state is the low nibble: 0 to 5 become 10 to 15, and higher states stay,
                    // so 3 becomes 13.
                    if (liState <= 5)
                    {
                        liState += 10;
                    }

                    lOMap[liAt] = (byte)((lOMap[liAt] & 0xf0) | liState);
                }
            }

            UWTrapLog.Detail = string.Format("-> map {0}/{1} + {2} unseen", piX, piY, piSize);
            return true;
        }

        /// <summary>
        /// Indexed by the low four bits of a trigger id; see ModeOf.
        /// </summary>
        private static readonly int[] miModes = { 0, 2, 4, 5, 7, 15, 6, 14, 11, 10, 8, 9, 12, 0, 0, 0 };
        /// <summary>
        /// Names of DoMathOp's ops 0 to 7, used only in the log.
        /// </summary>
        private static readonly string[] msOps = { "+", "-", ":=", "&", "|", "^", "<<", "count" };
        /// <summary>
        /// Limits in ChangeFields order (wall, floor, type, height); a field at its limit means
        /// leave it or match anything.
        /// </summary>
        private static readonly int[] miFieldLimits = { 63, 15, 10, 15 };
        /// <summary>
        /// Item ids by vending choice 0 to 7.
        /// </summary>
        public static readonly int[] VendItems = { 182, 176, 187, 293, 188, 3, 257, 145 };
        /// <summary>
        /// Gate quantities indexed by the completed colour, 0 to 6.
        /// </summary>
        private static readonly int[] miQbertGates = { 33, 127, 79, 91, 16, 41, 194 };
        /// <summary>
        /// One row per gem facet 0 to 7, each row passed to FromWord as level, x, y and heading
        /// word.
        /// </summary>
        private static readonly int[,] miGemWorlds =
        {
            { 9, 33, 32, 56 },
            { 17, 27, 34, 32 },
            { 25, 18, 39, 48 },
            { 33, 31, 31, 1 },
            { 41, 4, 38, 48 },
            { 57, 59, 20, 32 },
            { 49, 32, 32, 48 },
            { 69, 32, 22, 35 }
        };
    }
}
