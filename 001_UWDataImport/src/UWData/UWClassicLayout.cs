using System;
using System.Collections.Generic;
using UWDataImport.Presentation;

namespace UWDataImport.UWData
{
    public sealed class UWClassicLayout : IUWClassicLayout
    {
        /// <summary>
        /// This is the only instance; the private constructor stops any other. Every member is
        /// implemented explicitly, so it can only be reached through IUWClassicLayout.
        /// </summary>
        public static readonly IUWClassicLayout Instance = new UWClassicLayout();

        private UWClassicLayout() { }

        UWGame IUWClassicLayout.Game { get { return UWGame.Uw1; } }
        UWPaperdollGeometry IUWClassicLayout.Paperdoll { get { return UWPaperdollGeometry.Uw1; } }
        UWCompassGeometry IUWClassicLayout.Compass { get { return UWCompassGeometry.Uw1; } }
        UWStatsPageGeometry IUWClassicLayout.StatsPage { get { return UWStatsPageGeometry.Uw1; } }
        UWRuneTabletGeometry IUWClassicLayout.RuneTablet { get { return UWRuneTabletGeometry.Uw1; } }
        UWClassicWideGeometry IUWClassicLayout.ClassicWide { get { return UWClassicWideGeometry.Uw1; } }
        UWConversationLook IUWClassicLayout.Conversation { get { return UWConversationLook.Uw1; } }
        bool IUWClassicLayout.FrameIsWholeScreen { get { return false; } }
        UWLeatherBuilder.Frame IUWClassicLayout.LeatherFrame { get { return UWLeatherBuilder.Uw1Frame; } }
        UWMaskText IUWClassicLayout.GargoyleHead { get { return UWHudMasks.GargoyleHead; } }
        UWRectInt IUWClassicLayout.RuneHollow { get { return UWFrameCutBuilder.RuneHollowUw1; } }

        /// <summary>
        /// These offsets are relative to the hollow, not the screen: 176 - 173 = 3, 138 - 136 = 2,
        /// and the pitch is RuneHollow.RunePitch, 15. They are literals, so they must follow
        /// RuneHollow by hand.
        /// </summary>
        void IUWClassicLayout.RuneHollowRunes(out int piX, out int piY, out int piPitch)
        {
            piX = 3;
            piY = 2;
            piPitch = 15;
        }

        UWPicture IUWClassicLayout.BuildCompassDisc(UWTextures pOTextures, bool pbOutline)
        {
            return UWCompassDiscBuilder.BuildUw1(pOTextures, pbOutline);
        }

        UWPicture IUWClassicLayout.BuildScrollPaper(UWTextures pOTextures, UWPicture pOWideFrame,
            int piExtra, int piEdgeFrame, int piWiden)
        {
            return UWScrollPaperBuilder.BuildFromFrame(pOTextures, pOWideFrame, piExtra, piEdgeFrame, piWiden);
        }

        /// <summary>
        /// Like the paperdoll and slot builders below, the shelf is composed from the main frame
        /// picture taken from pOTextures.
        /// </summary>
        UWPicture IUWClassicLayout.BuildStoneShelf(UWTextures pOTextures, int piWidth)
        {
            return UWStoneShelfBuilder.Compose(UWMainFrame.Picture(pOTextures), piWidth);
        }

        UWPicture IUWClassicLayout.BuildPaperdollPage(UWTextures pOTextures)
        {
            return UWPaperdollBuilder.ComposePage(UWMainFrame.Picture(pOTextures));
        }

        UWPicture IUWClassicLayout.BuildPaperdollMarks(UWTextures pOTextures, List<UWColor32> pOCarve)
        {
            return UWPaperdollBuilder.ComposeMarks(UWMainFrame.Picture(pOTextures), pOCarve);
        }

        UWPicture IUWClassicLayout.BuildPaperdollFigure(UWTextures pOTextures, int piBody, UWPicture pOBody,
            IList<UWPicture> pOArmour, IList<ValueTuple<int, int>> pOAt, out int piOriginX, out int piOriginY)
        {
            return UWPaperdollBuilder.BuildFigureUw1(pOTextures, piBody, pOBody, pOArmour, pOAt,
                out piOriginX, out piOriginY);
        }

        UWPicture IUWClassicLayout.BuildSlotCircle(UWTextures pOTextures)
        {
            return UWSlotBuilder.ComposeCircle(UWMainFrame.Picture(pOTextures));
        }

        UWPicture IUWClassicLayout.BuildSlotRing(UWTextures pOTextures, List<UWColor32> pOCarve)
        {
            return UWSlotBuilder.ComposeRing(UWMainFrame.Picture(pOTextures), pOCarve);
        }

        UWPicture IUWClassicLayout.BuildConversationHeader(UWTextures pOTextures)
        {
            return UWConversationArtBuilder.BuildHeader(pOTextures);
        }

        UWPicture IUWClassicLayout.BuildConversationParchment(UWTextures pOTextures, int piRows,
            bool pbKnobRollers, int piWidth)
        {
            return UWConversationArtBuilder.BuildParchment(pOTextures, piRows, pbKnobRollers);
        }

        /// <summary>Where a number of this file comes from and how sure it is.</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public abstract class SourceAttribute : Attribute
        {
            /// <summary>
            /// Each tag stores its one argument here: a routine, a file, a method or a note.
            /// Readers get the same field whatever the tag.
            /// </summary>
            public readonly string Note;

            protected SourceAttribute(string psNote)
            {
                // A null argument becomes the empty string, so Note is never null.
                Note = psNote ?? string.Empty;
            }
        }

        /// <summary>UW.EXE, the routine the behaviour comes from.</summary>
        public sealed class ExeAttribute : SourceAttribute
        {
            public ExeAttribute(string psRoutine) : base(psRoutine) { }
        }

        /// <summary>Measured in the shipped art or a reference implementation.</summary>
        public sealed class MeasuredAttribute : SourceAttribute
        {
            public MeasuredAttribute(string psFile) : base(psFile) { }
        }

        /// <summary>Reasoned, not measured against the original; confirm when possible.</summary>
        public sealed class EstimatedAttribute : SourceAttribute
        {
            public EstimatedAttribute(string psHow) : base(psHow) { }
        }

        /// <summary>Set by hand to what looks right; the original number is not recorded.</summary>
        public sealed class UserTunedAttribute : SourceAttribute
        {
            public UserTunedAttribute(string psDate) : base(psDate) { }
        }

        /// <summary>Derived from other numbers in this file.</summary>
        public sealed class DerivedAttribute : SourceAttribute
        {
            public DerivedAttribute(string psFrom) : base(psFrom) { }
        }

        /// <summary>The main window of the view screens (uw1 ui/MAINWIN.C).</summary>
        public static class Frame
        {
            /// <summary>The view is framed by the game picture, 320 x 200 at 4:3.</summary>
            [Measured("MAIN.BYT, flood fill")] public const int WindowHoleLeft = 50;
            [Measured("MAIN.BYT, flood fill")] public const int WindowHoleTop = 17;
            [Measured("MAIN.BYT, flood fill")] public const int WindowHoleRight = 226;
            [Measured("MAIN.BYT, flood fill")] public const int WindowHoleBottom = 138;
            /// <summary>
            /// These are literals too: 226 - 50 = 176 and 138 - 17 = 121. The inclusive sizes count
            /// both edge pixels, giving 177 and 122. All four must be kept in step with the hole's
            /// edges by hand.
            /// </summary>
            [Derived("WindowHoleRight - WindowHoleLeft")] public const int WindowHoleWidth = 176;
            [Derived("WindowHoleBottom - WindowHoleTop")] public const int WindowHoleHeight = 121;
            [Derived("WindowHoleWidth + 1")] public const int WindowHoleWidthInclusive = 177;
            [Derived("WindowHoleHeight + 1")] public const int WindowHoleHeightInclusive = 122;

            /// <summary>The top margin of the content inside the hole.</summary>
            [UserTuned("2026-08-29, measured in the original")] public const int WindowContentInsetTop = 2;

            /// <summary>The view area UW.EXE gives the 3d renderer (UWEDIT.C place_3d_view(0x34, 0xB4, 0xAC, 0x71)).</summary>
            [Exe("UWEDIT.C place_3d_view(0x34, 0xB4, 0xAC, 0x71)")] public const int ViewWindowLeft = 52;
            [Exe("UWEDIT.C place_3d_view(0x34, 0xB4, 0xAC, 0x71)")] public const int ViewWindowTop = 19;
            [Exe("UWEDIT.C place_3d_view(0x34, 0xB4, 0xAC, 0x71)")] public const int ViewWindowWidth = 172;
            [Exe("UWEDIT.C place_3d_view(0x34, 0xB4, 0xAC, 0x71)")] public const int ViewWindowHeight = 113;

            /// <summary>The 3d renderer's focal point on the screen.</summary>
            [Derived("ViewWindowLeft + (ViewWindowWidth - 1 + 1) / 2, render_3d's CENTRE_X")] public const float ProjectionCentreColumn = 138.0f;
            /// <summary>
            /// Both centres are literals and do not follow the view window. The column is 52 + 172
            /// / 2 = 138 and the row is 19 + 112 - 56 + 0.5 = 75.5. Work them out again by hand if
            /// ViewWindowLeft, ViewWindowTop, ViewWindowWidth or ViewWindowHeight change.
            /// </summary>
            [Derived("ViewWindowTop + (ViewWindowHeight - 1) - (ViewWindowHeight - 1) / 2 + 0.5, render_3d's CENTRE_Y counted up")]
            public const float ProjectionCentreRow = 75.5f;

            /// <summary>The focal distance, 25000 / 32768 as a tangent.</summary>
            [Exe("VIEW3D.C place_3d_view: curZoom = 0x61A8 under MODE_GAME")] public const int ViewZoom = 25000;

            /// <summary>scale_matrix's def_xs, stored 0x10000 - 38339.</summary>
            [Exe("seg051:15F4 in UW.EXE, read by INSTANCE.ASM scale_matrix")] public const int ViewAspectWord = 27197;
            /// <summary>
            /// 25000 / 32768 gives about 0.763. The 32768.0f divisor keeps the division in floating
            /// point.
            /// </summary>
            [Derived("ViewZoom / 32768")] public const float VerticalViewTangent = ViewZoom / 32768.0f;
            /// <summary>
            /// The scale is worked in the EXE's integer fixed point. In C#, / and * bind tighter
            /// than &lt;&lt; and &gt;&gt;, so it runs as 113 / 2 = 56, 56 &lt;&lt; 15 = 1835008;
            /// 27197 * 86 * 2 = 4677884, &gt;&gt; 16 = 71; 1835008 / 71 = 25845. Every step
            /// truncates, so reordering the terms changes the result.
            /// </summary>
            [Derived("(ViewWindowHeight / 2 << 15) / (ViewAspectWord * ViewWindowWidth / 2 * 2 >> 16), scale_matrix")]
            public const int ViewXScale = (ViewWindowHeight / 2 << 15)
                / (ViewAspectWord * (ViewWindowWidth / 2) * 2 >> 16);
            /// <summary>
            /// 25000 / 25845 gives about 0.967. The float cast keeps the fraction; integer division
            /// here would give 0.
            /// </summary>
            [Derived("ViewZoom / ViewXScale")] public const float HorizontalViewTangent = ViewZoom / (float)ViewXScale;

            [Estimated("since the baseline, no measurement recorded")] public const int WeaponLeft = 52;
            [Estimated("since the baseline, no measurement recorded")] public const int WeaponTop = 131;

            /// <summary>The gargoyle's head (dseg 0x1928, near 0x9EAE5).</summary>
            [Measured("MAIN.BYT")] public const int GargoyleHeadLeft = 126;
            [Measured("MAIN.BYT")] public const int GargoyleHeadTop = 0;
            [Measured("MAIN.BYT")] public const int GargoyleHeadWidth = 24;
            [Measured("MAIN.BYT")] public const int GargoyleHeadHeight = 18;

            /// <summary>The view's full opening angles in degrees.</summary>
            [Derived("2 * atan(HorizontalViewTangent)")]
            public static readonly float HorizontalViewAngle = 2f * (float)Math.Atan(HorizontalViewTangent) * 57.295776f;
            /// <summary>
            /// Math.Atan is not a constant expression, so both angles are static readonly and
            /// computed once at type load. 57.295776 turns radians into degrees. With the tangents
            /// above, the horizontal angle is about 88.1 degrees and the vertical about 74.7.
            /// </summary>
            [Derived("2 * atan(VerticalViewTangent)")]
            public static readonly float VerticalViewAngle = 2f * (float)Math.Atan(VerticalViewTangent) * 57.295776f;

            [Derived("GargoyleHeadLeft, GargoyleHeadTop, GargoyleHeadWidth, GargoyleHeadHeight")]
            public static readonly UWRectInt GargoyleHead = new UWRectInt(GargoyleHeadLeft, GargoyleHeadTop, GargoyleHeadWidth, GargoyleHeadHeight);
        }

        /// <summary>The displays specific to the 16 : 10 classic wide layout (uw1 ui/MAINWIDE.C draw_main_ui).</summary>
        public static class ClassicWide
        {
            [Measured("MAIN.BYT")] public const int TopRows = 19;
            [Measured("MAIN.BYT")] public const int LedgeTop = 128;
            [Measured("MAIN.BYT")] public const int ScrollTop = 168;

            /// <summary>The four wedges cut at the corners.</summary>
            [UserTuned("2026-10-10, from the user's screenshots")]
            public static readonly int[,] Cuts = { { 78, 198 }, { 53, 223 }, { 100, 173 }, { 82, 223 } };

            [Measured("MAIN.BYT")] public static readonly UWRectInt Hole = new UWRectInt(52, 19, 172, 109);
        }

        /// <summary>The paperdoll page and the figure on it (PAPERDOL.GR, GETITEM.C place_inven_item).</summary>
        public static class Paperdoll
        {
            /// <summary>The figure's origin.</summary>
            [Derived("UWPaperdollLayout.BodyX")] public const int BodyLeft = 260;
            [Derived("UWPaperdollLayout.BodyY")] public const int BodyTop = 11;

            /// <summary>The page itself on the game picture, flood-filled MAIN.BYT's parchment.</summary>
            [Measured("MAIN.BYT")] public static readonly UWRectInt Page = new UWRectInt(236, 7, 82, 75);
        }

        /// <summary>
        /// Columns * Rows gives 8 circles.
        /// </summary>
        public static class Backpack
        {
            /// <summary>The bag's circles, four columns by two rows.</summary>
            [Measured("MAIN.BYT, the circles of the page")]
            public const int Columns = 4, Rows = 2;
            [Estimated("DOSBox screenshot, not pixel-exact")] public const int SlotSize = 14;

            /// <summary>uw1 ui/INVPANEL.C InvDisplay, the "odd" size 16.</summary>
            [Measured("UnderworldExhumed inv/INVPANEL.C, InvDisplay 12 to 19")] public const int PictureSize = 16;

            /// <summary>uw1 ui/INVPANEL.C InvDisplay 18.</summary>
            [Measured("UnderworldExhumed inv/INVPANEL.C, InvDisplay 18")] public const int OddSlot = 6;

            /// <summary>DOSBox screenshot, not pixel-exact; the circles may not sit exactly on 1 px pitch.</summary>
            [Estimated("DOSBox screenshot, not pixel-exact")] public const int SpacingX = 5, SpacingY = 4;
            [Estimated("DOSBox screenshot, not pixel-exact")] public const int GridLeft = 242, GridTop = 83;

            /// <summary>The weight display's colour, picked in the original.</summary>
            [Estimated("picked in the original, #FFBE76")] public static readonly UWColor32 WeightColour = new UWColor32(255, 190, 118, 255);

            /// <summary>The count and the money are drawn in white.</summary>
            [Estimated("white, as seen in the original")] public static readonly UWColor32 CountColour = new UWColor32(255, 255, 255, 255);

            /// <summary>The centre of the weight circle on the page.</summary>
            [UserTuned("2026-09-01, the circle on MAIN.BYT, centred as the original")]
            public const int WeightCentreX = 305, WeightCentreY = 62;
        }

        /// <summary>The combat and magic stats page (PANELS.GR 2, ovr145_445).</summary>
        public static class Stats
        {
            /// <summary>The rows the skill values follow.</summary>
            [Measured("PANELS.GR 2")] public const int SkillFirstRow = 64, SkillRows = 6;

            /// <summary>The page's own 7 px text grid, which its labels sit on.</summary>
            [Measured("PANELS.GR 2, the baked-in labels")] public const int FirstRow = 21, RowHeight = 7;

            /// <summary>
            /// The values and levels are right-aligned to column 76.
            /// </summary>
            [Estimated("PANELS.GR 2, by eye")] public const int ValueRight = 76, LevelRight = 76;
            [Estimated("PANELS.GR 2, by eye")] public const int LabelLeft = 6;
            [UserTuned("2026-09-03, the reference's 5.25 moved onto the grid")] public const int NameRow = 7;
            [Estimated("reference UnderworldGodot at factor 4: 13.5 and 14")] public const int ClassRow = 14;
            /// <summary>ovr145_445: PageBtns 0 and 1, the rectangles it polls in the picture's own frame.</summary>
            [Exe("ovr145_445")] public static readonly UWRectInt PageBack = new UWRectInt(0, 106, 37, 8);
            /// <summary>
            /// The two buttons meet at column 37 and together span 0 to 83, the panel's full width.
            /// </summary>
            [Exe("ovr145_445")] public static readonly UWRectInt PageForward = new UWRectInt(37, 106, 46, 8);

            [UserTuned("2026-09-03, black like the labels")] public static readonly UWColor32 ValueColour = new UWColor32(0, 0, 0, 255);
            [UserTuned("2026-09-03, blue-grey, not black")] public static readonly UWColor32 SkillColour = new UWColor32(98, 100, 127, 255);
        }

        /// <summary>The message log between the view and the ledge (uw1 ui/MAINWIDE.C).</summary>
        public static class MessageLog
        {
            /// <summary>Where the log sits.</summary>
            [UserTuned("before 2026-09-15, the user's prefab")]
            public const int Left = 15, Top = 169, Width = 291, Height = 30;

            /// <summary>The ledge edges' columns and centre row.</summary>
            [Exe("seg043_37F0_11E")] public const float EdgeLeft = 13.0f, EdgeRight = 308.0f, EdgeCentreY = 183.5f;

            /// <summary>SCRLEDGE.GR's pole as it stands on the screen, 4 x 29.</summary>
            [Measured("SCRLEDGE.GR")] public const float EdgeWidth = 4, EdgeHeight = 29;

            /// <summary>The log's text colours, as palette indices.</summary>
            [Exe("immediates at file 0x3976D-0x397AF")]
            public static readonly int[] ColourIndices = { 46, 38, 241, 96, 180, 196, 212 };

            /// <summary>Only when the palette cannot be read.</summary>
            [UserTuned("before 2026-09-15, taken from the original")]
            public static readonly UWColor32 FallbackColour = new UWColor32(61, 28, 8, 255);
        }

        /// <summary>The compass (MAINWIDE.C setup_compass, PANELS.C).</summary>
        public static class Compass
        {
            /// <summary>Where COMPASS.GR 0's baked cross covers MAIN.BYT exactly.</summary>
            [Measured("MAIN.BYT, where COMPASS.GR 0 covers the baked cross")]
            public const int Left = 112, Top = 131;

            /// <summary>PANELS.C update_screen: the needle redraws when now >> 6 advances, 0.25 s every step.</summary>
            [Exe("uw1 ui/PANELS.C:362 update_screen, the slow ones when now >> 6 changes; :608 adjust_compass")]
            public const float StepSeconds = 0.25f;

            /// <summary>COMPASS.GR 0's sixteen needle positions.</summary>
            [Estimated("reference scene")]
            public static readonly float[] NeedleLeft = { 136, 128, 120, 116, 112, 112, 116, 124, 136, 144, 156, 160, 160, 156, 152, 144 };
            /// <summary>
            /// Both arrays hold 16 entries, one per needle position. Entry i of NeedleLeft pairs
            /// with entry i of NeedleTop, so they must keep the same length and order.
            /// </summary>
            [Estimated("reference scene")]
            public static readonly float[] NeedleTop = { 131, 133, 134, 137, 141, 146, 147, 150, 152, 150, 147, 146, 141, 137, 134, 133 };
        }

        /// <summary>The dragons that hang off the top of the view (seg036_3087_16E draws them, placed in the EXE's screen-bottom-up y and 320-wide x, converted).</summary>
        public static class Dragons
        {
            /// <summary>
            /// Neck, Head and Tail each hold two points, one per side of the view.
            /// </summary>
            [Exe("seg036_3087_16E draws them, EXE y converted")]
            public static readonly (int X, int Y)[] Neck = { (36, 134), (228, 134) };
            [Exe("seg036_3087_16E draws them, EXE y converted")]
            public static readonly (int X, int Y)[] Head = { (36, 145), (204, 145) };
            [Exe("seg036_3087_16E draws them, EXE y converted")]
            public static readonly (int X, int Y)[] Tail = { (40, 65), (224, 65) };

            /// <summary>
            /// One row per side, three points each.
            /// </summary>
            [Exe("dseg 824/830, 91E/92A")]
            public static readonly (int X, int Y)[,] Overlay =
            {
                { (40, 155), (48, 145), (36, 145) },
                { (204, 155), (204, 145), (200, 145) },
            };
        }

        /// <summary>The automap (ovr092_48B, ManageDungeonMap).</summary>
        public static class Map
        {
            /// <summary>The pixels drawn per block.</summary>
            [Exe("ovr092_48B")] public const int TileSize = 3;

            /// <summary>The automap's own frame: the origin 7 from the left and 4 from the screen's bottom edge.</summary>
            [Exe("ovr092_48B")] public const int CellLeft = 7, CellBottom = 4;

            /// <summary>The tile block's own place.</summary>
            [Derived("Screen.Height - CellBottom - 64 * TileSize")] public const int TilesTop = 4;

            /// <summary>GetPalette(1): the bar under the map.</summary>
            [Exe("ovr092_F66, GetPalette(1)")] public const int Palette = 1;

            /// <summary>The mark that stands for the player: BUTTONS.GR entry 63 (0x3F).</summary>
            [Exe("ovr092_F66, graphic 0x103F")] public const int PlayerMarkImage = 63;

            /// <summary>Its coloured dot sits just left of centre (BUTTONS.GR 0x3F); purely artwork.</summary>
            [Measured("BUTTONS.GR 0x3F")] public const int PlayerMarkDaggerColumn = 1;

            /// <summary>The level number's centre.</summary>
            [UserTuned("2026-09-03")] public const int LevelNumberCentre = 289;

            [UserTuned("2026-11-08, two rows lower after a comparison with the original; was 5 since 2026-09-03")]
            public const int LevelNumberTop = 7;

            /// <summary>The column a note is placed at, relative to the click (ManageDungeonMap: note->x = mx).</summary>
            [Exe("AUTOMAP.C ManageDungeonMap: note->x = mx")]
            public const int NoteColumnOffset = 0;

            /// <summary>The rows a note is placed below the click (note->y = my + 4).</summary>
            [Exe("AUTOMAP.C ManageDungeonMap: note->y = my + 4; erase: note->y - 5 <= my <= note->y")]
            public const int NoteRowsAboveClick = 4;

            /// <summary>
            /// This follows NoteRowsAboveClick, so changing that also moves the quill.
            /// </summary>
            [Derived("NoteRowsAboveClick: AUTOMAP.C mouse_putxy(curx + 10, my + 0x12), hot spot (9, 18)")]
            public const int WritingQuillRowsBelowTop = NoteRowsAboveClick;

            /// <summary>The close stone.</summary>
            [Estimated("BLNKMAP.BYT")] public static readonly UWRectInt Close = new UWRectInt(263, 150, 47, 26);

            /// <summary>The two ornaments that turn the map's pages.</summary>
            [Estimated("BLNKMAP.BYT")] public static readonly UWRectInt PageUp = new UWRectInt(298, 2, 22, 18);
            [Estimated("BLNKMAP.BYT")] public static readonly UWRectInt PageDown = new UWRectInt(298, 178, 22, 20);

            /// <summary>The erase stone and its label.</summary>
            [Estimated("BLNKMAP.BYT, the stone and its label")] public static readonly UWRectInt Erase = new UWRectInt(274, 117, 28, 32);

            /// <summary>The player's own notes.</summary>
            [Estimated("no source recorded")] public static readonly UWColor32 NoteColour = new UWColor32(60, 40, 25, 255);
        }

        /// <summary>The conversation screen (uw1 CONVERSE.C conv_interface, ui/PANELS.C draw_message_log_background).</summary>
        public static class Conversation
        {
            /// <summary>The header with the names and portraits, and the parchment under it with the conversation history (CONV.BYT).</summary>
            [Measured("CONV.BYT")] public const int HeaderLeft = 43, HeaderTop = 0, HeaderWidth = 190, HeaderHeight = 47;
            [Measured("CONV.BYT")] public const int ParchmentLeft = 42, ParchmentTop = 47, ParchmentWidth = 192, ParchmentHeight = 89;
            /// <summary>
            /// The history box runs from columns 59 to 218 and rows 53 to 131, inside the
            /// parchment's 42 to 234 and 47 to 136.
            /// </summary>
            [Measured("CONV.BYT")] public const int HistoryLeft = 59, HistoryTop = 53;

            [UserTuned("2026-09-30")] public const int HistoryWidth = 159;
            [Measured("CONV.BYT")] public const int HistoryHeight = 78;

            /// <summary>The choices sit in the message log's own frame.</summary>
            [Derived("MessageLog")] public const int ChoicesLeft = 15, ChoicesTop = 169, ChoicesWidth = 291, ChoicesHeight = 30;

            /// <summary>Where CONVERSE.C string_to_screen draws the two names.</summary>
            [Exe("CONVERSE.C string_to_screen")] public const int NpcNameLeft = 48, PlayerNameLeft = 144;

            /// <summary>
            /// The plates span 43 to 131 and 139 to 227. The portraits span 45 to 79 and 197 to
            /// 231, at 34 px each.
            /// </summary>
            [Measured("CONV.BYT")] public const int NameTop = 2;

            /// <summary>The name plates in CONV.BYT, 88 px wide.</summary>
            [Measured("CONV.BYT, the name plates")] public const int NameWidth = 88;

            /// <summary>The names' frames, at the plates' left edges.</summary>
            [Measured("CONV.BYT, 2026-09-11")] public const int NpcNameFrameLeft = 43, PlayerNameFrameLeft = 139;

            /// <summary>The two portraits.</summary>
            [Measured("CONV.BYT")] public const int NpcPortraitLeft = 45, PlayerPortraitLeft = 197;

            /// <summary>The portraits' top row and size.</summary>
            [Measured("CONV.BYT")] public const int PortraitTop = 11, PortraitSize = 34;

            /// <summary>The parchment's edges.</summary>
            [Exe("seg043_37F0_163")] public const int EdgeLeft = 52, EdgeRight = 220;
            /// <summary>
            /// Three edge rows, 27 px apart.
            /// </summary>
            [Exe("seg043_37F0_163")] public static readonly int[] EdgeTops = { 51, 78, 105 };
            /// <summary>The 16 px trade circles.</summary>
            [Measured("CONVERSE.GR, the circles")] public const int TradeSlotSize = 16;

            /// <summary>The trade slots' click size.</summary>
            [Exe("ovr095_52F")] public const int TradeSlotClickSize = 17;
            /// <summary>
            /// Each side has four slots in a two by two block: columns 21 px apart, rows 18 apart.
            /// The click box is 17, a pixel wider than the 16 px circle.
            /// </summary>
            [Exe("dseg 0xD74")] public static readonly (int X, int Y)[] NpcTradeSlots = { (91, 11), (112, 11), (91, 29), (112, 29) };
            [Exe("dseg 0xD54")] public static readonly (int X, int Y)[] PlayerTradeSlots = { (148, 11), (169, 11), (148, 29), (169, 29) };

            /// <summary>The red crosses over refused offers.</summary>
            [UserTuned("2026-09-18")] public static readonly (int X, int Y)[] NpcTradeCrosses = { (87, 17), (129, 17), (87, 35), (129, 35) };
            /// <summary>
            /// Each side has one cross per trade slot, in the slots' order, so both lists must keep
            /// four entries.
            /// </summary>
            [UserTuned("2026-09-18")] public static readonly (int X, int Y)[] PlayerTradeCrosses = { (144, 17), (186, 17), (144, 35), (186, 35) };
            [UserTuned("2026-09-18")] public const int TradeCrossSize = 3;

            /// <summary>The parchment edges cut into its lower corners.</summary>
            [Measured("CONV.BYT")] public const int ParchmentEdgeLeft = 100, ParchmentEdgeTop = 131, ParchmentEdgeRight = 220, ParchmentEdgeBottom = 135;

            /// <summary>The history's palette index (0x2E).</summary>
            [Measured("CONV.BYT")] public const byte SampleTextIndex = 46;

            /// <summary>The one colour for both names, #8C8CA8 in palette 0.</summary>
            [Estimated("reference: uimanager.CharNameColour; palette 0 has CONV.BYT's #8C8CA8 there")] public const int NameColourIndex = 101;

            /// <summary>
            /// The header spans columns 43 to 233 and rows 0 to 47. The parchment begins at row 47,
            /// right under it, and is a pixel wider on each side (42 to 234). Both rectangles copy
            /// the constants above when the type is first used.
            /// </summary>
            [Derived("HeaderLeft, HeaderTop, HeaderWidth, HeaderHeight")]
            public static readonly UWRectInt Header = new UWRectInt(HeaderLeft, HeaderTop, HeaderWidth, HeaderHeight);
            [Derived("ParchmentLeft, ParchmentTop, ParchmentWidth, ParchmentHeight")]
            public static readonly UWRectInt Parchment = new UWRectInt(ParchmentLeft, ParchmentTop, ParchmentWidth, ParchmentHeight);

            /// <summary>
            /// #8C8CA8 is (140, 140, 168). It must stay the colour palette 0 holds at
            /// NameColourIndex 101.
            /// </summary>
            [Measured("CONV.BYT, the sample names")] public static readonly UWColor32 NameColour = new UWColor32(140, 140, 168, 255);

            /// <summary>The text colours of the NPC, the player, the narrator and the interface.</summary>
            [Measured("CONV.BYT, index 0x2E")] public static readonly UWColor32 NpcText = new UWColor32(60, 40, 32, 255);
            [Estimated("reference: MessageDisplay PC_SAY")] public static readonly UWColor32 PlayerText = new UWColor32(136, 62, 20, 255);
            [Estimated("reference")] public static readonly UWColor32 NarratorText = new UWColor32(0, 0, 0, 255);
            [Estimated("as the message box's [MORE]")] public static readonly UWColor32 UiText = new UWColor32(255, 255, 255, 255);
        }

        /// <summary>The start menu and its screens.</summary>
        public static class MainMenu
        {
            /// <summary>The button stones.</summary>
            [Estimated("reference scene / 4")]
            public static readonly (int X, int Y)[] Buttons = { (98, 81), (81, 104), (72, 128), (85, 153) };

            /// <summary>The save list.</summary>
            [Estimated("no source recorded")] public const int SaveListTop = 84, SaveListPitch = 20;

            /// <summary>PaletteIndexMainScreen, ExileUI.cs.</summary>
            [Estimated("reference")] public const int Palette = 2;
            [Estimated("reference: PaletteIndexSaveGameSelected")] public const int SelectedColourIndex = 162;
            [Estimated("reference: PaletteIndexSaveGameUnSelected")] public const int UnselectedColourIndex = 170;
        }

        /// <summary>The active spells' icons (PANELS.C show_active_spells).</summary>
        public static class ActiveSpells
        {
            /// <summary>
            /// 0x56 = 86 is the first icon's column. The next icons sit at 0x45 = 69 and 0x34 = 52.
            /// </summary>
            [Exe("PANELS.C spell_x[0] 0x56")] public const int Right = 86;
            /// <summary>
            /// 0x3F = 63 rows up from the bottom row: 199 - 63 = 136.
            /// </summary>
            [Exe("PANELS.C active_spells, y 0x3F from the bottom")] public const int Top = 136;
            [Exe("PANELS.C spell_x, 0x56 - 0x45 = 0x45 - 0x34")] public const int Pitch = 17;
        }

        /// <summary>The container window (PANELS.GR 3) and the scroll arrows on it.</summary>
        public static class Container
        {
            /// <summary>The window appears beside the main window without covering the weapon.</summary>
            [Estimated("from the panel's position")] public const int OpenIconLeft = 241, OpenIconTop = 80;

            /// <summary>The scroll arrows.</summary>
            [UserTuned("before 2026-09-15, confirmed per user")]
            public const int ScrollDownRight = 314, ScrollSize = 8;
            [UserTuned("before 2026-09-15, confirmed per user")]
            public const int ScrollUpExtraLeft = 3;

            /// <summary>The prefab's RectTransform of the container panel.</summary>
            [UserTuned("before 2026-09-15, the user's prefab")]
            public const float PanelAnchoredX = 118.51324f, PanelAnchoredY = -0.503670f,
                PanelSizeDeltaX = -234.98553f, PanelSizeDeltaY = -158.99f;
            /// <summary>
            /// 236 is the same column as Panel.Left, but written as a literal.
            /// </summary>
            [Derived("PanelAnchored and PanelSizeDelta")] public const int FrameLeft = 236, FrameTop = 80;
        }

        public static class Flasks
        {
            /// <summary>The health and mana flasks.</summary>
            [Measured("MAIN.BYT")] public const int HealthLeft = 248, ManaLeft = 284, Top = 125;
            /// <summary>
            /// This is the flask art's height, 33 rows.
            /// </summary>
            [Measured("FLASKS.GR, 24 x 33")] public const int Rows = 33;
        }

        public static class Options
        {
            /// <summary>The options button and panel.</summary>
            [Estimated("reference scene / 4")] public const int ButtonLeft = 8, ButtonTop = 10;
            [Estimated("reference scene / 4")] public const int PanelLeft = 4, PanelTop = 10;
            /// <summary>The entries of the options panel.</summary>
            [Estimated("reference scene / 4")] public const int EntryLeft = 5, EntryTop = 12, EntryPitch = 15;
            /// <summary>
            /// Seven entries at a 15 px pitch from row 12 put the last entry's top at 12 + 6 * 15 =
            /// 102.
            /// </summary>
            [Measured("OPTBTNS.GR")] public const int EntryCount = 7;
        }

        /// <summary>The wide interface's panel (PANELS.GR 0).</summary>
        public static class Panel
        {
            /// <summary>
            /// The panel spans columns 236 to 319 and rows 7 to 121. Container.FrameLeft and
            /// Paperdoll.Page share the 236.
            /// </summary>
            [Measured("PANELS.GR 0 against MAIN.BYT")] public const int Left = 236, Top = 7;
            /// <summary>
            /// Top + Height = 121, the row where ChainTop puts the chain.
            /// </summary>
            [Measured("PANELS.GR, 83 x 114")] public const int Width = 83, Height = 114;

            /// <summary>The steps the panel takes to turn.</summary>
            [UserTuned("2026-09-02")] public const int TurnSteps = 8;

            /// <summary>The time per turn step, judged by eye against the original.</summary>
            [UserTuned("2026-09-02, by eye against the original")] public const float TurnStepSeconds = 0.25f;

            /// <summary>The chain beside the panel (CHAINS.GR).</summary>
            [Measured("CHAINS.GR against MAIN.BYT")] public const int ChainLeft = 272, ChainTop = 121, ShortChainTop = 3;

            /// <summary>The chain's frames.</summary>
            [Measured("CHAINS.GR")] public const int ChainFrames = 8;
            /// <summary>
            /// With ChainFrames at 8, frames 0 to 7 are the chain's, and the short chain starts
            /// right after them.
            /// </summary>
            [Measured("CHAINS.GR")] public const int ShortChainFirstFrame = 8;
        }

        /// <summary>The pointer's bands over the view.</summary>
        public static class PointerZones
        {
            [Exe("seg034_2F89_4E: xm < 57")] public const int LeftBorderColumn = 57;
            /// <summary>
            /// The test is xm &gt; 114, so the first column in the right band is 115, one past the
            /// number in the test.
            /// </summary>
            [Exe("seg034_2F89_4E: xm > 114")] public const int RightBorderColumn = 115;
            [Exe("seg034_2F89_4E: ym < 22")] public const int StrafeBandRows = 22;
            /// <summary>
            /// The test is ym &lt;= 45, so 46 is the first row outside the walk band.
            /// </summary>
            [Exe("seg034_2F89_4E: ym <= 45")] public const int WalkBandRows = 46;

            /// <summary>The same borders as fractions of the 172 x 113 view.</summary>
            [Derived("LeftBorderColumn / 172")] public const float LeftBorder = LeftBorderColumn / 172f;
            /// <summary>
            /// These fractions divide by the literals 172 and 113, the view window's size; they do
            /// not follow ViewWindowWidth or ViewWindowHeight. 57 / 172 gives about 0.331 and 115 /
            /// 172 about 0.669.
            /// </summary>
            [Derived("RightBorderColumn / 172")] public const float RightBorder = RightBorderColumn / 172f;
            /// <summary>
            /// Taking the fraction from 1 measures the band from the view's other edge: 1 - 22 /
            /// 113 gives about 0.805. The 113f keeps the division in floating point.
            /// </summary>
            [Derived("1 - StrafeBandRows / 113")] public const float StrafeBorder = 1 - StrafeBandRows / 113f;
            /// <summary>
            /// 1 - 46 / 113 gives about 0.593.
            /// </summary>
            [Derived("1 - WalkBandRows / 113")] public const float WalkBorder = 1 - WalkBandRows / 113f;
        }

        /// <summary>The power gem's own place on the screen (MAIN.BYT, PANELS.C draw_power_gem_background).</summary>
        public static class PowerGem
        {
            /// <summary>Its own 14 px black box with the coloured stones in it (PANELS.C 4, 139, 14, 14).</summary>
            [Measured("MAIN.BYT")] public const int Left = 4, Top = 139;
        }

        /// <summary>The rune hollow on the main picture.</summary>
        public static class RuneHollow
        {
            /// <summary>The hollow that frames the row of runes.</summary>
            [Measured("MAIN.BYT")] public const int Left = 173, Top = 136, Width = 49, Height = 19;

            /// <summary>Where the runes are drawn in the hollow.</summary>
            [Measured("MAIN.BYT")] public const int RuneLeft = 176, RuneTop = 138, RunePitch = 15;
        }

        /// <summary>The rune shelf on the panel (PANELS.GR 1).</summary>
        public static class RuneShelf
        {
            /// <summary>The shelf's slots, measured against the art.</summary>
            [Measured("PANELS.GR 1")] public const int Columns = 4;
            [UserTuned("2026-09-26")] public const int SlotLeft = 8, SlotTop = 5;
            /// <summary>
            /// Slots step 18 across and 15 down around 14 px cells, leaving 4 px and 1 px gaps.
            /// </summary>
            [Measured("PANELS.GR 1")] public const int PitchX = 18, PitchY = 15, Cell = 14;

            /// <summary>The shelf's click band, in the panel's own frame.</summary>
            [Exe("BeginInventory panel_input, x 0xF0 less Panel.Left")] public const int HitLeft = 0xF0 - Panel.Left;
            /// <summary>
            /// The band follows Panel.Left, so it moves with the panel. 0xF0 = 240 less 236 gives
            /// HitLeft 4, and 0x13B = 315 less 236 gives HitRight 79.
            /// </summary>
            [Exe("BeginInventory panel_input, x 0x13B less Panel.Left")] public const int HitRight = 0x13B - Panel.Left;
            /// <summary>
            /// The EXE counts y upward from the screen's bottom row, so a row becomes 199 - y
            /// before Panel.Top is taken off: 199 - 189 - 7 = 3.
            /// </summary>
            [Exe("BeginInventory panel_input, y 0xBD from the bottom, less Panel.Top")] public const int HitTop = Screen.Height - 1 - 0xBD - Panel.Top;
            /// <summary>
            /// 199 - 82 - 7 = 110. HitTop stays above HitBottom because the larger EXE y is higher
            /// on the screen.
            /// </summary>
            [Exe("BeginInventory panel_input, y 0x52 from the bottom, less Panel.Top")] public const int HitBottom = Screen.Height - 1 - 0x52 - Panel.Top;

            /// <summary>The band below the last row that is cleared.</summary>
            [Estimated("PANELS.GR 1, below the last row ending at 92")] public const int ClearTop = 93;
            /// <summary>
            /// The cleared band runs from row 93, just after the last slot row ends at 92, down to
            /// row 110.
            /// </summary>
            [Estimated("PANELS.GR 1")] public const int ClearBottom = 110;
        }

        /// <summary>The whole screen (MAIN.BYT).</summary>
        public static class Screen
        {
            /// <summary>
            /// 320 / 200 = 1.6 against a 4:3 screen, so a pixel's width over its height is (4 / 3)
            /// / 1.6 = 0.8333.
            /// </summary>
            [Measured("MAIN.BYT, 320 x 200")] public const int Width = 320, Height = 200;

            /// <summary>320 x 200 shown at 4:3, so each game pixel is 1.2 times as tall as it is wide.</summary>
            [Derived("320 x 200 shown at 4:3")] public const float PixelAspect = 0.8333333f;
        }
    }
}
