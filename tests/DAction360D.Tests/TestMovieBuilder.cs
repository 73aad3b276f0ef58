/*
 * Builds minimal camera MOV files in memory for tests, and WriteTo saves the result to disk. The
 * public fields choose the values written into the boxes, and HasCmtg decides whether udta carries
 * a CMTG box. Build nests boxes through Box, fills fixed-size bodies at given offsets through
 * Fields, and ends with a 16-byte zero mdat.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace DAction360D.Tests
{
    /// <summary>
    /// Camera MOV files laid out as MpegUtils reads them: ftyp, then moov holding mvhd, a sound
    /// trak, the video trak and udta/CMTG. All numbers are big-endian.
    /// </summary>
    public class TestMovie
    {
        public DateTime Start = new DateTime(2024, 1, 5, 10, 30, 0);
        public int RecKind;
        public int View = 1;
        public string Product = "DC4000R";
        public int CameraMode;
        public int TimeScale = 1000;
        public int Duration = 30000;
        public int Height = 1080;
        public bool HasCmtg = true;

        public void WriteTo(string path) => File.WriteAllBytes(path, Build());

        public byte[] Build()
        {
            var moov = Box("moov",
                Box("mvhd", Fields(100, (12, TimeScale), (16, Duration))),
                Trak("soun", 240),
                Trak("vide", Height),
                HasCmtg ? Box("udta", Box("CMTG", Cmtg())) : Box("udta"));
            return Concat(Box("ftyp", Encoding.ASCII.GetBytes("qt  \0\0\0\0qt  ")), moov, Box("mdat", new byte[16]));
        }

        /// <summary>
        /// The CMTG body is a 264-byte header followed by the JPEG thumbnail. The header holds the
        /// start as seconds since 1970 at offset 0, RecKind at 4, View at 8, Product text at 36,
        /// CameraMode at 92 and the thumbnail length at 260.
        /// </summary>
        byte[] Cmtg()
        {
            var thumb = Jpeg();
            var body = Fields(264 + thumb.Length,
                (0, (int)(Start - new DateTime(1970, 1, 1)).TotalSeconds), (4, RecKind), (8, View), (92, CameraMode),
                (260, thumb.Length));
            Encoding.ASCII.GetBytes(Product).CopyTo(body, 36);
            body[256] = 0x04; body[257] = 0x38; // vertical resolution 1080 (int16)
            thumb.CopyTo(body, 264);
            return body;
        }

        // tkhd (version 0, 84-byte body): height as 16.16 fixed point at body offset 80.
        static byte[] Trak(string handler, int height) => Box("trak",
            Box("tkhd", Fields(84, (76, 640 << 16), (80, height << 16))),
            Box("mdia", Box("hdlr", Concat(new byte[8], Encoding.ASCII.GetBytes(handler), new byte[13]))));

        static byte[] Jpeg()
        {
            // A blank 64x32 bitmap saved as JPEG gives a real, decodable thumbnail.
            using (var bmp = new Bitmap(64, 32))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns a zero-filled body of the given length with each value written big-endian at its
        /// offset. Where fields overlap, later ones overwrite earlier ones.
        /// </summary>
        static byte[] Fields(int length, params (int offset, int value)[] fields)
        {
            var body = new byte[length];
            foreach (var (offset, value) in fields)
                BigEndian(value).CopyTo(body, offset);
            return body;
        }

        static byte[] BigEndian(int value) => BitConverter.GetBytes(value).Reverse().ToArray();

        static byte[] Box(string type, params byte[][] children)
        {
            var body = Concat(children);
            return Concat(BigEndian(8 + body.Length), Encoding.ASCII.GetBytes(type), body);
        }

        static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
    }
}
