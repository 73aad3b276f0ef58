/*
 * Scans a folder tree for recorder movie and log files whose names fit a fixed pattern, reads each
 * movie's embedded metadata through MpegUtils, and merges the cabin, front and rear movies of one
 * recording into a single FileData. Load is the entry point: GetFilesRecursively collects the
 * names, LoadMovies builds the entries (calling LoadMovie per camera view, GetThumbnail for the
 * picture and GetLog for the matching .LOG GPS track), then AddDrivingGroupNo numbers runs of
 * back-to-back clips. Directory errors gather in the static errorMsg list, which Load resets on
 * each call, so concurrent Load calls would share it. Unreadable metadata and product mismatches
 * go to two separate message lists rather than stopping the scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAction360D.Models.DataBase;
using System.Windows;
using MpegSpherical;
using System.Text.RegularExpressions;
using System.IO;
using DAction360D.Properties;
using DAction360D.Common.Exceptions;
using DAction360D.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Dynamic;
using System.Globalization;

namespace DAction360D.Models.MediaInfo
{
    public class FileLoader
    {

        /// <summary>
        /// Local kind, so RecDate counts the recorded seconds from local midnight of the epoch day,
        /// with no UTC-to-local conversion.
        /// </summary>
        static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);


        /// <summary>
        /// Matches names shaped like dddddddd_dddddd_ddddNF.MOV: character index 20 is the folder
        /// letter (M, G, P or N) read in LoadMovies, and the optional next letter before the dot is
        /// the camera view. (?-i) keeps both letters uppercase-only, so lowercase names are
        /// rejected.
        /// </summary>
        static string FileRegexPattern = @"^\d{8}_\d{6}_\d{4}(?-i)(?:M|G|P|N)(?:F|R|C)?\.(?:MOV|LOG)$";
        static string MovExtension = ".MOV";
        static string LogExtension = ".LOG";
        static string LocationReversalStringLat = "S";
        static string LocationReversalStringLon = "W";

        /// <summary>
        /// Collects unreadable-directory messages during GetFilesRecursively; Load clears it first
        /// and then copies it into its own output list.
        /// </summary>
        static List<string> errorMsg = new List<string>();

        static double BasicPlaybackDuration = 30.0;      //条件1：ベースの連続再生時間を30秒と仮定
        static double AdjustmentPlaybackDuration = 1.0;   //条件2：ベースの連続再生時間に与える拡張用秒数を1と仮定

        /// <summary>
        /// Values parsed from one .LOG file; LoadMovies copies only RNO and Locations into
        /// FileData.
        /// </summary>
        private class LogData
        {
            public int RNO = 0;
            public DateTime? TimeStamp = null;
            public List<LocationData> Locations = new List<LocationData>();
        }

        /// <summary>
        /// Depth-first: subfolders are gathered before the current folder's own files, so the
        /// result is not sorted; Load sorts the movie list itself.
        /// </summary>
        public static List<string> GetFilesRecursively(string path)
        {
            List<string> allFiles = new List<string>();

            // Only names matching FileRegexPattern are kept; other files are ignored silently.
            var thisDirFiles = Array.FindAll<string>(
                Directory.GetFiles(path),
                file => Regex.IsMatch(Path.GetFileName(file), FileRegexPattern));

            var dirs = Directory.GetDirectories(path);
            foreach (var dir in dirs)
            {
                // A failing subfolder is recorded in errorMsg and skipped, so one bad folder
                // doesn't stop the scan. Errors on the top-level path itself are not caught here
                // and reach Load's catch.
                try
                {
                    var files = GetFilesRecursively(dir);
                    if (files != null)
                    {
                        allFiles.AddRange(files);
                    }
                }
                catch (Exception)
                {
                    errorMsg.Add(string.Format(Languages.ErrorMessageMetadataNotfound, dir));
                }
            }
            if (thisDirFiles != null)
            {
                allFiles.AddRange(thisDirFiles.ToList());
            }

            return allFiles;

        }

        /// <summary>
        /// Returns one FileData per recording. errorMessages lists folders and files whose metadata
        /// couldn't be read, playableErrorMessages lists movies from an unexpected product.
        /// Cancellation is rethrown as is; any other failure is wrapped in FileException.
        /// </summary>
        public static List<FileData> Load(string path, out List<string> errorMessages, out List<string> playableErrorMessages, CancellationToken? cToken = null)
        {
            List<FileData> files = new List<FileData>();
            errorMessages = new List<string>();
            playableErrorMessages = new List<string>();
            // Reset before the scan so messages from an earlier call aren't reported again.
            errorMsg = new List<string>();
            try
            {
                var allFiles = GetFilesRecursively(path);

                errorMessages.AddRange(errorMsg);

                // Sorted by full path so movies are taken in name order; the first movie of a
                // recording builds the entry and its siblings are then skipped at the top of
                // LoadMovies.
                var movPaths =
                    (from x in allFiles where
                         Path.GetFileName(x).EndsWith(MovExtension)
                     select x
                    ).OrderBy(x => x).ToList();

                var logs =
                    (from x in allFiles where
                         Path.GetFileName(x).EndsWith(LogExtension)
                     select x
                    ).ToList();

                if (cToken != null)
                    ((CancellationToken)cToken).ThrowIfCancellationRequested();

                List<string> newErrorMessages;
                List<string> newPlayableErrorMessages;
                files.AddRange(LoadMovies(movPaths, logs, out newErrorMessages, out newPlayableErrorMessages, cToken));

                errorMessages.AddRange(newErrorMessages);
                playableErrorMessages.AddRange(newPlayableErrorMessages);

            }
            catch (OperationCanceledException cx)
            {
                throw cx;

            }
            catch (Exception ex)
            {
                throw new FileException("Failed to read file.", ex);
            }
            // Runs after all entries exist, because group numbers depend on the time order of
            // every recording.
            AddDrivingGroupNo(files);
            return files;
        }

        /// <summary>
        /// For each movie path, either skips it (already part of an entry, unreadable, wrong
        /// product) or builds a new FileData that pulls in its cabin, front and rear siblings and
        /// the matching log.
        /// </summary>
        private static List<FileData> LoadMovies(List<string> paths, List<string> logs, out List<string> errorMessages, out List<string> playableErrorMessages, CancellationToken? cToken = null)
        {
            List<FileData> files = new List<FileData>();
            errorMessages = new List<string>();
            playableErrorMessages = new List<string>();

            foreach (string path in paths)
            {
                // A sibling that an earlier entry already took in through LoadMovie is not loaded
                // twice.
                if (files.Where(@file => (@file.FilePath == path || @file.FrontFilePath == path || @file.RearFilePath == path)).Count() > 0) { continue; }
                FileData fData = new FileData();

                MpegUtils mpegUtils = new MpegUtils(path);
                try
                {
                    // Any exception from here to the end of the folder switch drops this path with
                    // a metadata-not-found message.
                    MpegUtils.CMTGData cmtgData = mpegUtils.parseCmtg();

                    // -1 means the recording kind couldn't be parsed; the throw sends the file to
                    // the catch below.
                    if (cmtgData.recKind == -1)
                        throw new Exception("recKindのパースに失敗しました。");

                    // ApplicationType 0 accepts one product number and any other value accepts a
                    // different one; a mismatch is reported as not playable and skipped.
                    if (Settings.Default.ApplicationType == 0 && cmtgData.productNumber != "DC4000R")
                    {
                        playableErrorMessages.Add(string.Format(Languages.ErrorMessageReadFailed, path));
                        continue;
                    }
                    else if (Settings.Default.ApplicationType != 0 && cmtgData.productNumber != "TZ-DR300")
                    {
                        playableErrorMessages.Add(string.Format(Languages.ErrorMessageReadFailed, path));
                        continue;
                    }

                    // A front movie that has a cabin sibling only updates the front resolution of
                    // an entry already holding it, instead of creating a new one.
                    if (cmtgData.movieType == (int)MovieType.Front)
                    {
                        if (File.Exists(GetMovieTypePath(path, MovieType.Cabin)))
                        {
                            var fileList = files.Where(@file => @file.FrontFilePath == path);
                            if (fileList.Count() > 0)
                            {
                                foreach (var file in fileList)
                                {
                                    file.FrontResolution = mpegUtils.GetFrameSize();
                                }
                                continue;
                            }
                        }
                    }
                    else if (cmtgData.movieType == (int)MovieType.Rear)
                    {
                        // A rear movie with a cabin or front sibling is handled the same way,
                        // updating only the rear resolution.
                        if (File.Exists(GetMovieTypePath(path, MovieType.Cabin)) || File.Exists(GetMovieTypePath(path, MovieType.Front)))
                        {
                            var fileList = files.Where(@file => @file.RearFilePath == path);
                            if (fileList.Count() > 0)
                            {
                                foreach (var file in fileList)
                                {
                                    file.RearResolution = mpegUtils.GetFrameSize();
                                }
                                continue;
                            }
                        }
                    }

                    fData.FileType = (int)FileType.MOVIE;
                    fData.MovieType = (int)cmtgData.movieType;
                    // startTime 0 means no time is stored; RecDate stays null and falls back to
                    // the file's write time further down.
                    if (cmtgData.startTime != 0)
                    {
                        // startTime is in seconds; for example 90 becomes 90000 ms, giving
                        // 00:01:30 on the epoch day.
                        long milliUnixTime = cmtgData.startTime * 1000;
                        fData.RecDate = unixEpoch + TimeSpan.FromMilliseconds(milliUnixTime);
                    }

                    fData.RecType = (int)cmtgData.recKind;
                    fData.CameraMode = (int)cmtgData.cameraMode;

                    var fileName = Path.GetFileName(path);
                    // Index 20 is the folder letter. G and M also override the embedded recording
                    // kind with CRASH and MANUAL.
                    switch (fileName.Substring(20, 1))
                    {
                        case "N":
                            fData.FolderType = (int)FolderType.NORMAL;
                            break;
                        case "G":
                            fData.FolderType = (int)FolderType.EVENT;
                            fData.RecType = (int)RecType.CRASH;
                            break;
                        case "M":
                            fData.FolderType = (int)FolderType.EVENT;
                            fData.RecType = (int)RecType.MANUAL ;
                            break;
                        case "P":
                            // A "P" file counts as protected only when the embedded recording kind
                            // is CRASH or PARKING. Otherwise its folder type is NONE.
                            if(fData.RecType == (int)RecType.CRASH || fData.RecType == (int)RecType.PARKING)
                            {
                                fData.FolderType = (int)FolderType.PARKING;
                            }
                            else
                            {
                                fData.FolderType = (int)FolderType.NONE;
                            }
                            break;
                        default:
                            fData.FolderType = (int)FolderType.NONE;
                            break;
                    }

                }
                catch (Exception ex)
                {
                    errorMessages.Add(string.Format(Languages.ErrorMessageMetadataNotfound, path));
                    continue;
                }
                // Cleared before LoadMovie fills them, so only views whose files are actually
                // found get a name and path.
                fData.FileName = "";                
                fData.FilePath = "";
                fData.FrontFileName = null;
                fData.FrontFilePath = null;
                fData.RearFileName = null;
                fData.RearFilePath = null;
                fData.Thumb = null;

                string cabinPath = null;
                string frontPath = null;
                string rearPath = null;

                switch (fData.MovieType)
                {
                    case (int)MovieType.Cabin:
                        fData.FileName = Path.GetFileName(path);
                        fData.FilePath = path;
                        break;
                    case (int)MovieType.Front:
                        fData.FrontFileName = Path.GetFileName(path);
                        fData.FrontFilePath = path;
                        break;
                    case (int)MovieType.Rear:
                        fData.RearFileName = Path.GetFileName(path);
                        fData.RearFilePath = path;
                        break;
                }
                // Starting duration; each LoadMovie call below can only lower it, so the entry
                // keeps the shortest duration among its views.
                fData.PlaybackDurationMillis = mpegUtils.getDuration();

                // Each lookup returns null when that view's file is missing or its on-disk name
                // doesn't match the pattern; the current path is found again here too.
                cabinPath = GetMovieFileName(path, MovieType.Cabin);
                frontPath = GetMovieFileName(path, MovieType.Front);
                rearPath = GetMovieFileName(path, MovieType.Rear);

                // Order matters: the thumbnail comes from the first view that yields one, so front
                // is tried first, then cabin, then rear.
                if (frontPath != null)
                    LoadMovie(frontPath, fData);

                if (cabinPath != null)
                    LoadMovie(cabinPath, fData);

                if (rearPath != null)
                    LoadMovie(rearPath, fData);

                // Drops the character before the last dot and swaps the extension, so
                // ..._0001NF.MOV becomes ..._0001N.LOG and all views of a recording share one log.
                var logPath = Path.ChangeExtension(path.Remove(path.LastIndexOf(".") - 1, 1), LogExtension);
                if (logs.Contains(logPath))
                {
                    // A log that fails to parse leaves RNONumber and Locations unset without any
                    // error message.
                    try
                    {
                        var logData = GetLog(logPath);
                        fData.RNONumber = logData.RNO;
                        fData.Locations = logData.Locations;
                    }
                    catch (Exception ex)
                    {
                    }                    
                }

                // Write time of the file is used when the metadata carried no start time, so every
                // entry has a RecDate for sorting and grouping.
                if (fData.RecDate == null)
                {
                    FileInfo fileInfo = new FileInfo(path);
                    fData.RecDate = fileInfo.LastWriteTime;
                }

                files.Add(fData);
                // Cancellation is checked after each entry is added, so an interrupted run
                // discards the partial list via the exception.
                if (cToken != null)
                    ((CancellationToken)cToken).ThrowIfCancellationRequested();
            }
            return files;
        }

        /// <summary>
        /// Merges one view's resolution, name, path, thumbnail and duration into fData. Precedence
        /// for MovieType is cabin, then front, then rear: a later view never replaces a
        /// higher-ranked one.
        /// </summary>
        private static void LoadMovie(string path, FileData fData)
        {
            MpegUtils mpegUtils = new MpegUtils(path);
            // This parse runs outside the try, so an exception from it reaches the caller instead
            // of being ignored here.
            MpegUtils.CMTGData cmtgData = mpegUtils.parseCmtg();

            // Same rejection rules as LoadMovies, except that ApplicationType values other than 0
            // and 1 accept any product here; a rejected view is left out of the entry silently.
            if (cmtgData.recKind == -1 || (Settings.Default.ApplicationType == 0 && cmtgData.productNumber != "DC4000R") || (Settings.Default.ApplicationType == 1 && cmtgData.productNumber != "TZ-DR300")) return;
            
            try
            {
                switch ((int)cmtgData.movieType)
                {
                    case (int)MovieType.Cabin:
                        fData.Resolution = mpegUtils.GetFrameSize();    //解像度
                        // GetThumbnail returns the same fData object it was given, so the
                        // reassignment keeps the same instance.
                        if (fData.Thumb == null)
                            fData = GetThumbnail(path, fData, MovieType.Cabin);

                        fData.FileName = Path.GetFileName(path);
                        fData.FilePath = path;
                        fData.MovieType = (int)cmtgData.movieType;
                        // Keeps the shorter of the stored and this view's duration.
                        if (mpegUtils.getDuration() < fData.PlaybackDurationMillis && fData.PlaybackDurationMillis != null)
                            fData.PlaybackDurationMillis = mpegUtils.getDuration();
                        break;
                    case (int)MovieType.Front:  //前方
                        fData.FrontResolution = mpegUtils.GetFrameSize();    //解像度
                        if (fData.Thumb == null)
                            fData = GetThumbnail(path, fData, MovieType.Front);

                        fData.FrontFileName = Path.GetFileName(path);
                        fData.FrontFilePath = path;
                        if (fData.MovieType != (int)MovieType.Cabin)
                            fData.MovieType = (int)cmtgData.movieType;
                        if (mpegUtils.getDuration() < fData.PlaybackDurationMillis && fData.PlaybackDurationMillis != null)
                            fData.PlaybackDurationMillis = mpegUtils.getDuration();
                        break;
                    case (int)MovieType.Rear:        //後方
                        fData.RearResolution = mpegUtils.GetFrameSize();    //解像度
                        if (fData.Thumb == null)
                            fData = GetThumbnail(path, fData, MovieType.Rear);

                        fData.RearFileName = Path.GetFileName(path);
                        fData.RearFilePath = path;
                        if (fData.MovieType != (int)MovieType.Cabin && fData.MovieType != (int)MovieType.Front)
                            fData.MovieType = (int)cmtgData.movieType;
                        if (mpegUtils.getDuration() < fData.PlaybackDurationMillis && fData.PlaybackDurationMillis != null)
                            fData.PlaybackDurationMillis = mpegUtils.getDuration();
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the sibling path for the given view by replacing the character before the first
        /// dot of the file name with c, f or r and appending .MOV; separators come back as '/', and
        /// percent escapes are decoded. Does not check that the file exists.
        /// </summary>
        public static string GetMovieTypePath(string filePath, MovieType movieType)
        {
            char[] sep = { '/', '\\' };

            if (filePath == null || filePath.Length <= 0) return null;

            string[] strs = filePath.Split(sep);
            int lastIndex = strs.Length - 1;

            if (movieType == MovieType.Cabin)
                strs[lastIndex] = strs[lastIndex].Substring(0, strs[lastIndex].IndexOf(".") - 1) + "c" + MovExtension;
            else if (movieType == MovieType.Front)
                strs[lastIndex] = strs[lastIndex].Substring(0, strs[lastIndex].IndexOf(".") - 1) + "f" + MovExtension;
            else if (movieType == MovieType.Rear)
                strs[lastIndex] = strs[lastIndex].Substring(0, strs[lastIndex].IndexOf(".") - 1) + "r" + MovExtension;
            else
                return null;

            return Uri.UnescapeDataString(string.Join("/", strs));
        }

        /// <summary>
        /// Reads the character just before the four-character extension: ...NF.MOV gives Front,
        /// ...NR.MOV gives Rear, and anything else, including no suffix at all, counts as Cabin.
        /// </summary>
        public static MovieType? GetMovieType(string filePath)
        {
            char[] sep = { '/', '\\' };

            if (filePath == null || filePath.Length <= 0) return null;

            string[] strs = filePath.Split(sep);
            int lastIndex = strs.Length - 1;
            if (strs[lastIndex].Substring(strs[lastIndex].Length - 5, 1) == "f" || strs[lastIndex].Substring(strs[lastIndex].Length - 5, 1) == "F")
                return MovieType.Front;
            else if (strs[lastIndex].Substring(strs[lastIndex].Length - 5, 1) == "r" || strs[lastIndex].Substring(strs[lastIndex].Length - 5, 1) == "R")
                return MovieType.Rear;
            else
                return MovieType.Cabin;
        }

        /// <summary>
        /// Like GetMovieTypePath but with lowercase letters, then returns the name as stored on
        /// disk, and only if that stored name still matches FileRegexPattern; otherwise null.
        /// Unknown view values fall back to the cabin letter.
        /// </summary>
        public static string GetMovieFileName(string filePath, MovieType movieType)
        {

            char[] sep = { '/', '\\' };

            string chr = null;
            switch (movieType)
            {
                case MovieType.Cabin:
                    chr = "c";
                    break;
                case MovieType.Front:
                    chr = "f";
                    break;
                case MovieType.Rear:
                    chr = "r";
                    break;
                default:
                    chr = "c";
                    break;
            }

            // The view letter is chosen before this check, so null or empty input still returns
            // null.
            if (filePath == null || filePath.Length <= 0) return null;

            string[] strs = filePath.Split(sep);
            int lastIndex = strs.Length - 1;

            // The name must contain a dot; IndexOf(".") - 1 picks the suffix letter, so
            // ..._0001N.MOV with no suffix would have its N replaced instead.
            strs[lastIndex] = strs[lastIndex].Substring(0, strs[lastIndex].IndexOf(".") - 1) + chr + MovExtension;
            string path = string.Join("/", strs);

            if (File.Exists(Uri.UnescapeDataString(path)))
            {
                // GetFiles returns the real letter case of the name; Single expects exactly one
                // match.
                var actualPath = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path)).Single();
                if (Regex.IsMatch(Path.GetFileName(actualPath), FileRegexPattern))
                {
                    return actualPath;
                }
            }

            return null;

        }

        /// <summary>
        /// Sorts a local copy by RecDate but writes the numbers onto the shared FileData objects,
        /// so the caller's list keeps its order. A clip starting 29 to 31 seconds after the
        /// previous one joins its group, otherwise a new group starts. Example: starts at 0 s, 30
        /// s, 61 s, 100 s give groups 1, 1, 1, 2.
        /// </summary>
        public static void AddDrivingGroupNo(List<FileData> files)
        {
            files = files.OrderBy(x => x.RecDate).ToList();

            // Starts at DateTime's default value, so the first clip almost always opens group 1
            // through the else branch.
            DateTime prevTime = new DateTime();
            int groupNo = 0;
            foreach (FileData file in files)
            {
                DateTime sepaTime = prevTime.AddSeconds(BasicPlaybackDuration - AdjustmentPlaybackDuration);
                DateTime sepaTime2 = prevTime.AddSeconds(BasicPlaybackDuration + AdjustmentPlaybackDuration);
                if (sepaTime <= file.RecDate && file.RecDate <= sepaTime2)
                {
                    // Covers the case where the first clip falls inside the window while no group
                    // exists yet, so numbering still begins at 1.
                    file.DrivingGroupNo = (groupNo != 0 ? groupNo : ++groupNo);
                }
                else
                {
                    file.DrivingGroupNo = ++groupNo;
                }
                prevTime = (DateTime)file.RecDate;
            }
        }

        /// <summary>
        /// Parses the movie again just for its embedded thumbnail, crops it to a square of
        /// Settings.Default.ThumbnailSize, and stores it in fData.Thumb. Any failure leaves Thumb
        /// unchanged, which lets LoadMovie try the next view.
        /// </summary>
        public static FileData GetThumbnail(string path, FileData fData, MovieType movieType)
        {
            MpegUtils mpegUtils = new MpegUtils(path);
            try
            {
                MpegUtils.CMTGData cmtgData = mpegUtils.parseCmtg();
                var img = ResizeImageThumbnail(cmtgData.thumbnail, Settings.Default.ThumbnailSize, movieType, (CameraMode)cmtgData.cameraMode);
                if (img != null)
                {
                    fData.Thumb = img;
                    img.Dispose();
                    img = null;
                }
                if (cmtgData.thumbnail != null)
                {
                    cmtgData.thumbnail.Dispose();
                    cmtgData.thumbnail = null;
                }
            }
            catch (Exception ex)
            {
                
            }
            return fData;
        }
        
        /// <summary>
        /// Scales so the longer of half the width (full width when square) and the height becomes
        /// toSize, then cuts a toSize square. Example: 1280x720 with toSize 120 gives max(640, 720)
        /// = 720, ratio 1/6, 213x120; front and rear crop from x = (213 - 120) / 2 = 46, cabin from
        /// the left edge.
        /// </summary>
        private static Bitmap ResizeImageThumbnail(Bitmap source, int toSize, MovieType movieType, CameraMode cameraMode)
        {
            if (source == null)
                return null;

            System.Drawing.Size imgSize = source.Size;
            int shortSideLength = Math.Max((imgSize.Width == imgSize.Height) ? imgSize.Width : imgSize.Width / 2, imgSize.Height);
            double ratio = (double)toSize / (double)shortSideLength;

            Bitmap resizedImage = new Bitmap((int)(imgSize.Width * ratio), (int)(imgSize.Height * ratio));
            Graphics g = Graphics.FromImage(resizedImage);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(source, 0, 0, resizedImage.Width, resizedImage.Height);
            g.Dispose();

            Rectangle rect = new Rectangle(0, 0, toSize, toSize);
            if (movieType == MovieType.Front || movieType == MovieType.Rear)
            {
                rect.X = (resizedImage.Width - rect.Width) / 2;
            }else
            {
                rect.X = 0;
            }


            // The square must fit inside the resized image; Clone throws otherwise, and the catch
            // in GetThumbnail absorbs it.
            var cloneBitmap = resizedImage.Clone(rect, resizedImage.PixelFormat);
            resizedImage.Dispose();
            resizedImage = null;


            return cloneBitmap;
        }

        /// <summary>
        /// Reads the four bytes at offset 12 of the box data as a big-endian integer; the reversal
        /// assumes BitConverter works little-endian.
        /// </summary>
        private static int GetRecType(MpegUtils.MpegBox box)
        {
            byte[] len = new byte[4];
            Array.Copy(box.data, 12, len, 0, 4);
            return BitConverter.ToInt32(len.Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Reads a Shift_JIS text log holding KEY=VALUE lines and NMEA sentences starting with '$'.
        /// Only RMC sentences with exactly 13 comma-separated fields become LocationData entries,
        /// in file order.
        /// </summary>
        private static LogData GetLog(string path)
        {
            LogData logData = new LogData();
            using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding("Shift_JIS")))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (line.IndexOf("=") >= 0)
                        {
                            string[] keyVal = line.Split('=');
                            // A value that itself contains '=' splits into more than two parts,
                            // and that line is ignored.
                            if (keyVal.Count() == 2)
                            {
                                string key = keyVal[0];
                                string val = keyVal[1];
                                if (key.Equals("RNO") && !string.IsNullOrEmpty(val))
                                {
                                    // int.Parse throws on a non-numeric RNO, which fails the whole
                                    // log; LoadMovies swallows that.
                                    logData.RNO = int.Parse(val);
                                }
                                if (key.Equals("UTC") && !string.IsNullOrEmpty(val))
                                {
                                    DateTime dt;
                                    // The UTC line is read in invariant format as a UTC time and
                                    // stored converted to local time; an unparsable value leaves
                                    // TimeStamp null.
                                    if (DateTime.TryParseExact(val, "yyyy.MM.dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt))
                                    {
                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                        logData.TimeStamp = dt.ToLocalTime();
                                    }
                                }
                            }
                        }
                        else if (line.StartsWith("$"))
                        {
                            string[] nmea = line.Split(',');
                            if (nmea.Count() == 13 && nmea[0].EndsWith("RMC"))
                            {
                                LocationData location = new LocationData();

                                // In RMC, field 2 is the status and "A" means a valid fix; other
                                // values keep only the timestamp.
                                bool isLocFix = nmea[2].Equals("A");


                                string dateStr = nmea[9];
                                string timeStr = nmea[1];
                                location.TimeStamp = GetTimeStampFromRMCFormattedString(dateStr, timeStr);

                                // Field 3 is latitude ddmm.mmmm with N/S in 4, field 5 longitude
                                // dddmm.mmmm with E/W in 5, and field 7 the speed over ground,
                                // which NMEA gives in knots and is stored unconverted.
                                if (isLocFix){

                                    string latStr = nmea[3];
                                    string latNsStr = nmea[4];

                                    location.Lat = GetLocationDegreeFromRMCFormattedString(latStr, LocationReversalStringLat.Equals(latNsStr));

                                    string lonStr = nmea[5];
                                    string lonEwStr = nmea[6];

                                    location.Lon = GetLocationDegreeFromRMCFormattedString(lonStr, LocationReversalStringLon.Equals(lonEwStr));

                                    double speed;
                                    if (double.TryParse(nmea[7], out speed))
                                    {
                                        location.Speed = speed;
                                    }
                                    else
                                    {

                                        location.Speed = null;
                                    }
                                }

                                // Sentences without a fix are still added, with null position and
                                // speed, so Locations keeps one entry per RMC line.
                                logData.Locations.Add(location);
                            }

                        }
                    }
                }
                return logData;
            }
        }

        /// <summary>
        /// Turns NMEA degrees-and-minutes into decimal degrees. Example: 4807.038 gives
        /// floor(48.07038) = 48, plus 7.038 / 60 = 0.1173, so 48.1173; S or W makes it negative.
        /// Text that doesn't parse gives null.
        /// </summary>
        private static double? GetLocationDegreeFromRMCFormattedString(string str, bool reversal)
        {
            double outDegree;
            if (double.TryParse(str, out outDegree))
            {
                double degree = 0;
                degree = Math.Floor(outDegree / 100);
                degree += (outDegree - degree * 100) / 60;
                return reversal ? -degree : degree;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Combines RMC date ddmmyy and time hhmmss(.ss), both in UTC, into a local DateTime;
        /// two-digit years map to 2000 onward. Either part failing to parse gives null.
        /// </summary>
        private static DateTime? GetTimeStampFromRMCFormattedString(string dateStr, string timeStr)
        {
            DateTime timestamp;

            Double outDate = 0;
            if (Double.TryParse(dateStr, out outDate))
            {
                // The first two digits give the day, the next two the month and the last two the
                // year; an impossible day or month makes the DateTime constructor throw.
                int day = (int)Math.Floor(outDate / 10000);
                int month = (int)Math.Floor((outDate - day * 10000) / 100);
                int year = (int)(outDate - day * 10000 - month * 100) + 2000;
                timestamp = new DateTime(year, month, day);
            }
            else
            {
                return null;
            }

            Double outTime = 0;
            if (Double.TryParse(timeStr, out outTime))
            {
                // Example: 123519.50 gives hour 12, minute 35 and 19.5 seconds, so fractional
                // seconds are kept.
                int hour = (int)Math.Floor(outTime / 10000);
                int minute = (int)Math.Floor((outTime - hour * 10000) / 100);
                double second = (outTime - hour * 10000 - minute * 100);
                timestamp = timestamp.AddHours(hour);
                timestamp = timestamp.AddMinutes(minute);
                timestamp = timestamp.AddSeconds(second);
            }
            else
            {
                return null;
            }

            // The parts were built as a UTC wall-clock time, so the kind is set to UTC before
            // converting, matching how GetLog handles the UTC key.
            timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            timestamp = timestamp.ToLocalTime();

            return timestamp;
        }
    }
}
