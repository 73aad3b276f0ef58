/*
 * Keeps a local SQLite file of file records and their GPS-style location records. InitDatabase
 * deletes the file and recreates both tables, so it must run before any insert or search. Writes
 * go through ExecuteCommand, which opens a connection and transaction per call, hands one command
 * to a callback, and commits only when the callback returns true. Reads go through
 * ExecuteWithDataContext, which enables foreign keys and runs LINQ to SQL queries mapped by
 * FileData and LocationData. Every exception except cancellation is wrapped in DBException.
 */
using DAction360D.Common;
using DAction360D.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace DAction360D.Models.DataBase
{
    /// <summary>
    /// DBアクセスマネージャ
    /// </summary>
    class DBManager
    {
        /// <summary>
        /// DBファイルパス
        /// </summary>
        static string DBFilePath = Path.Combine(CommonUtil.GetAppDirectoryPath(), "FileProperties.db");

        /// <summary>
        /// SQLiteの接続文字列ビルダー
        /// </summary>
        static SQLiteConnectionStringBuilder ConnectionString = new SQLiteConnectionStringBuilder() { DataSource = DBFilePath, ForeignKeys = true };

        /// <summary>
        /// 外部キー制約を有効化するコマンド
        /// </summary>
        static string EnableForeignKeyCommand = "PRAGMA foreign_keys = true";

        /// <summary>
        /// DBを初期化します
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public static bool InitDatabase()
        {
            // The returned value is true whenever no exception escapes, because the helpers called
            // below report failure by throwing DBException rather than by return value.
            var isSuccess = true;

            // 現在のファイル一覧は最新のものではないので削除
            DeleteDBFile();

            // テーブルの作成
            CreateTableFiles();
            // Its file_id column references files._id with ON DELETE CASCADE, so deleting a file
            // row also removes that file's locations on connections where foreign keys are on.
            CreateTableLocations();

            // Callers get true here or see a DBException from one of the steps above.
            return isSuccess;
        }

        /// <summary>
        /// SQLを実行します
        /// </summary>
        /// <param name="func">SQLiteCommandを利用したコマンド実行処理</param>
        /// <returns>true:成功、false:失敗</returns>
        static bool ExecuteCommand(Func<SQLiteCommand, bool> func)
        {
            // Holds the callback's verdict, and becomes the return value once the connection is
            // closed.
            var isSuccess = false;

            try
            {
                // A new connection is opened for every call. The builder sets ForeignKeys, so
                // constraints such as the cascade on locations are enforced for the statements run
                // here.
                using (var connection = new SQLiteConnection(ConnectionString.ToString()))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        using (var command = connection.CreateCommand())
                        {
                            // The callback uses this one command for all its statements. A single
                            // false from any of them rolls back everything the callback did, so a
                            // batch is all-or-nothing.
                            isSuccess = func(command);
                            if (isSuccess)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                            }
                        }
                    }

                    connection.Close();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unwrapped so callers can tell it from a failure.
                // Leaving the using block disposes the uncommitted transaction, which rolls back
                // the rows written so far.
                throw;
            }
            catch (Exception ex)
            {
                // システムエラーは上位層でメッセージボックスを表示してアプリケーションを終了させる
                throw new DBException("Failed to execute DB command.", ex);
            }

            // Reached only without an exception. False here means the callback reported failure
            // and nothing it wrote was kept.
            return isSuccess;
        }

        /// <summary>
        /// DataContextを実行します
        /// </summary>
        /// <param name="action">DataContextを利用したデータアクセス処理</param>
        /// <returns>true:成功、false:失敗</returns>
        static bool ExecuteWithDataContext(Action<DataContext> action)
        {
            // Unlike ExecuteCommand there is no transaction, so this path is meant for reads only.
            try
            {
                using (var connection = new SQLiteConnection(ConnectionString.ToString()))
                {
                    connection.Open();

                    // 外部キー制約は接続毎に有効化する
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = EnableForeignKeyCommand;
                        command.ExecuteNonQuery();
                    }

                    // DataContextでデータアクセスを実行
                    using (var context = new DataContext(connection))
                    {
                        // The connection is closed right after this call. The action must
                        // therefore materialize its query inside the callback (for example with
                        // ToList); a deferred query used later would run against a closed
                        // connection.
                        action(context);
                    }

                    connection.Close();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // システムエラーは上位層でメッセージボックスを表示してアプリケーションを終了させる
                throw new DBException("Failed to operate DB context.", ex);
            }

            // Always true when it returns; every failure leaves as an exception instead.
            return true;
        }

        /// <summary>
        /// DBファイルを削除します
        /// </summary>
        static void DeleteDBFile()
        {
            try
            {
                // 使用中のためDBファイルが削除できない問題を回避
                SQLiteConnection.ClearAllPools();
                // ClearAllPools closes pooled connections. Collecting and waiting for finalizers
                // releases handles held by SQLite objects that were not disposed, so that
                // File.Delete does not find the file locked.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // DBファイルを削除
                if (File.Exists(DBFilePath))
                {
                    // A missing file is not an error. The next connection Open creates a new empty
                    // file, which the CREATE TABLE commands then fill.
                    File.Delete(DBFilePath);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // システムエラーは上位層でメッセージボックスを表示してアプリケーションを終了させる
                throw new DBException("Failed to delete DB file.", ex);
            }
        }
        #region Files

        /// <summary>
        /// filesテーブルのテーブル名
        /// </summary>
        static string FilesTable = "files";

        /// <summary>
        /// filesテーブルの共通カラム名_id
        /// </summary>
        static string CommonId = "_id";

        /// <summary>
        /// filesテーブルのカラム名file_type
        /// </summary>
        static string FilesColumnFileType = "file_type";

        /// <summary>
        /// filesテーブルのカラム名movie_type
        /// </summary>
        static string FilesColumnMovieType = "movie_type";

        /// <summary>
        /// filesテーブルのカラム名rec_type
        /// </summary>
        static string FilesColumnRecType = "rec_type";

        /// <summary>
        /// filesテーブルのカラム名folder_type
        /// </summary>
        static string FilesColumnFolderType = "folder_type";

        /// <summary>
        /// filesテーブルのカラム名camera_mode
        /// </summary>
        static string FilesColumnCameraMode = "camera_mode";

        /// <summary>
        /// filesテーブルのカラム名file_name
        /// </summary>
        static string FilesColumnFileName = "file_name";

        /// <summary>
        /// filesテーブルのカラム名file_path
        /// </summary>
        static string FilesColumnFilePath = "file_path";

        /// <summary>
        /// filesテーブルのカラム名front_file_name
        /// </summary>
        static string FilesColumnFrontFileName = "front_file_name";

        /// <summary>
        /// filesテーブルのカラム名front_file_path
        /// </summary>
        static string FilesColumnFrontFilePath = "front_file_path";

        /// <summary>
        /// filesテーブルのカラム名rear_file_name
        /// </summary>
        static string FilesColumnRearFileName = "rear_file_name";

        /// <summary>
        /// filesテーブルのカラム名rear_file_path
        /// </summary>
        static string FilesColumnRearFilePath = "rear_file_path";

        /// <summary>
        /// filesテーブルのカラム名title
        /// </summary>
        static string FilesColumnTitle = "title";

        /// <summary>
        /// filesテーブルのカラム名rec_date
        /// </summary>
        static string FilesColumnRecDate = "rec_date";

        /// <summary>
        /// filesテーブルのカラム名playback_duration
        /// </summary>
        static string FilesColumnPlaybackDuration = "playback_duration";

        /// <summary>
        /// filesテーブルのカラム名thumb
        /// </summary>
        static string FilesColumnThumb = "thumb";

        /// <summary>
        /// filesテーブルのカラム名rno_num
        /// </summary>
        static string FilesColumnRno = "rno_num";

        /// <summary>
        /// filesテーブルのカラム名resolution
        /// </summary>
        static string FilesColumnResolution = "resolution";

        /// <summary>
        /// filesテーブルのカラム名front_resolution
        /// </summary>
        static string FilesColumnFrontResolution = "front_resolution";

        /// <summary>
        /// filesテーブルのカラム名rear_resolution
        /// </summary>
        static string FilesColumnRearResolution = "rear_resolution";

        /// <summary>
        /// filesテーブルのカラム名driving_group_no
        /// </summary>
        static string FilesColumnDrivingGroupNo = "driving_group_no";

        /// <summary>
        /// filesテーブルを作成するコマンド
        /// </summary>
        static string CreateTableFilesCommand = "CREATE TABLE IF NOT EXISTS " + FilesTable + "(" +
            CommonId + " integer primary key autoincrement, " +
            FilesColumnFileType + " integer not null, " +
            FilesColumnMovieType + " integer not null, " +
            FilesColumnRecType + " integer not null, " +
            FilesColumnFolderType + " integer not null, " +
            FilesColumnCameraMode + " integer not null, " +
            FilesColumnFileName + " nvarchar not null, " +
            FilesColumnFilePath + " nvarchar not null, " +
            FilesColumnFrontFileName + " nvarchar null, " +
            FilesColumnFrontFilePath + " nvarchar null, " +
            FilesColumnRearFileName + " nvarchar null, " +
            FilesColumnRearFilePath + " nvarchar null, " +
            FilesColumnTitle + " nvarchar, " +
            FilesColumnRecDate + " numeric, " +
            FilesColumnPlaybackDuration + " real, " +
            FilesColumnThumb + " blob, " +
            FilesColumnRno + " integer not null, " +
            FilesColumnResolution + " integer not null, " +
            FilesColumnFrontResolution + " integer not null, " +
            FilesColumnRearResolution + " integer not null, " +
            FilesColumnDrivingGroupNo + " integer not null)";

        /// <summary>
        /// filesテーブルに登録するコマンド
        /// </summary>
        static string InsertFilesCommand = "INSERT INTO " + FilesTable + "(" +
            FilesColumnFileType + "," +
            FilesColumnMovieType + "," +
            FilesColumnRecType + "," +
            FilesColumnFolderType + "," +
            FilesColumnCameraMode + "," +
            FilesColumnFileName + "," +
            FilesColumnFilePath + "," +
            FilesColumnFrontFileName + "," +
            FilesColumnFrontFilePath + "," +
            FilesColumnRearFileName + "," +
            FilesColumnRearFilePath + "," +
            FilesColumnTitle + "," +
            FilesColumnRecDate + "," +
            FilesColumnPlaybackDuration + "," +
            FilesColumnThumb + "," +
            FilesColumnRno + "," +
            FilesColumnResolution + "," +
            FilesColumnFrontResolution + "," +
            FilesColumnRearResolution + "," +
            FilesColumnDrivingGroupNo + ") " +
            "VALUES (@" + FilesColumnFileType + "," +
            "@" + FilesColumnMovieType + "," +
            "@" + FilesColumnRecType + "," +
            "@" + FilesColumnFolderType + "," +
            "@" + FilesColumnCameraMode + "," +
            "@" + FilesColumnFileName + "," +
            "@" + FilesColumnFilePath + "," +
            "@" + FilesColumnFrontFileName + "," +
            "@" + FilesColumnFrontFilePath + "," +
            "@" + FilesColumnRearFileName + "," +
            "@" + FilesColumnRearFilePath + "," +
            "@" + FilesColumnTitle + "," +
            "@" + FilesColumnRecDate + "," +
            "@" + FilesColumnPlaybackDuration + "," +
            "@" + FilesColumnThumb + "," +
            "@" + FilesColumnRno + "," +
            "@" + FilesColumnResolution + "," +
            "@" + FilesColumnFrontResolution + "," +
            "@" + FilesColumnRearResolution + "," +
            "@" + FilesColumnDrivingGroupNo + ")";

        /// <summary>
        /// filesテーブルから削除するコマンド
        /// </summary>
        static string DeleteFilesCommand = "DELETE FROM " + FilesTable + " WHERE " + CommonId + " = @" + CommonId;

        /// <summary>
        /// 直近に追加されたIDを取得するコマンド
        /// </summary>
        static string LastInsertedFileCommand = "SELECT " + CommonId + " FROM " + FilesTable + " WHERE ROWID = LAST_INSERT_ROWID()";

        /// <summary>
        /// filesテーブルを作成します
        /// </summary>
        static void CreateTableFiles()
        {
            // IF NOT EXISTS makes the statement harmless when the table already exists. The
            // boolean result is not used because failures arrive as DBException.
            ExecuteCommand((command) =>
            {
                command.CommandText = CreateTableFilesCommand;
                command.ExecuteNonQuery();

                return true;
            });
        }

        /// <summary>
        /// filesテーブルにデータを登録します
        /// </summary>
        /// <param name="list">登録するデータのリスト</param>
        /// <param name="cToken">中断を確認するCancelationToken</param>
        /// <returns>true:成功、false:失敗</returns>
        public static bool InsertFiles(List<FileData> list, CancellationToken? cToken = null)
        {
            // A null or empty list returns false without opening a connection, so callers cannot
            // tell "nothing to insert" from a rolled-back batch by the result alone.
            if (list == null || list.Count <= 0)
            {
                return false;
            }

            return ExecuteCommand((command) =>
            {
                var isSuccess = true;
                // Files are inserted in list order in one transaction. Because of the &=, later
                // rows are still attempted after a failure, but any false makes the whole batch
                // roll back.
                foreach (var data in list)
                {
                    // ファイル情報を登録
                    isSuccess &= InsertFile(command, data);

                    // 位置情報を登録
                    if (data.Locations != null && data.Locations.Count > 0)
                    {
                        // data.Id was just set by InsertFile from the read-back of the new row.
                        // Copying it into each location's FileId makes the foreign key point at
                        // the row inserted in this same transaction.
                        foreach (var location in data.Locations)
                        {
                            location.FileId = data.Id;
                            isSuccess &= InsertLocation(command, location);
                        }
                    }

                    // Checked once per file, after its locations. A cancellation propagates
                    // through ExecuteCommand and rolls back every file inserted so far, so the
                    // table never keeps half a batch.
                    cToken?.ThrowIfCancellationRequested();
                }

                // True only if every file and every location insert affected a row and returned
                // its id.
                return isSuccess;
            });
        }

        /// <summary>
        /// filesテーブルにデータを登録します
        /// </summary>
        /// <param name="command">SQLiteCommand</param>
        /// <param name="data">FileData</param>
        /// <returns>true:成功、false:失敗</returns>
        static bool InsertFile(SQLiteCommand command, FileData data)
        {
            // Turns true only when the insert affected a row; it is then kept only if the new id
            // can be read back.
            var isSuccess = false;

            // Both the statement text and the parameter set are replaced on each call, because
            // InsertLocation changes the same shared command between files.
            command.CommandText = InsertFilesCommand;
            // The command is shared by the whole batch, so the previous row's parameters go first.
            command.Parameters.Clear();
            command.Parameters.Add(FilesColumnFileType, DbType.Int32);
            command.Parameters.Add(FilesColumnMovieType, DbType.Int32);
            command.Parameters.Add(FilesColumnRecType, DbType.Int32);
            command.Parameters.Add(FilesColumnFolderType, DbType.Int32);
            command.Parameters.Add(FilesColumnCameraMode, DbType.Int32);
            command.Parameters.Add(FilesColumnFileName, DbType.String);
            command.Parameters.Add(FilesColumnFilePath, DbType.String);
            command.Parameters.Add(FilesColumnFrontFileName, DbType.String);
            command.Parameters.Add(FilesColumnFrontFilePath, DbType.String);
            command.Parameters.Add(FilesColumnRearFileName, DbType.String);
            command.Parameters.Add(FilesColumnRearFilePath, DbType.String);
            command.Parameters.Add(FilesColumnTitle, DbType.String);
            command.Parameters.Add(FilesColumnRecDate, DbType.DateTime);
            // The millisecond duration is bound as a 64-bit integer into the real
            // playback_duration column.
            command.Parameters.Add(FilesColumnPlaybackDuration, DbType.Int64);
            command.Parameters.Add(FilesColumnThumb, DbType.Binary);
            command.Parameters.Add(FilesColumnRno, DbType.Int32);
            command.Parameters.Add(FilesColumnResolution, DbType.Int32);
            command.Parameters.Add(FilesColumnFrontResolution, DbType.Int32);
            command.Parameters.Add(FilesColumnRearResolution, DbType.Int32);
            command.Parameters.Add(FilesColumnDrivingGroupNo, DbType.Int32);

            command.Parameters[FilesColumnFileType].Value = data.FileType;
            command.Parameters[FilesColumnMovieType].Value = data.MovieType;
            command.Parameters[FilesColumnRecType].Value = data.RecType;
            command.Parameters[FilesColumnFolderType].Value = data.FolderType;
            command.Parameters[FilesColumnCameraMode].Value = data.CameraMode;
            command.Parameters[FilesColumnFileName].Value = data.FileName;
            command.Parameters[FilesColumnFilePath].Value = data.FilePath;
            command.Parameters[FilesColumnFrontFileName].Value = data.FrontFileName;
            command.Parameters[FilesColumnFrontFilePath].Value = data.FrontFilePath;
            command.Parameters[FilesColumnRearFileName].Value = data.RearFileName;
            command.Parameters[FilesColumnRearFilePath].Value = data.RearFilePath;
            command.Parameters[FilesColumnTitle].Value = data.Title;
            command.Parameters[FilesColumnRecDate].Value = data.RecDate;
            command.Parameters[FilesColumnPlaybackDuration].Value = data.PlaybackDurationMillis;
            command.Parameters[FilesColumnThumb].Value = data.ThumbBin;
            command.Parameters[FilesColumnRno].Value = data.RNONumber;
            command.Parameters[FilesColumnResolution].Value = data.Resolution;
            command.Parameters[FilesColumnFrontResolution].Value = data.FrontResolution;
            command.Parameters[FilesColumnRearResolution].Value = data.RearResolution;
            command.Parameters[FilesColumnDrivingGroupNo].Value = data.DrivingGroupNo;

            // ExecuteNonQuery returns the number of affected rows, which is 1 for a single
            // successful insert.
            isSuccess = command.ExecuteNonQuery() > 0;

            // 成功している場合はinsertしたデータのIDを取得して反映
            if (isSuccess)
            {
                // LAST_INSERT_ROWID is tracked per connection, and _id is an integer primary key
                // and so aliases the rowid. The query therefore returns the row inserted just
                // above on this shared command's connection.
                command.CommandText = LastInsertedFileCommand;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // The id is parsed from text. An id above int.MaxValue would throw
                        // OverflowException, which ExecuteCommand wraps in DBException.
                        data.Id = int.Parse(reader[CommonId].ToString());
                    }
                    else
                    {
                        // Returning false here makes the surrounding batch roll back, even though
                        // the insert itself succeeded.
                        return false;
                    }
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// ファイル情報からデータを削除します
        /// </summary>
        /// <param name="ids">キーとなるファイルIDリスト</param>
        /// <returns>true:成功、false:失敗</returns>
        public static bool DeleteFiles(List<int> ids)
        {
            // A null or empty id list returns false without touching the database.
            if (ids == null || ids.Count <= 0)
            {
                return false;
            }

            // All deletions share one transaction. If any id matches no row, the whole batch rolls
            // back. For example, ids 3 and 99 where only 3 exists delete nothing and return false.
            return ExecuteCommand((command) =>
            {
                var isSuccess = true;
                foreach (var id in ids)
                {
                    isSuccess &= DeleteFile(command, id);
                }

                return isSuccess;
            });
        }

        /// <summary>
        /// ファイル情報からデータを削除します
        /// </summary>
        /// <param name="command">SQLiteCommand</param>
        /// <param name="id">キーとなるファイルID</param>
        /// <returns>true:成功、false:失敗</returns>
        public static bool DeleteFile(SQLiteCommand command, int id)
        {
            // Deleting a files row cascades to its locations only when foreign keys are enabled on
            // the command's connection; the connections from ExecuteCommand enable them.
            command.CommandText = DeleteFilesCommand;
            command.Parameters.Clear();
            command.Parameters.Add(CommonId, DbType.Int32);
            command.Parameters[CommonId].Value = id;

            // False when no row had this id; the caller's batch then rolls back.
            return command.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// ファイル情報を検索します
        /// </summary>
        /// <param name="fileType">検索する対象ファイル種別</param>
        /// <param name="folderType">検索する対象フォルダ種別</param>
        /// <returns>ファイル情報</returns>
        public static List<FileData> FindFiles(int fileType, int folderType)
        {
            // Set inside the callback. After the call it is never null, because
            // ExecuteWithDataContext either runs the action or throws.
            List<FileData> result = null;

            ExecuteWithDataContext((context) =>
            {
                // ファイル情報を取得
                var table = context.GetTable<FileData>().Where(x =>
                    (fileType == -1 || x.FileType == fileType) &&
                    (folderType == -1 || x.FolderType == folderType));
                // The filter is translated to SQL and runs here while the connection is open. -1
                // in either argument disables that condition; for example, fileType -1 with
                // folderType 2 returns every file whose folder type is 2.
                result = table.ToList();
            });

            // Each file's locations are loaded with a separate query on a new connection, so the
            // cost grows with the number of files returned.
            foreach (var file in result)
            {
                // 位置情報を取得
                var locations = FindLocations(file.Id);
                // Files with no location rows keep Locations unassigned instead of receiving an
                // empty list, so callers must check it for null.
                if (locations != null && locations.Count > 0)
                {
                    file.Locations = locations;
                }
            }

            return result;
        }
        #endregion

        #region Locations

        /// <summary>
        /// locationsテーブルのテーブル名
        /// </summary>
        static string LocationsTable = "locations";

        /// <summary>
        /// locationsテーブルのカラム名file_id
        /// </summary>
        static string LocationsColumnFileId = "file_id";

        /// <summary>
        /// locationsテーブルのカラム名lat
        /// </summary>
        static string LocationsColumnLat = "lat";

        /// <summary>
        /// locationsテーブルのカラム名lon
        /// </summary>
        static string LocationsColumnLon = "lon";

        /// <summary>
        /// locationsテーブルのカラム名timestamp
        /// </summary>
        static string LocationsColumnTimestamp = "timestamp";

        /// <summary>
        /// locationsテーブルのカラム名speed
        /// </summary>
        static string LocationsColumnSpeed = "speed";

        /// <summary>
        /// locationsテーブルを作成するコマンド
        /// </summary>
        static string CreateTableLocationsCommand = "CREATE TABLE IF NOT EXISTS " + LocationsTable + "(" +
            CommonId + " integer primary key autoincrement, " +
            LocationsColumnFileId + " integer not null, " +
            LocationsColumnLat + " real, " +
            LocationsColumnLon + " real, " +
            LocationsColumnTimestamp + " integer, " +
            LocationsColumnSpeed + " real, " +
            "FOREIGN KEY (" + LocationsColumnFileId + ") REFERENCES " + FilesTable + " (" + CommonId + ") ON DELETE CASCADE)";

        /// <summary>
        /// locationsテーブルに登録するコマンド
        /// </summary>
        static string InsertLocationsCommand = "INSERT INTO " + LocationsTable + "(" +
            LocationsColumnFileId + "," +
            LocationsColumnLat + "," +
            LocationsColumnLon + "," +
            LocationsColumnTimestamp + "," +
            LocationsColumnSpeed + ") " +
            "VALUES (@" + LocationsColumnFileId + "," +
            "@" + LocationsColumnLat + "," +
            "@" + LocationsColumnLon + "," +
            "@" + LocationsColumnTimestamp + "," +
            "@" + LocationsColumnSpeed + ")";

        /// <summary>
        /// 直近に追加されたIDを取得するコマンド
        /// </summary>
        static string LastInsertedLocationCommand = "SELECT " + CommonId + " FROM " + LocationsTable + " WHERE ROWID = LAST_INSERT_ROWID()";

        /// <summary>
        /// locationsテーブルを作成します
        /// </summary>
        static void CreateTableLocations()
        {
            // The table is created empty. IF NOT EXISTS leaves an existing table and its rows
            // untouched.
            ExecuteCommand((command) =>
            {
                command.CommandText = CreateTableLocationsCommand;
                command.ExecuteNonQuery();

                return true;
            });
        }


        /// <summary>
        /// locationsテーブルにデータを登録します
        /// </summary>
        /// <param name="list">登録するデータのリスト</param>
        /// <returns>true:成功、false:失敗</returns>
        public static bool InsertLocations(List<LocationData> list)
        {
            // A null or empty list returns false without opening a connection.
            if (list == null || list.Count <= 0)
            {
                return false;
            }

            // Every FileId must already exist in files. Because foreign keys are on, an unknown id
            // makes the insert fail, and the error reaches the caller as DBException with the
            // batch rolled back.
            return ExecuteCommand((command) =>
            {
                var isSuccess = true;
                foreach (var data in list)
                {
                    // 位置情報を登録
                    isSuccess &= InsertLocation(command, data);
                }

                return isSuccess;
            });
        }

        /// <summary>
        /// locationsテーブルにデータを登録します
        /// </summary>
        /// <param name="command">SQLiteCommand</param>
        /// <param name="data">LocationData</param>
        /// <returns>true:成功、false:失敗</returns>
        static bool InsertLocation(SQLiteCommand command, LocationData data)
        {
            // Same pattern as InsertFile: true only if the insert affected a row and the new id
            // was read back.
            var isSuccess = false;

            command.CommandText = InsertLocationsCommand;
            // Clearing is required because the command may still carry the twenty file parameters
            // from InsertFile in the same batch.
            command.Parameters.Clear();
            command.Parameters.Add(LocationsColumnFileId, DbType.Int32);
            command.Parameters.Add(LocationsColumnLat, DbType.Double);
            command.Parameters.Add(LocationsColumnLon, DbType.Double);
            // The timestamp is bound as DateTime into the integer timestamp column.
            command.Parameters.Add(LocationsColumnTimestamp, DbType.DateTime);
            command.Parameters.Add(LocationsColumnSpeed, DbType.Double);

            command.Parameters[LocationsColumnFileId].Value = data.FileId;
            command.Parameters[LocationsColumnLat].Value = data.Lat;
            command.Parameters[LocationsColumnLon].Value = data.Lon;
            command.Parameters[LocationsColumnTimestamp].Value = data.TimeStamp;
            command.Parameters[LocationsColumnSpeed].Value = data.Speed;

            isSuccess = command.ExecuteNonQuery() > 0;

            // 成功している場合はinsertしたデータのIDを取得して反映
            if (isSuccess)
            {
                // Reads back the generated _id on the same connection, as InsertFile does for
                // files.
                command.CommandText = LastInsertedLocationCommand;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // Writes the new id back onto the caller's LocationData object.
                        data.Id = int.Parse(reader[CommonId].ToString());
                    }
                    else
                    {
                        // A missing row makes the batch roll back, as in InsertFile.
                        return false;
                    }
                }
            }

            // Returns the insert outcome when the read-back was not needed or succeeded.
            return isSuccess;
        }

        /// <summary>
        /// 位置情報を検索します
        /// </summary>
        /// <param name="fileId">検索する対象fileId</param>
        /// <returns>位置情報</returns>
        public static List<LocationData> FindLocations(int fileId)
        {
            // Never null after the call, because the helper runs the action or throws.
            List<LocationData> result = null;

            ExecuteWithDataContext((context) =>
            {
                // 位置情報取得
                var table = context.GetTable<LocationData>().Where(x => x.FileId == fileId);
                // The list is materialized here while the connection is still open. It is empty
                // when the file has no locations.
                result = table.ToList();
            });

            // The returned list is a new set of objects, not linked to any file's Locations
            // property until FindFiles assigns it.
            return result;
        }
        #endregion
    }

    /// <summary>
    /// ファイル情報
    /// </summary>
    [Table(Name = "files")]
    public class FileData
    {
        /// <summary>
        /// ファイル情報ID
        /// </summary>
        [Column(Name = "_id", CanBeNull = true, IsPrimaryKey = true)]
        public int Id { get; set; }

        /// <summary>
        /// ファイル種別
        /// </summary>
        [Column(Name = "file_type", DbType = "INT", CanBeNull = false)]
        public int FileType { get; set; }

        /// <summary>
        /// 録画種別
        /// </summary>
        [Column(Name = "movie_type", DbType = "INT", CanBeNull = false)]
        public int MovieType { get; set; }

        /// <summary>
        /// 記録種別
        /// </summary>
        [Column(Name = "rec_type", DbType = "INT", CanBeNull = false)]
        public int RecType { get; set; }

        /// <summary>
        /// フォルダ種別
        /// </summary>
        [Column(Name = "folder_type", DbType = "INT", CanBeNull = false)]
        public int FolderType { get; set; }

        /// <summary>
        /// カメラモード
        /// </summary>
        [Column(Name = "camera_mode", DbType = "INT", CanBeNull = false)]
        public int CameraMode { get; set; }

        /// <summary>
        /// 表示用ファイル名
        /// </summary>
        [Column(Name = "file_name", DbType = "NVARCHAR", CanBeNull = false)]
        public string FileName { get; set; }

        /// <summary>
        /// ファイルパス
        /// </summary>
        [Column(Name = "file_path", DbType = "NVARCHAR", CanBeNull = false)]
        public string FilePath { get; set; }

        /// <summary>
        /// Frontカメラファイル名
        /// </summary>
        [Column(Name = "front_file_name", DbType = "NVARCHAR", CanBeNull = false)]
        public string FrontFileName { get; set; }

        /// <summary>
        /// Frontカメラファイルパス
        /// </summary>
        [Column(Name = "front_file_path", DbType = "NVARCHAR", CanBeNull = false)]
        public string FrontFilePath { get; set; }

        /// <summary>
        /// Rearカメラファイル名
        /// </summary>
        [Column(Name = "Rear_file_name", DbType = "NVARCHAR", CanBeNull = false)]
        public string RearFileName { get; set; }

        /// <summary>
        /// Rearカメラファイルパス
        /// </summary>
        [Column(Name = "Rear_file_path", DbType = "NVARCHAR", CanBeNull = false)]
        public string RearFilePath { get; set; }

        /// <summary>
        /// タイトル
        /// </summary>
        [Column(Name = "title", DbType = "NVARCHAR", CanBeNull = true)]
        public string Title { get; set; }

        /// <summary>
        /// 撮影時刻
        /// </summary>
        [Column(Name = "rec_date", DbType = "DateTime", CanBeNull = true)]
        public DateTime? RecDate { get; set; }

        /// <summary>
        /// Eight fixed-width digits, so comparing these strings as text orders the values by date.
        /// The property is null when RecDate is null.
        /// </summary>
        public string RecDateForSort => RecDate?.ToString("yyyyMMdd");

        /// <summary>
        /// Six fixed-width digits on a 24-hour clock, so text order matches time order within a
        /// day. The property is null when RecDate is null.
        /// </summary>
        public string RecTimeForSort => RecDate?.ToString("HHmmss");

        /// <summary>
        /// 録画時間
        /// </summary>
        [Column(Name = "playback_duration", DbType = "REAL", CanBeNull = true)]
        public long? PlaybackDurationMillis { get; set; }

        /// <summary>
        /// 録画時間（一覧表示用）
        /// </summary>
        public TimeSpan? PlaybackDuration => PlaybackDurationMillis == null ? (TimeSpan?)null : TimeSpan.FromMilliseconds(PlaybackDurationMillis.Value);

        /// <summary>
        /// サムネイルのバイナリ情報
        /// </summary>
        [Column(Name = "thumb", DbType = "Binary", CanBeNull = true)]
        public byte[] ThumbBin { get; set; }

        /// <summary>
        /// サムネイル
        /// </summary>
        public Bitmap Thumb
        {
            // The bitmap is decoded from ThumbBin on every read; nothing is cached.
            get
            {
                // No stored bytes means no thumbnail.
                if (ThumbBin == null)
                {
                    return null;
                }

                Bitmap bitmap = null;
                using (var stream = new MemoryStream(ThumbBin))
                using (var streamBitmap = new Bitmap(stream))
                {
                    // Every read decodes a new Bitmap from ThumbBin, so each caller gets its own
                    // instance, copied so that it doesn't need the closed stream.
                    bitmap = new Bitmap(streamBitmap);
                }

                // The caller owns this Bitmap and is responsible for disposing it.
                return bitmap;
            }
            // Setting the property stores only bytes; the Bitmap passed in is not kept.
            set
            {
                // Assigning null clears the stored thumbnail, so later reads return null.
                if (value == null)
                {
                    ThumbBin = null;
                    return;
                }

                // ImageConverter serializes the image to a byte array, which the getter later
                // decodes back into a new Bitmap.
                var converter = new ImageConverter();
                ThumbBin = (byte[])converter.ConvertTo(value, typeof(byte[]));
            }
        }

        /// <summary>
        /// 位置情報
        /// </summary>
        public List<LocationData> Locations { get; set; }

        /// <summary>
        /// RNO番号
        /// </summary>
        [Column(Name = "rno_num", DbType = "INT", CanBeNull = false)]
        public int RNONumber { get; set; }

        /// <summary>
        /// 解像度
        /// </summary>
        [Column(Name = "resolution", DbType = "INT", CanBeNull = false)]
        public int Resolution { get; set; }

        /// <summary>
        /// Frontカメラの解像度
        /// </summary>
        [Column(Name = "front_resolution", DbType = "INT", CanBeNull = false)]
        public int FrontResolution { get; set; }

        /// <summary>
        /// Rearカメラの解像度
        /// </summary>
        [Column(Name = "rear_resolution", DbType = "INT", CanBeNull = false)]
        public int RearResolution { get; set; }

        /// <summary>
        /// Driveグループ番号
        /// </summary>
        [Column(Name = "driving_group_no", DbType = "INT", CanBeNull = false)]
        public int DrivingGroupNo { get; set; }
    }

    /// <summary>
    /// 位置情報
    /// </summary>
    [Table(Name = "locations")]
    public class LocationData
    {
        /// <summary>
        /// 位置情報ID
        /// </summary>
        [Column(Name = "_id", CanBeNull = true, IsPrimaryKey = true)]
        public int Id { get; set; }

        /// <summary>
        /// ファイル情報のID
        /// </summary>
        [Column(Name = "file_id", DbType = "INT", CanBeNull = false)]
        public int FileId { get; set; }

        /// <summary>
        /// 緯度
        /// </summary>
        [Column(Name = "lat", DbType = "REAL", CanBeNull = true)]
        public double? Lat { get; set; }

        /// <summary>
        /// 経度
        /// </summary>
        [Column(Name = "lon", DbType = "REAL", CanBeNull = true)]
        public double? Lon { get; set; }

        /// <summary>
        /// 速度
        /// </summary>
        [Column(Name = "speed", DbType = "REAL", CanBeNull = true)]
        public double? Speed { get; set; }

        /// <summary>
        /// 取得時刻
        /// </summary>
        [Column(Name = "timestamp", DbType = "DateTime", CanBeNull = true)]
        public DateTime? TimeStamp { get; set; }
    }
}
