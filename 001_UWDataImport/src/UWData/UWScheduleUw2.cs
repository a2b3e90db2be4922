using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
	// One UW2 world schedule block.
	public sealed class UWScheduleUw2
	{
		// Size of a schedule header.
		public const int HeaderSize = 324;

		// Size of a schedule row: time word, level, once, event, parameters.
		public const int RowSize = 16;

		// Clocks, one per level number.
		public const int ClockCount = 80;

		// Parameter bytes of a row.
		public const int ParameterSize = 11;

		// Number of schedule blocks.
		public const int ScheduleCount = 16;

		// A row for any level.
		public const int AnyLevel = 255;

		// Level number of the first world.
		public const int FirstWorld = 246;

		// The block's number from the file.
		public int BlockNumber;
		public int Unused;

		// Read one block from its bytes. Returns null when the bytes are too
		// short.
		public static UWScheduleUw2 Read(byte[] pyBlock)
		{
			// The header is a two-byte row count, the block number, one spare byte, then 80 pairs
			// of time and next-row words: 4 + 80 * 4 = 324.
			if (pyBlock == null || pyBlock.Length < HeaderSize) return null;
			int liRows = UWBinary.ReadU16(pyBlock, 0);
			// Every row must fit. Bytes past the last row are ignored.
			if (pyBlock.Length < HeaderSize + liRows * RowSize) return null;

			UWScheduleUw2 loOSchedule = new UWScheduleUw2
			{
				BlockNumber = pyBlock[2],
				Unused = pyBlock[3]
			};
			for (int liLevel = 0; liLevel < ClockCount; liLevel++)
			{
				// Level n's time sits at 4 + 4n and its next row at 6 + 4n.
				loOSchedule.ClockTime[liLevel] = UWBinary.ReadU16(pyBlock, 4 + (liLevel * 4));
				loOSchedule.ClockNextRow[liLevel] = UWBinary.ReadU16(pyBlock, 6 + (liLevel * 4));
			}
			for (int liRow = 0; liRow < liRows; liRow++)
			{
				int liAt = HeaderSize + liRow * RowSize;
				// Event bytes 0x80 to 0xFF read as negative, so test followers keep their sign.
				Row loORow = new Row
				{
					Time = UWBinary.ReadU16(pyBlock, liAt),
					Level = pyBlock[liAt + 2],
					Once = pyBlock[liAt + 3],
					Event = (sbyte)pyBlock[liAt + 4]
				};
				// Row layout is the time word, level, once and event, then 11 parameter bytes from
				// offset 5.
				Array.Copy(pyBlock, liAt + 5, loORow.Parameters, 0, ParameterSize);
				loOSchedule.Rows.Add(loORow);
			}
			return loOSchedule;
		}

		// The block's bytes, in the layout Read reads.
		public byte[] ToBytes()
		{
			byte[] lyBlock = new byte[HeaderSize + Rows.Count * RowSize];
			// Counts, times and next rows keep only their low 16 bits. A negative event is written
			// back as its byte.
			fPut16(lyBlock, 0, Rows.Count);
			lyBlock[2] = (byte)BlockNumber;
			lyBlock[3] = (byte)Unused;
			for (int liLevel = 0; liLevel < ClockCount; liLevel++)
			{
				fPut16(lyBlock, 4 + (liLevel * 4), ClockTime[liLevel]);
				fPut16(lyBlock, 6 + (liLevel * 4), ClockNextRow[liLevel]);
			}
			for (int liRow = 0; liRow < Rows.Count; liRow++)
			{
				int liAt = HeaderSize + liRow * RowSize;
				Row loORow = Rows[liRow];
				fPut16(lyBlock, liAt, loORow.Time);
				lyBlock[liAt + 2] = (byte)loORow.Level;
				lyBlock[liAt + 3] = (byte)loORow.Once;
				lyBlock[liAt + 4] = (byte)loORow.Event;
				Array.Copy(loORow.Parameters, 0, lyBlock, liAt + 5, ParameterSize);
			}
			return lyBlock;
		}

		/// <summary>
		/// Low byte first.
		/// </summary>
		private static void fPut16(byte[] pyData, int piAt, int piValue)
		{
			pyData[piAt] = (byte)piValue;
			pyData[piAt + 1] = (byte)(piValue >> 8);
		}

		// Clock time and next row index, one per level number.
		public readonly int[] ClockTime = new int[ClockCount];
		public readonly int[] ClockNextRow = new int[ClockCount];

		// The event rows.
		public readonly List<Row> Rows = new List<Row>();

		// One event row.
		public sealed class Row
		{
			// The clock time the row falls due.
			public int Time;

			// The level number, or any level (255) or a world (246 and up).
			public int Level;

			// Nonzero when the row is deleted after it runs.
			public int Once;

			// The event code. Negative for rows run by a test row.
			public int Event;

			// The event's parameters.
			public byte[] Parameters = new byte[ParameterSize];
		}
	}
}
