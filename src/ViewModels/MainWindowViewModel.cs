/*
 * Drives the main window: it runs a startup chain, loads a chosen folder of recordings into a
 * database, and publishes the categories and file list the window binds to. Selecting a category
 * queries the database for its files, and selecting a file or a group builds a new player view
 * model and map view model, each replacing the previous one. Changes reported by the native
 * players arrive in OnPlayerPropertyChanged, which keeps the list selection and map in step and
 * drives the screenshot, screen-recording and encoding-progress flows. Window-side work is
 * requested by raising events the view handles, and the view reports back through the
 * DelegateCommands. DeleteFiles removes files from disk and database, then refetches the category
 * or reloads the whole folder.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using DAction360D.Common;
using DAction360D.Common.Commands;
using DAction360D.Common.Exceptions;
using DAction360D.Common.Messages;
using DAction360D.Models;
using DAction360D.Models.DataBase;
using DAction360D.Models.MediaInfo;
using DAction360D.Player;
using DAction360D.ViewModels.UserControls;
using DAction360D.Views;
using DAction360D.Views.UserControls;
using FileType = DAction360D.Common.FileType;
using DAction360D.Properties;

namespace DAction360D.ViewModels
{
    /// <summary>
    /// Also acts as the players' PlaybackDelegate, so ShouldCompleteThePlayback decides whether
    /// playback stops at the end of a file or moves on to the next list entry.
    /// </summary>
    class MainWindowViewModel : ViewModelBase, DActionPlayer.PlaybackDelegate
    {
        /// <summary>
        /// Pixel height of one row in the category list; CategoryListHeight is the row count times
        /// this, so three categories give 3 * 34 = 102.
        /// </summary>
        private const int CategoryCellHeight = 34;
        /// <summary>
        /// Categories that can appear beside "All". GetCategories keeps only the templates whose
        /// FolderType occurs among the loaded movie files, and the result keeps the order written
        /// here.
        /// </summary>
        private static List<Category> CategoryTemplates = new List<Category>{
            new Category(){
                Name = ResourceUtil.GetLanguagesResource("CategoryNameGeneral"),
                Tag = RecType.GENERAL,
                Type = FileType.MOVIE,
                FolderType = FolderType.NORMAL,
            },
            new Category(){
                Name = ResourceUtil.GetLanguagesResource("CategoryNameEvent"),
                Tag = RecType.MANUAL,
                Type = FileType.MOVIE,
                FolderType = FolderType.EVENT,
            },
            new Category(){
                Name = ResourceUtil.GetLanguagesResource("CategoryNameParking"),
                Tag = RecType.NONE,
                Type = FileType.MOVIE,
                FolderType = FolderType.PARKING,
            },
        };

        /// <summary>
        /// The "All" entry. It is always first in any category list, and its NONE type and folder
        /// type are what FetchFiles passes to the database for it.
        /// </summary>
        private static Category CategoryAll = new Category()
        {
            Name = ResourceUtil.GetLanguagesResource("CategoryNameAll"),
            Type = FileType.NONE,
            FolderType = FolderType.NONE,
        };

        /// <summary>
        /// Shared collection holding only CategoryAll, used before a folder is loaded and whenever
        /// a load yields no files. GetCategories returns this same instance rather than a new
        /// collection.
        /// </summary>
        private static ObservableCollection<Category> DefaultCategories =
            new ObservableCollection<Category>
            {
                CategoryAll
            };

        #region Commands

        /// <summary>
        /// Each command below is created on the first read of its property and the same instance is
        /// returned afterwards.
        /// </summary>
        private DelegateCommand _OnContentRendered;
        public DelegateCommand OnContentRendered
        {
            get
            {
                if (_OnContentRendered == null)
                {
                    // Runs once the window has rendered: the native player service must start and
                    // the screen must be large enough, otherwise the process exits after a
                    // message. On success it starts the version-check chain, which continues
                    // through the completion and closed commands that follow.
                    _OnContentRendered = new DelegateCommand(() =>
                    {
                        // A non-zero return from the service startup counts as failure.
                        if (PlayerNative.DActionPlayerServiceStartup() != 0)
                        {
                            string message = Languages.ErrorMessageAppStartupFailed;
                            ShowInformationDialog(string.Empty, message, MessageBoxImage.Hand);
                            // 起動に失敗したため終了
                            Environment.Exit(0);
                            
                        }
                        if (CommonUtil.CheckScreenSize() == false)
                        {
                            // The message is filled with the configured wide width and the height
                            // so the user sees the size the check expects.
                            ShowInformationDialog(string.Empty, string.Format(Languages.ErrorMessageDisplayResolution, Settings.Default.MainWindowWidthWide, Settings.Default.MainWindowHeight), MessageBoxImage.Hand);
                            // 起動に失敗したため終了
                            Environment.Exit(0);
                        }

                        // バージョン情報取得処理
                        CheckVersionInfo();
                    });
                }

                return _OnContentRendered;
            }
        }

        private DelegateCommand<Boolean> _OnGetVersionInfoCompleted;
        public DelegateCommand<Boolean> OnGetVersionInfoCompleted
        {
            get
            {
                if (_OnGetVersionInfoCompleted == null)
                {
                    // Called by the view when the application version check finishes. A true
                    // result opens the update dialog, and its closing continues through
                    // OnVersionInfoClosed; a false result skips straight to the firmware check, so
                    // both branches reach CheckFirmwareVersionInfo.
                    _OnGetVersionInfoCompleted = new DelegateCommand<Boolean>((result) =>
                    {
                        if (result)
                        {
                            // バージョン情報取得成功時
                            OpenVersionUpDialog();
                        }
                        else
                        {
                            // バージョン情報取得失敗時
                            CheckFirmwareVersionInfo();
                        }
                    });
                }

                return _OnGetVersionInfoCompleted;
            }
        }

        private DelegateCommand _OnVersionInfoClosed;
        public DelegateCommand OnVersionInfoClosed
        {
            get
            {
                if (_OnVersionInfoClosed == null)
                {
                    // Continues the startup chain after the application update dialog closes.
                    _OnVersionInfoClosed = new DelegateCommand(() =>
                    {
                        CheckFirmwareVersionInfo();
                    });
                }

                return _OnVersionInfoClosed;
            }
        }

        private DelegateCommand<Boolean> _OnGetFirmwareVersionInfoCompleted;
        public DelegateCommand<Boolean> OnGetFirmwareVersionInfoCompleted
        {
            get
            {
                if (_OnGetFirmwareVersionInfoCompleted == null)
                {
                    // Last step of the startup chain. A true result opens the firmware update
                    // dialog and defers player creation to OnFirmwareVersionInfoClosed; otherwise
                    // the players are created now and the last folder, or the folder dialog, is
                    // opened.
                    _OnGetFirmwareVersionInfoCompleted = new DelegateCommand<Boolean>((result) =>
                    {
                        if (result)
                        {
                            // バージョン情報取得成功時
                            OpenFirmwareVersionUpDialog();
                        }
                        else
                        {
                            // バージョン情報取得失敗時
                            CreatePlayerInstance();
                            // Must follow CreatePlayerInstance, because loading a folder selects a
                            // category and file, which builds player view models that need the
                            // player instance.
                            OpenFileDialogIfNeeded();
                        }
                    });
                }

                return _OnGetFirmwareVersionInfoCompleted;
            }
        }

        private DelegateCommand _OnFirmwareVersionInfoClosed;
        public DelegateCommand OnFirmwareVersionInfoClosed
        {
            get
            {
                if (_OnFirmwareVersionInfoClosed == null)
                {
                    // Same tail as the false branch of OnGetFirmwareVersionInfoCompleted, so both
                    // paths finish startup identically.
                    _OnFirmwareVersionInfoClosed = new DelegateCommand(() =>
                    {
                        CreatePlayerInstance();
                        OpenFileDialogIfNeeded();
                    });
                }

                return _OnFirmwareVersionInfoClosed;
            }
        }

        private DelegateCommand _OnDeleteFileShortCutPressed;
        public DelegateCommand OnDeleteFileShortCutPressed
        {
            get
            {
                if (_OnDeleteFileShortCutPressed == null)
                {
                    // Keyboard shortcut; the view handles the raised event and performs the
                    // delete.
                    _OnDeleteFileShortCutPressed = new DelegateCommand(() =>
                    {
                        NotifyDeleteFileShortCut();
                    });
                }

                return _OnDeleteFileShortCutPressed;
            }
        }

        private DelegateCommand _OnBlurShortCutPressed;
        public DelegateCommand OnBlurShortCutPressed
        {
            get
            {
                if (_OnBlurShortCutPressed == null)
                {
                    // Keyboard shortcut for the blur action; only an event is raised here.
                    _OnBlurShortCutPressed = new DelegateCommand(() =>
                    {
                        NotifyBlurShortCut();
                    });
                }

                return _OnBlurShortCutPressed;
            }
        }

        #endregion

        #region Properties

        private int _CategoryListHeight;
        /// <summary>
        /// Total height for the category list, set from OnPropertyChanged whenever Categories
        /// changes.
        /// </summary>
        public int CategoryListHeight
        {
            get
            {
                return _CategoryListHeight;
            }
            private set
            {
                if (_CategoryListHeight != value)
                {
                    _CategoryListHeight = value;
                    RaisePropertyChanged("CategoryListHeight");
                }
            }
        }

        private ObservableCollection<Category> _Categories;
        /// <summary>
        /// Assigning a different collection raises the notification, and OnPropertyChanged then
        /// recalculates CategoryListHeight.
        /// </summary>
        public ObservableCollection<Category> Categories
        {
            get
            {
                return _Categories;
            }
            private set
            {
                if (_Categories != value)
                {
                    _Categories = value;
                    RaisePropertyChanged ("Categories");
                }
            }
        }

        private Category _SelectedCategory;
        /// <summary>
        /// Every change here is handled in OnPropertyChanged, which refetches the file list for the
        /// new category. Reassigning the same instance raises nothing, so callers that need a
        /// refetch first set it to null.
        /// </summary>
        public Category SelectedCategory
        {
            get
            {
                return _SelectedCategory;
            }
            set
            {
                if (_SelectedCategory != value)
                {
                    _SelectedCategory = value;
                    RaisePropertyChanged("SelectedCategory");
                }
            }
        }

        private ObservableCollection<FileData> _Files;
        /// <summary>
        /// Null rather than empty when there are no files. Each change also raises
        /// OnListItemChanged so the view can refresh list-dependent state.
        /// </summary>
        public ObservableCollection<FileData> Files
        {
            get
            {
                return _Files;
            }
            private set
            {
                if (_Files != value)
                {
                    _Files = value;
                    RaisePropertyChanged("Files");
                    NotifyListItemChanged();
                    
                }
            }
        }

        /// <summary>
        /// The plain list most recently returned by the database for the selected category, which
        /// may be empty while Files is null. SelectRno groups from it and DisplayDateFormatChanged
        /// rebuilds Files from it.
        /// </summary>
        private List<FileData> _AllFiles;

        private FileData _SelectedFile;
        /// <summary>
        /// User selection in the file list. A change triggers NotifyListItemSelected here and
        /// SelectFile through OnPropertyChanged, which builds a new player for that file.
        /// Player-driven updates write the backing field directly to avoid that rebuild.
        /// </summary>
        public FileData SelectedFile
        {
            get
            {
                return _SelectedFile;
            }
            set
            {
                if (_SelectedFile != value)
                {
                    _SelectedFile = value;
                    RaisePropertyChanged("SelectedFile");
                    NotifyListItemSelected(value);
                }
            }
        }

        private string _SelectedFolderPath;
        public string SelectedFolderPath
        {
            get
            {
                return _SelectedFolderPath;
            }
            set
            {
                if (_SelectedFolderPath != value)
                {
                    _SelectedFolderPath = value;
                    RaisePropertyChanged("SelectedFolderPath");
                }
            }
        }

        private PlayerUserControlViewModel _PlayerViewModel;
        /// <summary>
        /// Each assignment disposes the previous player view model, including one reassigned with
        /// the same instance, and null is replaced by an empty view model, so the property is never
        /// null after its first assignment.
        /// </summary>
        public PlayerUserControlViewModel PlayerViewModel
        {
            get
            {
                return _PlayerViewModel;
            }
            set
            {
                if( _PlayerViewModel != null)
                {
                    _PlayerViewModel.Dispose();
                }
                // The new instance may already have been built from the old one (see SelectRno and
                // SelectFile), which is why disposal happens here inside the setter and not before
                // construction.
                _PlayerViewModel = value ?? new PlayerUserControlViewModel(null, false, false);
                RaisePropertyChanged("PlayerViewModel");
            }
        }

        private MapUserControlViewModel _MapViewModel;
        public MapUserControlViewModel MapViewModel
        {
            get
            {
                return _MapViewModel;
            }
            set
            {
                // Null is replaced by an empty map view model, so handlers can reach the map
                // without a null check once it has been set.
                _MapViewModel = value ?? new MapUserControlViewModel(null, null);
                RaisePropertyChanged("MapViewModel");
            }
        }

        #endregion

        #region DisplaySetting

        /// <summary>
        /// The setters in this region ignore the assigned value: writing true or false both select
        /// the named option. The getters read the stored setting, and the menu-opened commands
        /// raise their notifications so the check marks refresh.
        /// </summary>
        public bool IsDisplayDateFormatYmdChecked
        {
            get { return(UserSettings.GetDisplayDateFormat() == DisplayDateFormatType.DisplayDateFormatYmd); }
            set
            {
                UserSettings.SetDisplayDateFormat(DisplayDateFormatType.DisplayDateFormatYmd);
                // Date format changes also rebuild the file list so its rows show dates in the new
                // format.
                DisplayDateFormatChanged();
            }
        }

        public bool IsDisplayDateFormatMdyChecked
        {
            get { return (UserSettings.GetDisplayDateFormat() == DisplayDateFormatType.DisplayDateFormatMdy);}
            set
            {
                UserSettings.SetDisplayDateFormat(DisplayDateFormatType.DisplayDateFormatMdy);
                DisplayDateFormatChanged();
            }
        }

        /// <summary>
        /// Root folder options only store the setting; nothing else here reacts to the change.
        /// </summary>
        public bool IsDisplayRootFolderDesktopChecked
        {
            get { return (UserSettings.GetRootFolderShowFlg() == (int)DisplayRootFolder.DESKTOP); }
            set
            {
                UserSettings.SetRootFolderShowFlg((int)DisplayRootFolder.DESKTOP);
            }
        }

        public bool IsDisplayRootFolderMyComputerChecked
        {
            get { return (UserSettings.GetRootFolderShowFlg() == (int)DisplayRootFolder.MYCOMPUTER); }
            set
            {
                UserSettings.SetRootFolderShowFlg((int)DisplayRootFolder.MYCOMPUTER);
            }
        }

        public bool IsDisplaySpeedFormatKphChecked
        {
            get { return (UserSettings.GetDisplaySpeedFormat() == DisplaySpeedFormatType.DisplaySpeedFormatKph); }
            set
            {
                UserSettings.SetDisplaySpeedFormat(DisplaySpeedFormatType.DisplaySpeedFormatKph);
                // Speed format changes only raise an event; the list is not rebuilt.
                DisplaySpeedFormatChanged();
            }
        }

        public bool IsDisplaySpeedFormatMphChecked
        {
            get { return (UserSettings.GetDisplaySpeedFormat() == DisplaySpeedFormatType.DisplaySpeedFormatMph); }
            set
            {
                UserSettings.SetDisplaySpeedFormat(DisplaySpeedFormatType.DisplaySpeedFormatMph);
                DisplaySpeedFormatChanged();
            }
        }

        /// <summary>
        /// False when there is no player view model or no player; otherwise true only while the
        /// player is not playing. These values have no change notification of their own and are
        /// refreshed when the menu opens.
        /// </summary>
        public bool IsEnableDeleteFile
        {
            get
            {
                return (PlayerViewModel?.Player?.isPlaying == false);
            }
        }

        public bool IsEnableDisplaySetting
        {
            get
            {
                return (PlayerViewModel?.Player?.isPlaying == false);
            }
        }

        /// <summary>
        /// True only when a movie is loaded and the privacy filter is not already on; with no
        /// player view model the result is false.
        /// </summary>
        public bool IsEnableBlur
        {
            get
            {
                Boolean isEnableBlur = PlayerViewModel?.HasMovieReading ?? false;
                if (isEnableBlur)
                {
                    isEnableBlur = PlayerViewModel?.EnablePrivacyFilter == false;
                }
                return isEnableBlur;
            }
        }

        #endregion

        /// <summary>
        /// Sets the initial state. The setters skip unchanged values, so the explicit notifications
        /// force OnPropertyChanged to run: FetchFiles(null) clears the list, and SelectFile(null)
        /// builds empty player and map view models.
        /// </summary>
        public MainWindowViewModel()
        {
            // DBを初期化
            DBManager.InitDatabase();
            SelectedCategory = null;
            RaisePropertyChanged("SelectedCategory");
            SelectedFile = null;
            RaisePropertyChanged("SelectedFile");
            // Categories does change here, from null to the default collection, so its setter
            // notifies and the list height becomes 34.
            Categories = DefaultCategories;
            Files = null;
            RaisePropertyChanged("Files");
            // アプリケーションバージョン変更フラグを初期化
            UserSettings.SetAppVersionChangedFlg();
        }

        /// <summary>
        /// Reads the files for one category from the database into _AllFiles and Files. A null
        /// category clears both the list and the selection, and an empty result leaves Files null.
        /// </summary>
        private void FetchFiles(Category category)
        {
            if (category == null)
            {
                Files = null;
                SelectedFile = null;
                return;
            }

            try
            {
                // The category's type and folder type are passed as their integer enum values;
                // "All" passes NONE for both.
                List<FileData> files = DBManager.FindFiles((int)category.Type, (int)category.FolderType);
                _AllFiles = files;
                Files = (files == null || files.Count() == 0) ? null : new ObservableCollection<FileData>(files);
            }
            catch (DBException e)
            {
                // If the query throws, _AllFiles keeps its previous value while Files is cleared,
                // and the exception text is appended to the shown message.
                Files = null;
                string title = Languages.ErrorCommonTitle;
                string message = Languages.ErrorUnexpectedMessage + "\n\n" + e;
                ShowInformationDialog(title, message, MessageBoxImage.Hand);
            }
        }

        #region FolderSelection

        private DelegateCommand<OpenFileDialogMessage> _OnFolderSelected;
        public DelegateCommand<OpenFileDialogMessage> OnFolderSelected
        {
            get
            {
                if (_OnFolderSelected == null)
                {
                    // The view executes this with the folder-dialog result; a null message or null
                    // path reaches LoadFolder as null and is ignored there.
                    _OnFolderSelected = new DelegateCommand<OpenFileDialogMessage>((m) =>
                    {
                        LoadFolder(m?.ResultPath);
                    });
                }

                return _OnFolderSelected;
            }
        }

        private DelegateCommand<FileData> _OnRnoSelected;
        public DelegateCommand<FileData> OnRnoSelected
        {
            get
            {
                if (_OnRnoSelected == null)
                {
                    // Used when a group header is chosen in the list: the whole group is loaded
                    // without starting playback.
                    _OnRnoSelected = new DelegateCommand<FileData>((m) =>
                    {
                        SelectRno(m, false);
                    });
                }

                return _OnRnoSelected;
            }
        }

        /// <summary>
        /// Scans a folder on a background thread, rebuilds the database from the files found,
        /// reports problems and then rebuilds categories and selection. An error or a cancelled
        /// dialog clears the stored last folder and shows the default category list instead.
        /// </summary>
        private void LoadFolder(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            // ファイルのあるフォルダが選択された場合

            List<FileData> files = null;
            Exception exception = null;
            List<string> errorMessages = null;
            List<string> playableErrorMessages = null;

            // 再生停止
            if (_PlayerViewModel != null)
            {
                if (_PlayerViewModel.MainPlayer != null)
                {
                    // All three players are paused before the scan, since the categories and
                    // selection they depend on are about to be replaced.
                    _PlayerViewModel.MainPlayer.pause();
                }
                if (_PlayerViewModel.CabinPlayer != null)
                {
                    _PlayerViewModel.CabinPlayer.pause();
                }
                if (_PlayerViewModel.RearPlayer != null)
                {
                    _PlayerViewModel.RearPlayer.pause();
                }
            }

            // Cancelable, indeterminate progress while the folder is scanned; the action gets the
            // dialog's cancellation token.
            ProgressDialog progressDialog = new ProgressDialog()
            {
                Message = Languages.ProgressDialogMessageFolderOpening,
                IsIndeterminate = true,
                IsCancelable = true,
                Owner = this.GetWindow<MainWindow>()
            };

            // 別スレッドでファイルの読み込み
            progressDialog.ShowDialogWithProgressAction(
                (cToken) =>
                {
                    try
                    {
                        // FileLoader returns the loaded files plus two lists: files that were
                        // skipped and files reported as not playable.
                        files = FileLoader.Load(folderPath, out errorMessages, out playableErrorMessages, cToken);
                        // The database is reinitialised before inserting, so it only ever holds
                        // the latest folder's files.
                        DBManager.InitDatabase();       // DB初期化し，ファイル一覧を保存
                        DBManager.InsertFiles(files, cToken);
                    }
                    catch (OperationCanceledException operationCanceledException)
                    {
                        // Cancellation is rethrown so the dialog itself sees it; any other
                        // exception is kept in the local variable and reported after the dialog
                        // closes.
                        throw operationCanceledException;
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                });

            bool hasError = false;

            if (exception != null)
            {
                hasError = true;
                string title = Languages.ErrorCommonTitle;
                string message = string.Empty;

                // Database and file errors get the load-failure text; anything else gets the
                // generic text. Both append the exception text.
                if (exception is DBException || exception is FileException)
                {
                    message = Languages.ErrorLoadFilesMessage + "\n\n" + exception;
                }
                else
                {
                    message = Languages.ErrorUnexpectedMessage + "\n\n" + exception;
                }

                ShowInformationDialog(title, message, MessageBoxImage.Hand);
            }

            // Covers exceptions that escaped the action and were caught by the dialog rather than
            // by the catch above.
            if (progressDialog.Exception != null)
            {
                hasError = true;
                string title = Languages.ErrorCommonTitle;
                string message = Languages.ErrorUnexpectedMessage + "\n\n" + progressDialog.Exception;
                ShowInformationDialog(title, message, MessageBoxImage.Hand);
            }

            // DialogResult is compared with false, so only an explicit false counts as a cancel,
            // not null.
            if (hasError == true || progressDialog.DialogResult == false)
            {
                // エラーが発生もしくはユーザーによるキャンセルの場合は、
                // 前回の情報をリセット
                UserSettings.SetLastSelectedFolderPath(null);
                // Clearing first makes the next assignments differ from the current values, so the
                // setters notify even when GetCategories hands back the same shared default
                // collection or the same CategoryAll instance.
                Categories = null;
                SelectedCategory = null;
                SelectedFile = null;

                Categories = GetCategories(null);
                // Selecting the first category triggers FetchFiles through OnPropertyChanged.
                SelectedCategory = Categories?.First();
                return;
            }

            if (playableErrorMessages?.Count > 0)
            {
                string title = Languages.ErrorCommonTitle;
                var message = new StringBuilder();
                // An ApplicationType of 0 picks the first message and web address pair; any other
                // value picks the second.
                if (Settings.Default.ApplicationType == 0)
                {
                    message.AppendLine(string.Format(Languages.ErrorMessageTZNotPlayble, Resources.TZWebUrl));
                }
                else
                {
                    message.AppendLine(string.Format(Languages.ErrorMessageDC4000NotPlayble, Resources.DActionWebUrl));
                }
                message.AppendLine("");
                foreach (String errorMessage in playableErrorMessages)
                {
                    message.AppendLine(errorMessage);
                }

                ShowInformationDialog(title, message.ToString(), MessageBoxImage.Hand);
            }

            if (errorMessages?.Count > 0)
            {
                string title = Languages.ErrorCommonTitle;
                var message = new StringBuilder();
                message.AppendLine(Languages.ErrorMessageSkippedFile);
                message.AppendLine("");
                foreach (String errorMessage in errorMessages)
                {
                    message.AppendLine(errorMessage);
                }

                ShowInformationDialog(title, message.ToString(), MessageBoxImage.Hand);
            }

            // This point is reached only without an error or cancel, since those cases return
            // above, so a failed load never reaches the count.
            if (files.Count() == 0)
            {
                // ファイルが見つからなかった旨を伝える
                string title = Languages.ErrorCommonTitle;
                string message = Languages.ErrorMessageFileNotFound;
                ShowInformationDialog(title, message, MessageBoxImage.Hand);
            }
            else
            {
                // 選択したパスをユーザー側の所持情報に登録
                UserSettings.SetLastSelectedFolderPath(folderPath);
            }

            // 前回の情報をリセット
            Categories = null;
            // The same reset-then-assign order as in the error path, for the same reason: it
            // forces a fresh FetchFiles even if the category list looks unchanged.
            SelectedCategory = null;
            SelectedFile = null;

            Categories = GetCategories(files);
            SelectedCategory = Categories?.First();
        }

        #endregion

        #region DActionPlayerDelegate

        /// <summary>
        /// Runs when a player reports a new current file path during playback. The sender is the
        /// player that changed, and its path is matched against the current list to move the list
        /// selection without rebuilding the players.
        /// </summary>
        private void UpdateCurrentFileSelection(object sender)
        {
            if (_PlayerViewModel == null)
            {
                return;
            }

            DActionPlayerImpl player = sender as DActionPlayerImpl;

            if (player != null)
            {
                // FindFileData searches only the current category list, so a path outside it
                // changes nothing.
                FileData selectedFileData = FindFileData(player.currentFilePath);
                if (selectedFileData == null)
                {
                    return;
                }

                _PlayerViewModel.UpdateFileData(selectedFileData);

                // Only the primary player moves the map; updates coming from the other players
                // refresh the player view model alone.
                if (player == _PlayerViewModel.Player)
                {
                    _MapViewModel.UpdateFileData(selectedFileData);
                }
                // Writing the field rather than SelectedFile avoids SelectFile, which would
                // replace the playing player view model. When the list box then reports the same
                // item back, the setter's equality check skips it.
                _SelectedFile = selectedFileData;
                // ファイルリストの選択内容を更新
                this.GetWindow<MainWindow>().FileListBox.SelectedItem = selectedFileData;
            }
        }

        private void UpdateCurrentPosition()
        {
            if (_PlayerViewModel == null)
            {
                return;
            }

            DActionPlayer player = _PlayerViewModel.Player;
            // -1 stays as the value when there is no player, so the map is left alone in that case
            // too.
            long currentPositionInSegment = -1;

            if (player != null)
            {
                currentPositionInSegment = player.currentPositionInSegment;
            }

            // 不正な値(-1)の場合は更新しない
            if (_MapViewModel != null && currentPositionInSegment != -1)
            {
                _MapViewModel.UpdateCurrentPosition(currentPositionInSegment);
            }
        }

        //取得したホイールイベントを基にマップのズーム値を更新
        private void UpdateWheelEvent()
        {
            // Only the sign matters: any positive value zooms in one step and any negative value
            // zooms out one step, while zero does nothing.
            int wheelEvent = _PlayerViewModel.Player.wheelEvent;

            if (wheelEvent > 0)
            {
                _MapViewModel.IncrementZoom();
            }
            else if (wheelEvent < 0)
            {
                _MapViewModel.DecrementZoom();
            }
        }

        private void OnScreenRecordingStatus()
        {
            // Drives the encoding dialog from the recording state. Encoding opens it (repeat calls
            // are ignored), and success closes it before the save dialog. Failure shows its error
            // before closing. Every finished state resynchronises the players afterwards.
            switch (_PlayerViewModel.Player.screenRecordingStatus)
            {
                case DActionPlayer.ScreenRecordingStatus.InProgressEncoding:
                    ShowProgressDialog(Languages.ProcessingEncoderMessage);
                    break;
                case DActionPlayer.ScreenRecordingStatus.Succeeded:
                    CloseProgressDialog();
                    OnScreenRecordingSucceeded();
                    OnCurrentPositionSelected();
                    break;
                case DActionPlayer.ScreenRecordingStatus.Failed:
                    ShowInformationDialog(Languages.ErrorCommonTitle, Languages.ErrorMessageScreenRecordingFailed, MessageBoxImage.Hand);
                    CloseProgressDialog();
                    OnCurrentPositionSelected();
                    break;
                case DActionPlayer.ScreenRecordingStatus.Canceled:
                    CloseProgressDialog();
                    OnCurrentPositionSelected();
                    break;
                case DActionPlayer.ScreenRecordingStatus.NoOperation:
                case DActionPlayer.ScreenRecordingStatus.InProgressRecording:
                default:
                    break;
            }
        }

        /// <summary>
        /// Seeks each of the three players to the primary player's position, but only those that
        /// differ, so players already in step are not disturbed.
        /// </summary>
        private void OnCurrentPositionSelected()
        {
            DActionPlayer player = _PlayerViewModel.Player;
            if (_PlayerViewModel.MainPlayer.currentPosition != player.currentPosition)
            {
                _PlayerViewModel.MainPlayer.seek(_PlayerViewModel.Player.currentPosition);
            }
            if (_PlayerViewModel.CabinPlayer.currentPosition != player.currentPosition)
            {
                _PlayerViewModel.CabinPlayer.seek(_PlayerViewModel.Player.currentPosition);
            }
            if (_PlayerViewModel.RearPlayer.currentPosition != player.currentPosition)
            {
                _PlayerViewModel.RearPlayer.seek(_PlayerViewModel.Player.currentPosition);
            }
        }

        /// <summary>
        /// Offers to save the finished recording. The temporary file is moved to the chosen path,
        /// or deleted if the dialog is cancelled.
        /// </summary>
        private void OnScreenRecordingSucceeded()
        {
            DActionPlayer player = _PlayerViewModel.Player;

            // 保存ダイアログを開く
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The default name is the current file name with ".MOV" removed plus "_trim"; for
            // "ABC.MOV" that is "ABC_trim", and the dialog adds ".mp4".
            saveFileDialog.FileName = Path.GetFileName(player.currentFilePath).Replace(".MOV", "") + "_trim";
            saveFileDialog.DefaultExt = "mp4";
            saveFileDialog.Filter = "Video Files (.mp4)|*.mp4";

            MainWindow mainWindow = this.GetWindow<MainWindow>();

            if (saveFileDialog.ShowDialog(mainWindow) == true)
            {
                try
                {
                    // An existing file is deleted first because File.Move throws when the
                    // destination already exists; the user has already chosen that path in the
                    // save dialog.
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        File.Delete(saveFileDialog.FileName);
                    }
                    File.Move(player.screenRecordingFilePath, saveFileDialog.FileName);
                    // 作成日設定
                    File.SetCreationTime(saveFileDialog.FileName, DateTime.Now);
                    // 画像保存完了ダイアログ
                    ShowInformationDialog("", Languages.ScreenCaptureCompleted, MessageBoxImage.Asterisk);
                    // エクスプローラを開いて選択ファイルを表示
                    Process.Start("explorer.exe", "/select,\"" + saveFileDialog.FileName + "\"");
                }
                catch (Exception e)
                {
                    // Any failure in moving, timestamping or opening Explorer shows one generic
                    // message; the exception details are not shown.
                    ShowInformationDialog("", Languages.ErrorMessageFileOperation, MessageBoxImage.Hand);
                }
            }
            else
            {
                // 保存ダイアログのキャンセル操作では録画データを破棄する
                File.Delete(player.screenRecordingFilePath);
            }
        }

        // スクリーンショットが撮影されたとき、自動で保存ダイアログを出してくれる
        private void OnScreenshotStatus(DActionPlayer player)
        {
            // Handles one player's screenshot. Only a finished state goes on, and after success or
            // failure the status is reset to NoOperation so the next screenshot starts clean.
            var status = player.screenshotStatus;

            if (status == DActionPlayer.ScreenshotStatus.NoOperation || 
                status == DActionPlayer.ScreenshotStatus.InProgress)
            {
                return;
            }
            else if (status == DActionPlayer.ScreenshotStatus.Failed)
            {
                ShowInformationDialog(Languages.ErrorCommonTitle, Languages.ErrorMessageFailedScreenshot, MessageBoxImage.Hand);
                // If resetting the status raises another status notification, this method returns
                // at the NoOperation check on that call.
                if (player.screenshotStatus != DActionPlayer.ScreenshotStatus.NoOperation)
                {
                    player.screenshotStatus = DActionPlayer.ScreenshotStatus.NoOperation;
                }
                return;
            }

            // 保存ダイアログを開く
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The default name is the current file name without ".MOV" plus "_moment"; for
            // "ABC.MOV" that is "ABC_moment.png".
            saveFileDialog.FileName = Path.GetFileName(player.currentFilePath).Replace(".MOV", "") + "_moment";
            saveFileDialog.DefaultExt = "png";
            saveFileDialog.Filter = "Image Files (.png)|*.png";

            MainWindow mainWindow = this.GetWindow<MainWindow>();

            if (saveFileDialog.ShowDialog(mainWindow) == true)
            {
                try
                {
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        File.Delete(saveFileDialog.FileName);
                    }
                    File.Move(player.screenshotFilePath, saveFileDialog.FileName);
                    // 作成日設定
                    File.SetCreationTime(saveFileDialog.FileName, DateTime.Now);
                    // 画像保存完了ダイアログ
                    ShowInformationDialog("", Languages.ScreenshotSuccess, MessageBoxImage.Asterisk);
                    // エクスプローラを開いて選択ファイルを表示
                    Process.Start("explorer.exe", "/select,\"" + saveFileDialog.FileName + "\"");
                }
                catch (Exception e)
                {
                    ShowInformationDialog("", Languages.ErrorMessageFileOperation, MessageBoxImage.Hand);
                }
            }
            else
            {
                // 保存ダイアログのキャンセル操作では一時ファイルを削除する
                File.Delete(player.screenshotFilePath);
            }
            // Reset whether the user saved or cancelled.
            if (player.screenshotStatus != DActionPlayer.ScreenshotStatus.NoOperation)
            {
                player.screenshotStatus = DActionPlayer.ScreenshotStatus.NoOperation;
            }
        }

        // 2点以上のスクリーンショットを撮ってPNGを結合させる処理
        private void OnScreenshotStatusOriginal(List<DActionPlayer> players)
        {
            // Invisible players count as finished, so only the visible ones gate the merge; until
            // the last one reports Succeeded or Failed nothing happens.
            if (players.All(player =>
            {
                if (!player.IsVisible) { return true; }

                var status = player.screenshotStatus;
                return (status == DActionPlayer.ScreenshotStatus.Succeeded ||
                        status == DActionPlayer.ScreenshotStatus.Failed);
            }) == false)
            {
                return;
            }

            // One visible failure cancels the whole merged screenshot. Temporary files of all
            // players in the list, visible or not, are removed and their statuses reset.
            if (players.Any(player =>
            {
                if (!player.IsVisible) { return false; }

                var status = player.screenshotStatus;
                return (status == DActionPlayer.ScreenshotStatus.Failed);
            }))
            {
                ShowInformationDialog(Languages.ErrorCommonTitle, Languages.ErrorMessageFailedScreenshot, MessageBoxImage.Hand);
                players.ForEach((player) =>
                {
                    if (File.Exists(player.screenshotFilePath))
                    {
                        File.Delete(player.screenshotFilePath);
                    }
                    if (player.screenshotStatus != DActionPlayer.ScreenshotStatus.NoOperation)
                    {
                        player.screenshotStatus = DActionPlayer.ScreenshotStatus.NoOperation;
                    }
                });

                return;
            }

            // The name comes from the first player that has a current file path, with ".MOV"
            // removed.
            string prefixName = Path.GetFileName(
                    players.Where(x => !string.IsNullOrEmpty(x.currentFilePath))
                           .Select(x => x.currentFilePath)
                           .FirstOrDefault())
                 .Replace(".MOV", "");

            // 画面出力ファイル選択ダイアログを開く
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // スクリーンショットを保存ファイル名の初期値は「録画中ファイル名_moment」のように
            // クリックされた位置に依存しない仕様で実装
            saveFileDialog.FileName = prefixName.Substring(0, prefixName.Length - 1) + "A" + "_moment";
            saveFileDialog.DefaultExt = "png";
            saveFileDialog.Filter = "Image Files (.png)|*.png";

            MainWindow mainWindow = this.GetWindow<MainWindow>();

            if (saveFileDialog.ShowDialog(mainWindow) == true)
            {
                try
                {
                    // Reads the three players' temporary images, so it must run before the cleanup
                    // loop below deletes them.
                    MergeScreenshot(saveFileDialog.FileName);

                    // 画像保存完了ダイアログ
                    ShowInformationDialog("", Languages.ScreenshotSuccess, MessageBoxImage.Asterisk);
                    // エクスプローラを開いて選択ファイルを表示
                    Process.Start("explorer.exe", "/select,\"" + saveFileDialog.FileName + "\"");
                }
                catch (Exception e)
                {
                    ShowInformationDialog("", Languages.ErrorMessageFileOperation, MessageBoxImage.Hand);
                }
            }

            // 一時ファイルを削除する
            players.ForEach((player) =>
            {
                if (File.Exists(player.screenshotFilePath))
                {
                    File.Delete(player.screenshotFilePath);
                }

                if (player.screenshotStatus != DActionPlayer.ScreenshotStatus.NoOperation)
                {
                    player.screenshotStatus = DActionPlayer.ScreenshotStatus.NoOperation;
                }
            });
        }

        // 複数フォーマットのスクリーンショットを連結させる処理
        private void MergeScreenshot(string filename)
        {
            string frontFilepath = _PlayerViewModel.MainPlayer.screenshotFilePath;
            string rearFilepath = _PlayerViewModel.RearPlayer.screenshotFilePath;
            string cabinFilepath = _PlayerViewModel.CabinPlayer.screenshotFilePath;

            bool isFrontValid = _PlayerViewModel.MainPlayer.IsVisible && _PlayerViewModel.HasMovieFront && !string.IsNullOrEmpty(frontFilepath);
            bool isRearValid = _PlayerViewModel.RearPlayer.IsVisible && _PlayerViewModel.HasMovieRear && !string.IsNullOrEmpty(rearFilepath);
            bool isCabinValid = _PlayerViewModel.CabinPlayer.IsVisible && _PlayerViewModel.HasMovieCabin && !string.IsNullOrEmpty(cabinFilepath);

            // True when the left column has at least one image; the cabin then starts to the right
            // of the wider of front and rear.
            bool isWidthCompressed = isFrontValid || isRearValid;

            System.Drawing.Bitmap frontBitmap = isFrontValid ? (new System.Drawing.Bitmap(frontFilepath)) : null;
            System.Drawing.Bitmap rearBitmap = isRearValid ? (new System.Drawing.Bitmap(rearFilepath)) : null;
            System.Drawing.Bitmap cabinBitmap = isCabinValid ? (new System.Drawing.Bitmap(cabinFilepath)) : null;

            int resultWidth = 0;
            int resultHeight = 0;

            // Width is the cabin plus the wider of front and rear, and height is the taller of the
            // cabin and the stacked column. For front and rear of 1920x1080 and a cabin of
            // 1440x1440, the canvas is 3360 by max(1440, 2160) = 2160.
            if (isWidthCompressed && isCabinValid)
            {
                int cabinAndFrontWidth = cabinBitmap.Width + (isFrontValid ? frontBitmap.Width : 0);
                int cabinAndRearWidth = cabinBitmap.Width + (isRearValid ? rearBitmap.Width : 0);
                resultWidth = cabinAndFrontWidth > cabinAndRearWidth ? cabinAndFrontWidth : cabinAndRearWidth;

                int cabinHeight = cabinBitmap.Height;
                int frontAndRearHeight = (isFrontValid ? frontBitmap.Height : 0) + (isRearValid ? rearBitmap.Height : 0);
                resultHeight = cabinHeight > frontAndRearHeight ? cabinHeight : frontAndRearHeight;
            }
            else if (isWidthCompressed && !isCabinValid)
            {
                // Without a cabin the canvas is as wide as the wider image and as tall as front
                // plus rear; for one 1920x1080 image it is just 1920x1080.
                int frontWidthSize = isFrontValid ? frontBitmap.Width : 0;
                int rearWidthSize = isRearValid ? rearBitmap.Width : 0;
                resultWidth = frontWidthSize > rearWidthSize ? frontWidthSize : rearWidthSize;

                int frontHeightSize = isFrontValid ? frontBitmap.Height : 0;
                int frontAndRearHeight = (isFrontValid ? frontBitmap.Height : 0) + (isRearValid ? rearBitmap.Height : 0);
                resultHeight = frontHeightSize > frontAndRearHeight ? frontHeightSize : frontAndRearHeight;
            }
            else
            {
                // With neither front nor rear valid the method returns at this point, so no file
                // is written even if a cabin image exists.
                return;
            }

            System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(resultWidth, resultHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap);
            // The black fill shows wherever images do not cover the canvas, such as beside a
            // narrower rear image or above and below a shorter cabin.
            g.FillRectangle(System.Drawing.Brushes.Black, g.VisibleClipBounds);

            if (isFrontValid)
            {
                int frontWidthStart = 0;
                // With a rear image the front sits at the top; alone it is centred, which works
                // out to y = 0 because the canvas height equals its own.
                int frontHeightStart = isRearValid ? 0 : (resultHeight - frontBitmap.Height) / 2;

                g.DrawImage(frontBitmap, frontWidthStart, frontHeightStart);
            }
            if (isRearValid)
            {
                int rearWidthStart = 0;
                // The rear goes directly under the front; in the earlier example it starts at y =
                // 1080.
                int rearHeightStart = isFrontValid ? frontBitmap.Height : (resultHeight - rearBitmap.Height) / 2;

                g.DrawImage(rearBitmap, rearWidthStart, rearHeightStart);
            }
            if (isCabinValid)
            {
                int frontWidthSize = isFrontValid ? frontBitmap.Width : 0;
                int rearWidthSize = isRearValid ? rearBitmap.Width : 0;
                int compressedWidth = frontWidthSize > rearWidthSize ? frontWidthSize : rearWidthSize;
                int cabinWidthStart = isWidthCompressed ? compressedWidth : 0;
                // In the earlier example the cabin is drawn at x = 1920 and y = (2160 - 1440) / 2
                // = 360.
                int cabinHeightStart = (resultHeight - cabinBitmap.Height) / 2;

                g.DrawImage(cabinBitmap, cabinWidthStart, cabinHeightStart);
            }

            g.Dispose();

            // The source images are disposed before the save, and each one's temporary file stays
            // in place until the caller deletes it.
            if (frontBitmap != null) { frontBitmap.Dispose(); }
            if (rearBitmap != null) { rearBitmap.Dispose(); }
            if (cabinBitmap != null) { cabinBitmap.Dispose(); }

            newBitmap.Save(filename, ImageFormat.Png);
            newBitmap.Dispose();
        }

        private void OnEncodingProgress()
        {
            // Progress is taken as a fraction and scaled to the dialog's 0 to 100 range.
            UpdateProgressDialog(_PlayerViewModel.Player.encodingProgress);
        }

        #endregion

        #region DelegateCommand

        private DelegateCommand _OnWindowClosed;
        public DelegateCommand OnWindowClosed
        {
            get
            {
                if (_OnWindowClosed == null)
                {
                    // Runs when the main window closes.
                    _OnWindowClosed = new DelegateCommand(() =>
                    {
                        // Pairs with the startup in OnContentRendered.
                        PlayerNative.DActionPlayerServiceShutdown();
                    });
                }

                return _OnWindowClosed;
            }
        }

        private DelegateCommand _OnEditMenuOpened;
        public DelegateCommand OnEditMenuOpened
        {
            get
            {
                if (_OnEditMenuOpened == null)
                {
                    // The enabled states are computed getters with no notification of their own,
                    // so they are refreshed each time the menu opens.
                    _OnEditMenuOpened = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("IsEnableDeleteFile");
                        RaisePropertyChanged("IsEnableBlur");
                    });
                }

                return _OnEditMenuOpened;
            }
        }

        private DelegateCommand _OnDisplayMenuOpened;
        public DelegateCommand OnDisplayMenuOpened
        {
            get
            {
                if (_OnDisplayMenuOpened == null)
                {
                    _OnDisplayMenuOpened = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("IsEnableDisplaySetting");
                    });
                }

                return _OnDisplayMenuOpened;
            }
        }

        private DelegateCommand _OnDisplayDateFormatMenuOpened;
        public DelegateCommand OnDisplayDateFormatMenuOpened
        {
            get
            {
                if (_OnDisplayDateFormatMenuOpened == null)
                {
                    // Refreshes the radio-style check marks from the stored settings each time the
                    // submenu opens.
                    _OnDisplayDateFormatMenuOpened = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("IsDisplayDateFormatYmdChecked");
                        RaisePropertyChanged("IsDisplayDateFormatMdyChecked");
                    });
                }

                return _OnDisplayDateFormatMenuOpened;
            }
        }

        private DelegateCommand _OnDisplayRootFolderMenuOpened;
        public DelegateCommand OnDisplayRootFolderMenuOpened
        {
            get
            {
                if (_OnDisplayRootFolderMenuOpened == null)
                {
                    _OnDisplayRootFolderMenuOpened = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("IsDisplayRootFolderDesktopChecked");
                        RaisePropertyChanged("IsDisplayRootFolderMyComputerChecked");
                    });
                }

                return _OnDisplayRootFolderMenuOpened;
            }
        }

        private DelegateCommand _OnDisplaySpeedFormatMenuOpened;
        public DelegateCommand OnDisplaySpeedFormatMenuOpened
        {
            get
            {
                if (_OnDisplaySpeedFormatMenuOpened == null)
                {
                    _OnDisplaySpeedFormatMenuOpened = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("IsDisplaySpeedFormatKphChecked");
                        RaisePropertyChanged("IsDisplaySpeedFormatMphChecked");
                    });
                }

                return _OnDisplaySpeedFormatMenuOpened;
            }
        }

        #endregion

        #region Encode progress dialog

        /// <summary>
        /// Non-null only while the encoding dialog exists; ShowProgressDialog uses it to ignore
        /// repeat requests.
        /// </summary>
        private ProgressDialog pEncodingProgressDialog;

        /// <summary>
        /// Shows the encoding dialog without blocking and disables the main window meanwhile.
        /// Cancelling the dialog asks the player to cancel recording. Nothing is shown if the main
        /// window cannot be found.
        /// </summary>
        private void ShowProgressDialog(string message)
        {
            // ダイアログが表示されている場合は処理しない
            if (pEncodingProgressDialog != null)
            {
                return;
            }

            MainWindow mainWindow = this.GetWindow<MainWindow>();

            if (mainWindow != null)
            {
                mainWindow.IsEnabled = false;
                pEncodingProgressDialog = new ProgressDialog()
                {
                    Minimum = 0,
                    Maximum = 100,
                    IsIndeterminate = false,
                    IsCancelable = true,
                    Owner = mainWindow,
                    Message = message
                };

                pEncodingProgressDialog.ProgressDialogCanceled += OnProgressDialogCanceled;
                pEncodingProgressDialog.Show();
            }
        }

        /// <summary>
        /// Force-closes the dialog and re-enables the window when a dialog exists. The player
        /// border is then always reset to its turquoise brush, and its thickness is set to 0 unless
        /// the privacy filter is on.
        /// </summary>
        private void CloseProgressDialog()
        {
            // ダイアログが存在する場合
            if (pEncodingProgressDialog != null)
            {
                pEncodingProgressDialog.ForceClose();

                MainWindow mainWindow = this.GetWindow<MainWindow>();

                if (mainWindow != null)
                {
                    mainWindow.IsEnabled = true;
                }
            }

            MainWindow window = this.GetWindow<MainWindow>();
            Border border = window.PlayerUserControl.WindowHostElement;
            border.BorderBrush = (SolidColorBrush)window.PlayerUserControl.FindResource("TurquoiseTileBrush");
            if (_PlayerViewModel.EnablePrivacyFilter == false)
            {
                border.BorderThickness = new Thickness(0.0);
            }
            // Cleared so the next encoding run creates a fresh dialog.
            pEncodingProgressDialog = null;
        }

        private void UpdateProgressDialog(float progress)
        {
            if (pEncodingProgressDialog != null)
            {
                // The progress is truncated, so 0.375 becomes 37.
                pEncodingProgressDialog.Value = (int)(progress * 100);
            }
        }

        private void OnProgressDialogCanceled(object sender, EventArgs e)
        {
            // The outcome arrives later as a Canceled recording status, which closes the dialog.
            _PlayerViewModel.Player.cancelRecording();
        }

        #endregion

        /// <summary>
        /// Central reaction to this view model's own property changes, after the base handling.
        /// Categories updates the list height, SelectedCategory refetches files and raises
        /// OnCategoryChanged, and SelectedFile builds a new player for the selection.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            MainWindowViewModel instance = sender as MainWindowViewModel;

            switch (e.PropertyName)
            {
                case "Categories":
                    ObservableCollection<Category> categories = instance.Categories;
                    CategoryListHeight = categories != null ? categories.Count() * CategoryCellHeight : 0;
                    break;
                case "SelectedCategory":
                    FetchFiles(instance.SelectedCategory);
                    NotifyCategoryChanged();
                    break;
                case "SelectedFile":
                    SelectFile(instance.SelectedFile, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handler passed to the player control in CreatePlayerInstance; the sender is the player
        /// raising the change, and it routes each property name to the matching update.
        /// </summary>
        protected void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "currentFilePath":
                    UpdateCurrentFileSelection(sender);
                    break;
                case "currentPosition":
                    UpdateCurrentPosition();
                    break;
                case "Player.WheelEvent":
                    UpdateWheelEvent();
                    break;
                case "Player.ScreenRecordingStatus":
                    OnScreenRecordingStatus();
                    break;
                case "Player.EncodingProgress":
                    OnEncodingProgress();
                    break;
                case "Player.ScreenshotStatus":
                    // Starts from the main, rear and cabin players and drops any whose mapping
                    // view has no matching movie: panorama goes with the cabin movie, and the
                    // front and rear bypass views with the front and rear movies. Other mapping
                    // types are kept.
                    List<DActionPlayer> players = new List<DActionPlayer> {
                        _PlayerViewModel.MainPlayer, _PlayerViewModel.RearPlayer,
                        _PlayerViewModel.CabinPlayer
                    };
                    List<DActionPlayer> notFileList = new List<DActionPlayer>();

                    foreach (DActionPlayer player in players)
                    {
                        switch (player.tableType)
                        {
                            case MappingTableType.Panorama:
                                if (_PlayerViewModel.HasMovieCabin == false)
                                {
                                    notFileList.Add(player);
                                }
                                break;
                            case MappingTableType.BypassFront:
                                if (_PlayerViewModel.HasMovieFront == false)
                                {
                                    notFileList.Add(player);
                                }
                                break;
                            case MappingTableType.BypassRear:
                                if (_PlayerViewModel.HasMovieRear == false)
                                {
                                    notFileList.Add(player);
                                }
                                break;
                            default:
                                break;
                        }

                    }

                    players.RemoveAll(x => notFileList.Contains(x));

                    // More than one visible player left means a merged screenshot; otherwise the
                    // single visible player, if any, is handled alone.
                    if (players.Where(player => { return player.IsVisible; }).Count() > 1)
                    {
                        OnScreenshotStatusOriginal(players);
                    }
                    else
                    {
                        players.ForEach(player =>
                            {
                                if (player.IsVisible) { OnScreenshotStatus(player); }
                            }
                        );
                    }
                    break;
                default:
                    break;
            }
        }

        #region PublicEvent

        /// <summary>
        /// Every event below starts with an empty delegate so raising it never meets a null
        /// handler.
        /// </summary>
        public event EventHandler<EventArgs> OnCheckVersionInfo = delegate { };
        /// <summary>
        /// Asks the view to run the application version check, which replies through
        /// OnGetVersionInfoCompleted.
        /// </summary>
        public void CheckVersionInfo()
        {
            OnCheckVersionInfo(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnCheckFirmwareVersionInfo = delegate { };
        /// <summary>
        /// Asks the view to run the firmware version check, which replies through
        /// OnGetFirmwareVersionInfoCompleted.
        /// </summary>
        public void CheckFirmwareVersionInfo()
        {
            OnCheckFirmwareVersionInfo(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnOpenVersionUpDialog = delegate { };
        public void OpenVersionUpDialog()
        {
            OnOpenVersionUpDialog(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnOpenFirmwareVersionUpDialog = delegate { };
        public void OpenFirmwareVersionUpDialog()
        {
            OnOpenFirmwareVersionUpDialog(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnOpenFileDialog = delegate { };
        /// <summary>
        /// Reopens the last folder when it is stored and still exists on disk; otherwise it asks
        /// the view for the folder dialog, whose result comes back through OnFolderSelected.
        /// </summary>
        public void OpenFileDialogIfNeeded()
        {
            string lastSelectedFolderPath = UserSettings.GetLastSelectedFolderPath();
            if (string.IsNullOrEmpty(lastSelectedFolderPath) == false)
            {
                if (System.IO.Directory.Exists(lastSelectedFolderPath))
                {
                    LoadFolder(lastSelectedFolderPath);
                    return;
                }
            }
            OnOpenFileDialog(this, new EventArgs());
        }

        public event EventHandler<ListBoxItemChangeEventArgs> OnListItemSelected = delegate { };
        /// <summary>
        /// Raised from the SelectedFile setter with the new item, which may be null.
        /// </summary>
        public void NotifyListItemSelected(FileData data)
        {
            ListBoxItemChangeEventArgs args = new ListBoxItemChangeEventArgs();
            args.data = data;

            OnListItemSelected(this, args);
        }

        public event EventHandler<ListBoxItemChangeEventArgs> OnListHeaderSelected = delegate { };
        /// <summary>
        /// Raised by SelectRno with the item whose group was loaded.
        /// </summary>
        public void NotifyListHeaderSelected(FileData data)
        {
            ListBoxItemChangeEventArgs args = new ListBoxItemChangeEventArgs();
            args.data = data;

            OnListHeaderSelected(this, args);
        }

        public event EventHandler<EventArgs> OnCategoryChanged = delegate { };
        public void NotifyCategoryChanged()
        {
            OnCategoryChanged(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnListItemChanged = delegate { };
        public void NotifyListItemChanged()
        {
            OnListItemChanged(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnDisplayDateFormatChanged = delegate { };
        /// <summary>
        /// Raised after a date format change, before the list is rebuilt below.
        /// </summary>
        public void DisplayDateFormatChanged()
        {
            OnDisplayDateFormatChanged(this, new EventArgs());
            // The collection is rebuilt so the list redraws its dates in the new format. Before a
            // folder is loaded there is no list to redraw.
            Files = _AllFiles == null ? null : new ObservableCollection<FileData>(_AllFiles);  // 一覧を更新
        }

        public event EventHandler<EventArgs> OnDisplaySpeedFormatChanged = delegate { };
        public void DisplaySpeedFormatChanged()
        {
            OnDisplaySpeedFormatChanged(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnDeleteFileShortCut = delegate { };
        public void NotifyDeleteFileShortCut()
        {
            OnDeleteFileShortCut(this, new EventArgs());
        }

        public event EventHandler<EventArgs> OnBlurShortCut = delegate { };
        public void NotifyBlurShortCut()
        {
            OnBlurShortCut(this, new EventArgs());
        }

        #endregion

        /// <summary>
        /// Needs the main window's player control to exist, and registers OnPlayerPropertyChanged
        /// and this object as the playback delegate. The startup chain calls it before any folder
        /// is loaded.
        /// </summary>
        public void CreatePlayerInstance()
        {
            PlayerUserControl playerUserControl = this.GetWindow<MainWindow>().PlayerUserControl;
            playerUserControl.CreatePlayerInstance(this.OnPlayerPropertyChanged,this);
        }

        /// <summary>
        /// Builds the category list for a folder. With no files it returns the shared default list;
        /// otherwise "All" comes first, then each template whose folder type occurs among the movie
        /// files, in template order.
        /// </summary>
        public ObservableCollection<Category> GetCategories(List<FileData> files)
        {
            if (files == null || files.Count() == 0)
            {
                return DefaultCategories;
            }

            // Reduced to the distinct folder types present, so several files in the event folder
            // still produce one Event category.
            var folders = files
                            // 「ママまもる」と「予約待機」はカテゴリ、一覧に表示しない
                            .Where(x => { return (x.RecType != (int)RecType.NONE) && (x.FileType == (int)FileType.MOVIE); })
                            .OrderBy(x => x.RecType)
                            .Select(x => new { FolderType = x.FolderType })
                            .Distinct();

            // The join keeps a template once for each matching folder type, and the distinct step
            // above guarantees at most one match.
            var categories = CategoryTemplates
                .Join(folders,
                      x => new { FolderType = x.FolderType },
                      y => new { FolderType = (FolderType)y.FolderType },
                      (x, y) => x).ToList();

            // "All" is added regardless of which templates matched.
            categories.Insert(0, CategoryAll);

            return new ObservableCollection<Category>(categories);
        }

        /// <summary>
        /// Returns the files of the same file type, record type and date as the given one, from its
        /// time onward, sorted for display. A null input gives null; an empty list or a missing
        /// date or time gives a list holding just that file.
        /// </summary>
        private List<FileData> GetFileSection(FileData fileData)
        {
            if (fileData == null)
            {
                return null;
            }

            if ((_Files?.Count ?? 0) == 0 ||
                string.IsNullOrEmpty(fileData?.RecDateForSort) ||
                string.IsNullOrEmpty(fileData?.RecTimeForSort))
            {
                return new List<FileData> { fileData };
            }

            /*
              RecDateForSortと等しいのものから取得して、
              1.RecDateForSortで降順して、
              2.FileTypeて昇順して、
              3.RecTypeて昇順して、
              4.RecTimeForSortて昇順して、
              5.FileNameて昇順するため(REC_TIME_FOR_SORTが同じ場合は一般,Cabin,Rear)
            */
            return _Files
                .Where(a => 
                    { 
                        if (a.FileType == fileData.FileType && a.RecType == fileData.RecType)
                        {
                            if (a.RecDateForSort?.Equals(fileData.RecDateForSort) ?? false)
                            {
                                // A null time in a candidate counts as earlier and is excluded.
                                // For a selected time of 101500, candidates at 101500 and 102000
                                // are kept and 100000 is dropped.
                                return (a.RecTimeForSort?.CompareTo(fileData.RecTimeForSort) ?? -1) >= 0;
                            }
                        }
                        return false;
                    }
                )
                .OrderByDescending(a => a.RecDateForSort).ThenBy(a => a.FileType)
                .ThenBy(a => a.RecType).ThenBy(a => a.RecTimeForSort).ThenBy(a => a.FileName).ToList();
        }

        /// <summary>
        /// Same-date files of every type, sorted by type, record type, time and name, returned from
        /// the given file's position to the end. With the file third of five, the last three come
        /// back.
        /// </summary>
        private List<FileData> GetFileSectionAllType(FileData fileData)
        {
            if (fileData == null)
            {
                return null;
            }

            if ((_Files?.Count ?? 0) == 0 ||
                string.IsNullOrEmpty(fileData?.RecDateForSort) ||
                string.IsNullOrEmpty(fileData?.RecTimeForSort))
            {
                return new List<FileData> { fileData };
            }

            List<FileData> files = _Files
                .Where(a => { return (a.RecDateForSort?.Equals(fileData.RecDateForSort) ?? false); })
                .OrderBy(a => a.FileType).ThenBy(a => a.RecType)
                .ThenBy(a => a.RecTimeForSort).ThenBy(a => a.FileName).ToList();

            int index = files.IndexOf(fileData);
            return files.GetRange(index, files.Count() - index);
        }

        /// <summary>
        /// Collapses movie files to the earliest-timed file per group number, followed by every
        /// file whose type value is 1. A group recorded at 10:00 and 10:05 shows only the 10:00
        /// file. Groups keep the order of their earliest times.
        /// </summary>
        private List<FileData> GetGroupingFiles()
        {
            if (_AllFiles == null || _AllFiles.Count == 0)
            {
                return null;
            }

            // 一般映像はDrivingGroupNoの最若番目の情報のみ表示
            List<FileData> general = _AllFiles
                .Where(a => { return (a.FileType == (int)FileType.MOVIE); })
                .OrderBy(x => x.RecTimeForSort)
                .GroupBy(x => x.DrivingGroupNo)
                .Select(x => x.First()).ToList();

            List<FileData> other = _AllFiles
                .Where(a => { return (a.FileType == 1); })
                .ToList();

            return general.Concat(other).ToList();
        }

        /// <summary>
        /// Returns the first list entry whose main, front or rear path equals the given one, so a
        /// path reported by any of the views finds its entry.
        /// </summary>
        private FileData FindFileData(string filePath)
        {
            if (_Files == null)
            {
                return null;
            }

            foreach (FileData file in _Files)
            {
                if (file.FilePath?.CompareTo(filePath) == 0)
                {
                    return file;
                }
                if (file.FrontFilePath?.CompareTo(filePath) == 0)
                {
                    return file;
                }
                if (file.RearFilePath?.CompareTo(filePath) == 0)
                {
                    return file;
                }
            }

            return null;
        }

        #region Delete File

        /// <summary>
        /// Deletes the given entries on a background thread behind a non-cancelable progress
        /// dialog. Failed names are collected into one message. Any failure leads to a full folder
        /// reload; otherwise only the current category is queried again.
        /// </summary>
        public void DeleteFiles(List<FileData> files)
        {
            ProgressDialog progressDialog = new ProgressDialog();
            progressDialog.Message = Languages.ProgressDialogMessageDeleteFiles;
            progressDialog.IsIndeterminate = false;
            progressDialog.IsCancelable = false;
            progressDialog.Owner = this.GetWindow<MainWindow>();

            List<string> errorFiles = new List<string>();
            bool hasError = false;

            // 別スレッドでファイル削除処理
            progressDialog.ShowDialogWithProgressAction(
                (cToken) =>
                {
                    foreach (FileData fileData in files)
                    {
                        // The playlist is cleared before deleting the entry that is currently
                        // selected.
                        if (SelectedFile == fileData)
                        {
                            _PlayerViewModel.Player.clearPlayList();
                        }
                        // The OR keeps hasError true once any entry has failed, while every entry
                        // is still attempted.
                        hasError |= !DeleteFileData(fileData, errorFiles);
                    }
                });

            if (errorFiles.Count > 0)
            {
                var message = new StringBuilder();
                message.AppendLine(Languages.ErrorMessageDeleteFile);
                foreach (String errorMessage in errorFiles)
                {
                    message.AppendLine(errorMessage);
                }
                string title = Languages.ErrorCommonTitle;
                ShowInformationDialog(title, message.ToString(), MessageBoxImage.Hand);
            }

            if (hasError)
            {
                // ファイル削除に失敗した場合はフォルダを再読み込みする
                LoadFolder(UserSettings.GetLastSelectedFolderPath());
            }
            else
            {
                FetchFiles(SelectedCategory);
            }
        }

        /// <summary>
        /// Deletes an entry's files in order: front, then main, then rear. It stops at the first
        /// failure, so later files and the database row are kept. If the rear delete fails, front
        /// and main are gone but the row is kept. The row is removed only after all three deletes
        /// succeed.
        /// </summary>
        private bool DeleteFileData(FileData fileData, List<string> errorFiles)
        {
            // 前方録画ファイルを削除
            if (!DeleteFile(fileData.FrontFilePath))
            {
                errorFiles.Add(fileData.FrontFileName);
                return false;
            }

            // カメラ単体ビューア再生用ファイルを削除
            if (!DeleteFile(fileData.FilePath))
            {
                errorFiles.Add(fileData.FileName);
                return false;
            }

            // 後方録画ファイルを削除
            if (!DeleteFile(fileData.RearFilePath))
            {
                errorFiles.Add(fileData.RearFileName);
                return false;
            }

            // メタファイルを削除 (named after any view of the recording; FilePath is empty without a cabin view)
            string filepath = new[] { fileData.FilePath, fileData.FrontFilePath, fileData.RearFilePath }.First(p => !string.IsNullOrEmpty(p));
            // Only paths ending in ".MOV" have a log file derived from them.
            if (filepath.Substring(filepath.Length - 4) == ".MOV")
            {
                // Drops the extension and the one character before it: "ABCx.MOV" becomes
                // "ABC.LOG", so any view's path yields the same log name. A failed log delete does
                // not change the result.
                string metafilePath = filepath.Substring(0, filepath.Length - 5) + ".LOG";
                if (File.Exists(metafilePath))
                {
                    DeleteFile(metafilePath);
                }
            }

            try
            {
                // The result of the database delete becomes the entry's result, and an exception
                // there counts as failure.
                return DBManager.DeleteFiles(new List<int> { fileData.Id });
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// An empty path counts as success, and FileInfo.Delete does not throw for a missing file,
        /// so an already missing file also succeeds. Only an exception from the delete returns
        /// false.
        /// </summary>
        private bool DeleteFile(string path)
        {
            //ファイルが存在しない
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }

            FileInfo fileInfo = new FileInfo(path);
            try
            {
                fileInfo.Delete();
            }
            catch (Exception e)
            {
                return false;
            } 

            return true;
        }

        #endregion

        #region DActionPlayer.PlaybackDelegate

        // 次の再生対象の動画がない場合はTrueを返す
        bool DActionPlayer.PlaybackDelegate.ShouldCompleteThePlayback()
        {
            // プレイヤー側でScreenRecordingを開始している場合は再生対象を次へと進めない
            if (_PlayerViewModel.Player.screenRecordingStatus != DActionPlayer.ScreenRecordingStatus.NoOperation)
            {
                // While a screen recording is active, playback is not advanced to another file.
                return false;
            }

            // プレイリスト内の次の動画を再生する
            if (Settings.Default.EnableContinuousPlay == true)
            {
                // Starts as true so that every early exit below ends playback.
                bool ret = true;

                // 再生対象を取得
                ItemCollection items = this.GetWindow<MainWindow>().FileListBox.Items;

                // 再生対象のindexを取得
                int currentIndex = -1;
                FileData currentFile = null;
                FileData nextFile = null;

                // 再生中の項目を取得
                currentFile = items.CurrentItem as FileData;
                if (currentFile == null)
                {
                    return ret;
                }

                // 再生中の項目のindexを取得
                currentIndex = items.IndexOf(currentFile);
                if (currentIndex == -1)
                {
                    return ret;
                }

                // 次に再生できるファイルを検索する
                for (int index = currentIndex + 1; index < items.Count; index++)
                {
                    FileData file = items[index] as FileData;
                    if (file.RecDateForSort == currentFile.RecDateForSort && file.FileType == (int)FileType.MOVIE)
                    {
                        // 同じ日付の動画ファイルが見つかったため、ここで検索終了
                        nextFile = file;
                        break;
                    }
                }

                // 次に再生するファイルがないため、再生終了
                if (nextFile == null)
                {
                    return ret;
                }

                ret = false;

                // 再生対象に変更があればファイルを開く
                if (nextFile.DrivingGroupNo != currentFile.DrivingGroupNo)
                {
                    // Rnoが変更された場合
                    SelectRno(nextFile, true);
                }
                else
                {
                    // Rnoが変更されていない場合
                    SelectFile(nextFile, true);
                }

                return ret;
            }

            // With continuous play off, every file ends playback.
            return true;
        }

        #endregion

        #region SelectedFile

        /// <summary>
        /// Rnoが切り替わった場合の動作
        /// </summary>
        private void SelectRno(FileData fileData, Boolean playWhenOpened)
        {
            // Takes all files of the same group number and date from the current category's list,
            // ordered by time, so the player gets the whole group as one playlist.
            List<FileData> fileDataList = _AllFiles
                    .Where(a => { return a.DrivingGroupNo == fileData.DrivingGroupNo && a.RecDateForSort == fileData.RecDateForSort; })
                    .OrderBy(a => a.RecTimeForSort)
                    .ToList();

            List<string> messages = new List<string>();

            // Missing files are only reported; the group is still handed to the player.
            foreach (FileData item in fileDataList)
            {
                if (item != null)
                {
                    // 何らかのエラーがあっても一旦再生してみる
                    if (!string.IsNullOrEmpty(item.FrontFilePath) && !File.Exists(item.FrontFilePath))
                    {
                        messages.Add(string.Format(Languages.ErrorMessageMetadataNotfound, item.FrontFilePath));
                    }
                    if (!string.IsNullOrEmpty(item.FilePath) && !File.Exists(item.FilePath))
                    {
                        messages.Add(string.Format(Languages.ErrorMessageMetadataNotfound, item.FilePath));
                    }
                    if (!string.IsNullOrEmpty(item.RearFilePath) && !File.Exists(item.RearFilePath))
                    {
                        messages.Add(string.Format(Languages.ErrorMessageMetadataNotfound, item.RearFilePath));
                    }
                }
            }

            if (messages?.Count > 0)
            {
                string title = Languages.ErrorCommonTitle;
                var message = new StringBuilder();
                message.AppendLine(Languages.ErrorMessageSkippedFile);
                message.AppendLine("");
                foreach (String errorMessage in messages)
                {
                    message.AppendLine(errorMessage);
                }

                ShowInformationDialog(title, message.ToString(), MessageBoxImage.Hand);
            }

            PlayerUserControlViewModel playerViewModel = null;

            if (PlayerViewModel == null)
            {
                playerViewModel = new PlayerUserControlViewModel(fileDataList, false, playWhenOpened);
            }
            else
            {
                // The current player view model is passed in when one exists, and the setter then
                // disposes it.
                playerViewModel = new PlayerUserControlViewModel(fileDataList, false, playWhenOpened, PlayerViewModel);
            }

            PlayerViewModel = playerViewModel;

            // The map starts at the group's first file and gets the whole group; the chosen file
            // belongs to this list because it matches its own group number and date.
            MapViewModel = new MapUserControlViewModel(fileDataList[0], fileDataList.ToArray());

            // Tells the view which header was selected after the players have been rebuilt.
            NotifyListHeaderSelected(fileData);
        }

        /// <summary>
        /// 通常のファイルが切り替わった場合の動作
        /// </summary>
        private void SelectFile(FileData fileData, Boolean playWhenOpened)
        {
            // Runs for a single entry. A null entry skips the checks and produces an empty player,
            // which is how the constructor builds its initial state.
            if (fileData != null)
            {
                // 何らかのエラーがあっても一旦再生してみる
                List<string> messages = new List<string>();

                if (!string.IsNullOrEmpty(fileData.FrontFilePath) && !File.Exists(fileData.FrontFilePath))
                {
                    messages.Add(string.Format(Languages.ErrorMessageMetadataNotfound, fileData.FrontFilePath));
                }
                if (!string.IsNullOrEmpty(fileData.FilePath) && !File.Exists(fileData.FilePath))
                {
                    messages.Add(string.Format(Languages.ErrorMessageMetadataNotfound, fileData.FilePath));
                }
                if (!string.IsNullOrEmpty(fileData.RearFilePath) && !File.Exists(fileData.RearFilePath))
                {
                    messages.Add(string.Format(Languages.ErrorMessageMetadataNotfound, fileData.RearFilePath));
                }

                if (messages?.Count > 0)
                {
                    string title = Languages.ErrorCommonTitle;
                    var message = new StringBuilder();
                    message.AppendLine(Languages.ErrorMessageSkippedFile);
                    message.AppendLine("");
                    foreach (String errorMessage in messages)
                    {
                        message.AppendLine(errorMessage);
                    }

                    ShowInformationDialog(title, message.ToString(), MessageBoxImage.Hand);
                }
            }

            // The player always receives a one-item list, even when the item is null.
            List<FileData> files = new List<FileData>();
            files.Add(fileData);

            PlayerUserControlViewModel playerViewModel = null;

            if (PlayerViewModel == null)
            {
                playerViewModel = new PlayerUserControlViewModel(files, false, playWhenOpened);
            }
            else
            {
                playerViewModel = new PlayerUserControlViewModel(files, false, playWhenOpened, PlayerViewModel);
            }

            PlayerViewModel = playerViewModel;

            // The map gets only the one file and no group list.
            MapViewModel = new MapUserControlViewModel(fileData, null);
        }

        #endregion
    }
}
