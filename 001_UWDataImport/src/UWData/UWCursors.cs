using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>The pointer pictures (CURSORS.GR); each CursorEnum value is its picture's place in the file.</summary>
    public sealed class UWCursors
    {
        public enum CursorEnum
        {
            Arrow = 0,
            Aim = 1,
            TopLeft = 2,
            Top = 3,
            TopRight = 4,
            Left = 5,
            Center = 6,
            Right = 7,
            BottomLeft = 8,
            Bottom = 9,
            BottomRight = 10,
            TargetSpell = 11,
            // The names the commands and the modern pointer give the same pictures.
            Command = Arrow,
            CUR_LOOK = Arrow,
            CUR_ATTACK = Aim,
            CUR_TARGET = TargetSpell
        }

        public UWCursors(List<UWTexture> pOPictures)
        {
            Pictures = pOPictures ?? new List<UWTexture>();
        }

        public List<UWTexture> Pictures { get; }
    }
}
