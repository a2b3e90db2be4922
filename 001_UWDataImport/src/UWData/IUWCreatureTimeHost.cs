namespace UWDataImport.UWData
{
    /// <summary>
    /// The scene's side of letting time pass for a level's creatures (UWLevelExit.PassTime):
    /// where the player stands, removing a creature, and bringing a changed one's body in line.
    /// </summary>
    public interface IUWCreatureTimeHost
    {
        UWSpot PlayerSpot { get; }
        void RemoveCreature(UWNpc pONpc);
        void CreatureChanged(UWNpc pONpc);
    }
}
