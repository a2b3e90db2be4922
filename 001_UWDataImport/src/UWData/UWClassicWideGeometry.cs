/*
 * Widens the classic game screen per game: rows fall into four horizontal bands, each band has its
 * own cut columns, and extra width is spread over those cuts. ShiftX maps an original column to
 * its widened position, and OriginalColumn maps it back; both go through Band and Share, so they
 * agree on where the gaps open. IsHolePixel tests pixels of the view hole.
 */
using System.Runtime.CompilerServices;

namespace UWDataImport.UWData
{
    public sealed class UWClassicWideGeometry
    {
        public bool PanelSlides { get; private set; }

        public int TopRows { get; private set; }

        public int LedgeTop { get; private set; }

        public int ScrollTop { get; private set; }

        public int[][] Cuts { get; private set; }

        public int[][] Sources { get; private set; }

        public UWRectInt Hole { get; private set; }

        public int CameraLeft { get; private set; }

        public int CameraTop { get; private set; }

        public int CameraRight { get; private set; }

        public int CameraBottom { get; private set; }

        public int HoleBlack { get; private set; }

        public bool CoversBakedNeedle { get; private set; }

        public bool HasDragons { get; private set; }

        public float ProjectionCentreRow { get; private set; }

        public int WeaponRow { get; private set; }

        /// <summary>
        /// Band 0 is above TopRows, band 1 is up to LedgeTop, band 2 is up to ScrollTop, and band 3
        /// is the rest. With Uw1, row 100 is in band 1 and row 170 is in band 3.
        /// </summary>
        public int Band(int piRow)
        {
            if (piRow < TopRows)
            {
                return 0;
            }
            if (piRow < LedgeTop)
            {
                return 1;
            }
            if (piRow < ScrollTop)
            {
                return 2;
            }
            return 3;
        }

        /// <summary>
        /// piWhich picks one cut column from the band that contains piRow.
        /// </summary>
        public int Cut(int piRow, int piWhich)
        {
            return Cuts[Band(piRow)][piWhich];
        }

        /// <summary>
        /// Counts the cuts at or left of piX, which assumes the cuts are ascending, and shifts by
        /// that fraction of piExtra. With three cuts, piExtra 30 and two cuts passed, the shift is
        /// 30*2/3 = 20.
        /// </summary>
        public int ShiftX(int piX, int piY, int piExtra)
        {
            int[] rowCuts = Cuts[Band(piY)];
            int passed = 0;
            while (passed < rowCuts.Length && piX >= rowCuts[passed])
            {
                passed++;
            }
            return Share(piExtra, passed, rowCuts.Length);
        }

        /// <summary>
        /// Reverses ShiftX. A column before a cut plus its shift moves back by that shift. A column
        /// inside the gap opened at that cut returns -1 because it has no source. Columns past
        /// every cut lose the whole piExtra.
        /// </summary>
        public int OriginalColumn(int piX, int piRow, int piExtra)
        {
            if (piExtra <= 0)
            {
                return piX;
            }
            int[] rowCuts = Cuts[Band(piRow)];
            for (int index = 0; index < rowCuts.Length; index++)
            {
                int shift = Share(piExtra, index, rowCuts.Length);
                if (piX < rowCuts[index] + shift)
                {
                    return piX - shift;
                }
                if (piX < rowCuts[index] + Share(piExtra, index + 1, rowCuts.Length))
                {
                    return -1;
                }
            }
            return piX - piExtra;
        }

        /// <summary>
        /// Multiplies before dividing, so the result is truncated only once. Share(10, 1, 3) is 3.
        /// </summary>
        public static int Share(int piExtra, int piCuts, int piOf)
        {
            return piExtra * piCuts / piOf;
        }

        /// <summary>
        /// A non-negative HoleBlack marks near-black as hole; Uw2's 8 accepts RGB sums of 8 or
        /// less. Otherwise only zero alpha counts as hole.
        /// </summary>
        public bool IsHolePixel(UWColor32 pOPixel)
        {
            if (HoleBlack >= 0)
            {
                return pOPixel.R + pOPixel.G + pOPixel.B <= HoleBlack;
            }
            return pOPixel.A == 0;
        }

        public static UWClassicWideGeometry Of(UWTextures pOTextures)
        {
            return UWGameProfiles.LayoutOf(pOTextures).ClassicWide;
        }

        /// <summary>
        /// Copies a rectangular table into jagged rows, giving Uw1 the same int[][] shape that
        /// Uw2's cuts already have.
        /// </summary>
        private static int[][] fRows(int[,] piTable)
        {
            int[][] rows = new int[piTable.GetLength(0)][];
            for (int row = 0; row < rows.Length; row++)
            {
                rows[row] = new int[piTable.GetLength(1)];
                for (int column = 0; column < rows[row].Length; column++)
                {
                    rows[row][column] = piTable[row, column];
                }
            }
            return rows;
        }

        public static readonly UWClassicWideGeometry Uw1 = new UWClassicWideGeometry
        {
            PanelSlides = false,
            TopRows = 19,
            LedgeTop = 128,
            ScrollTop = 168,
            Cuts = fRows(UWClassicLayout.ClassicWide.Cuts),
            Sources = UWDataImport.Presentation.UWMainFrame.ClassicWideSources,
            Hole = UWClassicLayout.ClassicWide.Hole,
            CameraLeft = 50,
            CameraTop = 17,
            CameraRight = 226,
            CameraBottom = 138,
            HoleBlack = -1,                  // the hole is marked by alpha, not by dark RGB
            CoversBakedNeedle = true,
            HasDragons = true,
            ProjectionCentreRow = 75.5f,
            WeaponRow = 131,
        };

        public static readonly UWClassicWideGeometry Uw2 = new UWClassicWideGeometry
        {
            PanelSlides = true,
            TopRows = 15,
            LedgeTop = 145,
            ScrollTop = 167,
            Cuts = UWClassicLayoutUw2.ClassicWide.Cuts,
            Sources = UWClassicLayoutUw2.ClassicWide.Sources,
            Hole = UWClassicLayoutUw2.ClassicWide.Hole,
            CameraLeft = 16,
            CameraTop = 16,
            CameraRight = 224,
            CameraBottom = 144,
            HoleBlack = 8,
            CoversBakedNeedle = false,
            HasDragons = false,
            ProjectionCentreRow = 81.5f,
            WeaponRow = 144,
        };
    }
}
