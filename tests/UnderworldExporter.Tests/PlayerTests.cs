/*
 * Tests the player rules on their own, with no engine scene. Each test makes a fresh UWGameSession
 * current for its game profile, and where draws matter it swaps the shared random source for
 * FixedRandom through UWRandom.Use, so every run gives the same rolls. Character creation is
 * stepped stage by stage with Choose calls; its result is written with UWPlayerRecordUw2, read
 * back with UWPlayerFile.Read and checked field by field. A first-game record goes the other way:
 * it is ciphered to a slot folder, given a place by WritePosition and read again. Motion steps run
 * over OpenWorld, and the vitals and experience tests run on a record built from Fighter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The player: creation to a record, PLAYER.DAT written and read back, a motion step
    // and the rules of the vitals they rest on. The tests set the current session, so
    // they run in the session collection.
    [Collection("Session")]
    public class PlayerTests
    {
        // Draws the given numbers in turn (scaled draws: value * range / 32768).
        private sealed class FixedRandom : IUWRandom
        {
            /// <summary>
            /// The draws handed in by the test, returned in order and begun again after the last.
            /// </summary>
            private readonly int[] miDraws;
            /// <summary>
            /// The index of the next draw, taken modulo the count, so FixedRandom(0) gives 0 to
            /// every call.
            /// </summary>
            private int miAt;
            public FixedRandom(params int[] piDraws) { miDraws = piDraws; }
            /// <summary>
            /// The draw is reduced modulo the range, so a draw below the range comes back
            /// unchanged. A range of 0 or less counts as 1 and yields 0 rather than dividing by
            /// zero. For example, draws 0 and 5 give Next(4) = 0, then 1.
            /// </summary>
            public int Next(int piMaxExclusive) { return miDraws[miAt++ % miDraws.Length] % Math.Max(1, piMaxExclusive); }
            /// <summary>
            /// Shifts the one-bound draw up by the minimum: with draw 9, Next(3, 10) is 3 + 9 % 7 =
            /// 5.
            /// </summary>
            public int Next(int piMin, int piMaxExclusive) { return piMin + Next(piMaxExclusive - piMin); }
            /// <summary>
            /// Fixed at one half and takes no draw, so it does not change the order seen by Next.
            /// </summary>
            public double NextDouble() { return 0.5; }
        }

        // A level of open floor at height 2, with water from column 20 on.
        private sealed class OpenWorld : IUWMotionWorld
        {
            public bool TryGetTile(int piTileX, int piTileY, out int piType, out int piFloor, out int piTerrain)
            {
                // Only tiles 1 to 62 on each axis get type 1; the border row and column of the 64
                // by 64 map get type 0.
                bool lbIn = piTileX > 0 && piTileY > 0 && piTileX < 63 && piTileY < 63;
                piType = lbIn ? 1 : 0;
                piFloor = 2;
                // Column 20 and up carry terrain 1, which takes in the swim step's column 25.
                piTerrain = piTileX >= 20 ? 1 : 0;
                // Answers true across the whole map, border included; only coordinates off the 64
                // by 64 map answer false.
                return piTileX >= 0 && piTileY >= 0 && piTileX < 64 && piTileY < 64;
            }
            /// <summary>
            /// There are no bodies, pushes, mover uses or triggers, so motion meets nothing but
            /// tiles; Random always gives 0.
            /// </summary>
            public void GetBodiesInTile(int piTileX, int piTileY, List<UWMotionBody> pOBodies) { }
            public void PushObject(int piIndex, int piHeading, int piSpeed, int piLift, int piTileX, int piTileY) { }
            public void UseOnMover(int piIndex, int piMoverIndex, int piTileX, int piTileY) { }
            public void TriggerMove(int piMoverIndex, int piTriggerIndex, int piTileX, int piTileY) { }
            public int Random() { return 0; }
        }

        /// <summary>
        /// MaxVitality 34 is the hit points the vitals test starts from, and Strength 20 enters its
        /// MaxHP sum.
        /// </summary>
        private static UWPlayerData.NewCharacter Fighter()
        {
            UWPlayerData.NewCharacter lOCharacter = new UWPlayerData.NewCharacter
            {
                Name = "Ann", Strength = 20, Dexterity = 15, Intelligence = 12, Attack = 8, Defense = 6,
                MaxVitality = 34, MaxMana = 6, IsFemale = true, Body = 2, CharacterClass = 0, Difficulty = 1
            };
            lOCharacter.Skills[(int)UWPlayerData.Skill.Mana] = 2;
            return lOCharacter;
        }

        private static UWPlayerVitals Vitals(UWPlayerFile pOFile)
        {
            // No owner is given; the Default start values and the record read through
            // FromSecondGame set the vitals.
            UWPlayerVitals lOVitals = new UWPlayerVitals(null);
            lOVitals.Initialise(null, UWPlayerVitals.StartValues.Default, UWPlayerData.FromSecondGame(pOFile));
            return lOVitals;
        }

        // CHRGEN.DAT: each question's string, its answer count and answers; SKILLS.DAT: the
        // fighter takes the sword and picks axe or mace, the other classes pick nothing.
        private static UWMiscDataFiles CreationFiles(string psFolder)
        {
            File.WriteAllBytes(Path.Combine(psFolder, UWMiscDataFiles.CharacterGenerationFile), new byte[]
            {
                0, 2, 10, 11, 1, 2, 12, 13, 2, 8, 24, 25, 26, 27, 28, 29, 30, 31,
                3, 0, 4, 0, 5, 2, 14, 15, 6, 0, 7, 2, 16, 17
            });
            File.WriteAllBytes(Path.Combine(psFolder, UWMiscDataFiles.UWSkillChoices.FileName), new byte[]
            {
                2, 1, 3, 2, 4, 5, 0, 0, 0, 0, 0, 0, 0
            });
            // The files must be on disk before this constructor runs; without them IsLoaded is
            // false, as the end of the creation test checks.
            return new UWMiscDataFiles(psFolder, UWGame.Uw2);
        }

        [Fact]
        public void CreationStagesLeadToANewCharacterThatThePlayerRecordKeeps()
        {
            // A second game session, since the creation and the record writer here are the second
            // game's.
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw2, 6));
            // Every draw is 0, so the rolled attributes come out the same on each run, Strength 18
            // among them.
            UWRandom.Use(new FixedRandom(0));
            string lsFolder = Path.Combine(Path.GetTempPath(), "player-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lsFolder);
            try
            {
                UWCharacterGeneration lOCreation = new UWCharacterGeneration(null, CreationFiles(lsFolder));
                Assert.True(lOCreation.IsLoaded);
                Assert.Equal(24, lOCreation.ChoiceStringIndices(UWCharacterGeneration.ClassQuestion)[0]);
                lOCreation.Begin();
                Assert.Equal(UWCharacterGeneration.Stage.Sex, lOCreation.CurrentStage);
                Assert.Equal(2, lOCreation.Choices.Count);
                // Answer 1 gives the female record checked on read-back; the answer after it
                // reaches the class stage.
                lOCreation.Choose(1);
                lOCreation.Choose(0);
                Assert.Equal(UWCharacterGeneration.Stage.Class, lOCreation.CurrentStage);
                lOCreation.Choose(0);
                // The lone sword is given; the axe-or-mace group is asked.
                Assert.Equal(UWCharacterGeneration.Stage.Skills, lOCreation.CurrentStage);
                Assert.Equal(2, lOCreation.Choices.Count);
                // Answer 1 of the group is the mace: skill 5 is set on read-back and skill 4 stays
                // 0.
                lOCreation.Choose(1);
                Assert.Equal(UWCharacterGeneration.Stage.Body, lOCreation.CurrentStage);
                // Body 2, read back as Body 2.
                lOCreation.Choose(2);
                lOCreation.Choose(1);
                Assert.Equal(UWCharacterGeneration.Stage.NameCharacter, lOCreation.CurrentStage);
                lOCreation.SetName("Ann");
                // With the name set, choice 0 finishes creation.
                lOCreation.Choose(0);
                Assert.Equal(UWCharacterGeneration.Stage.Done, lOCreation.CurrentStage);

                // The result goes to a record, to bytes and back through Read, so the checks see
                // the written layout rather than the object.
                UWPlayerFile lOFile = UWPlayerFile.Read(UWPlayerRecordUw2.NewCharacter(lOCreation.Result()).ToBytes(), UWGame.Uw2);
                Assert.Equal("Ann", UWPlayerRecordUw2.Name(lOFile));
                Assert.True(UWPlayerRecordUw2.IsFemale(lOFile));
                Assert.Equal(2, UWPlayerRecordUw2.Body(lOFile));
                Assert.Equal(0, UWPlayerRecordUw2.CharacterClass(lOFile));
                Assert.Equal(18, UWPlayerRecordUw2.Strength(lOFile));
                // Sword and mace at 3 + 18 / 5, the axe not chosen.
                Assert.Equal(6, UWPlayerRecordUw2.Skill(lOFile, 3));
                Assert.Equal(0, UWPlayerRecordUw2.Skill(lOFile, 4));
                Assert.Equal(6, UWPlayerRecordUw2.Skill(lOFile, 5));
                // 30 + 18 / 5 = 33, from the rolled strength under integer division.
                Assert.Equal(30 + 18 / 5, UWPlayerRecordUw2.MaxVitality(lOFile));
                Assert.Equal(1, lOFile.Record[UWPlayerRecordUw2.EasyOffset]);

                // By hand the points go where the player puts them; Done leaves the rest.
                lOCreation.ManualAttributes = true;
                // Begin starts over on the same object. With ManualAttributes on, the Attributes
                // stage now follows the class answer, where before the class answer led straight
                // to Skills.
                lOCreation.Begin();
                lOCreation.Choose(0);
                lOCreation.Choose(1);
                lOCreation.Choose(0);
                Assert.Equal(UWCharacterGeneration.Stage.Attributes, lOCreation.CurrentStage);
                lOCreation.Choose(0);
                lOCreation.Choose(0);
                // Choice 3 ends the stage with Strength at 20, and creation goes on to Skills.
                lOCreation.Choose(3);
                Assert.Equal(20, lOCreation.Strength);
                Assert.Equal(UWCharacterGeneration.Stage.Skills, lOCreation.CurrentStage);
            }
            finally
            {
                // The folder is removed here, so the last check builds from a folder that no
                // longer exists.
                Directory.Delete(lsFolder, true);
            }
            // Without the files there is no creation.
            Assert.False(new UWCharacterGeneration(null, new UWMiscDataFiles(lsFolder, UWGame.Uw2)).IsLoaded);
        }

        [Fact]
        public void SkillCheckBandsFollowTheRollAgainstSkillLessTarget()
        {
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 1));
            // Draws scale to 0..30: 2/31 of 32768 is just over 2113.
            UWRandom.Use(new FixedRandom(2 * 32768 / 31 + 1, 16 * 32768 / 31 + 1, 29 * 32768 / 31 + 1, 15 * 32768 / 31 + 1));
            // Skill 10 meets target 10 each time. The four draws, taken in turn, scale to 2, 16,
            // 29 and 15 and give critical failure, success, critical success and a plain failure.
            Assert.Equal(UWSkillCheck.ResultEnum.CriticalFailure, UWSkillCheck.Check(10, 10));
            Assert.Equal(UWSkillCheck.ResultEnum.Success, UWSkillCheck.Check(10, 10));
            Assert.Equal(UWSkillCheck.ResultEnum.CriticalSuccess, UWSkillCheck.Check(10, 10));
            Assert.False(UWSkillCheck.IsSuccess(UWSkillCheck.Check(10, 10)));
            // A skill far above the target turns the worst roll into a success.
            UWRandom.Use(new FixedRandom(0));
            Assert.True(UWSkillCheck.IsSuccess(UWSkillCheck.Check(30, 10)));
        }

        [Fact]
        public void FirstGamePlayerFileIsReadBackAfterItIsWrittenWithThePlace()
        {
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 2));
            // The record comes first, then two bytes for the word written after it, then room for
            // the workspace header.
            byte[] lyPlain = new byte[UWPlayerFile.Uw1RecordSize + 2 + UWPlayerFile.WorkspaceHeaderSize];
            UWPlayerRecordLayout.WriteName(lyPlain, "Rodrick", 29);
            lyPlain[UWPlayerRecordLayout.Strength] = 18;
            UWBinary.Write16(lyPlain, UWPlayerRecordLayout.MaxWeight, 360);
            // Runes An and Sanct in the bag, Sanct on the shelf's first place.
            lyPlain[UWPlayerRecordLayout.RuneBag] = 0x80;
            lyPlain[UWPlayerRecordLayout.RuneBag + 2] = 0x20;
            lyPlain[UWPlayerRecordLayout.Shelf] = (byte)UWPlayerData.Rune.Sanct;
            lyPlain[UWPlayerRecordLayout.Shelf + 1] = 24;
            // The word after the record is 1, and with it the plain data counts as a new
            // character; the file read back from the slot does not.
            UWBinary.Write16(lyPlain, UWPlayerFile.Uw1RecordSize, 1);
            UWPlayerData lONew = new UWPlayerData(lyPlain);
            Assert.True(lONew.IsNewCharacter);

            string lsSlot = Path.Combine(Path.GetTempPath(), "player-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lsSlot);
            try
            {
                // The key is worked out from the plain bytes themselves, and then the whole buffer
                // is ciphered.
                byte[] lyFile = UWPlayerData.Encrypt(lONew.PlainBytes, UWPlayerData.KeyFor(lONew.PlainBytes));
                // The record is ciphered: the name no longer reads plain.
                Assert.NotEqual((byte)'R', lyFile[1]);
                File.WriteAllBytes(Path.Combine(lsSlot, UWSaveCodec.PlayerFileName), lyFile);
                // Variable 3 is set in the session, not in the bytes; reading back 5 shows that
                // writing the place carries the session's variables into the slot.
                UWGameSession.Current.Variables.Set(3, 5);
                // The test expects null here. The numbers match the place read back: 0x1234 and
                // 0x2345 hold tiles 0x12 = 18 and 0x23 = 35 in their high bytes, 80 is eight times
                // height 10, and 0x8000 is half of 65536, direction 4 of 8.
                Assert.Null(UWPlayerData.WritePosition(lsSlot, 2, 0x1234, 0x2345, 80, 0x8000, null, null, null));

                UWPlayerData lORead = new UWPlayerData(lsSlot);
                Assert.True(lORead.IsLoaded);
                Assert.False(lORead.IsNewCharacter);
                Assert.Equal("Rodrick", lORead.Name);
                Assert.Equal(360, lORead.MaxWeight);
                Assert.True(lORead.HasRune(UWPlayerData.Rune.An));
                Assert.True(lORead.HasRune(UWPlayerData.Rune.Sanct));
                Assert.False(lORead.HasRune(UWPlayerData.Rune.Bet));
                Assert.Equal((int)UWPlayerData.Rune.Sanct, lORead.GetSelectedRune(0));
                // The second shelf place, set to 24, reads back as -1.
                Assert.Equal(-1, lORead.GetSelectedRune(1));
                Assert.Equal(5, lORead.GetGameVariable(3));
                // The level's player slot carries the place: height 10, direction 4, tile 18/35.
                byte[] lySlot = UWPlayerData.GetLevelPlayerSlot(lsSlot);
                int liPlace = UWBinary.ReadU16(lySlot, UWPlayerRecordLayout.PlayerObjectPlace);
                // Height is the low 7 bits of the place word, and direction is the 3 bits above
                // it.
                Assert.Equal(10, liPlace & 0x7F);
                Assert.Equal(4, (liPlace >> 7) & 7);
                // Tile X is the top 6 bits of the tile word.
                Assert.Equal(0x12, (UWBinary.ReadU16(lySlot, UWPlayerRecordLayout.PlayerObjectTile) >> 10) & 0x3F);
            }
            finally
            {
                Directory.Delete(lsSlot, true);
            }
            // Once the folder is gone there is no slot to read, and null comes back.
            Assert.Null(UWPlayerData.GetLevelPlayerSlot(lsSlot));
        }

        [Fact]
        public void MotionStepWalksForwardTurnsAndSwimsSlower()
        {
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 3));
            UWPlayerMotion lOMotion = new UWPlayerMotion(new OpenWorld(), null);
            UWMotionStepper lOStepper = new UWMotionStepper(lOMotion) { Mode = UWUserSettingsTable.MotionSmooth, RampSetting = 0 };
            // Floor height 2 is Z 2 * 8 * 8 in the save's units.
            lOMotion.Place(10 * 256 + 128, 10 * 256 + 128, 128, 0);

            lOMotion.MotionCommand = UWPlayerMotion.Command.MoveForward;
            lOMotion.Walk = UWPlayerMotion.FullWalk;
            // A quarter second is 64 ticks here, which makes 256 a second.
            lOStepper.Advance(0.25f);
            // Heading 0 runs along +Y: 64 ticks at 940/65536 of a tile.
            Assert.Equal(10 * 256 + 128, lOMotion.Params.X);
            Assert.InRange(lOMotion.Params.Y - (10 * 256 + 128), 234, 236);
            Assert.Equal(UWPlayerMotion.State.Normal, lOMotion.CurrentState);
            // The step uses up the command, so each step needs it set again, as the water loop
            // does.
            Assert.Equal(UWPlayerMotion.Command.None, lOMotion.MotionCommand);

            lOMotion.MotionCommand = UWPlayerMotion.Command.MoveForward;
            lOMotion.TurnInput = 90;
            lOStepper.Advance(0.25f);
            // 64 ticks * 15 * 22.5 / 4 = 5400 units clockwise.
            Assert.Equal(5400, lOMotion.CameraYaw);

            // The first step finds the water under the feet, the second swims.
            lOMotion.Place(25 * 256 + 128, 10 * 256 + 128, 128, 16384);
            for (int liStep = 0; liStep < 2; liStep++)
            {
                lOMotion.MotionCommand = UWPlayerMotion.Command.MoveForward;
                lOMotion.Walk = UWPlayerMotion.FullWalk;
                lOStepper.Advance(0.05f);
            }
            Assert.Equal(UWPlayerMotion.State.Swimming, lOMotion.CurrentState);
            // The swimming speed is the walk's 940 scaled by SpeedRatio[1] tenths.
            Assert.Equal(940 * UWPlayerMotion.SpeedRatio[1] / 10, lOMotion.Params.Speed);
        }

        [Fact]
        public void PoisonBitesEachTickAndWearsOffAndAMealIsRefusedWhenFull()
        {
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 4));
            // The Fighter record starts at its MaxVitality of 34.
            UWPlayerVitals lOVitals = Vitals(UWPlayerRecordUw2.NewCharacter(Fighter()));
            Assert.Equal(34, lOVitals.CurrentHP);
            lOVitals.ApplyPoison(2);
            // A tick of 256 takes one hit point and one of poison: 34 to 33, and 2 to 1.
            lOVitals.RunGameTick(256, 0);
            Assert.Equal(33, lOVitals.CurrentHP);
            Assert.Equal(1, lOVitals.Poison);
            lOVitals.RunGameTick(256, 0);
            // The last point of poison costs one more hit point and then no more are lost, leaving
            // 32 and 0.
            lOVitals.RunGameTick(256, 0);
            Assert.Equal(32, lOVitals.CurrentHP);
            Assert.Equal(0, lOVitals.Poison);

            // A new character is at 192: 64 more fit, 65 do not.
            Assert.False(lOVitals.ChangeHunger(64 + 1));
            // A refused meal leaves hunger where it was.
            Assert.Equal(UWPlayerRecordUw2.NewHunger, lOVitals.Hunger);
            // 48 blocks since the last meal heal 48 / 8 = 6 points.
            Assert.True(lOVitals.ChangeHunger(10));
            // 32 + 6 would pass the maximum, so hit points stop at 34, and the meal counter goes
            // back to 0.
            Assert.Equal(34, lOVitals.CurrentHP);
            Assert.Equal(0, lOVitals.MealHealCounter);

            // Five minutes of ticks cost hunger 3 to 6.
            lOVitals.RunGameTick(UWPlayerVitals.BlockClock, 0);
            // 202 is the start of 192 plus the meal's 10.
            Assert.InRange(lOVitals.Hunger, 202 - 6, 202 - 3);
        }

        [Fact]
        public void ExperienceRaisesTheLevelAndItsHitPointsAndIsCappedInTheFirstGame()
        {
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 5));
            UWPlayerVitals lOVitals = Vitals(UWPlayerRecordUw2.NewCharacter(Fighter()));
            List<bool> lOChanges = new List<bool>();
            // Each experience change adds its flag to the list; the first gain gives one true.
            lOVitals.ExperienceChanged += lOChanges.Add;

            // 2000 tenths reach level 5 (table 4 of 500) but no skill point (3000 each) yet; on
            // dungeon level 8 no gain is halved.
            lOVitals.ChangeExperience(2000, 8);
            Assert.Equal(5, lOVitals.Level);
            // 30 + strength 20 * level 5 / 5 = 50.
            Assert.Equal(30 + 20 * 5 / 5, lOVitals.MaxHP);
            Assert.Equal(new[] { true }, lOChanges);
            Assert.Equal(1, lOVitals.SkillPoints);
            // 1000 more make 3000, which gives a second skill point.
            lOVitals.ChangeExperience(1000, 8);
            Assert.Equal(2, lOVitals.SkillPoints);
            Assert.Equal(3000, UWExperience.GetNextLevelExperience(5));

            // Past the cap the first game counts nothing more.
            lOVitals.ChangeExperience(UWExperience.AwardCap, 8);
            int liCapped = lOVitals.Experience;
            Assert.Equal(16, lOVitals.Level);
            lOVitals.ChangeExperience(500, 8);
            // 500 more past the cap leave experience unchanged.
            Assert.Equal(liCapped, lOVitals.Experience);
            Assert.Equal(-1, UWExperience.GetNextLevelExperience(16));
        }
    }
}
