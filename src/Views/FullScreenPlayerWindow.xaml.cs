/*
 * Shows the front, rear and cabin players full screen by moving each player's hosted Win32 render
 * window into this window's three hosts on load, and handing them back when the window closes. One
 * hook procedure is attached to all three render windows. Through it, mouse movement over the
 * video opens the control popup, which a three-second timer hides again, and Esc or Alt+Enter
 * close the window. A change of the view model's TableType chooses which hosts are visible, which
 * player the view model drives and the render settings each player gets. Every close runs
 * DismissPlayerFromWindow through Window_Closing, and that method returns at once when the hosts
 * are already empty, so calling it first from CloseInternal is harmless.
 */
using DAction360D.Common;
using DAction360D.Player;
using DAction360D.ViewModels.UserControls;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace DAction360D.Views
{
    /// <summary>
    /// FullScreenPlayerWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FullScreenPlayerWindow : Window
    {
        /// <summary>前面プレイヤー</summary>
        private DAction360D.Player.DActionPlayer MainPlayer;
        /// <summary>後面プレイヤー</summary>
        private DAction360D.Player.DActionPlayer RearPlayer;
        /// <summary>車内プレイヤー</summary>
        private DAction360D.Player.DActionPlayer CabinPlayer;

        /// <summary>
        /// Non-client hit-test message; the render windows receive it as the pointer moves over
        /// them, so it serves here as a mouse-move signal.
        /// </summary>
        private const int WM_NCHITTEST = 0x84;

        /// <summary>再生系のキー操作が有効なプレイヤーの列挙子を返す</summary>
        private IEnumerable<Player.DActionPlayer> Players
        {
            // Evaluated anew on each enumeration, in the fixed order front, rear, cabin, skipping
            // any player whose isPlayable is false; with no playable player the sequence is empty
            // and the loops over it do nothing.
            get
            {
                if (MainPlayer.isPlayable) yield return MainPlayer;
                if (RearPlayer.isPlayable) yield return RearPlayer;
                if (CabinPlayer.isPlayable) yield return CabinPlayer;
            }
        }

        /// <summary>
        /// コンストラクタ(メインウィンドウ呼び出し用)
        /// </summary>
        /// <param name="MainPlayer">前面プレイヤーのインスタンス</param>
        /// <param name="RearPlayer">後面プレイヤーのインスタンス</param>
        /// <param name="CabinPlayer">車内プレイヤーのインスタンス</param>
        public FullScreenPlayerWindow(DAction360D.Player.DActionPlayer MainPlayer, DAction360D.Player.DActionPlayer RearPlayer, DAction360D.Player.DActionPlayer CabinPlayer)
        {
            // CoordinateLayout only swaps a resource style, so it can run before the player fields
            // below are assigned.
            InitializeComponent();
            CoordinateLayout();

            this.MainPlayer = MainPlayer;
            this.RearPlayer = RearPlayer;
            this.CabinPlayer = CabinPlayer;
        }

        /// <summary>
        /// 読み込み時の動作
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // レンダリングプレイヤーをDActionPlayerからフルスクリーンウィンドウへ移動
            WindowHostElementMain.Child = MainPlayer._classWin32;
            // All three hosts take a render window even when a player is not playable; which hosts
            // are shown is decided only when TableType changes.
            WindowHostElementRear.Child = RearPlayer._classWin32;
            WindowHostElementCabin.Child = CabinPlayer._classWin32;

            // フックプロシージャを作成
            playerWindowMessageHook = new HwndSourceHook(WndProc);
            // プレイヤーのウィンドウにメッセージフックを追加
            MainPlayer._classWin32.MessageHook += playerWindowMessageHook;
            // The same delegate is kept in playerWindowMessageHook so that DismissPlayerFromWindow
            // can remove exactly this instance from all three windows.
            RearPlayer._classWin32.MessageHook += playerWindowMessageHook;
            CabinPlayer._classWin32.MessageHook += playerWindowMessageHook;

            // Movement over the popup itself restarts the hide timer; the popup stays closed until
            // the first detected mouse move.
            Control.MouseMove += Control_MouseMove;
            Control.IsOpen = false;

            // フルスクリーンウィンドウを最大化
            WindowState = WindowState.Maximized;

            // フルスクリーンウィンドウを最前面へもっていく(タブブラウザ対策)
            SetWindowPos(new WindowInteropHelper(this).Handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);

            // キャンバス制御
            MainPlayer.RepaintDelay(300);
            RearPlayer.RepaintDelay(300);
            CabinPlayer.RepaintDelay(300);
        }

        #region WndProc hook
        /// <summary>
        /// Last pointer position seen in WM_NCHITTEST; both start at 0, and a move is acted on only
        /// when the previous position has both coordinates nonzero.
        /// </summary>
        private int oldX = 0;
        private int oldY = 0;
        /// <summary>
        /// Hide timer for the control popup; it is non-null while a countdown is pending, and
        /// CloseControl sets it back to null.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        private HwndSourceHook playerWindowMessageHook;

        /// <summary>
        /// メッセージプロシージャ
        /// </summary>
        /// <param name="hwnd">ハンドル</param>
        /// <param name="msg">メッセージ識別子</param>
        /// <param name="wParam">追加情報(WParam)</param>
        /// <param name="lParam">追加情報(LParam)</param>
        /// <param name="handled">メッセージが処理されたら<c>true</c>、処理されなかったら<c>false</c></param>
        /// <returns>メッセージ処理に対する返り値(あれば)</returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Messages pass on unhandled unless one of the branches below claims them.
            handled = false;
            if (msg == WM_NCHITTEST)
            {
                // WM_NCHITTEST packs the screen position into lParam, x in the low 16 bits and y
                // in the high 16 bits; for example lParam 0x01F40320 gives x 800 and y 500.
                int mouseX = lParam.ToInt32() & 0xffff;
                int mouseY = lParam.ToInt32() >> 16;

                // Repeated hit tests at the same position are ignored, so only real movement
                // reopens the popup.
                if (oldX != mouseX || oldY != mouseY)
                {
                    // With the stored position still at 0,0, a reading is only stored; e.g. a
                    // first reading of 800,500 is stored, and a later 801,500 opens the popup.
                    if (oldX != 0 && oldY != 0) // 起動時に0 0 が入ることへの対策
                    {
                        handled = true;
                        OnMouseMoved();
                    }
                    oldX = mouseX;
                    oldY = mouseY;
                }
            }
            else if (AltEnterCheck(msg, wParam, lParam) == true)
            {
                handled = true;
            }
            else if (msg == WM_KEYDOWN)   // KeyDown
            {
                // Reached only when AltEnterCheck returned false, so an Enter press with Alt never
                // gets here.
                handled = OnKeyDown(wParam);
            }
            // Always returns zero; whether the message was consumed is reported only through
            // handled.
            return IntPtr.Zero;
        }

        /// <summary>マウス操作検出時の処理</summary>
        private void OnMouseMoved()
        {
            // The popup reopens on every detected move, but a timer is created only when none is
            // pending, so moving over the video does not extend the three seconds; moves at 0 s
            // and 2 s still hide the popup at about 3 s.
            Control.IsOpen = true;

            if (dispatcherTimer != null) return;

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Start();
        }

        /// <summary>コントロールパネルのマウス移動検出時の処理</summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            // Unlike OnMouseMoved, movement over the popup restarts the countdown from zero; a
            // move at 2.5 s pushes hiding to about 5.5 s.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer.Tick -= dispatcherTimer_Tick;
                dispatcherTimer = null;
            }

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Start();
        }

        /// <summary>キー入力検出時の処理</summary>
        /// <param name="wParam">追加情報(入力されたキーコード)</param>
        /// <returns>ハンドルされた場合は<c>true</c>、されなかったら<c>false</c></returns>
        private bool OnKeyDown(IntPtr wParam)
        {
            int keyCode = wParam.ToInt32();
            // Esc closes the window and marks the key handled; every other key is left for the
            // render window.
            if (keyCode == 27)  // Esc
            {
                CloseInternal();
                return true;
            }
            return false;
        }

        /// <summary>Alt+Enter入力検出時の処理(対象文字パターンと一致していた場合はウィンドウを閉じる)</summary>
        /// <param name="msg">メッセージ識別子</param>
        /// <param name="wParam">追加情報(入力されたキーコード)</param>
        /// <param name="lParam">追加情報(キーのフラグ)</param>
        /// <returns>Alt+Enterが入力されてウィンドウを閉じたら<c>true</c>、それ以外は<c>false</c></returns>
        private bool AltEnterCheck(int msg, IntPtr wParam, IntPtr lParam)
        {
            // Keys pressed with Alt arrive as WM_SYSKEYDOWN, so both key-down messages are
            // checked.
            if ((msg == WM_KEYDOWN) || (msg == WM_SYSKEYDOWN))
            {
                int keyCode = wParam.ToInt32();
                // The high word of a key message's lParam holds the key flags; bit 0x2000 there is
                // the context code, set while Alt is held, and key code 13 is Enter.
                int keyFlags = lParam.ToInt32() >> 16;

                if ((keyCode == 13) && ((keyFlags & 0x2000)!=0))    // Alt + Enter
                {
                    CloseInternal();
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>タイムアウト時の動作</summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // While the pointer is over the speed selector the popup stays open; the timer keeps
            // running, so the check repeats every three seconds.
            if (SpeedRate.IsMouseOver)
            {
                return;
            }

            CloseControl();
        }

        /// <summary>
        /// コントロールパネルを閉じてタイマーを破棄する
        /// </summary>
        private void CloseControl()
        {
            // Stopping and unsubscribing before dropping the reference keeps the old timer from
            // ticking again, and the null lets the next move start a fresh countdown.
            Control.IsOpen = false;
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= dispatcherTimer_Tick;
            dispatcherTimer = null;
        }
        #endregion

        /// <summary>閉じるときの動作</summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // フルスクリーンウィンドウからプレイヤーを退避
            DismissPlayerFromWindow();
            // The closed window no longer follows the view model.
            if (DataContext is PlayerUserControlViewModel vm)
                vm.PropertyChanged -= Vm_PropertyChanged;

            // キャンバスを戻す
            MainPlayer.RepaintDelay(300);
            // Each player gets the same RepaintDelay(300) request as on load, now that its render
            // window has left this window.
            RearPlayer.RepaintDelay(300);
            CabinPlayer.RepaintDelay(300);
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // The full-screen button closes through the same path as Esc and Alt+Enter.
            CloseInternal();
        }


        /// <summary>フルスクリーンウィンドウからプレイヤーを退避させる</summary>
        public void DismissPlayerFromWindow()
        {
            // 何もホストしてないなら何もしない
            if (WindowHostElementMain.Child == null)
                return;

            // プレイヤーウィンドウからメッセージフックを取り外す
            if (MainPlayer != null)
            {
                // Hooks are removed only for players that are set, and before the render windows
                // are taken out of their hosts.
                MainPlayer._classWin32.MessageHook -= playerWindowMessageHook;
            }
            if(RearPlayer!=null)
            {
                RearPlayer._classWin32.MessageHook -= playerWindowMessageHook;
            }
            if (CabinPlayer != null)
            {
                CabinPlayer._classWin32.MessageHook -= playerWindowMessageHook;
            }

            // フックプロシージャを破棄
            playerWindowMessageHook = null;

            // フルスクリーンウィンドウからプレイヤーウィンドウを取り外す
            WindowHostElementMain.Child = null;
            WindowHostElementRear.Child = null;
            WindowHostElementCabin.Child = null;

            // ボタンとスライダーのポップアップを閉じる
            Control.IsOpen = false;
        }

        /// <summary>終了時の処理</summary>
        private void CloseInternal()
        {
            // Dismissing first releases the hooks and hosts before Close raises Window_Closing,
            // whose own call then returns at once because the front host is empty.
            DismissPlayerFromWindow();
            Close();
        }

        #region Methods
        /// <summary>
        /// シークバードラッグ時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thumb_DragStarted(object sender, RoutedEventArgs e)
        {
            // Expects DataContext to be a PlayerUserControlViewModel; scrub mode is switched on
            // the view model's three players rather than on this window's fields, and
            // DragCompleted switches it off the same way.
            PlayerUserControlViewModel vm = this.DataContext as PlayerUserControlViewModel;
            vm.MainPlayer.setScrub(true);
            vm.RearPlayer.setScrub(true);
            vm.CabinPlayer.setScrub(true);
        }

        /// <summary>
        /// シークバーのドラッグ終了時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thumb_DragCompleted(object sender, RoutedEventArgs e)
        {
            PlayerUserControlViewModel vm = this.DataContext as PlayerUserControlViewModel;
            vm.MainPlayer.setScrub(false);
            vm.RearPlayer.setScrub(false);
            vm.CabinPlayer.setScrub(false);
        }

        /// <summary>
        /// 対応したOSに応じた動作
        /// </summary>
        private void CoordinateLayout()
        {
            // Only systems before Windows 8 get the replaced text style; on later systems the XAML
            // resources stay as they are.
            if (!CommonUtil.IsWin8OrMore())
            {
                // Win7の場合はボタンのスタイルを変更する
                ChangeLayoutForWin7();
            }
        }

        /// <summary>
        /// Win7用のボタンスタイルを当てる
        /// </summary>
        private void ChangeLayoutForWin7()
        {
            var baseStyle = Resources["CutButtonTextStyleWin7"] as Style;
            if (baseStyle == null)
            {
                return;
            }

            // The new style is based on the Win7 style and targets TextBlock; storing it under
            // CutButtonTextStyle replaces that key in this window's resources, and without the
            // Win7 style nothing changes.
            var replaceStyle = new Style(typeof(TextBlock), baseStyle);

            // 新しいスタイルを当て直す
            Resources["CutButtonTextStyle"] = replaceStyle;
        }

        /// <summary>
        /// プレイヤーのデータコンテキスト変更時の動作
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The previous view model is no longer followed.
            if (e.OldValue is PlayerUserControlViewModel oldVm)
                oldVm.PropertyChanged -= Vm_PropertyChanged;
            // Until the constructor has assigned the players, no view model is followed, so
            // TableType changes in that time are not acted on.
            if (MainPlayer == null)
            {
                return;
            }

            var vm = DataContext as PlayerUserControlViewModel;
            if (vm == null)
            {
                return;
            }

            // テーブルタイプの変更を監視
            vm.PropertyChanged += Vm_PropertyChanged;
        }

        /// <summary>
        /// プレイヤーのコンテキストのプロパティ変更時の動作
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var vm = sender as PlayerUserControlViewModel;
            string propertyName = e.PropertyName;

            // Only TableType is acted on: OnTableTypeChanged first sets host visibility and
            // vm.Player, then render settings are pushed to the players the chosen table shows.
            switch (propertyName)
            {
                case "TableType":
                    OnTableTypeChanged(sender);

                    // In Original mode all three players are updated: the front one gets
                    // DispSpeedLabel and DispTimeLabel, the rear one gets DispSpeedLabel only when
                    // there is no cabin movie, and the cabin one only when there is, never with
                    // the time label.
                    if (vm.SelectMovie == MappingTableType.Original)
                    {
                        // 各レンダラにテーブルを適用する
                        if (MainPlayer != null)
                        {
                            MainPlayer.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, vm.HasMovieRear == false, MovieType.Front, vm.HasMovieCabin == false, vm.SelectMovie);
                        }

                        if (RearPlayer != null)
                        {
                            // 後面の操作指定
                            RearPlayer.updateRenderSettings(vm.HasMovieCabin == false ? vm.DispSpeedLabel : false, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Rear, false, vm.SelectMovie);
                        }

                        if (CabinPlayer != null)
                        {
                            // 車内の操作指定
                            CabinPlayer.updateRenderSettings(vm.HasMovieCabin == true ? vm.DispSpeedLabel : false, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Cabin, vm.HasMovieCabin == true, vm.SelectMovie);
                        }
                    }
                    else if (vm.SelectMovie == MappingTableType.BypassFront)
                    {
                        // Each bypass mode and Panorama update only the one player they show, with
                        // the same flags apart from the movie type.
                        if (MainPlayer != null)
                        {
                            MainPlayer.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Front, true, vm.SelectMovie);
                        }
                    }
                    else if (vm.SelectMovie == MappingTableType.BypassRear)
                    {
                        if (RearPlayer != null)
                        {
                            RearPlayer.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Rear, true, vm.SelectMovie);
                        }
                    }
                    else if (vm.SelectMovie == MappingTableType.Panorama)
                    {
                        if (CabinPlayer != null)
                        {
                            CabinPlayer.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Cabin, true, vm.SelectMovie);
                        }
                    }


                    break;
            }
        }

        /// <summary>
        /// 再生速度を変更したときの動作
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">イベント情報</param>
        private void SpeedRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PlayerUserControlViewModel vm = this.DataContext as PlayerUserControlViewModel;

            float speed;
            // SelectedValue must be a string that float.TryParse accepts in the current culture;
            // "1.5" gives 1.5, while a non-string or unparsable value leaves every player
            // unchanged.
            if (float.TryParse((sender as ComboBox).SelectedValue as string, out speed))
            {
                // While playing, changeSpeed is called on each playable player; otherwise the
                // value is only stored in currentPlaySpeed.
                if (vm.IsPlaying)
                {
                    // 各プレイヤーに再生速度を反映させる
                    foreach (DAction360D.Player.DActionPlayer player in Players)
                    {
                                player.changeSpeed(speed);
                    }
                }
                else
                {
                    // 再生をしていない場合は指定の値を変更する
                    foreach (DAction360D.Player.DActionPlayer player in Players)
                    {
                                player.currentPlaySpeed = speed;
                    }
                }
            }
        }

        /// <summary>
        /// テーブル種別変更時の動作
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        private void OnTableTypeChanged(object sender)
        {
            var vm = sender as PlayerUserControlViewModel;
            
            // プレイヤーの変更を画面に反映させる
            switch (vm.SelectMovie)
            {
                case MappingTableType.Original:
                    {
                        // Original makes the cabin host square: a height of 540 gives a width of
                        // 540.
                        WindowHostElementCabin.Width = WindowHostElementCabin.Height;
                        WindowHostElementMain.Visibility = MainPlayer.isPlayable ? Visibility.Visible : Visibility.Collapsed;
                        WindowHostElementRear.Visibility = RearPlayer.isPlayable ? Visibility.Visible : Visibility.Collapsed;
                        WindowHostElementCabin.Visibility = Visibility.Visible; // 円天のみの場合を考慮して、前面が動画を持っていないときも表示する
                        // vm.Player becomes the first playable player in the order front, cabin,
                        // rear; if none is playable it keeps its previous value.
                        if (MainPlayer.isPlayable)
                            vm.Player = MainPlayer;
                        else if (CabinPlayer.isPlayable)
                            vm.Player = CabinPlayer;
                        else if (RearPlayer.isPlayable)
                            vm.Player = RearPlayer;
                        break;
                    }
                case MappingTableType.BypassFront:
                    {
                        WindowHostElementMain.Visibility = Visibility.Visible;
                        WindowHostElementRear.Visibility = Visibility.Collapsed;
                        WindowHostElementCabin.Visibility = Visibility.Collapsed;
                        // The bypass and panorama modes set vm.Player without checking isPlayable.
                        vm.Player = MainPlayer;
                        break;
                    }
                case MappingTableType.Panorama:
                    {
                        // Panorama makes the cabin host 16:9: a height of 540 gives a width of
                        // 960. The bypass modes leave the cabin width as last set.
                        WindowHostElementCabin.Width = (WindowHostElementCabin.Height * (16.0f / 9.0f));
                        WindowHostElementMain.Visibility = Visibility.Collapsed;
                        WindowHostElementRear.Visibility = Visibility.Collapsed;
                        WindowHostElementCabin.Visibility = Visibility.Visible;
                        vm.Player = CabinPlayer;
                        break;
                    }
                case MappingTableType.BypassRear:
                    {
                        WindowHostElementMain.Visibility = Visibility.Collapsed;
                        WindowHostElementRear.Visibility = Visibility.Visible;
                        WindowHostElementCabin.Visibility = Visibility.Collapsed;
                        vm.Player = RearPlayer;
                        break;
                    }
            }        
        }

        #endregion
        #region SetWindowPos call
        /// <summary>
        /// Win32 SetWindowPos, used once on load to raise this window into the topmost band.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWnd2, int x, int y, int cx, int cy, int uFlags);

        /// <summary>
        /// HWND_TOPMOST (-1) places the window above all non-topmost windows, and SWP_NOSIZE with
        /// SWP_NOMOVE make the call ignore the zero position and size arguments.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        #endregion

        public void OnMouseEnterHandler(object sender, MouseEventArgs e)
        {
            // 適切でないカーソルが設定されてしまうため未定義のカーソルが指定されていたら
            // 強制的に通常のカーソルに戻す(プレイヤーのホスト元)
            if (System.Windows.Input.Mouse.OverrideCursor != null)
            {
                // Clearing OverrideCursor lets each element's own cursor apply again once the
                // pointer enters.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
