/*
 * Reads metadata from an MP4/QuickTime-style file by walking its tree of size-and-type boxes.
 * getBoxPosition scans sibling boxes from an offset, and the public methods chain it through moov
 * to udta and CMTG, to mvhd, or to trak and tkhd. Each public reader opens the file into the
 * shared fileStream and fileSize fields through fileOpen, reads through read, and closes the
 * stream on every exit after a successful open. Because the stream is a field, overlapping calls
 * on one instance would share it. parseCmtg decodes the raw CMTG box from getCmtg into a CMTGData
 * that includes a thumbnail bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace MpegSpherical
{
    class MpegUtils
    {
        public string filePath;
        /// <summary>
        /// Set by fileOpen at the start of each public reader and valid only until that reader
        /// closes the stream.
        /// </summary>
        private FileStream fileStream;
        private int fileSize;

        public MpegUtils(string Path)
        {
            this.filePath = Path;
        }

        public MpegBox getCmtg()
        {
            fileOpen();

            if (fileStream == null)
                return new MpegBox();

            // Each search starts 8 bytes past its parent's start, skipping the size and type
            // fields, to reach the first child. A miss at any level closes the stream and returns
            // an empty box whose data is null.
            int posMoov = getBoxPosition("moov", 0);
            if (posMoov < 0)
            {
                fileStream.Close();
                return new MpegBox();
            }

            int posUdta = getBoxPosition("udta", posMoov + 8);
            if (posUdta < 0)
            {
                fileStream.Close();
                return new MpegBox();
            }

            int posCmtg = getBoxPosition("CMTG", posUdta + 8);
            if (posCmtg < 0)
            {
                fileStream.Close();
                return new MpegBox();
            }

            MpegBox box = getBoxData(posCmtg);
            fileStream.Close();

            return box;
        } 
 
        public long getDuration()
        {
            fileOpen();

            if (fileStream == null)
                return 0;

            int posMoov = getBoxPosition("moov", 0);
            if (posMoov < 0)
            {
                fileStream.Close();
                return 0;
            }

            int posMvhd = getBoxPosition("mvhd", posMoov + 8);
            if (posMvhd < 0)
            {
                fileStream.Close();
                return 0;
            }

            // In a version 0 mvhd, the size, type, version/flags and creation and modification
            // times put the timescale at offset 20 and the duration at 24, both big-endian 32-bit.
            // Reverse turns them into the order BitConverter reads on little-endian hosts such as
            // x86 and x64.
            long TimeScale = BitConverter.ToInt32(read(posMvhd + 20, 4).Reverse().ToArray(), 0);
            if (TimeScale == 0)
            {
                fileStream.Close();
                return 0;
            }

            long Duration = BitConverter.ToInt32(read(posMvhd + 24, 4).Reverse().ToArray(), 0);
            fileStream.Close();
            // Converts the duration to milliseconds. A timescale of 90000 with a duration of
            // 900000 units gives 10 s, returned as 10000. A zero timescale returned 0 above
            // instead of dividing by zero.
            return (long)(((double)(Duration)/ (double)TimeScale) * 1000);
        }

        public int GetFrameSize()
        {
            if (this.filePath == null)
                return 0;

            fileOpen();

            if (fileStream == null)
            {
                return 0;
            }
            int posMoov = getBoxPosition("moov", 0);
            if (posMoov < 0)
            {
                fileStream.Close();
                return 0;
            }

            int posMvhd = getBoxPosition("mvhd", posMoov + 8);
            if (posMvhd < 0)
            {
                fileStream.Close();
                return 0;
            }

            // Picks the trak whose handler is video rather than simply the first trak in moov.
            int posTrak = getMovieTrakPos(posMoov + 8);
            if(posTrak <  0)
            {
                fileStream.Close();
                return 0;
            }

            int posTkhd = getBoxPosition("tkhd", posTrak + 8);
            if (posTkhd < 0)
            {
                fileStream.Close();
                return 0;
            }

            // In a version 0 tkhd the width sits at offset 84 and the height at 88, each in 16.16
            // fixed point. Shifting right by 16 keeps the integer part, so 0x04380000 becomes
            // 1080. Only the height is returned.
            int width = BitConverter.ToInt32(read(posTkhd + 4 + 80, 4).Reverse().ToArray(), 0);
            int height = BitConverter.ToInt32(read(posTkhd + 4 + 80 + 4, 4).Reverse().ToArray(), 0);
            height = height >> 16;
            fileStream.Close();

            return height;
        }

        /// <summary>
        /// Walks sibling trak boxes from origin and returns the first one whose hdlr handler type
        /// is "vide". When no video track is found it returns -1.
        /// </summary>
        private int getMovieTrakPos(int origin)
        {
            while (origin < fileSize)
            {
                int posTrak = getBoxPosition("trak", origin);
                if (posTrak < 0)
                    break;

                // A trak missing mdia or hdlr ends the search with -1 instead of moving on to the
                // next trak.
                int posMdia = getBoxPosition("mdia", posTrak + 8);
                if (posMdia < 0)
                    break;

                int posHdlr = getBoxPosition("hdlr", posMdia + 8);
                if (posHdlr < 0)
                    break;

                // The handler type follows size, type, version/flags and a 4-byte pre_defined
                // field, so it starts at offset 16 of hdlr.
                byte[] handler = read(posHdlr + 16, 4);
                String handlerType = Encoding.ASCII.GetString(handler);
                if (handlerType == "vide")
                    return posTrak;

                int trakSize = BitConverter.ToInt32(read(posTrak, 4).Reverse().ToArray(), 0);
                // The trak's own size moves origin to the next sibling. A non-positive size, or
                // one running past the file, stops the loop so it can neither spin nor overrun.
                if (trakSize <= 0 || trakSize > fileSize - posTrak)
                    break;
                origin = posTrak + trakSize;
            }

            return -1;
        }

        public CMTGData parseCmtg()
        {
            CMTGData cmtgData = new CMTGData();
            // A recKind of -1 marks a result where nothing was decoded: no path, no CMTG box, or a
            // failure before recKind was read.
            cmtgData.recKind = -1;

            if (this.filePath == null)
                return cmtgData;

            byte[] cmtg = getCmtg().data;

            if (cmtg == null)
                return cmtgData;

            // Offsets count from the start of the box, because getBoxData keeps the size and type
            // header in data. Reading order: size at 0, type skipped, startTime at 8, recKind at
            // 12, movieType at 16, a 12-byte firmware string at 20, 12 bytes skipped, a 12-byte
            // product number at 44, a flag at 56, then cameraMode at 96 after the fixed skips.
            try
            {
                int position = 0;
                int length = 0;

                int headerSize = BitConverter.ToInt32(getBytes(cmtg, position, length = 4).Reverse().ToArray(), 0);
                position += length;

                position += 4;

                long startTime = BitConverter.ToInt32(getBytes(cmtg, position, length = 4).Reverse().ToArray(), 0);
                cmtgData.startTime = startTime;
                position += length;

                long recKind = BitConverter.ToInt32(getBytes(cmtg, position, length = 4).Reverse().ToArray(), 0);
                cmtgData.recKind = recKind;
                position += length;

                long movieType = BitConverter.ToInt32(getBytes(cmtg, position, length = 4).Reverse().ToArray(), 0);
                cmtgData.movieType = movieType;
                position += length;

                byte[] fwVersionData = getBytes(cmtg, position, length = 12);
                string fwVersion =  Encoding.ASCII.GetString(fwVersionData);
                // The text fields are fixed-width ASCII padded with NUL bytes, which TrimEnd
                // removes.
                cmtgData.fwVersion = fwVersion.TrimEnd('\0');
                position += length;

                position += 12;

                byte[] productNumberData = getBytes(cmtg, position, length = 12);
                string productNumber = Encoding.ASCII.GetString(productNumberData);
                cmtgData.productNumber = productNumber.TrimEnd('\0');
                position += length;

                long playTimeFlag = BitConverter.ToInt32(getBytes(cmtg, position, length = 4).Reverse().ToArray(), 0);
                position += length;

                position += 24;
                position += 4;
                position += 4;
                position += 8;

                long cameraMode = BitConverter.ToInt32(getBytes(cmtg, position, length = 4).Reverse().ToArray(), 0);
                cmtgData.cameraMode = cameraMode;
                position += length;

                position += 4;
                position += 4;

                // The position is set absolutely here, so the running count before it (108 at this
                // point) does not affect where the resolution fields are read.
                position = 264;

                short VResolution = BitConverter.ToInt16(getBytes(cmtg, position, length = 2).Reverse().ToArray(), 0);
                cmtgData.vResolution = VResolution;
                position += length;

                short HResolution = BitConverter.ToInt16(getBytes(cmtg, position, length = 2).Reverse().ToArray(), 0);
                cmtgData.hResolution = HResolution;
                position += length;

                // The thumbnail is thumbnailSize bytes starting at offset 272. getBytes throws if
                // that range runs past the box or if the size is negative.
                long thumbnailSize = BitConverter.ToInt32(getBytes(cmtg, position, length = 4).Reverse().ToArray(), 0);
                position += length;

                byte[] thumbnailData = getBytes(cmtg, position, (int)thumbnailSize);
                position += (int)thumbnailSize;

                Bitmap thumbnailImage = ConvertBytesToImage(thumbnailData);
                        
                cmtgData.thumbnailSize = thumbnailSize;
                cmtgData.thumbnail = thumbnailImage;

            }
            catch { }

            // Any exception in the try, such as a short box or bad thumbnail data, is swallowed.
            // The caller gets the fields filled before it, and later ones keep their defaults.
            return cmtgData;
        }

        private byte[] getBytes(byte[] src, int location, int length)
        {
            // The check subtracts location from src.Length instead of adding location and length,
            // so large values cannot overflow past the test.
            if (location < 0 || length < 0 || location > src.Length || length > src.Length - location)
                throw new ArgumentOutOfRangeException("length");

            byte[] data = new byte[length];
            System.Buffer.BlockCopy(src, location, data, 0, length);

            return data;
        }

        private Bitmap ConvertBytesToImage(byte[] Image_Bytes)

        { 
            // Missing or empty data gives a null thumbnail. Bytes that are not a decodable image
            // make the Bitmap constructor throw, which parseCmtg catches.
            if (Image_Bytes == null || Image_Bytes.Length == 0) {
                return null;
            }
            Bitmap bitmapImage;
            // A bitmap needs its stream for as long as it lives, so a copy that doesn't is kept.
            using (MemoryStream ms = new MemoryStream(Image_Bytes))
            using (Bitmap streamBitmap = new Bitmap(ms))
            {
                bitmapImage = new Bitmap(streamBitmap);
                ms.Close();
            }
            return bitmapImage;
        }

        private bool fileOpen()
        {
            try
            {
                // On failure fileStream becomes null, which the public readers check before
                // walking boxes. fileSize holds the stream length cast to int.
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                fileSize = (int)fileStream.Length;
            }
            catch
            {
                fileStream = null;
                return false;
            }

            return true;
        }

        private int getBoxPosition(string tag, int origin)
        {
            int offset = origin;

            // Only siblings are scanned: the big-endian size and four-character type are read at
            // offset, and the scan jumps by size to the next box. With a 24-byte ftyp at 0, a
            // search for "moov" next looks at 24.
            while (offset >= 0 && offset < fileSize)
            {
                byte[] size = read(offset, 4);
                byte[] boxNameArray = read(offset + 4, 4);
                if (size == null || boxNameArray == null)
                    return -1;
                int box_size = BitConverter.ToInt32(size.Reverse().ToArray(), 0);
                string box_name = Encoding.ASCII.GetString(boxNameArray);

                if (box_name.Equals(tag) == true)
                    return offset;

                // A zero, negative or past-end size stops the scan, so a corrupt header cannot
                // loop forever or jump outside the file.
                if (box_size <= 0 || box_size > fileSize - offset)
                    return -1;

                offset += box_size;
            }

            return -1;
        }

        private MpegBox getBoxData(int position)
        {
            MpegBox box = new MpegBox();

            byte[] boxSize = read(position, 4);
            byte[] boxType = read(position + 4, 4);

           
            int box_size = BitConverter.ToInt32(boxSize.Reverse().ToArray(), 0);
            string box_type = Encoding.ASCII.GetString(boxType);

            // A size under 8 or running past the end of the file returns an MpegBox with zero size
            // and null data. Otherwise data holds the whole box, header included.
            if (box_size < 8 || box_size > fileSize - position)
                return box;

            byte[] data = read(position, box_size);

            box.size = box_size;
            box.type = box_type;
            box.data = data;
            return box;
        }

        private byte[] addBoxData(byte[] source, byte[] boxData)
        {
            // The first 4 bytes of the result are rewritten as the new total length in big-endian,
            // so source must begin with a box header. With an 8-byte source and 16 bytes appended,
            // the size becomes 24 (00 00 00 18).
            byte[] buf = new byte[source.Length + boxData.Length];

            source.CopyTo(buf, 0);
            boxData.CopyTo(buf, source.Length);

            byte[] outSize = BitConverter.GetBytes(buf.Length).Reverse().ToArray();

            outSize.CopyTo(buf, 0);
            return buf;
        }

        private byte[] read(int offset, int length)
        {
            try
            {
                // The read fills the buffer in chunks of at most 1024 bytes until length bytes are
                // read or Read returns 0. At end of file the rest of the array stays zero instead
                // of shrinking. Any exception, including one from a null stream, yields null.
                fileStream.Seek(offset, SeekOrigin.Begin);
                byte[] data = new byte[length];
                int length_ = 0;

                int length_tmp = length;
                int start_idx = 0;

                while (length_tmp > 0)
                {
                    length_ = fileStream.Read(data,
                            start_idx, Math.Min(1024, length_tmp));
                    if (length_ <= 0)
                        break;
                    start_idx += length_;
                    length_tmp -= length_;
                }

                return data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Filled by parseCmtg; fields it does not reach keep their defaults.
        /// </summary>
        public struct CMTGData{
           public long startTime;
           public long recKind;
           public long movieType;
           public string fwVersion;
           public long cameraMode;
           public short vResolution;
           public short hResolution;
           public long thumbnailSize;
           public Bitmap thumbnail;
           public string productNumber;
        }

        /// <summary>
        /// The raw box as returned by getBoxData; data begins with the size and type fields.
        /// </summary>
        public struct MpegBox
        {
            public int size;
            public string type;
            public byte[] data;
        }
    }
}
