/*
 * Hosts three video players (front as MainPlayer, rear and cabin) inside one WPF user control and
 * keeps them in step with a PlayerUserControlViewModel. CreatePlayerInstance must run once, after
 * layout, so each player can be sized from its host element. Each later DataContext change binds
 * the view model, picks which hosts show for the selected MappingTableType, opens the movie in all
 * three players in parallel, and then plays or rewinds them. From then on, named property changes
 * on the view model are turned into play, pause, speed, zoom, gamma, seek and render-setting calls
 * on the players that are playable. Full-screen mode moves the players' native windows into a
 * FullScreenPlayerWindow and back, copying the layout both ways, and closing the parent window
 * finalizes all three players.
 */
using DAction360D.Common;
using DAction360D.Player;
using DAction360D.ViewModels.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using FileType = DAction360D.Player.FileType;

namespace DAction360D.Views.UserControls
{
    public partial class PlayerUserControl : UserControl
    {
        /// <summary>
        /// Front camera player. Its null state marks whether the players exist:
        /// CreatePlayerInstance refuses to run again once it is set, several handlers return early
        /// while it is null, and the Closing handler sets it back to null.
        /// </summary>
        private DActionPlayer MainPlayer;
        /// <summary>
        /// Rear and cabin players are created, initialized and finalized together with MainPlayer,
        /// so the code treats them as non-null whenever MainPlayer is.
        /// </summary>
        private DActionPlayer RearPlayer;
        private DActionPlayer CabinPlayer;

        public PlayerUserControl()
        {
            // Registers the namespaces of object and Visibility with QuickConverter's tokenizer
            // before InitializeComponent loads the XAML, so converter expressions in the markup
            // can name types from System and System.Windows.
            QuickConverter.EquationTokenizer.AddNamespace(typeof(object));
            QuickConverter.EquationTokenizer.AddNamespace(typeof(System.Windows.Visibility));
            InitializeComponent();
        }
        /// <summary>
        /// Lazily yields only the players whose isPlayable is true, in the order front, rear,
        /// cabin, and checks again each time it is enumerated. Loops over it therefore skip players
        /// without a usable movie. It reads all three fields, so it is only used while the players
        /// exist.
        /// </summary>
        private IEnumerable<DActionPlayer> Players
        {
            get
            {
                if (MainPlayer.isPlayable) yield return MainPlayer;
                if (RearPlayer.isPlayable) yield return RearPlayer;
                if (CabinPlayer.isPlayable) yield return CabinPlayer;
                yield break;
            }
        }

        /// <summary>
        /// Window.GetWindow returns null while the control is not inside a window, and this is
        /// evaluated again on each access.
        /// </summary>
        private Window ParentWindow => Window.GetWindow(this);

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The players are finalized from the window's Closing event. The null check covers a
            // control that is loaded without a hosting window.
            if (ParentWindow != null) ParentWindow.Closing += ParentWindow_Closing;

            // Searches the seek bar's visual tree for its Thumb. This runs at Loaded because the
            // template parts are in the visual tree by then.
            GetThumb(SeekBar);
        }

        /// <summary>
        /// Returns false if the players already exist or if any player fails to initialize, and
        /// true once all three are initialized and wired. A failed initialize still leaves the
        /// fields assigned, so a repeated call returns false at the first check.
        /// </summary>
        public bool CreatePlayerInstance(PropertyChangedEventHandler handler, DActionPlayer.PlaybackDelegate playbackDelegate)
        {
            if (MainPlayer != null)
                return false;
            MainPlayer = DActionPlayer.MainInstance();
            RearPlayer = DActionPlayer.RearInstance();
            CabinPlayer = DActionPlayer.CabinInstance();

            // Each rect takes its origin from the parent window's Left and Top and its size from
            // the host's RenderSize, which is zero before layout. For example, a 640.7×360 host in
            // a window at (100, 50) gives Int32Rect(100, 50, 640, 360), because the casts
            // truncate.
            var w = WindowHostElementMain.RenderSize.Width;
            var h = WindowHostElementMain.RenderSize.Height;
            var rect = new System.Windows.Int32Rect((int)ParentWindow.Left, (int)ParentWindow.Top, (int)w, (int)h);
            if (!MainPlayer.initialize(ParentWindow, WindowHostElementMain, rect))
                return false;

            w = WindowHostElementRear.RenderSize.Width;
            h = WindowHostElementRear.RenderSize.Height;
            rect = new System.Windows.Int32Rect((int)ParentWindow.Left, (int)ParentWindow.Top, (int)w, (int)h);
            if (!RearPlayer.initialize(ParentWindow, WindowHostElementRear, rect))
                return false;

            w = WindowHostElementCabin.RenderSize.Width;
            h = WindowHostElementCabin.RenderSize.Height;
            rect = new System.Windows.Int32Rect((int)ParentWindow.Left, (int)ParentWindow.Top, (int)w, (int)h);
            if (!CabinPlayer.initialize(ParentWindow, WindowHostElementCabin, rect))
                return false;

            // The same handler is attached to all three players, so the caller sees property
            // changes from any of them.
            if (handler != null)
            {
                MainPlayer.PropertyChanged += handler;
                CabinPlayer.PropertyChanged += handler;
                RearPlayer.PropertyChanged += handler;
            }
            if (playbackDelegate != null)
            {
                MainPlayer.playbackDelegate = playbackDelegate;
            }

            // Unlike the main player, these two are assigned even when playbackDelegate is null.
            CabinPlayer.playbackDelegate = playbackDelegate;
            RearPlayer.playbackDelegate = playbackDelegate;

            // The players' native windows are placed into the hosts before the combined view area
            // is laid out from the hosts' sizes and visibility.
            SetPlayerWindow();
            UpdateVirtualViewArea();

            return true;
        }

        /// <summary>
        /// Attaches each player's _classWin32 object as the child of its host element. It is used
        /// at creation and again when full screen ends, and does nothing before the players exist.
        /// </summary>
        public void SetPlayerWindow()
        {
            if (MainPlayer != null)
            {
                WindowHostElementMain.Child = MainPlayer._classWin32;
                WindowHostElementRear.Child = RearPlayer._classWin32;
                WindowHostElementCabin.Child = CabinPlayer._classWin32;
            }
        }

        /// <summary>
        /// Finalizes only when the close has not been cancelled by the time this handler runs. It
        /// then clears the fields so that later handlers see no players.
        /// </summary>
        private void ParentWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                MainPlayer.finalize();
                MainPlayer = null;
                RearPlayer.finalize();
                RearPlayer = null;
                CabinPlayer.finalize();
                CabinPlayer = null;
            }
        }

        /// <summary>
        /// Asks for a delayed repaint only while no file is loaded in the main player; with a file
        /// open it returns without doing anything.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (MainPlayer == null) return;
            if (MainPlayer?.currentFilePath != null)
            {
                return;
            }
            MainPlayer.RepaintDelay(100);
            RearPlayer.RepaintDelay(100);
            CabinPlayer.RepaintDelay(100);
        }

        /// <summary>
        /// Main load path for a new view model. It resets the players, binds them to the view
        /// model, chooses the view and the active player, opens the movie, and then plays or
        /// rewinds.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (MainPlayer == null) return;
            // Only playable players are reset, because Players filters on isPlayable.
            foreach (var player in Players)
                player.reset();

            // The previous view model is no longer followed.
            if (e.OldValue is PlayerUserControlViewModel oldVm)
                oldVm.PropertyChanged -= Vm_PropertyChanged;
            // A DataContext that is not a PlayerUserControlViewModel leaves the players reset and
            // unbound.
            var vm = this.DataContext as PlayerUserControlViewModel;
            if (vm == null)
                return;

            vm.MainPlayer = MainPlayer;
            vm.CabinPlayer = CabinPlayer;
            vm.RearPlayer = RearPlayer;

            // A player is hidden when its file is missing or empty. FilePath feeds the cabin
            // player, FrontFilePath the main player, and RearFilePath the rear player. If FileData
            // is null, all three are hidden before the return below.
            string filePath = vm.FileData?.FilePath;
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                CabinPlayer.setVisibility(false);
            filePath = vm.FileData?.FrontFilePath;
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                MainPlayer.setVisibility(false);
            filePath = vm.FileData?.RearFilePath;
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                RearPlayer.setVisibility(false);
            if (vm.FileData == null)
                return;

            // If the selected view has no movie, selection falls back in the order Original,
            // front, cabin, rear. If no movie exists at all, SelectMovie stays as it was.
            if (!vm.HasMovieOriginal && vm.SelectMovie == MappingTableType.Original ||
                !vm.HasMovieFront && vm.SelectMovie == MappingTableType.BypassFront ||
                !vm.HasMovieCabin && vm.SelectMovie == MappingTableType.Panorama ||
                !vm.HasMovieRear && vm.SelectMovie == MappingTableType.BypassRear)
            {
                if (vm.HasMovieOriginal) vm.SelectMovie = MappingTableType.Original;
                else if (vm.HasMovieFront) vm.SelectMovie = MappingTableType.BypassFront;
                else if (vm.HasMovieCabin) vm.SelectMovie = MappingTableType.Panorama;
                else if (vm.HasMovieRear) vm.SelectMovie = MappingTableType.BypassRear;
            }
            // Sets the player the view model drives. In Original it prefers front, then cabin,
            // then rear; if none of them has a movie, vm.Player keeps its previous value.
            switch (vm.SelectMovie)
            {
                case MappingTableType.Original:
                    if (vm.HasMovieFront) vm.Player = MainPlayer;
                    else if (vm.HasMovieCabin) vm.Player = CabinPlayer;
                    else if (vm.HasMovieRear) vm.Player = RearPlayer;
                    break;
                case MappingTableType.BypassFront: vm.Player = MainPlayer; break;
                case MappingTableType.Panorama: vm.Player = CabinPlayer; break;
                case MappingTableType.BypassRear: vm.Player = RearPlayer; break;
            }

            // Read here and used at the end to decide between starting playback and rewinding to
            // zero.
            bool flagPlayWhenOpened = vm.PlayWhenOpened;

            // Every player gets the same view model as its data source. Each one also gets a fixed
            // table type for its own camera, which does not follow SelectMovie.
            MainPlayer.dataSource = vm;
            MainPlayer.tableType = MappingTableType.BypassFront;
            RearPlayer.dataSource = vm;
            RearPlayer.tableType = MappingTableType.BypassRear;
            CabinPlayer.dataSource = vm;
            CabinPlayer.tableType = MappingTableType.Panorama;

            // Gamma is set to 10 for every newly bound view model.
            vm.Gamma = 10;

            // The handler is added each time the DataContext changes and removed from the previous
            // view model above.
            vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Vm_PropertyChanged);
            // An open full-screen window shares the same view model.
            if (FullScreenWindow != null) FullScreenWindow.DataContext = this.DataContext;
            // While recording, an error message is shown and the method returns before any file is
            // opened. The players stay reset, but the handler stays attached.
            if (vm.IsRecording)
            {
                ShowErrorMessage("録画中のため処理できません。");
                return;
            }

            // Original shows all three hosts and makes the cabin host square (width equals
            // height). Panorama widens the cabin host to 16:9, so a height of 360 gives a width of
            // 640. Hidden hosts keep their layout space.
            switch (vm.SelectMovie)
            {
                case MappingTableType.Original:
                    WindowHostElementCabin.Width = WindowHostElementCabin.Height;
                    WindowHostElementMain.Visibility = Visibility.Visible;
                    WindowHostElementRear.Visibility = Visibility.Visible;
                    WindowHostElementCabin.Visibility = Visibility.Visible;
                    break;
                case MappingTableType.BypassFront:
                    WindowHostElementMain.Visibility = Visibility.Visible;
                    WindowHostElementRear.Visibility = Visibility.Hidden;
                    WindowHostElementCabin.Visibility = Visibility.Hidden;
                    break;
                case MappingTableType.Panorama:
                    WindowHostElementCabin.Width = WindowHostElementCabin.Height * (16.0f / 9.0f);
                    WindowHostElementMain.Visibility = Visibility.Hidden;
                    WindowHostElementRear.Visibility = Visibility.Hidden;
                    WindowHostElementCabin.Visibility = Visibility.Visible;
                    break;
                case MappingTableType.BypassRear:
                    WindowHostElementMain.Visibility = Visibility.Hidden;
                    WindowHostElementRear.Visibility = Visibility.Visible;
                    WindowHostElementCabin.Visibility = Visibility.Hidden;
                    break;
            }
            // The front player is audible in Original and BypassFront, the cabin player only in
            // Panorama, and the rear player only in BypassRear. In Original, therefore, only the
            // front audio is heard.
            MainPlayer.setMute(vm.SelectMovie != MappingTableType.BypassFront && vm.SelectMovie != MappingTableType.Original);
            CabinPlayer.setMute(vm.SelectMovie != MappingTableType.Panorama);
            RearPlayer.setMute(vm.SelectMovie != MappingTableType.BypassRear);

            bool hasMain = false, hasRear = false, hasCabin = false;
            float screenRate = 1.0f;
            // float.TryParse sets screenRate to 0 when the text does not parse, for example while
            // the box is still empty, so the 1.0 default is set again after a failed parse. A text
            // such as "1.5x" has its "x" stripped and parses to 1.5.
            if (!float.TryParse(SpeedRate.Text.Replace("x", ""), out screenRate)) screenRate = 1.0f;
            // Opens the movie in all three players concurrently, so setFile may run off the UI
            // thread. Parallel.Invoke returns only after all three finish. Each flag is true only
            // for OpenResultCode.NoError.
            Parallel.Invoke(
                () =>
                {
                    hasMain = MainPlayer.setFile(FileType.Movie, false, screenRate) == DActionPlayer.OpenResultCode.NoError;
                },
                () =>
                {
                    hasRear = RearPlayer.setFile(FileType.Movie, false, screenRate) == DActionPlayer.OpenResultCode.NoError;
                },
                () =>
                {
                    hasCabin = CabinPlayer.setFile(FileType.Movie, false, screenRate) == DActionPlayer.OpenResultCode.NoError;
                }
            );
            // Borders are cleared first. In Original, the cabin player is hidden if its movie
            // failed to open. If rear failed, its host is hidden; otherwise, if front failed, the
            // front host is hidden. Only when both opened does the front host get the
            // MainThickness border between them. The cabin host gets CabinThickness in Original
            // either way.
            WindowHostElementMain.BorderThickness = new Thickness(0);
            WindowHostElementCabin.BorderThickness = new Thickness(0);
            if (vm.SelectMovie == MappingTableType.Original)
            {
                if (!hasCabin)
                    CabinPlayer.setVisibility(false);
                if (!hasRear)
                    WindowHostElementRear.Visibility = Visibility.Hidden;
                else if (!hasMain)
                    WindowHostElementMain.Visibility = Visibility.Hidden;
                else
                    WindowHostElementMain.BorderThickness = (Thickness)FindResource("MainThickness");
                WindowHostElementCabin.BorderThickness = (Thickness)FindResource("CabinThickness");
            }

            // Only the main player gets zoomCheck. Then the layout and date and speed formats are
            // refreshed, and render settings are applied by calling the property handler directly.
            MainPlayer.zoomCheck();
            UpdateVirtualViewArea();
            UpdateDisplayFormat();
            Vm_PropertyChanged(vm, new PropertyChangedEventArgs("RenderSettings"));

            // Queued on the dispatcher, so it runs after this handler returns. It waits 500 ms on
            // the UI thread and then fills the speed boxes from the active player.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Thread.Sleep(500);
                Vm_PropertyChanged(vm, new PropertyChangedEventArgs("Player.SpeedRate"));
            }));

            if (flagPlayWhenOpened)  //　設定が終わったので、再生を指示する
            {
                // After a 500 ms pause, every playable player is started. Otherwise all three are
                // sought to position 0.
                Thread.Sleep(500);
                foreach (var player in Players)
                    player.play();
            }
            else
            {
                Thread.Sleep(500);
                MainPlayer.seek(0);
                CabinPlayer.seek(0);
                RearPlayer.seek(0);
            }

            // Copies the cabin width and the host visibility to an open full-screen window so both
            // views match.
            if (FullScreenWindow != null)
            {
                FullScreenWindow.WindowHostElementCabin.Width = WindowHostElementCabin.Width;
                FullScreenWindow.WindowHostElementMain.Visibility = WindowHostElementMain.Visibility;
                FullScreenWindow.WindowHostElementRear.Visibility = WindowHostElementRear.Visibility;
                FullScreenWindow.WindowHostElementCabin.Visibility = WindowHostElementCabin.Visibility;
            }
        }

        /// <summary>
        /// Dispatches on the exact property name, and any name not listed is ignored. Besides the
        /// view model's own notifications, the control calls this method directly with
        /// RenderSettings and Player.SpeedRate. The sender is cast to PlayerUserControlViewModel,
        /// which gives null for any other sender.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as PlayerUserControlViewModel;
            var name = e.PropertyName;
            switch (name)
            {
                case "RenderSettings":
                    {
                        // Render settings
                        switch (vm.SelectMovie)
                        {
                            // In Original, the time label is drawn on the front and rear players
                            // and never on the cabin player. The speed label is always allowed on
                            // the front player, and goes to the cabin player when it has a movie
                            // and to the rear player otherwise. Privacy filter scale and value go
                            // to every player in every view.
                            case MappingTableType.Original:
                                foreach (var player in Players)
                                    player.UpdatePrivacyFilterBlockScale(vm.PrivacyFilterScale);
                                MainPlayer?.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, !vm.HasMovieRear, MovieType.Front, !vm.HasMovieCabin, vm.SelectMovie);
                                RearPlayer?.updateRenderSettings(!vm.HasMovieCabin && vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Rear, false, vm.SelectMovie);
                                CabinPlayer?.updateRenderSettings(vm.HasMovieCabin && vm.DispSpeedLabel, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Cabin, vm.HasMovieCabin, vm.SelectMovie);
                                break;
                            // In a single-camera view, only the shown player gets the labels and
                            // true for the seventh argument; the other two get false for both
                            // labels.
                            case MappingTableType.BypassFront:
                                foreach (var player in Players)
                                    player.UpdatePrivacyFilterBlockScale(vm.PrivacyFilterScale);
                                MainPlayer?.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Front, true, vm.SelectMovie);
                                RearPlayer?.updateRenderSettings(false, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Rear, false, vm.SelectMovie);
                                CabinPlayer?.updateRenderSettings(false, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Cabin, false, vm.SelectMovie);
                                break;
                            case MappingTableType.BypassRear:
                                foreach (var player in Players)
                                    player.UpdatePrivacyFilterBlockScale(vm.PrivacyFilterScale);
                                MainPlayer?.updateRenderSettings(false, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Front, false, vm.SelectMovie);
                                RearPlayer?.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Rear, true, vm.SelectMovie);
                                CabinPlayer?.updateRenderSettings(false, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Cabin, false, vm.SelectMovie);
                                break;
                            case MappingTableType.Panorama:
                                foreach (var player in Players)
                                    player.UpdatePrivacyFilterBlockScale(vm.PrivacyFilterScale);
                                MainPlayer?.updateRenderSettings(false, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Front, false, vm.SelectMovie);
                                RearPlayer?.updateRenderSettings(false, false, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Rear, false, vm.SelectMovie);
                                CabinPlayer?.updateRenderSettings(vm.DispSpeedLabel, vm.DispTimeLabel, vm.EnablePrivacyFilter, vm.PrivacyFilterValue, false, MovieType.Cabin, true, vm.SelectMovie);
                                break;
                            default:
                                break;
                        }

                        // The outer host gets a 15-unit border while the active player is
                        // recording or encoding, or while the privacy filter is enabled, and no
                        // border otherwise.
                        DActionPlayer.ScreenRecordingStatus recordingStatus = vm.Player.screenRecordingStatus;
                        if (recordingStatus == DActionPlayer.ScreenRecordingStatus.InProgressRecording || recordingStatus == DActionPlayer.ScreenRecordingStatus.InProgressEncoding || vm.EnablePrivacyFilter)
                            WindowHostElement.BorderThickness = new Thickness(15);
                        else
                            WindowHostElement.BorderThickness = new Thickness(0);
                        break;
                    }
                case "IsRecording":
                    {
                        OnRecordingChanged(sender);
                        break;
                    }

                case "TableType":
                    {
                        OnTableTypeChanged(sender);
                        break;
                    }
                // Updates the layout, pauses 100 ms, and then jumps into the RenderSettings case,
                // so a screenshot notification also reapplies the render settings.
                case "Screenshot": // Screenshot
                    {
                        UpdateVirtualViewArea();
                        Thread.Sleep(100);
                        goto case "RenderSettings";
                    }
                // Shows the speed with one decimal and an x suffix, so a speed of 2 becomes
                // "2.0x". The main box comes first, so it is updated before the null check on the
                // full-screen box.
                case "CurrentPlaySpeed":
                    {
                        foreach (var box in new ComboBox[] { SpeedRate, FullScreenWindow?.SpeedRate })
                        {
                            if (box == null) return;
                            box.Text = string.Format("{0:N1}x", vm.Player.currentPlaySpeed);
                        }
                        break;
                    }
                case "Player.ZoomIn":
                    foreach (var player in Players)
                        player.zoomIn();
                    break;
                case "Player.ZoomOut":
                    foreach (var player in Players)
                        player.zoomOut();
                    break;
                case "Player.Gamma":
                    foreach (var player in Players)
                        player.setGamma(vm.Gamma);
                    break;
                // Two passes: every playable player gets its stored speed applied before any of
                // them starts, so a speed chosen while paused takes effect when playback starts.
                case "Player.Play":
                    foreach (var player in Players)
                        player.changeSpeed(player.currentPlaySpeed);
                    foreach (var player in Players)
                        player.play();
                    break;
                case "Player.Pause":
                    foreach (var player in Players)
                        player.pause();
                    break;
                // Stepping the speed up or down is left to each player.
                case "Player.RateUp":
                    foreach (var player in Players)
                        player.changeSpeedForward();
                    break;
                case "Player.RateDown":
                    foreach (var player in Players)
                        player.changeSpeedReverse();
                    break;
                // The list of choices comes from vm.Player, so after the active player changes,
                // the items follow it. The text is blanked and then set to the formatted current
                // speed.
                case "Player.SpeedRate":
                    foreach (var box in new ComboBox[] { SpeedRate, FullScreenWindow?.SpeedRate })
                    {
                        if (box == null) return;
                        box.ItemsSource = vm.Player.SpeedRateSource;
                        box.Text = "";
                        box.Text = string.Format("{0:N1}x", vm.Player.currentPlaySpeed);
                    }
                    break;
                // All playable players seek to the same position taken from the view model.
                case "Player.Seek":
                    foreach (var player in Players)
                        player.seek(vm.PlayerSeek);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Dragging the thumb switches every playable player into scrub mode, and the mode is
        /// switched back off in Thumb_DragCompleted.
        /// </summary>
        private void Thumb_DragStarted(object sender, RoutedEventArgs e)
        {
            foreach (var player in Players)
                player.setScrub(true);
        }

        private void Thumb_DragCompleted(object sender, RoutedEventArgs e)
        {
            foreach (var player in Players)
                player.setScrub(false);
        }

        /// <summary>
        /// Parses the selected item as a string; items that are not strings or do not parse are
        /// ignored. While playing, the speed changes at once. While paused, only currentPlaySpeed
        /// is stored, and the Player.Play case applies it later.
        /// </summary>
        private void SpeedRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as PlayerUserControlViewModel;
            float rate;
            if (float.TryParse((sender as ComboBox).SelectedValue as string, out rate))
            {
                if (vm.IsPlaying)
                    foreach (var player in Players)
                        player.changeSpeed(rate);
                else
                    foreach (var player in Players)
                        player.currentPlaySpeed = rate;
            }
        }

        /// <summary>
        /// The owner window makes the error dialog belong to the hosting window, and the caption is
        /// empty.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            MessageBox.Show(Window.GetWindow(this), message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// This button only turns the privacy filter on, while the edit button toggles it.
        /// </summary>
        private void PrivacyFilterButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PlayerUserControlViewModel;
            vm.EnablePrivacyFilter = true;
        }
        private void PrivacyEditButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PlayerUserControlViewModel;
            vm.EnablePrivacyFilter = !vm.EnablePrivacyFilter;
        }
        private void PrivacyClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Original clears the filter on every playable player. A single-camera view clears
            // only that view's player, whether or not it is playable.
            var vm = this.DataContext as PlayerUserControlViewModel;
            switch (vm.SelectMovie)
            {
                case MappingTableType.Original:
                    foreach (var player in Players)
                        player.PrivacyFilterClear();
                    break;
                case MappingTableType.BypassFront:
                    MainPlayer.PrivacyFilterClear();
                    break;
                case MappingTableType.Panorama:
                    {
                        CabinPlayer.PrivacyFilterClear();
                        break;
                    }
                case MappingTableType.BypassRear:
                    RearPlayer.PrivacyFilterClear();
                    break;
            }
        }
        /// <summary>
        /// Starts full screen. The native windows are detached from the hosts first, because an
        /// element can have only one parent and the full-screen window hosts the same players.
        /// </summary>
        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // 全画面表示開始
            WindowHostElementMain.Child = null;
            WindowHostElementRear.Child = null;
            WindowHostElementCabin.Child = null;

            // The full-screen window starts with this control's cabin width, host visibility and
            // view model.
            FullScreenPlayerWindow win = new FullScreenPlayerWindow(MainPlayer, RearPlayer, CabinPlayer);
            win.WindowHostElementCabin.Width = WindowHostElementCabin.Width;
            win.WindowHostElementMain.Visibility = WindowHostElementMain.Visibility;
            win.WindowHostElementRear.Visibility = WindowHostElementRear.Visibility;
            win.WindowHostElementCabin.Visibility = WindowHostElementCabin.Visibility;
            win.DataContext = this.DataContext;
            win.Owner = Window.GetWindow(this);
            win.Show();
            win.Closed += FullScreenWindowClosed;
            // A non-null FullScreenWindow marks full screen as active, and other handlers mirror
            // layout and speed text into it.
            FullScreenWindow = win;

            var vm = this.DataContext as PlayerUserControlViewModel;
            // The full-screen speed box is filled from the active player, as in the
            // Player.SpeedRate case.
            FullScreenWindow.SpeedRate.ItemsSource = vm.Player.SpeedRateSource;
            FullScreenWindow.SpeedRate.Text = string.Format("{0:N1}x", vm.Player.currentPlaySpeed);
        }

        /// <summary>
        /// Reattaches the players and copies the layout back, since the view may have changed while
        /// in full screen. It then clears the field and checks the cutTypeGroup option that matches
        /// the current view.
        /// </summary>
        private void FullScreenWindowClosed(object sender, EventArgs args)
        {
            SetPlayerWindow();
            if (FullScreenWindow != null)
            {
                WindowHostElementCabin.Width = FullScreenWindow.WindowHostElementCabin.Width;
                WindowHostElementMain.Visibility = FullScreenWindow.WindowHostElementMain.Visibility;
                WindowHostElementRear.Visibility = FullScreenWindow.WindowHostElementRear.Visibility;
                WindowHostElementCabin.Visibility = FullScreenWindow.WindowHostElementCabin.Visibility;
            }
            FullScreenWindow = null;
            var vm = this.DataContext as PlayerUserControlViewModel;
            switch (vm.SelectMovie)
            {
                case MappingTableType.Original:
                    cutTypeGroup_O.IsChecked = true;
                    break;
                case MappingTableType.BypassFront:
                    cutTypeGroup_F.IsChecked = true;
                    break;
                case MappingTableType.Panorama:
                    cutTypeGroup_P.IsChecked = true;
                    break;
                case MappingTableType.BypassRear:
                    cutTypeGroup_R.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Reads the recording status of the player for the selected view; in Original this is the
        /// view model's player. Both recording and encoding count as recording.
        /// </summary>
        private void OnRecordingChanged(object sender)
        {
            var vm = sender as PlayerUserControlViewModel;
            DActionPlayer player = null;
            switch (vm.SelectMovie)
            {
                case MappingTableType.BypassFront: player = MainPlayer; break;
                case MappingTableType.BypassRear: player = RearPlayer; break;
                case MappingTableType.Panorama: player = CabinPlayer; break;
                case MappingTableType.Original: player = vm.Player; break;
            }
            // In Original the view model's player, which raised the change, is asked.
            DActionPlayer.ScreenRecordingStatus status = player.screenRecordingStatus;
            var isRecording = status == DActionPlayer.ScreenRecordingStatus.InProgressEncoding ||
                           status == DActionPlayer.ScreenRecordingStatus.InProgressRecording;
            // Sets the thumb opacity to 1.0 while recording and 0.75 otherwise.
            UpdateSeekbarThumbOpacity(isRecording);
            // The view stays where the recording started until it ends.
            CutTypePanel.IsEnabled = !isRecording;
        }

        /// <summary>
        /// Re-lays out the hosts for a new view. In Original, hosts whose player is not playable
        /// are Collapsed, so they take no space, unlike the Hidden hosts used elsewhere. The active
        /// player is chosen from front, then cabin, then rear. The front border is drawn only when
        /// both the front and rear hosts are visible. Mute, layout, formats and render settings
        /// then follow, as in the load path.
        /// </summary>
        private void OnTableTypeChanged(object sender)
        {
            var vm = sender as PlayerUserControlViewModel;

            WindowHostElementMain.BorderThickness = new Thickness(0);
            WindowHostElementCabin.BorderThickness = new Thickness(0);
            switch (vm.SelectMovie)
            {
                case MappingTableType.Original:
                    WindowHostElementCabin.Width = WindowHostElementCabin.Height;
                    WindowHostElementMain.Visibility = MainPlayer.isPlayable ? Visibility.Visible : Visibility.Collapsed;
                    WindowHostElementRear.Visibility = RearPlayer.isPlayable ? Visibility.Visible : Visibility.Collapsed;
                    WindowHostElementCabin.Visibility = Visibility.Visible;

                    if (MainPlayer.isPlayable) vm.Player = MainPlayer;
                    else if (CabinPlayer.isPlayable) vm.Player = CabinPlayer;
                    else if (RearPlayer.isPlayable) vm.Player = RearPlayer;

                    if (WindowHostElementMain.Visibility == Visibility.Visible && WindowHostElementRear.Visibility == Visibility.Visible)
                        WindowHostElementMain.BorderThickness = (Thickness)FindResource("MainThickness");
                    WindowHostElementCabin.BorderThickness = (Thickness)FindResource("CabinThickness");

                    break;
                case MappingTableType.BypassFront:
                    WindowHostElementMain.Visibility = Visibility.Visible;
                    WindowHostElementRear.Visibility = Visibility.Hidden;
                    WindowHostElementCabin.Visibility = Visibility.Hidden;
                    vm.Player = MainPlayer;
                    break;
                case MappingTableType.Panorama:
                    WindowHostElementCabin.Width = WindowHostElementCabin.Height * (16.0f / 9.0f);
                    WindowHostElementMain.Visibility = Visibility.Hidden;
                    WindowHostElementRear.Visibility = Visibility.Hidden;
                    WindowHostElementCabin.Visibility = Visibility.Visible;
                    vm.Player = CabinPlayer;
                    break;
                case MappingTableType.BypassRear:
                    WindowHostElementMain.Visibility = Visibility.Hidden;
                    WindowHostElementRear.Visibility = Visibility.Visible;
                    WindowHostElementCabin.Visibility = Visibility.Hidden;
                    vm.Player = RearPlayer;
                    break;
            }
            MainPlayer.setMute(vm.SelectMovie != MappingTableType.BypassFront && vm.SelectMovie != MappingTableType.Original);
            CabinPlayer.setMute(vm.SelectMovie != MappingTableType.Panorama);
            RearPlayer.setMute(vm.SelectMovie != MappingTableType.BypassRear);
            UpdateVirtualViewArea();
            UpdateDisplayFormat();
            Vm_PropertyChanged(vm, new PropertyChangedEventArgs("RenderSettings"));
        }

        /// <summary>
        /// Lays out one virtual area: front at the top left, rear below front, and cabin to the
        /// right of the wider of the two; hidden hosts count as 0×0. For example, front 640×360,
        /// rear 640×360 and a square cabin of 720 give a 1360×720 area, with rear at (0, 360) and
        /// cabin at (640, 0). In Panorama, a cabin of 1280×720 alone gives 1280×720 with the cabin
        /// at (0, 0).
        /// </summary>
        private void UpdateVirtualViewArea()
        {
            bool isShowMain = WindowHostElementMain.Visibility == Visibility.Visible;
            bool isShowRear = WindowHostElementRear.Visibility == Visibility.Visible;
            bool isShowCabin = WindowHostElementCabin.Visibility == Visibility.Visible;
            double mainWidth = WindowHostElementMain.Width * (isShowMain ? 1 : 0);
            double mainHeight = WindowHostElementMain.Height * (isShowMain ? 1 : 0);
            double rearWidth = WindowHostElementRear.Width * (isShowRear ? 1 : 0);
            double rearHeight = WindowHostElementRear.Height * (isShowRear ? 1 : 0);
            double cabinWidth = WindowHostElementCabin.Width * (isShowCabin ? 1 : 0);
            double cabinHeight = WindowHostElementCabin.Height * (isShowCabin ? 1 : 0);
            // The sizes are captured now, but the players are updated later on the dispatcher,
            // after the current handler returns.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                float viewWidth = (float)Math.Max((mainWidth + cabinWidth), (rearWidth + cabinWidth));
                float viewHeight = (float)Math.Max((mainHeight + rearHeight), cabinHeight);
                float mainX = 0, mainY = 0;
                float mainW = (float)mainWidth, mainH = (float)mainHeight;
                MainPlayer.UpdateVirtualViewArea(viewWidth, viewHeight, mainX, mainY, mainW, mainH);

                float rearX = 0, rearY = (float)mainHeight;
                float rearW = (float)rearWidth, rearH = (float)rearHeight;
                RearPlayer.UpdateVirtualViewArea(viewWidth, viewHeight, rearX, rearY, rearW, rearH);

                float cabinX = (float)Math.Max(mainWidth, rearWidth), cabinY = 0;
                float cabinW = (float)cabinWidth, cabinH = (float)cabinHeight;
                CabinPlayer.UpdateVirtualViewArea(viewWidth, viewHeight, cabinX, cabinY, cabinW, cabinH);
            }));
        }

        /// <summary>
        /// Depth-first search of the visual tree. It stores the first Thumb found in _thumb and
        /// returns true. It returns false for an element with no children or when no Thumb is found
        /// below it.
        /// </summary>
        private bool GetThumb(DependencyObject targetElement)
        {
            int count = VisualTreeHelper.GetChildrenCount(targetElement);
            if (count == 0) return false;
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(targetElement, i);
                if (child is Thumb)
                {
                    _thumb = child as Thumb;
                    return true;
                }
                else if (GetThumb(child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Seek bar thumb found by GetThumb at load; it stays null if none is found.
        /// </summary>
        private Thumb _thumb;

        /// <summary>
        /// Non-null only while the full-screen window is open; it is set by FullScreenButton_Click
        /// and cleared when that window closes.
        /// </summary>
        private FullScreenPlayerWindow FullScreenWindow;

        /// <summary>
        /// Updates the ThumbOpacity resource only if it already holds a double.
        /// </summary>
        private void UpdateSeekbarThumbOpacity(bool isRecording)
        {
            if (this.Resources["ThumbOpacity"] is double)
                this.Resources["ThumbOpacity"] = isRecording ? 1.0 : 0.75;
        }
        /// <summary>
        /// Reads the saved date and speed format settings as integers, casts them to their enums,
        /// and applies them to every playable player. It is public, so it can also be called from
        /// outside the control.
        /// </summary>
        public void UpdateDisplayFormat()
        {
            foreach (var player in Players)
            {
                player.UpdateDisplayDateFormatSettings((DisplayDateFormatType)Properties.Settings.Default.DisplayDateFormatType);
                player.UpdateDisplaySpeedFormatSettings((DisplaySpeedFormatType)Properties.Settings.Default.DisplaySpeedFormatType);
            }
        }
    }
}
