using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The level as the motion code sees it: the tiles, the bodies standing in them, and the
    /// world's answers when a mover pushes, touches or is used by something.
    /// </summary>
    public interface IUWMotionWorld
    {
        /// <summary>
        /// The tile's type (0 solid, 1 open, 2 to 5 diagonals, 6 to 9 slopes), its floor height
        /// (0 to 15) and its terrain class (0 ground, 1 water, 2 lava, 3 ice). False off the map.
        /// </summary>
        bool TryGetTile(int piTileX, int piTileY, out int piType, out int piFloor, out int piTerrain);

        // Adds the bodies in a tile to the list; nothing off the map.
        void GetBodiesInTile(int piTileX, int piTileY, List<UWMotionBody> pOBodies);

        // A mover shoved an object: its heading (0 to 65535), speed and lift.
        void PushObject(int piIndex, int piHeading, int piSpeed, int piLift, int piTileX, int piTileY);

        // An object that works when something runs into it was reached by the mover.
        void UseOnMover(int piIndex, int piMoverIndex, int piTileX, int piTileY);

        // The mover came onto a move trigger.
        void TriggerMove(int piMoverIndex, int piTriggerIndex, int piTileX, int piTileY);

        // A draw of the game's random numbers, 0 to 32767.
        int Random();
    }
}
