/*
 * Decodes a PNG byte array into a row-major array of UWColor32 starting at the top-left pixel,
 * plus an optional grab point from a grAb chunk. Read wraps fRead and turns the listed exception
 * kinds into a null result with a "damaged" message. fRead walks the chunks, collecting header
 * fields, palette, tRNS and IDAT bytes, then checks size, interlace, colour type and bit depth.
 * fInflate then unpacks the joined IDAT data to exactly the expected byte count, fUnfilter undoes
 * each row's filter, and fPixel converts every pixel. Every failure returns null with psError set;
 * on success psError is null.
 */
using System;
using System.IO;
namespace UWDataImport.UWData {
    // A PNG's pixels from its own bytes.
    //
    // 8-bit gray, gray+alpha, rgb, rgb+alpha, indexed -- with the tRNS chunk a palette picture
    // keeps -- and no interlacing.
    public static class UWPngReader {
        /// <summary>
        /// Each side is checked against this cap before any buffer is sized from the header. At
        /// 4096 x 4096 that is about 16.7 million pixels.
        /// </summary>
        public const int MaxSide = 4096;
        public sealed class Image {
            public int Width;
            public int Height;
            public UWColor32[] Pixels;
            /// <summary>
            /// Stays false, with GrabX and GrabY at 0, when there is no grAb chunk or it is shorter
            /// than 8 bytes.
            /// </summary>
            public bool HasGrab;             // the picture has a grab point at all
            public int GrabX;                // and where it is
            public int GrabY;
        }
        // null on a picture it cannot read, and the damage named.
        public static Image Read(byte[] pyData, out string psError) {
            // Set first so the out parameter has a value on every path. Exception kinds not listed
            // in the filter, such as a null reference, are not caught here.
            psError = null;
            try {
                return fRead(pyData, out psError);
            } catch (Exception loEx) when (loEx is InvalidDataException || loEx is IOException
                || loEx is IndexOutOfRangeException || loEx is ArgumentException
                || loEx is OverflowException) {
                psError = "damaged (" + loEx.Message + ")";
                return null;
            }
        }
        private static Image fRead(byte[] pyData, out string psError) {
            psError = null;
            // 33 bytes is the 8-byte signature plus a complete IHDR chunk (4 length, 4 type, 13
            // data, 4 CRC), the smallest input that can hold a header.
            if (pyData == null || pyData.Length < 33) { psError = "not a PNG"; return null; }
            for (int liSignature = 0; liSignature < msSignature.Length; liSignature++) {
                if (pyData[liSignature] != msSignature[liSignature]) { psError = "not a PNG"; return null; }
            }
            int liWidth = 0, liHeight = 0, liBitDepth = 0, liColourType = -1, liInterlace = 0;
            byte[] lyPalette = null, lyTransparent = null;
            Image loImage = new Image();
            MemoryStream loIdat = new MemoryStream();
            // Chunks begin right after the 8-byte signature.
            int liOffset = 8;
            bool lbHeader = false;
            while (liOffset + 8 <= pyData.Length) {
                // Lengths are big-endian. A length with its top bit set reads as negative and is
                // rejected just below.
                int liLength = fInt(pyData, liOffset);
                string lcType = System.Text.Encoding.ASCII.GetString(pyData, liOffset + 4, 4);
                int liData = liOffset + 8;
                if (liLength < 0 || liData + liLength > pyData.Length) {
                    psError = "damaged (chunk " + lcType + " runs past the end)"; return null;
                }
                switch (lcType) {
                    case "IHDR":
                        // The compression and filter method bytes at offsets 10 and 11 are not
                        // read. A later IHDR overwrites an earlier one.
                        liWidth = fInt(pyData, liData);
                        liHeight = fInt(pyData, liData + 4);
                        liBitDepth = pyData[liData + 8];
                        liColourType = pyData[liData + 9];
                        liInterlace = pyData[liData + 12];
                        lbHeader = true;
                        break;
                    case "PLTE":
                        // Only the last PLTE is kept, since each one replaces the previous copy.
                        lyPalette = new byte[liLength];
                        Array.Copy(pyData, liData, lyPalette, 0, liLength);
                        break;
                    case "tRNS":
                        lyTransparent = new byte[liLength];
                        Array.Copy(pyData, liData, lyTransparent, 0, liLength);
                        break;
                    case "grAb":
                        // the grab point: two big-endian ints, x then y
                        if (liLength >= 8) {
                            loImage.HasGrab = true;
                            loImage.GrabX = fInt(pyData, liData);
                            loImage.GrabY = fInt(pyData, liData + 4);
                        }
                        break;
                    // IDAT chunks are joined in file order into one zlib stream.
                    case "IDAT": loIdat.Write(pyData, liData, liLength); break;
                }
                // IEND ends the walk, and any bytes after it are ignored. Without IEND the loop
                // runs to the end of the data.
                if (lcType == "IEND") break;
                // Skips the 4-byte CRC, which is never checked.
                liOffset = liData + liLength + 4;
            }
            // Example: a 5000 x 10 header is rejected with the size message; a file with no IHDR
            // gets "no header".
            if (!lbHeader || liWidth <= 0 || liHeight <= 0 || liWidth > MaxSide || liHeight > MaxSide) {
                psError = lbHeader ? "size " + liWidth + " x " + liHeight + " not read (largest side " + MaxSide + ")"
                                   : "no header";
                return null;
            }
            if (liInterlace != 0) { psError = "interlaced - save it without interlacing"; return null; }
            int liChannels;
            switch (liColourType) {
                case 0: liChannels = 1; break;    // gray
                case 2: liChannels = 3; break;    // rgb
                case 3: liChannels = 1; break;    // indexed
                case 4: liChannels = 2; break;    // gray+alpha
                case 6: liChannels = 4; break;    // rgba
                default: psError = "colour type " + liColourType + " unknown"; return null;
            }
            bool lbDepthValid;
            switch (liColourType) {
                case 3: lbDepthValid = liBitDepth == 1 || liBitDepth == 2 || liBitDepth == 4 || liBitDepth == 8; break;
                case 0: lbDepthValid = liBitDepth == 1 || liBitDepth == 2 || liBitDepth == 4 || liBitDepth == 8 || liBitDepth == 16; break;
                default: lbDepthValid = liBitDepth == 8 || liBitDepth == 16; break;
            }
            if (!lbDepthValid) {
                psError = liBitDepth + " bits for colour type " + liColourType + " not allowed"; return null;
            }
            if (liColourType == 3 && lyPalette == null) { psError = "indexed without a palette"; return null; }
            // Example: RGBA at depth 8 and width 10 gives 32 bits per pixel, a stride of 40 bytes
            // and a step of 4. Gray at depth 1 and width 10 gives a stride of (10 + 7) / 8 = 2 and
            // a step of 1. The step is how far back the filters look for the matching byte of the
            // pixel to the left.
            int liBits = liChannels * liBitDepth;
            int liStride = (liWidth * liBits + 7) / 8;
            int liStep = Math.Max(1, liBits / 8);
            // Each stored row is preceded by one filter byte, hence stride + 1 per row. If the
            // data unpacks short, the whole picture is refused.
            byte[] lyRaw = fInflate(loIdat.ToArray(), (liStride + 1) * liHeight);
            if (lyRaw == null) { psError = "damaged (the picture data is short)"; return null; }
            byte[] lyRows = fUnfilter(lyRaw, liStride, liHeight, liStep, out psError);
            if (lyRows == null) return null;
            loImage.Width = liWidth;
            loImage.Height = liHeight;
            loImage.Pixels = new UWColor32[liWidth * liHeight];
            for (int liRow = 0; liRow < liHeight; liRow++) {
                // Offset of this row in the unfiltered buffer, which holds no filter bytes.
                int liRowAt = liRow * liStride;
                for (int liColumn = 0; liColumn < liWidth; liColumn++) {
                    loImage.Pixels[liRow * liWidth + liColumn] = fPixel(lyRows, liRowAt, liColumn,
                        liColourType, liBitDepth, liChannels, lyPalette, lyTransparent);
                }
            }
            return loImage;
        }
        private static UWColor32 fPixel(byte[] pyRows, int piRow, int x, int piColourType,
                int piDepth, int piChannels, byte[] pyPalette, byte[] pyTransparency) {
            // Depths below 8 pack several pixels per byte, most significant bits first. Example:
            // at depth 2 and x = 5, the bit offset is 10, so byte 1 is read, shifted right by 8 -
            // 2 - 2 = 4 and masked with 3.
            if (piDepth < 8) {
                int liBit = x * piDepth;
                int liRead = pyRows[piRow + (liBit >> 3)];
                int liValue = (liRead >> (8 - piDepth - (liBit & 7))) & ((1 << piDepth) - 1);
                if (piColourType == 3) return fIndexed(liValue, pyPalette, pyTransparency);
                // Scales to 0..255: at depth 2, the value 2 becomes 2 * 255 / 3 = 170.
                byte lyGray = (byte)(liValue * 255 / ((1 << piDepth) - 1));
                // The gray tRNS key is a 16-bit value, compared against the unscaled sample.
                bool lbLowTransparent = pyTransparency != null && pyTransparency.Length >= 2
                    && ((pyTransparency[0] << 8) | pyTransparency[1]) == liValue;
                return new UWColor32(lyGray, lyGray, lyGray, lbLowTransparent ? (byte)0 : (byte)255);
            }
            int liBytes = piDepth / 8;
            int liAt = piRow + x * piChannels * liBytes;
            // Reads the first byte of a sample. At depth 16 that is the high byte, so 0x12AB gives
            // 0x12.
            int fSample(int piChannel) { return pyRows[liAt + piChannel * liBytes]; }
            // The full sample value, used only to compare against the tRNS key.
            int fFull(int piChannel) {
                return liBytes == 1 ? pyRows[liAt + piChannel]
                    : (pyRows[liAt + piChannel * 2] << 8) | pyRows[liAt + piChannel * 2 + 1];
            }
            switch (piColourType) {
                case 3:
                    // Indexed pictures reach this branch only at depth 8, one byte per index.
                    return fIndexed(pyRows[liAt], pyPalette, pyTransparency);
                case 0: {
                    bool lbTransparent = pyTransparency != null && pyTransparency.Length >= 2
                        && ((pyTransparency[0] << 8) | pyTransparency[1]) == fFull(0);
                    byte lyGray = (byte)fSample(0);
                    return new UWColor32(lyGray, lyGray, lyGray, lbTransparent ? (byte)0 : (byte)255);
                }
                case 2: {
                    bool lbTransparent = pyTransparency != null && pyTransparency.Length >= 6
                        && ((pyTransparency[0] << 8) | pyTransparency[1]) == fFull(0)
                        && ((pyTransparency[2] << 8) | pyTransparency[3]) == fFull(1)
                        && ((pyTransparency[4] << 8) | pyTransparency[5]) == fFull(2);
                    return new UWColor32((byte)fSample(0), (byte)fSample(1), (byte)fSample(2),
                        lbTransparent ? (byte)0 : (byte)255);
                }
                case 4:
                    // Gray plus alpha: the gray sample is copied into red, green and blue.
                    return new UWColor32((byte)fSample(0), (byte)fSample(0), (byte)fSample(0), (byte)fSample(1));
                default:
                    // Colour type 6, the only one left after the earlier check.
                    return new UWColor32((byte)fSample(0), (byte)fSample(1), (byte)fSample(2), (byte)fSample(3));
            }
        }
        private static UWColor32 fIndexed(int piIndex, byte[] pyPalette, byte[] pyTransparency) {
            // An index past the palette gives transparent black. Example: a 16-entry palette has
            // 48 bytes, so index 16 needs byte 50 and falls outside.
            if (piIndex * 3 + 2 >= pyPalette.Length) return new UWColor32(0, 0, 0, 0);
            // tRNS gives one alpha per palette index; indices past its end are opaque.
            byte lyAlpha = pyTransparency != null && piIndex < pyTransparency.Length
                ? pyTransparency[piIndex] : (byte)255;
            return new UWColor32(pyPalette[piIndex * 3], pyPalette[piIndex * 3 + 1],
                pyPalette[piIndex * 3 + 2], lyAlpha);
        }
        private static byte[] fInflate(byte[] pyZlib, int piExpected) {
            // the zlib header is two bytes; DeflateStream reads the raw deflate data behind it
            if (pyZlib.Length < 2) return null;
            byte[] lyOut = new byte[piExpected];
            int liFilled = 0;
            using (MemoryStream loIn = new MemoryStream(pyZlib, 2, pyZlib.Length - 2)) {
                using (System.IO.Compression.DeflateStream loInflate = new System.IO.Compression.DeflateStream(
                    loIn, System.IO.Compression.CompressionMode.Decompress)) {
                    // Read can return fewer bytes than asked for, so it loops until full or until
                    // the stream ends. Data beyond piExpected is never read.
                    while (liFilled < piExpected) {
                        int liRead = loInflate.Read(lyOut, liFilled, piExpected - liFilled);
                        if (liRead <= 0) break;
                        liFilled += liRead;
                    }
                }
            }
            return liFilled == piExpected ? lyOut : null;
        }
        // The rows each behind the filter byte that says how its bytes were sent -- the five
        // filters of the specification, each undone on its own terms.
        private static byte[] fUnfilter(byte[] pyRaw, int piStride, int piHeight, int piStep, out string psError) {
            psError = null;
            // Output rows are stored back to back without their filter bytes.
            byte[] lyRows = new byte[piStride * piHeight];
            for (int liRow = 0; liRow < piHeight; liRow++) {
                int liFilter = pyRaw[liRow * (piStride + 1)];
                int liFrom = liRow * (piStride + 1) + 1;
                int liAt = liRow * piStride;
                // This is negative on row 0, but it is only used when liRow > 0.
                int liAbove = liAt - piStride;
                for (int liColumn = 0; liColumn < piStride; liColumn++) {
                    // Left, up and upper-left neighbours count as 0 outside the picture. They are
                    // read from bytes already unfiltered, which is why the rows are rebuilt in
                    // order.
                    int liLeft = liColumn >= piStep ? lyRows[liAt + liColumn - piStep] : 0;
                    int liUp = liRow > 0 ? lyRows[liAbove + liColumn] : 0;
                    int liUpLeft = liRow > 0 && liColumn >= piStep ? lyRows[liAbove + liColumn - piStep] : 0;
                    int liValue = pyRaw[liFrom + liColumn];
                    switch (liFilter) {
                        case 0: break;
                        case 1: liValue += liLeft; break;
                        case 2: liValue += liUp; break;
                        // Average filter: the sum is formed in int, so it cannot wrap before
                        // halving.
                        case 3: liValue += (liLeft + liUp) >> 1; break;
                        case 4: liValue += Paeth(liLeft, liUp, liUpLeft); break;
                        default: psError = "damaged (row filter " + liFilter + ")"; return null;
                    }
                    // The byte cast makes the addition modulo 256: 200 + 100 is stored as 44.
                    lyRows[liAt + liColumn] = (byte)liValue;
                }
            }

            return lyRows;
        }

        /// <summary>
        /// Returns whichever of left a, up b or upper-left c is closest to a + b - c, with ties
        /// going to a, then b. Example: a = 10, b = 20, c = 15 gives p = 15 and distances 5, 5, 0,
        /// so c is returned.
        /// </summary>
        public static int Paeth(int a, int b, int c) {
            int liP = a + b - c;
            int liPa = Math.Abs(liP - a), liPb = Math.Abs(liP - b), liPc = Math.Abs(liP - c);
            return liPa <= liPb && liPa <= liPc ? a : liPb <= liPc ? b : c;
        }
        /// <summary>
        /// Big-endian 32 bits; a first byte of 128 or more yields a negative int.
        /// </summary>
        private static int fInt(byte[] pyData, int piAt) {
            return (pyData[piAt] << 24) | (pyData[piAt + 1] << 16) | (pyData[piAt + 2] << 8) | pyData[piAt + 3];
        }
        private static readonly byte[] msSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
    }
}
