/*
 * A sticky-note desktop app is built on this one window class, which has two roles. With mainform
 * true it is a hidden creator: it hides itself whenever it is activated, and it builds each note
 * through Add. With mainform false it is one note, holding a rich-text body, a title box, a theme,
 * an optional alarm, and timer-driven moving and resizing. Every note is registered in the static
 * list_f, and the app closes when the last one closes. A note's sys data and text are saved
 * through savetool, keyed by makedate, on deactivation, on close, and at the end of a move or
 * resize. Static fields track the one note whose title and body are being edited at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using static BlueStickyNote.MyTimerSys;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;
using BlueStickyNote;


namespace BlueStickyNote
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        ////////////////////////////////////
        ////
        ////変数初期化

        static public System.Collections.Generic.List<System.Windows.Window> list_f = new System.Collections.Generic.List<System.Windows.Window>();

        //メインフォーム関係
        public SaveTool savetool;
        public ThemeData theme;
        public bool small;
        public SaveDataOfNote save_sys = new SaveDataOfNote();
        public AnimatedGif gif;
        /// <summary>
        /// The minimum width is 150. The minimum height is half of it (75 with integer division),
        /// and both the resize guards and GridResize use that half.
        /// </summary>
        public static int window_min_size=150;  //最低ウィンドウサイズ

        //その他
        Config config;
        /// <summary>
        /// Set only by KeyDown while the rich text box has focus, and cleared when either Ctrl key
        /// is released. A T released while this flag is set applies strikethrough.
        /// </summary>
        bool text_key_ctr;  //ctrlキーが押されているかどうか

        //終了処理用
        bool end;    //終了したかフラグ
        /// <summary>
        /// True only for the hidden creator window. It makes Window_Activated hide the window and
        /// makes form1_Close skip FormEnd.
        /// </summary>
        bool mainform; //メインかサブウィンドウか
        

        //Load のあとに^特定の処理を行うためのフラグ
        bool loadok;
        /// <summary>
        /// The key for every save, load and delete call through savetool. DateTime.MinValue means
        /// no key yet. Add gives new notes DateTime.Now and gives loaded notes their stored date.
        /// </summary>
        public DateTime makedate = DateTime.MinValue;//新規日付初期化

        //編集していないかどうか
        bool noedit = true;

        //グリッドスナップ関係
        bool gridmove_on = false;                  //サブクリックで移動中なのかどうか
        /// <summary>
        /// Created fresh by GridMoveStart with a 5 ms interval. Each tick snaps the current
        /// Left/Top to the grid.
        /// </summary>
        DispatcherTimer gridmovetimer;              //ウィンドウを動かすタイマー

        //非グリッドスナップ関係
        double mouseX;                               //マウスが押された座標を記憶（X座標）
        double mouseY;                               //マウスが押された座標を記憶（Y座標）

        //メインウィンドウ移動関係
        Point move_windowpos;
        /// <summary>
        /// Paired with move_windowpos, this holds the cursor position at the press, in
        /// device-independent units. Each move tick places the window at its start position plus
        /// the cursor's offset since the press. Using the start values means rounding does not
        /// build up across ticks.
        /// </summary>
        Point move_mousepos;
        bool movenow;
        /// <summary>
        /// A new timer is created for each press, with a 16 ms interval, and EndMoveWindow stops
        /// it.
        /// </summary>
        DispatcherTimer movetimer;              //ウィンドウを動かすタイマー

        //自動セーブタイマー
        DispatcherTimer timer;                       //自動保存用のタイマー

        //その他物
        public bool newnote=false;                   //新規付箋かどうか

        //削除したかどうか
        bool allsavedeleted = false;

        //最小化に押したか
        WindowState preWindowState;

        //サイズ変更ツール関係
        bool resizenow = false;
        Point p_size_mousepos;   //サイズ変更時のマウス座標の記憶
        Point p_size;            //サイズ変更時のサイズの記憶
        Point p_size_pos;        //サイズ変更時の位置の記憶
        /// <summary>
        /// Created per resize press with a 16 ms interval. It reads the snapshots in
        /// p_size_mousepos, p_size and p_size_pos on every tick.
        /// </summary>
        DispatcherTimer timer_size;                       //サイズ変更用のタイマー
        /// <summary>
        /// Four flags choose which edges a resize drag moves. x moves the left edge, so Left and
        /// Width change in opposite directions. y moves the top edge the same way. width moves the
        /// right edge and height moves the bottom edge. Corner handles set two flags at once.
        /// </summary>
        class ResizeWindowPara : EventArgs
        {
            public ResizeWindowPara(bool x,bool y,bool w,bool h)
            {
                this.x = x;
                this.y = y;
                this.width = w;
                this.height = h;
            }

            public bool x;
            public bool y;
            public bool width;
            public bool height;
        }
        /// <summary>
        /// Replaced on every resize press and read by ResizeWindow on each tick.
        /// </summary>
        ResizeWindowPara size_para;

        /// <summary>
        /// These fields hold the last grid-snapped width and height computed by GridResize before
        /// they are assigned to the window.
        /// </summary>
        int gridresize_w;   //グリッド変更時の変数保存用
        int gridresize_h;   //グリッド変更時の変数保存用

        //付箋の種類
        public enum NoteType : int
        {
            NONE = 0,
            NOTE = 1,
            TODO = 2,
            IMAGE = 3,
        }

        //ToDoアラームタイマー
        //ここではTimerDataを保存し、
        //phpのようにリロードの度に再設定を行うようにする
        public MyTimerSys.TimerData alarm_timerdata;
        /// <summary>
        /// Incremented on every 250 ms effect tick. Zero means the sound has not started yet, odd
        /// and even values alternate the icon, and 240 ticks (60 seconds) end the alarm
        /// automatically.
        /// </summary>
        int alarmef_c; //音が鳴る演出の回数
        MyTimer alarm_timer; //音が鳴る演出のタイマー
        /// <summary>
        /// True from the first effect tick until EndAlarm. While it is set, a press on the move
        /// panel stops the alarm instead of starting a drag.
        /// </summary>
        bool alarm_now;//アラーム鳴動状態
        System.Windows.Media.MediaPlayer alarm_player; //再生するもの

        //アラーム切り替えのリソース
        static ImageBrush alarm_brush_def;
        /// <summary>
        /// These brushes are static, so every note shares them. LoadAlarmRes fills each one the
        /// first time it is missing.
        /// </summary>
        static ImageBrush alarm_brush_wait;
        static ImageBrush alarm_brush_ef;

        
        
        /// <summary>
        /// リッチテキストボックスの静的値
        /// </summary>
        static System.Windows.Controls.RichTextBox richtextbox_editnow = null;
        /// <summary>
        /// These statics hold the controls of the single note currently in edit mode, across all
        /// windows. EndEditTitleBox uses them to put that note back to read-only, then clears them.
        /// </summary>
        static System.Windows.Controls.TextBox textbox_editnow = null;
        static System.Windows.Controls.ScrollViewer scrolltext_editnow = null;
        /// <summary>
        /// The OK button most recently recorded by ButtonOKShow. EndEditTitleBox hides it.
        /// </summary>
        static Button button_ok_static = null;

        //タイトル編集のOKボタン
        bool buttonok_support;


        //ここまで変数

        ////////////////////////////////////
        ////
        ////ウィンドウの開始、終了

        //コンストラクタ
        //ファイルの種類とconfigをもらい初期化、メインフォームかどうかのフラグをもらう
        public MainWindow()
        {
            // This parameterless constructor only builds the XAML and the tooltip style. It sets
            // no config, savetool or role flag.
            this.InitializeComponent();
            MainWindow.SetStaticTooltipStyle(this.Resources);
        }
        /// <summary>
        /// Add always uses this constructor, with mainform false and the shared config and
        /// savetool.
        /// </summary>
        public MainWindow(bool mainform, Config c, SaveTool savetool)
        {
            // Sets the window language from the current thread culture, so culture-dependent
            // formatting and spell checking inside the controls follow the user's locale.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            
            //メインウィンドウが私かどうかのフラグを保存
            this.mainform = mainform;

            //メインフォームのフラグとconfigを保存
            this.config = c;
            this.savetool = savetool;

            //初期化処理
            Init();

            // Loaded fires only after Add has run LoadNote and Show. At that point save_sys holds
            // the stored alarm settings, so InitAfterLoad sees them.
            this.Loaded += (o, e) =>
            {
                InitAfterLoad();
            };
 
        }

        //起動時の初期化処理
        void Init()
        {
            // InitializeComponent must run before the handlers below, because they refer to the
            // XAML controls richTextBox and textBox_title.
            this.InitializeComponent();
            MainWindow.SetStaticTooltipStyle(this.Resources);

            //閉じたときのイベントを登録
            Closing += form1_Close;

            //リッチテキストボックスにタッチできなくさせる
            richTextBox.IsHitTestVisible = false;
            // The body and title start out ignoring the mouse, so a single click reaches the
            // window and its panels for dragging. Only a double-click turns editing on.
            textBox_title.IsHitTestVisible = false;


            //リッチテキストボックスだとイベントが効かないので、
            //WPFが親を辿っていってくれるらしいので、コンテナをつかう
            this.MouseLeftButtonDown += (sender, e) =>
            {
                //クリックされたとき、サイズ変更ツールが動いていないかどうか
                //ダブルクリックかどうか
                if (resizenow == false && e.ClickCount != 1)
                {
                    // A double-click puts this note into edit mode. It shows the OK button and
                    // enables the body, title and scroller, after first closing edit mode on any
                    // other note. buttonok_support is true for this whole sequence, so
                    // button_ok_Click ignores a click that arrives during it.
                    if (e.ClickCount == 2)
                    {
                        buttonok_support = true;
                        ButtonOKShow(true);
                        SetTitleBoxEditnow(this.richTextBox, this.textBox_title,this.scroll_text);
                        buttonok_support = false;
                    }
                }

                
                return;


            };

            

            //ショートカットキー登録

            this.KeyUp += (sender, e) =>
            {
                //KEYアップ
                if (e.Key == Key.T && text_key_ctr == true)
                {
                    // Ctrl+T acts on key up, so holding the keys applies strikethrough once rather
                    // than on every key repeat.
                    TextDeco_StrikeThrough();
                }
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    text_key_ctr = false;
                }

                return;

            };

            this.KeyDown += (sender, e) =>
            {
                //リッチテキストボックスにフォーカスが当たっていないときは無視
                if (richTextBox.IsFocused == false)
                {
                    return;
                }

                //キーダウン
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    // Ctrl is tracked only while the body has focus. A Ctrl pressed elsewhere
                    // therefore never arms the Ctrl+T shortcut.
                    text_key_ctr = true;
                }

                return;
            };
        }
        /// <summary>
        /// When the selection does not report one TextDecorationCollection (for example, mixed
        /// formatting), strikethrough is applied one insertion unit at a time. When it does report
        /// one, strikethrough is removed from the whole selection in a single call.
        /// </summary>
        private void TextDeco_StrikeThrough()
        {  
            //選択範囲が無ければ何もしない
            if (richTextBox.Selection == null)
                return;

            // Copies the selection bounds into a separate range, so later formatting does not
            // depend on the live selection object.
            TextRange selectionRange = new TextRange(richTextBox.Selection.Start, richTextBox.Selection.End);

            // 選択範囲内に取消線が非存在の場合
            if (!(selectionRange.GetPropertyValue(Inline.TextDecorationsProperty) is TextDecorationCollection))
            {
                var styleStart = richTextBox.Selection.Start;

                // The insertion positions from the selection's start up to its end are walked, so a
                // line break or a surrogate pair is one step.
                while (styleStart.CompareTo(selectionRange.End) < 0)
                {
                    // The range covers exactly one insertion step. Each character or line break is
                    // therefore formatted against its own current decorations, not against the
                    // whole selection's.
                    var tmpTextRange = new TextRange(styleStart, styleStart.GetNextInsertionPosition(LogicalDirection.Forward));
                    //取消線を設定する。
                    // It is taken off first and then added, so a character already struck stays struck.
                    this.SetDeco(tmpTextRange, TextDecorations.Strikethrough, true);
                    this.SetDeco(tmpTextRange, TextDecorations.Strikethrough, false);

                    // Advances the start to the end of the unit just processed. The loop stops
                    // once it reaches the selection's end.
                    styleStart = styleStart.GetNextInsertionPosition(LogicalDirection.Forward);
                }

                return;
            }

            // 選択範囲内に取消線が存在した場合は、取り消す。
            this.SetDeco(selectionRange, TextDecorations.Strikethrough, false);
        }
        //存在していないなら形式にあった物を追加する、あったらとる
        private void SetDeco(TextRange range, TextDecorationCollection deco, bool remove)
        {
            // Copies the range's current decorations into a new collection, which can be edited
            // before it is applied back. Only deco[0] is used, so from a collection with several
            // entries just the first is added or removed.
            TextDecorationCollection decorations = new TextDecorationCollection(range.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection);

            if (remove == true || decorations.Contains(deco[0]))
            {
                decorations.Remove(deco[0]);
            }
            else
            {
                decorations.Add(deco[0]);
            }

            // Writes the edited collection back, replacing the range's whole decoration set. Other
            // decorations such as underline survive because they were copied in.
            range.ApplyPropertyValue(Inline.TextDecorationsProperty, decorations);
        }


        /// <summary>
        /// Sets the selection to italic without checking its current style, so calling this again
        /// does not switch italic off.
        /// </summary>
        private void TextDeco_Italic()
        {
            if (richTextBox.Selection == null)
                return;

            richTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
        }
        private void SetItalic(TextRange range, FontStyle style, bool remove)
        {
            range.ApplyPropertyValue(TextElement.FontStyleProperty, style);
        }


        void InitAfterLoad()
        {
            //アラームがあればタイマーを起動する
            if(save_sys.alarm_on)
            {
                // Runs only when the loaded note has its alarm switched on. MakeAlarmTimer then
                // decides from the stored date and repeat settings whether anything is actually
                // scheduled.
                MakeAlarmTimer();
            }
        }
        
        //ウィンドウが消えるとき
        //自分が親フォームならウィンドウを隠すだけ
        //自分が親フォームじゃなかったら閉じて設定して保存
        void form1_Close(System.Object s, System.EventArgs e)
        {
            // The hidden creator window skips FormEnd. Closing it neither saves nor removes
            // anything from list_f.
            if (mainform != true)
            {
                //終了処理を行う
                FormEnd();
            }
        }

        //s終了処理を行う
        private void FormEnd()
        {
            //終了フラグを立てる
            end = true;

            //保存（未削除なら）
            if (allsavedeleted == false)
                AllSave();

            //リストから自分を削除
            MainWindow.list_f.Remove(this);

            //タイマーの辞去
            if (timer != null)
                timer.Stop();
            // The pending alarm is unregistered from the app-wide timer system, so it cannot fire
            // for a closed note.
            App.timerSys.DelTimer(alarm_timerdata);
            // A ringing alarm stops with its note.
            MyWork.DelTimer(ref alarm_timer);
            if (alarm_player != null)
                alarm_player.Stop();

            //ウィンドウが１つもなければプログラム終了
            if (MainWindow.list_f.Count == 0)
            {
                // Reached only when the last note has left list_f.
                App.Close();
            }
        }

        //アクティブ化されたとき
        private void Window_Activated(object sender, EventArgs e)
        {
            //見えるはずのないメインウィンドウをアクティブにしたとき、アクティブになるのを防ぐ（グリッドスナップ機能での操作のため）
            if (mainform == true)
            {
                //可視状態を下げるだけ
                Hide();
                // The creator window is never meant to be seen, so it is hidden again each time it
                // is activated.
                return;
            }
            else
            {
                //アクティブになったら（一度だけ）
                if (loadok == false)
                {
                    // Runs on the first activation only, after Add has loaded save_sys. That makes
                    // save_sys.theme the note's stored theme file when the theme is loaded.
                    loadok = true;
                    //保存されていたテーマカラーと、その他の設定をセーブデータから読み出す
                    EnableSaveDataWhenActivated();

                    //リッチテキストボックス縦スクロールを隠しておく
                    this.richTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                    // Besides hiding the OK button, this records it in button_ok_static.
                    // EndEditTitleBox can later hide it even when it is called from another note.
                    ButtonOKShow(false);
                }
                
                return;
            }
        }

        //非アクティブになったとき
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Leaving the window closes edit mode on whichever note holds it, because that state
            // is static, and then saves this note.
            EndEditTitleBox();

            //セーブ
            AllSave();
        }


        ////////////////////////////////////
        ////
        ////イベントハンドラ

        //ボタンを離したとき
        private void button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //CTRLキーが押されているときは新規イメージ追加
            if(Keyboard.IsKeyDown(Key.LeftCtrl)==true || Keyboard.IsKeyDown(Key.RightCtrl)==true)
            {
                // Ctrl held while the left button is released gives an image note instead of a
                // text note.
                App.AddButton(NoteType.IMAGE,this, this.savetool,this.config);
                return;
            }

            //通常
            App.AddButton(NoteType.NOTE,this, this.savetool,this.config);
        }

        //ボタンを右クリックしたとき
        private void button_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            App.AddButton(NoteType.TODO, this, this.savetool, this.config);
        }

        //ボタンをクリックしたとき
        private void button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //中クリックのとき
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                // Only a middle press creates a note here. Left and right clicks are handled on
                // button release.
                e.Handled = true;
                App.AddButton(NoteType.IMAGE,this,this.savetool,this.config);
            }
        }



        ////////////////////////////////////
        ////
        ////メモ追加

        //ウィンドウを追加する
        //メインウィンドウが呼ぶ
        public static void MakeNewWindow(Window w)
        {
            // Routes creation through App.mainform, so new notes come from the shared creator
            // window whatever window asks.
            App.mainform.Add(w);
        }
        //新しいのを追加
        public void Add()
        {
            // Each overload feeds Add(DateTime, Window). A DateTime.MinValue date means a
            // brand-new note, and a null window means the offset is taken from this window.
            Add((Window)null);
        }
        public void Add(Window w)
        {
            Add(DateTime.MinValue, w);
        }
        public void Add(DateTime d)
        {
            Add(d, null);
        }
        public void Add(DateTime d, Window w)
        {
            //インスタンス化
            MainWindow newNote = new MainWindow(false, config, savetool);

            // This local mirrors the new note's state. Only newNote.newnote, set below, is kept on
            // the note.
            bool newnote = false;

            //日付最小値なら新規、それ以外はロード
            if (d == DateTime.MinValue)
            {
                // New-note path: the note is marked new, so deleting it without any edit needs no
                // confirmation. It is also given the current time as its save key.
                newnote = true;

                newNote.newnote=newnote;

                newNote.makedate=DateTime.Now;

                //スタッガード処理
                if (w != null)
                {
                    // Staggers the new note 20 units right and down from the clicked window. For
                    // example, a window at (100, 200) produces a note at (120, 220).
                    newNote.Left = w.Left + 20;
                    newNote.Top = w.Top + 20;
                }
                else
                {
                    // With no source window, the offset is taken from this window's position
                    // instead.
                    newNote.Left = Left + 20;
                    newNote.Top = Top + 20;
                }

                // A note started from another note inherits that note's theme file, falling back
                // to "0.btheme" when it has none. Any other source leaves the SaveDataOfNote
                // default untouched.
                if (w is MainWindow)
                {
                    //もし押されたボタンがメインウィンドウなら、そのテーマを使用する
                    if (((MainWindow)w).theme != null)
                        newNote.save_sys.theme = ((MainWindow)w).theme.filename;
                    else
                        newNote.save_sys.theme = "0.btheme";
                }
                // Records the new window's starting height into its save data.
                newNote.save_sys.height = newNote.Height;
            }
            else
            {
                //ロード時は日付着けて読み込み
                newNote.makedate = d;
            }

            // New and reloaded notes both pass through LoadNote with their makedate before being
            // listed and shown. The Loaded and Activated handlers therefore run against filled-in
            // data.
            savetool.LoadNote(newNote.makedate, newNote);

            //ウィンドウリストに追加
            MainWindow.list_f.Add(newNote);

            //表示
            newNote.Show();
        }


        ////////////////////////////////////
        ////
        ////グリッドスナップののウィンドウ移動処理

        //スナップスタート
        void GridMoveStart()
        {
            //移動フラグtrue
            this.gridmove_on = true;

            //移動のタイマー初期化
            gridmovetimer = new DispatcherTimer();
            // A 5 ms tick keeps the window snapped while it moves.
            gridmovetimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            gridmovetimer.Tick += new EventHandler(GridMove);
            gridmovetimer.Start();
        }

        //スナップ終わり
        void GridMoveEnd()
        {
            //ボタンから離したとき
            //動いている最中なら止める
            if (gridmove_on == false)
                return;
            // Clearing the flag first makes a second call return early, so the save and final snap
            // happen once per drag.
            gridmove_on = false;

            // The position is saved only when a snap timer was actually started.
            if (gridmovetimer != null)
            {
                gridmovetimer.Stop();
                //セーブ
                FormSave();
            }

            //居な位置に強制移動
            GridMove(null, EventArgs.Empty);
        }


        //スナップ移動
        void GridMove(object sender, EventArgs e)
        {   
            
            // Re-snaps the window's current position. It is used as the timer tick and for the
            // final snap when the move ends.
            this.GridMove(this.Left, this.Top);
        }

        /// <summary>
        /// Integer division floors each coordinate to a multiple of grid_move. With a grid of 20,
        /// 137.6 becomes (int)137 / 20 * 20 = 120. Negative values truncate toward zero, so -15
        /// becomes 0. A null argument leaves that axis as it is. A grid_move of zero would throw
        /// DivideByZeroException.
        /// </summary>
        private void GridMove(double? left,double? top)
        {
            //既存のプロパティからグリッド状に丸めてプロパティに設定する
            if (left != null)
                this.Left = (int)left / savetool.sys.grid_move * savetool.sys.grid_move;

            // The same flooring for the vertical axis. Each axis is snapped on its own, so one can
            // be null.
            if (top != null)
                this.Top = (int)top / savetool.sys.grid_move * savetool.sys.grid_move;
        }


        //ウィンドウ移動の開始
        private void panel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            //アラーム鳴動中か
            if (ClickAlarmNow())
                return;

            //サイズ変更操作中はウィンドウ移動はできない
            if (IsResizeNow() == false && movenow == false)
            {
                // Only a left press starts a drag. It is ignored while a resize or another move is
                // running.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // movenow also blocks the settings dialog from opening in the middle of a
                    // drag.
                    movenow = true;
                    move_windowpos.X = this.Left;
                    move_windowpos.Y = this.Top;
                    // Snapshots the cursor and window position. Every tick measures from these, so
                    // the window follows the cursor exactly.
                    move_mousepos = GetMousePos();
                    movetimer = new DispatcherTimer();
                    // 16 ms is about one tick per 60 Hz frame.
                    movetimer.Interval = new TimeSpan(0, 0, 0, 0, 16);
                    movetimer.Tick += new EventHandler(MoveWindow);
                    movetimer.Start();
                }
            }
        }

        //ウィンドウを動かす処理
        void MoveWindow(object sender, EventArgs e)
        {   
            //右クリックに変更されたときマウスオーバー移動を終了
            if (Mouse.RightButton == MouseButtonState.Pressed || Mouse.LeftButton == MouseButtonState.Released)
            {   
                // Pressing the right button or releasing the left one ends the drag, even if the
                // release happened outside the window. The rest of this tick still runs, so the
                // final position matches the cursor at that moment.
                EndMoveWindow();
            }

            //移動前と現在の座標からウィンドウを動かす、それだけな簡単な処理
            Point move = GetMousePos();
            // The cursor's offset since the press. Adding it to the starting window position gives
            // the target.
            move.X -= move_mousepos.X;
            move.Y -= move_mousepos.Y;

            //グリッドスナップが有効じゃないときはそのまま移動
            if (savetool.sys.grid_move_on == false)
            {
                // Free movement example: window at (300, 100), press at (350, 110), cursor now at
                // (400, 150). The offset is (50, 40), so the window moves to (350, 140).
                this.Left = move_windowpos.X+move.X;
                this.Top = move_windowpos.Y + move.Y;
            }
            else
            {
                // With grid snap on, the target is truncated to whole units and then floored to
                // the grid by GridMove.
                GridMove((int)(move_windowpos.X + move.X), (int)(move_windowpos.Y + move.Y));
            }   
        }
        //マウス座標取得
        //スクリーン座標をWPF単位で取得
        Point GetMousePos()
        {
            // Cursor.Position is in physical screen pixels. TransformFromDevice converts it to WPF
            // device-independent units; at 150% scaling, pixel (300, 150) becomes (200, 100). This
            // needs the window's presentation source, so it only works after the window is shown.
            var p = System.Windows.Forms.Cursor.Position;
            var point = new System.Windows.Point(p.X, p.Y);
            var pixelsPerDip = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            return pixelsPerDip.Transform(point);
        }
        //
        //左クリックを離したらウィンドウ動かすのを離す
        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A button release without a drag in progress is ignored.
            if (IsMoveNow() == false) return;
            EndMoveWindow();
        }
        //ウィンドウ移動を終了設定
        //処理
        void EndMoveWindow()
        {
            // Stopping the timer and saving happen only when a move timer exists. A window that
            // was never dragged writes nothing here.
            this.movenow = false;
            if (movetimer != null)
            {
                movetimer.Stop();
                FormSave();
            }
        }
        //ウィンドウ移動中か
        bool IsMoveNow()
        {
            return movenow;
        }
        
        ////////////////////////////////////
        ////
        ////セーブ関係

        //newフラグが自分だったら変更されたらセーブ
        private void richTextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {   
            // The hidden creator window has no note of its own to mark as edited.
            if (mainform)
                return;

            //newフラグ消す
            newnote = false;

            //編集したので
            noedit = false;
        }

        //AutoSave
        void AutoSave(object sender, EventArgs e)
        {   
            // Stopping first makes each start of the timer produce exactly one text save.
            timer.Stop();
            TextSave();
        }



        //全セーブ
        void AllSave()
        {
            //削除済みだったら何もしない
            if (allsavedeleted == true)
                return;

            //編集してなかったら何もしない　csvとtxtの可能性
            //変更ありの情報がもっと多かったら、こまごました制御をしてもいいけど、
            //いまんとこは、テキストを変更してないと、他の変更がされないポンコツ。
            if (noedit == true)
                return;

            //ウィンドウ
            FormSave();

            //テキスト
            TextSave();
        }

        //全ロード
        void AllLoad()
        {
            // Loads the window settings before the text.
            FormLoad();
            TextLoad();
        }

        //テキストセーブ
        private void TextSave()
        {
            //削除済みだったら何もしない
            if (allsavedeleted == true)
                return;

            //セーブ
            this.savetool.SaveNoteText(makedate, this);

            // Writing is skipped once the note has been deleted, so a late save cannot recreate
            // its files.
            return;
        }

        //form
        private void FormSave()
        {
            //削除済みだったら何もしない
            if (allsavedeleted == true)
                return;

            //保存
            this.savetool.SaveNoteSys(makedate, this);
        }

        //テキストロード
        private void TextLoad()
        {
            //ロード（表示も兼ねている）
            this.savetool.LoadNoteText(makedate, this);
            // savetool loads the text straight into this window's controls.
            return;
        }

        //ウィンドウコンフィグロード form.csv
        private void FormLoad()
        {
            //ロード
            this.savetool.LoadNoteSys(makedate, this);
        }

        //アクティブになったときのみのセーブデータ読み込み。
        //テーマを設定する
        public void EnableSaveDataWhenActivated()
        {
            //テーマを読み込み
            this.theme = this.savetool.LoadTheme(save_sys.theme);

            //有効化
            EnableTheme(theme);

            //ルートのConfigをもらう
            EnableRootSysData(savetool.sys);

            //タスクバー
            TaskbarOn(savetool.sys.taskbar);

            //ツールチップ表示
            ToolTipOn(savetool.sys.tooltip);
        }
        //ルートのConfigをもらって、それを有効化する
        public void EnableRootSysData(SaveDataOfSystem s)
        {
            // Takes Topmost from the system-wide settings. On the first activation this runs after
            // the note's own data was applied.
            Topmost = s.topmost;
        }
        //テーマを有効にする
        //テーマファイルが正しく出力されていることが前提
        public void EnableTheme(ThemeData t)
        {
            // A null theme is ignored. Otherwise area[0] styles the title bar and area[1] styles
            // the memo body, so the theme needs at least two areas. Fill colors and font colors
            // are parsed from hex strings.
            if (t==null)
                return;

            //テーマにセット
            save_sys.theme = t.filename;

            //
            //タイトル
            //
            Area area = t.area[0];

            //色か画像か
            if (area.color == true)
            {
                //色
                Theme_title_color(MyWork.HexToColor(area.color_color));
            }
            else
            {
                //画像
                Theme_title_image(area.path_image, area.tile, area.alpha);
            }

            // The font settings apply whether the area uses a color or an image fill.
            Theme_title_font_font(area.font);
            Theme_title_font_color(MyWork.HexToColor(area.font_color));
            Theme_title_font_size(area.font_size);

            //
            //メモ
            //

            area = t.area[1];

            //色か画像か
            if (area.color == true)
            {
                //色
                Theme_memo_color(MyWork.HexToColor(area.color_color));
            }
            else
            {
                //画像
                Theme_memo_image(area.path_image, area.tile, area.alpha);
            }

            // The memo font is applied last, so it also recolors existing text through
            // Theme_memo_font_color.
            Theme_memo_font_font(area.font);
            Theme_memo_font_color(MyWork.HexToColor(area.font_color));
            Theme_memo_font_size(area.font_size);


            //システムアイコン
            Theme_systemicon(t.systemicon);
        }
        ///
        ///
        public void Theme_title_color(System.Windows.Media.Color c)
        {
            // Opacity goes back to 1 because image mode uses opacity as its alpha, and a later
            // switch to a plain color must not stay faded.
            topbar.Fill = new SolidColorBrush(c);
            topbar.Opacity = 1;
        }
        public void Theme_title_font_font(string font)
        {
            // A null or empty font name keeps the current font.
            if (font == null || font.Length < 1)
                return;

            textBox_title.FontFamily = new System.Windows.Media.FontFamily(font);
        }
        public void Theme_title_font_color(System.Windows.Media.Color c)
        {
            textBox_title.Foreground = new SolidColorBrush(c);
        }
        public void Theme_title_font_size(int size)
        {
            this.textBox_title.FontSize = size;
        }
        public void Theme_title_image(string path, bool tile, double a)
        {
            //pathがから
            if (path == null || path.Length < 1)
                return;
            // The tile flag is turned into a TileMode, and the alpha is passed straight through to
            // ThemeEdit.SetImage.
            ThemeEdit.SetImage(path, topbar, false, false, tile == (true) ? TileMode.Tile : TileMode.None, a,this);
        }
        public void Theme_title_image_tile(bool on)
        {
            // When the fill is a plain color, the as-cast gives null and setting TileMode throws.
            // The catch turns that into a no-op.
            try
            {
                var brush = topbar.Fill as ImageBrush;
                brush.TileMode = on == true ? TileMode.Tile : TileMode.None;
            }
            catch(Exception )
            {

            }
        }
        public void Theme_title_image_alpha(double a)
        {
            // The alpha sets the whole bar's Opacity, not the brush's, so it fades everything the
            // bar draws.
            topbar.Opacity = a;
        }

        ///
        ///
        public void Theme_memo_color(System.Windows.Media.Color c)
        {
            // Opacity is reset for the same reason as on the title bar.
            rect_memo.Fill = new SolidColorBrush(c);
            rect_memo.Opacity = 1;
        }
        public void Theme_memo_font_font(string font)
        {
            // A null or empty font name keeps the current body font.
            if (font == null || font.Length < 1)
                return;

            this.richTextBox.FontFamily = new System.Windows.Media.FontFamily(font);
        }
        public void Theme_memo_font_color(System.Windows.Media.Color c)
        {
            // Setting the control's Foreground alone does not recolor runs that carry their own
            // foreground. Selecting everything and applying the color covers them, and leaves the
            // whole text selected.
            this.richTextBox.Foreground = new SolidColorBrush(c);

            //テキストの塗りつぶし色に変更
            richTextBox.SelectAll();
            richTextBox.Selection.ApplyPropertyValue(Control.ForegroundProperty, richTextBox.Foreground);
        }
        public void Theme_memo_font_size(int size)
        {
            this.richTextBox.FontSize = size;
        }
        public void Theme_memo_image(string path, bool tile, double a)
        {
            //pathがから
            if (path == null || path.Length < 1)
                return;
            // Same image call as the title bar, with its second flag set to true for the memo
            // rectangle.
            ThemeEdit.SetImage(path, rect_memo, false,true, tile == (true) ? TileMode.Tile : TileMode.None,a,this);
        }
        public void Theme_memo_image_tile(bool on)
        {
            try
            {
                // A color fill makes the cast null, and the resulting exception is swallowed, so
                // nothing changes.
                var brush = rect_memo.Fill as ImageBrush;
                brush.TileMode = on == true ? TileMode.Tile : TileMode.None;
            }
            catch(Exception )
            {

            }
        }
        public void Theme_memo_image_alpha(double a)
        {
            // The memo image alpha is likewise applied as the rectangle's Opacity.
            rect_memo.Opacity = a;
        }



        ///
        ///
        public void Theme_systemicon(ThemeData.SysIcon icon)
        {
            //短すぎ手読みづらく、名前で指定したかったので・・・
            string systemicon_prefix = "systemicon";

            // The buttons and module names line up by index. The add button gets "add",
            // button_Copy2 (the collapse button) gets "small", and button_Copy1 (the delete
            // button) gets "delete".
            Button[] buttons = { this.button, this.button_Copy2, this.button_Copy1 };
            string[] module = { "add", "small", "delete" };
            for (int i = 0; i < buttons.Length;i++ )
            {
                // The icon file path is built from the theme folder, the prefix, the module and
                // the icon value in lowercase. For example, the delete button becomes
                // "systemicon_delete_" plus that lowercased name.
                string path = SaveTool.GetPathOfDataTheme() + systemicon_prefix + "_" + module[i] + "_" + icon.ToString().ToLower();
                // Each template's image gets a unique name (systemicon0 to systemicon2), so the
                // trigger setters can target it with TargetName.
                string name = systemicon_prefix + i;
                //テンプレート構築
                ControlTemplate template = new ControlTemplate(typeof(Button));
                //イメージのテンプレート
                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                // The normal state shows "<path>.png".
                image.SetValue(Image.SourceProperty, MyWork.LoadImageForBlueStickyNote(path + ".png"));
                image.Name=name;
                template.VisualTree = image;

                //マウスがかぶさったとき
                Trigger tr = new Trigger();
                tr.Property = Button.IsMouseOverProperty;
                tr.Value = true;

                //マウスがかぶさった時のSetter
                Setter setter = new Setter();
                setter.Property = Image.SourceProperty;
                // While the mouse is over the button, the image switches to "<path>_2.png".
                setter.Value = MyWork.LoadImageForBlueStickyNote(path + "_2.png");
                setter.TargetName = name;
                tr.Setters.Add(setter);


                //押したとき
                Trigger pressedTrigger = new Trigger();
                pressedTrigger.Property = Button.IsPressedProperty;
                pressedTrigger.Value = true;
                //押したとき
                Setter pressedSetter = new Setter();
                // While pressed, the image drops to 80% opacity.
                pressedSetter.Property = Button.OpacityProperty;
                pressedSetter.Value = 0.8;
                pressedSetter.TargetName = name;
                pressedTrigger.Setters.Add(pressedSetter);
                

                //トリガー登録
                template.Triggers.Add(tr);
                template.Triggers.Add(pressedTrigger);

                //テンプレートをボタンに登録
                buttons[i].Template = template;

            }
        }

        //新しくセーブデータをセットし、ウィンドウサイズを変更していく
        //主に起動時に使う
        public void EnableLoadSysData(SaveDataOfNote n)
        {
            //自身のデータを変更
            if(n!=null)
                save_sys = n;

            // Reuses the current data when null is passed, so the rest of the method always works
            // on save_sys.
            n = save_sys;

            // A key already set on the window is written into the data. Otherwise the window takes
            // its key from the data, so both always agree afterwards.
            if (makedate != DateTime.MinValue)
                n.SetMakeDate(makedate);
            else
                makedate=n.GetMakeDate();
                
            Topmost = n.topmost;
            // Window geometry comes from the save data, adjusted by the global grid padding.
            n.GetWindowData(this,savetool.sys.grid_padding);

            //スモール化
            small = n.small;
            // Restores the collapsed state, which also sets the height and the resize handles.
            SmallOn(small);
        }

        //ToSysdataをして、自身の現在の状態をセーブデータ自体に書き込んでいく
        public void EnableToSysData()
        {
            //現在設定を同期させる
            save_sys.SetMakeDate(makedate);
            // Captures the live Topmost state back into the note's data.
            save_sys.topmost = Topmost;

            // The writer depends on the collapsed state. Expanding later reads the height back
            // through GetWindowHeight.
            if (small != true)
                save_sys.SetWindowData(this, savetool.sys.grid_padding);
            else
                save_sys.SetWindowDataWhenSmall(this, savetool.sys.grid_padding);

            save_sys.small = small;
        }

        //
        //削除
        //

        void AllSaveDelete()
        {   

            //保存ファイル削除
            //このフォームをシステムから消す、ファイルも削除

            FormSaveDelete();
            // The sys file and the text file are both deleted by makedate.
            TextSaveDelete();

            // Setting this last makes every later save, including the AllSave in FormEnd on close,
            // a no-op, so the deleted files are not written again.
            allsavedeleted = true;
        }

        private void TextSaveDelete()
        {
            this.savetool.DeleteNote(makedate);
        }

        private void FormSaveDelete()
        {
            this.savetool.DeleteNoteSys(makedate);
        }


        /////////////
        //
        //最小化

        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            // Clears the title once after a recorded minimized state, then records Normal so it
            // does not run again.
            if (preWindowState == WindowState.Minimized && Title.Length > 0)
            {
                Title = "";
                preWindowState = WindowState.Normal;
            }
        }

        //
        //自身の詳細設定を開く

        /// <summary>
        /// 自身の詳細設定を開く。
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベントのアレ</param>
        private void button_Copy_Click(object sender, RoutedEventArgs e)
        {
            //移動中なら開かない
            if (IsMoveNow() == true)
                return;

            // The settings dialog is modal. Any exception from building or showing it is written
            // to the app's error file instead of propagating.
            try
            {
                //メインフォームのフラグとconfigを保存
                SelfConfig sc = new SelfConfig(this.config, this);

                //スタッガード処理
                sc.Left = this.Left + 20;
                // The dialog appears 20 units right of and below the note.
                sc.Top = this.Top + 20;

                //表示
                sc.ShowDialog();
                
            }
            catch(Exception ex)
            {
                App.AddErrorFile("self config error:" + ex.ToString());
            }
        }

        //右クリックで自身の詳細設定を開く処理
        private void submenu(object sender, MouseButtonEventArgs e)
        {
            // The handler does not use its arguments, so nulls are passed on the right-click path.
            button_Copy_Click(null, null);
        }


        /// <summary>
        /// ウィンドウを小さく(大きく)する。
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベントのアレ</param>
        private void button_Copy2_Click(object sender, RoutedEventArgs e)
        {
            // A height above the title bar means the note is expanded, so it collapses. Otherwise
            // it expands.
            if (this.Height > topbar.Height)
            {
                SmallOn(true);
            }
            else
            {
                SmallOn(false);
            }

            //保存
            FormSave();
        }

        //small機能のON
        private void SmallOn(bool b)
        {
            if (b == true)
            {
                // Collapsing leaves only the title bar visible.
                this.Height = topbar.Height;
                small = true;
                // The six resize handles listed in MoveRectOffWhenSmall are turned off while
                // collapsed and back on when expanded.
                MoveRectOffWhenSmall(false);
                return;
            }
            // Expanding takes the height from the save data, so the note returns to its stored
            // size.
            this.Height = save_sys.GetWindowHeight(savetool.sys.grid_padding);
            small = false;

            MoveRectOffWhenSmall(true);
        }
        private void MoveRectOffWhenSmall(bool b)
        {
            // Only these six handles are toggled. Any other resize handles stay enabled in both
            // states.
            this.move_top.IsEnabled = b;
            this.move_bottom.IsEnabled = b;
            this.move_ne.IsEnabled = b;
            this.move_nw.IsEnabled = b;
            this.move_se.IsEnabled = b;
            this.move_sw.IsEnabled = b;
        }

        #region 自己消去

        /// <summary>
        /// 自分を消す。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Copy1_Click(object sender, RoutedEventArgs e)
        {
            //確認するかどうか
            System.Windows.Forms.DialogResult r=System.Windows.Forms.DialogResult.Yes;
            //新規作成時なら削除確認はしない
            if(this.newnote!=true)
                r=System.Windows.Forms.MessageBox.Show("この付箋を削除しますか？", "", System.Windows.Forms.MessageBoxButtons.YesNo);
            // A note never typed in (newnote still true) is deleted without asking. Any text
            // change clears newnote and brings the confirmation back. The files are deleted before
            // Close, so the save in FormEnd is skipped.
            if (r == System.Windows.Forms.DialogResult.Yes)
            {
                AllSaveDelete();
                Close();
            }

        }

        #endregion

        

        //
        //
        //
        //サイズ変更


        //サイズ変更しているかどうか
        bool IsResizeNow()
        {
            // Read by the move and click handlers to keep a resize and a drag from running at the
            // same time.
            return resizenow;
        }

        //サイズ変更動作を強制中止する
        void ResizeWindowPowerEnd()
        {
            //右クリックに変更されたとき
            if (Mouse.RightButton == MouseButtonState.Pressed || Mouse.LeftButton == MouseButtonState.Released)
            {
                //強制DAREA
                //マウスとボタンのから離れたイベントを起こしてしまう
                Rectangle_MouseLeftButtonUp_1(null, null);

            }
        }

        /// <summary>
        /// Snapshots the cursor, size and position at the press. Each tick computes from these, so
        /// the result does not drift. The flags choose the edges, as in ResizeWindowPara.
        /// </summary>
        void ResizeWindowClick(bool x,bool y,bool w,bool h)
        {
            resizenow = true;
            p_size_mousepos = GetMousePos();
            p_size.X = this.Width;
            p_size.Y = this.Height;
            p_size_pos.X = Left;
            p_size_pos.Y = Top;
            //終了と、タイマー起こす
            size_para = new ResizeWindowPara(x, y, w, h);
            // A new timer per press, ticking every 16 ms.
            timer_size = new DispatcherTimer();
            timer_size.Interval = new TimeSpan(0, 0, 0, 0, 16);
            timer_size.Tick += new EventHandler(ResizeWindow);
            timer_size.Start();
        }

        //
        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Width and height together: the bottom-right corner.
            ResizeWindowClick(false, false, true, true);
        }

        //左クリックを離したらウィンドウのサイズ変更ツールを離す
        private void Rectangle_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            // A release without a resize in progress is ignored.
            if (IsResizeNow() == false)
                return;
            EndResizeWindow();
        }

        //サイズ変更を終了設定
        //セーブ処理
        void EndResizeWindow()
        {
            // Stops the ticks, writes the final geometry with the writer that matches the
            // collapsed state, saves, and only then clears the flag.
            timer_size.Stop();
            if (small != true)
                save_sys.SetWindowData(this, savetool.sys.grid_padding);
            else
                save_sys.SetWindowDataWhenSmall(this, savetool.sys.grid_padding);
            FormSave();
            resizenow = false;
        }

        public static int GetWindowMinWidth()
        {
            // Exposed so other code uses the same lower bound as the resize logic.
            return window_min_size;
        }
        public static int GetWindowMinHeight()
        {
            // 150 / 2 = 75 with integer division.
            return window_min_size/2;
        }

        //ウィンドウのサイズを　マウスの移動に合わせて変更する
        void ResizeWindow(object sender, EventArgs e)
        {
            //右クリックになっていたら何もしない
            ResizeWindowPowerEnd();

            // The cursor's offset since the press, in device-independent units.
            Point resize = GetMousePos();
            resize.X -= p_size_mousepos.X;
            resize.Y -= p_size_mousepos.Y;

            //ヨコサイズ変更
            if (size_para.x == true)
            {
                //マイナス処理を阻止
                if (p_size.X - resize.X < window_min_size)
                    return;

                //グリッドスナップが無効時
                if (savetool.sys.grid_size_on == false)
                {
                    // The left edge follows the cursor and the width shrinks by the same amount.
                    // For example, with a start width of 300 and an offset of +50, the width
                    // becomes 250 minus grid_padding. If the width would fall under 150, the
                    // method returns and also skips the other flags for this tick.
                    Left = p_size_pos.X + resize.X;
                    this.Width = p_size.X - resize.X-savetool.sys.grid_padding;
                }
                else
                {
                    // GridResize takes (top, left, width, height), so the left value goes in the
                    // second position here.
                    GridResize(null, (int)(p_size_pos.X + resize.X),(int)(p_size.X - resize.X- savetool.sys.grid_padding),null);
                }
            }

            //タテサイズ変更
            if (size_para.y == true)
            {
                //マイナス処理を阻止
                if (p_size.Y  - resize.Y< window_min_size / 2)
                    return;

                //グリッドスナップが無効時
                if (savetool.sys.grid_size_on == false)
                {
                    // The top edge follows the cursor and the height shrinks by the same amount.
                    // It stops below half the minimum size.
                    Top = p_size_pos.Y + resize.Y;
                    this.Height = p_size.Y - resize.Y-savetool.sys.grid_padding;
                }
                else
                {
                    // The top value goes first and the height last. Neither is truncated to int
                    // here; GridResize does that.
                    GridResize(p_size_pos.Y + resize.Y, null,null, p_size.Y - resize.Y- savetool.sys.grid_padding);
                }
            }

            //ヨコサイズ変更
            if (size_para.width == true)
            {
                // Right edge: if the start width plus the offset is below 150, the tick stops
                // here.
                if (p_size.X + resize.X < window_min_size)
                    return;

                if (savetool.sys.grid_size_on == false)
                {
                    // For example, 300 + 40 gives 340 minus grid_padding.
                    this.Width = p_size.X + resize.X-savetool.sys.grid_padding;
                }
                else
                {
                    GridResize(null, null, (int)(p_size.X + resize.X- savetool.sys.grid_padding), null);
                }
            }

            //タテ縦サイズ変更
            if (size_para.height == true)
            {
                // Bottom edge: if the height would fall below 75, the tick stops here.
                if (p_size.Y + resize.Y < window_min_size / 2)
                    return;

                //グリッドスナップが無効時
                if (savetool.sys.grid_size_on == false)
                {
                    this.Height = p_size.Y + resize.Y-savetool.sys.grid_padding;
                }
                else
                {
                    GridResize(null, null, null,p_size.Y + resize.Y- savetool.sys.grid_padding);
                }
            }
        }

        /// <summary>
        /// The position is snapped first through GridMove. Each size is then floored to a multiple
        /// of grid_size, the padding is subtracted, and the result is clamped to the minimum.
        /// </summary>
        public void GridResize(double? top, double? left, double? width, double? height)
        {
            // The argument order differs: GridMove takes left first and then top.
            GridMove(left, top);

            if (width != null)
            {
                // Example: width 347, grid_size 50, padding 4 gives (int)6.94 = 6, 6 × 50 = 300,
                // and 300 − 4 = 296. Results under 150 are raised to 150.
                gridresize_w = (int)(width / savetool.sys.grid_size) * savetool.sys.grid_size-savetool.sys.grid_padding;
                if (gridresize_w < window_min_size)
                    gridresize_w = window_min_size;
                this.Width = gridresize_w;
            }

            if (height != null)
            {
                // The same calculation for the height, with results raised to at least 75.
                gridresize_h = (int)(height / savetool.sys.grid_size) * savetool.sys.grid_size-savetool.sys.grid_padding;
                if (gridresize_h< window_min_size/2)
                    gridresize_h = window_min_size / 2;
                this.Height = gridresize_h;
            }
        }

        //
        private void Rectangle_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            //終了と、タイマー起こす
            ResizeWindowClick(false, true, false, false);
        }
        //
        private void Rectangle_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            ResizeWindowClick(false, false, false, true);
        }
        //
        private void Rectangle_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            ResizeWindowClick(true, false, false, false);
        }
        //
        private void Rectangle_MouseLeftButtonDown_4(object sender, MouseButtonEventArgs e)
        {
            ResizeWindowClick(false, false, true, false);
        }
        //
        private void Rectangle_MouseLeftButtonDown_5(object sender, MouseButtonEventArgs e)
        {
            ResizeWindowClick(true, true, false, false);
        }
        //
        private void Rectangle_MouseLeftButtonDown_6(object sender, MouseButtonEventArgs e)
        {
            ResizeWindowClick(false, true, true, false);
        }
        //
        private void Rectangle_MouseLeftButtonDown_7(object sender, MouseButtonEventArgs e)
        {
            ResizeWindowClick(true, false, false, true);
        }

        /// <summary>
        ///　リッチテキストボックス上でのマウスクリックのイベントを無視する処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベントの引諔</param>
        private void richTextBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void OnNearestMode(bool on)
        {
            // Nearest-neighbor scaling and aliased edges keep pixel-art images sharp instead of
            // blurred. Switching off returns both settings to the defaults.
            if (on)
            {
                VisualBitmapScalingMode = BitmapScalingMode.NearestNeighbor;
                VisualEdgeMode = EdgeMode.Aliased;
            }
            else
            {
                VisualBitmapScalingMode = BitmapScalingMode.Unspecified;
                VisualEdgeMode = EdgeMode.Unspecified;

            }
        }

        public void ToolTipOn(bool on)
        {
            // The flag is inverted, because ToolTipHide takes a hide flag.
            ToolTipHide(!on, this);
        }

        public static ToolTip MakeToolTip(string tooltip, bool off)
        {
            // Returns null, so no tooltip is shown, when there is no text or tooltips are switched
            // off.
            if (tooltip == null || off == true)
                return null;

            // The background is black at 65% alpha, with white text.
            SolidColorBrush sb = new SolidColorBrush(new Color() { ScA = 0.65f, ScB = 0, ScG = 0, ScR = 0 });
            SolidColorBrush sb2 = new SolidColorBrush(System.Windows.Media.Colors.White);

            ToolTip t = new ToolTip();
            t.BorderThickness = new Thickness(0);
            t.Background = sb;
            t.Foreground = sb2;
            t.Content = tooltip;

            return t;
        }

        public static void SetStaticTooltipStyle(ResourceDictionary res)
        {
            // An implicit style keyed by the ToolTip type styles every tooltip in this
            // dictionary's scope. Adding the same key twice to one dictionary throws, so this runs
            // once per window's resources.
            res.Add(typeof(ToolTip), MainWindow.MakeTooltipStyle());
        }
        private static void SetStaticTooltipStyleWithHide(ResourceDictionary res, Window w)
        {
            // The global tooltip setting decides whether to style tooltips or hide them.
            if (App.save.sys.tooltip == true)
            {
                SetStaticTooltipStyle(res);
            }
            else
            {
                ToolTipHide(true, w);
            }
        }

        public static void SetToolTipStyleEnableHideFlag(ResourceDictionary res, Window w)
        {
            // This is deferred to Loaded so the visual tree exists when ToolTipHide walks it.
            w.Loaded += (o, e) =>
            {
                SetStaticTooltipStyleWithHide(res, w);
            };
        }

        public static Style MakeTooltipStyle()
        {
            // The same colors as MakeToolTip, so styled and hand-built tooltips match.
            SolidColorBrush sb = new SolidColorBrush(new Color() { ScA = 0.65f, ScB = 0, ScG = 0, ScR = 0 });
            SolidColorBrush sb2 = new SolidColorBrush(System.Windows.Media.Colors.White);

            Style st = new Style(typeof(ToolTip));
            st.Setters.Add(new Setter(System.Windows.Controls.ToolTip.BorderThicknessProperty, new Thickness(0)));
            st.Setters.Add(new Setter(System.Windows.Controls.ToolTip.BackgroundProperty, sb));
            st.Setters.Add(new Setter(System.Windows.Controls.ToolTip.ForegroundProperty, sb2));

            return st;
        }

        public static void ToolTipHide(bool hide, Window w)
        {
            // 全件取得
            List<Visual> list = new List<Visual>();
            // Collects every descendant Visual, then adds the window itself so its own tooltip is
            // included.
            MyWork.GetChild<Visual>(w, list);
            list.Add(w);

            // foreachで処理
            object t = null;
            foreach (Visual d in list)
            {
                // Only controls and shapes have a ToolTip property that is handled here. Other
                // visuals are skipped.
                if (d is Control)
                {
                    t = ((Control)d).ToolTip;
                }
                else if (d is Shape)
                {
                    t = ((Shape)d).ToolTip;
                }
                else
                {
                    continue;
                }

                if (t != null)
                {
                    if (t is string)
                    {
                        // A plain string tooltip is wrapped in a ToolTip object, so its Visibility
                        // can be set. It is assigned back to the element below.
                        t = new ToolTip() { Content = (string)t };
                    }

                    // The Visibility is set either way, so the same call both hides and shows
                    // tooltips.
                    if (hide == true)
                    {
                        ((ToolTip)t).Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ((ToolTip)t).Visibility = Visibility.Visible;
                    }

                    if (d is Control)
                    {
                        ((Control)d).ToolTip = t;
                    }
                    else if (d is Shape)
                    {
                        ((Shape)d).ToolTip = t;
                    }
                }
            }
        }

        public void TaskbarOn(bool b)
        {
            // Controls whether this note has its own taskbar entry.
            ShowInTaskbar=b;
        }

        public static void SetTitleBoxEditnow(RichTextBox rb, TextBox tb,ScrollViewer sc)
        {
            // Any other note in edit mode is closed first, so at most one note is editable at a
            // time.
            EndEditTitleBox();
            rb.IsHitTestVisible = true;
            rb.IsReadOnly = false;
            // Scroll bars appear only while editing, and stay hidden in read-only mode.
            rb.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            richtextbox_editnow = rb;

            tb.IsHitTestVisible = true;
            tb.IsReadOnly = false;
            textbox_editnow = tb;

            scrolltext_editnow=sc;
            // The outer scroller also takes input during editing, so the user can scroll and
            // select inside it.
            scrolltext_editnow.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrolltext_editnow.IsHitTestVisible = true;
            rb.IsHitTestVisible = true;
        }

        public static void EndEditTitleBox()
        {
            //編集中のものがなければ何もしない
            if (richtextbox_editnow == null)
                return;
            // Returns the recorded body to read-only and click-through, so clicks again reach the
            // window for dragging.
            richtextbox_editnow.IsHitTestVisible = false;
            richtextbox_editnow.IsReadOnly = true;
            richtextbox_editnow.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            textbox_editnow.IsHitTestVisible = false;
            textbox_editnow.IsReadOnly = true;
            textbox_editnow.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            richtextbox_editnow = null;
            textbox_editnow = null;
            // Hides the OK button last recorded by ButtonOKShow, even when that button belongs to
            // another note.
            button_ok_static.Visibility = Visibility.Hidden;

            scrolltext_editnow.IsHitTestVisible = false;
            scrolltext_editnow.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrolltext_editnow = null;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Clicks that arrive while a double-click is being processed are ignored.
            if (buttonok_support == true)
                return;
            // Hides the button, closes edit mode and saves.
            ButtonOKShow(false);
            EndEditTitleBox();
            //セーブ
            AllSave();
        }

        //タイトルからメインにマウススクロールを流す
        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //テキスト編集中でない（読み込み専用）ときのみ
            if (this.richTextBox.IsReadOnly == true)
            {
                // A wheel notch usually gives a Delta of ±120, and subtracting it scrolls down
                // when the wheel turns toward the user. For example, an offset of 200 with a Delta
                // of −120 becomes 320. This only happens while the body is read-only.
                this.scroll_text.ScrollToVerticalOffset(scroll_text.VerticalOffset - e.Delta);
            }
        }

        private void richTextBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }


        private void ButtonOKShow(bool show)
        {
            Visibility s = Visibility.Hidden;
            if (show)
                s = Visibility.Visible;

            button_ok.Visibility = s;
            // Records this button in the static field, so EndEditTitleBox can hide it later.
            button_ok_static = button_ok;
        }

        
        ////////////////////////////////////
        ////
        ////ToDo機能
        
        public void MakeAlarmTimer()
        {
            // The pending timer is dropped first, so a moved alarm rings only at its new time.
            App.timerSys.DelTimer(alarm_timerdata);
            //アラームオフなら抜け出す
            if (!save_sys.alarm_on)
                return;

            //アラーム有効がオフの者も抜け出す
            if (!save_sys.IsAlarmEnable())
                return;

            //過去の時刻で繰り返しの場合は、次の時刻を設定
            if (save_sys.IsRepeat() && save_sys.alarm_date.CompareTo(DateTime.Now)<0)
            {
                // A repeating alarm whose date is already past starts from today at the stored
                // hour and minute, then steps forward a day at a time until it finds a weekday
                // flagged in alarm_week (indexed by DayOfWeek, Sunday = 0) that is later than now.
                // For example, with 7:30 on weekdays and Saturday 10:00 now: Saturday has passed,
                // Sunday is not flagged, so Monday 7:30 is chosen.
                DateTime dt = DateTime.Today;
                dt = dt.AddHours(save_sys.alarm_date.Hour);
                dt = dt.AddMinutes(save_sys.alarm_date.Minute);
                while (true)
                {
                    //設定された曜日で、現在より後の時刻
                    if (save_sys.alarm_week[(int)(dt.DayOfWeek)] && dt.CompareTo(DateTime.Now)>0)
                    {
                        save_sys.alarm_date = dt;
                        break;
                    }
                    dt = dt.AddDays(1);
                }
            }
            //リソースロード
            LoadAlarmRes();
            //テキスト入れたら、ブラウ絵に変更
            rect_alarm_img.Fill = alarm_brush_wait;
            // The label shows the alarm time as the hour, a colon and the minute formatted through
            // MyWork.Zero.
            label_alarm.Content = this.save_sys.alarm_date.Hour.ToString() + ":" + MyWork.Zero(this.save_sys.alarm_date.Minute, 2);
            //月日表示するかどうか
            if (save_sys.alarm_date.Year != DateTime.Now.Year || save_sys.alarm_date.Month != DateTime.Now.Month || save_sys.alarm_date.Day != DateTime.Now.Day)
            {
                // An alarm on any day other than today shows month/day instead of the time.
                label_alarm.Content = MyWork.Zero(save_sys.alarm_date.Month, 2)+"/" + MyWork.Zero(save_sys.alarm_date.Day, 2);
            }
            //時間にもとづいたタイマー起動
            this.alarm_timerdata = AlarmTipWindow.MakeTimer(save_sys.alarm_date, AlarmTimer);
        }
        public void LoadAlarmRes()
        {
            // Because the brush is static, the default is taken from the first note's XAML fill,
            // and every later note reuses it.
            if(alarm_brush_def==null)
                alarm_brush_def=rect_alarm_img.Fill as ImageBrush;

            if(alarm_brush_wait==null)
                alarm_brush_wait=new ImageBrush(MyWork.LoadImageByResource("/Data/Sys/systemicon_todo_alarm2.png"));

            if(alarm_brush_ef==null)
                alarm_brush_ef=new ImageBrush(MyWork.LoadImageByResource("/Data/Sys/systemicon_todo_alarm3.png"));
        }
        private void button_alarm_Click(object sender, RoutedEventArgs e)
        {
            //通常左クリック
            //アラームタイマー用管理画面オープン
            //メインウィンドウを基準に作成
            ShowAlarmWindow();
        }
        private void rect_alarm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ShowAlarmWindow();
        }
        private void ShowAlarmWindow()
        {
            // The alarm window edits this note's save data directly. It opens 30 units right of
            // and 20 units below the note.
            AlarmTipWindow a = new AlarmTipWindow(this.save_sys,this);
            a.Top = Top + 20;
            a.Left = Left + 30;
            a.Show();
        }
        //右クリック
        //アラームタイムバー長くして表示
        private void button_alarm_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ShowAlarmTimeBar();
        }
        private void rect_alarm_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ShowAlarmTimeBar();
        }

        private void ShowAlarmTimeBar()
        {
            if (!save_sys.alarm_on)
                return;

            SetShowAlarmTimeBar();
        }
        public void SetShowAlarmTimeBar()
        {
            // Toggles between the compact alarm icon and the expanded alarm bar.
            if (grid_alarm.Visibility != Visibility.Visible)
            {
                this.button_alarm.Visibility = Visibility.Hidden;
                this.rect_alarm_img.Visibility = Visibility.Hidden;
                grid_alarm.Visibility = Visibility.Visible;
            }
            else
            {
                this.button_alarm.Visibility = Visibility.Visible;
                this.rect_alarm_img.Visibility = Visibility.Visible;
                grid_alarm.Visibility = Visibility.Hidden;
            }
        }
        public void SetAlarmIconDefault()
        {
            // The resources are loaded first, so the default brush exists before it is assigned.
            LoadAlarmRes();
            rect_alarm_img.Fill = alarm_brush_def;
            button_alarm.Visibility = Visibility.Visible;
            rect_alarm_img.Visibility = Visibility.Visible;
            grid_alarm.Visibility = Visibility.Hidden;
        }

        //アラーム時刻になった時
        public void AlarmTimer(object o,EventArgs e)
        {
            // The fired entry is removed from the app-wide timer system. The ringing effect then
            // ticks every 250 ms.
            App.timerSys.DelTimer(alarm_timerdata);
            //アラームが鳴るエフェクトのタイマー
            alarm_timer = new MyTimer(TimeSpan.FromMilliseconds(250), (object oo, EventArgs ee) =>
            {
                AlarmEf();
            });
            alarm_timer.Start();
        }

        private void AlarmEf()
        {
            // The first tick (count 0) starts the alarm sound, stopping any player that is still
            // active.
            this.alarm_now = true;
            //一度のみ
            if (alarmef_c == 0)
            {
                //すでに再生しているのならやめてから、作り直し
                if (this.alarm_player != null)
                {
                    this.alarm_player.Stop();
                    this.alarm_player = null;
                }

                //BGMモジュールで音楽流す
                alarm_player = MyWork.BGM(this.save_sys.GetAlarmFilePath());
                alarm_player.Play();
            }

            // After the increment, odd counts show the ringing icon and even counts show the
            // waiting icon, so the icon flashes every 250 ms. At 240 ticks (60 seconds) the alarm
            // ends by itself.
            alarmef_c++;

            //テキスト入れたり入れたら、ブラウ絵とかにする
            if (alarmef_c % 2 == 0)
            {
                rect_alarm_img.Fill = alarm_brush_wait;
            }
            else
            {
                rect_alarm_img.Fill = alarm_brush_ef;
            }

            //自動で閉じるのは60秒
            if (alarmef_c >= 240)
                EndAlarm();

        }
        private void EndAlarm()
        {
            // The count is reset so the next alarm starts its sound again.
            alarmef_c = 0;

            //BGM止める
            alarm_player.Stop();
            alarm_player = null;

            //表示を戻す
            this.rect_alarm_img.Fill = alarm_brush_def;

            //タイマーを終了させる
            MyWork.DelTimer(ref this.alarm_timer);

            // After this the move panel handles presses normally again.
            this.alarm_now = false;

            //もし一度だけであったらオフにする
            //オフにしても記録は残っている
            if (!save_sys.IsAlarmEnable())
            {
                // When the alarm is no longer enabled, alarm_on is switched off. The stored date
                // and settings remain.
                this.save_sys.alarm_on = false;
                return;
            }
            //次の音鳴動時間を設定する
            if (!save_sys.IsRepeat())
                return;
            // A repeating alarm is scheduled again. Because its date is now in the past,
            // MakeAlarmTimer moves it forward to the next flagged day.
            MakeAlarmTimer();
        }

        private bool IsAlarmNow()
        {
            return this.alarm_now;
        }
        //整合性のためのアラームていし
        private bool ClickAlarmNow()
        {
            // While the alarm is ringing, a press on the move panel stops it and reports the click
            // as used, so no drag starts.
            if (!IsAlarmNow())
                return false;
            EndAlarm();
            return true;
        }
    }

}
