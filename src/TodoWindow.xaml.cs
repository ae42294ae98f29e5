namespace BlueStickyNote {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Linq;
    using System.Windows.Controls.Primitives;
    using System.Windows.Shell;

    /// <summary>
    /// TodoWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TodoWindow : Window {

        /// <summary>
        /// Supplies the `sys` settings (grid, taskbar, tooltip) and the persistence calls used by
        /// `Save` and the delete methods.
        /// </summary>
        public SaveTool saveTool;
        public SaveDataOfNote save;
        public Config config;
        /// <summary>
        /// Shared by every window; the first constructed window copies it from `App.timerSys`.
        /// </summary>
        public static MyTimerSys timerSys;

        /// <summary>
        /// While true, the close button deletes without asking; `AddTodo` clears it, so a note that
        /// has received a task asks first.
        /// </summary>
        public bool newnote = false;

        public static List<TodoWindow> l_todowindow = new List<TodoWindow>();
        List<TodoMenu> l_menu = new List<TodoMenu>();
        /// <summary>
        /// Mouse position at the previous drag event, so each `DragDelta` moves the bar only by the
        /// change since then.
        /// </summary>
        Point old_mousepos;
        /// <summary>
        /// Set when a time bar or hidden-icon right press was already handled, so the bar's
        /// right-button-up handler skips that one release.
        /// </summary>
        bool rightclick_handled = false;

        /// <summary>
        /// One row slot is `menuHeight + 2 * menuMargin` = 26 + 2 = 28 pixels tall.
        /// </summary>
        int menuHeight = 26;
        int menuMargin = 1;
        /// <summary>
        /// Z-index of the bar being dragged, restored on release; it holds one value, so it covers
        /// one drag at a time.
        /// </summary>
        int zindex_stock;

        bool gridmove_on = false;
        DispatcherTimer gridmovetimer;

        Point move_start_mousepos;
        Point move_start_wpos;
        DispatcherTimer move_timer;

        /// <summary>
        /// Resize state captured at mouse-down and read by each `ResizeLoop` tick.
        /// </summary>
        Point resize_startmousepos;
        double resize_startW, resize_startH;
        DispatcherTimer resize_timer;
        bool resize_w, resize_h;
        int gridresize_w, gridresize_h;

        /// <summary>
        /// One direction flag per sort type, all false at first; `Sort` flips the flag after each
        /// run, so picking the same type again reverses the order.
        /// </summary>
        bool[] sort_order = new bool[Enum.GetNames(typeof(TodoSortSubWindow.SortType)).Length];

        /// <summary>
        /// `Close` raises `Closing`, which saves each window; closed entries stay in the list until
        /// `CleanWindowList` removes them.
        /// </summary>
        public static void AllWindowClose() {
            foreach (TodoWindow w in l_todowindow) {
                if (w != null) {
                    w.Close();
                }
            }
        }

        /// <summary>
        /// A window with no presentation source is treated as closed; `i--` after `RemoveAt` keeps
        /// the loop from skipping the entry that slid into slot `i`.
        /// </summary>
        private static void CleanWindowList() {
            for (int i = 0; i < l_todowindow.Count; i++) {
                var win = l_todowindow[i];
                if (win == null || PresentationSource.FromVisual(win) == null) {
                    l_todowindow.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Creates fresh note data stamped with the current time as `makedate`, which later serves
        /// as the save key.
        /// </summary>
        public static TodoWindow MakeWindow(Window owner, SaveTool savetool, bool newnote, Config config) {
            return MakeWindow(owner, savetool, new SaveDataOfNote() {
                makedate = MyWork.DateToString(DateTime.Now),
                noteType = MainWindow.NoteType.TODO
            }, newnote, config);
        }
        
        /// <summary>
        /// With an owner, the new window is offset 20 pixels right and down from it; without one,
        /// position and size come from the saved data, using the grid padding.
        /// </summary>
        public static TodoWindow MakeWindow(Window owner, SaveTool savetool, SaveDataOfNote save, bool newnote, Config config) {
            var window = new TodoWindow(savetool, save, config);
            window.textBox_title.Text = save.todo_title;
            if (owner != null) {
                window.Top = owner.Top + 20;
                window.Left = owner.Left + 20;
            } else {
                save.GetWindowData(window, savetool.sys.grid_padding);
            }

            window.Topmost = window.save.topmost;
            window.newnote = newnote;
            window.Show();
            // Topmost is applied through `SelfConfig` once the window has been shown.
            SelfConfig.SetTopmost(window, window.save, savetool.sys);
            window.ShowInTaskbar = savetool.sys.taskbar;

            CleanWindowList();
            TodoWindow.l_todowindow.Add(window);

            return window;
        }

        /// <summary>
        /// Starts with blank note data.
        /// </summary>
        public TodoWindow(SaveTool savetool, Config config) {
            Construct(savetool, new SaveDataOfNote(), config);
        }

        public TodoWindow(SaveTool savetool, SaveDataOfNote save, Config config) {
            Construct(savetool, save, config);
        }

        /// <summary>
        /// `InitializeComponent` must run first because `Init` wires events on named elements such
        /// as `topbar` and `menu_base`.
        /// </summary>
        private void Construct(SaveTool savetool, SaveDataOfNote save, Config config) {
            InitializeComponent();
            MainWindow.SetStaticTooltipStyle(Resources);
            Loaded += (o, e) => {
                MainWindow.ToolTipHide(!savetool.sys.tooltip, this);
            };
            this.saveTool = savetool;
            this.save = save;
            this.config = config;
            if (timerSys == null) {
                timerSys = App.timerSys;
            }
            Init();
        }

        /// <summary>
        /// Wires the window's events. A single left press on the top bar starts a window move and a
        /// double-click starts title editing; a right click opens the settings dialog modally.
        /// </summary>
        private void Init() {
            this.Closing += (o, e) => {
                End();
            };

            //メニュー移動
            topbar.MouseDown += (o, e) => {
                if (e.LeftButton != MouseButtonState.Pressed) {
                    return;
                }
                if (e.ClickCount == 1) {
                    Move_mouseDown();

                } else if (e.ClickCount == 2) {
                    EditTitle(true);
                }
            };
            topbar.MouseUp += (o, e) => {
                if (e.LeftButton != MouseButtonState.Released) {
                    return;
                }
                if (e.ClickCount == 1) {
                    Move_mouseUp();
                }
            };
            topbar.MouseRightButtonUp += (o, e) => {
                new TodoSelfConfigWindow(this, config, save, this, null) {
                    Left = Left + 20,
                    Top = Top + 20
                }.ShowDialog();
            };
            // A middle click on the button creates an image note; marking the event handled stops
            // it from routing further.
            button.MouseDown += (o, e) => {
                if (e.ClickCount != 1) {
                    return;
                }
                if (e.MiddleButton == MouseButtonState.Pressed) {
                    e.Handled = true;
                    AddImageNote();
                }
            };

            //受け皿
            menu_base.Visibility = Visibility.Hidden;

            MakeAllBar();
            InitEditTitle();

            // Runs after loading, once `MakeAllBar` has built the bars, so the add button lands in
            // the slot after the last bar and the collapsed state is restored.
            Loaded += (o, e) => {
                InitAddButton();
                SetAddButton();
                Resize();
                SetSmallSize(save.small);
            };

        }
        /// <summary>
        /// Persists on closing; after `AllSaveDelete`, `Save` returns at once, so a deleted note is
        /// not written back.
        /// </summary>
        private void End() {
            Save();
        }

        private void MakeAllBar() {
            if (save.todo == null) {
                return;
            }
            for (int i = 0; i < save.todo.Length; i++) {
                MakeBar(i, save.todo[i]);
            }
        }

        TodoMenu MakeBar(int rowindex, TodoData todo) {
            var t = MyWork.Copy(menu_base);
            var m = new TodoMenu(t);
            m.todo = todo;
            canvas.Children.Add(t);

            //Mouse Enter
            t.MouseEnter += (o, e) => {
                // Hovering draws a thin white outline with alpha 102; leaving removes it.
                m.back.StrokeThickness = 1;
                var c = Colors.White;
                c.A = 102;
                m.back.Stroke = new SolidColorBrush(c);
            };
            t.MouseLeave += (o, e) => {
                m.back.StrokeThickness = 0;
                m.back.Stroke = null;
            };

            //Mouse Left Button
            bool movenow = false;
            // Raises the bar above the others, records the start point for `DragDelta`, and
            // captures the mouse so the drag continues outside the bar.
            t.PreviewMouseLeftButtonDown += (o, e) => {
                movenow = false;

                SetMenuTopMost((UIElement)o);
                old_mousepos = Mouse.GetPosition(this);
                ((UIElement)o).CaptureMouse();
            };
            bool click_timebar = false;
            // Every release snaps the bar onto the row it holds now. The later checks keep a
            // drag, a time bar click, a click handled by info display, or a press still in
            // progress from also running the normal click action. Ctrl+click deletes the task.
            t.PreviewMouseLeftButtonUp += (o, e) => {
                SetMenuTopMostOff((UIElement)o);
                ((UIElement)o).ReleaseMouseCapture();
                SetPosOnRow(t, m.todo.row);

                if (m.IsMouseDown()) {
                    return;
                }
                if (click_timebar) {
                    click_timebar = false;
                    return;
                }

                if (movenow) {
                    return;
                }
                if (m.ClickWhenInfoEf()) {
                    return;
                }
                if (Keyboard.IsKeyDown(Key.LeftCtrl)
                    || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    RemoveTodo(m.todo.row);
                    return;
                }

                m.ClickWork();
            };
            // Moves the bar vertically only, keeping its X. It then checks which row slot the
            // bar's centre is over and, when that differs, swaps rows with the bar there. Example:
            // the dragged bar is row 1 and the target is 2. The target becomes row 1 and the
            // dragged bar row 2, both list slots are updated, and the target bar jumps to slot 1
            // while the dragged bar keeps following the pointer.
            t.DragDelta += (o, e) => {
                movenow = true;
                var m_pos = Mouse.GetPosition(this);
                var mm_pos = new Point(m_pos.X - old_mousepos.X, m_pos.Y - old_mousepos.Y);
                old_mousepos = m_pos;
                SetPos((UIElement)o, GetPosX((Thumb)o), GetPosY((Thumb)o) + mm_pos.Y);

                int target_row = GetRowByCenter(t);
                // Dragging above the first slot can give a negative row, which is clamped to 0.
                if (target_row < 0) {
                    target_row = 0;
                }
                if (target_row == m.todo.row) {
                    return;
                }
                // Below the last bar no swap happens; the dragged bar is placed at the last slot's
                // position instead.
                if (target_row >= l_menu.Count) {
                    SetPosOnRow(t, l_menu.Count - 1);
                    return;
                }
                var target_menu = l_menu[target_row];
                //先に入れ替え
                target_menu.todo.row = m.todo.row;
                m.todo.row = target_row;
                l_menu[target_row] = m;
                l_menu[target_menu.todo.row] = target_menu;
                //あとで移動
                SetPosOnRow(target_menu.root, target_menu.todo.row);
            };

            //Mouse Middle Button
            t.MouseDown += (o, e) => {
                //Middle
                if (e.MiddleButton == MouseButtonState.Pressed) {
                    // A middle click on a bar deletes that task.
                    RemoveTodo(m.todo.row);
                }
            };

            //Mouse Right Button
            bool rightclick = false;
            // Per-bar timer for the delayed right-click memo popup; while it is non-null a popup
            // is pending and further right clicks on this bar are ignored.
            DispatcherTimer rc_timer = null;
            t.MouseRightButtonUp += (o, e) => {
                if (rightclick_handled) {
                    rightclick_handled = false;
                    return;
                }
                if (m.IsMouseDown()) {
                    return;
                }

                //Right
                if (e.ClickCount == 1) {
                    if (rightclick) {
                        return;
                    }
                    // Ctrl+right-click inserts a new task directly below this bar instead of
                    // showing the memo.
                    if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down
                        || (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down) {
                        rightclick = false;
                        AddTodo(m.todo.row + 1);
                        return;
                    }

                    if (rc_timer == null) {
                        rc_timer = new DispatcherTimer();
                    } else {
                        return;
                    }
                    rightclick = true;
                    // After 250 ms the memo popup opens at the cursor, with a callback that opens
                    // the full editor for this task; the timer then stops and is dropped so the
                    // next right click can start a new one.
                    rc_timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
                    rc_timer.Tick += (oo, ee) => {
                        if (rightclick) {
                            ToDoMemoPop.Show(todo.memo, PointToScreen(Mouse.GetPosition(this)), () => {
                                ShowToDoInputWindow(m, false);
                            });
                        }
                        rightclick = false;
                        rc_timer.Stop();
                        rc_timer.IsEnabled = false;
                        rc_timer = null;
                    };
                    rc_timer.Start();
                }
            };

            // Places the bar in its slot and sets its width before it becomes visible.
            SetPosOnRow(t, rowindex);
            SetSizeOfMenu(t);
            t.Visibility = Visibility.Visible;
            
            //あとで再計算されて変わるので。
            m.todo.row = GetRow(t);
            // Inserting shifts later bars down one list index; `AddTodo` then renumbers them with
            // `UpAllMenuPos`.
            l_menu.Insert(rowindex, m);

            t.Loaded += (o, e) => {
                m.Init(save);
                m.text.Text = m.todo.title;
                m.VisibleTimeBar(m.todo.timeBarVisible, m);
            
                // Marks the press as a time bar click so the matching button-up on the bar skips
                // the normal click action.
                m.timebar.PreviewMouseLeftButtonDown += (oo,ee) => {
                    click_timebar = true;
                    m.EnableTime(true);
                };
                // Right presses on the time bar or the hidden icon toggle time bar visibility and
                // flag the event so the bar's right-button-up does not also open the memo.
                m.timebar.PreviewMouseRightButtonDown += (oo, ee) => {
                    rightclick_handled = true;
                    m.VisibleTimeBar(!m.todo.timeBarVisible, m);
                };
                m.img_iconHidden.PreviewMouseRightButtonDown += (oo, ee) => {
                    rightclick_handled = true;
                    m.VisibleTimeBar(!m.todo.timeBarVisible, m);
                };

                m.EnableTodo();
                m.Invoke();
            };

            return m;
        }

        //ずれたtodoバーの整列
        private void UpAllMenuPos() {
            for (int i = 0; i < l_menu.Count; i++) {
                var m = l_menu[i];
                m.todo.row = i;
                SetPosOnRow(m.root, i);
            }
        }

        #region posget

        void old_source() {
        }

        void SetPos(UIElement o, double x, double y) {
            Canvas.SetLeft(o, x);
            Canvas.SetTop(o, y);
        }
        double GetPosX(UIElement t) {
            return Canvas.GetLeft(t);
        }
        double GetPosY(UIElement t) {
            return Canvas.GetTop(t);
        }
        /// <summary>
        /// Bars sit 2 pixels from the left and are 4 pixels narrower than the window, or 18
        /// narrower when the bars plus one extra slot are taller than the window minus the top bar.
        /// Example: 3 bars need (3 + 1) × 28 = 112 pixels.
        /// </summary>
        void SetSizeOfMenu(Thumb t) {
            SetPos(t, 2, GetPosY(t));
            int w = 0;
            if (Height < GetMenuAreaHeight()+topbar.Height) {
                w = 14;
            }
            t.Width = Width - 4 - w;
        }
        /// <summary>
        /// Z-index 1000 keeps the dragged bar drawn above the others until `SetMenuTopMostOff`
        /// restores the stored value.
        /// </summary>
        void SetMenuTopMost(UIElement o) {
            zindex_stock = GetZindex(o);
            SetZindex(o, 1000);
        }
        void SetMenuTopMostOff(UIElement o) {
            SetZindex(o, zindex_stock);
        }
        void SetZindex(UIElement o, int x) {
            Panel.SetZIndex(o, x);
        }
        int GetZindex(UIElement o) {
            return Panel.GetZIndex(o);
        }
        void SetPosOnRow(UIElement menu, int row) {
            SetPos(menu, GetPosX(menu), GetRowPos(row));
        }
        /// <summary>
        /// Truncating division maps a top Y to a slot. Example: Y = 57 gives (57 − 1) / 28 = 2.
        /// </summary>
        int GetRow(UIElement o) {
            int row = (int)((GetPosY(o) - GetHeaderHeight()) / GetMenuAllHeight());
            return row;
        }
        /// <summary>
        /// Adding half a slot (14) switches rows once the bar's top passes the middle of a slot.
        /// Example: Y = 43 gives (43 + 14 − 1) / 28 = 2, while `GetRow` would still give 1.
        /// </summary>
        int GetRowByCenter(UIElement o) {
            int row = (int)((GetPosY(o) + GetMenuAllHeight() / 2 - GetHeaderHeight()) / GetMenuAllHeight());
            return row;
        }
        int GetRowPos(UIElement o) {
            return GetRowPos(GetRow(o));
        }
        /// <summary>
        /// Example: row 3 starts at 3 × 28 + 1 = 85.
        /// </summary>
        int GetRowPos(int row) {
            return (int)(row * GetMenuAllHeight() + GetHeaderHeight());
        }
        int GetMenuAllHeight() {
            return menuHeight + menuMargin * 2;
        }
        /// <summary>
        /// Counts one slot more than there are bars to leave room for the add button.
        /// </summary>
        int GetMenuAreaHeight() {
            return (l_menu.Count + 1) * GetMenuAllHeight();
        }
        int GetHeaderHeight() {
            return menuMargin;
        }
        #endregion posget

        #region GridMove
        /// <summary>
        /// Starts a 5 ms timer that snaps the current position to the move grid on each tick.
        /// </summary>
        void GridMoveStart() {
            gridmove_on = true;
            gridmovetimer = new DispatcherTimer();
            gridmovetimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            gridmovetimer.Tick += GridMove;
            gridmovetimer.Start();
        }
        /// <summary>
        /// Does nothing unless a grid move is running; otherwise it stops the timer and snaps once
        /// more.
        /// </summary>
        void GridMoveEnd() {
            if (!gridmove_on) {
                return;
            }
            gridmove_on = false;
            if (gridmovetimer != null) {
                gridmovetimer.Stop();
            }
            GridMove(null, EventArgs.Empty);
        }
        private void GridMove(Object sender, EventArgs e) {
            GridMove(Left, Top);
        }
        /// <summary>
        /// Integer division rounds each given axis down to a multiple of `grid_move`; a null axis
        /// is left alone. Example: grid 10 and left 237.6 give 237 / 10 × 10 = 230.
        /// </summary>
        private void GridMove(double? left, double? top) {
            if (left != null) {
                this.Left = (int)left.Value / saveTool.sys.grid_move * saveTool.sys.grid_move;
            }
            if (top != null) {
                this.Top = (int)top.Value / saveTool.sys.grid_move * saveTool.sys.grid_move;
            }
        }
        #endregion GridMove


        #region WindowMove
        void Move_init() {
        }
        /// <summary>
        /// Replaces any running move timer, then records the mouse in screen coordinates together
        /// with the window origin. Screen coordinates stay fixed while the window moves under the
        /// mouse. Capturing to the top bar keeps mouse-up arriving even if the pointer leaves it.
        /// </summary>
        void Move_mouseDown() {
            if (move_timer != null) {
                MyWork.DelTimer(ref move_timer);
            }
            move_timer = new DispatcherTimer();
            move_timer.Interval = new TimeSpan(0, 0, 0, 0, 16);
            move_timer.Tick += (o, e) => {
                Move_loop();
            };
            move_timer.Start();

            move_start_mousepos = PointToScreen(Mouse.GetPosition(this));
            move_start_wpos.X = Left;
            move_start_wpos.Y = Top;
            Mouse.Capture(topbar);
        }
        void Move_mouseUp() {
            if (move_timer != null) {
                MyWork.DelTimer(ref move_timer);
            }
            Mouse.Capture(null);
        }
        /// <summary>
        /// Moves the window by the total offset from the starting point, not by the change since
        /// the last tick, so rounding never builds up; with grid snapping on the target is snapped
        /// instead.
        /// </summary>
        void Move_loop() {
            var m_pos = PointToScreen(Mouse.GetPosition(this));
            var mm_pos = new Point();
            mm_pos.X = m_pos.X - move_start_mousepos.X;
            mm_pos.Y = m_pos.Y - move_start_mousepos.Y;
            if (!saveTool.sys.grid_move_on) {
                Left = move_start_wpos.X + mm_pos.X;
                Top = move_start_wpos.Y + mm_pos.Y;
                return;
            }

            GridMove(move_start_wpos.X + mm_pos.X,
                move_start_wpos.Y + mm_pos.Y);
        }
        #endregion WindowMove

        #region ResizeWindow
        /// <summary>
        /// The rectangle's name selects the axes: horizontal resizes width, vertical resizes
        /// height, and the name `rect_resize_all` resizes both. A 16 ms timer then calls
        /// `ResizeLoop` with the stored event args.
        /// </summary>
        private void Rectangle_MouseLeftButtonDown(object sender,
            System.Windows.Input.MouseButtonEventArgs e) {
            //初期化
            resize_startmousepos = e.GetPosition(this);
            ((UIElement)sender).CaptureMouse();
            resize_startW = Width;
            resize_startH = Height;
            Rectangle rect = (Rectangle)sender;
            if (rect.Name.Equals("rect_resize_horizontal") || rect.Name.Equals("rect_resize_all")) {
                resize_w = true;
            } else {
                resize_w = false;
            }
            if (rect.Name.Equals("rect_resize_vertical") || rect.Name.Equals("rect_resize_all")) {
                resize_h = true;
            } else {
                resize_h = false;
            }

            //リサイズ
            resize_timer = new DispatcherTimer();
            resize_timer.Interval = new TimeSpan(0, 0, 0, 0, 16);
            resize_timer.Tick += (o, ee) => {
                ResizeLoop(e);
            };
            resize_timer.Start();
        }

        /// <summary>
        /// Mouse-up can arrive without a running resize, so a null timer just returns after
        /// releasing capture.
        /// </summary>
        private void Rectangle_MouseLeftButtonUp(object sender,
            System.Windows.Input.MouseButtonEventArgs e) {
            ((UIElement)sender).ReleaseMouseCapture();
            if (resize_timer == null) {
                return;
            }
            resize_timer.Stop();
            resize_timer.IsEnabled = false;
            resize_timer = null;
        }
        
        /// <summary>
        /// A selected axis becomes its start size plus the mouse offset; an unselected axis keeps
        /// its start size. Example: start width 300 and a 45-pixel drag right give 345. With grid
        /// sizing the window is snapped first and its snapped size is then laid out.
        /// </summary>
        void ResizeLoop(System.Windows.Input.MouseButtonEventArgs e) {
            //resize
            var m_resize_pos = e.GetPosition(this);
            int w = (int)resize_startW;
            if (resize_w) {
                w = (int)(resize_startW + (m_resize_pos.X - resize_startmousepos.X));
            }
            int h = (int)resize_startH;
            if (resize_h) {
                h = (int)(resize_startH + (m_resize_pos.Y - resize_startmousepos.Y));
            }
            if (saveTool.sys.grid_size_on) {
                GridResize(Top, Left, w, h);
                Resize(Width, Height);
            } else {
                Resize(w, h);
            }
        }

        void Resize() {
            Resize(Width, Height, false);
        }
        void Resize(double w, double h) {
            Resize((int)w, (int)h, false);
        }
        void Resize(double w, double h, bool noSizeLimit) {
            Resize((int)w, (int)h, noSizeLimit);
        }
        void Resize(int w, int h) {
            Resize(w, h, false);
        }
        /// <summary>
        /// Central layout step. It clamps width to `MainWindow.window_min_size` and height to half
        /// of it, keeps the height while collapsed, then sizes the canvas, re-widths each bar,
        /// moves the add button and stores geometry in `save`. Passing `noSizeLimit` skips both
        /// clamps and the collapsed check, which the collapse and stretch actions need.
        /// </summary>
        void Resize(int w, int h, bool noSizeLimit) {
            bool small = (save.small && !noSizeLimit);

            if(!noSizeLimit && w < MainWindow.window_min_size) {
                w = MainWindow.window_min_size;
            }
            if(!small && !noSizeLimit && h < MainWindow.window_min_size / 2) {
                h = MainWindow.window_min_size / 2;
            }
            this.Width = w;
            if (!small) {
                this.Height = h;
            }
            canvas.Width = w;
            if (!small) {
                ChangeCanvasHeight(h);
            }

            foreach (var m in l_menu) {
                var t = m.root;
                SetSizeOfMenu(t);
            }
            SetAddButton();

            if (!save.small) {
                save.SetWindowData(this, saveTool.sys.grid_padding);
            } else {
                save.SetWindowDataWhenSmall(this, saveTool.sys.grid_padding);
            }
        }

        /// <summary>
        /// When the window is shorter than the content, the canvas takes the content height and
        /// extends past the window; otherwise it fills the space below the top bar. Example: h =
        /// 400 with a 24-high top bar gives 376.
        /// </summary>
        private void ChangeCanvasHeight(int h) {
            //内容物に合わせるとき
            if (h < GetMenuAreaHeight() + topbar.Height) {
                canvas.Height = (int)GetMenuAreaHeight();
            } else {//指定された大きさが内容物より大きいとき
                canvas.Height = h - topbar.Height;
            }
            rect_back.Width = canvas.Width;
            rect_back.Height = canvas.Height;
        }

        /// <summary>
        /// Each dimension is rounded down to a multiple of `grid_size`, then `grid_padding` is
        /// subtracted and the minimum enforced. Example: grid 20, padding 4 and width 337 give 320
        /// − 4 = 316. Height is left alone while collapsed.
        /// </summary>
        public void GridResize(double? top, double? left, double? width, double? height) {
            GridMove(left, top);
            if (width != null) {
                gridresize_w = (int)width.Value / saveTool.sys.grid_size * saveTool.sys.grid_size
                    - saveTool.sys.grid_padding;
                if (gridresize_w < MainWindow.window_min_size) {
                    gridresize_w = MainWindow.window_min_size;
                }
                this.Width = gridresize_w;
            }
            if (height != null && !save.small) {
                gridresize_h = (int)height.Value / saveTool.sys.grid_size * saveTool.sys.grid_size
                    - saveTool.sys.grid_padding;
                if (gridresize_h < MainWindow.window_min_size / 2) {
                    gridresize_h = MainWindow.window_min_size / 2;
                }
                this.Height = gridresize_h;
            }
        }

        #endregion ResizeWindow

        #region Todo
        private TodoMenu AddTodo() {
            return AddTodo(-1);
        }
        /// <summary>
        /// A negative index appends after the last bar. The new task's editor opens with `notsave`
        /// set because this method saves right after.
        /// </summary>
        private TodoMenu AddTodo(int index) {
            newnote = false;
            TodoData todo = new TodoData();
            int idx = index;
            if (index < 0) {
                idx = l_menu.Count;
            }
            var m = MakeBar(idx, todo);
            ChangeCanvasHeight((int)Height);
            if (idx >= 0) {
                UpAllMenuPos();
            }
            Resize();
            ShowToDoInputWindow(m, true);

            save.AddTodo(todo);
            Save();
            return m;
        }

        private void PushAddTodoButton() {
            AddTodo();
            SetAddButton();
        }
        
        /// <summary>
        /// The add button always sits in the slot after the last bar.
        /// </summary>
        private void SetAddButton() {
            SetPosOnRow(menu_add, l_menu.Count);
            SetSizeOfMenu(menu_add);
        }
        /// <summary>
        /// A left release on the add button adds a task; hovering its background swaps in a lighter
        /// brush and leaving restores the original.
        /// </summary>
        private void InitAddButton(){
            var bg = MyWork.GetChildByName<Rectangle>(menu_add, "menu_back");
            menu_add.PreviewMouseLeftButtonUp += (o, e) => {
                PushAddTodoButton();
            };
            var default_bh = ((SolidColorBrush)bg.Fill);
            var light_bh = new SolidColorBrush(MyWork.HexToColor("#4C7799AA"));
            bg.MouseEnter += (o, e) => {
                bg.Fill = light_bh;
            };
            bg.MouseLeave += (o, e) => {
                bg.Fill = default_bh;
            };
        }
        /// <summary>
        /// `index` must be a valid row. The bar is released, removed from the save data, from the
        /// canvas and from the list, and only then are the remaining rows renumbered and the layout
        /// and file updated.
        /// </summary>
        private void RemoveTodo(int index) {
            l_menu[index].Delete();
            save.RemoveTodo(l_menu[index].todo);
            canvas.Children.Remove(l_menu[index].root);
            l_menu.RemoveAt(index);
            UpAllMenuPos();
            Resize();
            Save();
        }
        #endregion Todo

        #region IncBTN
        private void button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                App.AddButton(MainWindow.NoteType.IMAGE, this, saveTool, config);
            } else {
                App.AddButton(MainWindow.NoteType.NOTE, this, saveTool, config);
            }
        }

        private void button_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            App.AddButton(MainWindow.NoteType.TODO, this, saveTool, config);
        }

        private void AddImageNote() {
            App.AddButton(MainWindow.NoteType.IMAGE, this, saveTool, config);
        }
        #endregion IncBTN

        #region button_sort
        /// <summary>
        /// The sort window reports its choice through a callback; no selection leaves the order
        /// unchanged.
        /// </summary>
        private void button_sort_Click(object sender, RoutedEventArgs e) {
            TodoSortSubWindow.Show(this, () => {
                var selected = TodoSortSubWindow.Selected();
                if (selected == null) {
                    return;
                }
                var t = selected.Value;
                Sort(t);
            });
        }

        /// <summary>
        /// Builds a new order in `l_sort`, then replaces `l_menu` and renumbers the rows. The
        /// result reaches the file on the next `Save`.
        /// </summary>
        private void Sort(TodoSortSubWindow.SortType t) {
            var l_sort = new List<TodoMenu>();
            if (t == TodoSortSubWindow.SortType.STATE) {
                var l_doing = new List<TodoMenu>();
                var l_wait = new List<TodoMenu>();
                var l_cmp = new List<TodoMenu>();
                var l_end = new List<TodoMenu>();

                // State buckets, checked in this order: completed, ended but not completed,
                // waiting, everything else. Within a bucket the current order is kept.
                for (int i = 0; i < l_menu.Count; i++) {
                    var m = l_menu[i];
                    if (m.todo.completed) {
                        l_cmp.Add(m);
                    } else if (m.status == TodoMenu.MenuStatus.END && !m.todo.completed) {
                        l_end.Add(m);
                    } else if (m.status == TodoMenu.MenuStatus.WAIT) {
                        l_wait.Add(m);
                    } else {//doing
                        l_doing.Add(m);
                    }
                }

                // When the flag is true: doing, waiting, completed, ended; otherwise the four
                // groups come in reverse.
                if (sort_order[(int)t]) {
                    l_sort.AddRange(l_doing);
                    l_sort.AddRange(l_wait);
                    l_sort.AddRange(l_cmp);
                    l_sort.AddRange(l_end);
                } else {
                    l_sort.AddRange(l_cmp);
                    l_sort.AddRange(l_end);
                    l_sort.AddRange(l_wait);
                    l_sort.AddRange(l_doing);
                }

            } else {
                // Insertion sort: each bar is inserted before the first entry that the rule
                // selects, or appended when none does.
                for (int i = 0; i < l_menu.Count; i++) {
                    var m = l_menu[i];
                    if (l_sort.Count == 0) {
                        l_sort.Add(m);
                        continue;
                    }
                    var add = false;
                    for (int j = 0; j < l_sort.Count; j++) {
                        if (t == TodoSortSubWindow.SortType.START || t == TodoSortSubWindow.SortType.END) {
                            DateTime todo1, todo2;
                            if (t == TodoSortSubWindow.SortType.START) {
                                // A missing date on either side skips that comparison, so a bar
                                // whose date is missing never matches and is appended.
                                if (m.todo.time_start == null || l_sort[j].todo.time_start == null) {
                                    continue;
                                }
                                todo1 = (DateTime)m.todo.time_start;
                                todo2 = (DateTime)l_sort[j].todo.time_start;
                            } else {
                                if (m.todo.time_end == null || l_sort[j].todo.time_end == null) {
                                    continue;
                                }
                                todo1 = (DateTime)m.todo.time_end;
                                todo2 = (DateTime)l_sort[j].todo.time_end;
                            }
                            // With the flag true a bar goes before the first entry it is later
                            // than, giving newest first; with it false it goes before the first
                            // entry it is not later than. Example, false with [5, 9] and 7: 7 > 5
                            // continues, 7 ≤ 9 inserts, giving [5, 7, 9].
                            if (todo1.CompareTo(todo2) > 0) {
                                if (sort_order[(int)t]) {
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                } else {
                                    continue;
                                }
                            } else {
                                if (sort_order[(int)t]) {
                                    continue;
                                } else {
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                }
                            }

                        } else if(t == TodoSortSubWindow.SortType.PRIORITY || t == TodoSortSubWindow.SortType.WORKTIME) {
                            // Same insertion rule as the dates, using `order` or total work
                            // minutes.
                            int todo1, todo2;
                            if (t == TodoSortSubWindow.SortType.PRIORITY) {
                                todo1 = m.todo.order;
                                todo2 = l_sort[j].todo.order;
                            } else {
                                todo1 = m.todo.worktime.GetTotalMinutes();
                                todo2 = l_sort[j].todo.worktime.GetTotalMinutes();
                            }
                            if (todo1 > todo2) {
                                if (sort_order[(int)t]) {
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                } else {
                                    continue;
                                }
                            } else {
                                if (sort_order[(int)t]) {
                                    continue;
                                } else {
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                }
                            }
                        } else if (t == TodoSortSubWindow.SortType.TYPE) {
                            // With the flag true repeating tasks come first; with it false
                            // non-repeating tasks come first and repeating ones go before the
                            // first repeating entry.
                            if (sort_order[(int)t]) {
                                if (m.todo.repeat) {
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                } else {
                                    if (l_sort[j].todo.repeat) {
                                        continue;
                                    }
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                }
                            } else {
                                if (!m.todo.repeat) {
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                }
                                if (l_sort[j].todo.repeat) {
                                    add = true;
                                    l_sort.Insert(j, m);
                                    break;
                                }
                            }

                        }
                    }
                    if (!add) {
                        l_sort.Add(m);
                    }
                }

            }

            l_menu.Clear();
            l_menu.AddRange(l_sort);
            for (int i = 0; i < l_menu.Count; i++) {
                l_menu[i].todo.row = i;
                SetPosOnRow(l_menu[i].root, i);
            }
            // Flip the direction so the same choice next time sorts the other way.
            sort_order[(int)t] = !sort_order[(int)t];
        }
        #endregion button_sort

        #region button_close
        /// <summary>
        /// A new note is deleted without asking; otherwise a Yes/No box confirms. On Yes every bar
        /// is released, both stored records are deleted and the window closes.
        /// </summary>
        private void button_Copy1_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.DialogResult res;
            if (newnote) {
                res = System.Windows.Forms.DialogResult.Yes;
            } else {
                res = System.Windows.Forms.MessageBox.Show(
                    "このToDo付箋を削除しますか？",
                    "",
                    System.Windows.Forms.MessageBoxButtons.YesNo
                    );
            }
            if (res == System.Windows.Forms.DialogResult.Yes) {
                foreach (var m in l_menu) {
                    m.Delete();
                }
                AllSaveDelete();
                Close();
            }
        }
        bool allsavedeleted = false;
        /// <summary>
        /// Setting `allsavedeleted` makes later `Save` calls, including the one run on closing,
        /// return without writing the note again.
        /// </summary>
        private void AllSaveDelete() {
            FormSaveDelete();
            TextSaveDelete();
            allsavedeleted = true;
        }
        private void TextSaveDelete() {
            // Both deletions are keyed by the note's creation date parsed back from `makedate`.
            saveTool.DeleteNote(MyWork.StringToDate(save.makedate));
        }
        private void FormSaveDelete() {
            saveTool.DeleteNoteSys(MyWork.StringToDate(save.makedate));
        }
        #endregion button_close

        #region button_small
        /// <summary>
        /// Collapses to the top bar when the window is taller than it, otherwise restores the full
        /// size.
        /// </summary>
        private void button_Copy2_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            SetSmallSize(topbar.Height < this.Height);
        }
        /// <summary>
        /// Stretches the window to show every bar, the add slot, the header and the top bar,
        /// bypassing the size limits; ignored while collapsed.
        /// </summary>
        private void button_Copy2_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            if (save.small) {
                return;
            }
            //一番下まで伸ばす
            Resize(Width, GetMenuAreaHeight() + GetHeaderHeight() + topbar.Height, true);
            Save();
        }
        #endregion button_small

        /// <summary>
        /// Collapsing passes `noSizeLimit` so the height can drop below the minimum to the top bar;
        /// expanding restores the height kept in the save data.
        /// </summary>
        void SetSmallSize(bool small) {
            if (small) {
                save.small = true;
                Resize(Width, topbar.Height, true);
            } else {
                save.small = false;
                Resize(Width, save.GetWindowHeight(saveTool.sys.grid_padding));
            }
        }

        #region textbox_title

        /// <summary>
        /// A line break at the end of the title ends editing. A line break elsewhere is removed by
        /// splitting and rejoining the trimmed pieces, and the caret moves back two positions.
        /// Blank text is ignored.
        /// </summary>
        private void InitEditTitle() {
            textBox_title.TextChanged += (o, e) => {
                TextBox t = (TextBox)o;
                if (t.Text.Trim().Length < 1) {
                    return;
                }
                int nl = MyWork.NewLine();
                if (t.Text[t.Text.Length - 1] == nl) {
                    t.Text = t.Text.Trim();
                    EditTitle(false);
                } else if (t.Text.IndexOf((char)nl) >= 0) {
                    int caretidx = t.CaretIndex;
                    var strary = t.Text.Split((char)nl);
                    t.Text = "";
                    foreach (var str in strary) {
                        t.Text += str.Trim();
                    }
                    t.CaretIndex = caretidx - 2;
                }
            };
            // Editing ends when the box loses focus or the window deactivates.
            textBox_title.LostFocus += (o, e) => {
                if (textBox_title.IsFocused) {
                    return;
                }
                EditTitle(false);
            };
            Deactivated += (o, e) => {
                EditTitle(false);
            };
        }

        /// <summary>
        /// The title box takes clicks and input only while editing; ending an edit clears the
        /// selection.
        /// </summary>
        private void EditTitle(bool editstart) {
            textBox_title.IsHitTestVisible = editstart;
            textBox_title.IsReadOnly = !editstart;

            if (editstart) {
                textBox_title.Focus();
                return;
            }
            textBox_title.SelectionLength = 0;
        }

        #endregion textbox_title

        #region ShowToDoInputWindow
        /// <summary>
        /// Opens the task editor modally; on cancel nothing changes, and on OK the bar is refreshed
        /// from the task and saved unless the caller saves itself.
        /// </summary>
        void ShowToDoInputWindow(TodoMenu t, bool notsave) {
            TodoInputWindow subWindow = new TodoInputWindow(t.todo, save);
            subWindow.Left = this.Left + 20;
            subWindow.Top = this.Top + 20;
            subWindow.ShowDialog();
            if (!subWindow.IsOK()) {
                return;
            }
            t.EnableTodo();
            t.Invoke();
            if (!notsave) {
                Save();
            }
        }
        #endregion ShowToDoInputWindow

        #region Save
        public void Save() {
            if (allsavedeleted) {
                return;
            }
            foreach(var m in l_menu) {
                m.MenuToTodo();
            }
            save.todo_title = textBox_title.Text;
            if (!save.small) {
                save.SetWindowData(this, saveTool.sys.grid_padding);
            } else {
                save.SetWindowDataWhenSmall(this, saveTool.sys.grid_padding);
            }

            List<TodoData> l_todo = new List<TodoData>();
            foreach (var m in l_menu) {
                l_todo.Add(m.todo);
            }
            save.todo = l_todo.ToArray();
            saveTool.SaveNoteSys(MyWork.StringToDate(save.makedate), save);
        }
        public void Load() {
        }
        #endregion Save

        /// <summary>
        /// Persists whenever the window loses activation.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e) {
            Save();
        }

    }
}
