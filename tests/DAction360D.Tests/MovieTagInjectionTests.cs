/*
 * Tests MovieTagInjection on small MP4 files built here box by box. The passing case compares the
 * whole output against a file rebuilt with the expected uuid tag already placed as the video
 * trak's last child and with chunk offsets recomputed, so any stray change to sizes, offsets or
 * other boxes fails. The failing cases check that input lacking moov, a video trak or a 32-bit
 * stco is refused and that no output file is written. Each test instance works in its own
 * temporary directory, which is deleted on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DAction360D.Utils;
using Xunit;

namespace DAction360D.Tests
{
    public class MovieTagInjectionTests : IDisposable
    {
        /// <summary>
        /// Expected 16-byte identifier right after the uuid type in the injected box, compared byte
        /// for byte.
        /// </summary>
        private static readonly byte[] SphericalUuid =
            { 0xFF, 0xCC, 0x82, 0x63, 0xF8, 0x55, 0x4A, 0x93, 0x88, 0x14, 0x58, 0x7A, 0x02, 0x52, 0x1F, 0xDD };

        /// <summary>
        /// xUnit creates one instance per test, so each test gets a fresh directory and in.mp4 and
        /// out.mp4 of different tests never collide.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tagtest_" + Guid.NewGuid().ToString("N"));

        public MovieTagInjectionTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InjectsTagAtEndOfVideoTrak(bool moovFirst)
        {
            byte[] input = BuildMp4(moovFirst);
            string inPath = Path.Combine(_dir, "in.mp4"), outPath = Path.Combine(_dir, "out.mp4");
            File.WriteAllBytes(inPath, input);

            Assert.True(new MovieTagInjection { filePath = inPath }.Injection(MovieTagInjection.StereoMode.Mono, outPath));

            byte[] output = File.ReadAllBytes(outPath);
            // The video trak doesn't move; the tag sits right after its old end.
            int tagPos = VideoTrakPos(moovFirst) + BuildTrak("vide", 0, null).Length;
            // The tag's own big-endian size field says how many bytes it spans.
            byte[] tag = output.Skip(tagPos).Take((int)U32At(output, tagPos)).ToArray();
            Assert.Equal("uuid", Encoding.ASCII.GetString(tag, 4, 4));
            Assert.Equal(SphericalUuid, tag.Skip(8).Take(16).ToArray());
            // Everything after size, type and the 16-byte identifier is the XML payload.
            string xml = Encoding.ASCII.GetString(tag, 24, tag.Length - 24);
            Assert.Contains("<GSpherical:Spherical>true</GSpherical:Spherical>", xml);
            Assert.DoesNotContain("StereoMode", xml);
            // The same file built with the tag as the video trak's last child: moov grown by the
            // tag, stco offsets still pointing at the chunks (moved only when moov precedes mdat),
            // everything else unchanged.
            Assert.Equal(BuildMp4(moovFirst, tag), output);
        }

        [Theory]
        [InlineData(false, true, "stco")]
        [InlineData(true, false, "stco")]
        [InlineData(true, true, "co64")]  // 64-bit chunk offsets, which it can't move
        public void FileWithoutMoovOrVideoTrakOrStcoIsRejected(bool withMoov, bool withVideo, string offsetBox)
        {
            string inPath = Path.Combine(_dir, "in.mp4"), outPath = Path.Combine(_dir, "out.mp4");
            // Latin-1 maps each byte to one char and back. A text Replace of the four-letter type
            // therefore rewrites only those bytes, in both traks, and keeps every size and offset
            // intact.
            var latin1 = Encoding.GetEncoding(28591);
            File.WriteAllBytes(inPath, latin1.GetBytes(latin1.GetString(BuildMp4(true, null, withMoov, withVideo)).Replace("stco", offsetBox)));

            Assert.False(new MovieTagInjection { filePath = inPath }.Injection(MovieTagInjection.StereoMode.Mono, outPath));
            Assert.False(File.Exists(outPath));
        }

        // ---- big-endian box builder ----

        private static readonly byte[] Ftyp = Box("ftyp", Ascii("isom"), U32(0), Ascii("isom"));
        private static readonly byte[] VideoChunk = Ascii("VIDEO-CHUNK-0001");
        private static readonly byte[] SoundChunk = Ascii("SOUND-CHUNK-0001");

        /// <summary>
        /// ftyp, then moov (mvhd, video trak, sound trak, udta) and mdat in either order. Each
        /// trak's stco holds the true file offset of its chunk in mdat.
        /// </summary>
        private static byte[] BuildMp4(bool moovFirst, byte[] videoExtra = null, bool withMoov = true, bool withVideo = true)
        {
            byte[] mdat = Box("mdat", VideoChunk, SoundChunk);
            // Moov is built once with zero offsets only to learn its length, which the offset
            // values don't change, and then again with the real offsets.
            int moovLength = withMoov ? BuildMoov(0, 0, videoExtra, withVideo).Length : 0;
            // This is where the video chunk starts: after ftyp, after moov when it comes first,
            // and after mdat's 8-byte header. The sound chunk follows the 16-byte video chunk.
            // With moov last, the 20-byte ftyp gives offsets 28 and 44.
            int payload = Ftyp.Length + (moovFirst ? moovLength : 0) + 8;
            byte[] moov = withMoov ? BuildMoov((uint)payload, (uint)(payload + VideoChunk.Length), videoExtra, withVideo) : new byte[0];
            return moovFirst ? Concat(Ftyp, moov, mdat) : Concat(Ftyp, mdat, moov);
        }

        /// <summary>
        /// The video trak starts after ftyp, after the whole mdat when moov comes last, then after
        /// moov's 8-byte header and the 108-byte mvhd. With moov first that is 20 + 8 + 108 = 136.
        /// </summary>
        private static int VideoTrakPos(bool moovFirst) =>
            Ftyp.Length + (moovFirst ? 0 : 8 + VideoChunk.Length + SoundChunk.Length) + 8 + Mvhd.Length;

        private static readonly byte[] Mvhd = Box("mvhd", new byte[100]);

        private static byte[] BuildMoov(uint videoOffset, uint soundOffset, byte[] videoExtra, bool withVideo) =>
            Box("moov", Mvhd,
                withVideo ? BuildTrak("vide", videoOffset, videoExtra) : new byte[0],
                BuildTrak("soun", soundOffset, null),
                Box("udta", Box("free", Ascii("tail"))));

        /// <summary>
        /// extra is appended as the trak's last child, the place where the injected tag is expected
        /// to land.
        /// </summary>
        private static byte[] BuildTrak(string handler, uint chunkOffset, byte[] extra) =>
            Box("trak",
                Box("tkhd", new byte[84]),
                Box("mdia",
                    Box("mdhd", new byte[24]),
                    Box("hdlr", U32(0), U32(0), Ascii(handler), new byte[12], new byte[1]),
                    Box("minf",
                        Box("stbl",
                            Box("stsd", U32(0), U32(0)),
                            Box("stco", U32(0), U32(1), U32(chunkOffset))))),
                extra ?? new byte[0]);

        /// <summary>
        /// The size field counts the 8-byte header plus all children, written big-endian.
        /// </summary>
        private static byte[] Box(string type, params byte[][] children)
        {
            byte[] body = Concat(children);
            return Concat(U32((uint)(body.Length + 8)), Ascii(type), body);
        }

        private static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        /// <summary>
        /// Reads the big-endian 32-bit value starting at p.
        /// </summary>
        private static uint U32At(byte[] b, int p) => (uint)(b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3]);

        private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
    }
}
