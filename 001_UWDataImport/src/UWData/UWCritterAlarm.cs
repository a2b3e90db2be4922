namespace UWDataImport.UWData
{
    /// <summary>
    /// The cry of a creature attacked by the player: who cried (index 0 is no alarm), its kind,
    /// where and when. Creatures of that kind near enough and soon enough take up the fight.
    /// </summary>
    public sealed class UWCritterAlarm
    {
        // Four seconds of the critter clock.
        public const long FreshTicks = 4 * UWCritterClock.TicksPerSecond;
        // How far along the grid the cry carries, in tiles.
        public const int HearingTiles = 8;

        public int Index { get; private set; }
        public int Kind { get; private set; }
        public int TileX { get; private set; }
        public int TileY { get; private set; }
        public long Clock { get; private set; }

        public void Raise(int piIndex, int piKind, int piTileX, int piTileY, long plClock)
        {
            Index = piIndex;
            Kind = piKind;
            TileX = piTileX;
            TileY = piTileY;
            Clock = plClock;
        }

        public bool IsFresh(long plClock)
        {
            return Index != 0 && plClock - Clock <= FreshTicks;
        }

        /// <summary>Whether a creature of a kind on a tile hears the fresh cry of another creature.</summary>
        public bool Calls(int piIndex, int piKind, int piTileX, int piTileY, long plClock)
        {
            return IsFresh(plClock) && piIndex != Index && piKind == Kind
                && System.Math.Abs(piTileX - TileX) + System.Math.Abs(piTileY - TileY) <= HearingTiles;
        }
    }
}
