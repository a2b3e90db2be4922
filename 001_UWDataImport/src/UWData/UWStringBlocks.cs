/*
 * Decodes a block of Huffman-compressed strings from a string file. UWStringNode unpacks one tree
 * node from a packed 32-bit word. The UWStringBlock constructor reads the block header and offset
 * table, then walks the node list bit by bit to rebuild each string.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData {

	public class UWStringBlock : IComparable<UWStringBlock> {
		public Int16 BlockNumber;
		public Int32 BlockOffset;

		private List<string> mOUWStrings;

		public List<string> Strings {
			get {
				return mOUWStrings;
			}
		}

		public UWStringBlock(byte[] pyBlockData, ref byte[] pyStringFileData,
				List<UWStringNode> pONodes) {
			BlockNumber = BitConverter.ToInt16(pyBlockData, 0);
			BlockOffset = BitConverter.ToInt32(pyBlockData, 2);
			mOUWStrings = new List<string>();
			Int16 llCount = BitConverter.ToInt16(pyStringFileData, BlockOffset);
			//The table of string offsets, two bytes per string, each relative to
			//the start of the string data.
			UInt16[] llStringTable = new UInt16[llCount];
			int llTableOffset = BlockOffset + 2;
			for (int lnString = 0; lnString < llCount; lnString++) {
				llStringTable[lnString] = BitConverter.ToUInt16(pyStringFileData, llTableOffset);
				llTableOffset += 2;
			}
			//String number zero is always empty.
			mOUWStrings.Add(string.Empty);
			// The data begins past the count word and the table, so a block with 3 strings has its
			// data at BlockOffset + 8.
			int llDataOffset = BlockOffset + (llCount + 1) * 2;
			int llRoot = pONodes.Count - 1;
			int llBitOffset = llDataOffset;
			for (int lnString = 0; lnString < llStringTable.Length; lnString++) {
				StringBuilder llStringBuilder = new StringBuilder();
				char llCharacter = '|';
				// Each string starts on a byte boundary at its table offset. Decoding starts from
				// the root, which is the last node.
				llBitOffset = llDataOffset + llStringTable[lnString];
				int llNode = llRoot;
				byte llBitCount = 0;
				byte llBits = 0;
				do {
					llNode = llRoot;
					// A node with either child 0xFF is a leaf. Bits are read most significant
					// first, and a 1 goes right.
					while ((pONodes[llNode].LeftChild != 0xFF) &&
							pONodes[llNode].RightChild != 0xFF) {
						if (llBitCount == 0) {
							llBitCount = 8;
							llBits = pyStringFileData[llBitOffset];
							llBitOffset++;
						}
						llNode = (((llBits & 128) >> 7) == 1) ?
							pONodes[llNode].RightChild :
							pONodes[llNode].LeftChild;
						llBits <<= 1;
						llBitCount--;
					}
					llCharacter = (char)pONodes[llNode].CharSymbol;
					llStringBuilder.Append(llCharacter);
				} while (llCharacter != '|');
				// Strings end with the '|' symbol, which is dropped; after the empty entry, table
				// entry n lands at list index n + 1.
				mOUWStrings.Add(llStringBuilder.ToString(0, llStringBuilder.Length - 1));
			}
		}

		public int CompareTo(UWStringBlock pOOtherStringBlock) {
			// Comparing the other block to this one sorts blocks by descending block number.
			return pOOtherStringBlock.BlockNumber.CompareTo(BlockNumber);
		}
	}

	public class UWStringNode {
		public int CharSymbol;
		public int ParentNode;
		public int LeftChild;
		public int RightChild;

		public UWStringNode(uint plStringData) {
			// The bytes of the packed word, low to high, are symbol, parent, left child and right
			// child: 0x0302017C gives symbol 0x7C, parent 1, left 2, right 3.
			CharSymbol = (byte)(plStringData & 0x000000FF);
			ParentNode = (byte)((plStringData & 0x0000FF00) >> 8);
			LeftChild = (byte)((plStringData & 0x00FF0000) >> 16);
			RightChild = (byte)((plStringData & 0xFF000000) >> 24);
		}
	}
}
