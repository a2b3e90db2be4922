using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData {

	/// <summary>
	/// The game's strings file (STRINGS.PAK): a Huffman tree shared by every block, then a
	/// directory of the numbered blocks, each decoded by UWStringBlock.
	/// </summary>
	public class UWStrings {

		/// <summary>
		/// The blocks by number. The text pack and a language switch refill or add to them in
		/// place.
		/// </summary>
		public Dictionary<int, UWStringBlock> Blocks { get; } = new Dictionary<int, UWStringBlock>();

		/// <summary>
		/// The layout: a word with the node count, four bytes a node, a word with the block
		/// count, then six bytes a block (number word, offset dword into the file).
		/// </summary>
		public UWStrings(byte[] pyData) {
			if (pyData == null || pyData.Length < 4) {
				throw new InvalidDataException("a strings file needs at least its two counts");
			}
			int liNodes = BitConverter.ToUInt16(pyData, 0);
			int liDirectory = 2 + liNodes * 4;
			if (liNodes == 0 || liDirectory + 2 > pyData.Length) {
				throw new InvalidDataException("the strings file's tree runs past its end");
			}
			List<UWStringNode> lONodes = new List<UWStringNode>(liNodes);
			for (int liNode = 0; liNode < liNodes; liNode++) {
				lONodes.Add(new UWStringNode(BitConverter.ToUInt32(pyData, 2 + liNode * 4)));
			}
			int liBlocks = BitConverter.ToUInt16(pyData, liDirectory);
			if (liDirectory + 2 + liBlocks * 6 > pyData.Length) {
				throw new InvalidDataException("the strings file's directory runs past its end");
			}
			for (int liBlock = 0; liBlock < liBlocks; liBlock++) {
				byte[] lyEntry = new byte[6];
				Array.Copy(pyData, liDirectory + 2 + liBlock * 6, lyEntry, 0, 6);
				// A block whose table or bits run past the file is a broken file, not a short
				// block: the decoder's index error is reported as such.
				UWStringBlock lOBlock;
				try {
					lOBlock = new UWStringBlock(lyEntry, ref pyData, lONodes);
				}
				catch (ArgumentException lOEx) {
					throw new InvalidDataException("string block " + BitConverter.ToUInt16(lyEntry, 0) + " runs past the file", lOEx);
				}
				catch (IndexOutOfRangeException lOEx) {
					throw new InvalidDataException("string block " + BitConverter.ToUInt16(lyEntry, 0) + " runs past the file", lOEx);
				}
				Blocks[BitConverter.ToUInt16(lyEntry, 0)] = lOBlock;
			}
		}
	}
}
