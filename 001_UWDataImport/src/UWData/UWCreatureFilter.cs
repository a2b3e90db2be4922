using System;

namespace UWDataImport.UWData
{
    /// <summary>The flags a creature search is narrowed by; Any takes every creature.</summary>
    [Flags]
    public enum UWCreatureFilter
    {
        Any = 0,
        // A live record whose dead bit is clear.
        Living = 1,
        // A creature with its object data.
        HasObject = 2,
        // A creature whose object has been spawned in the world.
        Spawned = 4,
    }
}
