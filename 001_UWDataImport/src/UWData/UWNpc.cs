namespace UWDataImport.UWData
{
    /// <summary>
    /// An object in a mobile slot: the shared record plus the 19-byte creature record
    /// (UWNpcRecordCodec), with the fields the game changes decoded and the raw bytes kept.
    /// </summary>
    public class UWNpc : UWObject
    {
        public UWNpc(ushort psId) : base(psId)
        {
        }

        /// <summary>The record as read; the codec writes back over a copy of it.</summary>
        public byte[] RawNpcBytes { get; set; }

        // True once a creature record was read into this object.
        public bool NPCUsed { get; set; }

        public byte HitPoints { get; set; }

        /// <summary>The same hit points as HitPoints, under the record's own name.</summary>
        public byte NPC_HP
        {
            get { return HitPoints; }
            set { HitPoints = value; }
        }

        public byte NPCGoal { get; set; }
        public byte NPCGTarg { get; set; }
        public byte NPCLevel { get; set; }
        public bool NPCLootSpawned { get; set; }
        public bool NPCTalkedTo { get; set; }
        public byte NPCAttitude { get; set; }
        public bool NPCSpawned { get; set; }
        public bool NPCNoHealing { get; set; }
        public bool NPCAttitudeLocked { get; set; }
        public byte NPCYHome { get; set; }
        public byte NPCXHome { get; set; }
        public byte NPCHeading { get; set; }
        public byte NPCHunger { get; set; }
        public bool NPCIsAlly { get; set; }
        public byte NPCwhoami { get; set; }
    }
}
