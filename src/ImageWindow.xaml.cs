/*
 * Shows one image note as a window whose background is an ImageBrush of the picture, and keeps
 * every opened window in a static list so AllWindowClose can close them together. MakeNewWindow
 * stamps a fresh save record and hands it to MakeLoadWindow, which places and shows the window. On
 * Loaded, Init wires the mouse, drop, grip, zoom and add-note handlers, and then EnableLoadData
 * restores a saved image. SetImage loads the picture, or a theme placeholder when the file is
 * missing, sizes the window and saves. Save copies zoom, scaling, playback and placement back into
 * the shared record, and resizing and drag moves can snap to a grid set in savetool.sys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using winformMessageBox = System.Windows.Forms.MessageBox;

namespace BlueStickyNote
{
    public partial class ImageWindow : Window
    {
        /// <summary>
        /// このイメージウィンドウの親ウィンドウが閉じ次第、親は全ウィンドウを閉じる設定
        /// </summary>
        public static void AllWindowClose()
        {
            // Closing a window here does not remove it from l_imgwindow; the list is pruned by
            // CleanWindowList when the next window is made.
            foreach (ImageWindow imgw in l_imgwindow)
            {
                if (imgw != null)
                {
                    imgw.Close();
                }
            }
        }

        /// <summary>
        /// Removes null and closed entries in place; i is stepped back after RemoveAt so the
        /// element that slides into slot i is still checked.
        /// </summary>
        private static void CleanWindowList()
        {
            for(int i = 0; i < l_imgwindow.Count; i++)
            {
                // FromVisual gives null for a window that has no presentation source, which covers
                // windows already closed.
                if(l_imgwindow[i] == null || PresentationSource.FromVisual(l_imgwindow[i]) == null)
                {
                    l_imgwindow.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Shared by every instance: MakeLoadWindow adds each shown window, and AllWindowClose
        /// walks it.
        /// </summary>
        public static List<ImageWindow> l_imgwindow = new List<ImageWindow>();

        /// <summary>
        /// makedate is taken from the current time and later parsed back by MyWork.StringToDate as
        /// the key for saving and deleting this note.
        /// </summary>
        public static ImageWindow MakeNewWindow(Window owner, SaveTool savetool,bool newnote,Config config)
        {
            SaveDataOfNote save = new SaveDataOfNote();
            save.makedate = MyWork.DateToString(DateTime.Now);
            save.noteType = MainWindow.NoteType.IMAGE;
            return MakeLoadWindow(owner, savetool, save,newnote,config);
        }
        /// <summary>
        /// With an owner, the window opens 20 units right of and below it; without one, its
        /// position comes from the saved record through GetWindowData, which also receives
        /// grid_padding.
        /// </summary>
        public static ImageWindow MakeLoadWindow(Window owner,SaveTool savetool,SaveDataOfNote save,bool newnote, Config config)
        {
            ImageWindow win = new ImageWindow(savetool,config,save);
            if (owner != null)
            {
                win.Top = owner.Top + 20;
                win.Left = owner.Left + 20;
            }
            else
            {
                save.GetWindowData(win, savetool.sys.grid_padding);
            }
            // Topmost is set from the note before Show and after it as SelfConfig.SetTopmost
            // does: the global setting wins, and the note's own counts when it is off.
            win.Topmost = win.save.topmost;
            // newnote is set before Show, so the Closing handler starts from the caller's value;
            // EnableLoadData (when a path is saved) and SetImage clear it later.
            win.newnote = newnote;
            win.Show();
            SelfConfig.SetTopmost(win, win.save, savetool.sys);
            win.ShowInTaskbar = savetool.sys.taskbar;
            // Nulls and closed windows are pruned before adding, so the list does not build up
            // across many opens.
            CleanWindowList();
            l_imgwindow.Add(win);
            return win;
        }
        private Config config;
        private SaveTool savetool;
        private SaveDataOfNote save;
        public bool newnote;
        /// <summary>
        /// Unscaled image width and height from SetImage; zoom steps multiply these, and
        /// ResizeByGrip takes the aspect ratio from them.
        /// </summary>
        private double img_w;
        private double img_h;
        /// <summary>
        /// Current zoom factor, shown in label_size as e.g. "x0.25"; it can differ from the
        /// window's real scale once Resize has clamped the width to maxSize.
        /// </summary>
        private double img_size = 1;
        private bool nearest;
        private string img_path;
        private bool gifanime_play = true;
        private AnimatedGif gif;
        private MyTimer menu_timer;
        private MyTimer resize_timer;
        private Point resize_startpos;
        private Point resize_startsize;
        private bool gridmove_on;
        private DispatcherTimer gridmovetimer;
        private Point move_start_mousepos;
        private Point move_start_wpos;
        private DispatcherTimer move_timer;

        /// <summary>
        /// Zoom steps; index 5 is x1, matching mag_defaultIndex, and left or right clicks on
        /// rect_size move mag_index one step up or down.
        /// </summary>
        private double[] mag = new double[] { 0.03,0.06, 0.12, 0.25, 0.50, 1, 2, 3, 4,5,6,7,8,9,10 };
        private int mag_defaultIndex = 5;
        private int mag_index = 5;

        /// <summary>
        /// Only fields are stored here; handlers and image loading wait for Loaded, where Init runs
        /// before EnableLoadData.
        /// </summary>
        public ImageWindow(SaveTool savetool, Config config,SaveDataOfNote save)
        {
            InitializeComponent();

            this.config = config;
            this.savetool = savetool;
            this.save = save;

            MainWindow.SetToolTipStyleEnableHideFlag(Resources,this);

            Loaded += (o, e) =>
            {
                Init();

                EnableLoadData();
            };
        }

        private void Init()
        {
            // The button set starts hidden; MouseEnter shows it, and MouseLeave hides it again
            // after two seconds.
            grid_buttonset.Visibility = Visibility.Hidden;

            Closing += (o, e) =>
            {
                // A note that never got an image keeps newnote true and is not saved by this
                // handler; after a delete, Save itself returns early.
                if (!newnote){ Save(); }
            };

            // Single clicks: left starts a drag move, Ctrl+left toggles nearest-neighbour scaling,
            // and right opens the settings dialog. Middle and double clicks go to the second
            // MouseDown handler further down.
            MouseDown += (o, e) =>
            {
                if (e.ClickCount == 1)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        e.Handled = true;
                        if (Keyboard.IsKeyDown(Key.LeftCtrl)|| Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            nearest = !nearest;
                            OnNearestMode(nearest);
                        }
                        else
                        {
                            Move_mouseDown();
                        }
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        e.Handled = true;
                        OpenSelfConfigWindow();
                    }
                }
            };
            MouseUp += (o, e) =>
            {
                if (e.ClickCount == 1)
                {
                    if(e.LeftButton == MouseButtonState.Released)
                    {
                        e.Handled = true;
                        // Releasing the button ends a drag started by Move_mouseDown: the move
                        // timer is deleted and mouse capture is released.
                        Move_mouseUp();
                    }
                }
            };
            MouseEnter += (o, e) =>
            {
                ResetCloseMenuTimer();
                grid_buttonset.Visibility = Visibility.Visible;
            };
            MouseLeave += (o, e) =>
            {
                CloseMenuByTimer();
            };

            #region ドロップ機能

            AllowDrop = true;
            Drop += (o, e)=>
            {
                // Only the first dropped file is used, and only if its extension, in any case, is
                // one of those listed.
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files == null) { return; }

                string exe = System.IO.Path.GetExtension(files[0]).ToLower();
                if (    !exe.Equals(".jpg") && !exe.Equals(".jpeg") && !exe.Equals(".png")
                    && !exe.Equals(".bmp") && !exe.Equals(".gif") 
                    && !exe.Equals(".tif") && !exe.Equals(".tiff"))
                { 
                    return;
                }
                // With img_first false, SetImage treats the drop as a new image: zoom goes back to
                // x1, the window is fitted to the image, and nearest is set by whether the file is
                // a GIF.
                save.img_first = false;
                // The path is made relative to App.GetRootRootPath() by MyWork.ToRelativePath
                // before it is loaded and saved.
                SetImage(MyWork.ToRelativePath(App.GetRootRootPath(), files[0]));
            };
            #endregion

            #region リサイズ

            grip.MouseLeftButtonDown += (o, e) =>
            {
                e.Handled = true;
                ((UIElement)o).CaptureMouse();
                // Any earlier resize timer is deleted first; the new one calls ResizeByGrip about
                // every 16 ms until the button is released.
                MyWork.DelTimer(ref resize_timer);
                resize_timer = new MyTimer(new TimeSpan(0, 0, 0, 0, 16), (oo, ee) =>
                {
                    ResizeByGrip();
                });
                resize_timer.Start();
                resize_startpos = Mouse.GetPosition(this);
                resize_startsize = new Point(Width, Height);
            };

            grip.MouseLeftButtonUp += (o, e) =>
            {
                e.Handled = true;
                ((UIElement)o).ReleaseMouseCapture();
                MyWork.DelTimer(ref resize_timer);
            };
            #endregion

            #region 倍率
            rect_size.MouseLeftButtonDown += (o, e) =>
            {
                e.Handled = true;
                // Ctrl+left resets to x1; a plain left click goes one step up and stays on x10 at
                // the top.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Mag_reset();
                    return;
                }
                mag_index++;
                if (mag_index == mag.Length)
                {
                    mag_index = mag.Length - 1;
                }
                double size = mag[mag_index];
                // If Resize refuses the new size, mag_index steps back so img_size and the label
                // keep the last step that was applied.
                if (SetSize(size)==true)
                {
                    img_size = size;
                }
                else
                {
                    mag_index--;
                    img_size = mag[mag_index];
                }
                SetSizeLabel();
            };
            #region 逆ボタン
            // Right click steps down. Example without grid sizing, a 100-wide image at x0.5: x0.25
            // gives width 25, which is clamped to 30 and accepted; the next step, x0.12 (width
            // 12), is refused because Width is already 30, so the index returns to x0.25.
            rect_size.MouseRightButtonDown += (o, e) =>
            {
                e.Handled = true;

                mag_index--;
                if (mag_index < 0)
                {
                    mag_index = 0;
                }
                double size = mag[mag_index];
                if (SetSize(size) == true)
                {
                    img_size = size;
                }
                else
                {
                    mag_index++;
                    img_size = mag[mag_index];
                }
                SetSizeLabel();
            };
            #endregion
            // MouseDown is raised for every button, so non-middle presses return here; the middle
            // button resets zoom to x1.
            rect_size.MouseDown += (o, e) =>
            {
                if (e.MiddleButton != MouseButtonState.Pressed) { return; }
                e.Handled = true;
                Mag_reset();
            };
            #endregion

            #region Windoh単位でのマウスイベント
            // The second window-level handler: a single middle click toggles nearest-neighbour
            // scaling, and a left double click toggles GIF playback.
            MouseDown += (o,e)=>{
                if (e.ClickCount == 1)
                {
                    if (e.MiddleButton == MouseButtonState.Pressed)
                    {
                        e.Handled = true;
                        nearest = !nearest;
                        OnNearestMode(nearest);
                    }
                }
                else if (e.ClickCount == 2)
                {
                    if (e.LeftButton != MouseButtonState.Pressed) { return; }
                    gifanime_play = !gifanime_play;
                    GifAnimePlay(gifanime_play);
                    
                }
            };
            #endregion

            #region 付箋生成ボタン

            button_add.PreviewMouseDown += (o, e) =>
            {
                if (e.ClickCount != 1) { return; }
                MainWindow.NoteType type = MainWindow.NoteType.NONE;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    e.Handled = true;

                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        type = MainWindow.NoteType.IMAGE;
                    }
                    else
                    {
                        type = MainWindow.NoteType.NOTE;
                    }
                }
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    e.Handled = true;
                    type = MainWindow.NoteType.TODO;
                }
                else if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    e.Handled = true;
                    type = MainWindow.NoteType.IMAGE;
                }
                if (type != MainWindow.NoteType.NONE)
                {
                    e.Handled = true;
                    App.AddButton(type, this, savetool, config);
                }
            };
            #endregion
        }
        /// <summary>
        /// Set by AllSaveDelete so later Save calls from Closing or Deactivated do not write the
        /// deleted note back.
        /// </summary>
        private bool allsavedeleted = false;

        private void EnableLoadData()
        {
            // A record without an image path loads nothing and leaves newnote as the caller set
            // it; a drop is then needed to show an image.
            if(save.img_path == null||save.img_path.Length < 1) { return; }
            newnote = false;
            // Saved display state is restored before SetImage; with img_first already true in the
            // record, SetImage keeps these values instead of refitting the window.
            nearest = save.img_nearest;
            gifanime_play = save.img_gifanime_play;
            mag_index = save.img_mag_index;
            img_size = save.img_size;

            SetImage(save.img_path);
        }

        public void SetImage(string path)
        {
            bool noimg = false;
            string noimgpath = "";
            // A missing file is replaced by noimage.gif from the theme folder, but img_path keeps
            // the requested path, so Save still stores the original one.
            if (MyWork.IsFile(path) == false)
            {
                noimg = true;
                noimgpath = SaveTool.GetPathOfDataTheme() + "noimage.gif";
            }

            string extension = System.IO.Path.GetExtension(path);
            img_path = path;

            label_notice.Visibility = Visibility.Collapsed;
            grid_playset.Visibility = Visibility.Collapsed;

            // isgif comes from the requested path, not the placeholder: for a missing .png,
            // noimage.gif is loaded through LoadImageForBlueStickyNote rather than AnimatedGif.
            bool isgif = extension.Equals(".gif", StringComparison.OrdinalIgnoreCase);

            ImageSource img = null;
            if (isgif)
            {
                if (!noimg)
                {
                    gif = new AnimatedGif(path);
                }
                else
                {
                    gif = new AnimatedGif(noimgpath);
                }
                img = gif.GetImg();
            }
            else
            {
                if (!noimg)
                {
                    img = MyWork.LoadImageForBlueStickyNote(path);
                }
                else
                {
                    img = MyWork.LoadImageForBlueStickyNote(noimgpath);
                }
            }
            
            
            // When img_first is false, nearest mode is switched on for GIFs and off for other
            // files; otherwise the saved nearest value is applied.
            if (save.img_first == false)
            {
                OnNearestMode(isgif);
                nearest = isgif;
            }
            else
            {
                if (nearest) { OnNearestMode(true); }
                else
                {
                    OnNearestMode(false);
                }
            }
            img_w = img.Width;
            img_h = img.Height;

            ImageBrush brush = new ImageBrush(img);
            if (isgif)
            {
                // The brush is handed to the AnimatedGif for animation, and the current play state
                // is applied at once.
                gif.SetAnime(brush);
                GifAnimePlay(gifanime_play);
            }
            if (!noimg)
            {
                brush.Stretch = Stretch.UniformToFill;
            }
            else
            {
                brush.Stretch = Stretch.UniformToFill;
            }
            Background = brush;
           

            // For a new image, zoom is reset to x1, the window is sized to the image, and then
            // Mag_smallSize enlarges narrow images; a restored image only refreshes the size
            // label.
            if (save.img_first == false)
            {
                Mag_reset();
                Resize(img.Width, img.Height);
                Mag_smallSize(img.Width);
            }
            else
            {
                SetSizeLabel();
            }
            // From here on the record counts as loaded: it is saved at once, and newnote is
            // cleared so Closing will save it too.
            save.img_first = true;
            Save();
            newnote = false;
        }
        /// <summary>
        /// Minimum window width in Resize and GridResize; IsSizeLimit also needs a height of at
        /// least half of it, 15.
        /// </summary>
        const int maxSize = 30;

        public void Save()
        {
            // Copies zoom, scaling, playback, path and window placement into the record and writes
            // it with SaveNoteSys under the makedate key; does nothing once the note has been
            // deleted.
            if (allsavedeleted) { return; }

            save.img_w = img_w;
            save.img_h = img_h;
            save.img_size = img_size;
            save.img_mag_index = mag_index;
            save.img_nearest = nearest;
            save.img_gifanime_play = gifanime_play;
            save.img_path = img_path;
            save.SetWindowData(this, savetool.sys.grid_padding);
            savetool.SaveNoteSys(MyWork.StringToDate(save.makedate), save);
        }

        private void OpenSelfConfigWindow()
        {
            ImageSelfConfigWindow config = new ImageSelfConfigWindow(this, this.config, save, this);
            config.Top = Top + 20;
            config.Left = Left + 20;
            config.ShowDialog();
        }

        private void ResetCloseMenuTimer()
        {
            MyWork.DelTimer(ref menu_timer);
        }
        private void CloseMenuByTimer()
        {
            MyWork.DelTimer(ref menu_timer);
            // MyTimer repeats like any DispatcherTimer, so after the pointer leaves, the buttons
            // are hidden every two seconds until re-entry deletes the timer.
            menu_timer = new MyTimer(new TimeSpan(0, 0, 2), (o, e) =>
            {
                SetVisibleMenu(Visibility.Hidden);
            });
            menu_timer.Start();
        }

        private void SetVisibleMenu(Visibility v)
        {
            grid_buttonset.Visibility = v;
        }


        #region 拡大縮小


        /// <summary>
        /// 指定倍率か最大の倍率自動セット
        /// </summary>
        /// <param name="w"></param>
        private void Mag_smallSize(double w)
        {
            // Images narrower than maxSize get the first step at or above maxSize / w, truncated:
            // a 10-wide image gives 30 / 10 = 3, so x3 (index 7) and, without grid sizing, a
            // 30-wide window.
            if (w >= maxSize) { return; }
            Mag_set((int)(maxSize / w));
        }
        private void Mag_set(int multiplier)
        {
            // Picks the first step at or above multiplier; if none is, the loop ends on the last
            // index, x10.
            for (int i = 0; i < mag.Length; i++)
            {
                mag_index = i;
                if (mag[i] >= multiplier)
                {
                    break;
                }
            }
            Mag_setByIndex(mag_index);
        }
        private void Mag_setByIndex(int index)
        {
            // An index equal to mag.Length is pulled back to the last step; img_size ends as
            // mag[mag_index] whichever way SetSize goes.
            mag_index = index;
            if (mag_index == mag.Length)
            {
                mag_index = mag.Length - 1;
            }
            double size = mag[mag_index];
            if (SetSize(size) == true)
            {
                img_size = size;
            }
            else
            {
                img_size = mag[mag_index];
            }
            SetSizeLabel();
        }
        private void Mag_reset()
        {
            mag_index = mag_defaultIndex;
            img_size = 1;
            SetSize(mag[mag_index]);
            SetSizeLabel();
        }
        private void GifAnimePlay(bool play)
        {
            if (gif == null) { return; }
            if (gif.IsAnimeGif() == false) { return; }
            if (play)
            {
                gif.Play();
            }
            else
            {
                gif.Pause();
            }
        }
        private void SetSizeLabel()
        {
            label_size.Content = "x" + img_size;
        }
        private bool SetSize(double size)
        {
            // The target size is the unscaled image size times the factor; the bool from Resize is
            // passed on, with false meaning the window cannot get narrower.
            double w = img_w * size;
            double h = img_h * size;

            return Resize(w,h);
        }
        #endregion

        #region サイズ変更

        private void ResizeByGrip()
        {
            Point now = Mouse.GetPosition(this);
            // Only the horizontal drag counts: for example, a start width of 200, the mouse moved
            // 50 to the right and a 400 by 300 image give width 250 and height 187.5.
            now.X -= resize_startpos.X;
            now.Y -= resize_startpos.Y;
            double w = resize_startsize.X + now.X;
            // Height follows the dragged width and the image's aspect ratio.
            double h = w * (img_h / img_w);
            Resize(w, h);
        }

        
        private bool IsSizeLimit(double w,double h)
        {
            return w >= maxSize && h >= maxSize/2;
        }
        /// <summary>
        /// サイズ変更
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns>false=これ以上小さくできない</returns>
        private bool Resize(double w,double h)
        {
            if(Width == maxSize)
            {
                if (w < maxSize)
                {
                    return false;
                }
            }
            bool rest = true;
            if (IsSizeLimit(w,h) == false)
            {
                w = maxSize;
                h = w * (img_h / img_w);
            }

            if (savetool.sys.grid_size_on)
            {
                GridResize(Top, Left, w, h);
                return rest;
            }
            Width = w;
            Height = h;
            return rest;
        }
        #endregion

        #region ニアレストネイバー
        private void OnNearestMode(bool on)
        {
            if (on)
            {
                VisualBitmapScalingMode = BitmapScalingMode.NearestNeighbor;
                // Nearest mode keeps edges aliased as well; smoothing leaves the edge mode
                // unspecified.
                VisualEdgeMode = EdgeMode.Aliased;
            }
            else
            {
                VisualBitmapScalingMode = BitmapScalingMode.Unspecified;
                VisualEdgeMode = EdgeMode.Unspecified;
            }
        }
        #endregion

        #region グリッド移動
        private void GridMoveStart()
        {
            // Starts a 5 ms timer that snaps the window to the move grid on each tick; GridMoveEnd
            // stops it and snaps once more.
            gridmove_on = true;
            gridmovetimer = new DispatcherTimer();
            gridmovetimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            gridmovetimer.Tick += GridMove;
            gridmovetimer.Start();
        }
        private void GridMoveEnd()
        {
            if (!gridmove_on) { return; }
            gridmove_on = false;
            if (gridmovetimer != null) { gridmovetimer.Stop(); }
            GridMove(null,EventArgs.Empty);
        }
        private void GridMove(object sender, EventArgs e)
        {
            GridMove(this.Left, this.Top);
        }
        private void GridMove(double? left, double? top)
        {
            if (left != null) { Left = (int)(left.Value) / savetool.sys.grid_move * savetool.sys.grid_move; }
            if (top != null) { Top = (int)(top.Value) / savetool.sys.grid_move * savetool.sys.grid_move; }
        }
        #endregion


        #region ウィンドウ移動

        private void Move_init()
        {
        }


        private void Move_mouseDown()
        {
            // Any earlier move timer is deleted, and then a 16 ms timer polls Move_loop for as
            // long as the drag lasts.
            if (move_timer != null)
            {
                MyWork.DelTimer(ref move_timer);
            }
            move_timer = new DispatcherTimer();
            move_timer.Interval = new TimeSpan(0, 0, 0, 0, 16);
            move_timer.Tick += (o, e) =>
            {
                Move_loop();
            };
            move_timer.Start();
            move_start_mousepos = this.PointToScreen(Mouse.GetPosition(this));
            move_start_wpos.X = Left;
            move_start_wpos.Y = Top;
            // Capturing the mouse keeps MouseUp coming to this window even when the pointer is
            // released outside it.
            Mouse.Capture(this);
        }
        private void Move_mouseUp()
        {
            if (move_timer != null)
            {
                MyWork.DelTimer(ref move_timer);
            }
            Mouse.Capture(null);
        }
        private void Move_loop()
        {
            // Screen coordinates are used because the window itself moves under the pointer; the
            // window goes to its start position plus the pointer's offset, snapped by GridMove
            // when grid_move_on is set.
            Point now = this.PointToScreen(Mouse.GetPosition(this));
            Point abs = new Point();
            abs.X = now.X - move_start_mousepos.X;
            abs.Y = now.Y - move_start_mousepos.Y;
            if (!savetool.sys.grid_move_on)
            {
                Left = move_start_wpos.X + abs.X;
                Top = move_start_wpos.Y + abs.Y;
            }
            else
            {
                GridMove(move_start_wpos.X + abs.X, move_start_wpos.Y + abs.Y);
            }
        }
        #endregion


        #region グリッド合わせのサイズ変更

        /// <summary>
        /// Snaps the position with GridMove, then snaps width and height down to a multiple of
        /// grid_size minus grid_padding, at least maxSize: width 137, grid 20 and padding 4 give 6
        /// × 20 − 4 = 116. Height is left alone when save.small is set.
        /// </summary>
        public void GridResize(double? top, double? left, double? width, double? height)
        {
            GridMove(left, top);
            if (width != null)
            {
                gridresize_w = (int)(width.Value) / savetool.sys.grid_size * savetool.sys.grid_size - savetool.sys.grid_padding;
                if (gridresize_w < maxSize) { gridresize_w = maxSize; }
                this.Width = gridresize_w;
            }
            if (height != null&&!save.small)
            {
                gridresize_h = (int)(height.Value) / savetool.sys.grid_size * savetool.sys.grid_size - savetool.sys.grid_padding;
                if (gridresize_h < maxSize) { gridresize_h= maxSize; }
                this.Height = gridresize_h;
            }
        }
        private int gridresize_w;
        private int gridresize_h;

        #endregion


        #region 削除

        private void button_delete(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.DialogResult ret;
            // A new note is deleted without asking; a saved one needs a Yes in the message box.
            if (newnote)
            {
                ret = System.Windows.Forms.DialogResult.Yes;
            }
            else
            {
                ret = winformMessageBox.Show("この画像付箋を削除しますか？", "", System.Windows.Forms.MessageBoxButtons.YesNo);
            }
            if (ret == System.Windows.Forms.DialogResult.Yes)
            {
                // Deletion comes before Close, so the Closing handler's Save finds allsavedeleted
                // set and writes nothing.
                AllSaveDelete();
                Close();
            }
            else
            {
                return;
            }
        }
        private void AllSaveDelete()
        {
            FormSaveDelete();
            allsavedeleted = true;
        }
        #endregion

        private void Window_Deactivated(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Deletes through DeleteNote, whereas FormSaveDelete uses DeleteNoteSys; both use makedate
        /// parsed back to a DateTime.
        /// </summary>
        private void TextSaveDelete()
        {
            savetool.DeleteNote(MyWork.StringToDate(save.makedate));
        }
        private void FormSaveDelete()
        {
            savetool.DeleteNoteSys(MyWork.StringToDate(save.makedate));
        }

    }
}
