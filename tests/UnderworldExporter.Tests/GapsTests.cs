/*
 * Checks gameplay rules in isolation: where the moonstone is recorded, what sleep relieves, the
 * second game's conversation functions, pointer motion, handedness in a new record and combat
 * music. Most tests first make a UWGameSession current, because the rules read the profile and
 * rule values through that static session. This shared state is why the class joins the "Session"
 * collection, so it doesn't run in parallel with other classes there. Collaborators such as the
 * world, player, doors and conversation host are Fake<T> objects, set up through Answers entries
 * keyed by names like "Session" or "Player".
 */
using System.Collections.Generic;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.MagicTrapsTests;

namespace UnderworldExporter.Tests
{
    // The rules the integration mended: where the moonstone lies, what a night eases, the
    // conversation functions on strings, clocks and doors, the pointer's walk, the handedness a new
    // record keeps and the second game's fight music. The tests set the current session.
    [Collection("Session")]
    public class GapsTests
    {
        /// <summary>
        /// Fixed stats that differ only in handedness, so the record test can build a left-handed
        /// and a right-handed version from the same values.
        /// </summary>
        private static UWPlayerData.NewCharacter fCharacter(bool pbLeftHanded)
        {
            return new UWPlayerData.NewCharacter
            {
                Name = "Ann", Strength = 20, Dexterity = 15, Intelligence = 14, Attack = 8, Defense = 6, MaxVitality = 34, MaxMana = 6,
                IsLeftHanded = pbLeftHanded
            };
        }

        [Fact]
        public void FirstGamesMoonstoneLiesWhereItWasLetGoUntilTakenAgain()
        {
            // The first game keeps the moonstone's level in the game flags.
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 1));
            UWObject lOStone = new UWObject((ushort)UWObjectIds.Moonstone);
            UWObject lOBag = new UWObject(128);
            lOBag.SetContents(new List<UWObject> { lOStone });

            // The stone sits inside a bag, and level 4 is still recorded, so OnPutIntoWorld looks
            // inside containers.
            UWMoonstoneRules.OnPutIntoWorld(lOBag, 4);
            Assert.Equal(4, UWGameFlags.MoonstoneLevel);
            // An empty bag dropped on level 6 leaves the flag at 4, so only objects that carry the
            // stone change it.
            UWMoonstoneRules.OnPutIntoWorld(new UWObject(128), 6);
            Assert.Equal(4, UWGameFlags.MoonstoneLevel);
            // Taking back the bag that holds the stone clears the level to 0.
            UWMoonstoneRules.OnTakenFromWorld(lOBag);
            Assert.Equal(0, UWGameFlags.MoonstoneLevel);

            // The second game keeps its moonstones in the player record instead.
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw2, 1));
            // Read from the new session before the call, so the check proves only that the second
            // game's call changed nothing.
            int liBefore = UWGameFlags.MoonstoneLevel;
            UWMoonstoneRules.OnPutIntoWorld(lOStone, 5);
            Assert.Equal(liBefore, UWGameFlags.MoonstoneLevel);
        }

        [Fact]
        public void AWholeNightTakesTheFatigueAndSomeDrinkOff()
        {
            UWGameSession lOSession = new UWGameSession(UWGameProfiles.Uw1, 2);
            UWGameSession.MakeCurrent(lOSession);
            UWPlayerFile lOFile = UWPlayerRecordUw2.NewCharacter(fCharacter(false));
            // Fatigue is written straight into the raw record at its offset, and the drink value
            // of 40 goes in through the helper.
            lOFile.Record[UWPlayerRecordUw2.FatigueOffset] = 90;
            UWPlayerRecordUw2.WriteDrink(lOFile, 40, 0);
            UWPlayerRecordUw2.SetConversationValues(lOFile, 200, 20, UWPlayerRecordUw2.Mana(lOFile), 0);
            UWPlayerVitals lOVitals = new UWPlayerVitals(null);
            // The vitals are built from that record, so they start with fatigue 90 and
            // intoxication 40.
            lOVitals.Initialise(null, UWPlayerVitals.StartValues.Default, UWPlayerData.FromSecondGame(lOFile));
            IUWPlayerAvatar lIPlayer = Fake<IUWPlayerAvatar>.Make(out Fake<IUWPlayerAvatar> lOPlayer);
            // Sleep reaches the player's feet spot and the world's session, presentation and
            // player; each fake answer supplies one of these.
            lOPlayer.Answers["FeetSpot"] = a => new UWSpot(new UWTilePos(10, 10), 3, 3, 16);
            IUWWorld lIWorld = Fake<IUWWorld>.Make(out Fake<IUWWorld> lOWorld);
            lOWorld.Answers["Session"] = a => lOSession;
            lOWorld.Answers["Presentation"] = a => Fake<IUWPresentation>.Make(out _);
            lOWorld.Answers["Player"] = a => lIPlayer;

            Assert.True(UWSleepRules.Sleep(lOVitals, 1, lIWorld, false, true, false));

            Assert.Equal(0, lOVitals.Fatigue);
            // With 40 units of drink and the session's sleep relief of R, intoxication must end at
            // exactly 40 - R, while fatigue drops all the way to 0.
            Assert.Equal(40 - lOSession.Rules.Sleep.Relief.Intoxication, lOVitals.Intoxication);
        }

        [Fact]
        public void ConversationFunctionsActOnTheStringsTheClocksAndADoor()
        {
            UWGameSession lOGame = new UWGameSession(UWGameProfiles.Uw2, 3);
            UWGameSession.MakeCurrent(lOGame);
            UWSaveCodec.StartNewCharacterUw2(lOGame, fCharacter(false));
            IUWDoor lIDoor = Fake<IUWDoor>.Make(out Fake<IUWDoor> lODoor);
            lODoor.Answers["Data"] = a => new UWObject(320) { TileX = 5, TileY = 6 };
            lODoor.Answers["IsHeadingClosed"] = a => true;
            IUWDoors lIDoors = Fake<IUWDoors>.Make(out Fake<IUWDoors> lODoors);
            lODoors.Answers["All"] = a => new List<IUWDoor> { lIDoor };
            IUWWorld lIWorld = Fake<IUWWorld>.Make(out Fake<IUWWorld> lOWorld);
            lOWorld.Answers["Doors"] = a => lIDoors;
            IUWConversationHost lIHost = Fake<IUWConversationHost>.Make(out Fake<IUWConversationHost> lOHost);
            lOHost.Answers["World"] = a => lIWorld;
            UWConversationSession lOSession = new UWConversationSession(null, null, 1, lIHost, lOGame);
            UWConversationFunctionTable lOTable = UWConversationFunctionTable.CreateUw2();
            // Looks a function up by name, failing the test if the table lacks it, and passes the
            // same array as both argument lists of the call.
            int fRun(string psName, params int[] piArguments)
            {
                Assert.True(lOTable.TryGet(psName, out UWConversationFunctionTable.Entry lOEntry));
                return lOEntry.Function(lOSession, new UWConversationFunctionTable.Call(psName, 0, piArguments, piArguments, null));
            }
            // AddString returns a handle. The functions take handles as arguments and return
            // handles or numbers.
            int liHello = lOSession.AddString("hello");
            int liWorld = lOSession.AddString(" world");

            // append writes into its first string and returns that string's handle.
            Assert.Equal(liHello, fRun("append", liHello, liWorld));
            Assert.Equal("hello world", lOSession.String(liHello));
            // " world" starts at the sixth character of "hello world", so find counts from 1 and
            // uses 0 for no match.
            Assert.Equal(6, fRun("find", liWorld, liHello));
            Assert.Equal(0, fRun("find", lOSession.AddString("moon"), liHello));
            // After copy, the first handle holds the second handle's text.
            fRun("copy", liWorld, liHello);
            Assert.Equal("hello world", lOSession.String(liWorld));

            // A clock is set by a byte's value and only read by any other.
            Assert.Equal(9, fRun("x_clock", 3, 9));
            Assert.Equal(9, fRun("x_clock", 3, 10000));

            // The door heading closed: closing it does nothing, opening it toggles it.
            Assert.Equal(0, fRun("gronk_door", 5, 6, 1));
            Assert.Equal(1, fRun("gronk_door", 5, 6, 0));
            Assert.Contains(lODoor.Calls, c => c.StartsWith("Toggle"));
            Assert.Empty(lOSession.RulesToCome);
        }

        [Fact]
        public void PointerHighInTheViewWalksForwardAndLowBacksAway()
        {
            // Both games count the pointer area's rows up from its bottom.
            UWPlayerMotion.PointerCommand(86, 110, 172, 113, out UWPlayerMotion.Command leHigh, out int liFast, out _);
            UWPlayerMotion.PointerCommand(86, 60, 172, 113, out UWPlayerMotion.Command leMiddle, out int liSlow, out _);
            UWPlayerMotion.PointerCommand(86, 5, 172, 113, out UWPlayerMotion.Command leLow, out _, out _);

            Assert.Equal(UWPlayerMotion.Command.MoveForward, leHigh);
            Assert.Equal(UWPlayerMotion.Command.MoveForward, leMiddle);
            // A higher row gives a faster forward speed than row 60.
            Assert.True(liFast > liSlow);
            Assert.Equal(UWPlayerMotion.Command.MoveBackward, leLow);
        }

        [Fact]
        public void NewRecordKeepsTheHandChosenAndTheSecondGamesFightPlaysACombatPiece()
        {
            // The handedness passed to NewCharacter survives into the record that IsLeftHanded
            // reads, for both left and right.
            Assert.True(UWPlayerRecordUw2.IsLeftHanded(UWPlayerRecordUw2.NewCharacter(fCharacter(true))));
            Assert.False(UWPlayerRecordUw2.IsLeftHanded(UWPlayerRecordUw2.NewCharacter(fCharacter(false))));
            // The second game's critter combat theme must be a piece the music selector counts as
            // combat.
            Assert.True(UWMusicSelectorUw2.IsCombat(UWGameProfiles.Uw2.Critter.CombatTheme));
        }
    }
}
