 /*
  * Reads and writes a saved character file, turning its ciphered character record into plain bytes
  * and back. Read splits a buffer into a key byte, a record whose size depends on the game, a
  * count word, a workspace sized from that count word, and any trailing bytes. ToBytes reassembles
  * the same layout, re-ciphering Record with Key, so a file from Read is rebuilt in its original
  * order. Create builds a file from a plain record and derives the key from the record's first
  * byte. Cipher serves both directions, because applying it twice with the same key returns the
  * input.
  */
 using System;
 using System.Collections.Generic;
 using System.Text;

 namespace UWDataImport.UWData {
     // A saved character file: one key byte, the ciphered character record, a two byte
     // count word, the workspace (header plus saved objects) and whatever trails it.
     public sealed class UWPlayerFile {
         public const int Uw1RecordSize = 210;
         public const int Uw2RecordSize = 893;

         public const int CipherBlock = 80;
         public const int KeyXor = 170;

         public const int WorkspaceHeaderSize = 91;

         public const int PlayerObjectSize = 27;

         public const int CursorObjectOffset = 27;

         public const int SlotsOffset = 35;
         public const int SlotCount = 28;
         public const int UsedSlotCount = 19;

         public const int SavedObjectSize = 8;

         public UWGame Game { get; private set; }

         public byte Key { get; private set; }

         // The ciphertext decrypted: the character record in its plain form.
         public byte[] Record { get; private set; }

         public int CountWord { get; private set; }
         public byte[] Workspace { get; private set; }

         // Whatever follows the workspace in the file.
         public byte[] Trailing { get; private set; }

         public static int RecordSize(UWGame peGame) {
             return peGame == UWGame.Uw1 ? Uw1RecordSize : Uw2RecordSize;
         }

         public void SetWorkspace(int piCountWord, byte[] pyWorkspace) {
             CountWord  = piCountWord;
             Workspace  = pyWorkspace ?? new byte[0];
         }

         // null if the buffer is not a player file -- too short for even the smallest one.
         public static UWPlayerFile Read(byte[] pyFile, UWGame peGame) {
             int liRecordSize = RecordSize(peGame);
             // The smallest accepted buffer holds the key, the whole record and the count word:
             // 213 bytes for Uw1 and 896 for Uw2.
             if (pyFile == null || pyFile.Length < 1 + liRecordSize + 2) return null;

             UWPlayerFile loPlayer = new UWPlayerFile();
             loPlayer.Game = peGame;
             loPlayer.Key  = pyFile[0];

             byte[] lyEncrypted = new byte[liRecordSize];
             Array.Copy(pyFile, 1, lyEncrypted, 0, liRecordSize);
             loPlayer.Record = Cipher(lyEncrypted, loPlayer.Key, peGame);

             loPlayer.CountWord = UWBinary.ReadU16(pyFile, 1 + liRecordSize);

             int liOffset    = 1 + liRecordSize + 2;
             int liAvailable = pyFile.Length - liOffset;
             // The header is followed by one 8-byte object per count. A count word of 3 wants 91 +
             // 24 = 115 bytes.
             int liWanted    = WorkspaceHeaderSize + SavedObjectSize * loPlayer.CountWord;
             // A short file gives a truncated workspace rather than a failure, and then Trailing
             // is empty.
             int liWorkspace = Math.Min(liAvailable, liWanted);
             loPlayer.Workspace = new byte[liWorkspace];
             Array.Copy(pyFile, liOffset, loPlayer.Workspace, 0, liWorkspace);
             loPlayer.Trailing = new byte[liAvailable - liWorkspace];
             Array.Copy(pyFile, liOffset + liWorkspace, loPlayer.Trailing, 0, loPlayer.Trailing.Length);

             return loPlayer;
         }

         public static UWPlayerFile Create(UWGame peGame, byte[] pyRecord, int piCountWord, byte[] pyWorkspace) {
             UWPlayerFile loPlayer = new UWPlayerFile();
             loPlayer.Game        = peGame;
             // The key is chosen so that KeyFitsName holds for the new file.
             loPlayer.Key         = (byte)(pyRecord[0] ^ KeyXor);
             loPlayer.Record      = pyRecord;
             loPlayer.CountWord   = piCountWord;
             loPlayer.Workspace   = pyWorkspace;
             loPlayer.Trailing    = new byte[0];
             return loPlayer;
         }

         public byte[] ToBytes() {
             // Record, Workspace and Trailing must all be non-null here. SetWorkspace replaces a
             // null workspace with an empty array.
             byte[] lyFile = new byte[1 + Record.Length + 2 + Workspace.Length + Trailing.Length];
             lyFile[0] = Key;
             byte[] lyRecord = Cipher(Record, Key, Game);
             lyRecord.CopyTo(lyFile, 1);
             // The count word is written low byte first.
             lyFile[1 + Record.Length] = (byte)CountWord;
             lyFile[2 + Record.Length] = (byte)(CountWord >> 8);
             Workspace.CopyTo(lyFile, 3 + Record.Length);
             Trailing.CopyTo(lyFile, 3 + Record.Length + Workspace.Length);
             return lyFile;
         }

         // The name field of the record, up to its null -- 30 bytes at most.
         public string Name {
             get {
                 int liNull = Array.IndexOf(Record, (byte)0);
                 // When no zero byte appears within the first 30 bytes, exactly 30 bytes are
                 // taken.
                 return Encoding.ASCII.GetString(Record, 0, liNull < 0 || liNull > 30 ? 30 : liNull);
             }
         }

         // true when the key is the first record byte XOR KeyXor.
         public bool KeyFitsName {
             get {
                 return Record.Length > 0 && Key == (byte)(Record[0] ^ KeyXor);
             }
         }

         public int SavedObjectCount {
             // A count word of 0 or 1 both give no saved objects.
             get { return Math.Max(0, CountWord - 1); }
         }

         public int InventoryHead {
             // The word at offset 6 drops its low 6 bits, so a stored 0x0140 gives 5.
             get { return Workspace.Length < 8 ? 0 : UWBinary.ReadU16(Workspace, 6) >> 6; }
         }

         // 0 when the workspace doesn't reach the slot.
         public int Slot(int piSlot) {
             // Slot n sits at 35 + 2n. The last of the 28 slots, slot 27, covers bytes 89 and 90,
             // which ends inside the 91-byte header.
             int liOffset = SlotsOffset + 2 * piSlot;
             return Workspace.Length < liOffset + 2 ? 0 : UWBinary.ReadU16(Workspace, liOffset) >> 6;
         }

         // Self-inverse cipher, same function both ways.
         public static byte[] Cipher(byte[] pyData, byte pyKey, UWGame peGame) {
             byte[] lyResult = new byte[pyData.Length];

             if (peGame == UWGame.Uw1) {
                 for (int i = 0; i < pyData.Length; i++) {
                     // The Uw1 mask repeats every 80 bytes. Byte 0 uses key + 3, byte 1 uses key +
                     // 6, and byte 80 uses key + 3 again.
                     lyResult[i] = (byte)(pyData[i] ^ (byte)(pyKey + 3 * (i % CipherBlock + 1)));
                 }
                 return lyResult;
             }

             byte[] lyTable = fTable(pyKey);
             // Within each 80-byte block, a byte's mask adds the previous byte's input and output.
             // That sum is the same whether enciphering or deciphering, which keeps the function
             // self-inverse. The chain restarts at every block.
             for (int liBlock = 0; liBlock < pyData.Length; liBlock += CipherBlock) {
                 int liChunk = Math.Min(CipherBlock, pyData.Length - liBlock);
                 // A final block of one byte is copied unchanged. For Uw2's 893 bytes the last
                 // block holds 13 bytes, so it is still ciphered.
                 if (liChunk < 2) {
                     Array.Copy(pyData, liBlock, lyResult, liBlock, liChunk);
                     continue;
                 }
                 lyResult[liBlock] = (byte)(pyData[liBlock] ^ lyTable[0]);
                 for (int i = 1; i < liChunk; i++) {
                     lyResult[liBlock + i] = (byte)(pyData[liBlock + i] ^ (byte)(lyTable[i]
                                                  + lyResult[liBlock + i - 1] + pyData[liBlock + i - 1]));
                 }
             }
             return lyResult;
         }

         // The 80 byte key schedule, seeded with the key plus 113.
         private static byte[] fTable(byte pyKey) {
             byte[] lyTable = new byte[CipherBlock];
             // The running value carries through all five loops in turn. Later loops overwrite
             // indices written earlier, so each entry keeps its last write.
             byte lbValue = (byte)(pyKey + 113);

             for (int i = 60; i < CipherBlock; i++) {
                 lbValue = (byte)(lbValue + i + 2);
                 lyTable[i] = lbValue;
             }
             for (int i = 0; i < CipherBlock; i++) {
                 lbValue = (byte)(lbValue + 6);
                 lyTable[i] = lbValue;
             }
             for (int i = 0; i < 16; i++) {
                 lbValue = (byte)(lbValue + 7);
                 lyTable[5 * i] = lbValue;
             }
             for (int i = 0; i < 4; i++) {
                 lbValue = (byte)(lbValue + 41);
                 lyTable[12 * i] = lbValue;
             }
             for (int i = 0; i < 11; i++) {
                 lbValue = (byte)(lbValue + 73);
                 lyTable[7 * i] = lbValue;
             }
             return lyTable;
         }
     }
 }
