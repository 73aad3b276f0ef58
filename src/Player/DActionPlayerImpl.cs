/*
 * Drives a native video player through a handle created in the constructor. Public members forward
 * commands such as play, seek, speed, zoom, screenshots and screen recording to PlayerNative
 * functions, converting times between milliseconds and 100-nanosecond units. initialize must run
 * before anything that needs the window or callbacks: it registers the callback delegates, embeds
 * the native child window in a WPF Decorator, and hooks that window's Win32 messages to turn mouse
 * drags and wheel turns into panning and zooming. Most native callbacks are marshalled onto the
 * target element's dispatcher, where they update bindable properties that raise change
 * notifications. While a screen recording is capturing or encoding, seeking, speed stepping, reset
 * and opening a new playlist are refused.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Shell;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;

namespace DAction360D.Player
{
    using static PlayerNative;

    public partial class DActionPlayerImpl : DActionPlayer
    {
        /// <summary>
        /// Standard Win32 window message identifiers from the Windows headers, matched in
        /// ControlMsgFilter.
        /// </summary>
        internal const int WM_MOVE = 0x0003;
        internal const int WM_SIZE = 0x0005;
        internal const int WM_MOUSEMOVE = 0x0200;
        internal const int WM_LBUTTONDOWN = 0x0201;
        internal const int WM_LBUTTONUP = 0x0202;
        internal const int WM_MOUSELEAVE = 0x02A3;
        internal const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// Set only after initialize has fully succeeded; from then on a second initialize call
        /// returns false without touching anything.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Element whose Dispatcher is used to bring native callbacks onto the UI thread; assigned
        /// by initialize.
        /// </summary>
        DispatcherObject _targetElement;

        PlayerStatus _playerStatus;
        /// <summary>
        /// The delegates handed to the native player are kept in fields so they stay reachable
        /// while native code holds their function pointers; a delegate reclaimed by the garbage
        /// collector while still registered would crash the process when called.
        /// </summary>
        DActionCallbackNotifyStatus _callbackNotifyStatus;
        DActionCallbackProgress _callbackProgress;
        DActionCallbackNotifyRate _callbackNotifyRate;
        DActionCallbackNotifyFileChange _callbackNotifyFileChange;
        DActionCallbackContinuePlaylist _callbackContinuePlaylist;
        DActionCallbackNotifyError _callbackNotifyError;
        DActionCallbackGetFileInfo _callbackGetFileInfo;
        DActionCallbackRecordingStatus _callbackRecordingStatus;
        DActionCallbackRecordingEncoderProgress _callbackRecordingEncoderProgress;
        DActionCallbackScreenshotCompleted _callbackScreenshotCompleted;

        /// <summary>
        /// Last mouse position in client pixels, updated on every drag step so DragMove and
        /// DragStop receive the change since the previous message rather than since the drag began.
        /// </summary>
        int _mousePosX = 0;
        int _mousePosY = 0;
        /// <summary>
        /// True between a button-down and the matching button-up or leave; the move and up handlers
        /// ignore messages while it is false.
        /// </summary>
        bool _mouseDown = false;
        /// <summary>
        /// Start of the current playlist segment in milliseconds, taken from
        /// NotifyFileChangeCallback; currentPositionInSegment subtracts it from the playlist-wide
        /// position.
        /// </summary>
        long _msSegmentOffset = 0;
        /// <summary>
        /// Filled from the native capability bitmask in initialize and checked by startRecording
        /// before it asks for frames larger than full HD.
        /// </summary>
        EncoderCapability _encoderCapability;

        /// <summary>
        /// Shared by every instance; when true, wheel turns outside the video window are reported
        /// through wheelEvent and marked handled instead of passing on.
        /// </summary>
        static bool _raiseWheelEvent = true;
        #region factory
        public override nint glWindowHandle => IntPtr.Zero;

        IntPtr _playerPtr = IntPtr.Zero;
        public override nint playerHandle => _playerPtr;

        nint _parentWindowHandle = IntPtr.Zero;
        nint _glWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Creates the native player at once; if that yields a zero handle, initialize later
        /// refuses to proceed.
        /// </summary>
        public DActionPlayerImpl()
        {
            _playerPtr = DActionPlayerCreate();
        }
        /// <summary>
        /// Deletes the native player when the object is collected, unless finalize has already shut
        /// it down and cleared the handle.
        /// </summary>
        ~DActionPlayerImpl()
        {
            if (_playerPtr != IntPtr.Zero)
            {
                DActionPlayerDelete(_playerPtr);
            }
        }

        /// <summary>
        /// Write-only; the playlist source supplies file paths and per-file data for setFile,
        /// render settings, screenshots, recording and GetFileInfoCallback. setFile returns
        /// InternalError while it is unset, and the other users expect it to be set.
        /// </summary>
        public override PlaylistSource dataSource { set => _dataSource = value; }
        public override PlaybackDelegate playbackDelegate { set => _playbackDelegate = value; }

        /// <summary>
        /// Each bindable setter stores the value and raises a change notification even when the
        /// value is unchanged; some use quoted names such as Player.WheelEvent, so listeners must
        /// match those exact strings.
        /// </summary>
        public override PlayerStatus playerStatus
        {
            get => _playerStatus;
            protected set
            {
                _playerStatus = value;
                NotifyPropertyChanged(nameof(playerStatus));
            }
        }

        FileType _currentFileType = FileType.Unknown;
        public override FileType currentFileType => _currentFileType;

        float _currentPlaySpeed = 1.0f;
        public override float currentPlaySpeed
        {
            get => _currentPlaySpeed;
            set
            {
                _currentPlaySpeed = value;
                NotifyPropertyChanged(nameof(currentPlaySpeed));
            }
        }

        /// <summary>
        /// Derived from the status, so it has no setter; UpdatePlayerStatusInternal and
        /// NotifyRateCallback raise its notification explicitly.
        /// </summary>
        public override bool isPlaying => _playerStatus == PlayerStatus.Started;

        long _msCurrentPosition;
        public override long currentPosition
        {
            get => _msCurrentPosition;
            protected set
            {
                _msCurrentPosition = value;
                NotifyPropertyChanged(nameof(currentPosition));
            }
        }

        /// <summary>
        /// Example: a playlist position of 95 000 ms with a segment offset of 60 000 ms gives 35
        /// 000 ms into the current file.
        /// </summary>
        public override long currentPositionInSegment => _msCurrentPosition - _msSegmentOffset;

        MappingTableType _tableType;
        public override MappingTableType tableType
        {
            get => _tableType;
            set
            {
                // Only a real change reaches the native table mode, so assigning the same value
                // again neither resets native state nor notifies; after a change the zoom limits
                // are read back because they depend on the table.
                if (_tableType != value)
                {
                    _tableType = value;
                    DActionPlayerSetTableMode(_playerPtr, (int)_tableType);
                    NotifyPropertyChanged(nameof(tableType));
                    UpdateZoomStatus();
                }
            }
        }

        bool _canZoomIn = false;
        public override bool canZoomIn
        {
            get => _canZoomIn;
            protected set
            {
                _canZoomIn = value;
                NotifyPropertyChanged(nameof(canZoomIn));
            }
        }

        bool _canZoomOut = false;
        public override bool canZoomOut
        {
            get => _canZoomOut;
            protected set
            {
                _canZoomOut = value;
                NotifyPropertyChanged(nameof(canZoomOut));
            }
        }
        /// <summary>
        /// Holds +1 or -1 for the last wheel direction outside the video; the setter does not
        /// compare, so two turns in the same direction still raise Player.WheelEvent twice.
        /// </summary>
        int _wheelEvent = 0;
        public override int wheelEvent
        {
            get => _wheelEvent;
            protected set
            {
                _wheelEvent = value;
                NotifyPropertyChanged("Player.WheelEvent");
            }
        }
        /// <summary>
        /// Raises both isRecording and Player.ScreenRecordingStatus, so bindings keyed on either
        /// name refresh.
        /// </summary>
        ScreenRecordingStatus _screenRecordingStatus;
        public override ScreenRecordingStatus screenRecordingStatus
        {
            get => _screenRecordingStatus;
            protected set
            {
                _screenRecordingStatus = value;
                NotifyPropertyChanged("isRecording");
                NotifyPropertyChanged("Player.ScreenRecordingStatus");
            }
        }
        string _screenRecordingFilePath;
        public override string screenRecordingFilePath => _screenRecordingFilePath;

        /// <summary>
        /// Capturing and encoding both count as busy; while true, commands that would move playback
        /// or reload files are refused.
        /// </summary>
        private bool isScreenRecordingInProgress =>
            (_screenRecordingStatus == ScreenRecordingStatus.InProgressRecording ||
            _screenRecordingStatus == ScreenRecordingStatus.InProgressEncoding);

        ScreenshotStatus _screenshotStatus;
        public override ScreenshotStatus screenshotStatus
        {
            get => _screenshotStatus;
            set
            {
                _screenshotStatus = value;
                NotifyPropertyChanged("Player.ScreenshotStatus");
            }
        }
        string _screenshotFilePath;
        public override string screenshotFilePath => _screenshotFilePath;
        float _encodingProgress;
        public override float encodingProgress
        {
            get => _encodingProgress;
            protected set
            {
                _encodingProgress = value;
                NotifyPropertyChanged("Player.EncodingProgress");
            }
        }

        uint _playerError;
        public override uint error
        {
            get => _playerError;
            protected set
            {
                _playerError = value;
                NotifyPropertyChanged(nameof(error));
            }
        }

        bool _timeLabelEnabled = true;
        public override bool timeLabelEnabled => _timeLabelEnabled;

        bool _speedLabelEnabled = true;
        public override bool speedLabelEnabled => _speedLabelEnabled;

        bool _privacyFilterEnabled = false;
        public override bool privacyFilterEnabled => _privacyFilterEnabled;

        float _privacyFilterValue = 4.0f;
        public override float privacyFilterValue => _privacyFilterValue;

        /// <summary>
        /// Cleared at the start of setFile and set again only when the native player accepts the
        /// playlist.
        /// </summary>
        bool _isPlayable = false;
        public override bool isPlayable
        {
            get => _isPlayable;
            set => _isPlayable = value;
        }
        #endregion
        #region playback control
        /// <summary>
        /// Zoom applies to the current mapping table; the can-zoom flags are read back from the
        /// native side afterwards so controls reflect the new limits.
        /// </summary>
        public override void zoomIn()
        {
            DActionPlayerZoom(_playerPtr, (int)_tableType, true);
            UpdateZoomStatus();
        }

        public override void zoomOut()
        {
            DActionPlayerZoom(_playerPtr, (int)_tableType, false);
            UpdateZoomStatus();
        }

        /// <summary>
        /// Refreshes canZoomIn and canZoomOut without changing the zoom.
        /// </summary>
        public override void zoomCheck()
        {
            UpdateZoomStatus();
        }

        public override void setGamma(int gamma)
        {
            DActionPlayerGamma(_playerPtr, gamma);
        }

        public override bool IsSpeedSupported(float speed)
        {
            return DActionPlayerIsSpeedSupported(_playerPtr, speed);
        }

        /// <summary>
        /// Unlike changeSpeedForward and changeSpeedReverse, this is not blocked while a screen
        /// recording is capturing or encoding.
        /// </summary>
        public override void changeSpeed(float speed)
        {
            DActionPlayerChangeSpeed(_playerPtr, speed);
        }
        /// <summary>
        /// Steps the native speed forward; does nothing while a recording is capturing or encoding.
        /// </summary>
        public override void changeSpeedForward()
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            DActionPlayerFastForward(_playerPtr);
        }
        public override void changeSpeedReverse()
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            DActionPlayerRewind(_playerPtr);
        }
        public override void setMute(bool mute)
        {
            DActionPlayerSetMute(_playerPtr, mute);
        }
        /// <summary>
        /// A finished, failed or cancelled recording status is cleared back to NoOperation before
        /// playing, while an active capture or encoding is left alone; the field is written
        /// directly, so no change notification is raised.
        /// </summary>
        public override void play()
        {
            if (screenRecordingStatus != ScreenRecordingStatus.InProgressRecording &&
                screenRecordingStatus != ScreenRecordingStatus.InProgressEncoding)
            {
                _screenRecordingStatus = ScreenRecordingStatus.NoOperation;
            }
            DActionPlayerPlay(_playerPtr);
        }
        public override void pause()
        {
            DActionPlayerPause(_playerPtr);
        }
        void MTimer_Tick(object sender, EventArgs e)
        {
            currentPosition += 100;
        }
        /// <summary>
        /// Stops the native player and returns speed, position and status to their starting values,
        /// raising a notification for each; skipped entirely while a recording is active.
        /// </summary>
        public override void reset()
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            DActionPlayerStop(_playerPtr);
            currentPlaySpeed = 1.0f;
            currentPosition = 0;
            // The status is set to Paused locally instead of waiting for a native status callback.
            playerStatus = PlayerStatus.Paused;
            UpdateZoomStatus();
        }

        public override void clearPlayList()
        {
            DActionPlayerClearPlaylist(_playerPtr);
        }

        public override void setVisibility(bool visible)
        {
            DActionPlayerSetVisibility(_playerPtr, visible);
        }

        /// <summary>
        /// Last seek target in 100-nanosecond units; setScrub reuses it as the position to land on
        /// when scrubbing ends.
        /// </summary>
        long _hnsSeekPosition = 0;
        public override void seek(long msTime)
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            // Milliseconds to 100-nanosecond units: 1 500 ms becomes 15 000 000.
            long hnsTime = msTime * 10000;
            DActionPlayerSetPosition(_playerPtr, hnsTime);
            _hnsSeekPosition = hnsTime;
        }
        public override void seekEnd()
        {
        }

        /// <summary>
        /// Entering scrub mode records the native current position as the baseline; leaving it
        /// tells the native side to go to the last seek target. Example: scrubbing starts at 10 s
        /// (100 000 000), seek(12 000) sets the target to 120 000 000, and setScrub(false) passes
        /// true and 120 000 000.
        /// </summary>
        public override void setScrub(bool bScrub)
        {
            bool setNextPosition = false;

            if (bScrub == false)
            {
                setNextPosition = true;
            }
            else
            {
                long hnsTime;
                uint index;
                long hnsPositionInSegment;

                // If the position cannot be read, the previous seek target is kept.
                if (DActionPlayerGetPosition(_playerPtr, out hnsTime, out index, out hnsPositionInSegment))
                {
                    _hnsSeekPosition = hnsTime;
                }
            }

            DActionPlayerEnableScrub(_playerPtr, bScrub, setNextPosition, _hnsSeekPosition);
        }

        /// <summary>
        /// The stored label and privacy fields keep the caller's raw choices, which
        /// restoreRenderSettings, screenshots and recording reuse; only the values sent to the
        /// native call are suppressed for a Cabin movie shown as panorama. Example: drawSpeed and
        /// drawTime true, Panorama, Cabin, originalMainPlayer false sends false for both, yet
        /// _speedLabelEnabled and _timeLabelEnabled stay true.
        /// </summary>
        public override void updateRenderSettings(bool drawSpeed, bool drawTime, bool privacyFilter, float privacyFilterValue,
            bool originalMainPlayer, DAction360D.Common.MovieType movieType, bool creditPlayer, MappingTableType selectMovie)
        {
            // private _Labels
            _speedLabelEnabled = drawSpeed;
            _timeLabelEnabled = drawTime;

            // Labels
            if(selectMovie == MappingTableType.Panorama && movieType == DAction360D.Common.MovieType.Cabin)
            {
                drawSpeed = false;
                if (originalMainPlayer == false)
                {
                    drawTime = false;
                }
            }

            // PrivacyFilter
            _privacyFilterEnabled = privacyFilter;
            _privacyFilterValue = privacyFilterValue;

            DAction360D.Models.DataBase.FileData attr = _dataSource.GetFileDataAtIndex(0);


            // The speed overlay is drawn only when the first playlist entry is a Normal file;
            // privacyFilterValue is stored above but is not part of this native call.
            DActionPlayerUpdateRenderSettings(_playerPtr, drawSpeed && (attr.FileType == (int)FileType.Normal), drawTime, privacyFilter, 
                creditPlayer, (int)selectMovie);
        }

        public override void UpdateDisplayDateFormatSettings(DisplayDateFormatType type)
        {
            DActionPlayerUpdateDisplayDateFormat(_playerPtr, (int)type);
        }

        public override void UpdateDisplaySpeedFormatSettings(DisplaySpeedFormatType type)
        {
            DActionPlayerUpdateDisplaySpeedFormat(_playerPtr, (int)type);
        }

        /// <summary>
        /// Reapplies the stored flags with creditPlayer forced true and -1 as the movie selection,
        /// so the Cabin panorama suppression from updateRenderSettings is not applied.
        /// </summary>
        public override void restoreRenderSettings()
        {
            DAction360D.Models.DataBase.FileData attr = _dataSource.GetFileDataAtIndex(0);

            DActionPlayerUpdateRenderSettings(_playerPtr,
                (_speedLabelEnabled && (attr.FileType == (int)FileType.Normal)),
                _timeLabelEnabled,
                _privacyFilterEnabled,
                true, -1);
        }

        public override void PrivacyFilterClear()
        {
            DActionPlayerPrivacyFilterClear(_playerPtr);
        }

        public override void UpdatePrivacyFilterBlockScale(float blockScale)
        {
            DActionPlayerUpdatePrivacyFilterBlockScale(_playerPtr, blockScale);
        }

        public override void UpdateVirtualViewArea(float width, float height, float areaX, float areaY, float areaWidth, float areaHeight)
        {
            DActionPlayerUpdateVirtualViewArea(_playerPtr, width, height, areaX, areaY, areaWidth, areaHeight);
        }

        /// <summary>
        /// One screenshot at a time: the status must be NoOperation, becomes InProgress here, and
        /// ScreenshotCompletedCallback sets Succeeded or Failed; the caller sets it back to
        /// NoOperation through the public setter before another is accepted.
        /// </summary>
        public override bool takeScreenshot(bool drawTime, bool drawSpeed, bool drawLogo, int width, int height, MappingTableType selectMovie)
        {
            if (screenshotStatus != ScreenshotStatus.NoOperation)
            {
                return false;
            }

            screenshotStatus = ScreenshotStatus.InProgress;
            _screenshotFilePath = null;
            // The native call returns the playlist file index and the time within that file; the
            // latter picks both the per-second location entry and the frame to capture.
            DActionPlayerGetPosition(_playerPtr, out long hnsPosition, out uint index, out long hnsLocationTime);

            DAction360D.Models.DataBase.FileData attr = _dataSource.GetFileDataAtIndex((int)index);
            float speed = -1.0f;

            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Recording date as whole seconds since the Unix epoch, e.g. a RecDate 100 seconds
            // after it gives 100; RecDate must have a value, as Value throws
            // InvalidOperationException otherwise.
            ulong recordedTime = (ulong)(attr.RecDate.Value - unixEpoch).TotalSeconds;

            if (attr.Locations != null && attr.Locations.Count > 0)
            {
                var locations = attr.Locations;
                // Locations are indexed by whole seconds of the file, 10 000 000 units each, so 25
                // 300 000 gives index 2. An index equal to the count falls back to the last entry,
                // covering the final partial second; anything beyond gives -1, the same value used
                // for a missing speed.
                int list_index = (int)(hnsLocationTime / 10000000);
                if (list_index < locations.Count)
                {
                    speed = locations[list_index].Speed != null ? (float)(locations[list_index].Speed) : -1.0f;
                }
                else if (list_index == locations.Count)
                {
                    speed = locations[locations.Count - 1].Speed != null ? (float)(locations[locations.Count - 1].Speed) : -1.0f;
                }
                else
                {
                    speed = -1.0f;
                }
            }
            return DActionPlayerTakeScreenshot(_playerPtr,
                hnsLocationTime, index, _timeLabelEnabled && drawTime,
                (_speedLabelEnabled && (attr.FileType == (int)FileType.Normal)) && drawSpeed, drawLogo, recordedTime, speed, width, height, (int)selectMovie);

        }

        /// <summary>
        /// Frame size comes from the first playlist entry and the mapping table: bypass views take
        /// the front or rear resolution as height, with width 1920 for 1080 and 1280 otherwise, and
        /// panorama uses twice the resolution as width. Example: panorama at 960 gives 1920x960, at
        /// 1920 gives 3840x1920. Other table types keep 1920x1920, which also exceeds the full-HD
        /// limit below.
        /// </summary>
        public override bool startRecording(ShowNotificationCallback callback)
        {
            DAction360D.Models.DataBase.FileData attr = _dataSource.GetFileDataAtIndex(0);

            UInt32 videoWidth = 1920;
            UInt32 videoHeight = 1920;

            switch (tableType)
            {
                case MappingTableType.BypassFront:
                    videoHeight = (UInt32)attr.FrontResolution;
                    videoWidth = (UInt32)(videoHeight == 1080 ? 1920 : 1280);
                    break;
                case MappingTableType.BypassRear:
                    videoHeight = (UInt32)attr.RearResolution;
                    videoWidth = (UInt32)(videoHeight == 1080 ? 1920 : 1280);
                    break;
                case MappingTableType.Panorama:
                    videoHeight = (UInt32)attr.Resolution;
                    videoWidth = (UInt32)(attr.Resolution * 2);
                    break;
            }

            // A frame larger than full HD needs the 4K encoder; without it the user is told and
            // nothing is recorded.
            if ((videoWidth > 1920 || videoHeight > 1080) && !_encoderCapability.canEncode4K)
            {
                callback?.Invoke(EncoderNotice.IncapableEncode4K);
                return false;
            }

            // Capture starts at the current playback position, converted from milliseconds to
            // 100-nanosecond units.
            long hnsCaptureStartTime = _msCurrentPosition * 10000;
            var result = DActionPlayerScreenRecordingStartCapture(_playerPtr, hnsCaptureStartTime,
                _timeLabelEnabled, (_speedLabelEnabled && (attr.FileType == (int)FileType.Normal)),
                videoWidth, videoHeight);

            // Zero from the native call means capture started; only then is the status advanced,
            // and any other result leaves it unchanged.
            if (result == 0)
            {
                screenRecordingStatus = ScreenRecordingStatus.InProgressRecording;
            }
            return result == 0;
        }

        /// <summary>
        /// Ends capture by asking the native side to start encoding; a zero result leaves the
        /// status unchanged here, while any other result marks the recording Failed at once.
        /// </summary>
        public override void stopRecording()
        {
            long result = DActionPlayerScreenRecordingStartEncoding(_playerPtr);

            if (0 != result)
            {
                screenRecordingStatus = ScreenRecordingStatus.Failed;
            }

        }

        /// <summary>
        /// Cancels on the native side and marks the status Canceled regardless of the outcome of
        /// that call.
        /// </summary>
        public override void cancelRecording()
        {
            DActionPlayerScreenRecordingCancel(_playerPtr);
            screenRecordingStatus = ScreenRecordingStatus.Canceled;
        }
        #endregion
        /// <summary>
        /// Maps the render target's top-left point and its Width/Height corner to screen pixels and
        /// returns the difference, so display scaling is included; it uses the Width and Height
        /// properties rather than the rendered size.
        /// </summary>
        public override Size ScreenSize
        {
            get
            {
                var location = _renderTarget.PointToScreen(new Point(0, 0));
                var maxLocation = _renderTarget.PointToScreen(new Point(_renderTarget.Width, _renderTarget.Height));
                return new Size(maxLocation.X - location.X, maxLocation.Y - location.Y);
            }
        }

        public override Point ScreenLocation => _renderTarget.PointToScreen(new Point(0, 0));

        public override bool IsVisible => _renderTarget.IsVisible;

        #region initialization
        Decorator _renderTarget;
        /// <summary>
        /// Order matters: callbacks are registered before the native window exists, the parent
        /// window must already have an HWND, and the returned child window is wrapped in ClassWin32
        /// and made the Decorator's child before its message hook is attached. Any early false
        /// leaves _initialized unset, so a later call is not refused by the first check.
        /// </summary>
        public override bool initialize(Window parentWindow, Decorator targetElement, System.Windows.Int32Rect glWindowRect)
        {
            if (_initialized)
            {
                return false;
            }
            _renderTarget = targetElement;

            IntPtr parentHandle = IntPtr.Zero;
            IntPtr subHandle = IntPtr.Zero;
            // A zero handle means the native player was never created.
            if (_playerPtr == IntPtr.Zero)
            {
                return false;
            }

            // callbacks
            _callbackNotifyStatus = new DActionCallbackNotifyStatus(NotifyStatusCallback);
            _callbackProgress = new DActionCallbackProgress(ProgressCallback);
            _callbackNotifyRate = new DActionCallbackNotifyRate(NotifyRateCallback);
            _callbackNotifyFileChange = new DActionCallbackNotifyFileChange(NotifyFileChangeCallback);
            _callbackContinuePlaylist = new DActionCallbackContinuePlaylist(ContinuePlaylistCallback);
            _callbackNotifyError = new DActionCallbackNotifyError(NotifyErrorCallback);
            _callbackGetFileInfo = new DActionCallbackGetFileInfo(GetFileInfoCallback);
            _callbackRecordingStatus = new DActionCallbackRecordingStatus(RecordingStatusCallback);
            _callbackRecordingEncoderProgress = new DActionCallbackRecordingEncoderProgress(RecordingEncoderProgressCallback);
            _callbackScreenshotCompleted = new DActionCallbackScreenshotCompleted(ScreenshotCompletedCallback);

            DActionPlayerSetDelegate(_playerPtr, _callbackNotifyStatus, _callbackProgress, _callbackNotifyRate,
                _callbackContinuePlaylist, _callbackNotifyFileChange, _callbackNotifyError, _callbackGetFileInfo,
                _callbackRecordingStatus, _callbackRecordingEncoderProgress, _callbackScreenshotCompleted, IntPtr.Zero);

            // initializing
            parentHandle = new WindowInteropHelper(parentWindow).Handle;
            // WindowInteropHelper gives zero until the window's handle has been created, usually
            // when it is first shown.
            if (parentHandle == IntPtr.Zero)
            {
                return false;
            }
            subHandle = DActionPlayerInitialize(_playerPtr, parentHandle,
                                glWindowRect.X, glWindowRect.Y, glWindowRect.Width, glWindowRect.Height);
            if (subHandle == IntPtr.Zero)
            {
                return false;
            }
            // Written directly, so no recording-status notification is raised during
            // initialization.
            _screenRecordingStatus = ScreenRecordingStatus.NoOperation;


            _glWindowHandle = subHandle;
            _parentWindowHandle = parentHandle;
            _targetElement = targetElement;
            _classWin32 = new ClassWin32(_glWindowHandle);
            targetElement.Child = _classWin32;
            _classWin32.MessageHook += new HwndSourceHook(ControlMsgFilter);

            // Bit 0 of the native result enables full-HD encoding and bit 1 enables 4K; e.g. 3
            // sets both, 1 only full HD.
            uint encodingCapability = DActionPlayerCheckEncodingCapability(_playerPtr);
            _encoderCapability.canEncodeFHD = ((encodingCapability & 1) != 0);
            _encoderCapability.canEncode4K = ((encodingCapability & 2) != 0);


            _initialized = true;

            return true;
        }

        /// <summary>
        /// Shuts down the native player and clears the handle, so a second finalize call and the
        /// finalizer both skip their native calls.
        /// </summary>
        public override void finalize()
        {
            if (_playerPtr == IntPtr.Zero)
            {
                return;
            }
            DActionPlayerShutdown(_playerPtr);
            _playerPtr = IntPtr.Zero;
        }

        long _hnsMovieStartTime;
        PlaylistSource _dataSource = null;
        PlaybackDelegate _playbackDelegate = null; 
        /// <summary>
        /// Returns InternalError without a data source and InProcessRecording during recording,
        /// both before the file type is changed. An empty path list clears the native playlist and
        /// reports NoFile, or InternalError if clearing fails. isPlayable ends true only on
        /// NoError.
        /// </summary>
        public override OpenResultCode setFile(FileType fileType, bool playWhenOpened, float screenRate)
        {
            isPlayable = false;

            if (_dataSource == null)
            {
                return OpenResultCode.InternalError;
            }
            if (isScreenRecordingInProgress)
            {
                return OpenResultCode.InProcessRecording;
            }
            _currentFileType = fileType;

            string[] pathList = _dataSource.GetPlaylistFilepaths(this);
            if (pathList.Count() == 0)
            {
                if (!DActionPlayerClearPlaylist(_playerPtr))
                {
                    return OpenResultCode.InternalError;
                }
                else
                {
                    return OpenResultCode.NoFile;
                }
            }
            // The window is made visible before the result is checked, so it is shown even when
            // the native call reports a failure.
            int result = DActionPlayerSetPlaylist(_playerPtr, pathList, pathList.Count(), playWhenOpened, screenRate);
            setVisibility(true);
            if (result != 0)
            {
                return OpenResultCode.InternalError;
            }

            isPlayable = true;
            return OpenResultCode.NoError;
        }

        /// <summary>
        /// A positive delay repaints from a thread-pool task after the wait without blocking the
        /// caller; zero or a negative value repaints immediately on the calling thread.
        /// </summary>
        public override void RepaintDelay(int millisecondsDelay)
        {
            if (millisecondsDelay > 0)
            {
                Task.Run(async () => {
                    await Task.Delay(millisecondsDelay);
                    {
                        DActionPlayerRepaint(_playerPtr);
                    }
                });
            }
            else
            {
                DActionPlayerRepaint(_playerPtr);
            }
        }

        /// <summary>
        /// Moves and sizes the native child window; the final true asks Windows to repaint it.
        /// </summary>
        public override void setGLWindowRect(System.Windows.Int32Rect glWindowRect)
        {
            ClassWin32.MoveWindow(
                    _glWindowHandle,
                    glWindowRect.X,
                    glWindowRect.Y,
                    glWindowRect.Width,
                    glWindowRect.Height,
                    true);
        }


        /// <summary>
        /// Skipped once finalize has cleared the handle.
        /// </summary>
        void resizeGLWindow(int width, int height)
        {
            if (_playerPtr != IntPtr.Zero)
            {
                DActionPlayerResizeWindow(_playerPtr, width, height);
            }
        }

        // for ControlMsgFilter
        private void OnMoveWindow(IntPtr lParam)
        {
            if (_playerPtr != IntPtr.Zero)
            {
                DActionPlayerRepaint(_playerPtr);
            }
        }

        /// <summary>
        /// WM_SIZE packs the client width in the low 16 bits and the height in the high 16 bits;
        /// e.g. 0x02D00500 gives width 1280 and height 720.
        /// </summary>
        private void OnResizeWindow(IntPtr lParam)
        {
            int width = lParam.ToInt32() & 0xffff;
            int height = (lParam.ToInt32() >> 16) & 0xffff;
            resizeGLWindow(width, height);
        }

        /// <summary>
        /// Coordinates are cast to short so positions left of or above the window, which Windows
        /// reports as negative values while the mouse is captured, keep their sign: 0xFFFF becomes
        /// -1, not 65535.
        /// </summary>
        private void OnLButtonDown(IntPtr lParam)
        {
            _mousePosX = (short)(lParam.ToInt32() & 0xffff);
            _mousePosY = (short)((lParam.ToInt32() >> 16) & 0xffff);
            _mouseDown = true;

            DActionPlayerDragStart(_playerPtr, _mousePosX, _mousePosY);
        }
        /// <summary>
        /// Sends the movement since the previous message, then makes the current point the new
        /// baseline; e.g. moving from (100,50) to (112,47) passes deltas 12 and -3.
        /// </summary>
        private void OnMouseMove(IntPtr lParam)
        {
            if (!_mouseDown)
            {
                return;
            }

            int posX = (short)(lParam.ToInt32() & 0xffff);
            int posY = (short)((lParam.ToInt32() >> 16) & 0xffff);
            int distHorPos = posX - _mousePosX;
            int distVerPos = posY - _mousePosY;
            
            _mousePosX = posX;
            _mousePosY = posY;
            DActionPlayerDragMove(_playerPtr, distHorPos, distVerPos, posX, posY);
        }

        /// <summary>
        /// Ignored unless a drag is active, so the extra calls from WM_MOUSELEAVE and the
        /// privacy-filter exit path do nothing once the drag has ended.
        /// </summary>
        private void OnLButtonUp(IntPtr lParam)
        {
            if (!_mouseDown)
            {
                return;
            }
            _mouseDown = false;

            int posX = (short)(lParam.ToInt32() & 0xffff);
            int posY = (short)((lParam.ToInt32() >> 16) & 0xffff);
            int distHorPos = posX - _mousePosX;
            int distVerPos = posY - _mousePosY;

            _mousePosX = posX;
            _mousePosY = posY;
            DActionPlayerDragStop(_playerPtr, distHorPos, distVerPos, posX, posY);
        }

        /// <summary>
        /// The wheel delta is the signed high word of wParam, positive when the wheel turns away
        /// from the user. Over the video window it zooms one step in or out and marks the message
        /// handled; outside, it reports the direction through wheelEvent when enabled, otherwise it
        /// returns false so the message passes on.
        /// </summary>
        bool OnMouseWheel(IntPtr wParam)
        {
            int delta = (short)(wParam.ToInt64() >> 16);

            if (CursorPositionInside())
            {
                DActionPlayerZoom(_playerPtr, (int)_tableType, delta > 0);
                UpdateZoomStatus();
                return true;
            }
            else
            {
                if(_raiseWheelEvent)
                {
                    wheelEvent = delta > 0 ? 1 : -1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the cursor's screen position with the native window's screen rectangle, edges
        /// included; returns false if either Win32 call fails.
        /// </summary>
        private bool CursorPositionInside()
        {
            ClassWin32.POINT cursorPosition;
            ClassWin32.RECT wndRect;

            if (ClassWin32.GetCursorPos(out cursorPosition) &&
                ClassWin32.GetWindowRect(_glWindowHandle, out wndRect) &&
                wndRect.left <= cursorPosition.X &&
                wndRect.right >= cursorPosition.X &&
                wndRect.top <= cursorPosition.Y &&
                wndRect.bottom >= cursorPosition.Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns zero for every message; handled tells the hosting source whether default
        /// processing should be skipped. WM_MOVE only repaints and stays unhandled, while size and
        /// mouse messages are handled here and the wheel depends on OnMouseWheel.
        /// </summary>
        private IntPtr ControlMsgFilter(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;

            switch (msg)
            {
                case WM_MOVE:
                    this.OnMoveWindow(lParam);
                    break;

                case WM_SIZE:
                    this.OnResizeWindow(lParam);
                    handled = true;
                    break;

                case WM_LBUTTONDOWN:
                    this.OnLButtonDown(lParam);
                    // Capturing the mouse keeps move and button-up messages arriving while a drag
                    // leaves the window.
                    ClassWin32.SetCapture(_classWin32.HwndHost);
                    handled = true;
                    break;
                case WM_MOUSEMOVE:
                    // With the privacy filter on and no recording capturing or encoding, the
                    // cursor becomes a cross over the video.
                    if (privacyFilterEnabled && (screenRecordingStatus != ScreenRecordingStatus.InProgressRecording) &&
                        screenRecordingStatus != ScreenRecordingStatus.InProgressEncoding)
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;
                    }
                    ClassWin32.SetFocus(hwnd);
                    this.OnMouseMove(lParam);
                    // With the privacy filter on, leaving the native window ends the drag,
                    // restores the cursor and releases capture, as if the button had been let go.
                    if (privacyFilterEnabled && (CursorPositionInside() == false))
                    {
                        System.Windows.Input.Mouse.OverrideCursor = null;
                        this.OnLButtonUp(lParam);
                        ClassWin32.ReleaseCapture();
                    }
                    handled = true;
                    break;
                case WM_LBUTTONUP:
                    this.OnLButtonUp(lParam);
                    ClassWin32.ReleaseCapture();
                    handled = true;
                    break;
                // Leaving the window ends any drag the same way a button-up would and restores the
                // default cursor.
                case WM_MOUSELEAVE:
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    this.OnLButtonUp(lParam);
                    ClassWin32.ReleaseCapture();
                    handled = true;
                    break;
                case WM_MOUSEWHEEL:
                    handled = OnMouseWheel(wParam);
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion
        #region player notify
        /// <summary>
        /// Raises isPlaying alongside playerStatus because isPlaying is derived from it.
        /// </summary>
        void UpdatePlayerStatusInternal(PlayerStatus newStatus)
        {
            playerStatus = newStatus;
            NotifyPropertyChanged(nameof(isPlaying));
        }

        string _currentFilePath;
        public override string currentFilePath
        {
            get => _currentFilePath;
            set
            {
                _currentFilePath = value;
                NotifyPropertyChanged(nameof(currentFilePath));
            }
        }

        /// <summary>
        /// A null path is ignored and an equal path, compared with culture-sensitive CompareTo,
        /// changes nothing; only a new path updates the file type and notifies currentFilePath.
        /// </summary>
        private void UpdatePlaybackFile(string filePath)
        {
            if (filePath == null)
            {
                return;
            }

            if (_currentFilePath == null ||
                _currentFilePath.CompareTo(filePath) != 0)
            {
                // Any .mov extension in any letter case gives Normal, e.g. clip.MOV; every other
                // extension gives EIS.
                FileType fileType = (Path.GetExtension(filePath).ToLower().CompareTo(".mov") == 0) ? FileType.Normal : FileType.EIS;
                _currentFilePath = filePath;
                _currentFileType = fileType;
                NotifyPropertyChanged(nameof(currentFilePath));
            }
        }

        /// <summary>
        /// Applies at once when already on the dispatcher thread, otherwise queues the update
        /// there; NotifyStatusCallback calls it from a dispatched action, so the direct branch runs
        /// in that case.
        /// </summary>
        private void UpdatePlayerStates(PlayerStatus newStatus)
        {
            var dispatcher = _targetElement.Dispatcher;
            if (Thread.CurrentThread.Equals(dispatcher.Thread))
            {
                UpdatePlayerStatusInternal(newStatus);
            }
            else
            {
                dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdatePlayerStatusInternal(newStatus);
                }));
            }
        }

        /// <summary>
        /// Reads both zoom limits for the current table from the native side and publishes them,
        /// raising notifications even when they are unchanged.
        /// </summary>
        private void UpdateZoomStatus()
        {
            DActionPlayerGetZoomStatus(_playerPtr, out bool canZoomIn, out bool canZoomOut);
            this.canZoomIn = canZoomIn;
            this.canZoomOut = canZoomOut;
        }

        // for player notify
        private void NotifyStatusCallback(int status, IntPtr userData)
        {
            PlayerStatus newStatus = (PlayerStatus)Enum.ToObject(typeof(PlayerStatus), status);
            if (Enum.IsDefined(typeof(PlayerStatus), newStatus))
            {
                _targetElement.Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdatePlayerStates(newStatus);

                    if (newStatus.Equals(PlayerStatus.Opened))
                    {
                        UpdateZoomStatus();
                    }
                    else if (newStatus.Equals(PlayerStatus.Paused))
                    {
                        // Workaround: Force repaint
                        RepaintDelay(300);
                    }
                }));
            }
        }
        /// <summary>
        /// 100-nanosecond units to milliseconds with integer division: 123 456 789 becomes 12 345.
        /// </summary>
        private void ProgressCallback(long hnsTime, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke((Action)(() =>
            {
                currentPosition = hnsTime / 10000;
            }));
        }

        /// <summary>
        /// The native rate is published as the current speed, and isPlaying is re-notified
        /// alongside it.
        /// </summary>
        private void NotifyRateCallback(float rate, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke((Action)(() =>
            {
                currentPlaySpeed = rate;
                NotifyPropertyChanged(nameof(isPlaying));
            }));
        }

        /// <summary>
        /// The offset is converted to milliseconds, e.g. 600 000 000 becomes 60 000, and stored
        /// before the path changes, so currentPositionInSegment is already consistent when
        /// currentFilePath listeners react.
        /// </summary>
        private void NotifyFileChangeCallback(string filePath, Int64 hnsSegmentOffset, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke((Action)(() =>
            {
                _msSegmentOffset = hnsSegmentOffset / 10000;
                UpdatePlaybackFile(filePath);
            }));
        }

        /// <summary>
        /// Runs on the UI thread and decides whether to pass the native continue request back; a
        /// return means it is not passed. EndOfPlaylist stops when the position is zero, when more
        /// than one of the main, cabin and rear players is started, or when the playback delegate
        /// declines. EndOfPlaylistReverse resets all three and returns when exactly one is started,
        /// otherwise just returns. Any other defined code except None, including EndOfPlaylist past
        /// its checks, resets all three and continues. During recording every code continues
        /// directly.
        /// </summary>
        private void ContinuePlaylistCallback(ulong param, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke((Action)(() =>
            {
                ResumeCode resumeCode = (ResumeCode)Enum.ToObject(typeof(ResumeCode), param);

                if (Enum.IsDefined(typeof(ResumeCode), resumeCode) && resumeCode.Equals(ResumeCode.EndOfPlaylist))
                {
                    if (isScreenRecordingInProgress)
                    {
                        // preventing resumeCode is ignored
                    }
                    else
                    {
                        // finished using seek bar reset seek bar
                        if (currentPosition == 0)
                        {
                            return;
                        }

                        // Could be prevented by the App if more than one movie is playing right now to prevent loading again.
                        // So don't do anything here.
                        DActionPlayer mainPlayer = DActionPlayer.MainInstance();
                        DActionPlayer cabinPlayer = DActionPlayer.CabinInstance();
                        DActionPlayer rearPlayer = DActionPlayer.RearInstance();

                        int playingCount = 0;
                        if (mainPlayer.playerStatus == PlayerStatus.Started)
                        {
                            ++playingCount;
                        }
                        if (cabinPlayer.playerStatus == PlayerStatus.Started)
                        {
                            ++playingCount;
                        }
                        if (rearPlayer.playerStatus == PlayerStatus.Started)
                        {
                            ++playingCount;
                        }

                        if (playingCount > 1)
                        {
                            return;
                        }

                        // A missing delegate yields null rather than false, so playback goes on to
                        // completion when no delegate is set.
                        if(_playbackDelegate?.ShouldCompleteThePlayback() == false)
                        {
                            return;
                        }
                    }
                }

                if (Enum.IsDefined(typeof(ResumeCode), resumeCode) && resumeCode.Equals(ResumeCode.EndOfPlaylistReverse))
                {
                    if (isScreenRecordingInProgress)
                    {
                        // preventing resumeCode is ignored
                    }
                    else
                    {
                        DActionPlayer[] players = {
                            DActionPlayer.MainInstance(),
                            DActionPlayer.CabinInstance(),
                            DActionPlayer.RearInstance()
                        };

                        // Counts how many of the three players are currently started; the reset
                        // below runs only when exactly one is.
                        int playingCount = players.Count((player) => (player.playerStatus == PlayerStatus.Started));

                        if (playingCount != 1)
                        {
                            return;
                        }

                        foreach (DActionPlayer player in players)
                        {
                            player.reset();
                        }
                        return;
                    }
                }
                else if (Enum.IsDefined(typeof(ResumeCode), resumeCode) && (resumeCode.Equals(ResumeCode.None) == false))
                {
                    if (isScreenRecordingInProgress)
                    {
                        // preventing resumeCode is ignored
                    }
                    else
                    {
                        DActionPlayer[] players = new DActionPlayer[] {
                            DActionPlayer.MainInstance(),
                            DActionPlayer.CabinInstance(),
                            DActionPlayer.RearInstance()
                        };
                        foreach (DActionPlayer player in players)
                        {
                            player.reset();
                        }
                    }
                }

                DActionPlayerContinuePlaylist(_playerPtr, param);
            }));
        }

        private void NotifyErrorCallback(uint errorCode, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke((Action)(() =>
            {
                error = errorCode;
            }));
        }

        /// <summary>
        /// Runs on the calling native thread without dispatching. The incoming path is replaced by
        /// the data source's path for the current mapping table, and per-location speeds are sent
        /// with -1 for missing values, e.g. 30, null, 32 becomes [30, -1, 32] with count 3.
        /// </summary>
        private void GetFileInfoCallback(string filePath, uint unFileIndex, IntPtr userData)
        {
            DAction360D.Models.DataBase.FileData attr = _dataSource.GetFileDataAtIndex((int)unFileIndex);

            switch (tableType)
            {
                case MappingTableType.Panorama:
                    filePath = attr.FilePath;
                    break;
                case MappingTableType.BypassFront:
                    filePath = attr.FrontFilePath;
                    break;
                case MappingTableType.BypassRear:
                    filePath = attr.RearFilePath;
                    break;
                default:
                    filePath = attr.FilePath;
                    break;
            }
            List<float> speeds = new List<float>();
            if (attr.Locations != null)
            {
                foreach (var item in attr.Locations)
                {
                    if (item.Speed == null)
                    {
                        speeds.Add(-1.0f);
                    }
                    else
                    {
                        speeds.Add((float)item.Speed);
                    }
                }
            }

            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            ulong recordedTime = (ulong)(attr.RecDate.Value - unixEpoch).TotalSeconds;
            DActionPlayerSetFileInfo(_playerPtr, filePath, unFileIndex, recordedTime, speeds.ToArray(), (UInt32)speeds.Count);
        }

        /// <summary>
        /// Rebuilt on each read by asking the native player which of the fixed rates it supports;
        /// keys are the invariant-culture strings and values append x, e.g. "2.0" maps to "2.0x".
        /// </summary>
        public override Dictionary<string, string> SpeedRateSource
        {
            get
            {
                var speedRates = new List<string> { "5.0", "2.0", "1.0", "0.5", "0.2", "-0.2", "-0.5", "-1.0", "-2.0", "-5.0" };
                return (from sr in speedRates
                        where IsSpeedSupported(float.Parse(sr, System.Globalization.CultureInfo.InvariantCulture)) == true
                        select sr).ToDictionary(k => k, v => $"{v}x");
            }
        }

        /// <summary>
        /// Codes 0 and 1 set Succeeded and Failed, and 2 leaves the status as it is; all three let
        /// the native recorder continue. Any other code sets InProgressEncoding and does not
        /// continue.
        /// </summary>
        private void RecordingStatusCallbackInternal(uint recordingStatus)
        {
            bool resume = true;
            if (recordingStatus == 0)
            {
                screenRecordingStatus = ScreenRecordingStatus.Succeeded;
            }
            else if (recordingStatus == 1)
            {
                screenRecordingStatus = ScreenRecordingStatus.Failed;
            }
            else if (recordingStatus != 2)
            {
                resume = false;
                screenRecordingStatus = ScreenRecordingStatus.InProgressEncoding;
            }
            if (resume)
            {
                DActionPlayerScreenRecordingContinue(_playerPtr);
            }
        }

        /// <summary>
        /// On success the output is moved into a tmp folder under the roaming application data
        /// before the status is handed to the UI thread; a missing output is turned into code 1 so
        /// it is reported as Failed.
        /// </summary>
        private void RecordingStatusCallback(uint recordingStatus, string outputFilePath, IntPtr userData)
        {
            if (recordingStatus == 0)
            {
                // recording is succeeded.
                // Move a file to the other location that recording thread no longer opens.

                string tmpFileName = "tmp-" + Path.GetFileName(outputFilePath);
                string sandboxPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string folderPath = Path.Combine(System.IO.Path.Combine(sandboxPath, "DAction360D"), "tmp");
                string tmpFilePath = Path.Combine(folderPath, tmpFileName);

                // File.Delete does nothing when the file is absent, and clearing the destination
                // first matters because File.Move throws when the destination already exists.
                File.Delete(tmpFilePath);
                if (File.Exists(outputFilePath))
                {
                    File.Move(outputFilePath, tmpFilePath);
                    _screenRecordingFilePath = tmpFilePath;
                }
                else
                {
                    // Maybe Disk I/O error...
                    recordingStatus = 1;
                }
            }

            _targetElement.Dispatcher.BeginInvoke((Action)(() =>
            {
                RecordingStatusCallbackInternal(recordingStatus);
            }));
        }

        /// <summary>
        /// The value is stored and notified on whatever thread the native side calls from.
        /// </summary>
        private void RecordingEncoderProgressCallback(float progress, IntPtr userData)
        {
            encodingProgress = progress;
        }

        /// <summary>
        /// The output path is stored immediately; the status change and the native acknowledgement
        /// follow together on the UI thread.
        /// </summary>
        private void ScreenshotCompletedCallback(bool success, string outputFilePath, IntPtr userData)
        {
            ScreenshotStatus completedStatus = success ? ScreenshotStatus.Succeeded : ScreenshotStatus.Failed;
            _screenshotFilePath = outputFilePath;
            _targetElement.Dispatcher.BeginInvoke((Action)(() =>
            {
                screenshotStatus = completedStatus;
                DActionPlayerCallbackScreenshotCompletion(_playerPtr);
            }));
        }
        #endregion

        #region encoder
        /// <summary>
        /// The encoder is given the native handle and this player.
        /// </summary>
        public override DActionEncoder CreateEquirectangularEncoder()
        {
            return new DActionEqrectEncoder(_playerPtr, this);
        }
        #endregion
    }
}
