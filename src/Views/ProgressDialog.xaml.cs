/*
 * Modal progress dialog that runs a caller's action on a background task, shows its message and
 * progress through bound properties, and closes itself when the action ends. Cancelling works in
 * one of two ways. One is the CancellationTokenSource, which exists only while
 * ShowDialogWithProgressAction runs its action. The other is the ProgressDialogCanceled event,
 * which is raised and then cleared. Window_Closing refuses user closes while work or cancelling is
 * pending, or while IsCancelable is false, and ForceClose resets that state so its own close goes
 * through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DAction360D.Views
{
    /// <summary>
    /// プログレスダイアログ
    /// </summary>
    public partial class ProgressDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private string _Message;
        /// <summary>表示メッセージ</summary>
        public string Message
        {
            get { return _Message; }
            set
            {
                // Each setter raises PropertyChanged only when the value differs, so assigning the
                // same message twice notifies bindings once.
                if (_Message != value)
                {
                    _Message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        private bool _IsIndeterminate;
        /// <summary>進捗を不明とした場合は <c>true</c></summary>
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                if (_IsIndeterminate != value)
                {
                    _IsIndeterminate = value;
                    RaisePropertyChanged("IsIndeterminate");
                }
            }
        }

        private int _Minimum;
        /// <summary>進捗の最小値</summary>
        public int Minimum
        {
            get { return _Minimum; }
            set
            {
                if (_Minimum != value)
                {
                    _Minimum = value;
                    RaisePropertyChanged("Minimum");
                }
            }
        }

        private int _Maximum;
        /// <summary>進捗の最大値</summary>
        public int Maximum
        {
            get { return _Maximum; }
            set
            {
                if (_Maximum != value)
                {
                    _Maximum = value;
                    RaisePropertyChanged("Maximum");
                }
            }
        }

        private int _Value;
        /// <summary>進捗現在値</summary>
        public int Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }

        private bool _IsCancelable;
        /// <summary>キャンセル可能とした場合は <c>true</c></summary>
        public bool IsCancelable
        {
            get { return _IsCancelable; }
            set
            {
                if (_IsCancelable != value)
                {
                    _IsCancelable = value;
                    RaisePropertyChanged("IsCancelable");
                }
            }
        }

        /// <summary>実行中に発生した例外</summary>
        public Exception Exception
        {
            get;
            private set;
        }

        /// <summary>
        /// Non-null from the start of the action until its continuation disposes it; both cancel
        /// handlers test it to know an action is still running.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Used when no token source is active; it is set to null right after being raised, so a
        /// second cancel request does not raise it again.
        /// </summary>
        public EventHandler ProgressDialogCanceled;
        /// <summary>
        /// Set once cancelling through the event has been requested; it keeps the window open until
        /// ForceClose clears it.
        /// </summary>
        public bool isCanceling = false;
        /// <summary>
        /// キャンセルボタン押下時
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (CancellationTokenSource != null)
            {
                // IsCancelable false and an indeterminate bar show that cancelling is under way;
                // with Cancel(true) the first throwing callback stops the rest, and the action
                // stops only when it watches its token.
                IsCancelable = false;
                Message = Properties.Languages.ProgressDialogMessageCanceling;
                IsIndeterminate = true;
                CancellationTokenSource.Cancel(true);
            }
            else if(ProgressDialogCanceled != null)
            {
                IsCancelable = false;
                Message = Properties.Languages.ProgressDialogMessageCanceling;
                IsIndeterminate = true;

                // With no token source, the request goes straight to the event's handlers.
                ProgressDialogCanceled(this, new EventArgs());
                ProgressDialogCanceled = null;
                isCanceling = true;
            }
        }

        /// <summary>
        /// ウィンドウのクローズボタン押下時
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CancellationTokenSource != null)
            {
                IsCancelable = false;
                Message = Properties.Languages.ProgressDialogMessageCanceling;
                IsIndeterminate = true;
                CancellationTokenSource.Cancel(true);
                // The close is refused while the action runs; the dialog closes later through
                // ForceClose once the action ends.
                e.Cancel = true;
            }
            else if(ProgressDialogCanceled != null)
            {
                IsCancelable = false;
                Message = Properties.Languages.ProgressDialogMessageCanceling;
                IsIndeterminate = true;
                e.Cancel = true;
                // The event is raised after this handler returns, through the dispatcher; the ?.
                // covers it having been cleared in between, for example by ForceClose.
                Dispatcher.InvokeAsync(() => {
                    ProgressDialogCanceled?.Invoke(this, new EventArgs());
                    ProgressDialogCanceled = null;
                });
                isCanceling = true;
            }
            else if (isCanceling)
            {
                // A cancel already requested through the event keeps the window open until
                // ForceClose clears isCanceling.
                e.Cancel = true;
            }
            else
            {
                // キャンセル可能となっていない場合には閉じられないようにする。
                // クローズ可能状態にするには、ダイアログを開いたプロセスから
                // ForceCloseを呼びださなければならない。
                if (!IsCancelable)
                {
                    e.Cancel = true;
                }
            }
        }

        #region INotifyPropertyChanged メンバ

        /// <summary>プロパティ変更時</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region RaisePropertyChanged

        /// <summary>プロパティを変更通知</summary>
        /// <param name="propertyName">変更したプロパティの名前</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// バックグラウンドで処理を行いながらダイアログ表示
        /// </summary>
        /// <param name="action">実行したい処理</param>
        /// <returns>処理が正常に終了した場合は <c>true</c></returns>
        public bool? ShowDialogWithProgressAction(Action<CancellationToken> action)
        {
            // ユーザーが処理の中断を要求するかタイムアウトするまで、
            // まだ起動していないタスクはオブジェクトが解放されるまで Block される実装になっていた。
            // CancellationTokenSourceのDisposeが実行されないとCancellationTokenも解放されず
            // Actionの終了待ち続けるせいで、常にタイムアウトが発生する挙動だったので直しためにvoid async Task　にして非同期呼び出しするようにした。

            new Func<Task>(async () =>
            {
                // The async lambda runs synchronously up to its first await, so the token source
                // exists and the action has started before ShowDialog below starts its message
                // loop.
                CancellationTokenSource = new CancellationTokenSource();

                CancellationToken cancellationToken = CancellationTokenSource.Token;

                try
                {
                    bool taskResult = false;
                    // A token that is already cancelled before start leaves the task Canceled.
                    // ContinueWith runs for every outcome, so a faulted action gives false here
                    // without reaching the catch, and its exception is kept in Exception. It runs
                    // on the dialog's dispatcher, so the cancel handlers never see the source
                    // disposed.
                    await Task.Factory.StartNew(
                        () => action(cancellationToken),
                        cancellationToken)
                    .ContinueWith(t =>
                    {
                        CancellationTokenSource.Dispose();
                        CancellationTokenSource = null;
                        taskResult = !t.IsCanceled && !t.IsFaulted;
                        // After a cancel, t.Exception is null, so Exception is reset to null;
                        // after a fault, InnerException takes the first wrapped exception.
                        Exception = t.Exception?.InnerException;
                    }, TaskScheduler.FromCurrentSynchronizationContext());

                    // After the await, this runs on the dialog's dispatcher. The action has ended,
                    // so the window may close and keep this result.
                    IsCancelable = true;
                    // Setting DialogResult on a window shown with ShowDialog closes it, and the
                    // value becomes what ShowDialog returns.
                    DialogResult = taskResult;
                }
                catch (Exception e)
                {
                    Exception = e;
                    DialogResult = false;
                }
                finally
                {
                    // 指定された処理が終了したら、ダイアログを閉じる権限を与え、それに伴って閉じる
                    ForceClose();
                }
            }).Invoke();

            // Must be called on the dialog's UI thread, because the continuation is scheduled on
            // the current synchronization context; ShowDialog blocks here until the dialog closes.
            return ShowDialog();
        }

        /// <summary>
        /// ダイアログを閉じる権限を与え、ダイアログを閉じる
        /// </summary>
        public void ForceClose()
        {
            // キャンセル中でないことにして強制的に閉じられるようにした
            isCanceling = false;
            // Clearing the event and isCanceling lets Window_Closing fall to its last branch, and
            // IsCancelable true makes that branch allow the close.
            ProgressDialogCanceled = null;

            // ダイアログを閉じて問題ない状態にしてから閉じる
            IsCancelable = true;
            Close();
        }
    }
}
