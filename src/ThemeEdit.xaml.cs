/*
 * Runs a theme editor window that previews a copy of a theme live on the owner note window and
 * writes it back only when OK is pressed. The theme passed in is cloned into a static field, and
 * its title and memo areas are split into two TabValue buffers that both tabs edit through one
 * shared panel. Control handlers repaint the owner's title bar, memo rectangle, title text box or
 * rich text box at once, while the event_skip flag mutes them whenever code fills controls. OK
 * copies the buffers back into the clone, gives it a file name and saves it. Any other close
 * reapplies the clone to the owner to undo the preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;

namespace BlueStickyNote
{
    public partial class ThemeEdit : Window
    {
        /// <summary>
        /// Returns the static working copy, so after OK it holds the saved edits; before OK, or
        /// after a cancel, it is still the theme the window opened with.
        /// </summary>
        public static ThemeData GetEditTheme() { return theme; }

        private MainWindow owner;
        /// <summary>
        /// Static, so only one edit session's copy exists at a time; later windows replace it in
        /// the constructor.
        /// </summary>
        private static ThemeData theme;
        private Grid[] tabitems = new Grid[2];
        /// <summary>
        /// Index of the tab whose values are in the shared panel, compared in the tab-change
        /// handler to ignore reselecting the same tab.
        /// </summary>
        private int tab_now = 0;
        /// <summary>
        /// One buffer per TabType index, 0 for the title and 1 for the memo, matching the order of
        /// theme.area.
        /// </summary>
        private TabValue[] tabvalues = new TabValue[2];
        /// <summary>
        /// When true, Save always makes a new file name, even if the cloned theme already has one.
        /// </summary>
        private bool newTheme;
        /// <summary>
        /// While true, every handler wired in Init and the tab-change handler return at once, so
        /// filling controls from code doesn't repaint the owner or write values back.
        /// </summary>
        private bool event_skip;
        /// <summary>
        /// Target of the open color picker, set by ColorPickerInit before each dialog and read by
        /// the ColorPickerUPColor callback.
        /// </summary>
        private Shape colorPicker_shape;
        private Control colorPicker_control;
        private bool colorPicker_foreground;
        
        /// <summary>
        /// Must run Init before SetStartValue so the font list is filled before a tab's saved font
        /// is looked up in it.
        /// </summary>
        public ThemeEdit(MainWindow owner, ThemeData theme, bool newTheme)
        {
            InitializeComponent();

            this.newTheme = newTheme;
            // Starts as CANCEL so any close other than the OK button makes CloseTask restore the
            // owner's look.
            windowCloseT = MyWork.WindowCloseType.CANCEL;
            checkBox_canot_del.Visibility = Visibility.Hidden;

            this.owner = owner;
            if (theme != null)
            {
                // Works on a serialized deep copy, so live edits never touch the caller's object,
                // and the copy stays as opened until Save runs.
                ThemeEdit.theme = MyWork.CloneBySerial<ThemeData>(theme);
            }
            else
            {
                // With no theme given, a default theme is built so the two area entries exist for
                // MakeTabValue.
                ThemeEdit.theme = new ThemeData();
                ThemeEdit.theme.Init();
            }

            Init();
            SetStartValue();

            // ToolTipの不可視属性を付けた
            MainWindow.SetToolTipStyleEnableHideFlag( Resources, this );
            // ウィンドウを閉じる際の処理
            Closing += (o, e) => {
                // Covers every way of closing, including the title bar's close button, not only
                // the two buttons.
                CloseTask();
            };
        }
        
        /// <summary>
        /// Fills the font list and wires handlers; each handler first checks IsEventSkip so
        /// code-driven value changes are ignored.
        /// </summary>
        void Init()
        {
            // フォントファミリーの一覧
            foreach (var f in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                // Each item shows the family's name in the current UI language and keeps the
                // FontFamily itself, which SetTabValueToTab and SaveTabValue read back.
                var label = new System.Windows.Controls.ListBoxItem();
                label.Content = FontConvertToLocalLanguage(f);
                label.FontFamily = f;
                label.FontSize = 10;

                listBox_font.Items.Add(label);
            }

            // 色指定、画像指定
            radioButton_color.Checked += (o, e) =>
            {
                // Checking and unchecking both route here, so one radio switch runs
                // Event_changeColorOrImage twice, once for each button.
                if (IsEventSkip()) return;
                Event_changeColorOrImage();
            };
            radioButton_color.Unchecked += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_changeColorOrImage();
            };
            radioButton_image.Checked += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_changeColorOrImage();
            };
            radioButton_image.Unchecked += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_changeColorOrImage();
            };
            // 色枠クリック
            rect_color.MouseLeftButtonUp += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_clickColor();
            };
            // 画像枠クリック
            rect_image.MouseLeftButtonUp += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_clickImage();
            };
            // 画像パス入力ボタン
            button_image_path.Click += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_buttonImagepath();
            };
            // タイル
            checkBox_tile.Checked += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_checkTiling();
            };
            checkBox_tile.Unchecked += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_checkTiling();
            };
            // 透過
            slider_alpha.ValueChanged += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_sliderAlpha();
            };
            // フォント選択
            listBox_font.SelectionChanged += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_listboxFont();
            };
            // フォント色
            rect_fontcolor.MouseLeftButtonUp += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_clickFontColor();
            };
            // フォント・サイズ変更
            textBox_font_size.TextChanged += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_textboxFontSize();
            };
            comboBox_systemicon.SelectionChanged += (o, e) =>
            {
                if (IsEventSkip()) return;
                Event_comboSystemIcon();
            };
        }

        bool IsEventSkip()
        {
            return event_skip;
        }

        void EventSkip(bool on)
        {
            event_skip = on;
        }

        /// <summary>
        /// Set by CloseTask so tab changes during teardown don't move the panel or save values.
        /// </summary>
        private bool closenow;
        /// <summary>
        /// Values equal the tab indexes in tabControl and the indexes into tabvalues and
        /// theme.area.
        /// </summary>
        private enum TabType
        {
            TITLE, MEMO
        }
        // 設定に残っているパラメータを反映する。
        void SetStartValue()
        {
            // 開始タブ
            tabControl.SelectedIndex = 0;
            // Moving from TITLE to MEMO gives nowtab 1 and old 0, so the shared panel leaves tab 0
            // for tab 1, the title controls are saved into tabvalues[0], and tabvalues[1] is
            // loaded.
            tabControl.SelectionChanged += (o, e) =>
            {
                if (IsEventSkip()) return;
                if (closenow) return;
                int nowtab = tabControl.SelectedIndex;
                if (nowtab == tab_now) return;
                // The panel has to be moved before SaveTabValue, but the control values it reads
                // are still the old tab's, because SetTabValueToTab runs only after the save.
                tab_now = nowtab;

                // タブの付け替え
                int old = nowtab == 0 ? 1 : 0;
                ((TabItem)tabControl.Items[old]).Content = null;
                ((TabItem)tabControl.Items[nowtab]).Content = tabitem;

                // 今までのタブから値の保存
                SaveTabValue((TabType)old);
                // 新しいタブの値を値を▼へ
                SetTabValueToTab((TabType)nowtab);

                // 色か画像を反映
                Event_changeColorOrImage();
            };
            // 値を代入中でも変更イベントが動くのを抑制
            EventSkip(true);

            // 開始タブの付け替え
            ((TabItem)tabControl.Items[0]).Content = tabitem;

            // 色か画像か
            if (theme.area[0].color)
            {
                // Only the first area decides the radio here; SetTabValueToTab sets it again from
                // the title buffer right after.
                radioButton_color.IsChecked = true;
            }
            else
            {
                radioButton_image.IsChecked = true;
            }
            // Builds the buffers only now, so the tab-change handler wired above needs them filled
            // before any tab switch.
            MakeTabValue();
            SetTabValueToTab(TabType.TITLE);

            // SetTabValueToTab turns event skipping off before it returns, so this selection and
            // the lines after it run with handlers active.
            comboBox_systemicon.SelectedIndex = (int)theme.systemicon;

            checkBox_canot_del.IsChecked = theme.cannot_del;

            textBox_theme_name.Text = theme.theme_name;
            textBox_theme_memo.Text = theme.theme_memo;

            EventSkip(false);
        }
        // タブの値のストックを作成しセットする。
        void MakeTabValue()
        {
            // Reuses existing buffers and overwrites every field from the theme, except imgbrush,
            // which is only replaced when a path is present.
            if (tabvalues == null)
            {
                tabvalues = new TabValue[2];
            }
            for (int ti = 0; ti < tabvalues.Length; ti++)
            {
                // One buffer per theme area, indexed the same way, so tab index 1 reads
                // theme.area[1].
                if (tabvalues[ti] == null) tabvalues[ti] = new TabValue();
                TabValue tv = tabvalues[ti];
                Area area = theme.area[ti];

                // 色
                tv.color_on = area.color;

                // 色
                tv.color = MyWork.HexToColor(area.color_color);

                // 画像
                tv.img_path = area.path_image;
                // An empty or null path leaves imgbrush null, so SetTabValueToTab shows a gray box
                // instead of an image.
                if (tv.img_path != null && tv.img_path.Length > 0)
                {
                    tv.imgbrush = new ImageBrush(MyWork.LoadImageForBlueStickyNote(tv.img_path));
                }

                // タイル
                tv.tile = area.tile;

                // 透過
                tv.alpha = area.alpha;

                // フォント
                tv.font = new FontFamily(area.font);

                // フォント色
                tv.font_color = MyWork.HexToColor(area.font_color);

                // サイズ
                tv.font_size = area.font_size;
            }
        }
        // タブ値のタブへの反映
        void SetTabValueToTab(TabType tab)
        {
            // Turns skipping on so that filling the controls below doesn't preview or save
            // anything. It turns skipping off at the end whatever its state was on entry.
            EventSkip(true);

            TabValue tv = tabvalues[(int)tab];

            ((SolidColorBrush)rect_color.Fill).Color = tv.color;
            // Falls back to light gray when no image brush was made for this area.
            rect_image.Fill = tv.imgbrush ?? (Brush)Brushes.LightGray;

            if (tv.color_on)
            {
                radioButton_color.IsChecked = true;
            }
            else
            {
                radioButton_image.IsChecked = true;
            }
            textBox_image_path.Text = tv.img_path;
            checkBox_tile.IsChecked = tv.tile;

            slider_alpha.Value = tv.alpha;

            // Clears the selection first so the checks below can tell whether a match was found.
            listBox_font.SelectedIndex = -1;
            if (tv.font == null)
            {
                listBox_font.SelectedIndex = 0;
                listBox_font.ScrollIntoView( listBox_font.Items[0] );
            }
            else
            {
                // A list item matches when any language entry of its family name equals the stored
                // font's Source, so a font saved by one of its localized names still finds its
                // item.
                for (int li = 0; li < listBox_font.Items.Count; li++)
                {
                    LanguageSpecificStringDictionary names = 
                        ((ListBoxItem)listBox_font.Items[li]).FontFamily.FamilyNames;

                    foreach (var keyname in names.Keys)
                    {
                        // Builds a key-value pair and asks the name dictionary whether it holds
                        // that exact pair, which tests the name under this language key.
                        if (names.Contains(new KeyValuePair<XmlLanguage, string>(keyname, tv.font.Source)))
                        {
                            listBox_font.SelectedIndex = li;
                            listBox_font.ScrollIntoView(listBox_font.SelectedItem);
                            break;
                        }
                    }
                    if (listBox_font.SelectedIndex > -1) break;
                }

                // With no matching installed family, the first font in the list is selected.
                if (listBox_font.SelectedIndex == -1) listBox_font.SelectedIndex = 0;
            }

            ((SolidColorBrush)rect_fontcolor.Fill).Color = tv.font_color;
            // The integer size is turned into text; the text box's change handler is muted here by
            // the skip flag.
            textBox_font_size.Text = "" + tv.font_size;

            EventSkip(false);
        }
        // 今表示されているタブの値を保存する。
        void SaveTabValue(TabType tab)
        {
            // Reads the shared panel back into the given tab's buffer, so it has to be called
            // before that panel is loaded with another tab's values.
            var tv = tabvalues[(int)tab];

            tv.color_on = radioButton_color.IsChecked.Value;
            tv.color = ((SolidColorBrush)rect_color.Fill).Color;
            tv.img_path = textBox_image_path.Text;
            // With an empty path the old imgbrush is kept, and the image box is not read, since it
            // may hold the gray solid brush rather than an ImageBrush.
            if (tv.img_path != null && tv.img_path.Length > 0)
            {
                tv.imgbrush = (ImageBrush)rect_image.Fill;
            }
            tv.tile = checkBox_tile.IsChecked.Value;
            tv.alpha = (float)slider_alpha.Value;
            // No selection stores a null font.
            tv.font = listBox_font.SelectedIndex < 0 ? null : 
                ((ListBoxItem)listBox_font.SelectedItem).FontFamily;
            tv.font_color = ((SolidColorBrush)rect_fontcolor.Fill).Color;
            int size;
            // Text that isn't an integer keeps the previous size in the buffer.
            if (int.TryParse( textBox_font_size.Text, out size )) tv.font_size = size;
        }
        // どのタブが選択されているかEnumのbool関数で返す
        bool IsTab(int tab)
        {
            // Indexes below 0, such as -1 when nothing is selected, count as the title tab and
            // indexes of 1 or more count as the memo tab, so one of the two always returns true.
            if (tab == 0 && tabControl.SelectedIndex <= 0) return true;
            if (tab == 1 && tabControl.SelectedIndex >= 1) return true;

            return tabControl.SelectedIndex == tab;
        }
        bool IsTab(TabType tab)
        {
            return IsTab((int)tab);
        }
        TabType GetActiveTab()
        {
            // Casts the index directly without the clamping that IsTab applies.
            return (TabType)tabControl.SelectedIndex;
        }
        // 選択したのが変わったらイベント ------------------------------
        // 色か画像を選択した
        void Event_changeColorOrImage()
        {
            // Skips previews while the window is still being built, since the constructor fills
            // the radios before the window is loaded.
            if (!IsLoaded) return;

            // The image controls are on only in image mode, and the color box only in color mode.
            SetEnabled(!radioButton_color.IsChecked.Value,
                rect_image, textBox_image_path, button_image_path, checkBox_tile, slider_alpha);
            if (radioButton_color.IsChecked.Value)
            {
                rect_color.IsEnabled = true;
                Rectangle target = IsTab( TabType.TITLE ) ? owner.topbar : owner.rect_memo;
                // A new brush is built from the color box's color rather than sharing the box's
                // own brush with the owner.
                target.Fill = new SolidColorBrush( ( (SolidColorBrush)rect_color.Fill ).Color );
            }
            else
            {
                rect_color.IsEnabled = false;
                Rectangle target = IsTab( TabType.TITLE ) ? owner.topbar : owner.rect_memo;
                // With an empty path the owner keeps whatever it was painted with before.
                if ( textBox_image_path.Text.Length > 0 )
                {
                    SetImage( textBox_image_path.Text, target, false, true, GetTiling(), slider_alpha.Value, owner );
                }
            }
        }
        /// <summary>
        /// Looks each object up again by its Name among the direct visual children of the shared
        /// panel, then sets IsEnabled on the control or shape found.
        /// </summary>
        void SetEnabled( bool on, params object[] obs )
        {
            foreach (object o in obs)
            {
                if (o is Control)
                {
                    // Only Control and Shape objects are handled; any other object type passed in
                    // is ignored.
                    var child = GetChild<Control>(tabitem, GetObjectName(o));
                    child.IsEnabled = on;
                }
                else if(o is Shape)
                {
                    var child = GetChild<Shape>(tabitem, GetObjectName(o));
                    child.IsEnabled = on;
                }
            }
        }
        // 色選択をクリック
        void Event_clickColor()
        {
            // The picker opens 20 pixels right of and below this window's top-left corner.
            var picker = new ColorPicker();
            picker.Left = Left + 20;
            picker.Top = Top + 20;

            var model = IsTab(TabType.TITLE) ? owner.topbar : owner.rect_memo;
            Color currentcolor;
            // Starts from the owner's current solid color, or from the buffered color when the
            // area is showing an image.
            if( model.Fill.GetType() == typeof(SolidColorBrush) )
            {
                currentcolor = ((SolidColorBrush) model.Fill).Color;
            }
            else
            {
                currentcolor = tabvalues[IsTab(TabType.TITLE) ? 0 : 1].color;
            }

            var target = IsTab(TabType.TITLE) ? owner.topbar : owner.rect_memo;
            // Background mode with a shape target, so each picker update sets the owner's title
            // bar or memo rectangle Fill.
            ColorPickerInit( target, null, false );
            picker.SetTargetColorUpdate( currentcolor, ColorPickerUPColor );
            // Modal; picker updates reach the owner through the ColorPickerUPColor callback while
            // it is open.
            picker.ShowDialog();

            // After the dialog, the edit box copies whatever color the owner ended with.
            rect_color.Fill = new SolidColorBrush( ((SolidColorBrush)model.Fill).Color );
        }
        // 画像選択をクリック
        void Event_clickImage()
        {
            ImageFileDialog();
        }
        void ImageFileDialog()
        {
            // ファイルダイアログ用
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = "画像ファイルを選択";
            openFileDialog.Filter = "画像ファイル|*.png;*.jpg;*.gif;*.bmp;*.tiff;";
            // ダイアログを表示する
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen file is stored relative to the application's root path, and that
                // relative form goes into the text box and the theme.
                SetImage(MyWork.ToRelativePath(App.GetRootRootPath(), openFileDialog.FileName));
            }
            // リソースを解放
            openFileDialog.Dispose();
            openFileDialog = null;
            // Runs a full garbage collection after the dialog is disposed.
            GC.Collect();
        }
        public void SetImage(String path)
        {
            textBox_image_path.Text = path;
            SetImage(path, rect_image, true, false, GetTiling(), slider_alpha.Value, owner);
            if (IsTab(TabType.TITLE))
                SetImage(path, owner.topbar, false, false, GetTiling(), slider_alpha.Value, owner);
            else
                SetImage(path, owner.rect_memo, false, true, GetTiling(), slider_alpha.Value, owner);
        }
        /// <summary>
        /// Loads the file and paints the target. Any animation already running on the owner is
        /// disposed first, so only one AnimatedGif is active per window.
        /// </summary>
        static public void SetImage(String path, Object targetobject,
            bool forEdit, bool memo, TileMode tile, double alpha, MainWindow w)
        {
            ImageSource img = null;
            AnimatedGif gif = null;
            if (w.gif != null)
            {
                w.gif.Dispose();
                w.gif = null;
            }
            // The extension test ignores case, so ".GIF" is also loaded as an animation; every
            // other file goes through the static image loader.
            if (System.IO.Path.GetExtension(path).Equals(".gif", StringComparison.OrdinalIgnoreCase))
            {
                gif = new AnimatedGif(path);
                w.gif = gif;
            }
            else
            {
                img = MyWork.LoadImageForBlueStickyNote(path);
            }
            ThemeEdit.SetImage(img, targetobject, gif, forEdit, memo, tile, alpha, w);
        }
        /// <summary>
        /// Builds an ImageBrush from the still image or the current gif frame and assigns it, with
        /// the opacity, to a RichTextBox background or a Rectangle fill.
        /// </summary>
        static void SetImage(ImageSource img, Object o, AnimatedGif gif, bool forEdit, bool memo, 
            TileMode tile, double alpha, MainWindow w)
        {
            var t = o.GetType();
            // The width and height are saved here and written back at the end, so changing the
            // brush leaves the owner window at its size.
            double bw = w.Width;
            double bh = w.Height;

            ImageBrush ib;
            if (img != null)
            {
                ib = new ImageBrush(img);
                // Nearest-neighbour mode is turned on for gifs and off for still images.
                w.OnNearestMode(false);
            }
            else
            {
                ib = new ImageBrush(gif.GetImg());
                img = gif.GetImg();
                w.OnNearestMode(true);
            }
            // Edit previews skip tiling, so the small image box shows one copy.
            if (!forEdit) ThemeEdit.SetTile(ib, tile);
            // With forEdit true and tile on, TileMode becomes None and Stretch keeps the brush
            // default of Fill; with tile off the image fills the area uniformly and is cropped.
            if (tile != TileMode.Tile || forEdit) ib.TileMode = TileMode.None;
            if (tile != TileMode.Tile) ib.Stretch = Stretch.UniformToFill;

            // The brush is passed to the gif object so that object can drive its frames.
            if (gif != null) gif.SetAnime(ib);

            // Matches the exact runtime type only, so subclasses of these controls get no brush.
            // The old brush's image is released first; when the old background isn't an ImageBrush
            // the cast throws and is ignored.
            if (t == typeof(System.Windows.Controls.RichTextBox))
            {
                // メモリーリークの懸念を解消したけど効果の程？
                try
                {
                    ((ImageBrush)((RichTextBox)o).Background).ImageSource = null;
                }
                catch (Exception)
                {
                }
                GC.Collect();

                ((RichTextBox)o).Background = ib;
                ((RichTextBox)o).Opacity = alpha;
            }
            else if (t == typeof(System.Windows.Shapes.Rectangle))
            {
                // メモリーリークの懸念を解消したけど効果の程？
                try
                {
                    ((ImageBrush)((Rectangle)o).Fill).ImageSource = null;
                }
                catch (Exception)
                {
                }
                GC.Collect();

                ((Rectangle)o).Fill = ib;
                ((Rectangle)o).Opacity = alpha;
            }

            // Restores the size captured at the start.
            w.Width = bw;
            w.Height = bh;
        }
        // img path入力完了でイベント
        private void Event_textboxImagepath()
        {
        }
        // 画像選択ボタン
        void Event_buttonImagepath()
        {
            ImageFileDialog();
        }
        // タイリング、クリックされた
        void Event_checkTiling()
        {
            // When the owner is painted with a solid color the ImageBrush cast throws and the
            // change is ignored, so tiling only shows once an image is set.
            try
            {
                if (IsTab(TabType.TITLE))
                    SetTile( (ImageBrush)owner.topbar.Fill, GetTiling());
                else
                    SetTile((ImageBrush)owner.rect_memo.Fill, GetTiling());
            }
            catch (Exception)
            {
                // 執行タイミングの都合で起きる
            }
        }
        /// <summary>
        /// Maps the checkbox to Tile or None, which are the only two modes this window produces.
        /// </summary>
        TileMode GetTiling()
        {
            return checkBox_tile.IsChecked.Value ? TileMode.Tile : TileMode.None;
        }
        /// <summary>
        /// Tiling draws one copy per image pixel size: a 64×32 image gives 64×32 tiles in absolute
        /// units. Non-bitmap sources throw on the cast, and the exception is ignored.
        /// </summary>
        static void SetTile(ImageBrush ib, TileMode tile)
        {
            try
            {
                if (tile == TileMode.Tile)
                {
                    ib.Stretch = Stretch.Fill;
                    ib.TileMode = TileMode.Tile;
                    // Absolute units make the viewport size device-independent pixels instead of a
                    // fraction of the filled area.
                    ib.ViewportUnits = BrushMappingMode.Absolute;
                    ib.Viewport = new Rect(0, 0,
                        ((BitmapSource)ib.ImageSource).PixelWidth,
                        ((BitmapSource)ib.ImageSource).PixelHeight);
                }
                else
                {
                    // Clearing the viewport values returns the brush to its default mapping after
                    // tiling was used.
                    ib.Stretch = Stretch.UniformToFill;
                    ib.TileMode = TileMode.None;
                    ib.ClearValue(TileBrush.ViewportProperty);
                    ib.ClearValue(TileBrush.ViewportUnitsProperty);
                }
            }
            catch (Exception)
            {
                // 執行タイミングの都合で起きる
            }
        }
        // 不透明度変更
        void Event_sliderAlpha()
        {
            // Opacity changes the whole title bar or memo rectangle, which also covers a solid
            // color fill.
            if (IsTab(TabType.TITLE))
                owner.topbar.Opacity = slider_alpha.Value;
            else
                owner.rect_memo.Opacity = slider_alpha.Value;
        }
        // フォント切替
        void Event_listboxFont()
        {
            if (listBox_font.SelectedIndex < 0) return;

            // Uses the FontFamily kept on the list item, not its displayed text.
            var font = ((ListBoxItem)listBox_font.SelectedItem).FontFamily;

            if (IsTab(TabType.TITLE))
            {
                owner.textBox_title.FontFamily = font;
                return;
            }

            // Sets the box default and also applies the font to all existing text, since text
            // already styled keeps its own font otherwise; the whole document is left selected.
            owner.richTextBox.FontFamily = font;
            owner.richTextBox.SelectAll();
            owner.richTextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, font);
        }
        // フォント色をクリック
        void Event_clickFontColor()
        {
            // Same placement as the background picker; each branch reads the current text color,
            // opens the picker in foreground mode on the owner's text control, then copies the
            // final color into the font color box.
            var picker = new ColorPicker();
            picker.Left = Left + 20;
            picker.Top = Top + 20;


            // 執行元がリッチテキストかテキストボックスによって以下を切替
            if (IsTab(TabType.TITLE))
            {
                var currentcolor = ((SolidColorBrush)owner.textBox_title.Foreground).Color;
                ColorPickerInit( null, owner.textBox_title, true );
                picker.SetTargetColorUpdate( currentcolor, ColorPickerUPColor );
                picker.ShowDialog();

                // Assumes the title foreground is still a SolidColorBrush after the dialog.
                rect_fontcolor.Fill = new SolidColorBrush(((SolidColorBrush)owner.textBox_title.Foreground).Color);
            }
            else
            {
                var currentcolor = ((SolidColorBrush)owner.richTextBox.Foreground).Color;
                ColorPickerInit( null, owner.richTextBox, true );
                picker.SetTargetColorUpdate( currentcolor, ColorPickerUPColor );
                picker.ShowDialog();

                rect_fontcolor.Fill = new SolidColorBrush(((SolidColorBrush)owner.richTextBox.Foreground).Color);
            }
        }
        // フォント・サイズ変更
        void Event_textboxFontSize()
        {
            // テキストボックスに入力された文字列を整数値に変換
            int size = 0;
            // Non-numeric text, including an empty box while typing, is ignored.
            try
            {
                size = int.Parse(textBox_font_size.Text);
            }
            catch (Exception)
            {
                return;
            }
            // Zero and negatives are ignored and 1 to 4 are raised to 5, so "3" gives 5.
            if (size < 1) return;
            if (size < 5) size = 5;

            if (IsTab(TabType.TITLE))
            {
                // The title caps at 17, so "20" gives 17 on the title tab but stays 20 on the memo
                // tab.
                if (size > 17)
                    size = 17;
                owner.textBox_title.FontSize = size;
                return;
            }

            owner.richTextBox.FontSize = size;
            owner.richTextBox.SelectAll();
            // Applied to all memo text as a double, as the property expects, so runs with their
            // own size change too.
            owner.richTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, (double)size);
        }
        // 内蔵アイコン変更イベント
        void Event_comboSystemIcon()
        {
            // The combo's item order must match the SysIcon enum, since the index is cast
            // directly.
            owner.Theme_systemicon((ThemeData.SysIcon)comboBox_systemicon.SelectedIndex);
        }
        // 消せないテーマにする
        void Event_checkDel()
        {
        }
        // テーマ名が変わった
        void Event_textboxThemeName()
        {

        }
        // テーマメモが変わった
        void Event_textboxThemeMemo()
        {

        }
        void ColorPickerInit( Shape shape, Control control, bool foreground )
        {
            // These three fields stay set until the next init, so the callback below always
            // targets the most recently opened picker.
            colorPicker_shape = shape;
            colorPicker_control = control;
            colorPicker_foreground = foreground;
        }
        /// <summary>
        /// Called by the picker on each update with a fresh brush.
        /// </summary>
        void ColorPickerUPColor( Color color )
        {
            SolidColorBrush scb = new SolidColorBrush( color );

            if( colorPicker_shape != null ) colorPicker_shape.Fill = scb;

            // Foreground mode sets the control's text color; background mode sets its Background
            // instead.
            if (colorPicker_foreground)
            {
                if (colorPicker_control != null)
                {
                    colorPicker_control.Foreground = scb;
                    try
                    {
                        // For a RichTextBox the color is also applied to all existing text. For a
                        // plain TextBox the cast throws and only Foreground is changed.
                        RichTextBox rtb = (RichTextBox)colorPicker_control;
                        rtb.SelectAll();
                        rtb.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, scb);
                    }
                    catch (Exception)
                    {
                        // リッチテキストボックスじゃない時
                    }
                }
            }
            else
            {
                if( colorPicker_control != null ) colorPicker_control.Background = scb;
            }
        }
        /// <summary>
        /// Picks the family's name in the current culture's language tag.
        /// </summary>
        object FontConvertToLocalLanguage(FontFamily f)
        {
            // 現在のカルチャの言語
            var currentLang = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
            // With no entry for that language, FirstOrDefault gives a pair with a null Value, so
            // the family Source is used.
            return f.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value ?? f.Source;
        }
        string GetObjectName(object objectForName)
        {
            String name = "";
            if (objectForName is Control)
            {
                name = ((Control)objectForName).Name;
            }
            else if (objectForName is Shape)
            {
                name = ((Shape)objectForName).Name;
            }
            return name;
        }
        // コントロール名からオブジェクトを返す。
        public T GetChild<T>(Visual parent, string name)
        {
            // Searches only the direct visual children of the parent, not deeper levels, and
            // returns default(T) when no name matches.
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                object child = VisualTreeHelper.GetChild(parent, i);
                String childName = "";
                if (child is Control)
                {
                    childName = ((Control)child).Name;
                }
                else if (child is Shape)
                {
                    childName = ((Shape)child).Name;
                }
                // Returns the first child with the exact, case-sensitive name; controls with an
                // empty Name match an empty search name.
                if (name.Equals(childName)) return (T)child;
            }
            return default(T);
        }

        /// <summary>
        /// One tab's edit state, held between tab switches and copied into an Area on save.
        /// </summary>
        class TabValue
        {
            public Color color;
            public ImageBrush imgbrush;
            public String img_path;
            public bool tile;
            public FontFamily font;
            public Color font_color;
            public int font_size;

            /// <summary>
            /// New buffers default to color mode and full opacity (1).
            /// </summary>
            public bool color_on = true;
            public double alpha = 1;
        }

        /// <summary>
        /// Static, so IsOK can be read after the window has closed; each new editor resets it to
        /// CANCEL.
        /// </summary>
        static MyWork.WindowCloseType windowCloseT;
        // ウィンドウを閉じられるか？
        public static bool IsOK()
        {
            // Lets the caller check, after the dialog closes, whether OK was pressed.
            return windowCloseT == MyWork.WindowCloseType.OK;
        }
        // OKボタン
        private void button_Copy1_Click(object sender, RoutedEventArgs e)
        {
            // Set before closing so CloseTask sees OK and does not undo the preview.
            windowCloseT = MyWork.WindowCloseType.OK;
            Save();
            End();
        }
        // 編集を値の値のテーマに保存
        void Save()
        {
            // Writes into the static copy, which GetEditTheme then returns.
            EditDataToTheme( theme );

            // A new file name is made for new themes and for copies without one; otherwise the
            // existing file is overwritten.
            if (newTheme || theme.filename == null || theme.filename.Length < 1)
            {
                // 新しいテーマファイル名を作成
                theme.filename = SaveTool.MakeThemeFileName();
            }
            // The owner's settings are pointed at the saved file's name.
            owner.save_sys.theme = theme.filename;

            // 編集したテーマを作成したテーマに反映. 保存。
            App.save.SaveTheme(theme);
        }
        // すべてのタブの値を値のテーマに反映する。
        void EditDataToTheme( ThemeData t )
        {
            // 今表示されているタブの値を保存しておく
            SaveTabValue( GetActiveTab() );

            // The active tab's controls were never saved by a tab switch, so they are stored
            // first; then each area takes its buffer, with colors turned into hex text and the
            // font stored by its Source name.
            for (int i = 0; i < t.area.Length; i++)
            {
                Area a = t.area[i];
                TabValue tv = tabvalues[i];

                a.color = tv.color_on;
                a.color_color = MyWork.ColorToHex(tv.color);
                a.path_image = tv.img_path;
                a.tile = tv.tile;
                a.alpha = tv.alpha;
                a.font = tv.font.Source;
                a.font_color = MyWork.ColorToHex(tv.font_color);
                a.font_size = tv.font_size;
            }
            t.systemicon = (ThemeData.SysIcon)comboBox_systemicon.SelectedIndex;
            t.cannot_del = checkBox_canot_del.IsChecked.Value;
            t.theme_name = textBox_theme_name.Text;
            t.theme_memo = textBox_theme_memo.Text;
        }
        // キャンセルボタン
        private void button_Copy2_Click(object sender, RoutedEventArgs e)
        {
            // Marks cancel, then restores the owner; closing runs CloseTask, which restores it
            // again because the state is still CANCEL.
            windowCloseT = MyWork.WindowCloseType.CANCEL;
            ReturnTheme( );
            End();
        }
        // 画面に反映されているテーマを元に戻す。
        void ReturnTheme(  )
        {
            // The static copy is unchanged until Save, so reapplying it returns the owner to the
            // theme as it was when the editor opened.
            owner.EnableTheme( theme );
        }
        // 終了
        void End()
        {
            Close();
        }
        // ウィンドウが閉じられる前のタスク
        void CloseTask()
        {
            // Blocks the tab-change handler before the window is torn down.
            closenow = true;
            if (windowCloseT == MyWork.WindowCloseType.CANCEL)
            {
                ReturnTheme();
            }
        }
        // 画像枠内へドラッグ＆ドロップ
        private void rect_image_Drop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is used.
            string[] pathes = (string[])e.Data.GetData(DataFormats.FileDrop);
            // A drop that has no file list is ignored.
            if (pathes == null || pathes[0] == null) return;
            String ext = System.IO.Path.GetExtension(pathes[0]).ToLower();
            // The extension is lowercased before this check, so ".PNG" is accepted; any other type
            // is ignored.
            if ( !ext.Equals(".jpg") && !ext.Equals(".jpeg") && !ext.Equals(".png") && !ext.Equals(".bmp") 
                && !ext.Equals(".gif") && !ext.Equals(".tif") && !ext.Equals(".tiff") ) return;
            SetImage(MyWork.ToRelativePath(App.GetRootRootPath(), pathes[0]));
        }
    }
}
