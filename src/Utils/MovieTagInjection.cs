/*
 * Copies an MP4 file to a new path with spherical video metadata added: a uuid box whose XML marks
 * the video as equirectangular, with an optional stereo layout. Injection reads boxes from the
 * source through one read-only stream and rebuilds moov with the tag appended to the video trak.
 * When moov precedes mdat, it also shifts the stco chunk offsets. It writes the output by
 * appending the bytes before moov, then the new moov, then the bytes after it. filePath must be
 * set first, and every box size is read big-endian.
 */
using MpegSpherical;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DAction360D.Utils
{
    internal class MovieTagInjection
    {
        /// <summary>
        /// Header, body and footer form the XML payload of the uuid box, and BuildSphericalTag joins
        /// them in that order.
        /// </summary>
        private const string SPHERICAL_XML_HEADER = "<?xml version=\"1.0\"?>\n<rdf:SphericalVideo\n" +
                                                    "xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"\n" +
                                                    "xmlns:GSpherical=\"http://ns.google.com/videos/1.0/spherical/\">";
        private const string SPHERICAL_XML_CONTENTS =
            "<GSpherical:Spherical>true</GSpherical:Spherical>" +
            "<GSpherical:Stitched>true</GSpherical:Stitched>" +
            "<GSpherical:StitchingSoftware>Spherical Metadata Tool</GSpherical:StitchingSoftware>" +
            "<GSpherical:ProjectionType>equirectangular</GSpherical:ProjectionType>";
        private const string SPHERICAL_XML_CONTENTS_TOP_BOTTOM = "<GSpherical:StereoMode>top-bottom</GSpherical:StereoMode>";
        private const string SPHERICAL_XML_CONTENTS_LEFT_RIGHT = "<GSpherical:StereoMode>left-right</GSpherical:StereoMode>";
        private const string SPHERICAL_XML_FOOTER = "</rdf:SphericalVideo>";

        /// <summary>
        /// Mono adds no StereoMode element; TopBottom and LeftRight each add their matching
        /// element.
        /// </summary>
        public enum StereoMode
        {
            Mono = 0,
            TopBottom,
            LeftRight
        }

        /// <summary>
        /// Read-only stream over filePath, opened by FileOpen and used by Read; Injection closes it
        /// before each return that follows a successful open.
        /// </summary>
        protected FileStream fileStream;
        public string filePath;
        /// <summary>
        /// Length captured when the file is opened; box walks stop at this bound.
        /// </summary>
        private long fileSize;

        /// <summary>
        /// Sixteen-byte identifier written right after the uuid type in the tag box.
        /// </summary>
        private static byte[] SPHERICAL_UUID_ID = { 0xFF, 0xCC, 0x82, 0x63,
                                                    0xF8, 0x55, 0x4A, 0x93,
                                                    0x88, 0x14, 0x58, 0x7A,
                                                    0x02, 0x52, 0x1F, 0xDD };

        public bool Injection(StereoMode stereoMode, string newFilePath)
        {
            // The output is built entirely by appending, so a leftover file at newFilePath must be
            // removed first; if deleting it fails, Injection returns false.
            try {
                if (File.Exists(newFilePath))
                    File.Delete(newFilePath);
            }
            catch {
                return false;
            }

            // A failed open is detected through the null stream.
            FileOpen();
            if( fileStream == null){
                return false;
            }

            byte[] sphericalTag = BuildSphericalTag(stereoMode);
            // The mdat position is used only to tell whether moov comes before the media data.
            long mdatPos = GetBoxPosition("mdat", 0);
            if(mdatPos < 0){
                fileStream.Close();
                return false;
            }
            long moovPos = GetBoxPosition("moov", 0);
            if (moovPos < 0)
            {
                fileStream.Close();
                return false;
            }

            MpegSpherical.MpegUtils.MpegBox moovBox = GetBoxData(moovPos);
            if (moovBox.data == null)
            {
                fileStream.Close();
                return false;
            }
            long moovEnd = moovPos + moovBox.size;

            // Track searches start just past moov's 8-byte header, among its children.
            long movieTrakPos = GetMovieTrakPos(moovPos + 8);
            if (movieTrakPos < 0)
            {
                fileStream.Close();
                return false;
            }
            MpegSpherical.MpegUtils.MpegBox movieTrakBox = GetBoxData(movieTrakPos);
            // The video trak must lie entirely inside moov.
            if (movieTrakBox.data == null || movieTrakPos + movieTrakBox.size > moovEnd)
            {
                fileStream.Close();
                return false;
            }

            // A sound trak is optional; a result of -1 leaves soundTrakBox empty and skips its
            // checks.
            long soundTrakPos = GetSoundTrakPos(moovPos + 8);
            MpegSpherical.MpegUtils.MpegBox soundTrakBox = new MpegUtils.MpegBox();
            if (soundTrakPos > 0)
            {
                soundTrakBox = GetBoxData(soundTrakPos);
                if (soundTrakBox.data == null || soundTrakPos + soundTrakBox.size > moovEnd)
                {
                    fileStream.Close();
                    return false;
                }
            }
            // trakStart is whichever trak comes first and trakEnd whichever comes later; with no
            // sound trak, both are the video trak.
            long trakStart = 0;
            long trakEnd = 0;
            MpegSpherical.MpegUtils.MpegBox lastTrakBox;
            if (soundTrakPos > 0)
            {
                if(movieTrakPos > soundTrakPos)
                {
                    trakStart = soundTrakPos;
                    trakEnd = movieTrakPos;
                    lastTrakBox = movieTrakBox;
                }
                else
                {
                    trakStart = movieTrakPos;
                    trakEnd = soundTrakPos;
                    lastTrakBox = soundTrakBox;
                }
            }
            else
            {
                trakStart = movieTrakPos;
                trakEnd = movieTrakPos;
                lastTrakBox = movieTrakBox;
            }
            // spherePos is where the later trak ends, and nextLength counts the moov bytes after
            // it when the two traks sit back to back. Example: moov at 100 with size 1000, video
            // trak at 200 with size 300, sound trak at 500 with size 200 give spherePos = 700 and
            // nextLength = 1000 - 300 - 200 - 100 = 400, which ends exactly at moovEnd 1100.
            long spherePos = trakEnd + lastTrakBox.size;
            long nextLength = moovBox.size - movieTrakBox.size - soundTrakBox.size - (trakStart - moovPos);
            if (nextLength < 0 || spherePos + nextLength > moovEnd)
            {
                fileStream.Close();
                return false;
            }

            byte[] nextData = Read(spherePos, nextLength);
            if (nextData == null)
            {
                fileStream.Close();
                return false;
            }

            // The tag becomes the last child of the video trak, so everything before it in the
            // trak, including stco, keeps its relative offset.
            byte[] newMovieTrakData = AddBoxData(movieTrakBox.data, sphericalTag);
            byte[] newSoundTrakData = soundTrakBox.data;
            // When moov precedes mdat, growing moov pushes mdat, and every chunk in it, later by
            // the tag length, so both traks' stco entries must grow by that amount. When mdat
            // comes first, its offsets do not move.
            if (moovPos < mdatPos)
            {
                long movieStcoPos = GetStcoPos(movieTrakPos);
                MpegSpherical.MpegUtils.MpegBox movieStcoBox = GetBoxData(movieStcoPos);
                if (movieStcoBox.data == null || movieStcoPos + movieStcoBox.size > movieTrakPos + movieTrakBox.size)
                {
                    fileStream.Close();
                    return false;
                }
                byte[] newMovieStco = UpdateStco(movieStcoBox.data, sphericalTag.Length);

                // The updated stco is written back at the same relative offset inside the new trak
                // bytes.
                newMovieStco.CopyTo(newMovieTrakData, movieStcoPos - movieTrakPos);

                if (soundTrakPos > 0)
                {
                    long soundStcoPos = GetStcoPos(soundTrakPos);
                    MpegSpherical.MpegUtils.MpegBox soundStcoBox = GetBoxData(soundStcoPos);
                    if (soundStcoBox.data == null || soundStcoPos + soundStcoBox.size > soundTrakPos + soundTrakBox.size)
                    {
                        fileStream.Close();
                        return false;
                    }

                    byte[] newSoundStco = UpdateStco(soundStcoBox.data, sphericalTag.Length);

                    newSoundStco.CopyTo(newSoundTrakData, soundStcoPos - soundTrakPos);
                }
            }
            // A sound trak that follows the video trak moves later by the tag length inside the
            // new moov; with no sound trak, soundTrakPos is -1 and this test fails.
            if(movieTrakPos < soundTrakPos)
            {
                soundTrakPos += sphericalTag.Length;
            }

            // moov's 32-bit size field grows by the tag length and is written big-endian.
            int newBoxSize = moovBox.size + sphericalTag.Length;
            byte[] newData = new byte[newBoxSize];
            byte[] newBoxSizeArray = BitConverter.GetBytes(newBoxSize).Reverse().ToArray();

            // Continuing the example with a 200-byte tag: the old moov is copied first, which
            // keeps its header and the children before the traks. The 500-byte video trak then
            // goes at 100 and the sound trak at 600. nextData goes at 700 + 200 - 100 = 800 and
            // fills up to 1200. The size header is overwritten last.
            moovBox.data.CopyTo(newData, 0);
            newMovieTrakData.CopyTo(newData, movieTrakPos - moovPos);
            if(soundTrakPos > 0)
            {
                newSoundTrakData.CopyTo(newData, soundTrakPos - moovPos);
            }
            nextData.CopyTo(newData, spherePos + sphericalTag.Length - moovPos);
            newBoxSizeArray.CopyTo(newData, 0);

            // The output is the source up to moov, then the new moov, then the rest of the source.
            Copy(filePath, newFilePath, 0, moovPos);
            Write(newFilePath, newData);
            // The length passed is larger than what remains after moov, so Copy stops at the end
            // of the source file.
            Copy(filePath, newFilePath, moovPos + moovBox.size, fileSize + sphericalTag.Length);

            fileStream.Close();

            return true;
        }

        /// <summary>
        /// The box is a 4-byte big-endian size, the type uuid, the 16-byte identifier, then the XML
        /// as ASCII. The size can use the string length because ASCII encodes one byte per
        /// character; for a 500-character XML, the box is 500 + 16 + 8 = 524 bytes.
        /// </summary>
        private byte[] BuildSphericalTag(StereoMode mode)
        {
            string sphericalXml = SPHERICAL_XML_HEADER + SPHERICAL_XML_CONTENTS;

            if (mode == StereoMode.LeftRight)
                sphericalXml += SPHERICAL_XML_CONTENTS_LEFT_RIGHT;
            if (mode == StereoMode.TopBottom)
                sphericalXml += SPHERICAL_XML_CONTENTS_TOP_BOTTOM;

            sphericalXml += SPHERICAL_XML_FOOTER;

            int newBoxSize = sphericalXml.Length + SPHERICAL_UUID_ID.Length + 8;
            byte[] boxSize = BitConverter.GetBytes(newBoxSize).Reverse().ToArray();
            byte[] tag = Encoding.ASCII.GetBytes("uuid");
            byte[] uuid = SPHERICAL_UUID_ID;
            byte[] spherical = Encoding.ASCII.GetBytes(sphericalXml);
            byte[] sphericalData = new byte[newBoxSize];
            boxSize.CopyTo(sphericalData, 0);
            tag.CopyTo(sphericalData, boxSize.Length);
            uuid.CopyTo(sphericalData, boxSize.Length + tag.Length);
            spherical.CopyTo(sphericalData, boxSize.Length + tag.Length + uuid.Length);

            return sphericalData;
        }

        /// <summary>
        /// Walks sibling boxes from origin, stepping by each 32-bit big-endian size, and returns
        /// the offset of the first box whose 4-character type equals tag, or -1. Only an mdat with
        /// size 1 is stepped over by its 64-bit size. A size under 8, which includes 0, ends the
        /// walk with -1. The walk is bounded by fileSize, not by any parent box.
        /// </summary>
        private long GetBoxPosition(string tag, long origin)
        {
            long position = origin;
            while (position < fileSize)
            {
                byte[] boxSize = Read(position, 4);
                byte[] boxType = Read(position + 4, 4);

                uint size = BitConverter.ToUInt32(boxSize.Reverse().ToArray(), 0);
                string type = Encoding.ASCII.GetString(boxType);

                // A matching box is returned before its size is checked.
                if (type.Equals(tag)) return position;
                if (type.Equals("mdat") && size == 1)
                {
                    // for extended size
                    byte[] boxSize64 = Read(position + 8, 8);
                    ulong size64 = BitConverter.ToUInt64(boxSize64.Reverse().ToArray(), 0);
                    // The 64-bit size must cover its own 16-byte header and fit within the rest of
                    // the file.
                    if (size64 < 16 || size64 > (ulong)(fileSize - position)) return -1;
                    position += (long)size64;
                }
                else
                {
                    if (size < 8) return -1;
                    position += size;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads a whole box, header included. A negative position, or a size outside 8 through the
        /// remaining file length, yields a box whose data is null, and callers treat that as
        /// failure.
        /// </summary>
        private MpegSpherical.MpegUtils.MpegBox GetBoxData(long position)
        {
            MpegSpherical.MpegUtils.MpegBox box = new MpegSpherical.MpegUtils.MpegBox();
            if (position < 0)
            {
                return box;
            }

            byte[] boxSize = Read(position, 4);
            byte[] boxType = Read(position + 4, 4);

            int size = BitConverter.ToInt32(boxSize.Reverse().ToArray(), 0);
            string type = Encoding.ASCII.GetString(boxType);
            if (position < 0 || size < 8 || size > fileSize - position)
            {
                return box;
            }
            byte[] data = Read(position, size);

            box.size = size;
            box.type = type;
            box.data = data;

            return box;
        }

        /// <summary>
        /// Appends a child box to a parent box's bytes and rewrites the parent's 4-byte big-endian
        /// size; a 300-byte trak plus a 524-byte tag gets the size 824.
        /// </summary>
        private byte[] AddBoxData(byte[] source, byte[] boxData)
        {
            byte[] newBoxData = new byte[source.Length + boxData.Length];
            source.CopyTo(newBoxData, 0);
            boxData.CopyTo(newBoxData, source.Length);
            BitConverter.GetBytes(newBoxData.Length).Reverse().ToArray().CopyTo(newBoxData, 0);

            return newBoxData;
        }

        /// <summary>
        /// Returns the offset of the first trak from origin whose hdlr handler type is vide, or -1.
        /// For each trak it finds mdia, then hdlr, starting each search just past the enclosing
        /// header. A trak of another type is skipped by its size.
        /// </summary>
        private long GetMovieTrakPos(long origin)
        {
            long position = origin;

            while(position < fileSize)
            {
                long trakPos = GetBoxPosition("trak", position);
                if (trakPos < 0) break;

                long mdiaPos = GetBoxPosition("mdia", trakPos + 8);
                if (mdiaPos < 0) break;

                long hdlrPos = GetBoxPosition("hdlr", mdiaPos + 8);
                if (hdlrPos < 0) break;

                // handler_type sits 16 bytes into hdlr, after the size, type, version/flags and
                // pre_defined fields.
                byte[] handler = Read(hdlrPos + 16, 4);
                string handlerType = Encoding.ASCII.GetString(handler);

                if (handlerType.Equals("vide")) //Video Track
                {
                    return trakPos;
                }
                else
                {
                    byte[] boxSize = Read(trakPos, 4);
                    int size = BitConverter.ToInt32(boxSize.Reverse().ToArray(), 0);
                    if (size < 8) break;
                    position = trakPos + size;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same search as GetMovieTrakPos, but matching the sound handler type soun.
        /// </summary>
        private long GetSoundTrakPos(long origin)
        {
            long position = origin;

            while (position < fileSize)
            {
                long trakPos = GetBoxPosition("trak", position);
                if (trakPos < 0) break;

                long mdiaPos = GetBoxPosition("mdia", trakPos + 8);
                if (mdiaPos < 0) break;

                long hdlrPos = GetBoxPosition("hdlr", mdiaPos + 8);
                if (hdlrPos < 0) break;

                byte[] handler = Read(hdlrPos + 16, 4);
                string handlerType = Encoding.ASCII.GetString(handler);

                if (handlerType.Equals("soun")) //Sound Track
                {
                    return trakPos;
                }
                else
                {
                    byte[] boxSize = Read(trakPos, 4);
                    int size = BitConverter.ToInt32(boxSize.Reverse().ToArray(), 0);
                    if (size < 8) break;
                    position = trakPos + size;
                }
            }

            return -1;
        }

        /// <summary>
        /// Descends through mdia, minf, stbl and stco, starting each search past the parent's
        /// 8-byte header; a missing level at any step gives -1.
        /// </summary>
        public long GetStcoPos(long trakPos)
        {
            long mdiaPos = GetBoxPosition("mdia", trakPos + 8);
            if (mdiaPos < 0) return -1;
            long minfPos = GetBoxPosition("minf", mdiaPos + 8);
            if (minfPos < 0) return -1;
            long stblPos = GetBoxPosition("stbl", minfPos + 8);
            if (stblPos < 0) return -1;
            long stcoPos = GetBoxPosition("stco", stblPos + 8);
            if (stcoPos < 0) return -1;

            return stcoPos;
        }

        /// <summary>
        /// Returns a copy of an stco box with each 32-bit big-endian chunk offset increased by
        /// offset. Entries start at byte 16, and the loop stops at the entry count or at the end of
        /// the box, whichever comes first.
        /// </summary>
        public byte[] UpdateStco(byte[] stco, int offset)
        {
            byte[] newStco = new byte[stco.Length];
            stco.CopyTo(newStco, 0);
            byte[] entryCountArray = new byte[8];
            Buffer.BlockCopy(stco, 8, entryCountArray, 0, 8);
            // The eight bytes from offset 8 are reversed, so bytes 15 down to 12 come first, and
            // ToInt32 reads them as the big-endian entry count that follows version and flags.
            int entryCount = BitConverter.ToInt32(entryCountArray.Reverse().ToArray(), 0);

            int offsetPos = 16;
            for (long i = 0; i < entryCount && offsetPos + 4 <= stco.Length; i++)
            {
                byte[] entry = new byte[4];
                Buffer.BlockCopy(stco, offsetPos, entry, 0, 4);
                // Example: an entry of 5000 with an offset of 524 is stored back as 5524.
                int entryValue = BitConverter.ToInt32(entry.Reverse().ToArray(), 0) + offset;
                byte[] newEntryArray = BitConverter.GetBytes(entryValue);
                Buffer.BlockCopy(newEntryArray.Reverse().ToArray(), 0, newStco, offsetPos, 4);
                offsetPos += 4;
            }

            return newStco;
        }

        /// <summary>
        /// Opens filePath read-only and caches its length; on any exception it sets the stream to
        /// null and returns false.
        /// </summary>
        private bool FileOpen()
        {
            try {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                fileSize = fileStream.Length;
            }
            catch {
                fileStream = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads length bytes from offset in chunks of at most 1024 bytes. If the file ends early,
        /// the rest of the buffer stays zero; an exception returns null.
        /// </summary>
        private byte[] Read(long offset, long length)
        {
            byte[] buffer;
            try {
                fileStream.Seek(offset, SeekOrigin.Begin);

                buffer = new byte[length];
                int rl = 0;
                long remain = length;
                int t = 0;
                while (remain > 0)
                {
                    int bufferSize = (int)Math.Min(1024, remain);
                    rl = fileStream.Read(buffer, t, bufferSize);

                    if (rl == 0) break;

                    t += rl;
                    remain -= rl;
                }
            }
            catch {
                return null;
            }

            return buffer;
        }

        /// <summary>
        /// Appends up to length bytes of srcPath, starting at offset, to destPath in 2048-byte
        /// chunks, stopping early at the end of the source. It opens its own streams instead of
        /// using fileStream.
        /// </summary>
        private void Copy(string srcPath, string destPath, long offset, long length)
        {
            using (FileStream ss = new FileStream(srcPath, FileMode.Open, FileAccess.Read))
            {
                using (FileStream ds = new FileStream(destPath, FileMode.Append, FileAccess.Write))
                {
                    ss.Seek(offset, SeekOrigin.Begin);
                    byte[] buffer = new byte[2048];
                    int rl = 0;

                    long remain = length;
                    while (remain > 0)
                    {
                        int bufferSize = (int)Math.Min(2048, remain);
                        rl = ss.Read(buffer, 0, bufferSize);

                        if (rl == 0) break;

                        ds.Write(buffer, 0, rl);
                        remain -= rl;
                    }
                    ss.Close();
                    ds.Close();
                }
            }
            return;
        }

        /// <summary>
        /// Appends data to destPath, after whatever Copy has already written there.
        /// </summary>
        private void Write(string destPath, byte[] data)
        {
            FileStream dsMoov = new FileStream(destPath, FileMode.Append, FileAccess.Write);
            dsMoov.Write(data, 0, data.Length);
            dsMoov.Close();
        }
    }
}
