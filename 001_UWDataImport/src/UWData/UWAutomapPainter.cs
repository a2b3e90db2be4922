using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Draws a level's automap onto the 320 by 200 parchment picture, in palette indices: each
    /// of the 64 by 64 tiles a 3 by 3 cell from 7 across and 4 up from the bottom, row 0 of the
    /// map at the bottom. A revealed open tile is left as parchment, water and lava are filled,
    /// a door, a bridge and stairs get their marks, and the edges between a revealed tile and
    /// what is solid or unknown are pencilled. Each pencil stroke takes one of a few shades, by
    /// the random rule, so the lines look drawn by hand. A tile seen but never walked (keys 10
    /// to 15) shows as a dotted outline.
    /// </summary>
    public static class UWAutomapPainter
    {
        /// <summary>What a random draw is for, so each use draws its own value.</summary>
        public enum RandomUse { Pencil, Water, Lava, Door, Bridge, Stairs, Seen }

        public const int Width = 320;
        public const int Height = 200;
        // The map's geometry and its codes, as UWAutomapView, UWLevel and UWAutomapCode have them.
        public const int Tiles = 64;
        public const int TileSize = 3;
        public const int Left = 7;
        public const int Bottom = 4;
        public const int FirstUndiscovered = 10;
        public const int Water = 1;
        public const int Lava = 2;
        public const int Door = 1;
        public const int Bridge = 2;
        public const int Stairs = 3;

        // The palette-1 shades each mark is drawn with.
        private static readonly byte[] msPencil = { 1, 2, 3 };
        private static readonly byte[] msWater = { 48, 49, 50 };
        private static readonly byte[] msLava = { 32, 33, 34 };
        private static readonly byte[] msDoor = { 96, 97 };
        private static readonly byte[] msBridge = { 80, 81 };

        public static void Paint(byte[] pyImage, byte[] pyAutomap, Func<int, int, RandomUse, int> pFRandom, UWGame peGame)
        {
            if (pyImage == null || pyAutomap == null || pyImage.Length < Width * Height) return;
            for (int liY = 0; liY < Tiles; liY++)
            {
                for (int liX = 0; liX < Tiles; liX++)
                {
                    int liCode = fCode(pyAutomap, liX, liY);
                    if (liCode == 0) continue;
                    int liType = liCode & 15;
                    if (liType >= FirstUndiscovered)
                    {
                        fSeen(pyImage, liX, liY, pFRandom);
                        continue;
                    }
                    if (liType == 0) continue;
                    int liTerrain = peGame == UWGame.Uw1 ? (liCode >> 4) & 3 : (liCode >> 6) & 3;
                    int liKind = peGame == UWGame.Uw1 ? (liCode >> 6) & 3 : (liCode >> 4) & 3;
                    if (liTerrain == Water) fFill(pyImage, liX, liY, fPick(msWater, pFRandom(liX, liY, RandomUse.Water)));
                    else if (liTerrain == Lava) fFill(pyImage, liX, liY, fPick(msLava, pFRandom(liX, liY, RandomUse.Lava)));
                    if (liKind == Door) fCross(pyImage, liX, liY, fPick(msDoor, pFRandom(liX, liY, RandomUse.Door)));
                    else if (liKind == Bridge) fFill(pyImage, liX, liY, fPick(msBridge, pFRandom(liX, liY, RandomUse.Bridge)));
                    else if (liKind == Stairs) fStairs(pyImage, liX, liY, fPick(msPencil, pFRandom(liX, liY, RandomUse.Stairs)));
                    fEdges(pyImage, pyAutomap, liX, liY, fPick(msPencil, pFRandom(liX, liY, RandomUse.Pencil)));
                }
            }
        }

        private static int fCode(byte[] pyAutomap, int piX, int piY)
        {
            int liAt = piY * Tiles + piX;
            return piX < 0 || piY < 0 || piX >= Tiles || piY >= Tiles
                || liAt >= pyAutomap.Length ? 0 : pyAutomap[liAt];
        }

        // A neighbour that is solid, unknown or off the map gets a line.
        private static bool fWalled(byte[] pyAutomap, int piX, int piY)
        {
            int liCode = fCode(pyAutomap, piX, piY);
            int liType = liCode & 15;
            return liCode == 0 || liType == 0 || liType >= FirstUndiscovered;
        }

        private static byte fPick(byte[] paShades, int piRandom) => paShades[(piRandom & 0x7FFF) % paShades.Length];

        // Cell pixel (piColumn, piRow) of a tile, row 0 at the cell's top.
        private static void fPut(byte[] pyImage, int piX, int piY, int piColumn, int piRow, byte pyIndex)
        {
            int liLeft = Left + piX * TileSize;
            int liTop = Height - Bottom - (piY + 1) * TileSize;
            pyImage[(liTop + piRow) * Width + liLeft + piColumn] = pyIndex;
        }

        private static void fFill(byte[] pyImage, int piX, int piY, byte pyIndex)
        {
            for (int liRow = 0; liRow < 3; liRow++)
                for (int liColumn = 0; liColumn < 3; liColumn++) fPut(pyImage, piX, piY, liColumn, liRow, pyIndex);
        }

        private static void fCross(byte[] pyImage, int piX, int piY, byte pyIndex)
        {
            fPut(pyImage, piX, piY, 1, 0, pyIndex);
            fPut(pyImage, piX, piY, 0, 1, pyIndex);
            fPut(pyImage, piX, piY, 1, 1, pyIndex);
            fPut(pyImage, piX, piY, 2, 1, pyIndex);
            fPut(pyImage, piX, piY, 1, 2, pyIndex);
        }

        private static void fStairs(byte[] pyImage, int piX, int piY, byte pyIndex)
        {
            for (int liColumn = 0; liColumn < 3; liColumn++)
            {
                fPut(pyImage, piX, piY, liColumn, 0, pyIndex);
                fPut(pyImage, piX, piY, liColumn, 2, pyIndex);
            }
        }

        private static void fSeen(byte[] pyImage, int piX, int piY, Func<int, int, RandomUse, int> pFRandom)
        {
            fPut(pyImage, piX, piY, 1, 1, fPick(msPencil, pFRandom(piX, piY, RandomUse.Seen)));
        }

        private static void fEdges(byte[] pyImage, byte[] pyAutomap, int piX, int piY, byte pyIndex)
        {
            for (int liAt = 0; liAt < 3; liAt++)
            {
                if (fWalled(pyAutomap, piX, piY + 1)) fPut(pyImage, piX, piY, liAt, 0, pyIndex);
                if (fWalled(pyAutomap, piX, piY - 1)) fPut(pyImage, piX, piY, liAt, 2, pyIndex);
                if (fWalled(pyAutomap, piX - 1, piY)) fPut(pyImage, piX, piY, 0, liAt, pyIndex);
                if (fWalled(pyAutomap, piX + 1, piY)) fPut(pyImage, piX, piY, 2, liAt, pyIndex);
            }
        }
    }
}
