using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UWDataImport.Audio;

/// <summary>
/// An extended MIDI (XMI) music file: an IFF container of one or more sequences. A sequence
/// times its events in ticks of 1/120 second, and each note-on carries its own duration in place
/// of a note-off.
/// </summary>
public sealed class UWXmi
{
    public const int TicksPerSecond = 120;

    public readonly List<Sequence> Sequences = new List<Sequence>();

    /// <summary>Reads every sequence; a file that is no XMI throws InvalidDataException.</summary>
    public UWXmi(byte[] pyFile)
    {
        if (pyFile == null || pyFile.Length < 12)
            throw new InvalidDataException("too short for an XMI file");
        fReadChunks(pyFile, 0, pyFile.Length);
        if (Sequences.Count == 0)
            throw new InvalidDataException("no XMID sequence in the file");
    }

    public static UWXmi Load(string psPath)
    {
        return new UWXmi(File.ReadAllBytes(psPath));
    }

    /// <summary>The chunks from piStart to piEnd: each FORM XMID is a sequence; FORM XDIR and
    /// CAT XMID hold them.</summary>
    private void fReadChunks(byte[] py, int piStart, int piEnd)
    {
        int liAt = piStart;
        while (liAt + 8 <= piEnd)
        {
            string lsId = Encoding.ASCII.GetString(py, liAt, 4);
            int liSize = fBigEndian(py, liAt + 4);
            int liData = liAt + 8;
            // A chunk that claims more than the file holds ends the reading.
            if (liSize < 0 || liData + liSize > piEnd)
                throw new InvalidDataException(lsId + " chunk runs past the end of the file");
            if ((lsId == "FORM" || lsId == "CAT ") && liSize >= 4)
            {
                string lsType = Encoding.ASCII.GetString(py, liData, 4);
                if (lsId == "FORM" && lsType == "XMID")
                    Sequences.Add(fReadSequence(py, liData + 4, liData + liSize));
                else
                    fReadChunks(py, liData + 4, liData + liSize);
            }
            // IFF pads odd chunks to an even length.
            liAt = liData + liSize + (liSize & 1);
        }
    }

    private static Sequence fReadSequence(byte[] py, int piStart, int piEnd)
    {
        int liAt = piStart;
        while (liAt + 8 <= piEnd)
        {
            string lsId = Encoding.ASCII.GetString(py, liAt, 4);
            int liSize = fBigEndian(py, liAt + 4);
            if (liSize < 0 || liAt + 8 + liSize > piEnd)
                break;
            if (lsId == "EVNT")
                return new Sequence(py, liAt + 8, liAt + 8 + liSize);
            liAt += 8 + liSize + (liSize & 1);
        }
        throw new InvalidDataException("XMID sequence without EVNT chunk");
    }

    private static int fBigEndian(byte[] py, int piAt)
    {
        return py[piAt] << 24 | py[piAt + 1] << 16 | py[piAt + 2] << 8 | py[piAt + 3];
    }

    /// <summary>
    /// One song: its channel events in time order, the implied note-offs included.
    /// </summary>
    public sealed class Sequence
    {
        public readonly List<Event> Events = new List<Event>();

        /// <summary>The song's length in ticks: its end-of-track mark, or its last event.</summary>
        public int LengthTicks { get; private set; }

        public Sequence(IEnumerable<Event> pOEvents, int piLengthTicks)
        {
            Events.AddRange(pOEvents);
            fSort();
            LengthTicks = Math.Max(piLengthTicks, Events.Count > 0 ? Events[Events.Count - 1].Tick : 0);
        }

        internal Sequence(byte[] py, int piStart, int piEnd)
        {
            int liTick = 0;
            int liEnd = -1;
            int liAt = piStart;
            while (liAt < piEnd && liEnd < 0)
            {
                int liByte = py[liAt++];
                // A byte below 0x80 is a delay, and consecutive delays add up.
                if (liByte < 0x80)
                {
                    liTick += liByte;
                    continue;
                }
                int liKind = liByte & 0xF0;
                if (liByte == 0xFF)
                {
                    int liType = fByte(py, ref liAt, piEnd);
                    int liLength = fVarLength(py, ref liAt, piEnd);
                    if (liType == 0x2F)
                        liEnd = liTick;
                    liAt += liLength;
                }
                else if (liByte == 0xF0 || liByte == 0xF7)
                {
                    // System exclusive data sets up a Roland module; the devices here take none.
                    liAt += fVarLength(py, ref liAt, piEnd);
                }
                else if (liKind == 0x90)
                {
                    int liKey = fByte(py, ref liAt, piEnd);
                    int liVelocity = fByte(py, ref liAt, piEnd);
                    int liDuration = fVarLength(py, ref liAt, piEnd);
                    Events.Add(new Event(liTick, liByte, liKey, liVelocity));
                    if (liVelocity > 0)
                        Events.Add(new Event(liTick + liDuration, 0x80 | (liByte & 0x0F), liKey, 0));
                }
                else if (liKind == 0xC0 || liKind == 0xD0)
                {
                    Events.Add(new Event(liTick, liByte, fByte(py, ref liAt, piEnd), 0));
                }
                else if (liKind >= 0x80 && liKind <= 0xE0)
                {
                    int liData1 = fByte(py, ref liAt, piEnd);
                    Events.Add(new Event(liTick, liByte, liData1, fByte(py, ref liAt, piEnd)));
                }
                else
                {
                    throw new InvalidDataException("XMI event 0x" + liByte.ToString("X2") + " is not known");
                }
            }
            fSort();
            int liLast = Events.Count > 0 ? Events[Events.Count - 1].Tick : 0;
            LengthTicks = Math.Max(liEnd, liLast);
        }

        /// <summary>Time order; at one tick the note-offs come first, else the file's order.</summary>
        private void fSort()
        {
            for (int i = 0; i < Events.Count; i++)
                Events[i] = Events[i].WithOrder(i);
            Events.Sort((pOA, pOB) =>
            {
                if (pOA.Tick != pOB.Tick)
                    return pOA.Tick.CompareTo(pOB.Tick);
                bool lbAOff = (pOA.Status & 0xF0) == 0x80, lbBOff = (pOB.Status & 0xF0) == 0x80;
                if (lbAOff != lbBOff)
                    return lbAOff ? -1 : 1;
                return pOA.Order.CompareTo(pOB.Order);
            });
        }

        private static int fByte(byte[] py, ref int piAt, int piEnd)
        {
            if (piAt >= piEnd)
                throw new InvalidDataException("XMI event cut off at the end of its chunk");
            return py[piAt++];
        }

        /// <summary>A MIDI variable-length number: seven bits a byte, high bit set on all but the last.</summary>
        private static int fVarLength(byte[] py, ref int piAt, int piEnd)
        {
            int liValue = 0;
            for (int i = 0; i < 4; i++)
            {
                int liByte = fByte(py, ref piAt, piEnd);
                liValue = liValue << 7 | (liByte & 0x7F);
                if (liByte < 0x80)
                    return liValue;
            }
            throw new InvalidDataException("XMI length longer than four bytes");
        }
    }

    /// <summary>A channel event at its tick.</summary>
    public readonly struct Event
    {
        public readonly int Tick;
        public readonly int Status;
        public readonly int Data1;
        public readonly int Data2;
        internal readonly int Order;

        public Event(int piTick, int piStatus, int piData1, int piData2) : this(piTick, piStatus, piData1, piData2, 0) { }

        private Event(int piTick, int piStatus, int piData1, int piData2, int piOrder)
        {
            Tick = piTick;
            Status = piStatus;
            Data1 = piData1;
            Data2 = piData2;
            Order = piOrder;
        }

        internal Event WithOrder(int piOrder) => new Event(Tick, Status, Data1, Data2, piOrder);
    }
}
