/*
 * Code-behind for the main window. It caches, for each group Expander under FileListBox, the
 * Expander and the TextBlocks and marker Images beneath it. With that cache it highlights the
 * selected group header and returns every other group to its normal look. The cache is rebuilt
 * when the list box resizes, set to null when the category or list items change, and rebuilt on
 * demand by OnHeaderSelected. When the DataContext becomes a MainWindowViewModel, the window
 * subscribes to its events: selection, version checks, keyboard shortcuts and display-format
 * changes. Version info is fetched behind a cancellable progress dialog, and file deletion goes
 * through a confirmation message built from the first and last file names in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DAction360D.Models.Connection;
using DAction360D.Models.DataBase;
using DAction360D.Views;
using DAction360D.ViewModels;
using System.Windows.Controls.Primitives;
using DAction360D.Views.UserControls;
using DAction360D.Properties;

namespace DAction360D
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the XAML-declared controls, including FileListBox and PlayerUserControl that
            // the handlers below use.
            InitializeComponent();
        }

        /// <summary>
        /// リストビュー選択解除
        /// </summary>
        private void ResetAllExpanderBackground()
        {
            // A null cache (left by OnCategoryChanged or OnListItemChanged) or an empty one means
            // there is nothing to reset; the cache is not rebuilt here, so no colors change until
            // OnHeaderSelected or a resize rebuilds it.
            if ((elements == null) || (elements.Count < 1))
                return;

            // Every cached group gets the unselected look: gray Expander background, gray or white
            // text, and the unselected marker shown.
            foreach (ElementHolder eh in elements)
            {
                foreach (DependencyObject ele in eh.uielements)
                {
                    if (ele is Expander)
                    {
                        Expander expander = (Expander)ele;
                        expander.Background = new SolidColorBrush(Colors.LightGray);
                    }
                    else if (ele is TextBlock)
                    {
                        TextBlock textBlock = (TextBlock)ele;
                        // TextBlocks placed directly in a Canvas go back to the white brush
                        // resource; all other TextBlocks go back to the gray text resource.
                        string strType = "TextGrayBrush";

                        if (textBlock.Parent is Canvas)
                            strType = "WhiteBrush";

                        textBlock.Foreground = (SolidColorBrush)FindResource(strType);
                    }
                    else if (ele is Image)
                    {
                        Image img = (Image)ele;
                        // Only these two marker names occur here, because MakeCacheTree caches no
                        // other Image.
                        if (img.Name == "category_selected")
                            img.Visibility = Visibility.Hidden;
                        else if (img.Name == "category_unselected")
                            img.Visibility = Visibility.Visible;
                    }
                }
            }
        }


        /// <summary>
        /// リストビューヘッダ選択時
        /// </summary>
        /// <param name="data">対象のファイル情報</param>
        private void OnHeaderSelected(FileData data)
        {
            // Search elements
            if ((elements == null) || (elements.Count < 1))
            {
                // Rebuilds on demand after an invalidation; MakeElementCache only appends, so it
                // needs a fresh list first.
                elements = new List<ElementHolder>();
                MakeElementCache(FileListBox);

                // Still empty after the rebuild means no Expander was found under FileListBox, so
                // there is nothing to highlight.
                if ((elements == null) || (elements.Count < 1))
                {
                    return;
                }
            }

            // リストビュー選択リセット
            ResetAllExpanderBackground();

            // Only the first cached group whose group number and sort date both match the selected
            // file is highlighted. Nothing is highlighted if no cached group matches, for example
            // when the cache was built before the list changed and has not been rebuilt yet.
            foreach (DependencyObject ele in elements.Where(a => a.RNO == data.DrivingGroupNo && a.date == data.RecDateForSort).Take(1).SelectMany(a => a.uielements))
            {

                // The selected look is the reverse of ResetAllExpanderBackground: turquoise
                // background resource, white text (Canvas-hosted TextBlocks included), selected
                // marker shown and unselected marker hidden.
                if (ele is Expander)
                {
                    Expander expander = (Expander)ele;
                    expander.Background = (SolidColorBrush)FindResource("TurquoiseTileBrush");
                }
                else if (ele is TextBlock)
                {
                    TextBlock textBlock = (TextBlock)ele;
                    textBlock.Foreground = new SolidColorBrush(Colors.White);
                }
                else if (ele is Image)
                {
                    Image img = (Image)ele;
                    if (img.Name == "category_selected")
                        img.Visibility = Visibility.Visible;
                    else if (img.Name == "category_unselected")
                        img.Visibility = Visibility.Hidden;
                }
            }
        }


        /// <summary>
        /// キャッシュ取得
        /// </summary>
        /// <param name="targetElement">targetElement</param>
        private void MakeElementCache(DependencyObject targetElement)
        {
            // Depth-first walk of the visual tree. Each Expander found starts a new ElementHolder,
            // and its descendants are gathered by MakeCacheTree rather than by this walk, so an
            // Expander nested inside another one joins the outer holder instead of getting its
            // own.
            int childCount = VisualTreeHelper.GetChildrenCount(targetElement);
            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(targetElement, i);
                    if (child is Expander)
                    {
                        Expander exp = (Expander)child;
                        // The Expander's Tag must hold a FileData; a null Tag or one of another
                        // type makes this line throw.
                        ElementHolder holder = new ElementHolder((FileData)exp.Tag);
                        var uiElements = new List<DependencyObject>();
                        // The Expander goes into its own list first, so its background is
                        // recolored together with its children.
                        uiElements.Add(exp);
                        MakeCacheTree(child, uiElements);
                        holder.uielements = uiElements;
                        // Appends to the elements field, so callers must assign a new list before
                        // calling; both callers do so.
                        elements.Add(holder);
                    }
                    else
                    {
                        MakeElementCache(child);
                    }
                }
            }
        }


        /// <summary>
        /// One ElementHolder per group Expander under FileListBox, in visual-tree order; null marks
        /// the cache as stale.
        /// </summary>
        private List<ElementHolder> elements = new List<ElementHolder>();

        /// <summary>
        /// Pairs a group key, the group number plus the sort-date string taken from the Expander's
        /// FileData, with the UI elements to recolor. The key is copied when the cache is built, so
        /// later changes to the FileData are not reflected until the cache is rebuilt.
        /// </summary>
        private class ElementHolder
        {
            public ElementHolder(FileData data)
            {
                RNO = data.DrivingGroupNo;
                date = data.RecDateForSort;
            }
            public readonly int RNO;
            public readonly string date;
            /// <summary>
            /// Stays null until MakeElementCache assigns the collected list.
            /// </summary>
            public List<DependencyObject> uielements = null;
        }

        /// <summary>
        /// 全要素区分
        /// </summary>
        /// <param name="targetElement">UI要素</param>
        /// <param name="cache">キャッシュデータ</param>
        private void MakeCacheTree(DependencyObject targetElement, List<DependencyObject> cache)
        {
            // Collects Expanders, TextBlocks and the two marker Images under targetElement.
            // Recursion stops at each collected element, so nothing inside a collected Expander or
            // TextBlock is visited. Images with other names are neither collected nor searched.
            int childCount = VisualTreeHelper.GetChildrenCount(targetElement);
            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(targetElement, i);
                    if (child is Expander)
                    {
                        cache.Add(child);
                    }
                    else if (child is TextBlock)
                    {
                        cache.Add(child);
                    }
                    else if (child is Image)
                    {
                        Image img = (Image)child;
                        if (img.Name == "category_selected")
                            cache.Add(img);
                        else if (img.Name == "category_unselected")
                            cache.Add(img);
                    }
                    else
                    {
                        MakeCacheTree(child, cache);
                    }
                }
            }
        }


        // リストビューのサイズ変更イベント
        private void FileListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // List viewのサイズが変更されたらキャッシュのキャッシング
            elements = new List<ElementHolder>();
            // A new list is assigned first because MakeElementCache only appends; this also
            // replaces a null cache left by an invalidation.
            MakeElementCache(FileListBox);
        }


        /// <summary>
        /// DActionMainWindow DataContextChanged イベントハンドラー
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void DActionMainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a MainWindowViewModel context is wired up, and any other context is ignored.
            // Handlers are only added here; nothing in this method removes them from an earlier
            // view model.
            var view_model = DataContext as MainWindowViewModel;
            if (view_model == null)
            {
                return;
            }

            view_model.OnListItemSelected += OnListItemSelected;
            view_model.OnListHeaderSelected += OnListHeaderSelected;
            view_model.OnCategoryChanged += OnCategoryChanged;
            view_model.OnListItemChanged += OnListItemChanged;
            view_model.OnDeleteFileShortCut += this.OnDeleteFileShortCut;
            view_model.OnBlurShortCut += this.OnBlurShortCut;
            view_model.OnDisplayDateFormatChanged += this.OnDisplayDateFormatChanged;
            view_model.OnDisplaySpeedFormatChanged += this.OnDisplaySpeedFormatChanged;
            view_model.OnCheckVersionInfo += this.OnCheckVersionInfo;
            view_model.OnCheckFirmwareVersionInfo += this.OnCheckFirmwareVersionInfo;
        }


        /// <summary>
        /// バージョン情報取得イベント: a newer program opens the version-up dialog
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnCheckVersionInfo(object sender, EventArgs e)
        {
            // The fetched info, or null, is stored in the static LatestVersionInfo, where the
            // version-up view model can read it.
            VersionupWindowViewModel.LatestVersionInfo = RequestVersionInfo(VersionInfoApi.VersionInfoUrl);
            // True only for a non-null info that IsNewerAppVersion judges newer, so a failed or
            // cancelled request reports false to the OnGetVersionInfoCompleted command.
            bool result = VersionupWindowViewModel.LatestVersionInfo != null && VersionInfoApi.IsNewerAppVersion(VersionupWindowViewModel.LatestVersionInfo);
            (DataContext as MainWindowViewModel)?.OnGetVersionInfoCompleted.Execute(result);
        }


        /// <summary>
        /// ファームウェアバージョン情報取得イベント: a newer firmware opens its dialog
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnCheckFirmwareVersionInfo(object sender, EventArgs e)
        {
            // Same flow as OnCheckVersionInfo, but with the firmware URL, the firmware view
            // model's static slot and IsNewerFirmwareVersion.
            FirmwareVersionupWindowViewModel.LatestVersionInfo = RequestVersionInfo(VersionInfoApi.FirmwareVersionInfoUrl);
            bool result = FirmwareVersionupWindowViewModel.LatestVersionInfo != null && VersionInfoApi.IsNewerFirmwareVersion(FirmwareVersionupWindowViewModel.LatestVersionInfo);
            (DataContext as MainWindowViewModel)?.OnGetFirmwareVersionInfoCompleted.Execute(result);
        }


        /// <summary>
        /// Fetches a version info while the progress dialog shows; a failure or a cancel gives null.
        /// </summary>
        /// <param name="url">URL of the version info</param>
        /// <returns>the version info</returns>
        private VersionInfo RequestVersionInfo(string url)
        {
            // Declared outside the lambda so the response fetched inside the dialog's action can
            // be read after the dialog returns.
            WebApiResponse response = null;
            ProgressDialog progressDialog = new ProgressDialog()
            {
                Message = Languages.ProgressDialogMessageVersionInfoRequesting,
                IsIndeterminate = true,
                IsCancelable = true,
                Owner = this
            };
            // The dialog is indeterminate and cancelable, and its owner is this window; its
            // nullable result counts as success only when it is true.
            bool? completed = progressDialog.ShowDialogWithProgressAction((cToken) =>
            {
                response = VersionInfoApi.GetVersionInfo(url, cToken);
                // If a cancel was requested, this throws OperationCanceledException even when a
                // response already arrived.
                cToken.ThrowIfCancellationRequested();
            });

            // Both tests are needed: completed == true rules out a false or null dialog result,
            // and IsSuccess rules out a reply that arrived but failed. Data is cast to
            // VersionInfo, so a successful response must carry that type.
            return (completed == true && response.IsSuccess) ? (VersionInfo)response.Data : null;
        }


        /// <summary>
        /// 表示日付変更イベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnDisplayDateFormatChanged(object sender, EventArgs e)
        {
            // Date-format and speed-format changes share this single refresh call on
            // PlayerUserControl.
            PlayerUserControl.UpdateDisplayFormat();
        }


        /// <summary>
        /// 表示速度変更イベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnDisplaySpeedFormatChanged(object sender, EventArgs e)
        {
            PlayerUserControl.UpdateDisplayFormat();
        }


        /// <summary>
        /// リストビューヘッダ選択ハンドラー
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void OnListHeaderSelected(object sender, ListBoxItemChangeEventArgs args)
        {
            // Passes the FileData carried by the event so that the matching group header is
            // highlighted.
            OnHeaderSelected(args.data);
        }


        /// <summary>
        /// リストビューアイテム選択ハンドラー
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void OnListItemSelected(object sender, ListBoxItemChangeEventArgs args)
        {
            // リストビュー選択リセット
            ResetAllExpanderBackground();
        }


        /// <summary>
        /// カテゴリ更新通知
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void OnCategoryChanged(object sender, EventArgs args)
        {
            // List viewの割合が変更されたらキャッシュのキャッシング
            elements = null;
        }


        /// <summary>
        /// リストビューアイテム更新ハンドラー
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void OnListItemChanged(object sender, EventArgs args)
        {
            // List viewの割合が変更されたらキャッシュのキャッシング
            elements = null;
        }

        /// <summary>
        /// ファイル削除ショートカット
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void OnDeleteFileShortCut(object sender, EventArgs args)
        {
            // Both keyboard shortcuts do nothing without a MainWindowViewModel or while the player
            // is recording.
            var view_model = DataContext as MainWindowViewModel;
            if (view_model == null || view_model.PlayerViewModel.IsRecording)
            {
                return;
            }
            // The shortcut targets the whole PlayerViewModel._Files list, the same list the
            // context menu uses when its DataContext is the main view model.
            OpenDeleteFileDialog(view_model.PlayerViewModel._Files);
        }


        /// <summary>
        /// プライバシーフィルタ強制適用ショートカット
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void OnBlurShortCut(object sender, EventArgs args)
        {
            var view_model = DataContext as MainWindowViewModel;
            if (view_model == null || view_model.PlayerViewModel.IsRecording)
            {
                return;
            }
            // Only sets EnablePrivacyFilter; unlike BlurMenuItem, this path checks IsRecording
            // first.
            view_model.PlayerViewModel.EnablePrivacyFilter = true;
        }



        /// <summary>
        /// MenuItem クリックハンドラー
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">RoutedEventArgs</param>
        private void DeleteMenuItem(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext decides the file set: the whole player list, one file,
            // or a group whose Items are filtered down to FileData.
            MenuItem menu_item = (MenuItem)e.Source;
            List<FileData> data_list = new List<FileData>();
            object dataContext = menu_item.DataContext;
            // Exact type comparison, so a subclass of either type falls through to the group
            // branch; a null DataContext already throws at GetType.
            if (dataContext.GetType() == typeof(MainWindowViewModel))
            {
                var viewmodel = (MainWindowViewModel)dataContext;
                // Passes the view model's own list rather than a new one.
                data_list = viewmodel.PlayerViewModel._Files;
            }
            else if (dataContext.GetType() == typeof(FileData))
            {
                var data = (FileData)dataContext;
                data_list.Add(data);
            }
            else
            {
                // Any other context is used dynamically as an object with an Items collection; if
                // it has none, the binder throws RuntimeBinderException at run time.
                dynamic group = dataContext;
                foreach (var item in group.Items)
                {
                    if (item is FileData)
                    {
                        data_list.Add((FileData)item);
                    }
                }
            }

            OpenDeleteFileDialog(data_list);
        }


        /// <summary>
        /// MenuItem クリックハンドラー
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BlurMenuItem(object sender, RoutedEventArgs e)
        {
            // Sets the filter without the IsRecording check that OnBlurShortCut applies.
            MainWindowViewModel view_model = DataContext as MainWindowViewModel;
            view_model.PlayerViewModel.EnablePrivacyFilter = true;
        }


        /// <summary>
        /// ファイル削除ダイアログを開く
        /// </summary>
        /// <param name="Data">FileData</param>
        private void OpenDeleteFileDialog(List<FileData> Data)
        {
            // A null or empty list, a missing view model, or IsEnableDeleteFile being false all
            // end here without a dialog.
            if (Data == null || Data.Count == 0)
            {
                return;
            }
            var view_model = DataContext as MainWindowViewModel;
            if (view_model == null || !view_model.IsEnableDeleteFile)
            {
                return;
            }

            string msg;
            // For each of the three name properties, the first file that has that name and the
            // last such file supply the names for the message. Front and rear names count as
            // present when non-null, while the main name must also be non-empty. Find and FindLast
            // use the same test, so whenever a first name is found its last name exists too.
            string front_file_name = Data.Find(x => x.FrontFileName != null)?.FrontFileName;
            string file_name = Data.Find(x => !String.IsNullOrEmpty(x.FileName))?.FileName;
            string rear_file_name = Data.Find(x => x.RearFileName != null)?.RearFileName;

            string front_file_name2 = Data.FindLast(x => x.FrontFileName != null)?.FrontFileName;
            string file_name2 = Data.FindLast(x => !String.IsNullOrEmpty(x.FileName))?.FileName;
            string rear_file_name2 = Data.FindLast(x => x.RearFileName != null)?.RearFileName;

            // The log name comes from the first present name in the order front, main, rear, with
            // its last five characters replaced by ".LOG". For example, a 12-character name keeps
            // its first 7 characters and gains ".LOG".
            string log_name = front_file_name ?? file_name ?? rear_file_name;
            string log_name2 = front_file_name2 ?? file_name2 ?? rear_file_name2;
            log_name = log_name.Substring(0, log_name.Length - 5) + ".LOG";
            log_name2 = log_name2.Substring(0, log_name2.Length - 5) + ".LOG";

            // For a single file, the format depends on how many names exist: three give the trio
            // text, two the pair text and one the single text, each followed by the log name.
            if (Data.Count == 1)
            {
                if (front_file_name != null)
                {
                    if (file_name != null)
                    {
                        if (rear_file_name != null)
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmTrioFile, front_file_name, file_name, rear_file_name, log_name);
                        }
                        else
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmPairFile, front_file_name, file_name, log_name);
                        }
                    }
                    else
                    {
                        if (rear_file_name != null)
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmPairFile, front_file_name, rear_file_name, log_name);
                        }
                        else
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmSingleFile, front_file_name, log_name);
                        }
                    }
                }
                else
                {
                    if (file_name != null)
                    {
                        if (rear_file_name != null)
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmPairFile, file_name, rear_file_name, log_name);
                        }
                        else
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmSingleFile, file_name, log_name);
                        }
                    }
                    else
                    {
                        // Front and main names are both absent here; rear_file_name is passed as
                        // it is, and string.Format prints a null argument as empty text.
                        msg = string.Format(Properties.Languages.DeleteConfirmSingleFile, rear_file_name, log_name);
                    }
                }
            }
            else
            {
                // For several files, the same choice by presence is made, but each name is given
                // as a first/last pair so the message can show a range; the trio format, for
                // example, receives eight arguments.
                if (front_file_name != null)
                {
                    if (file_name != null)
                    {
                        if (rear_file_name != null)
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmTrioGroup, front_file_name, front_file_name2, file_name, file_name2, rear_file_name, rear_file_name2, log_name, log_name2);
                        }
                        else
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmPairGroup, front_file_name, front_file_name2, file_name, file_name2, log_name, log_name2);
                        }
                    }
                    else
                    {
                        if (rear_file_name != null)
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmPairGroup, front_file_name, front_file_name2, rear_file_name, rear_file_name2, log_name, log_name2);
                        }
                        else
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmSingleGroup, front_file_name, front_file_name2, log_name, log_name2);
                        }
                    }
                }
                else
                {
                    if (file_name != null)
                    {
                        if (rear_file_name != null)
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmPairGroup, file_name, file_name2, rear_file_name, rear_file_name2, log_name, log_name2);
                        }
                        else
                        {
                            msg = string.Format(Properties.Languages.DeleteConfirmSingleGroup, file_name, file_name2, log_name, log_name2);
                        }
                    }
                    else
                    {
                        msg = string.Format(Properties.Languages.DeleteConfirmSingleGroup, rear_file_name, rear_file_name2, log_name, log_name2);
                    }
                }
            }

            // Cancel stops here. With OKCancel buttons, closing the box also returns Cancel.
            if (MessageBox.Show(msg, Properties.Languages.ConfirmCommonTitle, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
            {
                return;
            }

            // The native player's playlist is cleared through the main player's handle before
            // DeleteFiles is called.
            DAction360D.Player.PlayerNative.DActionPlayerClearPlaylist(view_model.PlayerViewModel.Player.playerHandle);

            view_model.DeleteFiles(Data);
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var view_model = DataContext as MainWindowViewModel;
            if (view_model == null)
            {
                return;
            }
            // Only context menus opened from a Grid are handled.
            Grid grid = (sender as Grid);
            if (grid == null || grid.ContextMenu == null)
            {
                return;
            }
            // The delete entry is taken to be the first item of the menu; it is enabled or
            // disabled to match IsEnableDeleteFile each time the menu opens.
            MenuItem delete_menu_item = grid.ContextMenu.Items.GetItemAt(0) as MenuItem;
            if (delete_menu_item == null)
            {
                return;
            }
            delete_menu_item.IsEnabled = view_model.IsEnableDeleteFile;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            var view_model = DataContext as MainWindowViewModel;

            if (WindowState == WindowState.Minimized)
            {
                // メインウィンドウ最小化のおり、フルスクリーンビューは閉じる
                CloseFullScreenWindow();
            }
            else if (WindowState == WindowState.Normal || WindowState == WindowState.Maximized)
            {
                // メインウィンドウ最小化からの復元のおり、プレイヤーを再描画
                view_model.PlayerViewModel.MainPlayer?.RepaintDelay(100);
                // Each existing player is asked to RepaintDelay(100); the null-conditional calls
                // skip any player that is absent.
                view_model.PlayerViewModel.RearPlayer?.RepaintDelay(100);
                view_model.PlayerViewModel.CabinPlayer?.RepaintDelay(100);
            }

            return;
        }

        private void CloseFullScreenWindow()
        {
            // Only the first owned FullScreenPlayerWindow is handled; the method returns right
            // after closing it.
            for (int i = 0; i < OwnedWindows.Count; i++)
            {
                Window window = OwnedWindows[i];
                // Exact type test, so a subclass of FullScreenPlayerWindow would not match.
                if (window.GetType() == typeof(FullScreenPlayerWindow))
                {
                    FullScreenPlayerWindow fsplayerwindow = window as FullScreenPlayerWindow;

                    // FullScreenウィンドウの中にあるプレイヤー要素を戻す
                    fsplayerwindow.DismissPlayerFromWindow();

                    // メインウィンドウのプレイヤー要素を戻して、ビューモデルに再接続する
                    PlayerUserControl.SetPlayerWindow();

                    // Closed only after its player element has been moved back and the main
                    // window's player reconnected.
                    fsplayerwindow.Close();
                    return;
                }
            }
        }

        public void OnMouseEnterHandler(object sender, MouseEventArgs e)
        {
            // Clearing the application-wide override cursor lets each element's own cursor show
            // again.
            if (Mouse.OverrideCursor != null)
            {
                Mouse.OverrideCursor = null;
            }
            // make the mouse pointer visible
        }
    }
}
