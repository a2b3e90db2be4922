namespace UWDataImport.UWData
{
    /// <summary>
    /// What the player's vitals ask of the body that carries them: its worn protection and
    /// regeneration, where it stands and how it moves.
    /// </summary>
    public interface IUWVitalsHost
    {
        // The damage types the worn things make the player proof against (bits).
        int DamageTypeProof { get; }

        // Worn armour on a body part (0 head, 1 body, 2 legs, 3 feet); 0 outside them.
        int GetArmourAt(int piPart);

        // UWWornRegeneration bits of what is worn.
        int WornRegeneration { get; }

        // Zero-based; -1 with no level.
        int DungeonLevelIndex { get; }

        int PlayerTileX { get; }

        bool IsMoving { get; }

        // The share of the full speed being made, 0 to 1.
        float MovementFraction { get; }

        // Swimming, on lava, hovering or shaken: any state but walking on ground.
        bool IsInMotionState { get; }
    }
}
