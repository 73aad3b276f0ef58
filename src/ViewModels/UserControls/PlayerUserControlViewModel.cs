/*
 * Holds the playlist and the display state shared by the main, rear and cabin players, and turns
 * the player buttons into notifications. Commands and settings raise names such as "Player.Play"
 * or "Player.Seek", and the view carries them out on the players; the changes of the followed
 * player come back through OnPlayerPropertyChanged and are raised again under this model's
 * property names. The players ask for their playlists through GetPlaylistFilepaths. The
 * equirectangular export hands a DActionEncoder this model as its callback, and both callbacks
 * pass their work to a dispatcher before touching the dialog or the export fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using DAction360D.Common;
using DAction360D.Common.Commands;
using DAction360D.Models.DataBase;
using DAction360D.Player;
using DAction360D.Properties;
using DAction360D.Utils;
using DAction360D.Views;
using Microsoft.Win32;

namespace DAction360D.ViewModels.UserControls
{
    /// <summary>
    /// The files the three players play and the state of the player controls. The view
    /// (PlayerUserControl) acts on the property names this model raises.
    /// </summary>
    class PlayerUserControlViewModel : ViewModelBase, DActionPlayer.PlaylistSource, DActionEncoderCallback
    {
        /// <summary>
        /// The playlist; one null when nothing is selected.
        /// </summary>
        public List<FileData> _Files;

        /// <param name="files">the playlist</param>
        /// <param name="isSection">every caller passes false: the list is played as given</param>
        /// <param name="playWhenOpened">start playing once the files are open</param>
        public PlayerUserControlViewModel(List<FileData> files, bool isSection, bool playWhenOpened)
        {
            // A null playlist becomes a list holding one null, so FileData starts null, every
            // HasMovie flag is false and GetPlaylistFilepaths returns an empty array.
            _Files = files ?? new List<FileData> { null };
            _FileData = _Files.FirstOrDefault();
            PlayWhenOpened = playWhenOpened;
        }

        /// <summary>
        /// Takes over the players, the view mode and the display choices of the previous model.
        /// </summary>
        public PlayerUserControlViewModel(List<FileData> files, bool isSection, bool playWhenOpened, PlayerUserControlViewModel previous)
            : this(files, isSection, playWhenOpened)
        {
            // Going through the setters subscribes this model to each player's PropertyChanged, so
            // the shared players report to the new model.
            MainPlayer = previous.MainPlayer;
            RearPlayer = previous.RearPlayer;
            CabinPlayer = previous.CabinPlayer;
            // With no file shown there is no player, so deletion stays disabled.
            Player = _FileData == null ? null : previous.Player;
            // The display choices go straight to the backing fields, so no change notification is
            // raised while the model is being built.
            _SelectMovie = previous.SelectMovie;
            _DispSpeedLabel = previous.DispSpeedLabel;
            _DispTimeLabel = previous.DispTimeLabel;
            _EnablePrivacyFilter = previous.EnablePrivacyFilter;
            _PrivacyFilterValue = previous.PrivacyFilterValue;
        }

        #region Players

        private DActionPlayer _MainPlayer;
        /// <summary>
        /// Each player setter moves the PropertyChanged subscription through ReplacePlayer and
        /// raises nothing itself.
        /// </summary>
        public DActionPlayer MainPlayer
        {
            get { return _MainPlayer; }
            set { ReplacePlayer(ref _MainPlayer, value); }
        }

        private DActionPlayer _RearPlayer;
        public DActionPlayer RearPlayer
        {
            get { return _RearPlayer; }
            set { ReplacePlayer(ref _RearPlayer, value); }
        }

        private DActionPlayer _CabinPlayer;
        public DActionPlayer CabinPlayer
        {
            get { return _CabinPlayer; }
            set { ReplacePlayer(ref _CabinPlayer, value); }
        }

        private DActionPlayer _Player;
        /// <summary>
        /// The player whose speed, position and state the controls show.
        /// </summary>
        public DActionPlayer Player
        {
            get { return _Player; }
            set
            {
                // Changing the followed player also raises IsPlaying and CurrentPlaySpeed, since
                // both read from Player; assigning the same player raises nothing.
                if (_Player != value)
                {
                    _Player = value;
                    RaisePropertyChanged("Player");
                    RaisePropertyChanged("IsPlaying");
                    RaisePropertyChanged("CurrentPlaySpeed");
                }
            }
        }

        private void ReplacePlayer(ref DActionPlayer field, DActionPlayer value)
        {
            // Assigning the player a field already holds returns here, so setting MainPlayer to
            // its current value adds no second handler.
            if (field == value)
            {
                return;
            }
            if (field != null)
            {
                // The old player is unhooked before the field changes, so it stops calling this
                // model.
                field.PropertyChanged -= OnPlayerPropertyChanged;
            }
            field = value;
            if (field != null)
            {
                field.PropertyChanged += OnPlayerPropertyChanged;
            }
        }

        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the player the controls follow is shown.
            if (sender != _Player)
            {
                return;
            }
            // The player raises lower-case names; each one is raised again as the name of the
            // property here that reads it.
            switch (e.PropertyName)
            {
                case "isRecording":
                    // A change of recording state raises RenderSettings as well, the same name the
                    // label and filter settings raise.
                    RaisePropertyChanged("IsRecording");
                    RaisePropertyChanged("RenderSettings");
                    break;
                case "currentPlaySpeed":
                    RaisePropertyChanged("CurrentPlaySpeed");
                    break;
                case "isPlaying":
                // Both a play flag change and a status change can alter IsPlaying.
                case "playerStatus":
                    RaisePropertyChanged("IsPlaying");
                    break;
                case "currentPosition":
                    // Follows playback; only a move by the user seeks the players.
                    _PlayerSeek = _Player.currentPosition;
                    // The field is written directly rather than through PlayerSeek, so only
                    // "PlayerSeek" is raised and "Player.Seek" is not.
                    RaisePropertyChanged("PlayerSeek");
                    break;
            }
        }

        public override void Dispose()
        {
            // Clearing the players through their setters removes this model's handlers, so the
            // players' events no longer reach this model.
            MainPlayer = null;
            RearPlayer = null;
            CabinPlayer = null;
            base.Dispose();
        }

        #endregion

        #region Files

        private FileData _FileData;
        /// <summary>
        /// The file that is playing now.
        /// </summary>
        public FileData FileData
        {
            get { return _FileData; }
        }

        /// <summary>
        /// Switches the shown file without touching the playlist or the players, and raises every
        /// property derived from FileData.
        /// </summary>
        public void UpdateFileData(FileData fileData)
        {
            _FileData = fileData;
            RaisePropertyChanged("FileData");
            RaisePropertyChanged("HasMovieReading");
            RaisePropertyChanged("HasMovieOriginal");
            RaisePropertyChanged("HasMovieFront");
            RaisePropertyChanged("HasMovieCabin");
            RaisePropertyChanged("HasMovieRear");
        }

        public bool HasMovieReading => FileData != null;

        /// <summary>
        /// True when any of the three views has a file.
        /// </summary>
        public bool HasMovieOriginal => HasMovieFront || HasMovieCabin || HasMovieRear;

        public bool HasMovieFront => !string.IsNullOrEmpty(FileData?.FrontFilePath);

        /// <summary>
        /// FilePath is the cabin recording; ExportEquirectangular collects these paths as its
        /// input.
        /// </summary>
        public bool HasMovieCabin => !string.IsNullOrEmpty(FileData?.FilePath);

        public bool HasMovieRear => !string.IsNullOrEmpty(FileData?.RearFilePath);

        /// <summary>
        /// The length of the playlist in milliseconds, the seek bar's maximum.
        /// </summary>
        public long PlaylistDuration => _Files.Sum(file => file?.PlaybackDurationMillis ?? 0);

        public bool PlayWhenOpened { get; private set; }

        #endregion

        #region View settings

        /// <summary>
        /// Original, the default, shows every view; the recording command refuses it. A change also
        /// raises TableType.
        /// </summary>
        private MappingTableType _SelectMovie = MappingTableType.Original;
        public MappingTableType SelectMovie
        {
            get { return _SelectMovie; }
            set
            {
                if (_SelectMovie != value)
                {
                    _SelectMovie = value;
                    RaisePropertyChanged("SelectMovie");
                    RaisePropertyChanged("TableType");
                }
            }
        }

        /// <summary>
        /// Without a player the controls show paused, not recording, and a speed of 1.0.
        /// </summary>
        public bool IsPlaying => Player?.isPlaying ?? false;

        public bool IsRecording
        {
            get
            {
                var status = Player?.screenRecordingStatus;
                // Encoding counts as recording, so the record command starts nothing while a
                // stopped recording is still being encoded.
                return status == DActionPlayer.ScreenRecordingStatus.InProgressRecording ||
                       status == DActionPlayer.ScreenRecordingStatus.InProgressEncoding;
            }
        }

        public float CurrentPlaySpeed => Player?.currentPlaySpeed ?? 1.0f;

        /// <summary>
        /// Each display choice below raises RenderSettings besides its own name, and only when its
        /// value really changes.
        /// </summary>
        private bool _EnablePrivacyFilter;
        public bool EnablePrivacyFilter
        {
            get { return _EnablePrivacyFilter; }
            set
            {
                if (_EnablePrivacyFilter != value)
                {
                    _EnablePrivacyFilter = value;
                    RaisePropertyChanged("EnablePrivacyFilter");
                    RaisePropertyChanged("RenderSettings");
                }
            }
        }

        /// <summary>
        /// Starts at the middle of the slider, 0.5.
        /// </summary>
        private float _PrivacyFilterValue = 0.5f;
        /// <summary>
        /// The strength slider, from 0 to 1.
        /// </summary>
        public float PrivacyFilterValue
        {
            get { return _PrivacyFilterValue; }
            set
            {
                if (_PrivacyFilterValue != value)
                {
                    _PrivacyFilterValue = value;
                    RaisePropertyChanged("PrivacyFilterValue");
                    RaisePropertyChanged("RenderSettings");
                }
            }
        }

        /// <summary>
        /// The strength is the block scale that the renderer's privacy filter takes.
        /// </summary>
        public float PrivacyFilterScale => PrivacyFilterValue;

        /// <summary>
        /// Both labels start shown; the screenshot command passes them to takeScreenshot, so they
        /// decide what is stamped into the picture.
        /// </summary>
        private bool _DispSpeedLabel = true;
        public bool DispSpeedLabel
        {
            get { return _DispSpeedLabel; }
            set
            {
                if (_DispSpeedLabel != value)
                {
                    _DispSpeedLabel = value;
                    RaisePropertyChanged("DispSpeedLabel");
                    RaisePropertyChanged("RenderSettings");
                }
            }
        }

        private bool _DispTimeLabel = true;
        public bool DispTimeLabel
        {
            get { return _DispTimeLabel; }
            set
            {
                if (_DispTimeLabel != value)
                {
                    _DispTimeLabel = value;
                    RaisePropertyChanged("DispTimeLabel");
                    RaisePropertyChanged("RenderSettings");
                }
            }
        }

        private int _Gamma;
        public int Gamma
        {
            get { return _Gamma; }
            set
            {
                // Unlike the other settings, Gamma raises on every set, equal or not, and signals
                // "Player.Gamma"; the export also hands its value to the encoder.
                _Gamma = value;
                RaisePropertyChanged("Gamma");
                RaisePropertyChanged("Player.Gamma");
            }
        }

        private long _PlayerSeek;
        /// <summary>
        /// The seek bar's position in milliseconds; the user moving it seeks the players.
        /// </summary>
        public long PlayerSeek
        {
            get { return _PlayerSeek; }
            set
            {
                // A change raises "Player.Seek", which the view turns into a seek; setting the
                // same position raises nothing.
                if (_PlayerSeek != value)
                {
                    _PlayerSeek = value;
                    RaisePropertyChanged("PlayerSeek");
                    RaisePropertyChanged("Player.Seek");
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on its first read and cached; the button commands only raise a
        /// "Player." name and leave the action on the players to the view.
        /// </summary>
        private DelegateCommand _OnPlayButtonClicked;
        public DelegateCommand OnPlayButtonClicked
        {
            get
            {
                if (_OnPlayButtonClicked == null)
                {
                    _OnPlayButtonClicked = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("Player.Play");
                    });
                }

                return _OnPlayButtonClicked;
            }
        }

        private DelegateCommand _OnPauseButtonClicked;
        public DelegateCommand OnPauseButtonClicked
        {
            get
            {
                if (_OnPauseButtonClicked == null)
                {
                    _OnPauseButtonClicked = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("Player.Pause");
                    });
                }

                return _OnPauseButtonClicked;
            }
        }

        private DelegateCommand _OnRateUpButtonClicked;
        public DelegateCommand OnRateUpButtonClicked
        {
            get
            {
                if (_OnRateUpButtonClicked == null)
                {
                    _OnRateUpButtonClicked = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("Player.RateUp");
                    });
                }

                return _OnRateUpButtonClicked;
            }
        }

        private DelegateCommand _OnRateDownButtonClicked;
        public DelegateCommand OnRateDownButtonClicked
        {
            get
            {
                if (_OnRateDownButtonClicked == null)
                {
                    _OnRateDownButtonClicked = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("Player.RateDown");
                    });
                }

                return _OnRateDownButtonClicked;
            }
        }

        private DelegateCommand _OnZoomInButtonClicked;
        public DelegateCommand OnZoomInButtonClicked
        {
            get
            {
                if (_OnZoomInButtonClicked == null)
                {
                    _OnZoomInButtonClicked = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("Player.ZoomIn");
                    });
                }

                return _OnZoomInButtonClicked;
            }
        }

        private DelegateCommand _OnZoomOutButtonClicked;
        public DelegateCommand OnZoomOutButtonClicked
        {
            get
            {
                if (_OnZoomOutButtonClicked == null)
                {
                    _OnZoomOutButtonClicked = new DelegateCommand(() =>
                    {
                        RaisePropertyChanged("Player.ZoomOut");
                    });
                }

                return _OnZoomOutButtonClicked;
            }
        }

        private DelegateCommand _OnScreenshotButtonClicked;
        public DelegateCommand OnScreenshotButtonClicked
        {
            get
            {
                if (_OnScreenshotButtonClicked == null)
                {
                    _OnScreenshotButtonClicked = new DelegateCommand(() =>
                    {
                        // Every visible view with a movie takes its picture; the main window
                        // saves them, merged when more than one.
                        foreach (DActionPlayer player in new[] { MainPlayer, RearPlayer, CabinPlayer })
                        {
                            // Empty slots, hidden players and players without a playable movie are
                            // skipped.
                            if (player != null && player.isPlayable && player.IsVisible)
                            {
                                // Each picture is taken at the player's on-screen size truncated
                                // to whole pixels, so 640.5 by 360 becomes 640 by 360.
                                Size size = player.ScreenSize;
                                player.takeScreenshot(DispTimeLabel, DispSpeedLabel, false, (int)size.Width, (int)size.Height, SelectMovie);
                            }
                        }
                        // Raised once after every player has been asked, not once for each
                        // picture.
                        RaisePropertyChanged("Screenshot");
                    });
                }

                return _OnScreenshotButtonClicked;
            }
        }

        private DelegateCommand _OnRecordingButtonClicked;
        public DelegateCommand OnRecordingButtonClicked
        {
            get
            {
                if (_OnRecordingButtonClicked == null)
                {
                    _OnRecordingButtonClicked = new DelegateCommand(() =>
                    {
                        // With no followed player the button does nothing.
                        if (Player == null)
                        {
                            return;
                        }
                        // A recording is made of one view, so Original records nothing.
                        if (SelectMovie == MappingTableType.Original)
                        {
                            ShowInformationDialog(Languages.InformationCommonTitle, Languages.ScreenRecordingRejectedMessage, MessageBoxImage.Exclamation);
                            return;
                        }
                        // A recording in progress is stopped; one still encoding is left alone,
                        // because IsRecording is true; otherwise a new recording starts.
                        if (Player.screenRecordingStatus == DActionPlayer.ScreenRecordingStatus.InProgressRecording)
                        {
                            // Stopping starts the encoding, which the main window follows.
                            Player.stopRecording();
                        }
                        else if (!IsRecording)
                        {
                            Player.startRecording((notice) =>
                            {
                                // Only the 4K notice is shown; any other notice is ignored.
                                if (notice == DActionPlayer.EncoderNotice.IncapableEncode4K)
                                {
                                    ShowInformationDialog(Languages.InformationCommonTitle, Languages.ScreenRecordingIncapable4KResolutionAlert, MessageBoxImage.Exclamation);
                                }
                            });
                        }
                    });
                }

                return _OnRecordingButtonClicked;
            }
        }

        private DelegateCommand _OnExportButtonClicked;
        public DelegateCommand OnExportButtonClicked
        {
            get
            {
                if (_OnExportButtonClicked == null)
                {
                    _OnExportButtonClicked = new DelegateCommand(() =>
                    {
                        ExportEquirectangular();
                    });
                }

                return _OnExportButtonClicked;
            }
        }

        #endregion

        #region 360 export

        /// <summary>
        /// _Encoder is non-null while an export runs: it blocks a second export and tells the
        /// result callback which export is current.
        /// </summary>
        private DActionEncoder _Encoder;
        private ProgressDialog _ExportProgressDialog;
        /// <summary>
        /// _ExportFilePath is the encoder's temporary output; _ExportSavePath is where the tagged
        /// movie is written.
        /// </summary>
        private string _ExportFilePath;
        private string _ExportSavePath;

        /// <summary>
        /// Exports the cabin recordings of the playlist as one equirectangular movie, then writes
        /// the spherical tag into the file the user saves.
        /// </summary>
        private void ExportEquirectangular()
        {
            // Nothing happens without a cabin player, without a cabin file in the shown file, or
            // while an export is running.
            if (CabinPlayer == null || !HasMovieCabin || _Encoder != null)
            {
                return;
            }
            // The cabin paths of every playlist entry that has one, in list order; null entries
            // and entries without FilePath are left out.
            string[] cabinPaths = _Files.Where(file => !string.IsNullOrEmpty(file?.FilePath)).Select(file => file.FilePath).ToArray();

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The suggested name drops ".MOV" and adds "_360": "A.MOV" becomes "A_360", saved as
            // "A_360.mp4". The replace is case-sensitive, so "A.mov" gives "A.mov_360".
            saveFileDialog.FileName = Path.GetFileName(cabinPaths[0]).Replace(".MOV", "") + "_360";
            saveFileDialog.DefaultExt = "mp4";
            saveFileDialog.Filter = "Video Files (.mp4)|*.mp4";
            Window owner = Application.Current.MainWindow;
            if (saveFileDialog.ShowDialog(owner) != true)
            {
                return;
            }
            _ExportSavePath = saveFileDialog.FileName;
            // The encoder writes into the app's tmp folder, which GetAppDirectoryPath creates when
            // missing, under "export-" plus the chosen file name.
            _ExportFilePath = Path.Combine(CommonUtil.GetAppDirectoryPath(), "tmp", "export-" + Path.GetFileName(_ExportSavePath));

            _ExportProgressDialog = new ProgressDialog()
            {
                Title = Languages.Export,
                Message = Languages.ProgressDialogMessageTransforming,
                Minimum = 0,
                Maximum = 100,
                IsIndeterminate = false,
                IsCancelable = true,
                Owner = owner
            };
            // Cancelling stops the encoder and closes the export, which clears _Encoder, so a
            // result the encoder reports later is dropped.
            _ExportProgressDialog.ProgressDialogCanceled += (sender, e) => { _Encoder?.Cancel(); CloseExport(); };

            // The frame is twice the cabin resolution wide, as a panorama recording is.
            uint resolution = (uint)FileData.Resolution;
            // A resolution of 1920 gives a 3840 by 1920 frame. _Encoder is set before Start, so a
            // result reported for this encoder matches it.
            _Encoder = CabinPlayer.CreateEquirectangularEncoder();
            // A non-zero return from Start is a failure: the export is closed and an error is
            // shown instead of the progress dialog.
            if (_Encoder.Start(_ExportProgressDialog, this, cabinPaths, _ExportFilePath, Gamma, 0.0f, resolution * 2, resolution) != 0)
            {
                CloseExport();
                ShowInformationDialog(Languages.ErrorCommonTitle, Languages.ErrorMessageTransformFailed, MessageBoxImage.Hand);
                return;
            }
            // The progress dialog opens only once the encoder has started; CloseExport closes it
            // again.
            _ExportProgressDialog.ShowDialog();
        }

        private void CloseExport()
        {
            // _Encoder is cleared first, so a result that arrives afterwards no longer matches and
            // is ignored.
            _Encoder = null;
            _ExportProgressDialog?.ForceClose();
            _ExportProgressDialog = null;
            // The temporary output is removed whether the export succeeded, failed or was
            // cancelled; on success the tagged copy is already at the save path.
            if (File.Exists(_ExportFilePath))
            {
                File.Delete(_ExportFilePath);
            }
        }

        void DActionEncoderCallback.DActionEncoderCallbackProgress(DActionEncoder encoder, float progress)
        {
            // Progress runs from 0 to 1 and is scaled to the dialog's 0 to 100 range on the
            // dialog's dispatcher, so 0.426 becomes 42.
            _ExportProgressDialog?.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The export may have closed between posting and running, so the dialog is checked
                // again.
                if (_ExportProgressDialog != null)
                {
                    _ExportProgressDialog.Value = (int)(progress * 100);
                }
            }));
        }

        void DActionEncoderCallback.DActionEncoderCallbackResult(DActionEncoder encoder, bool success)
        {
            // The result is handled on the application's dispatcher, where the dialogs and the
            // export fields are used.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // A cancelled export has already been closed.
                if (encoder != _Encoder)
                {
                    return;
                }
                if (success)
                {
                    // The encoder's output is tagged as mono spherical video and written to the
                    // save path; a failed tag turns the export into a failure.
                    var injection = new MovieTagInjection() { filePath = _ExportFilePath };
                    success = injection.Injection(MovieTagInjection.StereoMode.Mono, _ExportSavePath);
                }
                // The temporary file is deleted whether the tagging succeeded or not, before the
                // message is shown.
                CloseExport();
                if (success)
                {
                    ShowInformationDialog(string.Empty, Languages.ScreenCaptureCompleted, MessageBoxImage.Asterisk);
                }
                else
                {
                    ShowInformationDialog(Languages.ErrorCommonTitle, Languages.ErrorMessageTransformFailed, MessageBoxImage.Hand);
                }
            }));
        }

        #endregion

        #region DActionPlayer.PlaylistSource

        /// <summary>
        /// The playlist's paths of the view the player shows, in list order. A view that not every
        /// file has gives no playlist.
        /// </summary>
        public string[] GetPlaylistFilepaths(DActionPlayer player)
        {
            // Null entries are skipped; each other file gives the path of the player's view:
            // BypassFront the front path, BypassRear the rear path, any other table type FilePath.
            string[] paths = _Files.Where(file => file != null).Select(file =>
            {
                switch (player.tableType)
                {
                    case MappingTableType.BypassFront: return file.FrontFilePath;
                    case MappingTableType.BypassRear: return file.RearFilePath;
                    default: return file.FilePath;
                }
            }).ToArray();

            // One missing path empties the whole list: three files where the second has no rear
            // path give the rear player no files.
            return paths.Any(string.IsNullOrEmpty) ? new string[0] : paths;
        }

        public FileData GetFileDataAtIndex(int index)
        {
            // The index counts the full playlist, null entries included; an index out of range
            // throws from the list indexer.
            return _Files[index];
        }

        #endregion
    }
}
