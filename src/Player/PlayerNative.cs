/*
 * Declares the managed bridge to DActionPlayer.dll: callback delegate types the native library
 * calls back through, and P/Invoke signatures for service startup and shutdown, player lifetime,
 * playlist and transport control, view manipulation, overlays, screen recording, equirectangular
 * export and screenshots. DActionPlayerCreate returns an IntPtr, and the per-player imports take
 * an IntPtr as their player argument, while the service calls and DActionPlayerGetState take none.
 * Callbacks reach native code by two routes: ten delegates plus one userData pointer go through
 * DActionPlayerSetDelegate, and the two export delegates go as arguments to
 * DActionPlayerStartEquirectangularExport. The class keeps no state, so callers must hold the
 * player pointer and every delegate instance themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace DAction360D.Player
{
    /// <summary>
    /// Groups static extern imports with the nested delegate types their signatures use; it has no
    /// fields or instance members.
    /// </summary>
    class PlayerNative
    {
        /// <summary>
        /// Every callback type is declared Cdecl while every import below is StdCall, so native
        /// code must invoke these function pointers with the caller-cleans convention; on 32-bit
        /// x86 a mismatch unbalances the stack. CharSet has no effect here because this signature
        /// carries no strings.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void DActionCallbackNotifyStatus(Int32 state, IntPtr userData);

        /// <summary>
        /// The time value is a signed 64-bit integer, the same width as the Int64 positions passed
        /// to DActionPlayerSetPosition, so it can be fed back there without narrowing.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackProgress(Int64 hnsTime, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackNotifyRate(float rate, IntPtr userData);

        /// <summary>
        /// resumeCode is UInt64, the same type as the param argument of
        /// DActionPlayerContinuePlaylist.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackContinuePlaylist(UInt64 resumeCode, IntPtr userData);

        /// <summary>
        /// filePath is marshaled from a native null-terminated UTF-16 pointer into a managed string
        /// before the handler runs, so the handler receives text, not a pointer it could write
        /// through.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackNotifyFileChange([MarshalAs(UnmanagedType.LPWStr)] string filePath, Int64 hnsSegmentOffset, IntPtr userData);

        /// <summary>
        /// errorCode arrives as an unsigned 32-bit value; the handler gets no message text, only
        /// the number.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackNotifyError(UInt32 errorCode, IntPtr userData);

        /// <summary>
        /// Carries the same path and UInt32 index pair that DActionPlayerSetFileInfo accepts.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackGetFileInfo([MarshalAs(UnmanagedType.LPWStr)] string filePath, UInt32 unFileIndex, IntPtr userData);

        /// <summary>
        /// Delivers a UInt32 status together with an output path marshaled as a managed UTF-16
        /// string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackRecordingStatus(UInt32 recordingStatus, [MarshalAs(UnmanagedType.LPWStr)] string outputFilePath, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackRecordingEncoderProgress(float progress, IntPtr userData);

        /// <summary>
        /// success is a C# bool, which P/Invoke marshals by default as a 4-byte Win32 BOOL, so any
        /// nonzero value from native code reads as true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackScreenshotCompleted(bool success, [MarshalAs(UnmanagedType.LPWStr)] string outputFilePath, IntPtr userData);

        /// <summary>
        /// This type and the export progress type are not among the delegates registered through
        /// DActionPlayerSetDelegate; both are passed directly to
        /// DActionPlayerStartEquirectangularExport.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackEqrectExportStatus(UInt32 status, [MarshalAs(UnmanagedType.LPWStr)] string outputFilePath, IntPtr userData);

        /// <summary>
        /// Like the DActionPlayerSetDelegate callbacks, delegates handed to the export call become
        /// raw function pointers the garbage collector cannot track, so callers must keep them
        /// referenced until the export stops reporting.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackEqrectExportProgress(float fProgress, IntPtr userData);

        // Service Startup/Shutdown
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DActionPlayerServiceStartup();

        /// <summary>
        /// Takes no arguments and no player handle, matching DActionPlayerServiceStartup, which
        /// returns an int status.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerServiceShutdown();

        // Player Init/Destroy
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DActionPlayerCreate();

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerRepaint(IntPtr player);

        /// <summary>
        /// Takes no player handle, unlike the other per-player calls, so it cannot name one player
        /// among several.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DActionPlayerGetState();

        /// <summary>
        /// Takes the pointer from DActionPlayerCreate, a parent window handle and an int x, y,
        /// width and height for the player area, and returns an IntPtr rather than a status code.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DActionPlayerInitialize(IntPtr playerPtr, IntPtr parentHWND, int x, int y, int width, int height);

        /// <summary>
        /// Also returns an IntPtr; it is a separate import from DActionPlayerDelete, though both
        /// take the same player pointer.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr DActionPlayerShutdown(IntPtr playerPtr);

        /// <summary>
        /// Takes only width and height; the x and y given to DActionPlayerInitialize have no
        /// counterpart here.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerResizeWindow(IntPtr player, int width, int height);

        /// <summary>
        /// Each managed string becomes a native UTF-16 pointer in an array, and fileURLCount
        /// travels as a separate int, so pass the array's Length to keep the two consistent.
        /// Returns an int status.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int DActionPlayerSetPlaylist(
            IntPtr player,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] fileURLs,
            int fileURLCount,
            bool playWhenOpened,
            float screenRate);

        /// <summary>
        /// Returns a bool marshaled as a 4-byte BOOL, as do the other bool-returning imports.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DActionPlayerClearPlaylist(IntPtr player);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerSetVisibility(IntPtr player, bool visible);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DActionPlayerContinuePlaylist(IntPtr player, UInt64 param);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DActionPlayerPlay(IntPtr playerPtr);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DActionPlayerPause(IntPtr playerPtr);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerStop(IntPtr playerPtr);

        /// <summary>
        /// One call carries the scrub flag, the setNextPosition flag and the Int64 target, so the
        /// target position is sent even when setNextPosition is false.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DActionPlayerEnableScrub(IntPtr playerPtr, bool scrub, bool setNextPosition, Int64 hnsNextPosition);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DActionPlayerSetPosition(IntPtr playerPtr, Int64 hnsTime);

        /// <summary>
        /// Fills three out values in a single call: a position across the whole playlist, the
        /// current segment index and a position inside that segment, with the bool return reporting
        /// the call's outcome.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DActionPlayerGetPosition(IntPtr playerPtr, out Int64 hnsPositionInPlaylist, out UInt32 segmentIndex, out Int64 hnsPositionInSegment);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerDelete(IntPtr playerPtr);

        /// <summary>
        /// Registers ten callbacks and one userData pointer in one call. Native code keeps only raw
        /// function pointers made from these delegates, which the garbage collector does not see,
        /// so callers must keep every delegate instance referenced, for example in fields, for as
        /// long as the player may call back; a collected delegate leaves a dangling pointer.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerSetDelegate(
            IntPtr playerPtr,
            DActionCallbackNotifyStatus notifyStatus,
            DActionCallbackProgress progressFunc,
            DActionCallbackNotifyRate notifyRateFunc,
            DActionCallbackContinuePlaylist continuePlaylistFunc,
            DActionCallbackNotifyFileChange notifyFileChangeFunc,
            DActionCallbackNotifyError notifyErrorFunc,
            DActionCallbackGetFileInfo getFileInfoFunc,
            DActionCallbackRecordingStatus recordingStatusFunc,
            DActionCallbackRecordingEncoderProgress recordingEncoderProgressFunc,
            DActionCallbackScreenshotCompleted screenshotCompletedFunc,
            IntPtr userData);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerSetTableMode(IntPtr playerPtr, int tableType);

        /// <summary>
        /// Takes the same int tableType as DActionPlayerSetTableMode, plus a direction flag for
        /// zooming in or out.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerZoom(IntPtr playerPtr, int tableType, bool zoomIn);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerSetRotateAngle(IntPtr pPlayer, float angle);

        /// <summary>
        /// Both results come back as out bools, each marshaled as a 4-byte BOOL.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerGetZoomStatus(IntPtr playerPtr, out bool canZoomIn, out bool canZoomOut);

        /// <summary>
        /// Lets a caller test a float speed before handing the same value to
        /// DActionPlayerChangeSpeed.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DActionPlayerIsSpeedSupported(IntPtr playerPtr, float speed);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerChangeSpeed(IntPtr playerPtr, float speed);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerFastForward(IntPtr playerPtr);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerRewind(IntPtr playerPtr);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerSetMute(IntPtr playerPtr, bool mute);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerDragStart(IntPtr playerPtr, Int32 startX, Int32 startY);

        /// <summary>
        /// DragMove and DragStop share one signature, a move pair and a new-position pair, while
        /// DragStart receives only a start point.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerDragMove(IntPtr playerPtr, Int32 moveX, Int32 moveY, Int32 newPositionX, Int32 newPositionY);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerDragStop(IntPtr playerPtr, Int32 moveX, Int32 moveY, Int32 newPositionX, Int32 newPositionY);

        /// <summary>
        /// The gamma int here has the same type as the nGamma argument of
        /// DActionPlayerStartEquirectangularExport.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerGamma(IntPtr playerPtr, Int32 gamma);

        /// <summary>
        /// Adds a UInt64 file time and an array of floats to the path and index pair; the element
        /// count is passed separately in unSpeedInfoCount, so it must match the array's Length.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern void DActionPlayerSetFileInfo(
            IntPtr pPlayerPtr, 
            [MarshalAs(UnmanagedType.LPWStr)] String filePath, 
            UInt32 unFileIndex, 
            UInt64 unFileTime, 
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4, SizeParamIndex = 1)] 
            float[] speedArray, 
            UInt32 unSpeedInfoCount);

        /// <summary>
        /// All five render options go in one call, so changing one setting means passing the
        /// current values of the other four.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern void DActionPlayerUpdateRenderSettings(IntPtr pPlayerPtr, bool drawSpeed, bool drawTime, bool privacyFilter, bool creditPlayer, int selectMovie);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern void DActionPlayerUpdateDisplayDateFormat(IntPtr pPlayerPtr, int displayDateFormatType);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern void DActionPlayerUpdateDisplaySpeedFormat(IntPtr pPlayerPtr, int displaySpeedFormatType);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerPrivacyFilterClear(IntPtr pPlayer);

        /// <summary>
        /// Takes a single float scale; DActionPlayerPrivacyFilterClear is the separate call that
        /// takes none.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerUpdatePrivacyFilterBlockScale(IntPtr pPlayer, float blockScale);

        /// <summary>
        /// Seven floats: an overall width and height, then the x, y, width and height of the area
        /// inside it.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerUpdateVirtualViewArea(IntPtr pPlayer, float width, float height, float areaX, float areaY, float areaWidth, float areaHeight);

        // Screen Recording
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DActionPlayerScreenRecordingStartCapture(IntPtr playerPtr, Int64 hnsStartTime, bool bDrawTime, bool bDrawSpeed, UInt32 outputFrameWidth, UInt32 outputFrameHeight);

        /// <summary>
        /// Takes only the player pointer, unlike DActionPlayerScreenRecordingStartCapture, which
        /// carries the start time, overlay flags and output frame size.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DActionPlayerScreenRecordingStartEncoding(IntPtr playerPtr);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerScreenRecordingCancel(IntPtr playerPtr);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerScreenRecordingContinue(IntPtr playerPtr);

        // Equirectangular Recording
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int DActionPlayerStartEquirectangularExport(
            IntPtr playerPtr,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] filePaths,
            int filePathCount,
            string outFilePath,
            UInt32 unFrameWidth, 
            UInt32 unFrameHeight, 
            int nGamma, 
            float fRotateAngle,
            DActionCallbackEqrectExportStatus statusCallback, 
            DActionCallbackEqrectExportProgress progressCallback);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DActionPlayerCancelEquirectangularExport(IntPtr playerPtr);

        /// <summary>
        /// Returns an int status, as DActionPlayerCancelEquirectangularExport does, while the
        /// screen recording cancel and continue calls return nothing.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DActionPlayerContinueEquirectangularExport(IntPtr playerPtr);

        // Screenshot
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool DActionPlayerTakeScreenshot(IntPtr playerPtr, Int64 hnsStartTime, UInt32 segmentIndex, bool bDrawTime, bool bDrawSpeed, bool bDrawLogo, UInt64 fileTime, float speed, int width, int height, int selectMovie);

        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void DActionPlayerCallbackScreenshotCompletion(IntPtr playerPtr);

        /// <summary>
        /// Returns a UInt32 value rather than a bool.
        /// </summary>
        [DllImport("DActionPlayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 DActionPlayerCheckEncodingCapability(IntPtr playerPtr);
    }
}
