namespace UWDataImport.UWData
{
    /// <summary>
    /// A creature's live record: a view over its NPC object, so every change lands in the level
    /// data at once and a save writes it through UWNpcRecordCodec. Fields the NPC decodes are
    /// kept in its named properties; the rest sit in its 19 raw bytes at the codec's bits. The
    /// position is the object's own tile, fine x/y, height and heading.
    /// </summary>
    public sealed class UWCritterRecord
    {
        private const int RecordBytes = UWNpcRecordCodec.ByteCount;

        private readonly UWNpc mONpc;

        public UWCritterRecord(UWNpc pONpc)
        {
            mONpc = pONpc;
            // A creature that never had a record gets a blank one, so its raw fields can be kept.
            if (mONpc.RawNpcBytes == null || mONpc.RawNpcBytes.Length < RecordBytes)
            {
                byte[] lyRaw = new byte[RecordBytes];
                if (mONpc.RawNpcBytes != null)
                {
                    System.Array.Copy(mONpc.RawNpcBytes, lyRaw, mONpc.RawNpcBytes.Length);
                }
                mONpc.RawNpcBytes = lyRaw;
            }
        }

        public UWNpc Npc => mONpc;

        private byte[] myRaw => mONpc.RawNpcBytes;

        private int fBits(int piByte, int piShift, int piMask)
        {
            return (myRaw[piByte] >> piShift) & piMask;
        }

        private void fSetBits(int piByte, int piShift, int piMask, int piValue)
        {
            myRaw[piByte] = (byte)((myRaw[piByte] & ~(piMask << piShift)) | ((piValue & piMask) << piShift));
        }

        private int fWordBits(int piWord, int piShift, int piMask)
        {
            return (UWBinary.Read16(myRaw, piWord) >> piShift) & piMask;
        }

        private void fSetWordBits(int piWord, int piShift, int piMask, int piValue)
        {
            int liWord = UWBinary.Read16(myRaw, piWord);
            UWBinary.Write16(myRaw, piWord, (liWord & ~(piMask << piShift)) | ((piValue & piMask) << piShift));
        }

        private bool fFlag(int piByte, int piBit) => (myRaw[piByte] & piBit) != 0;

        private void fSetFlag(int piByte, int piBit, bool pbOn)
        {
            myRaw[piByte] = (byte)(pbOn ? myRaw[piByte] | piBit : myRaw[piByte] & ~piBit);
        }

        // ---- what the NPC decodes ----

        public int HitPoints
        {
            get { return mONpc.HitPoints; }
            // Hit points are a byte: 300 keeps 44, and below 0 is 0.
            set { mONpc.HitPoints = (byte)(value < 0 ? 0 : value); }
        }

        public int Goal
        {
            get { return mONpc.NPCGoal & UWNpcRecordCodec.GoalMask; }
            set { mONpc.NPCGoal = (byte)(value & UWNpcRecordCodec.GoalMask); }
        }

        public int GTarg
        {
            get { return mONpc.NPCGTarg; }
            set { mONpc.NPCGTarg = (byte)value; }
        }

        /// <summary>0 hostile, 1 upset, 2 mellow, 3 friendly.</summary>
        public int Attitude
        {
            get { return mONpc.NPCAttitude & UWNpcRecordCodec.AttitudeMask; }
            set { mONpc.NPCAttitude = (byte)(value & UWNpcRecordCodec.AttitudeMask); }
        }

        public bool IsAlly
        {
            get { return mONpc.NPCIsAlly; }
            set { mONpc.NPCIsAlly = value; }
        }

        public int WhoAmI
        {
            get { return mONpc.NPCwhoami; }
            set { mONpc.NPCwhoami = (byte)value; }
        }

        public int HomeX
        {
            get { return mONpc.NPCXHome; }
            set { mONpc.NPCXHome = (byte)(value & UWNpcRecordCodec.HomeMask); }
        }

        public int HomeY
        {
            get { return mONpc.NPCYHome; }
            set { mONpc.NPCYHome = (byte)(value & UWNpcRecordCodec.HomeMask); }
        }

        // The goal a schedule puts back once its own goal is done; the codec's low nibble of the
        // attitude word.
        public int BackupGoal
        {
            get { return mONpc.NPCLevel & UWNpcRecordCodec.BackupGoalMask; }
            set { mONpc.NPCLevel = (byte)(value & UWNpcRecordCodec.BackupGoalMask); }
        }

        // The codec writes neither the lock nor the healing bit, so both are kept in the raw
        // bytes as well.
        public bool AttitudeLocked
        {
            get { return fFlag(UWNpcRecordCodec.StateByte, UWNpcRecordCodec.AttitudeLockedBit); }
            set
            {
                fSetFlag(UWNpcRecordCodec.StateByte, UWNpcRecordCodec.AttitudeLockedBit, value);
                mONpc.NPCAttitudeLocked = value;
            }
        }

        public bool NoLevelExitHealing
        {
            get { return (UWBinary.Read16(myRaw, UWNpcRecordCodec.AttitudeWord) & UWNpcRecordCodec.NoHealingBit) != 0; }
            set
            {
                fSetWordBits(UWNpcRecordCodec.AttitudeWord, 0, UWNpcRecordCodec.NoHealingBit, value ? UWNpcRecordCodec.NoHealingBit : 0);
                mONpc.NPCNoHealing = value;
            }
        }

        // The low five bits of the facing, below the eighth the object's heading holds.
        public int FacingResidual
        {
            get { return mONpc.NPCHeading & UWNpcRecordCodec.FacingResidualMask; }
            set { mONpc.NPCHeading = (byte)(value & UWNpcRecordCodec.FacingResidualMask); }
        }

        // ---- the raw bytes ----

        public int DueSlot
        {
            get { return fBits(UWNpcRecordCodec.StateByte, 0, UWNpcRecordCodec.DueSlotMask); }
            set { fSetBits(UWNpcRecordCodec.StateByte, 0, UWNpcRecordCodec.DueSlotMask, value); }
        }

        public int TileState
        {
            get { return fBits(UWNpcRecordCodec.StateByte, UWNpcRecordCodec.TileStateShift, UWNpcRecordCodec.TileStateMask); }
            set { fSetBits(UWNpcRecordCodec.StateByte, UWNpcRecordCodec.TileStateShift, UWNpcRecordCodec.TileStateMask, value); }
        }

        public int Frame
        {
            get { return fWordBits(UWNpcRecordCodec.GoalWord, UWNpcRecordCodec.FrameShift, UWNpcRecordCodec.FrameMask); }
            set { fSetWordBits(UWNpcRecordCodec.GoalWord, UWNpcRecordCodec.FrameShift, UWNpcRecordCodec.FrameMask, value); }
        }

        public int DestinationHeight
        {
            get { return fWordBits(UWNpcRecordCodec.AttitudeWord, UWNpcRecordCodec.DestinationHeightShift, UWNpcRecordCodec.DestinationHeightMask); }
            set { fSetWordBits(UWNpcRecordCodec.AttitudeWord, UWNpcRecordCodec.DestinationHeightShift, UWNpcRecordCodec.DestinationHeightMask, value); }
        }

        public bool IsStrong
        {
            get { return (UWBinary.Read16(myRaw, UWNpcRecordCodec.AttitudeWord) & UWNpcRecordCodec.StrongBit) != 0; }
            set { fSetWordBits(UWNpcRecordCodec.AttitudeWord, 0, UWNpcRecordCodec.StrongBit, value ? UWNpcRecordCodec.StrongBit : 0); }
        }

        public int DestinationX
        {
            get { return fWordBits(UWNpcRecordCodec.DestinationWord, 0, UWNpcRecordCodec.DestinationXMask); }
            set { fSetWordBits(UWNpcRecordCodec.DestinationWord, 0, UWNpcRecordCodec.DestinationXMask, value); }
        }

        public int DestinationY
        {
            get { return fWordBits(UWNpcRecordCodec.DestinationWord, UWNpcRecordCodec.DestinationYShift, UWNpcRecordCodec.DestinationYMask); }
            set { fSetWordBits(UWNpcRecordCodec.DestinationWord, UWNpcRecordCodec.DestinationYShift, UWNpcRecordCodec.DestinationYMask, value); }
        }

        // The swing's charge step, 0..15.
        public int ChargeIndex
        {
            get { return fWordBits(UWNpcRecordCodec.DestinationWord, UWNpcRecordCodec.ChargeShift, UWNpcRecordCodec.ChargeMask); }
            set { fSetWordBits(UWNpcRecordCodec.DestinationWord, UWNpcRecordCodec.ChargeShift, UWNpcRecordCodec.ChargeMask, value); }
        }

        // The index of whoever struck last, 1 the player, 0 nobody.
        public int Attacker
        {
            get { return myRaw[UWNpcRecordCodec.AttackerByte]; }
            set { myRaw[UWNpcRecordCodec.AttackerByte] = (byte)value; }
        }

        // The hunter path slot a path is stored in, 0..15.
        public int PathSlot
        {
            get { return fBits(UWNpcRecordCodec.DamageByte, 0, UWNpcRecordCodec.PathSlotMask); }
            set { fSetBits(UWNpcRecordCodec.DamageByte, 0, UWNpcRecordCodec.PathSlotMask, value); }
        }

        public int Speed
        {
            get { return fBits(UWNpcRecordCodec.SpeedByte, 0, UWNpcRecordCodec.SpeedMask); }
            set { fSetBits(UWNpcRecordCodec.SpeedByte, 0, UWNpcRecordCodec.SpeedMask, value); }
        }

        // The ticks between two updates, 1..7.
        public int Interval
        {
            get { return fBits(UWNpcRecordCodec.IntervalByte, 0, UWNpcRecordCodec.IntervalMask); }
            set { fSetBits(UWNpcRecordCodec.IntervalByte, 0, UWNpcRecordCodec.IntervalMask, value); }
        }

        public int Pitch
        {
            get { return fBits(UWNpcRecordCodec.IntervalByte, UWNpcRecordCodec.PitchShift, UWNpcRecordCodec.PitchMask); }
            set { fSetBits(UWNpcRecordCodec.IntervalByte, UWNpcRecordCodec.PitchShift, UWNpcRecordCodec.PitchMask, value); }
        }

        public int Animation
        {
            get { return fBits(UWNpcRecordCodec.AnimationByte, 0, UWNpcRecordCodec.AnimationMask); }
            set { fSetBits(UWNpcRecordCodec.AnimationByte, 0, UWNpcRecordCodec.AnimationMask, value); }
        }

        // The whole sequence byte: the animation with its standing and path bits.
        public int RawSequence
        {
            get { return myRaw[UWNpcRecordCodec.AnimationByte]; }
            set { myRaw[UWNpcRecordCodec.AnimationByte] = (byte)value; }
        }

        public bool HasPath
        {
            get { return fFlag(UWNpcRecordCodec.AnimationByte, UWNpcRecordCodec.HasPathBit); }
            set { fSetFlag(UWNpcRecordCodec.AnimationByte, UWNpcRecordCodec.HasPathBit, value); }
        }

        // The heading the body moves along, a byte of 256 steps a turn.
        public int FineHeading
        {
            get { return myRaw[UWNpcRecordCodec.FineHeadingByte]; }
            set { myRaw[UWNpcRecordCodec.FineHeadingByte] = (byte)value; }
        }

        public bool NewDestination
        {
            get { return fFlag(UWNpcRecordCodec.FacingByte, UWNpcRecordCodec.NewDestinationBit); }
            set { fSetFlag(UWNpcRecordCodec.FacingByte, UWNpcRecordCodec.NewDestinationBit, value); }
        }

        public bool Blocked
        {
            get { return fFlag(UWNpcRecordCodec.FacingByte, UWNpcRecordCodec.BlockedBit); }
            set { fSetFlag(UWNpcRecordCodec.FacingByte, UWNpcRecordCodec.BlockedBit, value); }
        }

        public bool StraightLineKnown
        {
            get { return fFlag(UWNpcRecordCodec.FacingByte, UWNpcRecordCodec.StraightLineKnownBit); }
            set { fSetFlag(UWNpcRecordCodec.FacingByte, UWNpcRecordCodec.StraightLineKnownBit, value); }
        }

        public bool TargetConfirmed
        {
            get { return fFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.TargetConfirmedBit); }
            set { fSetFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.TargetConfirmedBit, value); }
        }

        public bool HeardSomething
        {
            get { return fFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.HeardSomethingBit); }
            set { fSetFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.HeardSomethingBit, value); }
        }

        public bool MadeStand
        {
            get { return fFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.MadeStandBit); }
            set { fSetFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.MadeStandBit, value); }
        }

        public bool Relentless
        {
            get { return fFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.RelentlessBit); }
            set { fSetFlag(UWNpcRecordCodec.FlagsByte, UWNpcRecordCodec.RelentlessBit, value); }
        }

        // ---- the object's position ----

        public int ItemId => mONpc.ID;

        public int TileX
        {
            get { return mONpc.TileX; }
            set { mONpc.TileX = value; }
        }

        public int TileY
        {
            get { return mONpc.TileY; }
            set { mONpc.TileY = value; }
        }

        public int FineX
        {
            get { return mONpc.XPos & 7; }
            set { mONpc.XPos = (ushort)(value & 7); }
        }

        public int FineY
        {
            get { return mONpc.YPos & 7; }
            set { mONpc.YPos = (ushort)(value & 7); }
        }

        public int ZPos
        {
            get { return mONpc.ZPos; }
            set { mONpc.ZPos = value < 0 ? 0 : value > 127 ? 127 : value; }
        }

        // The position in eighths of a tile: tile 10 at fine 5 is 85.
        public int X => (TileX << 3) + FineX;
        public int Y => (TileY << 3) + FineY;

        // Eight heights to a floor level.
        public int FloorLevel => ZPos >> 3;

        public int FacingEighth => mONpc.Heading & 7;

        /// <summary>The facing as a heading byte: the eighth times 32 plus the residual.</summary>
        public int FullFacing
        {
            get { return (FacingEighth << 5) | FacingResidual; }
            set
            {
                mONpc.Heading = (ushort)((mONpc.Heading & ~7) | ((value >> 5) & 7));
                FacingResidual = value & UWNpcRecordCodec.FacingResidualMask;
            }
        }

        /// <summary>Faces an eighth of a turn squarely.</summary>
        public void SetFacing(int piEighth)
        {
            FullFacing = (piEighth & 7) << 5;
        }

        /// <summary>A new goal and target: the old path and what was confirmed of the old target are dropped.</summary>
        public void SetNewGoal(int piGoal, int piGTarg)
        {
            Goal = piGoal;
            GTarg = piGTarg;
            HasPath = false;
            StraightLineKnown = false;
            TargetConfirmed = false;
            Blocked = false;
            NewDestination = true;
        }

        /// <summary>
        /// A creature made during play: full vitality, standing, with its update slot and facing
        /// drawn from the roll (0..23) so a crowd does not move in step.
        /// </summary>
        public void InitialiseAsNew(int piVitality, int piRoll)
        {
            HitPoints = piVitality > 255 ? 255 : piVitality;
            Attacker = 0;
            Speed = 0;
            Interval = 1;
            Pitch = 0;
            RawSequence = 0;
            Frame = 0;
            ChargeIndex = 0;
            DueSlot = piRoll & UWNpcRecordCodec.DueSlotMask;
            FineHeading = (piRoll & 7) << 5;
            SetFacing(piRoll & 7);
            TargetConfirmed = false;
            HeardSomething = false;
            MadeStand = false;
            Relentless = false;
            Blocked = false;
            StraightLineKnown = false;
        }
    }
}
