/*
 * Exercises interface logic apart from drawing: the yes/no question, click and drag rules, pointer
 * bands, scroll edges, bag placement, the modern layout and backdrop texts, map notes, the help
 * window, the spells page, debug tools, test mark sheets and back-key routing. Most of the calls
 * are static rule functions fed plain numbers, enums and strings, so each test checks a decision
 * without a running scene. UWHelpLayout holds static state, so its test resets that state at the
 * start and again at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The interfaces and the rules they stand on.
    public class HudTests
    {
        // ---- a yes/no question answered -------------------------------------------------------

        [Fact]
        public void YesNoQuestionIsAnsweredOnceAndAFrameNeedsExactlyOneKey()
        {
            UWYesNoQuestion lOQuestion = new UWYesNoQuestion();
            List<bool> lOAnswers = new List<bool>();
            // Ask opens the question, and ShownAnswer starts out true. ShowAnswer(false) moves the
            // highlight but reports nothing.
            lOQuestion.Ask("Go? ", lOAnswers.Add);
            Assert.True(lOQuestion.IsOpen);
            Assert.True(lOQuestion.ShownAnswer);
            lOQuestion.ShowAnswer(false);
            // The first Answer reports false and closes the question, so the later Answer(true)
            // finds nothing open and the list keeps a single entry.
            lOQuestion.Answer(false);
            lOQuestion.Answer(true);   // no question left to answer
            Assert.Equal(new[] { false }, lOAnswers);
            Assert.False(lOQuestion.IsOpen);

            // The two flags are the yes and no key states for one frame. DecideAnswer succeeds
            // only when exactly one of them is set and reports which one, as the four combinations
            // show.
            Assert.True(UWYesNoQuestion.DecideAnswer(true, false, out bool lbYes) && lbYes);
            Assert.True(UWYesNoQuestion.DecideAnswer(false, true, out bool lbNo) && !lbNo);
            Assert.False(UWYesNoQuestion.DecideAnswer(true, true, out _));
            Assert.False(UWYesNoQuestion.DecideAnswer(false, false, out _));
        }

        [Fact]
        public void AQuestionAskedAgainReplacesTheFirstWhoseAskerIsNeverTold()
        {
            UWYesNoQuestion lOQuestion = new UWYesNoQuestion();
            int liFirst = 0, liSecond = 0;
            lOQuestion.Ask("A? ", b => liFirst++);
            // Asking again replaces the text and the handler. The one Answer reaches only the
            // second handler, and the first counter stays at 0.
            lOQuestion.Ask("B? ", b => liSecond++);
            Assert.Equal("B? ", lOQuestion.Question);
            lOQuestion.Answer(true);
            Assert.Equal(0, liFirst);
            Assert.Equal(1, liSecond);
        }

        // ---- a classic page click routed by UWClickRules --------------------------------------

        [Fact]
        public void APanelClickFindsItsBackpackCellAndTheRightShoulderIsAControl()
        {
            // The middle pixel of backpack cell 5 maps back to spot Backpack0 + 5, which is
            // neither a body slot nor a control.
            UWClickRules.Area lOCell = UWClickRules.BackpackArea(5);
            int liX = (lOCell.X0 + lOCell.X1) / 2, liY = (lOCell.Y0 + lOCell.Y1) / 2;
            Assert.Equal(UWClickRules.InventorySpot.Backpack0 + 5, UWClickRules.InventorySpotAt(liX, liY));
            Assert.Null(UWClickRules.BodySlotOf(UWClickRules.InventorySpot.Backpack0 + 5));
            Assert.Equal(UWInventoryView.ControlEnum.None, UWInventoryView.ControlOf(UWClickRules.InventorySpot.Backpack0 + 5));
            Assert.Equal(UWInventoryView.ControlEnum.RightShoulder, UWInventoryView.ControlOf(UWClickRules.InventorySpot.RightShoulder));
            // Spot and control enums don't line up by name: the ScrollLeft spot maps to the
            // ScrollUp control.
            Assert.Equal(UWInventoryView.ControlEnum.ScrollUp, UWInventoryView.ControlOf(UWClickRules.InventorySpot.ScrollLeft));
            // The cells touch at their pitch: the last pixel of cell 0 is not cell 1's.
            UWClickRules.Area lOFirst = UWClickRules.BackpackArea(0);
            // X1 and Y1 are still inside cell 0, so an area's far corner counts as part of that
            // area.
            Assert.Equal(UWClickRules.InventorySpot.Backpack0, UWClickRules.InventorySpotAt(lOFirst.X1, lOFirst.Y1));
        }

        [Fact]
        public void AWorldPressWaitsThenADraggedCreatureIsTalkedToOnRelease()
        {
            // A world press on a creature with no command mode doesn't act yet. The gesture stays
            // Pending until a drag or a release decides it.
            UWClickRules.Decision lOPress = UWClickRules.OnPress(UWCommandMode.None, UWClickRules.TargetKind.Creature, true);
            Assert.Equal(UWClickRules.GestureKind.Pending, lOPress.Gesture);
            // Crossing the drag threshold over a creature turns Pending into TalkOnRelease, so the
            // talk happens when the button comes up.
            UWClickRules.Decision lODrag = UWClickRules.OnDragThreshold(lOPress.Gesture, UWClickRules.TargetKind.Creature);
            Assert.Equal(UWClickRules.GestureKind.TalkOnRelease, lODrag.Gesture);
            Assert.Equal(UWClickRules.ActionKind.Talk, UWClickRules.OnRelease(lODrag.Gesture, true, false).Action);
            // A release without a drag, or after the drag took something, does nothing more.
            Assert.Equal(UWClickRules.ActionKind.None, UWClickRules.OnRelease(lODrag.Gesture, false, false).Action);
            Assert.Equal(UWClickRules.ActionKind.None, UWClickRules.OnRelease(lODrag.Gesture, true, true).Action);
            // In Look mode, a press on a creature with the last flag false gives no action at
            // press time.
            Assert.Equal(UWClickRules.ActionKind.None, UWClickRules.OnPress(UWCommandMode.Look, UWClickRules.TargetKind.Creature, false).Action);
        }

        [Fact]
        public void CommandsToggleAndADragStartsAtThreePixels()
        {
            // NextMode toggles: picking the mode that is already active returns to None.
            Assert.Equal(UWCommandMode.Look, UWClickRules.NextMode(UWCommandMode.None, UWCommandMode.Look));
            Assert.Equal(UWCommandMode.None, UWClickRules.NextMode(UWCommandMode.Look, UWCommandMode.Look));
            // The offset (2.9, -2.9) is about 4.1 pixels long, yet it is no drag, while (0, -3)
            // is. So the threshold isn't applied to the straight-line distance; it fits a check of
            // three pixels on either axis.
            Assert.False(UWClickRules.IsDrag(2.9f, -2.9f));
            Assert.True(UWClickRules.IsDrag(0f, -3f));
            // IsUseClick is true for Use mode with both flags false. Setting either the first flag
            // (in Look mode) or the third flag gives false.
            Assert.False(UWClickRules.IsUseClick(true, UWCommandMode.Look, false));
            Assert.True(UWClickRules.IsUseClick(false, UWCommandMode.Use, false));
            Assert.False(UWClickRules.IsUseClick(false, UWCommandMode.Use, true));
        }

        [Fact]
        public void ThePointerArrowFollowsTheOldGamesBandsCountedFromTheViewsTop()
        {
            // Rows count up from the bottom, so AreaHeight - 1 is the top row. Column 0, the left
            // border column and the right border column give the three top cursors.
            int liTop = UWPointerZones.AreaHeight - 1;
            Assert.Equal(UWCursors.CursorEnum.TopLeft, UWPointerZones.RegionCursor(0, liTop));
            Assert.Equal(UWCursors.CursorEnum.Top, UWPointerZones.RegionCursor(UWClassicLayout.PointerZones.LeftBorderColumn, liTop));
            Assert.Equal(UWCursors.CursorEnum.TopRight, UWPointerZones.RegionCursor(UWClassicLayout.PointerZones.RightBorderColumn, liTop));
            // The last row of the strafe band, then the first of the walk band.
            int liStrafeEnd = UWPointerZones.AreaHeight - UWClassicLayout.PointerZones.StrafeBandRows;
            Assert.Equal(UWCursors.CursorEnum.Top, UWPointerZones.RegionCursor(80, liStrafeEnd));
            Assert.Equal(UWCursors.CursorEnum.Center, UWPointerZones.RegionCursor(80, liStrafeEnd - 1));
            // Row 0 is the bottom row, and column 171 there gives the bottom-right arrow.
            Assert.Equal(UWCursors.CursorEnum.BottomRight, UWPointerZones.RegionCursor(171, 0));
        }

        [Fact]
        public void TheScrollEdgesTurnAFrameForEveryLineTheTextMovesUp()
        {
            // GetScrollAmount compares the old and new line lists. Appending "c" to "a, b" scrolls
            // by 0, "a, b, c" to "b, c, d" moves one line, and "a, b" to "x" shares nothing and
            // counts both old lines, giving 2.
            Assert.Equal(0, UWScrollEdgeRules.GetScrollAmount(new[] { "a", "b" }, new[] { "a", "b", "c" }));
            Assert.Equal(1, UWScrollEdgeRules.GetScrollAmount(new[] { "a", "b", "c" }, new[] { "b", "c", "d" }));
            Assert.Equal(2, UWScrollEdgeRules.GetScrollAmount(new[] { "a", "b" }, new[] { "x" }));
            Assert.Equal(4, UWScrollEdgeRules.Advance(1, 5, -2));
            // An index of -1 picks the fifth right-pole image, RightPoleFirst + 4.
            Assert.Equal(UWScrollEdgeRules.RightPoleFirst + 4, UWScrollEdgeRules.GetMainRightImage(-1));
        }

        // ---- bag placement and layout presets -------------------------------------------------

        [Fact]
        public void BagsStackAboveThePackAndStepRoundAPanelInTheirWay()
        {
            // The pack rectangle starts at x 950 and is 86 wide, so its right edge at 1036 runs
            // past a screen 1000 wide. The panel covers x 850 to 1000 and rows 100 to 140.
            UWBagPlacement.Input lOInput = new UWBagPlacement.Input
            {
                ScreenWidth = 1000, ScreenHeight = 600, Scale = 1f, PixelScale = 1f,
                Pack = new UWRectInt(950, 4, 86, 40), WindowWidth = 86, PackWindowHeight = 35,
                BagHeights = new[] { 50, 50 }, ScreenMargin = 4, WindowGap = 4,
                Panel = new UWRectInt(850, 100, 150, 40),
            };
            UWBagPlacement.Result lOResult = UWBagPlacement.Place(lOInput);
            // The pack is pulled back inside the margin; the first bag stands on it.
            Assert.Equal(1000 - 4 - 86, lOResult.Pack.X);
            Assert.Equal(lOResult.Pack.X + 86, lOResult.Bags[0].Right);
            // The pack's y of 4, plus its height of 40, plus the gap of 4 gives 48, and bag 0's
            // bottom stands there.
            Assert.Equal(4 + 40 + 4, lOResult.Bags[0].Bottom);
            // The second would reach into the panel, so it stands over it.
            Assert.Equal(100 + 40 + 4, lOResult.Bags[1].Bottom);
        }

        [Fact]
        public void TheClassicModularPresetPlacesTheHeadingAtTheTopAndRoundTripsItsText()
        {
            UWUserData lOData = new UWUserData();
            // The preset writes a layout text into the user data, and Parse turns it back into one
            // placement per element.
            UWLayoutPresets.Apply(UWLayoutStart.ClassicModular, lOData, UWGame.Uw1);
            Dictionary<UWModernLayout.ElementEnum, UWModernLayout.Placement> lOPlaced = UWModernLayout.Parse(lOData.ModernLayout);
            UWModernLayout.Placement lOHeading = lOPlaced[UWModernLayout.ElementEnum.Heading];
            // The heading is anchored at the top centre (0.5, 1) and pushed 4 down, and the
            // minimap is shown at 80 per cent.
            Assert.Equal(new Vector2(0.5f, 1f), lOHeading.Anchor);
            Assert.Equal(-4f, lOHeading.Offset.y);
            Assert.Equal(80, lOPlaced[UWModernLayout.ElementEnum.Minimap].ScalePercent);
            Assert.True(lOData.ModernFlasksApart);
            // Formatting the parsed set reproduces the stored text character for character.
            Assert.Equal(lOData.ModernLayout, UWModernLayout.Format(lOPlaced));

            UWLayoutPresets.Apply(UWLayoutStart.Modern, lOData, UWGame.Uw1);
            // The Modern preset leaves the layout text without any entries.
            Assert.Empty(UWModernLayout.Parse(lOData.ModernLayout));
        }

        [Fact]
        public void ALayoutTextSkipsBadEntriesAndKeepsTheGoodOnes()
        {
            // Of the five entries, element 99 names no element, "x" is no number and element 5 has
            // one field too few, so the first and last entries are kept.
            Dictionary<UWModernLayout.ElementEnum, UWModernLayout.Placement> lOPlaced =
                UWModernLayout.Parse("3:0.5:0:1:2:100;99:0:0:0:0:100;4:x:0:0:0:100;5:0:0:0:0;6:2:-1:7:8:150");
            Assert.Equal(2, lOPlaced.Count);
            // The last entry's anchor of 2, -1 comes back as 1, 0, so this entry is Bags.
            Assert.Equal(new Vector2(1f, 0f), lOPlaced[UWModernLayout.ElementEnum.Bags].Anchor);   // anchors held to 0..1
            Assert.False(lOPlaced.ContainsKey(UWModernLayout.ElementEnum.Minimap));
        }

        [Fact]
        public void APartsBackIsReadBackAsWrittenAndADefaultNeedsNoEntry()
        {
            // Two of the four entries are kept. "7:9" and "x:1" are dropped and don't reappear
            // through Format.
            Dictionary<UWModernLayout.ElementEnum, UWModernBacks.Back> lOSet = UWModernBacks.Parse("3:2:FF8000;16:0;7:9;x:1");
            Assert.Equal(2, lOSet.Count);
            Assert.Equal(UWBackdropArt.ShapeEnum.Stone, lOSet[UWModernLayout.ElementEnum.Messages].Shape);
            // The hex FF8000 reads as red 255, green 128 and blue 0, with alpha left fully opaque.
            Assert.Equal(new Color32(255, 128, 0, 255), lOSet[UWModernLayout.ElementEnum.Messages].Colour.Value);
            Assert.Equal("3:2:FF8000;16:0;", UWModernBacks.Format(lOSet));
            Assert.Equal(UWBackdropArt.ShapeEnum.Leather, UWModernBacks.Default(UWModernLayout.ElementEnum.Messages).Shape);
            // A Stone back on Messages differs from that element's default Leather back, so their
            // Keys differ.
            Assert.NotEqual(lOSet[UWModernLayout.ElementEnum.Messages].Key, UWModernBacks.Default(UWModernLayout.ElementEnum.Messages).Key);
        }

        // ---- the automap's notes --------------------------------------------------------------

        [Fact]
        public void AMapNoteIsWrittenAndKept()
        {
            List<UWLevel.MapNote> lONotes = new List<UWLevel.MapNote>();
            // The first lambda supplies the level's note list, and the second gives every text a
            // width of four per character.
            UWMapNotesModel lOModel = new UWMapNotesModel(l => lONotes, s => s.Length * 4);
            // Begin at 40, 60 opens writing. End(true) closes it and commits the typed text as one
            // note.
            Assert.True(lOModel.Begin(40, 60));
            Assert.True(lOModel.IsWriting);
            lOModel.Type('h');
            lOModel.Type('i');
            Assert.True(lOModel.End(true));
            Assert.False(lOModel.IsWriting);
            Assert.Single(lONotes);
            Assert.Equal("HI", lONotes[0].Text);   // the map writes in capitals
        }

        [Fact]
        public void AScrapsBlankTilesEarnNothingAndLeaveASeenTileAlone()
        {
            // Two tile maps of 64 by 64 each. Tile 10, 10 sits at index (10 << 6) + 10 = 650.
            byte[] lyScrap = new byte[64 * 64];
            byte[] lyLevel = new byte[64 * 64];
            lyLevel[(10 << 6) + 10] = UWAutomapStateUw2.NoteTileLeft;   // a tile seen but never walked
            // Copying an all-blank scrap earns no experience and leaves the seen tile's mark at
            // 650 untouched.
            int liExperience = UWAutomapStateUw2.CopyScrap(lyScrap, new List<UWLevel.MapNote>(), 0xFF, 1,
                lyLevel, new List<UWLevel.MapNote>());
            Assert.Equal(0, liExperience);
            Assert.Equal(UWAutomapStateUw2.NoteTileLeft, lyLevel[(10 << 6) + 10]);
        }

        // ---- the help window ------------------------------------------------------------------

        [Fact]
        public void HelpSlidesOpenOverAQuarterSecondAndShiftsThePictureLeft()
        {
            // The layout is static, so it is forced closed first; closed, the picture isn't
            // shifted at all.
            UWHelpLayout.CloseAtOnce();
            Assert.Equal(0f, UWHelpLayout.FrameShift(400f));
            UWHelpLayout.SetOpen(true);
            // Half the blend time gives a shift between 0 and the fully open shift.
            UWHelpLayout.Tick(UWHelpLayout.BlendSeconds / 2f);
            float lfHalf = UWHelpLayout.FrameShift(400f);
            // A further full blend time caps Blend at 1, and the shift stays zero or negative,
            // which moves the picture left.
            UWHelpLayout.Tick(UWHelpLayout.BlendSeconds);
            float lfOpen = UWHelpLayout.FrameShift(400f);
            Assert.Equal(1f, UWHelpLayout.Blend);
            Assert.True(lfOpen <= lfHalf && lfHalf <= 0f);
            UWHelpLayout.CloseAtOnce();
        }

        [Fact]
        public void TheSpellsPageReadsASpellsRunesAndItsNoteByItsPlace()
        {
            // GetSequence packs three rune numbers into one int, and Runes unpacks them in order,
            // leaving out NoRune, so a two-rune spell gives two entries.
            int liSequence = UWRunicMagic.GetSequence(8, 12, 23);
            Assert.Equal(new List<int> { 8, 12, 23 }, UWHelpSpellsTab.Runes(liSequence));
            Assert.Equal(new List<int> { 14, 9 }, UWHelpSpellsTab.Runes(UWRunicMagic.GetSequence(14, 9, UWRunicMagic.NoRune)));
            // NoteId is built from the spell's place in FirstGameSpells: index 2 gives
            // "help.spells.note.2", and the note for index 0 has text.
            Assert.Equal("help.spells.note.2", UWHelpSpellsTab.NoteId(UWRunicMagic.FirstGameSpells[2]));
            Assert.True(UWText.HasText(UWHelpSpellsTab.NoteId(UWRunicMagic.FirstGameSpells[0])));
        }

        // ---- the debug rows and tools ---------------------------------------------------------

        [Fact]
        public void TheDebugReportMarksLiveRowsAndTheJumpRefusesATileOffTheMap()
        {
            UWDebugSnapshot lOSnapshot = new UWDebugSnapshot { Level = 3, HasPlace = true, X = 1f, Y = 2f, Z = 3f, TileX = 5, TileZ = 6 };
            // Build groups the snapshot's rows into sections found by id. In the place section,
            // Position is marked live and Tile is not.
            UWDebugReport lOReport = UWDebugReport.Build(lOSnapshot);
            UWDebugSection lOPlace = lOReport.Find(UWDebugReport.PlaceId);
            Assert.NotNull(lOPlace);
            Assert.Contains(lOPlace.Rows, r => r.Label == "Position" && r.Is(UWDebugRowFlags.Live));
            Assert.Contains(lOPlace.Rows, r => r.Label == "Tile" && !r.Is(UWDebugRowFlags.Live));
            // Sub and Sub1 are the same flag value.
            Assert.Equal(UWDebugRowFlags.Sub, UWDebugRowFlags.Sub1);

            // Each of these inputs gets a reply starting "Level 1": 64 is one past tile 63 of a
            // 64-wide map, and 0 and "two" in the first place are refused.
            Assert.StartsWith("Level 1", UWDebugTools.Jump("1", "64", "0"));
            Assert.StartsWith("Level 1", UWDebugTools.Jump("0", "3", "3"));
            Assert.StartsWith("Level 1", UWDebugTools.Jump("two", "3", "3"));
            // A null context with an empty search returns every first-game spell.
            Assert.Equal(UWRunicMagic.FirstGameSpells.Count, UWDebugTools.FindSpells(null, "").Count);
        }

        // ---- the test marks -------------------------------------------------------------------

        [Fact]
        public void ATestSheetIsReadMarkByMarkAndABadMarkRejectsIt()
        {
            // Game names are lower-cased, marks are numbered from 1 by their place in the list,
            // and a missing x becomes -1.
            UWTestMarks lOMarks = UWTestMarks.Parse(
                "{\"test\":\"t1\",\"title\":\"Doors\",\"marks\":[{\"game\":\"UW1\",\"level\":2,\"x\":10,\"y\":11,\"label\":\"door\"},{\"level\":2}]}",
                out string lsError);
            Assert.Null(lsError);
            Assert.Equal(2, lOMarks.Marks.Count);
            Assert.Equal("uw1", lOMarks.Marks[0].Game);
            Assert.Equal(2, lOMarks.Marks[1].Number);
            Assert.Equal(-1, lOMarks.Marks[1].X);
            // A mark that isn't an object gives a null sheet and an error text, and a sheet
            // without marks is null as well.
            Assert.Null(UWTestMarks.Parse("{\"marks\":[1]}", out lsError));
            Assert.NotNull(lsError);
            Assert.Null(UWTestMarks.Parse("{\"test\":\"t\"}", out _));
        }

        // ---- back presses ---------------------------------------------------------------------

        [Fact]
        public void ABackPressGoesToTheFrontMostOwnerOnly()
        {
            UWBackState leOpen = UWBackState.Help | UWBackState.ModernBags;
            // With help and the modern bags both open, Escape goes to the help window and not to
            // the modern chain. With the bags alone, the chain takes Escape, and no key goes to no
            // owner.
            Assert.True(UWBackChain.Takes(UWBackOwner.HelpWindow, UWBackKey.Escape, leOpen));
            Assert.False(UWBackChain.Takes(UWBackOwner.ModernChain, UWBackKey.Escape, leOpen));
            Assert.True(UWBackChain.Takes(UWBackOwner.ModernChain, UWBackKey.Escape, UWBackState.ModernBags));
            Assert.False(UWBackChain.Takes(UWBackOwner.HelpWindow, UWBackKey.None, leOpen));
        }
    }
}
