using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The world as the critter brain sees it: what it may ask about and what its decisions do.
    /// UWCreatureActor answers for one creature.
    /// </summary>
    public interface ICritterHost
    {
        // One step of the creature's body along its heading and speed.
        StepResult RunMotion();
        int FloorLevelAt(int piTileX, int piTileY);
        bool IsMagicBlockedAt(int piTileX, int piTileY);
        // The level counting from 1, 0 without a world.
        int DungeonLevel { get; }
        bool TybalOrbStands { get; }
        // The player (index 1) or an object of the level by its masterlist index.
        CritterTarget GetObject(int piIndex);
        // The tile the player sees from.
        UWTilePos ViewTile { get; }
        bool HasLineOfSight(int piX0, int piY0, int piZ0, int piX1, int piY1, int piZ1);
        bool IsStraightLineClear(int piToTileX, int piToTileY);
        bool TryFindPath(int piFromX, int piFromY, int piFromHeight, int piToTileX, int piToTileY, int piToHeight, int piRangeBudget, List<UWTilePos> pOSquares, List<bool> pOJumps);
        bool Teleport(int piTileX, int piTileY);
        bool UseDoor(int piDoorIndex);
        void PickDoor(int piDoorIndex, int piSkill);
        void BashDoor(int piDoorIndex, int piDamage);
        void OnSwingStarted(int piAttack);
        void OnBlow(int piTargetIndex, int piAttack, int piCharge, int piSwingType, int piFlank);
        void OnMissileLaunched(int piAmmoIndex, int piPitch);
        void OnSpellCast(int piSpellIndex, int piPitch);
        void OnTalk();
        void PlaySound(int piSound);
        void PlayMusic(int piTheme, bool pbSwing);
        void OnDrowned();
        void OnDeathStarted(bool pbByPlayer);
        // True when a special death refuses to let the creature die.
        bool VetoDeath();
        void OnDeathFinished();
    }
}
