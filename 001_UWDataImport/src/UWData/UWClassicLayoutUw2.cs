using System.Collections.Generic;

using UWDataImport.Presentation;

using static UWDataImport.UWData.UWClassicLayout;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The Underworld II classic screen: the same gamescr.dat chrome and
    /// page composites as Revolution, but with UW2's own framing pictures,
    /// positions, panels, decorative flanks and inherent graphics.
    /// </summary>
    public sealed class UWClassicLayoutUw2 : IUWClassicLayout
    {
        /// <summary>
        /// The one instance.  It carries no state.
        /// </summary>
        public static readonly IUWClassicLayout Instance =
            new UWClassicLayoutUw2();

        /// <summary>
        /// Private so that Instance stays the only object. The class has no fields, so one instance
        /// serves every caller.
        /// </summary>
        private UWClassicLayoutUw2()
        {
        }

        /// <summary>
        /// Explicit interface implementations: these members are reached only through
        /// IUWClassicLayout, which is also Instance's type.
        /// </summary>
        UWGame IUWClassicLayout.Game
        {
            get { return UWGame.Uw2; }
        }

        /// <summary>
        /// Each geometry property returns that type's UW2 value, and nothing here is computed.
        /// </summary>
        UWPaperdollGeometry IUWClassicLayout.Paperdoll
        {
            get { return UWPaperdollGeometry.Uw2; }
        }

        UWCompassGeometry IUWClassicLayout.Compass
        {
            get { return UWCompassGeometry.Uw2; }
        }

        UWStatsPageGeometry IUWClassicLayout.StatsPage
        {
            get { return UWStatsPageGeometry.Uw2; }
        }

        UWRuneTabletGeometry IUWClassicLayout.RuneTablet
        {
            get { return UWRuneTabletGeometry.Uw2; }
        }

        UWClassicWideGeometry IUWClassicLayout.ClassicWide
        {
            get { return UWClassicWideGeometry.Uw2; }
        }

        UWConversationLook IUWClassicLayout.Conversation
        {
            get { return UWConversationLook.Uw2; }
        }

        /// <summary>
        /// True.  UW2 runs at full screen height; UW1 black-bars to 4:3.
        /// </summary>
        bool IUWClassicLayout.FrameIsWholeScreen
        {
            get { return true; }
        }

        UWLeatherBuilder.Frame IUWClassicLayout.LeatherFrame
        {
            get { return UWLeatherBuilder.Uw2Frame; }
        }

        /// <summary>
        /// The gargoyle head, as its own picture.
        /// </summary>
        UWMaskText IUWClassicLayout.GargoyleHead
        {
            get { return UWHudMasks.GargoyleHeadUw2; }
        }

        UWRectInt IUWClassicLayout.RuneHollow
        {
            // Screen coordinates 174, 148, 50 by 18, spanning columns 174 to 223 and rows 148 to
            // 165.
            get { return RuneHollow.Place; }
        }

        /// <summary>
        /// The shelf's runes inside the hollow, and their pitch.
        /// </summary>
        void IUWClassicLayout.RuneHollowRunes(out int piX, out int piY,
            out int piPitch)
        {
            // The hollow's own coordinates: the first rune's column 179 less the hollow's left 174
            // gives 5.
            piX = RuneHollow.RuneLeft - RuneHollow.Left;
            // RuneTop is 199 - 50 = 149, because the engine counts the shelf's row up from the
            // screen's bottom. Less the hollow's top of 148, that puts the runes one row inside
            // the hollow.
            piY = RuneHollow.RuneTop - RuneHollow.Top;
            // The shelf columns 179, 193 and 207 sit 14 apart, so shelf rune i lands at 5 + 14 * i
            // inside the hollow: 5, 19 and 33.
            piPitch = RuneHollow.RunePitch;
        }

        UWPicture IUWClassicLayout.BuildCompassDisc(UWTextures pOTextures,
            bool pbOutline)
        {
            // pbOutline is passed through unchanged.
            return UWCompassDiscBuilder.BuildUw2(pOTextures, pbOutline);
        }

        UWPicture IUWClassicLayout.BuildScrollPaper(UWTextures pOTextures,
            UWPicture pOWideFrame, int piExtra, int piEdgeFrame, int piWiden)
        {
            // A given wide frame is the paper's source and takes precedence over UW2's own
            // builder. A null frame falls back to building from the textures with the same extra,
            // edge and widen values.
            if (pOWideFrame != null)
            {
                return UWScrollPaperBuilder.BuildFromFrame(pOTextures,
                    pOWideFrame, piExtra, piEdgeFrame, piWiden);
            }

            return UWScrollPaperBuilder.BuildUw2(pOTextures, piExtra,
                piEdgeFrame, piWiden);
        }

        UWPicture IUWClassicLayout.BuildStoneShelf(UWTextures pOTextures,
            int piWidth)
        {
            // The shelf is cut from these textures' main frame picture, at the caller's width.
            return UWStoneShelfBuilder.ComposeUw2(
                UWMainFrame.Picture(pOTextures), piWidth);
        }

        UWPicture IUWClassicLayout.BuildPaperdollPage(UWTextures pOTextures)
        {
            // The page, the marks and the figure all start from UWPaperdollBuilder.Uw2Page on the
            // same textures.
            return UWPaperdollBuilder.ComposePageUw2(
                UWPaperdollBuilder.Uw2Page(pOTextures));
        }

        UWPicture IUWClassicLayout.BuildPaperdollMarks(UWTextures pOTextures,
            List<UWColor32> pOCarve)
        {
            return UWPaperdollBuilder.ComposeMarksUw2(
                UWPaperdollBuilder.Uw2Page(pOTextures), pOCarve);
        }

        UWPicture IUWClassicLayout.BuildPaperdollFigure(UWTextures pOTextures,
            int piBody, UWPicture pOBody,
            IList<UWPicture> pOArmour, IList<System.ValueTuple<int, int>> pOAt,
            out int piOriginX, out int piOriginY)
        {
            // The figure's origin comes back from the builder through piOriginX and piOriginY.
            return UWPaperdollBuilder.ComposeFigureUw2(
                UWPaperdollBuilder.Uw2Page(pOTextures),
                pOBody, pOArmour, pOAt, out piOriginX, out piOriginY);
        }

        UWPicture IUWClassicLayout.BuildSlotCircle(UWTextures pOTextures)
        {
            // The circle takes UW2's slot page and its Uw2Circle shape, while the ring is built
            // straight from the textures.
            return UWSlotBuilder.ComposeCircle(
                UWSlotBuilder.Uw2Page(pOTextures),
                UWSlotBuilder.Uw2Circle);
        }

        UWPicture IUWClassicLayout.BuildSlotRing(UWTextures pOTextures,
            List<UWColor32> pOCarve)
        {
            return UWSlotBuilder.BuildRingUw2(pOTextures, pOCarve);
        }

        UWPicture IUWClassicLayout.BuildConversationHeader(
            UWTextures pOTextures)
        {
            return UWConversationArtBuilder.BuildHeaderUw2(pOTextures);
        }

        UWPicture IUWClassicLayout.BuildConversationParchment(
            UWTextures pOTextures, int piRows, bool pbKnobRollers, int piWidth)
        {
            // Without knob rollers the plain parchment is sized by the row count alone, and
            // piWidth plays no part.
            if (!pbKnobRollers)
            {
                return UWConversationArtBuilder.BuildParchmentUw2(
                    pOTextures, piRows);
            }

            // A width of zero or below takes the look's own UW2 width. The answers builder takes
            // the width before the rows, the reverse of the parchment's order.
            return UWConversationArtBuilder.BuildAnswersUw2(pOTextures,
                piWidth > 0 ? piWidth : UWConversationLook.Uw2.Width, piRows);
        }

        /// <summary>
        /// UW2's own wide-frame geometry, read from BYT.ARK block 4.
        /// </summary>
        public static class ClassicWide
        {
            /// <summary>
            /// The black up to BYT's rim row: the view's black from row 15, the rim
            /// line on row 14.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the view's black from row 15, the rim line row 14")]
            public const int TopRows = 15;

            /// <summary>
            /// The wall's top row: BYT's ledge on block 4, 145.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the ledge's top row (Ledge.Top)")]
            public const int LedgeTop = 145;

            /// <summary>
            /// The scroll's top rod.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the scroll's top rod (ScrollPicture.Top)")]
            public const int ScrollTop = 167;

            /// <summary>
            /// The view's black window.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the view's black window")]
            public const int HoleBlack = 8;

            /// <summary>
            /// The ledge's four cuts, one set per band.
            /// </summary>
            [UserTuned("2026-11-24, the ledge's four cuts chosen from three rendered variants; measured on luma maps")]
            public static readonly int[][] Cuts = new int[][]
                { new int[] { 46, 209 }, new int[] { 16, 224 },
                  new int[] { 13, 75, 165, 226 },
                  new int[] { 60, 180 } };

            /// <summary>
            /// The plain columns of each band's take.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, plain columns of each band (luma maps, 2026-11-24)")]
            public static readonly int[][] Sources = new int[][]
                { new int[] { 30, 62, 201, 217 }, new int[0],
                  new int[] { 70, 84, 157, 170 },
                  new int[] { 20, 110, 130, 220 } };

            /// <summary>
            /// The view's window inside its black surround.
            /// </summary>
            [Derived("Frame.ViewWindowLeft, ViewWindowTop, ViewWindowWidth, ViewWindowHeight")]
            public static readonly UWRectInt Hole
                = new UWRectInt (16, 16, 208, 128);
        }

        /// <summary>
        /// The weapon's sprites and their animation.  The names are the
        /// engine's.
        /// </summary>
        public static class Weapon
        {
            /// <summary>
            /// The weapon kinds: fist, dagger, sword, spear.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:569 off = ((1 - player->lefty) * 4 + weapid) * 0x61")]
            public const int KindsPerHand = 4;

            /// <summary>
            /// A hand's pictures: each kind's 31 steps.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:581 start = (1 - player->lefty) * 0x7C + weapid * 0x1F")]
            public const int PicturesPerHand = 4 * 31;

            /// <summary>
            /// Pictures per kind.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:581 start = (1 - player->lefty) * 0x7C + weapid * 0x1F")]
            public const int PicturesPerKind = 31;

            /// <summary>
            /// The ready pose: f + 0x1B.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:865-868 get_wfr: f + 0x1B drawing and sheathing, 0x1B ready")]
            public const int ReadyStep = 0x1B;

            /// <summary>
            /// A draw or sheath's steps.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:624, 639 weap_frame = 3 to draw, sheathed at >= 3")]
            public const int DrawSteps = 3;

            /// <summary>
            /// A step's picture: the flags are the bits above it.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:894 wframe[n] & 0x1F, the picture of a step")]
            public const int PictureMask = 0x1F;

            /// <summary>
            /// A step's flags' mask.
            /// </summary>
            [Exe("uw2 combat/COMBAT.C:722 frame & 0xE0, what a step means to the blow")]
            public const int SwingFlagMask = 0xE0;

            /// <summary>
            /// 0x20: a step the weapon may leave a swing on, to ready.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:629 a step the weapon may leave a swing on for ready")]
            public const int LeadInFlag = 0x20;

            /// <summary>
            /// 0x40: the step of the hold; the charge runs through it.
            /// </summary>
            [Exe("uw2 combat/COMBAT.C:731 the step of the hold, the charge runs")]
            public const int HoldFlag = 0x40;

            /// <summary>
            /// 0x80: the step the blow lands.
            /// </summary>
            [Exe("uw2 combat/COMBAT.C:779 the step the blow lands")]
            public const int StrikeFlag = 0x80;

            /// <summary>
            /// Steps per swing.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:862-870 get_wfr: setting[8] * 9 + f")]
            public const int StepsPerSwing = 9;

            /// <summary>
            /// Unarmed: its own sheet.
            /// </summary>
            [Exe("uw2 game/PLAYDATA.C:381-384 load_weapon(3)")]
            public const int FistKind = 3;

            /// <summary>
            /// The skills 3, 4 and 5 are the dagger, sword and spear.
            /// </summary>
            [Exe("uw2 game/PLAYDATA.C:376-379 skill clamped to 3..5, load_weapon(skill + 0xFD)")]
            public const int FirstSkill = 3;

            /// <summary>
            /// The spear's skill.
            /// </summary>
            [Exe("uw2 game/PLAYDATA.C:376-379 skill clamped to 3..5")]
            public const int LastSkill = 5;

            /// <summary>
            /// The weapon's object slot: 8 - lefty, the right hand's 8.
            /// </summary>
            [Exe("uw2 game/PLAYDATA.C:371 ActiveObj = AskInventory(8 - player->lefty)")]
            public const int RightHandSlot = 8;

            /// <summary>
            /// The body that takes the second colour map.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:700 load_weapcm, off = player->body == 1 ? 0x10 : 0")]
            public const int SecondColourMapBody = 1;

            /// <summary>
            /// A step of the engine's fast clock.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:287 update_screen, the fast ones when now >> 5 changes")]
            public const float StepSeconds = 0.125f;

            /// <summary>
            /// The idle animation's steps.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:550 idle[9], load_weapon(-1)")]
            public static readonly int[] IdleSteps = { 32, 33, 66, 99, 100, 101, 134, 167, 232 };
        }

        /// <summary>
        /// The message log: main_scroll's place, its rolling edges and the ink
        /// per message type.
        /// </summary>
        public static class MessageLog
        {
            /// <summary>
            /// main_scroll's third word.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:59 main_scroll, its third word")]
            public const int Left = 0x10;

            /// <summary>
            /// 199 - 0x1E, main_scroll's first word.
            /// </summary>
            [Derived("199 - 0x1E, main_scroll's first word")]
            public const int Top = 169;

            /// <summary>
            /// 0xDF - 0x10 + 1, main_scroll's third and fourth words.
            /// </summary>
            [Derived("0xDF - 0x10 + 1, main_scroll's third and fourth words")]
            public const int Width = 208;

            /// <summary>
            /// 0x1E - 1 + 1, main_scroll's first two words.
            /// </summary>
            [Derived("0x1E - 1 + 1, main_scroll's first two words")]
            public const int Height = 30;

            /// <summary>
            /// set_the_color(0x71): the paper a message frame clears to.
            /// </summary>
            [Exe("uw2 ui/SCROLLIO.C:82 set_the_color(0x71)")]
            public const int PaperColour = 113;

            /// <summary>
            /// scroll->top - 4: the edges' far left, at x 12.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:116 draw_edges, scroll->top - 4")]
            public const int EdgeLeft = 12;

            /// <summary>
            /// scroll->bottom + 1: the edges' far right, at x 224.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:117 draw_edges, scroll->bottom + 1")]
            public const int EdgeRight = 224;

            /// <summary>
            /// 199 - 0x1E: the row just above the parchment.
            /// </summary>
            [Derived("199 - 0x1E, draw_edges' y")]
            public const int EdgeTop = 169;

            /// <summary>
            /// 29 rows: SCRLEDGE.GR's pictures 0 to 9 are 4 wide by 29 high.
            /// </summary>
            [Measured("SCRLEDGE.GR 0 to 9, 4 x 29; uw2 gfx/GRSPIC.C seg009_73 draws at the picture's size")]
            public const int EdgeHeight = 29;

            /// <summary>
            /// 4 wide: the picture's own 4.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:116 draw_edges, pic_to_screen(..., 0x1C, 4)")]
            public const int EdgeWidth = 4;

            /// <summary>
            /// The left edge's first picture.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:114-121 draw_edges, 0x20AB/0x20B0 and five frames")]
            public const int EdgeLeftFirst = 0;

            /// <summary>
            /// The right edge's first picture.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:114-121 draw_edges, 0x20AB/0x20B0 and five frames")]
            public const int EdgeRightFirst = 5;

            /// <summary>
            /// Five pictures per edge, in a cycle.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:114-121 draw_edges, 0x20AB/0x20B0 and five frames")]
            public const int EdgeFrames = 5;

            /// <summary>
            /// The ink per message type, indices 00..06.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C:59 main_scroll font_color 0x76, :64 spec_col")]
            public static readonly int[] ColourIndices
                = { 118, 104, 1, 2, 33, 80, 72 };
        }

        /// <summary>
        /// The compass ball, its click area and its needles.
        /// </summary>
        public static class Compass
        {
            /// <summary>
            /// change_sprite's x.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:171 change_sprite(level[2], 0x5E, 0x33, 0x34, 0x10)")]
            public const int Left = 0x5E;

            /// <summary>
            /// 199 - 0x33.
            /// </summary>
            [Derived("199 - 0x33")]
            public const int Top = 199 - 0x33;

            /// <summary>
            /// Its click area's left, 0x5B = 91.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:142 input_addmouse(0x5B, 0x22, 0x94, 0x34, 0, 1, print_info)")]
            public const int ClickLeft = 0x5B;

            /// <summary>
            /// 0x22 = 34 from the bottom.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:142 input_addmouse(0x5B, 0x22, 0x94, 0x34, 0, 1, print_info)")]
            public const int ClickBottomY = 0x22;

            /// <summary>
            /// 0x94 = 148 on its right.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:142 input_addmouse(0x5B, 0x22, 0x94, 0x34, 0, 1, print_info)")]
            public const int ClickRight = 0x94;

            /// <summary>
            /// 0x34 = 52.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:142 input_addmouse(0x5B, 0x22, 0x94, 0x34, 0, 1, print_info)")]
            public const int ClickTopY = 0x34;

            /// <summary>
            /// The needles' first picture (set_compass).
            /// </summary>
            [Exe("uw2 ui/PANELS.C:130-139 set_compass, 0x2059 + (dir & 3) and 0x205D + dir")]
            public const int FirstNeedle = 4;

            /// <summary>
            /// 120 on x and 43 on y before their own offsets: move_sprite(level[3],
            /// nedl_x[dir] + 0x78, nedl_y[dir] + 0x2B).
            /// </summary>
            [Exe("uw2 ui/PANELS.C:136 move_sprite(level[3], nedl_x[dir] + 0x78, ...)")]
            public const int NeedleBaseX = 0x78;

            /// <summary>
            /// The needles' base row.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:136 move_sprite(level[3], ..., nedl_y[dir] + 0x2B)")]
            public const int NeedleBaseY = 0x2B;

            /// <summary>
            /// A needle step.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:404 adjust_compass, slow_adjust bit 2 in update_screen")]
            public const float StepSeconds = 0.25f;

            /// <summary>No swing in world 8: set_screen_frame(2, 0) (INTERACT.C:103).</summary>
            [Exe("uw2 ui/INTERACT.C:103 if ((PlayerLevel - 1) / LEVELS_PER_WORLD != 8) set_screen_frame(2, v)")]
            public const int StillWorld = 8;

            /// <summary>Levels per world (include/level.h LEVELS_PER_WORLD).</summary>
            [Exe("uw2 LEVELS_PER_WORLD")]
            public const int LevelsPerWorld = 8;

            /// <summary>
            /// nedl_x: the needles' x offsets over the ball's 0x78.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:81 nedl_x")]
            public static readonly int[] NeedleX
                = { -5, -12, -18, -24, -26, -27, -20, -13,
                    -6, 2, 12, 16, 19, 16, 11, 3 };

            /// <summary>
            /// nedl_y: the needles' y offsets over the ball's 0x2B.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:82 nedl_y")]
            public static readonly int[] NeedleY
                = { 8, 8, 7, 5, 3, 2, -1, -2,
                    -3, -2, -1, 2, 3, 5, 7, 8 };
        }

        /// <summary>
        /// The gargoyle head's place.
        /// </summary>
        public static class GargoyleHead
        {
            /// <summary>
            /// Its head column from x 108.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the head's outline")]
            public const int Left = 108;

            /// <summary>
            /// Its top row.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4")]
            public const int Top = 0;

            /// <summary>
            /// 24 wide.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the first game's 24 x 18")]
            public const int Width = 24;

            /// <summary>
            /// 18 high.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4")]
            public const int Height = 18;

            /// <summary>
            /// Its place.
            /// </summary>
            [Derived("Left, Top, Width, Height")]
            public static readonly UWRectInt Place
                = new UWRectInt (Left, Top, Width, Height);
        }

        /// <summary>
        /// The compass' recess, from column 84 over 72 columns and 21 rows.
        /// </summary>
        public static class CompassRecess
        {
            /// <summary>
            /// The hollow's outline: from column 84.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the recess's outline")]
            public const int Left = 84;

            /// <summary>
            /// The rim's first row.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the rim's top row")]
            public const int Top = 145;

            /// <summary>
            /// 72 columns, to 155.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to column 155")]
            public const int Width = 72;

            /// <summary>
            /// 21 rows, to 165 - the scroll's black line under it.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to row 165, the scroll's black line under it")]
            public const int Height = 21;

            /// <summary>
            /// Its place.
            /// </summary>
            [Derived("Left, Top, Width, Height")]
            public static readonly UWRectInt Place
                = new UWRectInt (Left, Top, Width, Height);
        }

        /// <summary>
        /// The rune tablet's hollow, its outline's black line on column 174.
        /// </summary>
        public static class RuneHollow
        {
            /// <summary>
            /// The outline: its black line on column 174, as the right one's
            /// on 223.
            /// </summary>
            [UserTuned("2026-11-23, the outline's black line at column 174, as the right one at 223")]
            public const int Left = 174;

            /// <summary>
            /// The outline's top row.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the outline's top row")]
            public const int Top = 148;

            /// <summary>
            /// 50 columns, to 223.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to column 223")]
            public const int Width = 50;

            /// <summary>
            /// 18 rows to 165, the lip above the scroll's black.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to row 165")]
            public const int Height = 18;

            /// <summary>
            /// The runes' first left, RedispRune's rune_x[0].
            /// </summary>
            [Derived("Runes.ShelfX[0]")]
            public const int RuneLeft = 179;

            /// <summary>
            /// The runes' top row.
            /// </summary>
            [Derived("199 - Runes.ShelfY")]
            public const int RuneTop = 199 - Runes.ShelfY;

            /// <summary>RedispRune's rune_x[1] - rune_x[0].</summary>
            [Derived("Runes.ShelfX[1] - Runes.ShelfX[0]")]
            public const int RunePitch = 14;

            /// <summary>
            /// The outline's place.
            /// </summary>
            [Derived("Left, Top, Width, Height")]
            public static readonly UWRectInt Place
                = new UWRectInt (Left, Top, Width, Height);
        }

        /// <summary>
        /// The ledge's run, from the frame's left edge over 21 rows.
        /// </summary>
        public static class Ledge
        {
            /// <summary>
            /// The ledge's extent, from the frame's left edge.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the frame's left edge")]
            public const int Left = 0;

            /// <summary>
            /// Its top row.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the ledge's top row")]
            public const int Top = 145;

            /// <summary>
            /// 242 wide, to column 241 - the flasks' stone starts at 242.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to column 241, the flasks' stone from 242")]
            public const int Width = 242;

            /// <summary>
            /// 21 rows, to 165.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to row 165")]
            public const int Height = 21;

            /// <summary>
            /// The left bevel's columns, 0 to 11.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the bevel's columns 0 to 11")]
            public const int LeftCap = 12;

            /// <summary>
            /// The right bevel's columns, 227 to 241.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the bevel's columns 227 to 241")]
            public const int RightCap = 15;

            /// <summary>
            /// The ledge's placement.
            /// </summary>
            [Derived("Left, Top, Width, Height")]
            public static readonly UWRectInt Place
                = new UWRectInt (Left, Top, Width, Height);
        }

        /// <summary>
        /// The spell list's hollow: its black outline at column 16.
        /// </summary>
        public static class SpellHollow
        {
            /// <summary>
            /// The outline: its black outline at column 16.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the outline's black line at column 16")]
            public const int Left = 16;

            /// <summary>
            /// The outline's top row.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the outline's top row")]
            public const int Top = 148;

            /// <summary>
            /// 50 wide to the black line at column 65.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to the black line at column 65")]
            public const int Width = 50;

            /// <summary>
            /// 18 high to 165: the lip above the scroll's black.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to row 165")]
            public const int Height = 18;

            /// <summary>
            /// The outline's place.
            /// </summary>
            [Derived("Left, Top, Width, Height")]
            public static readonly UWRectInt Place
                = new UWRectInt (Left, Top, Width, Height);
        }

        /// <summary>
        /// The scroll's picture across the frame: 224 wide over 33 rows from
        /// row 167, from column 8 to 231.
        /// </summary>
        public static class ScrollPicture
        {
            /// <summary>
            /// Its placement: from column 8.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the left knobs from column 8")]
            public const int Left = 8;

            /// <summary>
            /// The top rod's row.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, the top rod's row")]
            public const int Top = 167;

            /// <summary>
            /// Its placement: to 231, where the right end's outer column sits.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to the right knobs' column 231")]
            public const int Width = 224;

            /// <summary>
            /// Its rows, to 199.
            /// </summary>
            [Measured("UW2 BYT.ARK block 4, to row 199")]
            public const int Height = 33;

            /// <summary>
            /// Its placement.
            /// </summary>
            [Derived("Left, Top, Width, Height")]
            public static readonly UWRectInt Place
                = new UWRectInt (Left, Top, Width, Height);
        }

        /// <summary>
        /// The screen's own takes by crop: the leather, the marble, the stone,
        /// the bronze and the pattern walls.
        /// </summary>
        public static class BackSources
        {
            /// <summary>
            /// The leather: the scroll's rods and knobs.
            /// </summary>
            [UserTuned("2026-11-24, the scroll's rods and knobs (B2 of the sheet)")]
            public static readonly UWRectInt Leather
                = new UWRectInt (8, 167, 224, 33);

            /// <summary>
            /// The marble: the ledge between the spells' and the compass's hollows.
            /// </summary>
            [UserTuned("2026-11-24, the ledge between the spells' and the compass's hollows (M1)")]
            public static readonly UWRectInt Marble
                = new UWRectInt (70, 150, 14, 15);

            /// <summary>
            /// The stone: the compass hollow's inside.
            /// </summary>
            [UserTuned("2026-11-24, the compass hollow's inside (S1)")]
            public static readonly UWRectInt Stone
                = new UWRectInt (86, 150, 68, 14);

            /// <summary>
            /// The bronze: the compass's gold.
            /// </summary>
            [UserTuned("2026-11-24, the compass's gold (B1)")]
            public static readonly UWRectInt Bronze
                = new UWRectInt (94, 148, 52, 16);

            /// <summary>
            /// The pattern walls, T64.TR's 209, 62 and 88.
            /// </summary>
            [UserTuned("2026-11-24, T64.TR 209, 62, 88 for rock, blots, marble")]
            public static readonly int[] PatternWalls = { -1, 209, 62, 88 };
        }

        /// <summary>
        /// The watching eyes.
        /// </summary>
        public static class Eyes
        {
            /// <summary>
            /// At 110 = 0x6E.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:175 change_sprite(eyes, 0x6E, 0xC3, 1, 1)")]
            public const int Left = 0x6E;

            /// <summary>
            /// 199 - 0xC3 = 4.
            /// </summary>
            [Derived("199 - 0xC3")]
            public const int Top = 199 - 0xC3;

            /// <summary>
            /// pic = eyes_seq[eyes_frame++] + (setting[7] - 1) * 3.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:504 eyes_seq[eyes_frame++] + (setting[7] - 1) * 3")]
            public const int PicturesPerCondition = 3;

            /// <summary>
            /// The frame the eyes hold on.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:500 eyes_frame == 3 && wait < 0x10")]
            public const int HoldFrame = 3;

            /// <summary>
            /// Its hold: 16 steps.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:500 eyes_frame == 3 && wait < 0x10")]
            public const int HoldSteps = 16;

            /// <summary>
            /// A step: changed only when now >> 6 does.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:287 update_screen, the slow elements when now >> 6 changes")]
            public const float StepSeconds = 0.25f;

            /// <summary>
            /// The blink cycle, eyes_seq[5] = { 0x2080, 0x2081, 0x2082, 0x2081, 0x2080 }.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:96 eyes_seq[5] = { 0x2080, 0x2081, 0x2082, 0x2081, 0x2080 }")]
            public static readonly int[] Blink = { 1, 2, 3, 2, 1 };
        }

        /// <summary>
        /// The vitality and mana flasks.
        /// </summary>
        public static class Flasks
        {
            /// <summary>
            /// FL_X[0], the left flask.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:76 FL_X[0]")]
            public const int HealthLeft = 248;

            /// <summary>
            /// FL_X[1], the right flask.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:76 FL_X[1]")]
            public const int ManaLeft = 288;

            /// <summary>
            /// 199 - 0x43.
            /// </summary>
            [Derived("199 - 0x43, set_flask's pic_to_screen(0x2057, FL_X, 0x43)")]
            public const int Top = 199 - 0x43;

            /// <summary>
            /// val * 12 / max, at most 12 (set_screen_frame).
            /// </summary>
            [Exe("uw2 ui/PANELS.C:220-223 set_screen_frame, val * 12 / max, at most 12")]
            public const int Levels = 12;

            /// <summary>
            /// The vitality flask's first picture.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:115 set_flask, 0x200C")]
            public const int HealthFirst = 0;

            /// <summary>
            /// The poisoned vitality flask's first picture.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:115 set_flask, 0x203E when poisoned")]
            public const int PoisonFirst = 50;

            /// <summary>
            /// The mana flask's first picture.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:117 set_flask, 0x2025")]
            public const int ManaFirst = 25;

            /// <summary>
            /// The empty flask's picture.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:120 set_flask, pic_to_screen(0x2057, ...)")]
            public const int Empty = 75;

            /// <summary>
            /// The bubbles: the fill's first picture + 0xD.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:347 bub_frame = { 0x2019, 0x2032 }, 362 0x204B: the fill's first + 0xD")]
            public const int BubbleOffset = 13;

            /// <summary>
            /// The bubbles' glass mask.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:398 draw_mask(mask_spr, 0x2058)")]
            public const int BubbleGlass = 76;

            /// <summary>
            /// change_sprite(bub_spr, 0, 0, 0x18, 4): 24 wide.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:338 change_sprite(bub_spr, 0, 0, 0x18, 4)")]
            public const int BubbleWidth = 24;

            /// <summary>
            /// change_sprite(bub_spr, 0, 0, 0x18, 4): 4 rows.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:338 change_sprite(bub_spr, 0, 0, 0x18, 4)")]
            public const int BubbleRows = 4;

            /// <summary>
            /// The liquid's rows, liquid_y.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:77 liquid_y")]
            public static readonly int[] LiquidY
                = { 37, 41, 43, 45, 47, 49, 51, 52, 53, 54, 56, 58, 60, 62 };
        }

        /// <summary>
        /// The inventory panel: the map items, the weight, the open bag, the
        /// arrows and every display's picture and click area.
        /// </summary>
        public static class Inventory
        {
            /// <summary>
            /// 0x13A.
            /// </summary>
            [Exe("uw2 include/object.h ITEM_MAP 0x13A, obj/USEITEMS.C:465")]
            public const int MapObject = 314;

            /// <summary>
            /// Game string 0x8E.
            /// </summary>
            [Exe("uw2 obj/USEITEMS.C:467 game_sprint(0x8E)")]
            public const int UnrollString = 142;

            /// <summary>
            /// 0x139, one below MapObject.
            /// </summary>
            [Exe("uw2 include/items.h ITEM_BIT_OF_A_MAP 0x139, obj/USEITEMS.C:470")]
            public const int BitOfMapObject = 313;

            /// <summary>
            /// 0x47. A scrap's level is its quality plus 71, so quality 2 gives 73.
            /// </summary>
            [Exe("uw2 obj/USEITEMS.C UseBook scrap = OBJ_QUALITY(obj) + 0x47")]
            public const int ScrapFirstLevel = 71;

            /// <summary>
            /// 0xFF keeps only a link's low byte, so a link of 0x1234 reads as 0x34.
            /// </summary>
            [Exe("uw2 obj/USEITEMS.C UseBook link = OBJ_LINK(obj) & 0xFF")]
            public const int ScrapSectionsMask = 255;

            /// <summary>
            /// 0x200, the value UseBook writes into a scrap's link.
            /// </summary>
            [Exe("uw2 obj/USEITEMS.C UseBook obj->ol.f.link = LINK_SPECIAL")]
            public const int ScrapCopiedLink = 512;

            [Exe("uw2 obj/USEITEMS.C UseBook game_sprint(9)")]
            public const int ScrapCopiedString = 9;

            [Exe("uw2 obj/USEITEMS.C UseBook game_sprint(0xA)")]
            public const int NoMapString = 10;

            /// <summary>
            /// Displays 6 to 19 inclusive, fourteen in all. Display 20 is the open bag, and 21 and
            /// 22 are the arrows.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:362, 369, 804 displayInventoryArray(6, 7), (10, 11), (6, 0x16)")]
            public const int FirstItemDisplay = 6;

            /// <summary>
            /// DisplayToSlot[19] is 18.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:78 DISPLAY_TO_SLOT, display 19 is slot 18, the backpack's last")]
            public const int LastItemDisplay = 19;

            /// <summary>
            /// An armour type above 14 always draws with condition 3, whatever its own.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:348 if (type > 14) q = 3")]
            public const int LastConditionedType = 14;

            /// <summary>
            /// Each condition owns 15 pictures, picture = type + condition * 15, so type 4 in
            /// condition 2 is picture 34.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:355 type += q * 15")]
            public const int ArmourPicturesPerCondition = 15;

            /// <summary>
            /// 0x129. The weight's x is 305 + 8 - width / 2, so a 12-wide figure starts at 307.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:878 string_to_screen(buf, 8 - width / 2 + 0x129, 0x8F)")]
            public const int WeightCentreX = 305;

            /// <summary>
            /// The engine counts rows up from the bottom of the 200-row screen, and 199 - y turns
            /// them into rows counted down: here 199 - 0x8F = 56. Every Derived "199 - value" in
            /// this file is the same turn.
            /// </summary>
            [Derived("199 - 0x8F")]
            public const int WeightTop = 199 - 0x8F;

            [Exe("uw2 inv/INVPANEL.C:876 *foreground_color = 0x88")]
            public const int WeightColour = 136;

            /// <summary>
            /// 0xEE. The bag's back is drawn 0x2B by 0x4C from here.
            /// </summary>
            [Exe("uw2 inv/BAGS.C:299 pic_to_screen(0x2073, 0xEE, 0x7A, 0x2B, 0x4C)")]
            public const int OpenBagBackLeft = 238;

            /// <summary>
            /// 199 - 0x7A = 77.
            /// </summary>
            [Derived("199 - 0x7A")]
            public const int OpenBagBackTop = 199 - 0x7A;

            /// <summary>
            /// 0x2073 - 0x206D = 6, the picture's index within INV.GR.
            /// </summary>
            [Exe("uw2 inv/BAGS.C:299 0x2073, INV.GR's first 0x206D")]
            public const int OpenBagBackPicture = 6;

            /// <summary>
            /// DisplayToSlot[20] is 19, one past the last slot an item display reaches.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:78 DISPLAY_TO_SLOT, display 20 is slot 19")]
            public const int OpenBagDisplay = 20;

            /// <summary>
            /// 0x15 scrolls up and 0x16 down. Both lie past DisplayToSlot's end, so neither maps to
            /// a slot.
            /// </summary>
            [Exe("uw2 inv/BAGS.C:60-64 DoSpecialActions 0x15 up, 0x16 down")]
            public const int UpArrowDisplay = 21;

            [Exe("uw2 inv/BAGS.C:60-64 DoSpecialActions 0x15 up, 0x16 down")]
            public const int DownArrowDisplay = 22;

            /// <summary>
            /// BUTTONS.GR numbers start at 0x1000: 0x101B - 0x1000 = 27, and 28 for the down arrow.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:394-398 DisplayInvObject, 0x101B and 0x101C, BUTTONS.GR from 0x1000")]
            public const int UpArrowPicture = 27;

            [Exe("uw2 inv/INVPANEL.C:394-398 DisplayInvObject, 0x101B and 0x101C, BUTTONS.GR from 0x1000")]
            public const int DownArrowPicture = 28;

            /// <summary>
            /// One scroll moves the contents by four slots, the width of one row of item displays:
            /// slot 20 takes what was in 24.
            /// </summary>
            [Exe("uw2 inv/BAGS.C:354 ScrollItemsUp, Inventory[20] = Inventory[24]")]
            public const int ScrollStep = 4;

            [Exe("uw2 inv/INVPANEL.C:848-853 displayInventoryArray")]
            public const int CountColour = 2;

            /// <summary>
            /// Indexed by display number 0 to 22. All eight InvDisplay arrays have 23 entries and
            /// must stay in step.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, x")]
            public static readonly int[] PictureX
                = { 258, 266, 265, 260, 259, 264, 243, 292, 241, 295, 253, 283,
                    239, 258, 277, 296, 239, 258, 277, 296, 239, 294, 304 };

            /// <summary>
            /// Counted up like the engine's rows, so display 6's 187 is row 199 - 187 = 12 counted
            /// down.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, y counted up")]
            public static readonly int[] PictureY
                = { 191, 178, 192, 179, 160, 136, 187, 187, 165, 165, 149, 149,
                    118, 118, 118, 118, 100, 100, 100, 100, 138, 133, 133 };

            /// <summary>
            /// Item displays are 16 square. The arrows, 21 and 22, are 8 wide by 10 high.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, w")]
            public static readonly int[] PictureWidth
                = { 36, 19, 20, 33, 33, 21, 16, 16, 16, 16, 16, 16,
                    16, 16, 16, 16, 16, 16, 16, 16, 16, 8, 8 };

            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, h")]
            public static readonly int[] PictureHeight
                = { 69, 50, 20, 44, 12, 13, 16, 16, 16, 16, 16, 16,
                    16, 16, 16, 16, 16, 16, 16, 16, 16, 10, 10 };

            /// <summary>
            /// Entry 0 is zero on all four sides, unlike every other display.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, left")]
            public static readonly int[] HitLeft
                = { 0, 267, 267, 261, 261, 261, 242, 291, 240, 294, 239, 284,
                    238, 257, 276, 295, 238, 257, 276, 295, 238, 293, 303 };

            /// <summary>
            /// Counted up, so each top lies above its bottom: display 6 spans rows 173 to 190.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, top")]
            public static readonly int[] HitTop
                = { 0, 147, 194, 177, 159, 133, 190, 190, 168, 168, 150, 150,
                    121, 121, 121, 121, 103, 103, 103, 103, 140, 133, 133 };

            /// <summary>
            /// Display 6 spans columns 242 to 259, two wider than its 16-wide picture.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, right")]
            public static readonly int[] HitRight
                = { 0, 283, 284, 289, 289, 289, 259, 308, 257, 311, 266, 310,
                    255, 274, 293, 312, 255, 274, 293, 312, 255, 302, 312 };

            [Exe("uw2 inv/INVPANEL.C:51-75 InvDisplay, bottom")]
            public static readonly int[] HitBottom
                = { 0, 134, 178, 160, 147, 122, 173, 173, 149, 149, 139, 133,
                    104, 104, 104, 104, 86, 86, 86, 86, 123, 124, 124 };

            /// <summary>
            /// 21 entries, displays 0 to 20. Displays 0 and 3 both give slot 1, and the arrow
            /// displays 21 and 22 have no entry.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:78 DISPLAY_TO_SLOT")]
            public static readonly int[] DisplayToSlot
                = { 1, 3, 0, 1, 2, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14,
                    15, 16, 17, 18, 19 };

            /// <summary>
            /// The five worn displays, in the engine's ArmorSlots order rather than by number.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:92 ArmorSlots")]
            public static readonly int[] ArmourDisplays = { 1, 3, 5, 4, 2 };
        }

        /// <summary>
        /// The panel's slide between its pages, with the chain.
        /// </summary>
        public static class PanelSlide
        {
            [Exe("uw2 ui/PANELS.C:843 pbuf.frame == 0x14")]
            public const int Frames = 20;

            /// <summary>
            /// The first ten of the slide's twenty frames.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:824-825 frame <= 10: vcopy")]
            public const int OutFrames = 10;

            /// <summary>
            /// Eight columns a frame: at frame 12 the copy is (20 - 12) * 8 = 64 columns.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:825, 836 vcopy to 0xF4 from 0xEC; (0x14 - frame) * 8")]
            public const int StepColumns = 8;

            /// <summary>
            /// now &gt;&gt; 5 changes every 32 ticks of 1/256 s, which is 0.125 s.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:287 update_screen, the fast ones when now >> 5 changes")]
            public const float FrameSeconds = 0.125f;

            [Exe("uw2 ui/PANELS.C:822 pic_to_screen(frame, 0x110, 0x50, 1, 1)")]
            public const int ChainLeft = 272;

            /// <summary>
            /// 199 - 0x50 = 119.
            /// </summary>
            [Derived("199 - 0x50")]
            public const int ChainTop = 199 - 0x50;

            [Exe("uw2 ui/PANELS.C:841 set_the_color(1)")]
            public const int StripColour = 1;

            /// <summary>
            /// Each entry satisfies frame % 3 == 1.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:816-820 frame % 3 == 1: 0x2089 + frame / 3, 0x208A + (frame - 10) / 3")]
            public static readonly int[] ChainFrames = { 1, 4, 13, 16 };
        }

        /// <summary>
        /// The rune bag, the rune shelf and the active spells.
        /// </summary>
        public static class Runes
        {
            [Exe("uw2 ui/PANELS.C:101 panel_dispatch[1] RedispRune")]
            public const int PanelPage = 1;

            [Exe("uw2 include/items.h:118 FIRST_RUNESTONE")]
            public const int FirstRunestone = 232;

            /// <summary>
            /// x = (rune &amp; 3) * 18 + 241, so rune 6 sits at 2 * 18 + 241 = 277, four runes to a
            /// row.
            /// </summary>
            [Exe("uw2 combat/RUNES.C:65 ShowRune, (rune & 3) * 0x12 + 0xF1")]
            public const int Left = 241;

            [Exe("uw2 combat/RUNES.C:65 ShowRune, (rune & 3) * 0x12")]
            public const int StepX = 18;

            /// <summary>
            /// y = 188 - (rune &gt;&gt; 2) * 15, counted up: rune 6 is on row 173.
            /// </summary>
            [Exe("uw2 combat/RUNES.C:65 ShowRune, 0xBC - (rune >> 2) * 0xF")]
            public const int TopY = 188;

            [Exe("uw2 combat/RUNES.C:65 ShowRune, 0xBC - (rune >> 2) * 0xF")]
            public const int StepY = 15;

            /// <summary>
            /// A click below row 18 of the bag clears the shelf instead of picking a rune.
            /// </summary>
            [Exe("uw2 combat/RUNES.C:101 mous_in_rune, inplist->y < 0x12 clears the shelf")]
            public const int ClearStrip = 18;

            /// <summary>
            /// A click's rune index is 20 - ((y - 18) / 15 &lt;&lt; 2) + x / 18. At y 40, x 40 that
            /// is 20 - 4 + 2 = 18.
            /// </summary>
            [Exe("uw2 combat/RUNES.C:104 mous_in_rune, 0x14 - ((y - 0x12) / 0xF << 2) + x / 0x12")]
            public const int TopRowFirst = 20;

            /// <summary>
            /// 0x32 counted up, so the shelf's top row is 199 - 50 = 149, the value
            /// RuneHollow.RuneTop is built on.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:718 change_sprite(spr[i], rune_x[i], 0x32, 0x10, 0x10)")]
            public const int ShelfY = 50;

            /// <summary>
            /// 0x37, five rows above the shelf's 0x32. Active spells use 16 by 18 sprites.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:742 change_sprite(spr[i], spell_x[i], 0x37, 0x10, 0x12)")]
            public const int SpellY = 55;

            /// <summary>
            /// 0x1E in all three places means no spell.
            /// </summary>
            [Exe("uw2 game/PLAYDATA.C:284 memset(out, 0x1E, 3), no icon")]
            public const int NoSpellPicture = 30;

            /// <summary>
            /// 0x11 to 0x42, over the same rows 0x22 to 0x34 as the cast area.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:141 input_addmouse(0x11, 0x22, 0x42, 0x34, ..., try_clear)")]
            public const int ActiveLeft = 17;

            [Exe("uw2 ui/GAMESCR.C:141 input_addmouse(0x11, 0x22, 0x42, 0x34, ..., try_clear)")]
            public const int ActiveRight = 66;

            /// <summary>
            /// Name = active spell + 0x180 in block 6, so spell 5 reads string 389.
            /// </summary>
            [Exe("uw2 combat/RUNES.C:148 active[idx] + 0x180 | STR_SPELLS")]
            public const int ActiveSpellNames = 384;

            [Exe("uw2 combat/RUNES.C:148 STR_SPELLS, block 6")]
            public const int SpellNamesBlock = 6;

            /// <summary>
            /// Stability string = stab + 0x97, so stab 3 reads string 154.
            /// </summary>
            [Exe("uw2 combat/RUNES.C:156 game_sprint(stab + 0x97)")]
            public const int StabilityWords = 151;

            /// <summary>
            /// The checks run in order: a stab of 2 or less takes the first wording, 3 to 10 the
            /// next.
            /// </summary>
            [Exe("uw2 combat/RUNES.C:150 stab <= 2")]
            public const int NearlyDoneUpTo = 2;

            [Exe("uw2 combat/RUNES.C:152 stab <= 10")]
            public const int UnstableUpTo = 10;

            /// <summary>
            /// 0xA9 to 0xDF, over rows 34 to 52 counted up, which are rows 147 to 165 counted down.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:140 input_addmouse(0xA9, 0x22, 0xDF, 0x34, ..., try_cast)")]
            public const int CastLeft = 169;

            [Exe("uw2 ui/GAMESCR.C:140 input_addmouse(0xA9, 0x22, 0xDF, 0x34, ..., try_cast)")]
            public const int CastRight = 223;

            [Exe("uw2 ui/GAMESCR.C:140 input_addmouse(0xA9, 0x22, 0xDF, 0x34, ..., try_cast)")]
            public const int CastBottomY = 34;

            [Exe("uw2 ui/GAMESCR.C:140 input_addmouse(0xA9, 0x22, 0xDF, 0x34, ..., try_cast)")]
            public const int CastTopY = 52;

            /// <summary>
            /// Fourteen apart. RuneHollow.RuneLeft and RunePitch repeat 179 and 193 - 179, so they
            /// have to follow any change here.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:99 rune_x")]
            public static readonly int[] ShelfX = { 179, 193, 207 };

            /// <summary>
            /// Right to left, 14 apart: the first active spell is the rightmost.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:100 spell_x")]
            public static readonly int[] SpellX = { 47, 33, 19 };

            [Exe("uw2 game/PLAYDATA.C:275 spell_class_values")]
            public static readonly int[] SpellClassFirst
                = { 20, 255, 19, 5, 128, 128, 128, 128, 128, 128, 128, 17,
                    128, 128, 128, 128 };
        }

        /// <summary>
        /// The options panel: its buttons, pictures and messages.
        /// </summary>
        public static class Options
        {
            [Exe("uw2 ui/WRAPPER.C:428 copy_rectangle(0xEC, 0xC2, 0x50, 0x74, 4, 0xC6, 1)")]
            public const int Left = 236;

            /// <summary>
            /// 199 - 0xC2 = 5, so the 116-row panel spans rows 5 to 120.
            /// </summary>
            [Derived("199 - 0xC2")]
            public const int Top = 199 - 0xC2;

            [Exe("uw2 ui/WRAPPER.C:428 copy_rectangle(0xEC, 0xC2, 0x50, 0x74, 4, 0xC6, 1)")]
            public const int Width = 80;

            [Exe("uw2 ui/WRAPPER.C:428 copy_rectangle(0xEC, 0xC2, 0x50, 0x74, 4, 0xC6, 1)")]
            public const int Height = 116;

            /// <summary>
            /// Button b starts at 0xC2 - b * 16 - 2, counted up. Button 2 is at 194 - 32 - 2 = 160,
            /// which is row 39 counted down.
            /// </summary>
            [Exe("uw2 ui/WRAPPER.C:439 draw_button, copy_rectangle(0xEC, 0xC2 - (b << 4) - 2, 0x4F, 0x10, ...)")]
            public const int ButtonWidth = 79;

            [Exe("uw2 ui/WRAPPER.C:439 draw_button, copy_rectangle(0xEC, 0xC2 - (b << 4) - 2, 0x4F, 0x10, ...)")]
            public const int ButtonHeight = 16;

            [Exe("uw2 ui/WRAPPER.C:439 draw_button, 0xC2 - (b << 4) - 2")]
            public const int ButtonOffset = 2;

            [Exe("uw2 ui/WRAPPER.C:439 draw_button, b << 4")]
            public const int ButtonStep = 16;

            /// <summary>
            /// Unlit pictures 3 to 7 and lit ones 8 to 12, one pair per button.
            /// </summary>
            [Exe("uw2 ui/WRAPPER.C:476 reload_gr_vpic(0x20C3, \"optbtns\", unhilit_pics[n]), :60 { 3, 4, 5, 6, 7 }")]
            public const int FirstUnlitPicture = 3;

            [Exe("uw2 ui/WRAPPER.C:478 reload_gr_vpic(0x20C3, \"optbtns\", hilit_pics[n]), :59 { 8, 9, 10, 11, 12 }")]
            public const int FirstLitPicture = 8;

            /// <summary>
            /// Message row r sits at 0x4F - r * 16 = 79 - 16r, counted up.
            /// </summary>
            [Exe("uw2 ui/WRAPPER.C:343 load_message, 0x4F - (row << 4)")]
            public const int MessageStep = 16;

            [Exe("uw2 ui/WRAPPER.C:481 reload_gr_vpic(0x20C4, \"optbtns\", 0xE)")]
            public const int SoundTitlePicture = 14;

            [Exe("uw2 ui/WRAPPER.C:484 copy_rectangle(4, 0xB4, 0x4F, 0x10, 4, 0x2F, 0x63)")]
            public const int SoundTitleRow = 32;

            /// <summary>
            /// (0xC6 - 0xB4 - 2) / 16 = (198 - 180 - 2) / 16 = 1, so the sound title takes button
            /// 1's place.
            /// </summary>
            [Derived("(0xC6 - 0xB4 - ButtonOffset) / ButtonStep")]
            public const int SoundTitleButton
                = (0xC6 - 0xB4 - ButtonOffset) / ButtonStep;

            [Exe("uw2 ui/WRAPPER.C:101 reload_gr_vpic(0x20C1, \"optbtns\", 2)")]
            public const int OpenBarPicture = 2;

            /// <summary>
            /// A click is made relative first, x less 236 and y less 78, before finding its button.
            /// </summary>
            [Exe("uw2 ui/WRAPPER.C:413-416 get_buttonreg_button, x -= 0xEC")]
            public const int AreaLeft = 236;

            [Exe("uw2 ui/WRAPPER.C:413-416 get_buttonreg_button, y -= 0x4E")]
            public const int AreaBottomY = 78;

            /// <summary>
            /// 0xAE. FirstOutcomeString shares it: outcome msg reads 174 + msg.
            /// </summary>
            [Exe("uw2 ui/ICONS.C:160 game_sprint(0xAE)")]
            public const int NotNowString = 174;

            [Exe("uw2 game/GAMEWRAP.C:221 game_sprint(msg + 0xAE)")]
            public const int FirstOutcomeString = 174;

            [Exe("uw2 game/GAMEWRAP.C:176 game_sprint(0x120)")]
            public const int DescriptionsString = 288;

            [Exe("uw2 game/GAMEWRAP.C:262 game_sprint(0xB7)")]
            public const int DescriptionPromptString = 183;

            /// <summary>
            /// 0x1E characters at most.
            /// </summary>
            [Exe("uw2 game/GAMEWRAP.C:263 wdialog(0, desc, desc, 1, 0x1E)")]
            public const int DescriptionLength = 30;

            /// <summary>
            /// Indexed by message, 0 to 4. Entries 0 and 2 hold -1 rather than a picture number.
            /// </summary>
            [Exe("uw2 ui/WRAPPER.C:61 message_pics[5] = { -1, 13, -1, 14, 15 }")]
            public static readonly int[] MessagePictures = { -1, 13, -1, 14, 15 };
        }

        /// <summary>
        /// The main menu: its buttons, captions and save list.
        /// </summary>
        public static class MainMenu
        {
            /// <summary>
            /// The starting selection is button 1 when no saves were found and button 3 when any
            /// were.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:141 sel = found == 0 ? 1 : 3")]
            public const int LitWithoutSaves = 1;

            [Exe("uw2 ui/MAINMENU.C:141 sel = found == 0 ? 1 : 3")]
            public const int LitWithSaves = 3;

            /// <summary>
            /// Quick palette 2. The Measured caption colours below were read on it.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:160 read_quikpal(2, pal)")]
            public const int Palette = 2;

            /// <summary>
            /// Ink 7 for the selected name and 0xCD for the others.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:103 *foreground_color = 7")]
            public const int ListLitColour = 7;

            [Exe("uw2 ui/MAINMENU.C:106 *foreground_color = 0xCD")]
            public const int ListColour = 205;

            /// <summary>
            /// x = 160 - width / 2, so a 60-wide name starts at 130.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:111 string_to_screen(s[i], 0xA0 - w / 2, 100 - i * 0x16)")]
            public const int ListCentre = 160;

            /// <summary>
            /// Name i sits at row 100 - 22 * i, counted up: the third, i = 2, at 56.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:111 100 - i * 0x16")]
            public const int ListTop = 100;

            [Exe("uw2 ui/MAINMENU.C:111 100 - i * 0x16")]
            public const int ListStep = 22;

            /// <summary>
            /// 0x13E. The loop measures the name again until it is at most 318 wide.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:109 while ((w = string_width(s[i])) > 0x13E)")]
            public const int ListWidth = 318;

            /// <summary>
            /// The same index as ListColour.
            /// </summary>
            [Measured("OPBTN.GR 0, 2, 4, 6 on palette 2: the idle letters' most frequent colour")]
            public const int CaptionColour = 205;

            [Measured("OPBTN.GR 1, 3, 5, 7 on palette 2: the lit letters' light lavender (184,184,204), 123 pixels on button 1")]
            public const int CaptionLitColour = 152;

            [Measured("OPBTN.GR 0, 2, 4, 6 on palette 2: the light edge (188,188,188), mostly two left and one below the ink")]
            public const int CaptionEdge = 196;

            [Measured("OPBTN.GR 1, 3, 5, 7 on palette 2: the dark red edge (60,0,0), one or two left and one below the ink")]
            public const int CaptionLitEdge = 37;

            [Exe("uw2 ui/MAINMENU.C:382 get_string(0x311)")]
            public const int ReenterString = 273;

            /// <summary>
            /// x = (320 - width) / 2 + 10, so a 100-wide line starts at 120.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:386 string_to_screen(msg, (0x140 - string_width(msg)) / 2 + 10, 0x5A)")]
            public const int ReenterShift = 10;

            [Exe("uw2 ui/MAINMENU.C:386 string_to_screen(msg, ..., 0x5A)")]
            public const int ReenterY = 90;

            /// <summary>
            /// 0x62, 0x51, 0x48, 0x55. ButtonY holds the second halves of the same pairs in the
            /// same order.
            /// </summary>
            [Exe("uw2 ui/MAINMENU.C:131-136 btns[4] = { 0x62, 0x76 }, { 0x51, 0x5F }, { 0x48, 0x47 }, { 0x55, 0x2E }")]
            public static readonly int[] ButtonX = { 98, 81, 72, 85 };

            [Exe("uw2 ui/MAINMENU.C:131-136 btns[4]")]
            public static readonly int[] ButtonY = { 118, 95, 71, 46 };

            /// <summary>
            /// Offsets left of the ink. Only 1 is used, though the edges also lie 2 to the left.
            /// </summary>
            [Measured("OPBTN.GR on palette 2: the edges lie one and two pixels left of the ink, one row below; one taken")]
            public static readonly int[] CaptionEdgeLeft = { 1 };
        }

        /// <summary>
        /// The conversation screen: portraits, names, the history and answer
        /// scrolls, the edges and the barter slots.
        /// </summary>
        public static class Conversation
        {
            [Measured("UW2 BYT.ARK screen 2, the parchment's top and bottom rims")]
            public const int ParchmentRim = 6;

            [Measured("UW2 BYT.ARK screen 2, plain paper and rods")]
            public const int AnswersNarrowFrom = 40;

            [Measured("UW2 BYT.ARK screen 2, the knobs from the scroll's third row and to its third last")]
            public const int AnswersRim = 10;

            [Measured("BYT.ARK screens 2 and 4 compared")]
            public const int PanelLeft = 235;

            [Measured("BYT.ARK screens 2 and 4 compared")]
            public const int PanelBottom = 166;

            /// <summary>
            /// Both portraits share 0xC4, row 199 - 196 = 3 counted down.
            /// </summary>
            [Exe("uw2 conv/CONVERSE.C strt_converse show(2, 0xc4, ...)")]
            public const int NpcPortraitLeft = 2;

            [Exe("uw2 conv/CONVERSE.C strt_converse show(0xa8, 0xc4, ...)")]
            public const int PlayerPortraitLeft = 168;

            [Exe("uw2 conv/CONVERSE.C strt_converse show(.., 0xc4, ...)")]
            public const int PortraitY = 196;

            /// <summary>
            /// 0x47, 0x81 counted up, which is row 199 - 129 = 70 counted down.
            /// </summary>
            [Exe("uw2 conv/CONVERSE.C strt_converse string_to_screen(name, 0x47, 0x81)")]
            public const int NpcNameLeft = 71;

            [Exe("uw2 conv/CONVERSE.C strt_converse string_to_screen(name, 0x47, 0x81)")]
            public const int NpcNameY = 129;

            /// <summary>
            /// Right-aligned, x = 164 - width, so a 40-wide name starts at 124.
            /// </summary>
            [Exe("uw2 conv/CONVERSE.C strt_converse string_to_screen(name, 0xa4 - width, 0xc5)")]
            public const int PlayerNameRight = 164;

            [Exe("uw2 conv/CONVERSE.C strt_converse string_to_screen(name, 0xa4 - width, 0xc5)")]
            public const int PlayerNameY = 197;

            [Exe("uw2 conv/CONVERSE.C strt_converse *foreground_color = 0xc7")]
            public const int NameInk = 199;

            /// <summary>
            /// With HistoryWidth 193 a line runs to column 216, just before 0xDA = 218.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C npc_scroll")]
            public const int HistoryLeft = 24;

            [Exe("uw2 ui/SCROLL.C npc_scroll: a line ends before x 0xDA")]
            public const int HistoryWidth = 193;

            [Exe("uw2 ui/SCROLL.C npc_scroll")]
            public const int HistoryTopY = 118;

            /// <summary>
            /// Thirteen lines of 6 rows take 78 rows.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C scroll_print3, npc_scroll y0 0x28")]
            public const int HistoryLines = 13;

            [Exe("uw2 include/font FONT_5X6P")]
            public const int LineHeight = 6;

            /// <summary>
            /// 8 + 302 = 310, so the answers run to column 309.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C menu_scroll")]
            public const int AnswersLeft = 8;

            [Exe("uw2 ui/SCROLL.C menu_scroll")]
            public const int AnswersWidth = 302;

            [Exe("uw2 ui/SCROLL.C menu_scroll")]
            public const int AnswersTopRow = 30;

            /// <summary>
            /// 0x10 to 0xDF, over rows 1 to 0x1E counted up, which are rows 169 to 198 counted
            /// down.
            /// </summary>
            [Exe("uw2 game/PLAYER.C input_addmouse(0x10, 1, 0xDF, 0x1E, 0, 4, conv_play_menu)")]
            public const int AnswerClickLeft = 16;

            [Exe("uw2 game/PLAYER.C input_addmouse(0x10, 1, 0xDF, 0x1E, 0, 4, conv_play_menu)")]
            public const int AnswerClickRight = 223;

            [Exe("uw2 game/PLAYER.C input_addmouse(0x10, 1, 0xDF, 0x1E, 0, 4, conv_play_menu)")]
            public const int AnswerClickBottom = 1;

            /// <summary>
            /// Keys 1 to 5, one per answer.
            /// </summary>
            [Exe("uw2 game/PLAYER.C _input_addkey('1'..'5', conv_play_menu)")]
            public const int ChoiceKeys = 5;

            /// <summary>
            /// From spec_col, entries 0, 1 and 2 in turn.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C spec_col[0]")]
            public const int NpcInk = 117;

            [Exe("uw2 ui/SCROLL.C spec_col[1]")]
            public const int PlayerInk = 104;

            [Exe("uw2 ui/SCROLL.C spec_col[2]")]
            public const int NarratorInk = 1;

            [Exe("uw2 ui/SCROLLIO.C scroll_more *foreground_color = 0x12")]
            public const int MoreInk = 18;

            /// <summary>
            /// Edge i is drawn at y = 120 - i * 27 counted up, 5 wide and 27 high: edge 2 at 66.
            /// </summary>
            [Exe("uw2 ui/SCROLL.C draw_conv_edges pic_to_screen(.., 0x11, 0x78 - i * 0x1B, 0x1B, 5)")]
            public const int EdgeLeft = 17;

            [Exe("uw2 ui/SCROLL.C draw_conv_edges pic_to_screen(.., 0xDB, ...)")]
            public const int EdgeRight = 219;

            [Exe("uw2 ui/SCROLL.C draw_conv_edges")]
            public const int EdgeFirstY = 120;

            [Exe("uw2 ui/SCROLL.C draw_conv_edges")]
            public const int EdgeHeight = 27;

            /// <summary>
            /// x = (slot &amp; 1) * 19 + 75, so slot 3 is at 94 and the player's slot 3 at 143.
            /// </summary>
            [Exe("uw2 conv/BARTER.C (slot & 1) * 0x13 + 0x4B")]
            public const int NpcSlotLeft = 75;

            [Exe("uw2 conv/BARTER.C (slot & 1) * 0x13 + 0x7C")]
            public const int PlayerSlotLeft = 124;

            [Exe("uw2 conv/BARTER.C (slot & 1) * 0x13")]
            public const int SlotColumnStep = 19;

            /// <summary>
            /// y = 186 - slot / 2 * 18, counted up, so slot 3 is at 168.
            /// </summary>
            [Exe("uw2 conv/BARTER.C 0xBA - slot / 2 * 0x12")]
            public const int SlotTopY = 186;

            [Exe("uw2 conv/BARTER.C 0xBA - slot / 2 * 0x12")]
            public const int SlotRowStep = 18;

            /// <summary>
            /// A slot's click area reaches 16 past its start.
            /// </summary>
            [Exe("uw2 conv/BARTER.C play_slot_hit_abs + 0x10")]
            public const int SlotSize = 16;

            /// <summary>
            /// The count goes 3 right of and 1 below the slot's corner.
            /// </summary>
            [Exe("uw2 conv/BARTER.C drawTradeSlot string_to_screen(.., x + 3, y - 1)")]
            public const int CountRight = 3;

            [Exe("uw2 conv/BARTER.C drawTradeSlot string_to_screen(.., x + 3, y - 1)")]
            public const int CountDown = 1;

            [Exe("uw2 conv/BARTER.C drawTradeSlot *foreground_color = 2")]
            public const int CountInk = 2;

            /// <summary>
            /// x is 71 or 113, and a player's slot adds 49, giving 120 or 162.
            /// </summary>
            [Exe("uw2 conv/BARTER.C showSelection x = 0x47 or 0x71")]
            public const int MarkLeftColumn = 71;

            [Exe("uw2 conv/BARTER.C showSelection x = 0x47 or 0x71")]
            public const int MarkRightColumn = 113;

            [Exe("uw2 conv/BARTER.C showSelection x += 0x31")]
            public const int MarkPlayerStep = 49;

            /// <summary>
            /// y = 0xBC - slot / 2 * 18 - 10, so slot 0 gives the 178 here and slot 2 gives 188 -
            /// 18 - 10 = 160.
            /// </summary>
            [Exe("uw2 conv/BARTER.C showSelection y = 0xBC - slot / 2 * 0x12 - 10")]
            public const int MarkTopY = 178;

            /// <summary>
            /// The mark's inks: lit, its sides, its top, and 1 when off.
            /// </summary>
            [Exe("uw2 conv/BARTER.C showSelection")]
            public const int MarkLit = 33;

            [Exe("uw2 conv/BARTER.C showSelection")]
            public const int MarkLitSide = 35;

            [Exe("uw2 conv/BARTER.C showSelection")]
            public const int MarkLitTop = 36;

            [Exe("uw2 conv/BARTER.C showSelection")]
            public const int MarkOff = 1;

            /// <summary>
            /// 0x3F keeps the low six bits.
            /// </summary>
            [Exe("uw2 conv/CONVERSE.C strt_converse OBJ_INMAJOR(talking_to)")]
            public const int ClassMask = 63;

            /// <summary>
            /// 0x1F4 = 500 ticks of 1/256 s: 500 / 256 = 1.953125 s.
            /// </summary>
            [Exe("uw2 conv/CONVERSE.C Converse wait_time = 0x1f4")]
            public const float EndHoldSeconds = 1.953125f;

            [Measured("the first game's, per user on the original 2026-09-12")]
            public const float FadeSeconds = 1f;

            /// <summary>
            /// Rectangles are left, top, width and height in rows counted down. The header covers
            /// columns 0 to 233 and rows 0 to 76.
            /// </summary>
            [Measured("UW2 BYT.ARK screen 2, the portrait boxes' and name bars' outlines")]
            public static readonly UWRectInt Header
                = new UWRectInt (0, 0, 234, 77);

            /// <summary>
            /// Columns 17 to 222 and rows 77 to 161. Its left column is EdgeLeft's.
            /// </summary>
            [Measured("UW2 BYT.ARK screen 2, the parchment and its rolling edges")]
            public static readonly UWRectInt Parchment
                = new UWRectInt (17, 77, 206, 85);

            /// <summary>
            /// The whole 320 columns over rows 167 to 199.
            /// </summary>
            [Measured("UW2 BYT.ARK screen 2, the answers' scroll from rod to rod")]
            public static readonly UWRectInt AnswersScroll
                = new UWRectInt (0, 167, 320, 33);
        }

        /// <summary>
        /// The automap: its click areas, the gem's facets, the cursors and the
        /// level number.
        /// </summary>
        public static class Map
        {
            /// <summary>
            /// Clicks right of 0xFC fall in the right column, where the row decides between close,
            /// eraser and gem.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap mx > 0xFC: close, the eraser, the gem")]
            public const int RightColumnLeft = 252;

            /// <summary>
            /// Right of 0x10C lie the two corners.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap mx > 0x10C: the two corners")]
            public const int CornerLeft = 268;

            /// <summary>
            /// Every area must also lie left of 0x140.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap mx < 0x140")]
            public const int Right = 320;

            /// <summary>
            /// Rows counted up: close lies between 0x1B and 0x3B, with the next level's corner
            /// under it.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my > 0x1B: close, under it the next level's corner")]
            public const int CloseBottom = 27;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my < 0x3B: close, over it the eraser")]
            public const int CloseTop = 59;

            /// <summary>
            /// The eraser, above close, up to 0x5A.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my < 0x5A")]
            public const int EraserTop = 90;

            /// <summary>
            /// The previous level's corner, between 0xAC and 0xC7.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my > 0xAC: the previous level's corner")]
            public const int PreviousBottom = 172;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my < 0xC7")]
            public const int PreviousTop = 199;

            /// <summary>
            /// A row above 0xC7 is off the map.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my > 0xC7 is off the map")]
            public const int TopRow = 199;

            /// <summary>
            /// The gem is the box left of x 0x131, over rows 0x5D to 0x92.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap mx < 0x131: the gem")]
            public const int GemRight = 305;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my > 0x5D: the gem")]
            public const int GemBottom = 93;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my < 0x92: the gem")]
            public const int GemTop = 146;

            /// <summary>
            /// Gem clicks are made relative to (0x116, 0x77), so a click at 290, 130 becomes 12,
            /// 11.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C true_gem_region x -= 0x116")]
            public const int GemCentreX = 278;

            [Exe("uw2 ui/AUTOMAP.C true_gem_region y -= 0x77")]
            public const int GemCentreY = 119;

            /// <summary>
            /// Facet 8, the last of the nine in FacetX and FacetY.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C show_gem_parts k = 8 for world 0")]
            public const int MiddleFacet = 8;

            /// <summary>
            /// The current facet's picture is its own plus 8.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C show_a_part how == 2: pic += 8")]
            public const int CurrentFacetStep = 8;

            /// <summary>
            /// A facet's x = pos x + 0x101, so facet 2 is at 35 + 257 = 292.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C show_a_part pos[part].x + 0x101")]
            public const int FacetLeft = 257;

            /// <summary>
            /// 0x103F - 0x1000.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ShowAutoMapLevel pic_to_screen(0x103F, px, py, 5, 8)")]
            public const int PlayerPicture = 63;

            /// <summary>
            /// Three pixels a tile. px = (x - 1) * 3 + 9, so tile 5 is at 21, and py = (y - 1) * 3
            /// + 12, so tile 5 is at 24.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ShowAutoMapLevel px = (x - 1) * 3 + 10 - 1")]
            public const int PlayerOffsetX = 9;

            [Exe("uw2 ui/AUTOMAP.C ShowAutoMapLevel py = (y - 1) * 3 + 12")]
            public const int PlayerOffsetY = 12;

            /// <summary>
            /// Cursors 0x1078, 0x1079 and 0x107A, consecutive like 12, 13 and 14.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C AutoMap force_mouse_cursor(0x1078)")]
            public const int PenCursor = 12;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap force_mouse_cursor(0x1079)")]
            public const int EraserCursor = 13;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap force_mouse_cursor(0x107A)")]
            public const int QuillCursor = 14;

            /// <summary>
            /// A note sits 2 to the right of and 2 above the click, in rows counted up.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap note->x = mx + 2, note->y = my + 2")]
            public const int NoteOffset = 2;

            /// <summary>
            /// The pointer is moved to curx + 9, my + 15.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap mouse_putxy(curx + 9, my + 0xF)")]
            public const int QuillMiddleX = 9;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap mouse_putxy(curx + 9, my + 0xF)")]
            public const int QuillMiddleY = 15;

            /// <summary>
            /// The eraser's row is taken 5 below the pointer.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap my -= 5")]
            public const int EraserRowsBelow = 5;

            [UserTuned("2026-11-26, the eraser reaches from its bottom middle to its bottom left in the original")]
            public const int EraserReachLeft = 8;

            [Exe("uw2 ui/AUTOMAP.C ManageDungeonMap *foreground_color = 0x4E")]
            public const int InkColour = 78;

            /// <summary>
            /// 0x115, 0xBF counted up, which is row 199 - 191 = 8 counted down.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C ShowAutoMapLevel string_to_screen(num, 0x115, 0xBF)")]
            public const int LevelNumberX = 277;

            [Exe("uw2 ui/AUTOMAP.C ShowAutoMapLevel string_to_screen(num, 0x115, 0xBF)")]
            public const int LevelNumberY = 191;

            /// <summary>
            /// Nine facets, indexed alike in FacetX and FacetY.
            /// </summary>
            [Exe("uw2 ui/AUTOMAP.C show_a_part pos[9]")]
            public static readonly int[] FacetX = { 11, 27, 35, 27, 11, 0, 1, 1, 7 };

            [Exe("uw2 ui/AUTOMAP.C show_a_part pos[9]")]
            public static readonly int[] FacetY
                = { 141, 140, 131, 113, 105, 131, 113, 141, 133 };
        }

        /// <summary>
        /// Character creation: the answers, the portrait, the body, the name,
        /// the attributes and the skills.
        /// </summary>
        public static class Chargen
        {
            /// <summary>
            /// PAL_CHARGEN is 3.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:717 read_quikpal(PAL_CHARGEN, pal), include/gfx.h:185 PAL_CHARGEN 3")]
            public const int Palette = 3;

            /// <summary>
            /// 0xC4 is set as both ink and background.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:741 *foreground_color = *background_color = 0xC4")]
            public const int TextColour = 196;

            /// <summary>
            /// spacing = (160 - cols * w) / (cols + 1), so two 67-wide answers give (160 - 134) / 3
            /// = 8.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:266 opt->spacing = (0xA0 - opt->cols * w) / (opt->cols + 1)")]
            public const int RightPage = 160;

            /// <summary>
            /// 0xC4, less QuestionRoom's 20 when the column has a question.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:264 (0xC4 - (hasq ? 20 : 0))")]
            public const int AnswerArea = 196;

            /// <summary>
            /// The first answer's y is 0xC5 less half the column's spare room, counted up.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:267 y = 0xC5 - (...) / 2")]
            public const int AnswerTop = 197;

            [Exe("uw2 game/CHARGEN.C:264 hasq ? 20 : 0")]
            public const int QuestionRoom = 20;

            /// <summary>
            /// Each answer takes its height plus 4.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:264 (h + 4)")]
            public const int AnswerGap = 4;

            [Exe("uw2 game/CHARGEN.C:274 x = 0xA4")]
            public const int QuestionLeft = 164;

            /// <summary>
            /// A question line is centred in 145 columns, x = 164 + (145 - width) / 2, so a 45-wide
            /// line starts at 214.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:279 x + (0x91 - string_width(s)) / 2")]
            public const int QuestionWidth = 145;

            /// <summary>
            /// Text sits 3 rows lower than its box: y - 3, counted up.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:279 string_to_screen(s, ..., y - 3)")]
            public const int TextDrop = 3;

            [Exe("uw2 game/CHARGEN.C:276 show(x, y, chrbuf + chroff[6], 0x10, 0x91, 0, 0)")]
            public const int NameBoxPicture = 6;

            /// <summary>
            /// The prompt starts 4 to the right of the box.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:277 string_to_screen(s, x += 4, y - 3)")]
            public const int NamePromptIndent = 4;

            [Exe("uw2 game/CHARGEN.C:343 pic = chrbuf + chroff[opt->pic + 2 - j]")]
            public const int LitPicture = 1;

            [Exe("uw2 game/CHARGEN.C:291 show(x, y, chrbuf + chroff[opt->pic], ...), opt->pic 0")]
            public const int AnswerPicture = 0;

            [Exe("uw2 game/CHARGEN.C:300 case 3: the portraits' frame")]
            public const int PortraitFrame = 3;

            /// <summary>
            /// CHRBTNS.GR 0 is 67 wide by 16 high.
            /// </summary>
            [Measured("CHRBTNS.GR 0, 67 x 16")]
            public const int AnswerHeight = 16;

            /// <summary>
            /// opts[4].strings[0] is 12 when choice is set and 7 otherwise.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:583 opts[4].strings[0] = choice ? 12 : 7")]
            public const int MalePortraits = 7;

            [Exe("uw2 game/CHARGEN.C:583 opts[4].strings[0] = choice ? 12 : 7")]
            public const int FemalePortraits = 12;

            /// <summary>
            /// Body = female * 5 + choice + 17, five per sex, so female with choice 2 is picture
            /// 24.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:619 chroff[player->female * 5 + choice + 0x11]")]
            public const int FirstBody = 17;

            /// <summary>
            /// x = (65 - w) / 2 + 15 centres a body in 65 columns: w 41 gives 27.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:623 x = (0x41 - w) / 2 + 0x0F")]
            public const int BodyLeft = 15;

            [Exe("uw2 game/CHARGEN.C:623 x = (0x41 - w) / 2 + 0x0F")]
            public const int BodyWidth = 65;

            /// <summary>
            /// y = 165 - (94 - h) / 2, counted up, centres it in 94 rows: h 80 gives 158.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:624 y = 0xA5 - (0x5E - h) / 2")]
            public const int BodyTop = 165;

            [Exe("uw2 game/CHARGEN.C:624 y = 0xA5 - (0x5E - h) / 2")]
            public const int BodyHeight = 94;

            /// <summary>
            /// Sex from 0x11 and class right-aligned to 0x8F, both on 0xB2.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:586 string_to_screen(s, 0x11, 0xB2)")]
            public const int SexLeft = 17;

            [Exe("uw2 game/CHARGEN.C:602 string_to_screen(s, 0x8F - string_width(s), 0xB2)")]
            public const int ClassRight = 143;

            [Exe("uw2 game/CHARGEN.C:586 string_to_screen(s, 0x11, 0xB2)")]
            public const int SexClassY = 178;

            /// <summary>
            /// x = (126 - width) / 2 + 17, so a 46-wide name starts at 57.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:639 string_to_screen(s, (0x7E - string_width(s)) / 2 + 0x11, 0xBD)")]
            public const int NameLeft = 17;

            [Exe("uw2 game/CHARGEN.C:639 string_to_screen(s, (0x7E - string_width(s)) / 2 + 0x11, 0xBD)")]
            public const int NameWidth = 126;

            [Exe("uw2 game/CHARGEN.C:639 string_to_screen(s, (0x7E - string_width(s)) / 2 + 0x11, 0xBD)")]
            public const int NameY = 189;

            /// <summary>
            /// Labels start at 0x5D and values end at 0x8C: a value's x = 140 - width.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:170 string_to_screen(\"Str:\", 0x5D, 0x96)")]
            public const int AttributeLeft = 93;

            [Exe("uw2 game/CHARGEN.C:171 string_to_screen(buf, 0x8C - string_width(buf), 0x96)")]
            public const int AttributeRight = 140;

            [Exe("uw2 game/CHARGEN.C:170 string_to_screen(\"Str:\", 0x5D, 0x96)")]
            public const int AttributeY = 150;

            /// <summary>
            /// Str on 0x96 and Dex on 0x84, 18 apart counted up.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:173 string_to_screen(\"Dex:\", 0x5D, 0x84)")]
            public const int AttributeStep = 18;

            [Exe("uw2 game/CHARGEN.C:197 string_to_screen(name, 0x1E, 0x43 - row * 11)")]
            public const int SkillLeft = 30;

            [Exe("uw2 game/CHARGEN.C:198 string_to_screen(buf, 0x7D - string_width(buf), ...)")]
            public const int SkillRight = 125;

            /// <summary>
            /// Row r sits at 67 - 11 * r, counted up: row 5, the last, at 12.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:197 string_to_screen(name, 0x1E, 0x43 - row * 11)")]
            public const int SkillY = 67;

            [Exe("uw2 game/CHARGEN.C:197 0x43 - row * 11")]
            public const int SkillStep = 11;

            /// <summary>
            /// The loop stops after 20 skills or row 5, whichever comes first, so there are six
            /// rows at most.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:193 for (i = 0; i < 20 && row <= 5; i++)")]
            public const int SkillRows = 6;

            [Exe("uw2 game/CHARGEN.C:662 get_string(0x310)")]
            public const int AwakensString = 272;

            /// <summary>
            /// x = (160 - width) / 2 + 160 centres the line on the right half, on 0x62.
            /// </summary>
            [Exe("uw2 game/CHARGEN.C:668 string_to_screen(done, (0xA0 - string_width(done)) / 2 + 0xA0, 0x62)")]
            public const int AwakensY = 98;
        }

        /// <summary>
        /// The command icons: their picture, icon size and click area.
        /// </summary>
        public static class Commands
        {
            /// <summary>
            /// The icons' picture's left.
            /// </summary>
            [Exe("uw2 ui/ICONS.C:79 pic_to_screen(0x20C1, 0xF3, 0x1C, 0x4D, 0x1D)")]
            public const int Left = 0xF3;

            /// <summary>
            /// 199 - 0x1C = 171.
            /// </summary>
            [Derived("199 - 0x1C")]
            public const int Top = 199 - 0x1C;

            /// <summary>
            /// An icon's width, 0x1A.
            /// </summary>
            [Exe("uw2 ui/ICONS.C:96-98 get_iconreg_button, x / 0x1A")]
            public const int IconWidth = 26;

            /// <summary>
            /// An icon's height, 0xF.
            /// </summary>
            [Exe("uw2 ui/ICONS.C:96-98 get_iconreg_button, y / 0xF")]
            public const int IconHeight = 15;

            /// <summary>
            /// Its area: 0xF2 = 242.
            /// </summary>
            [Exe("uw2 ui/ICONS.C:77 input_addmouse(0xF2, 0, 0x13E, 0x1C, ...)")]
            public const int AreaLeft = 0xF2;

            /// <summary>
            /// Its area: 0x13E = 318.
            /// </summary>
            [Exe("uw2 ui/ICONS.C:77 input_addmouse(0xF2, 0, 0x13E, 0x1C, ...)")]
            public const int AreaRight = 0x13E;

            /// <summary>
            /// Its area's top: 199 - 0x1C.
            /// </summary>
            [Derived("199 - 0x1C")]
            public const int AreaTop = 199 - 0x1C;
        }

        /// <summary>
        /// The flasks' click area and flask_info's bounds.
        /// </summary>
        public static class FlaskClicks
        {
            /// <summary>
            /// Left 0xF3 = 243.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:143 input_addmouse(0xF3, 0x24, 0x13C, 0x45, ...)")]
            public const int Left = 0xF3;

            /// <summary>
            /// Right 0x13C = 316.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:143 input_addmouse(0xF3, 0x24, 0x13C, 0x45, ...)")]
            public const int Right = 0x13C;

            /// <summary>
            /// Bottom 0x24 = 36.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:143 input_addmouse(0xF3, 0x24, 0x13C, 0x45, ...)")]
            public const int BottomY = 0x24;

            /// <summary>
            /// Top 0x45 = 69.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:143 input_addmouse(0xF3, 0x24, 0x13C, 0x45, ...)")]
            public const int TopY = 0x45;

            /// <summary>
            /// The chain's left bound, 0x16.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:109 flask_info, x > 0x16 && x < 0x2C")]
            public const int ChainFrom = 0x16;

            /// <summary>
            /// The chain's right bound, 0x2C.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:109 flask_info, x > 0x16 && x < 0x2C")]
            public const int ChainTo = 0x2C;

            /// <summary>
            /// The chain lies above row 10.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:110 flask_info, y > 10")]
            public const int ChainAbove = 10;

            /// <summary>
            /// flask_info answers only up to 0x1E.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:113 flask_info, y > 0x1E returns")]
            public const int InfoUpTo = 0x1E;

            /// <summary>
            /// Left of 0x28 the vitality, from it the mana.
            /// </summary>
            [Exe("uw2 ui/GAMESCR.C:117 flask_info, x < 0x28 the vitality")]
            public const int ManaFrom = 0x28;
        }

        /// <summary>
        /// UW2's 3D view's frame and its projection.
        /// </summary>
        public static class Frame
        {
            /// <summary>
            /// gamescr.dat's block 4: the game screen's images.
            /// </summary>
            [Exe("uw2 game/UWEDIT.C:336, gfx/SHOWPIC.C:6-11 (block 4 the game screen)")]
            public const int GameScreenBlock = 4;

            /// <summary>
            /// The view's window, 208 wide from 16: place_3d_view(0x10, 0xB6, 0xD0, 0x80).
            /// </summary>
            [Exe("uw2 game/UWEDIT.C:333 place_3d_view(0x10, 0xB6, 0xD0, 0x80)")]
            public const int ViewWindowLeft = 0x10;

            /// <summary>
            /// 16: the screen image's own black window, rows 16 to 143.
            /// </summary>
            [Measured("BYT.ARK block 4's black window rows 16 to 143; 3DWIN.GR 0 and WEAP.GR fit it (user, 2026-10-29)")]
            public const int ViewWindowTop = 16;

            /// <summary>
            /// 208 wide.
            /// </summary>
            [Exe("uw2 game/UWEDIT.C:333 place_3d_view(0x10, 0xB6, 0xD0, 0x80)")]
            public const int ViewWindowWidth = 0xD0;

            /// <summary>
            /// 128 high.
            /// </summary>
            [Exe("uw2 game/UWEDIT.C:333 place_3d_view(0x10, 0xB6, 0xD0, 0x80)")]
            public const int ViewWindowHeight = 0x80;

            /// <summary>
            /// The projection's zoom: the game mode's curZoom, 0x61A8.
            /// </summary>
            [Exe("uw2 3d/VIEW3D.C:141-148 place_3d_view: curZoom = 0x61A8 in the game mode")]
            public const int ViewZoom = 0x61A8;

            /// <summary>
            /// scale_matrix's aspect word, 0x6A3D.
            /// </summary>
            [Measured("UW2.EXE file 0x53B94 (DS:14A4 of 3d/INSTANCE.ASM scale_matrix), 0x6A3D")]
            public const int ViewAspectWord = 27197;

            /// <summary>
            /// ViewZoom / 32768.
            /// </summary>
            [Derived("ViewZoom / 32768")]
            public const float VerticalViewTangent = ViewZoom / 32768f;

            /// <summary>
            /// The render window's top row.
            /// </summary>
            [Exe("uw2 game/UWEDIT.C:333 place_3d_view(0x10, 0xB6, 0xD0, 0x80): the top row 199 - 0xB6")]
            public const int RenderTop = 17;

            /// <summary>
            /// RenderTop + (ViewWindowHeight - 1) - (ViewWindowHeight - 1) / 2 + 0.5,
            /// the projection's centre row.
            /// </summary>
            [Derived("RenderTop + (ViewWindowHeight - 1) - (ViewWindowHeight - 1) / 2 + 0.5, render_3d's biasy counted up")]
            public const float ProjectionCentreRow = 81.5f;
        }

        /// <summary>
        /// The missile aim: mous_weap's viewing test.
        /// </summary>
        public static class MissileAim
        {
            /// <summary>
            /// mous_weap's right bound: x - 0x10 up to 0xD0.
            /// </summary>
            [Exe("uw2 combat/MISSILE.C:60 (x -= 0x10) > 0xD0")]
            public const int MaxX = 0xD0;

            /// <summary>
            /// mous_weap's top bound: y - 0x36 up to 0x80.
            /// </summary>
            [Exe("uw2 combat/MISSILE.C:64 (y -= 0x36) > 0x80")]
            public const int MaxY = 0x80;

            /// <summary>
            /// The mouse's row less 0x36.
            /// </summary>
            [Exe("uw2 combat/MISSILE.C:64 y -= 0x36")]
            public const int BottomRow = 0x36;

            /// <summary>
            /// The rows below the view window down to BottomRow.
            /// </summary>
            [Derived("199 - (ViewWindowTop + ViewWindowHeight - 1) - BottomRow")]
            public const int RowsUnderView
                = 199 - (Frame.ViewWindowTop + Frame.ViewWindowHeight - 1) - BottomRow;

            /// <summary>
            /// The aim point's centre x.
            /// </summary>
            [Exe("uw2 combat/MISSILE.C:68 (x - 0x68) * 5 / 0xD + 1")]
            public const int CentreX = 0x68;

            /// <summary>
            /// The aim point's centre y.
            /// </summary>
            [Exe("uw2 combat/MISSILE.C:70 (y - 0x40) / 6")]
            public const int CentreY = 0x40;

            /// <summary>
            /// From this row on the missile is thrown.
            /// </summary>
            [Exe("uw2 combat/MISSILE.C:71 return y >= 0x2A")]
            public const int ThrowRow = 0x2A;
        }

        /// <summary>
        /// The side panel's place.
        /// </summary>
        public static class Panel
        {
            /// <summary>
            /// show's x, 0xEB.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:188 show(0xEB, 0xC0, stdat, 0x70, 0x4F, 0, 0)")]
            public const int Left = 0xEB;

            /// <summary>
            /// 199 - 0xC0.
            /// </summary>
            [Derived("199 - 0xC0")]
            public const int Top = 199 - 0xC0;
        }

        /// <summary>
        /// The pointer zones over the view, in fifteenths.
        /// </summary>
        public static class PointerZones
        {
            /// <summary>
            /// wid * 5 / 15: the sides.
            /// </summary>
            [Exe("uw2 game/PLAYER.C:295-302 mous_player, wid * 5 / 15")]
            public const int SideFifteenths = 5;

            /// <summary>
            /// hgt * 3 / 15: the bottom part.
            /// </summary>
            [Exe("uw2 game/PLAYER.C:295-300 mous_player, hgt * 3 / 15")]
            public const int BottomFifteenths = 3;

            /// <summary>
            /// hgt * 6 / 15: the middle part.
            /// </summary>
            [Exe("uw2 game/PLAYER.C:298-302 mous_player, hgt * 6 / 15")]
            public const int MiddleFifteenths = 6;
        }

        /// <summary>
        /// The power gem: change_sprite(spr, 0x71, 0x30, 1, 1).  Eleven states,
        /// 0 to 10.
        /// </summary>
        public static class PowerGem
        {
            /// <summary>
            /// From column 113 = 0x71.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:443 change_sprite(spr, 0x71, 0x30, 1, 1)")]
            public const int Left = 0x71;

            /// <summary>
            /// 199 - 0x30.
            /// </summary>
            [Derived("199 - 0x30")]
            public const int Top = 199 - 0x30;

            /// <summary>
            /// The gem's eleven states, 0 to 10.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:438 p <= 10")]
            public const int Frames = 11;

            /// <summary>
            /// play_pow / 12 + 1.
            /// </summary>
            [Exe("uw2 combat/COMBAT.C:769 play_pow / 12 + 1, at 100 the pulsing 9")]
            public const int ChargeDivisor = 12;

            /// <summary>
            /// The pulsing full state: p == 9 pulses between 9 and 10.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:445 p == 9 pulses between 9 and 10")]
            public const int FullStep = 9;

            /// <summary>
            /// The slow elements, every 64 ticks.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:287 the slow elements, every 64 ticks")]
            public const float PulseSeconds = 0.25f;
        }

        /// <summary>
        /// The statistics page: the header, the attributes, the fixed rows, the
        /// skills and the page's click area.
        /// </summary>
        public static class Statistics
        {
            /// <summary>
            /// The values' left edge, 0xF0 = 240.
            /// </summary>
            [Exe("uw2 ui/STATS.C:52-58 sp_hdr, string_to_screen(..., 0xF0, ...)")]
            public const int Left = 0xF0;

            /// <summary>
            /// The right text edge, 0x135 = 309.
            /// </summary>
            [Exe("uw2 ui/STATS.C:57 string_to_screen(buf, 0x135 - string_width(buf), 0xB6)")]
            public const int Right = 0x135;

            /// <summary>
            /// The name's area: 0x48 wide, centred from 0xF0.
            /// </summary>
            [Exe("uw2 ui/STATS.C:52 (0x48 - string_width(buf)) / 2 + 0xF0")]
            public const int NameWidth = 0x48;

            /// <summary>
            /// The name's length: 0xF.
            /// </summary>
            [Exe("uw2 ui/STATS.C:49 strncpy(buf, player->name, 0xF)")]
            public const int NameLength = 0xF;

            /// <summary>
            /// sp_hdr's 0xBD: the name.
            /// </summary>
            [Exe("uw2 ui/STATS.C:52 sp_hdr, y 0xBD")]
            public const int NameY = 0xBD;

            /// <summary>
            /// sp_hdr's 0xB6: the class.
            /// </summary>
            [Exe("uw2 ui/STATS.C:54-58 sp_hdr, y 0xB6")]
            public const int ClassY = 0xB6;

            /// <summary>
            /// sp_att's (2 - i) * 7 + 0xA1.
            /// </summary>
            [Exe("uw2 ui/STATS.C:69 sp_att, (2 - i) * 7 + 0xA1")]
            public const int AttributeBaseY = 0xA1;

            /// <summary>
            /// sp_att's (2 - i) * 7 + 0xA1; sp_skill 0x84 - i * 7.
            /// </summary>
            [Exe("uw2 ui/STATS.C:69 sp_att, (2 - i) * 7 + 0xA1; sp_skill 0x84 - i * 7")]
            public const int RowStep = 7;

            /// <summary>
            /// The vitality's row.
            /// </summary>
            [Exe("uw2 ui/STATS.C:82 sp_hp, y 0x9A")]
            public const int VitalityY = 0x9A;

            /// <summary>
            /// The mana's row.
            /// </summary>
            [Exe("uw2 ui/STATS.C:95 sp_mp, y 0x93")]
            public const int ManaY = 0x93;

            /// <summary>
            /// The experience's row.
            /// </summary>
            [Exe("uw2 ui/STATS.C:104 sp_xp, y 0x8C")]
            public const int ExperienceY = 0x8C;

            /// <summary>
            /// The skills' first row, 0x84.
            /// </summary>
            [Exe("uw2 ui/STATS.C:123-124 sp_skill, y 0x84 - i * 7")]
            public const int SkillY = 0x84;

            /// <summary>
            /// RedispStat's six sp_skill rows.
            /// </summary>
            [Exe("uw2 ui/STATS.C:149 RedispStat, six sp_skill rows")]
            public const int SkillRows = 6;

            /// <summary>
            /// mvcheck(&amp;v, dir == 1 ? 0xF : 0, 1, dir): the last top.
            /// </summary>
            [Exe("uw2 ui/STATS.C:173 mvcheck(&v, dir == 1 ? 0xF : 0, 1, dir)")]
            public const int LastSkillTop = 0xF;

            /// <summary>
            /// The headers' ink, 0xC4.
            /// </summary>
            [Exe("uw2 ui/STATS.C:139 *foreground_color = 0xC4")]
            public const int HeaderColour = 0xC4;

            /// <summary>
            /// The skills' ink, 0xC9.
            /// </summary>
            [Exe("uw2 ui/STATS.C:148 *foreground_color = 0xC9")]
            public const int SkillColour = 0xC9;

            /// <summary>
            /// Its area's bottom, 0x51 = 81.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:138 input_addmouse(0xF0, 0x51, 0x13B, 0xBE, ...)")]
            public const int AreaBottomY = 0x51;

            /// <summary>
            /// Its area's right, 0x13B = 315.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:138 input_addmouse(0xF0, 0x51, 0x13B, 0xBE, ...)")]
            public const int AreaRight = 0x13B;

            /// <summary>
            /// Its area's top, 0xBE = 190.
            /// </summary>
            [Exe("uw2 inv/INVPANEL.C:138 input_addmouse(0xF0, 0x51, 0x13B, 0xBE, ...)")]
            public const int AreaTopY = 0xBE;

            /// <summary>
            /// The scroll strip: the rows under 10.
            /// </summary>
            [Exe("uw2 ui/STATS.C:170 mous_in_stat, inplist->y < 10")]
            public const int ScrollStrip = 10;

            /// <summary>
            /// The strip's split between up and down, 0x26.
            /// </summary>
            [Exe("uw2 ui/STATS.C:172 mous_in_stat, inplist->x < 0x26")]
            public const int ScrollSplit = 0x26;

            /// <summary>
            /// A held step: 8 ticks of 1/256 s.
            /// </summary>
            [Exe("uw2 ui/STATS.C:181 while (GAME_TIME() - start < 8 && ...)")]
            public const float HoldStepSeconds = 8 / 256f;

            /// <summary>
            /// The class names, 23 + class.
            /// </summary>
            [Exe("uw2 ui/STATS.C:54 get_string((player->pclass + 0x17) | STR_CHARGEN)")]
            public const int FirstClassString = 23;

            /// <summary>
            /// The skill names, 31 + skill.
            /// </summary>
            [Exe("uw2 ui/STATS.C:123 get_string((sk + 0x1F) | STR_CHARGEN)")]
            public const int FirstSkillString = 31;

            /// <summary>
            /// sk = 100, the skill points.
            /// </summary>
            [Exe("uw2 ui/STATS.C:119 sk = 100, the skill points")]
            public const int SkillPointsRow = 100;
        }

        /// <summary>
        /// The view's overlay: the teeth over its bottom.
        /// </summary>
        public static class ViewOverlay
        {
            /// <summary>
            /// pic_to_fbuf(0x1090, 0x5E, 0x80): the teeth's x.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:903 pic_to_fbuf(0x1090, 0x5E, 0x80)")]
            public const int TeethX = 0x5E;

            /// <summary>
            /// pic_to_fbuf(0x1090, 0x5E, 0x80): the teeth's y.
            /// </summary>
            [Exe("uw2 ui/PANELS.C:903 pic_to_fbuf(0x1090, 0x5E, 0x80)")]
            public const int TeethY = 0x80;

            /// <summary>
            /// 3DWIN.GR 0's two rows equal BYT.ARK block 4's rows 16 and 17.
            /// </summary>
            [Measured("3DWIN.GR 0's two rows equal BYT.ARK block 4's rows 16 and 17, x 110 to 129")]
            public const int TopY = 128;
        }
    }
}
