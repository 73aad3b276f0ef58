/*
 * Runs an equirectangular export through native player calls and passes its events on to a
 * caller-supplied DActionEncoderCallback. Start stores the dispatcher object and the callback,
 * then hands two managed callbacks to the native export. Progress reports are forwarded as they
 * arrive. After each status report, the next export step is resumed on the dispatcher thread. A
 * done or error status, or a Cancel, ends with the player's render settings being restored.
 */
using System;
using System.Linq;
using System.Windows.Threading;

namespace DAction360D.Player
{
    internal class DActionEqrectEncoder : DActionEncoder
    {
        private IntPtr _playerPtr = IntPtr.Zero;
        private DActionPlayer _player;

        private DispatcherObject _targetObject;
        private DActionEncoderCallback _callback;

        /// <summary>
        /// The delegates are held in fields so they stay referenced for as long as native code may
        /// call them; a delegate passed only as an argument could be garbage collected.
        /// </summary>
        private PlayerNative.DActionCallbackEqrectExportProgress _progressCallback;
        private PlayerNative.DActionCallbackEqrectExportStatus _statusCallback;

        public DActionEqrectEncoder(IntPtr playerPtr, DActionPlayer player)
        {
            _playerPtr = playerPtr;
            _player = player;
        }

        #region Context
        public override int Start(DispatcherObject dispatcherObject, DActionEncoderCallback callback, string[] filePaths, string outFilePath, int gamma, float rotateAngle, uint frameWidth, uint frameHeight)
        {
            _targetObject = dispatcherObject;
            _callback = callback;
            _statusCallback = StatusCallback;
            _progressCallback = ProgressCallback;

            return PlayerNative.DActionPlayerStartEquirectangularExport(_playerPtr, filePaths, filePaths.Count(), outFilePath, frameWidth, frameHeight, gamma, rotateAngle, _statusCallback, _progressCallback);
        }

        public override bool Cancel()
        {
            int retval = PlayerNative.DActionPlayerCancelEquirectangularExport(_playerPtr);
            _player.restoreRenderSettings();

            // The native cancel call signals success by returning zero.
            return retval == 0;
        }
        #endregion

        #region P/Invoke Methods

        private void ProgressCallback(float progress, IntPtr userData)
        {
            _callback.DActionEncoderCallbackProgress(this, progress);
        }

        private void StatusCallback(uint status, string outputFilePath, IntPtr userData)
        {
            // Every status, including the final ones, is followed by a continue request posted
            // asynchronously to the dispatcher, so it runs on that object's thread after this
            // callback returns.
            _targetObject.Dispatcher.BeginInvoke(new Action(() =>
            {
                PlayerNative.DActionPlayerContinueEquirectangularExport(_playerPtr);
            }));

            if (status == (int)V360TaskStatus.V360STATUS_DONE || status == (int)V360TaskStatus.V360STATUS_ERROR)
            {
                bool success = status == (int)V360TaskStatus.V360STATUS_DONE;
                _callback.DActionEncoderCallbackResult(this, success);
                _player.restoreRenderSettings();
            }
        }
        #endregion
    }
}
