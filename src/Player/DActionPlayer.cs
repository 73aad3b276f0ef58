/*
 * Defines the abstract player the UI drives: playback, seeking, zoom, render options, screen
 * recording, screenshots and equirectangular export, with DActionPlayerImpl as the concrete type.
 * Three static accessors each lazily create and cache their own DActionPlayerImpl, so the main,
 * rear and cabin views get separate players that live for the rest of the process. Subclasses
 * report state changes through NotifyPropertyChanged, which raises the INotifyPropertyChanged
 * event used by data binding.
 */
using DAction360D;
using DAction360D.Common;
using DAction360D.Models.DataBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DAction360D.Player
{
    public abstract class DActionPlayer : INotifyPropertyChanged
    {
        #region Static Methods and Variables

        public ClassWin32 _classWin32;
        /// <summary>
        /// Each cached instance is null until its accessor is first called, and nothing in this
        /// class resets it.
        /// </summary>
        private static DActionPlayer _mainInstance = null;
        private static DActionPlayer _rearInstance = null;
        private static DActionPlayer _cabinInstance = null;

        #endregion

        #region Enumerations

        /// <summary>
        /// This is the argument type of ShowNotificationCallback, the callback that startRecording
        /// takes.
        /// </summary>
        public enum EncoderNotice
        {
            IncapableEncode4K,
        };

        /// <summary>
        /// NoFile is an alias of InProcessRecording, so both have the value 2 and cannot be told
        /// apart when compared; InternalError follows the alias and gets 3.
        /// </summary>
        public enum OpenResultCode
        {
            NoError,
            CannotRead,
            InProcessRecording,
            NoFile = InProcessRecording,
            InternalError,
        };

        /// <summary>
        /// States exposed through screenRecordingStatus; recording and encoding are separate
        /// in-progress states, and they come before one of the three end states.
        /// </summary>
        public enum ScreenRecordingStatus
        {
            NoOperation,
            InProgressRecording,
            InProgressEncoding,
            Succeeded,
            Failed,
            Canceled
        };

        public enum ScreenshotStatus
        {
            NoOperation,
            InProgress,
            Succeeded,
            Failed,
        };

        #endregion

        #region Delegates

        public delegate void ShowNotificationCallback(EncoderNotice notice);

        #endregion

        #region Interfaces

        /// <summary>
        /// Supplies the playlist: the full list of file paths for a given player, and the file data
        /// at one playlist index.
        /// </summary>
        public interface PlaylistSource
        {
            string[] GetPlaylistFilepaths(DActionPlayer player);
            FileData GetFileDataAtIndex(int index);
        }

        /// <summary>
        /// Lets a client decide, through ShouldCompleteThePlayback, whether playback should be
        /// treated as complete.
        /// </summary>
        public interface PlaybackDelegate
        {
            bool ShouldCompleteThePlayback();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns the same main player on every call, creating it on the first call.
        /// </summary>
        public static DActionPlayer MainInstance()
        {
            if (_mainInstance == null) _mainInstance = CreateInstance();
            return _mainInstance;
        }

        public static DActionPlayer RearInstance()
        {
            if (_rearInstance == null) _rearInstance = CreateInstance();
            return _rearInstance;
        }

        public static DActionPlayer CabinInstance()
        {
            if(_cabinInstance == null) _cabinInstance = CreateInstance();
            return _cabinInstance;
        }

        /// <summary>
        /// Builds a new DActionPlayerImpl on every call, which is why each of the three accessors
        /// keeps its own cached instance.
        /// </summary>
        private static DActionPlayer CreateInstance()
        {
            return new DActionPlayerImpl();
        }

        #endregion

        #region Properties

        public abstract IntPtr glWindowHandle { get; }
        public abstract IntPtr playerHandle { get; }
        /// <summary>
        /// Properties with protected setters are read-only to callers; only subclasses assign them.
        /// </summary>
        public abstract PlayerStatus playerStatus { get; protected set; }
        public abstract string currentFilePath { get; set; }
        public abstract float currentPlaySpeed { get; set; }
        public abstract bool isPlaying { get; }
        public abstract long currentPosition { get; protected set; }
        public abstract long currentPositionInSegment { get; }
        public abstract MappingTableType tableType { get; set; }
        public abstract bool canZoomIn { get; protected set; }
        public abstract bool canZoomOut { get; protected set; }
        public abstract int wheelEvent { get; protected set; }
        public abstract uint error { get; protected set; }
        public abstract ScreenRecordingStatus screenRecordingStatus { get; protected set; }
        public abstract string screenRecordingFilePath { get; }
        public abstract float encodingProgress { get; protected set; }
        public abstract ScreenshotStatus screenshotStatus { get; set; }
        public abstract string screenshotFilePath { get; }
        /// <summary>
        /// dataSource and playbackDelegate are write-only: callers give the player its
        /// collaborators but cannot read them back.
        /// </summary>
        public abstract PlaylistSource dataSource { set; }
        public abstract PlaybackDelegate playbackDelegate { set; }
        public abstract FileType currentFileType { get; }
        public abstract bool timeLabelEnabled { get; }
        public abstract bool speedLabelEnabled { get; }
        public abstract bool privacyFilterEnabled { get; }
        public abstract float privacyFilterValue { get; }
        public abstract bool isPlayable { get; set; }

        public abstract Size ScreenSize { get; }
        public abstract Point ScreenLocation { get; }
        public abstract bool IsVisible { get; }

        #endregion

        #region Methods

        //player control
        public abstract void zoomIn();
        public abstract void zoomOut();
        public abstract void zoomCheck();
        public abstract void setGamma(int gamma);
        public abstract bool IsSpeedSupported(float speed);
        public abstract void changeSpeed(float speed);
        public abstract void changeSpeedForward();
        public abstract void changeSpeedReverse();
        public abstract void setMute(bool mute);
        public abstract void play();
        public abstract void pause();
        public abstract void reset();
        public abstract void clearPlayList();
        public abstract void setVisibility(bool visible);

        // variable control
        public abstract void seek(long msTime);
        /// <summary>
        /// Moves playback to the end; it is the counterpart of seek, which takes a position in
        /// milliseconds.
        /// </summary>
        public abstract void seekEnd();
        public abstract void setScrub(bool bScrub);

        // render config
        public abstract void updateRenderSettings(bool drawSpeed, bool drawTime, bool enablePrivacyFilter, float privacyFilterValue, bool originalMainPlayer, MovieType movieType, bool creditPlayer, MappingTableType selectMovie);
        /// <summary>
        /// DActionEqrectEncoder calls this when an export is cancelled and when the export reports
        /// done or error.
        /// </summary>
        public abstract void restoreRenderSettings();
        public abstract void UpdateDisplayDateFormatSettings(DisplayDateFormatType type);
        public abstract void UpdateDisplaySpeedFormatSettings(DisplaySpeedFormatType type);

        public abstract void PrivacyFilterClear();
        public abstract void UpdatePrivacyFilterBlockScale(float blockScale);

        public abstract void UpdateVirtualViewArea(float width, float height, float areaX, float areaY, float areaWidth, float areaHeight);

        //screen recording
        public abstract bool startRecording(ShowNotificationCallback callback);
        public abstract void stopRecording();
        public abstract void cancelRecording();

        public abstract bool takeScreenshot(bool drawTime, bool drawSpeed, bool drawLogo, int width, int height, MappingTableType selectMovie);
        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// initialize takes the parent window, the hosting Decorator and the GL window rectangle,
        /// and its bool result reports the outcome.
        /// </summary>
        public abstract bool initialize(Window parentWindow, Decorator targetElement, Int32Rect glWindowRect);
        public abstract void finalize();
        
        /// <summary>
        /// Opens the current file of the given type and reports the outcome as an OpenResultCode.
        /// </summary>
        public abstract OpenResultCode setFile(FileType fileType, bool playWhenOpened, float screenRate);

        public abstract void RepaintDelay(int millisecondsDelay);

        public abstract void setGLWindowRect(Int32Rect glWindowRect);

        #endregion

        #region Equirectangular Export

        /// <summary>
        /// The returned encoder's Start and Cancel drive the export; DActionEqrectEncoder restores
        /// this player's render settings when the export ends.
        /// </summary>
        public abstract DActionEncoder CreateEquirectangularEncoder();

        #endregion

        #region Speed Rate

        /// <summary>
        /// Maps strings to strings for the speed choices; the meaning of keys and values is defined
        /// by the subclass.
        /// </summary>
        public abstract Dictionary<string, string> SpeedRateSource { get; }

        #endregion

        /// <summary>
        /// Raised by NotifyPropertyChanged so that data bindings refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Because of CallerMemberName, a call with no argument from inside a property setter
        /// passes that property's name, so setting currentPosition raises PropertyChanged with
        /// "currentPosition". The null check skips raising the event when no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
