/*
 * lays out the vitality/attributes page as page-relative rows, columns and colours, with one
 * ready-made instance per game, while Of hands back whichever instance the game profile's layout
 * carries for the given textures. row helpers step down from the first value or skill line by
 * RowHeight. PagingStepAt turns a point into a back or forward page step. the colour getters read
 * palette 0 when an index is set and fall back to a fixed colour otherwise.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// the vitality/attributes page within its frame. the UW2 name, class and paging
    /// lines are given in screen coordinates and turned into page rows and columns.
    /// </summary>
    public sealed class UWStatsPageGeometry
    {
        public int PageWidth { get; private set; }
        public int PageHeight { get; private set; }

        public const int RowHeight = 7;
        public const int SkillRows = 6;

        public int NameTop { get; private set; }
        public float NameCentreX { get; private set; }
        public int ClassTop { get; private set; }
        public int LabelLeft { get; private set; }
        public int ValueRight { get; private set; }
        public int FirstValueTop { get; private set; }
        public int FirstSkillTop { get; private set; }

        public int PagingLeft { get; private set; }
        public int PagingRight { get; private set; }
        public int PagingTop { get; private set; }
        public int PagingBottom { get; private set; }
        public int PagingSplit { get; private set; }

        public int ValueColourIndex { get; private set; }
        public int SkillColourIndex { get; private set; }
        public UWColor32 FixedValueColour { get; private set; }
        public UWColor32 FixedSkillColour { get; private set; }
        public bool IsPageOpaque { get; private set; }

        /// <summary>
        /// row n starts n * RowHeight below the first line, so UW1 value row 2 sits at 21 + 14 =
        /// 35.
        /// </summary>
        public int ValueTop(int piRow) { return FirstValueTop + piRow * RowHeight; }
        public int SkillTop(int piRow) { return FirstSkillTop + piRow * RowHeight; }

        /// <returns>-1 back, +1 forward, 0 none.</returns>
        public int PagingStepAt(float pfX, float pfRow)
        {
            // all four bounds are half-open, so a point exactly on PagingRight or PagingBottom is
            // outside; for UW2 the box covers columns 5..80 and rows 102..111.
            if (pfX < PagingLeft || pfX >= PagingRight || pfRow < PagingTop || pfRow >= PagingBottom) return 0;
            // points left of PagingSplit step back; in UW2 column 42 gives -1 and column 43 gives
            // +1.
            return pfX < PagingSplit ? -1 : 1;
        }

        public UWColor32 ValueColour(UWPalettes pOPalettes) { return fColour(pOPalettes, ValueColourIndex, FixedValueColour); }
        public UWColor32 SkillColour(UWPalettes pOPalettes) { return fColour(pOPalettes, SkillColourIndex, FixedSkillColour); }

        static UWColor32 fColour(UWPalettes pOPalettes, int piIndex, UWColor32 poFixed)
        {
            // a negative index, as UW1 uses, returns the fixed colour without touching the
            // palettes.
            if (piIndex < 0) return poFixed;
            UWPalette loPalette = pOPalettes != null ? pOPalettes.GetPalette(0) : null;
            // a null palette set or a missing palette 0 also falls back to the fixed colour.
            if (loPalette == null) return poFixed;
            UWColor32 loColour = loPalette.GetUWColor(piIndex);
            // alpha is forced to 255, so a palette colour always comes back opaque whatever the
            // entry holds.
            loColour.A = 255;
            return loColour;
        }

        public static UWStatsPageGeometry Of(UWTextures pOTextures)
        {
            return UWGameProfiles.LayoutOf(pOTextures).StatsPage;
        }

        /// <summary>
        /// flips a screen y into a page row as 199 - y - 7, so the UW2 name line at 189 lands on
        /// row 3 and the first value line at 175 on row 17.
        /// </summary>
        static int fUw2Row(int piScreenY) { return 199 - piScreenY - 7; }
        /// <summary>
        /// page columns start at screen x 235, so 240 becomes column 5 and 309 becomes column 74.
        /// </summary>
        static int fUw2Column(int piScreenX) { return piScreenX - 235; }

        /// <summary>
        /// UW1 takes its paging box and both colours from UWClassicLayout, and its -1 colour
        /// indices keep the fixed colours in use.
        /// </summary>
        public static readonly UWStatsPageGeometry Uw1 = new UWStatsPageGeometry
        {
            PageWidth = 83, PageHeight = 0x72,
            NameTop = 7, NameCentreX = 41.5f,
            ClassTop = 14, LabelLeft = 6,
            ValueRight = 76, FirstValueTop = 21, FirstSkillTop = 64,
            PagingLeft = UWClassicLayout.Stats.PageBack.X,
            PagingRight = UWClassicLayout.Stats.PageForward.X + UWClassicLayout.Stats.PageForward.Width,
            PagingTop = UWClassicLayout.Stats.PageBack.Y, PagingBottom = UWClassicLayout.Stats.PageBack.Y + UWClassicLayout.Stats.PageBack.Height,
            PagingSplit = UWClassicLayout.Stats.PageForward.X,
            ValueColourIndex = -1, SkillColourIndex = -1,
            FixedValueColour = UWClassicLayout.Stats.ValueColour, FixedSkillColour = UWClassicLayout.Stats.SkillColour,
            IsPageOpaque = false
        };

        public static readonly UWStatsPageGeometry Uw2 = new UWStatsPageGeometry
        {
            PageWidth = 79,
            PageHeight = 112,
            NameTop = fUw2Row(189), NameCentreX = fUw2Column(240) + 36,
            ClassTop = fUw2Row(182), LabelLeft = fUw2Column(240), ValueRight = fUw2Column(309),
            FirstValueTop = fUw2Row(175), FirstSkillTop = fUw2Row(132),
            PagingLeft = fUw2Column(240), PagingRight = fUw2Column(315) + 1,
            PagingTop = fUw2Row(90), PagingBottom = fUw2Row(81) + 1, PagingSplit = fUw2Column(240) + 38,
            ValueColourIndex = 196,
            SkillColourIndex = 201,
            FixedValueColour = UWClassicLayout.Stats.ValueColour, FixedSkillColour = UWClassicLayout.Stats.SkillColour,
            IsPageOpaque = true
        };
    }
}
