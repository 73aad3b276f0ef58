/*
 * Tests how FileLoader reads a folder of recordings, how DBManager stores, finds and deletes them,
 * and how MpegUtils reads movie headers. Each test gets its own temporary folder, which the
 * constructor creates and Dispose deletes. TestMovie writes movie files whose names carry a start
 * time, a number and a folder letter. A LOG file of GPS sentences may sit beside a movie. Load
 * fails the test on any reported error. LoadFolderIntoDatabase writes one normal and one event
 * recording, loads them, initialises the database and inserts them, so every database test starts
 * from that known pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DAction360D.Common;
using DAction360D.Models.DataBase;
using DAction360D.Models.MediaInfo;
using MpegSpherical;
using Xunit;

namespace DAction360D.Tests
{
    // Every test that touches the database lives in this class, so they run one after another.
    // Under Mono names are case-sensitive and FileLoader finds no sibling views (it builds their
    // names with lower-case letters), so each recording here is a single view.
    public class FolderLoadTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, and the GUID gives every instance a folder of
        /// its own.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "FolderLoadTests_" + Guid.NewGuid().ToString("N"));

        public FolderLoadTests() => Directory.CreateDirectory(dir);

        /// <summary>
        /// The recursive delete also removes the movies and logs the test wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        string At(string name) => Path.Combine(dir, name);

        static readonly DateTime Start = new DateTime(2024, 1, 5, 10, 30, 0);

        List<FileData> Load()
        {
            var files = FileLoader.Load(dir, out var errors, out var playableErrors);
            Assert.Empty(errors);
            Assert.Empty(playableErrors);
            return files;
        }

        List<FileData> LoadFolderIntoDatabase()
        {
            // Letter N puts this movie in the normal folder. Its CameraMode of PARKING is later
            // read back from the movie unchanged, even though the folder is normal.
            new TestMovie { Start = Start, CameraMode = (int)CameraMode.PARKING }.WriteTo(At("20240105_103000_0001NC.MOV"));
            // The LOG's name is the movie's name without the C. Its RNO line becomes RNONumber
            // 1234, and its one RMC sentence becomes the single location.
            File.WriteAllLines(At("20240105_103000_0001N.LOG"), new[]
            {
                "RNO=1234",
                "UTC=2024.01.05 01:30:00",
                "$GPRMC,013000.00,A,3530.0000,N,13945.0000,E,40.5,0.0,050124,,,A*00",
            });
            // Letter G puts this movie in the event folder.
            new TestMovie { Start = Start.AddHours(1), RecKind = (int)RecType.CRASH }.WriteTo(At("20240105_113000_0002GC.MOV"));

            var files = Load();
            // The database is initialised only after loading, and both steps must report success.
            Assert.True(DBManager.InitDatabase());
            Assert.True(DBManager.InsertFiles(files));
            return files;
        }

        [Fact]
        public void FolderJob_StoresTheFolderAndFetchFindsItByFileAndFolderType()
        {
            LoadFolderIntoDatabase();

            var normal = Assert.Single(DBManager.FindFiles((int)FileType.MOVIE, (int)FolderType.NORMAL));
            Assert.Equal(("20240105_103000_0001NC.MOV", At("20240105_103000_0001NC.MOV")), (normal.FileName, normal.FilePath));
            Assert.Equal(((int)MovieType.Cabin, (int)RecType.GENERAL, (int)CameraMode.PARKING, 1234),
                (normal.MovieType, normal.RecType, normal.CameraMode, normal.RNONumber));
            Assert.Equal(Start, normal.RecDate);
            Assert.Equal(30000L, normal.PlaybackDurationMillis);
            var location = Assert.Single(normal.Locations);
            // 3530.0000 N is 35 degrees and 30 minutes, which is 35.5. 13945.0000 E is 139 +
            // 45/60, which is 139.75. The speed 40.5 is kept as written.
            Assert.Equal((35.5, 139.75, 40.5), (location.Lat, location.Lon, location.Speed));

            var evt = Assert.Single(DBManager.FindFiles((int)FileType.MOVIE, (int)FolderType.EVENT));
            Assert.Equal(("20240105_113000_0002GC.MOV", (int)RecType.CRASH), (evt.FileName, evt.RecType));
            // No file with letter P was written, so the parking folder finds nothing.
            Assert.Empty(DBManager.FindFiles((int)FileType.MOVIE, (int)FolderType.PARKING));
            // -1 for both filters matches every file, which here is the two that were inserted.
            Assert.Equal(2, DBManager.FindFiles(-1, -1).Count);
        }

        [Fact]
        public void DeleteJob_RemovesTheRecordingAndItsLocations()
        {
            // DeleteFiles is given the Id of the loaded object, so the test relies on InsertFiles
            // having set that Id.
            var normal = LoadFolderIntoDatabase().Single(f => f.FolderType == (int)FolderType.NORMAL);

            Assert.True(DBManager.DeleteFiles(new List<int> { normal.Id }));

            var left = Assert.Single(DBManager.FindFiles(-1, -1));
            Assert.Equal("20240105_113000_0002GC.MOV", left.FileName);
            // The deleted recording's locations are removed along with it.
            Assert.Empty(DBManager.FindLocations(normal.Id));
        }

        [Theory]
        [InlineData(false, "DC4000R", false)]  // no CMTG box: the metadata is missing
        [InlineData(true, "TZ-DR300", true)]   // another product's movie: it can't be played here
        public void MovieWithoutCmtgOrOfAnotherProduct_IsReportedNotLoaded(bool hasCmtg, string product, bool reportedAsUnplayable)
        {
            // The movie either lacks its CMTG box or names another product. Either way no file is
            // loaded, and exactly one message naming the file goes to errors or to playableErrors,
            // while the other list stays empty.
            new TestMovie { HasCmtg = hasCmtg, Product = product }.WriteTo(At("20240105_103000_0001NC.MOV"));

            var files = FileLoader.Load(dir, out var errors, out var playableErrors);

            Assert.Empty(files);
            var message = Assert.Single(reportedAsUnplayable ? playableErrors : errors);
            Assert.Contains("20240105_103000_0001NC.MOV", message);
            Assert.Empty(reportedAsUnplayable ? errors : playableErrors);
        }

        [Theory]
        [InlineData("N", RecType.GENERAL, FolderType.NORMAL, RecType.GENERAL)]
        [InlineData("G", RecType.GENERAL, FolderType.EVENT, RecType.CRASH)]
        [InlineData("M", RecType.GENERAL, FolderType.EVENT, RecType.MANUAL)]
        [InlineData("P", RecType.CRASH, FolderType.PARKING, RecType.CRASH)]
        [InlineData("P", RecType.PARKING, FolderType.PARKING, RecType.PARKING)]
        [InlineData("P", RecType.GENERAL, FolderType.NONE, RecType.GENERAL)]
        public void FolderLetter_SetsFolderTypeAndRecType(string letter, RecType recKind, FolderType folderType, RecType recType)
        {
            // The letter decides the folder. G and M force RecType CRASH or MANUAL whatever
            // RecKind says. P keeps a RecKind of CRASH or PARKING, while P with GENERAL gives
            // FolderType NONE.
            new TestMovie { RecKind = (int)recKind }.WriteTo(At($"20240105_103000_0001{letter}C.MOV"));

            var file = Assert.Single(Load());

            Assert.Equal(((int)folderType, (int)recType), (file.FolderType, file.RecType));
        }

        [Theory]
        [InlineData(28, false)]
        [InlineData(29, true)]
        [InlineData(31, true)]
        [InlineData(32, false)]
        public void ClipsStarting29To31SecondsApart_ShareADriveGroup(int secondsApart, bool sameGroup)
        {
            new TestMovie { Start = Start }.WriteTo(At("20240105_103000_0001NC.MOV"));
            // Both file names are fixed, so only the start time written into the movie decides the
            // grouping. Gaps of 29 to 31 seconds keep group 1, while 28 or 32 start group 2.
            new TestMovie { Start = Start.AddSeconds(secondsApart) }.WriteTo(At("20240105_103030_0002NC.MOV"));

            var files = Load();

            Assert.Equal(new[] { 1, sameGroup ? 1 : 2 }, files.Select(f => f.DrivingGroupNo));
        }

        [Theory]
        [InlineData("A,3530.0000,S,13945.0000,W,40.5", -35.5, -139.75, 40.5)]  // south and west are negative
        [InlineData("V,,,,,", null, null, null)]                                // no fix: only the time is kept
        [InlineData("A,3530.0000,N,13945.0000,E,fast", 35.5, 139.75, null)]    // a speed that doesn't parse
        public void RmcSentence_GivesSignedDegreesAndSpeed(string fixFields, double? lat, double? lon, double? speed)
        {
            new TestMovie().WriteTo(At("20240105_103000_0001NC.MOV"));
            // Time 013000.00 with date 050124 means 2024-01-05 01:30 UTC. fixFields fills the
            // status, the latitude, its hemisphere, the longitude, its hemisphere and the speed.
            File.WriteAllText(At("20240105_103000_0001N.LOG"), $"$GPRMC,013000.00,{fixFields},0.0,050124,,,A*00\r\n");

            var location = Assert.Single(Assert.Single(Load()).Locations);

            // A V status leaves the position and speed null. A speed that fails to parse leaves
            // only the speed null.
            Assert.Equal((lat, lon, speed), (location.Lat, location.Lon, location.Speed));
            // The timestamp is that UTC time turned into local time, and it is kept even when
            // there is no fix.
            Assert.Equal(new DateTime(2024, 1, 5, 1, 30, 0, DateTimeKind.Utc).ToLocalTime(), location.TimeStamp);
        }

        [Theory]
        [InlineData(90000, 2700000, 1080, 30000)]
        [InlineData(0, 2700000, 720, 0)]  // a zero time scale gives no duration
        public void MovieHeader_GivesDurationInMillis_AndTheVideoTrakGivesTheHeight(int timeScale, int duration, int height, long millis)
        {
            // 2700000 / 90000 is 30 seconds, or 30000 ms. A zero time scale gives 0, so no
            // division is made.
            new TestMovie { TimeScale = timeScale, Duration = duration, Height = height }.WriteTo(At("20240105_103000_0001NC.MOV"));
            // MpegUtils reads the file directly, without FileLoader or the database.
            var mpeg = new MpegUtils(At("20240105_103000_0001NC.MOV"));

            Assert.Equal((millis, height), (mpeg.getDuration(), mpeg.GetFrameSize()));
        }
    }
}
