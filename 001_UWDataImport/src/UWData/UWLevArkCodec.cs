using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
	/// <summary>
	/// The free-list, active-list, and block-offset helpers over a LEV.ARK's data.
	/// </summary>
	public static class UWLevArkCodec
	{
		/// <summary>
		/// Reads the archive's block offsets - the block count first, then one offset per block.
		/// </summary>
		public static List<uint> ReadBlockOffsets(byte[] pyArk)
		{
			List<uint> oOffsets =
				new List<uint>();
			// The count is cast to short, so a stored count of 0x8000 or more turns negative and
			// no offsets are read. Block n's offset sits at 2 + 4n; block 3's is at 14.
			int liBlocks =
				(short)UWBinary.ReadU16(pyArk, 0x0);

			for (int liBlock = 0; liBlock < liBlocks; liBlock++)
			{
				oOffsets.Add(
					UWBinary.Read32(
						pyArk,
						0x2
							+ liBlock
								* 0x4));
			}
			return oOffsets;
		}

		/// <summary>
		/// Copies a block's free list off its own data, up to the entry its top index names.
		/// </summary>
		public static List<int> ReadFreeList(
			byte[] pyData,
			int piBlockStart,
			int piListOffset,
			int piTopOffset,
			int piCapacity)
		{
			List<int> oList =
				new List<int>();
			int liTopAddress =
				piBlockStart
					+ piTopOffset;

			// Data too short to hold the top index gives an empty list.
			if (liTopAddress + 2 > pyData.Length)
			{
				return oList;
			}

			// The top index names the last entry, so top+1 entries are read, capped at piCapacity.
			// A stored 0xffff reads as -1 and gives an empty list.
			int liTop =
				(short)UWBinary.Read16(pyData, liTopAddress);

			for (
				int liEntry = 0;
				liEntry <= liTop && liEntry < piCapacity;
				liEntry++)
			{
				oList.Add(
					UWBinary.Read16(
						pyData,
						piBlockStart
							+ piListOffset
							+ liEntry * 2));
			}
			return oList;
		}

		/// <summary>
		/// Copies a block's mobile free list off its own data - entries off 0x7300, top index at 0x7c02.
		/// </summary>
		public static List<int> ReadMobileFreeList(
			byte[] pyData,
			int piBlockStart)
		{
			// 0x7300, 0x7c02 and 0xfe equal MobileFreeListOffset, MobileFreeTopOffset and
			// MobileFreeListCapacity.
			return ReadFreeList(
				pyData,
				piBlockStart,
				0x7300,
				0x7c02,
				0xfe);
		}

		/// <summary>
		/// Copies a block's static free list off its own data - entries off 0x74fc, top index at 0x7c04.
		/// </summary>
		public static List<int> ReadStaticFreeList(
			byte[] pyData,
			int piBlockStart)
		{
			// 0x74fc, 0x7c04 and 0x300 equal StaticFreeListOffset, StaticFreeTopOffset and
			// StaticFreeListCapacity.
			return ReadFreeList(
				pyData,
				piBlockStart,
				0x74fc,
				0x7c04,
				0x300);
		}

		/// <summary>
		/// Writes the free list's entries over its own data and the top entry's index after them -
		/// the list knows how long it is by its top index.
		/// </summary>
		public static void WriteFreeList(
			byte[] pyData,
			int piBlockStart,
			int piListOffset,
			int piTopOffset,
			List<int> pOList,
			int piCapacity)
		{
			// Entries past the capacity are dropped.
			int liKept =
				pOList.Count < piCapacity
					? pOList.Count
					: piCapacity;

			for (int liEntry = 0; liEntry < liKept; liEntry++)
			{
				UWBinary.Write16(
					pyData,
					piBlockStart
						+ piListOffset
						+ liEntry * 2,
					pOList[liEntry]);
			}
			// An empty list writes 0xffff, which ReadFreeList reads back as -1 and so as empty.
			UWBinary.Write16(
				pyData,
				piBlockStart + piTopOffset,
				(liKept - 1) & 0xffff);
		}

		/// <summary>
		/// Writes a block's mobile free list over its own data - entries off 0x7300, top index at 0x7c02.
		/// </summary>
		public static void WriteMobileFreeList(
			byte[] pyData,
			int piBlockStart,
			List<int> pOList)
		{
			WriteFreeList(
				pyData,
				piBlockStart,
				0x7300,
				0x7c02,
				pOList,
				0xfe);
		}

		/// <summary>
		/// Writes a block's static free list over its own data - entries off 0x74fc, top index at 0x7c04.
		/// </summary>
		public static void WriteStaticFreeList(
			byte[] pyData,
			int piBlockStart,
			List<int> pOList)
		{
			WriteFreeList(
				pyData,
				piBlockStart,
				0x74fc,
				0x7c04,
				pOList,
				0x300);
		}

		/// <summary>
		/// Copies a block's active-mobile list off its own data - entries off 0x7afc, the count off 0x7c00.
		/// </summary>
		public static List<int> ReadActiveMobiles(
			byte[] pyData,
			int piBlockStart)
		{
			List<int> oList =
				new List<int>();
			int liCountAddress =
				piBlockStart + 0x7c00;

			if (liCountAddress + 2 > pyData.Length)
			{
				return oList;
			}
			// 0x7afc + 260 is 0x7c00, so the entries end exactly where the count begins.
			int liCount =
				UWBinary.Read16(
					pyData,
					liCountAddress);

			// Its entries are one byte each, up to 260 of them.
			for (int liEntry = 0; liEntry < liCount && liEntry < 260; liEntry++)
			{
				oList.Add(
					pyData[piBlockStart + 0x7afc + liEntry]);
			}
			return oList;
		}

		/// <summary>
		/// Writes a block's active-mobile list over its own data - entries off 0x7afc, the count
		/// off 0x7c00.
		/// </summary>
		public static void WriteActiveMobiles(
			byte[] pyData,
			int piBlockStart,
			List<int> pOList)
		{
			// Its entries are one byte each, up to 260 of them.
			int liKept =
				pOList.Count < 260
					? pOList.Count
					: 260;

			for (int liEntry = 0; liEntry < liKept; liEntry++)
			{
				// Only the low 8 bits are stored, so entries must be mobile slots below 256.
				pyData[piBlockStart + 0x7afc + liEntry] =
					(byte)pOList[liEntry];
			}
			UWBinary.Write16(
				pyData,
				piBlockStart + 0x7c00,
				liKept);
		}

		/// <summary>
		/// Notes a mobile slot on a block's active list, once.
		/// </summary>
		public static void AddActiveMobile(
			List<int> pOList,
			int piIndex)
		{
			// The linear search keeps the list free of duplicates.
			if (!pOList.Contains(piIndex))
			{
				pOList.Add(piIndex);
			}
		}

		/// <summary>
		/// Drops a mobile slot off a block's active list, the last entry stepping into its place.
		/// True on finding the slot there.
		/// </summary>
		public static bool RemoveActiveMobile(
			List<int> pOList,
			int piIndex)
		{
			// Removal is out of order. Removing the last entry copies it onto itself and then
			// drops it.
			int liEntry =
				pOList.IndexOf(piIndex);

			if (liEntry < 0)
			{
				return false;
			}
			pOList[liEntry] =
				pOList[pOList.Count - 1];
			pOList.RemoveAt(pOList.Count - 1);
			return true;
		}
	}
}
