namespace UWDataImport.UWData
{
    /// <summary>
    /// The player's body as the rules see it: where it stands and looks, its vitals and pack, and
    /// the few things the rules do to it (UWPlayerAvatar).
    /// </summary>
    public interface IUWPlayerAvatar
    {
        bool HasBody { get; }
        /// <summary>The spot under the player, its height the floor's there.</summary>
        UWSpot FloorSpot { get; }
        /// <summary>The spot of the player's feet, its height the feet's own.</summary>
        UWSpot FeetSpot { get; }
        /// <summary>The eye's world x and z.</summary>
        void GetEyePosition(out float pfX, out float pfZ);
        /// <summary>The level view direction, x and z of a unit vector.</summary>
        void GetViewDirection(out float pfX, out float pfZ);
        float ViewYawDegrees { get; }
        bool IsSwimming { get; }
        bool IsOnLava { get; }
        bool IsOnGround { get; }
        UWInventoryModel Inventory { get; }
        UWPlayerVitals Vitals { get; }
        int DamageTypeProof { get; }
        void BounceUp(int piIntensity);
        bool Jump(int piForce, bool pbStop, int piMinimum);
        /// <summary>Moves the player with a floor that went from piOldZPos to piNewZPos.</summary>
        void FollowFloor(int piOldZPos, int piNewZPos, bool pbSetHeight);
        void LeaveCombatMode();
    }
}
