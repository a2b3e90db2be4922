namespace UWDataImport.UWData
{
    // Lays out UW2's character-creation answers as a grid of buttons in the
    // right half of the original 320x200 screen (from column 160), with an
    // optional question line above them.
    public static class UWChargenLayoutUw2
    {
        public struct Arrangement
        {
            public int Count;
            public int Columns;
            public int Rows;
            public int Spacing;
            public int Width;
            public int Height;
            public bool HasQuestion;

            // Where the question and the first row of answers start.
            public int QuestionY;
            public int FirstRowY;
        }

        public static Arrangement Arrange(int piCount, int piWidth, int piHeight, bool pbQuestion)
        {
            // The row pitch is a button plus a 4-pixel gap. Y counts up from the bottom, so each
            // row sits one pitch below the one before.
            int liHeaderHeight = piHeight + 4;
            int liRoom = 196 - (pbQuestion ? 20 : 0);
            // Enough columns are used that one column's stack, without a trailing gap, fits the
            // room left after the question line. Eight 14-pixel answers give 8 * 18 - 4 = 140,
            // which fits in 196, so one column of 8 rows. Twelve give 212, so two columns of 6.
            int liColumns = (piCount * liHeaderHeight - 4) / liRoom + 1;
            int liRows = (piCount + liColumns - 1) / liColumns;
            int liRowsUp = liRows + (pbQuestion ? 1 : 0);

            // This centres the rows and the question in the screen height. Eight 14-pixel rows
            // without a question put the first row's top at 197 - 28 = 169.
            int liBottom = (196 - liRowsUp * liHeaderHeight + 4) / 2;
            liBottom = 197 - liBottom;

            // Spacing splits what the buttons leave of the 160 columns into equal gaps at both
            // sides and between them. Two 67-wide columns give (160 - 134) / 3 = 8.
            return new Arrangement
            {
                Count = piCount,
                Columns = liColumns,
                Rows = liRows,
                Spacing = (160 - liColumns * piWidth) / (liColumns + 1),
                Width = piWidth,
                Height = piHeight,
                HasQuestion = pbQuestion,
                QuestionY = liBottom,
                FirstRowY = pbQuestion ? liBottom - liHeaderHeight : liBottom,
            };
        }

        // The corner of the answer at a given index, on the original canvas.
        public static void Place(Arrangement pOArrangement, int piIndex, out int piX, out int piY)
        {
            piX = 160 + pOArrangement.Spacing
                + (piIndex % pOArrangement.Columns) * (pOArrangement.Width + pOArrangement.Spacing);
            piY = pOArrangement.FirstRowY - (piIndex / pOArrangement.Columns) * (pOArrangement.Height + 4);
        }

        // Which answer, if any, a point on the original 320x200 canvas falls on.
        // The gaps between answers and the question above them belong to none.
        public static int AnswerAt(Arrangement pOArrangement, int piX, int piY)
        {
            int liCell = pOArrangement.Width + pOArrangement.Spacing;
            int liHeaderHeight = pOArrangement.Height + 4;
            int liLeft = 160 + pOArrangement.Spacing;
            int liTop = pOArrangement.FirstRowY;

            // These checks come before dividing, because integer division rounds toward zero and
            // would fold a point just left of or above the grid into the first cell.
            if (piY > liTop || piX < liLeft || liCell <= 0)
            {
                return -1;
            }

            int liIndex = ((liTop - piY) / liHeaderHeight) * pOArrangement.Columns + (piX - liLeft) / liCell;
            // Without the column check, a point right of the last column would wrap into the next
            // row's index.
            if (liIndex < 0 || liIndex >= pOArrangement.Count || (piX - liLeft) / liCell >= pOArrangement.Columns)
            {
                return -1;
            }

            int liInCellX = (piX - liLeft) - liCell * (liIndex % pOArrangement.Columns);
            int liInCellY = liTop - piY - liHeaderHeight * (liIndex / pOArrangement.Columns);
            // The point must land on the button itself, not the spacing to its right or the
            // 4-pixel gap below it.
            return liInCellX < pOArrangement.Width && liInCellY < pOArrangement.Height ? liIndex : -1;
        }

        // One step along the list, clamped to the ends.
        public static int Move(Arrangement pOArrangement, int piSelected, int piStep)
        {
            int liIndex = piSelected + piStep;
            if (liIndex < 0)
            {
                return 0;
            }

            return liIndex < pOArrangement.Count ? liIndex : pOArrangement.Count - 1;
        }
    }
}
