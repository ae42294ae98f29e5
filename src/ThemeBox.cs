/*
 * Fills a list box with one row per saved theme and lets the user apply, edit, create, delete and
 * reorder themes. Init loads the themes, orders them by a tab-separated filename list saved
 * earlier, and builds a row for each through MakeBar. Each row is a GridEx that carries its theme
 * and its current position, which UpListBoxIndex renumbers after every move or delete. The owner
 * window's current theme picks the selected row, and OK writes the row order back to the same list
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace BlueStickyNote
{
    internal class ThemeBox
    {
        private Config config;
        private MainWindow owner;
        private ListBox listBox;
        private Button button_new;
        /// <summary>
        /// Themes in the order first shown; OpenEditWindow appends newly created themes to it.
        /// </summary>
        private List<ThemeData> l_theme = new List<ThemeData>();

        public ThemeBox(ListBox listbox, Button newthemeButton, Config config, MainWindow owner)
        {
            this.listBox = listbox;
            this.button_new = newthemeButton;
            this.config = config;
            this.owner = owner;
            Init();
        }

        /// <summary>
        /// Persists the current row order so the next Init shows the themes in that order.
        /// </summary>
        public void OK()
        {
            SaveListOrder();
        }

        public void Init()
        {
            List<ThemeData> list = config.savetool.LoadAllTheme();
            string[] sorts = null;
            // The saved order is read only if the list file exists; otherwise sorts stays null and
            // the themes keep the order LoadAllTheme returns.
            if (MyWork.IsFile(SaveTool.GetPathOfThemeSysFileList()))
            {
                sorts = MyWork.LoadText(SaveTool.GetPathOfThemeSysFileList()).Split('\t');
            }
            l_theme.Clear();
            // Moves each theme named in the saved order from list into l_theme, and a filename
            // listed twice matches only once because the first match is removed. Example: saved
            // "b\ta" with loaded [a, b, c] gives l_theme [b, a] and leaves [c].
            if (sorts != null)
            {
                foreach (string str in sorts)
                {
                    foreach (ThemeData re in list)
                    {
                        if (str.Equals(re.filename))
                        {
                            l_theme.Add(re);
                            // Removing inside the foreach works only because break leaves the
                            // inner loop at once, before the enumerator advances again.
                            list.Remove(re);
                            break;
                        }
                    }
                }
            }
            // Themes missing from the saved order go after the ordered ones.
            foreach (ThemeData td in list)
            {
                l_theme.Add(td);
            }

            button_new.Click += button_Click;

            // Stays -1 when no theme matches the owner's, which leaves the list box with no
            // selection.
            int i_check = -1;

            for (int i = 0; l_theme != null && i < l_theme.Count; i++)
            {
                ThemeData data = l_theme[i];
                if (owner.theme != null && data.filename.Equals(owner.theme.filename))
                {
                    i_check = i;
                }
                MakeBar(data, i);
            }
            listBox.SelectedIndex = i_check;
            listBox.ScrollIntoView(listBox.SelectedItem);
        }

        /// <summary>
        /// Builds one row for theme t at list position i, kept in grid.listIndex: a background from
        /// the theme, a title label and up/down buttons, with mouse handlers that apply, edit or
        /// delete the theme.
        /// </summary>
        private void MakeBar(ThemeData t, int i)
        {
            GridEx grid = new GridEx();
            grid.Width = 145;
            grid.Height = 20;
            grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.Margin = new Thickness(0, 0, 0, 0);
            SetBackOfBar(t, grid);

            grid.listIndex = i;
            grid.theme = t;
            grid.MouseDown += (o, e) =>
            {
                // Sets the row's Canvas.Top attached value to 5 less than its current value on
                // every button press.
                Canvas.SetTop(grid, Canvas.GetTop(grid) - 5);
            };
            // Right-click edits, except for built-in themes; the theme is applied first so the
            // owner shows it while editing.
            grid.MouseRightButtonUp += (o, e) =>
            {
                if (IsDefaultTheme(grid.theme))
                {
                    System.Windows.Forms.MessageBox.Show("このテーマは編集できません");
                    return;
                }
                EnabledTheme(grid.theme);
                OpenEditWindow(grid.theme, false);
            };
            // Both MouseDown handlers run on each press. A left click applies the theme, while
            // Ctrl plus left click or a middle click asks to delete it.
            grid.MouseDown += (o, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        DeleteTheme(grid);
                    }
                    else
                    {
                        EnabledTheme(grid.theme);
                    }
                }
                else if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    DeleteTheme(grid);
                }
            };

            grid.ToolTip = "【左クリック】適用　【右クリック】編集　【中クリック】削除";
            listBox.Items.Add(grid);

            Label label = new Label();
            label.Name = "label_title";
            SetTitleOfBar(t, label);
            label.HorizontalAlignment = HorizontalAlignment.Stretch;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Height = 30;
            // The 42-pixel right margin keeps the title clear of the two 18-pixel buttons placed
            // at right margins 22 and 2.
            label.Margin = new Thickness(0, 0, 42, 0);

            Button up = new Button();
            up.Content = "↑";
            up.HorizontalAlignment = HorizontalAlignment.Right;
            up.Width = 18;
            up.Height = 18;
            up.VerticalAlignment = VerticalAlignment.Center;
            up.Margin = new Thickness(0, 0, 22, 0);
            up.Click += (o, e) =>
            {
                // Uses the row's stored position, so it relies on UpListBoxIndex having renumbered
                // rows after the last change. Example: a row at 2 is removed and reinserted at 1,
                // then all rows are renumbered.
                if (grid.listIndex <= 0)
                {
                    return;
                }
                listBox.Items.Remove(grid);
                listBox.Items.Insert(grid.listIndex - 1, grid);

                UpListBoxIndex();
            };

            Button down = new Button();
            down.Content = "↓";
            down.HorizontalAlignment = HorizontalAlignment.Right;
            down.Width = 18;
            down.Height = 18;
            down.VerticalAlignment = VerticalAlignment.Center;
            down.Margin = new Thickness(0, 0, 2, 0);
            down.Click += (o, e) =>
            {
                // The last row cannot move down. Example with 4 rows: a row at 1 is removed,
                // leaving 3, and reinserted at 2, after the row that was below it.
                if (grid.listIndex >= listBox.Items.Count - 1)
                {
                    return;
                }
                listBox.Items.Remove(grid);
                listBox.Items.Insert(grid.listIndex + 1, grid);

                UpListBoxIndex();
            };

            grid.Children.Add(label);
            grid.Children.Add(up);
            grid.Children.Add(down);
        }

        private void DeleteTheme(GridEx grid)
        {
            // Built-in themes are refused; others are deleted from storage and their row removed
            // only after the user answers Yes.
            if (IsDefaultTheme(grid.theme))
            {
                System.Windows.Forms.MessageBox.Show("このテーマは削除できません");
                return;
            }
            if (System.Windows.Forms.MessageBox.Show(grid.theme.theme_name + " を削除しますか？", "", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                config.savetool.DeleteTheme(grid.theme);
                listBox.Items.Remove(grid);
                // Renumbers rows so the up/down buttons of the rows below the removed one use
                // correct positions.
                UpListBoxIndex();
            }
        }

        /// <summary>
        /// Sets each row's listIndex to its actual position in the list box; every item must be a
        /// GridEx or the cast throws.
        /// </summary>
        private void UpListBoxIndex()
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                ((GridEx)listBox.Items[i]).listIndex = i;
            }
        }

        /// <summary>
        /// The row background follows the theme's IMAGE area: its solid color when the color flag
        /// is set, otherwise check.gif from the theme data folder tiled in 32 by 32 pixel cells.
        /// </summary>
        private void SetBackOfBar(ThemeData t, Grid grid)
        {
            if (t.area[(int)ThemeData.AreaType.IMAGE].color)
            {
                grid.Background = (Brush)new SolidColorBrush(MyWork.HexToColor(t.area[(int)ThemeData.AreaType.IMAGE].color_color));
            }
            else
            {
                System.Windows.Media.ImageBrush brush = new System.Windows.Media.ImageBrush(MyWork.LoadImageForBlueStickyNote(SaveTool.GetPathOfDataTheme() + "check.gif"));
                brush.TileMode = TileMode.Tile;
                brush.Stretch = Stretch.UniformToFill;
                brush.Viewport = new System.Windows.Rect(0, 0, 32, 32);
                brush.ViewportUnits = BrushMappingMode.Absolute;
                grid.Background = (Brush)brush;
            }
        }

        /// <summary>
        /// Finds the row's label by the name MakeBar gives it and updates it.
        /// </summary>
        private void SetTitleOfBar(ThemeData t, Grid g)
        {
            SetTitleOfBar(t, MyWork.GetChildByName<Label>(g, "label_title"));
        }

        private void SetTitleOfBar(ThemeData t, Label label)
        {
            label.Content = t.theme_name;
            label.FontFamily = new System.Windows.Media.FontFamily(t.area[(int)ThemeData.AreaType.IMAGE].font);
            // The font color is applied only with a solid background; otherwise the label keeps
            // its current foreground.
            if (t.area[(int)ThemeData.AreaType.IMAGE].color)
            {
                label.Foreground = (Brush)new SolidColorBrush(MyWork.HexToColor(t.area[(int)ThemeData.AreaType.IMAGE].font_color));
            }
        }

        /// <summary>
        /// The new-theme button starts the editor from the owner's current theme.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            OpenEditWindow(owner.theme, true);
        }

        /// <summary>
        /// Shows the editor modally, then reads its result through ThemeEdit's static IsOK and
        /// GetEditTheme, so these are read only after ShowDialog returns. A new theme gets a row at
        /// the end; an edited theme is copied into the existing ThemeData object, so rows and
        /// windows holding that object see the change.
        /// </summary>
        private void OpenEditWindow(ThemeData theme, bool newTheme)
        {
            ThemeEdit editWindow = new ThemeEdit(owner, theme, newTheme);
            editWindow.Left = owner.Left + 20;
            editWindow.Top = owner.Top + 20;
            SelfConfig.SetTopmost(editWindow, owner.save_sys, owner.savetool.sys);
            editWindow.ShowDialog();
            if (ThemeEdit.IsOK())
            {
                if (newTheme)
                {
                    l_theme.Add(ThemeEdit.GetEditTheme());
                    MakeBar(l_theme[l_theme.Count - 1], listBox.Items.Count);
                }
                else
                {
                    theme.SetThemeData(ThemeEdit.GetEditTheme());

                    Grid g = null;
                    // Finds the row by reference, which works because SetThemeData changed the
                    // theme in place rather than replacing it.
                    foreach (GridEx item in listBox.Items)
                    {
                        if (item.theme == theme)
                        {
                            g = item;
                            break;
                        }
                    }

                    SetTitleOfBar(theme, g);
                    SetBackOfBar(theme, g);

                    // Every open window whose saved theme filename matches re-applies the edited
                    // theme.
                    foreach (MainWindow f in MainWindow.list_f)
                    {
                        if (f.save_sys.theme.Equals(theme.filename))
                        {
                            f.EnableTheme(theme);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the theme to the owner window and records it as the owner's current theme, which
        /// Init uses for the selection and the new-theme button uses as its starting point.
        /// </summary>
        private void EnabledTheme(ThemeData theme)
        {
            owner.EnableTheme(theme);
            owner.theme = theme;
        }

        public void SaveListOrder()
        {
            // Writes each row's filename followed by a tab, in row order, which is the format Init
            // splits on.
            string s = "";
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                GridEx g = (GridEx)listBox.Items[i];
                s = s + g.theme.filename + "\t";
            }
            MyWork.SaveText(SaveTool.GetPathOfThemeSysFileList(), s);
        }

        /// <summary>
        /// Built-in themes are those whose filename is one of these names plus .btheme; they cannot
        /// be edited or deleted here.
        /// </summary>
        private bool IsDefaultTheme(ThemeData t)
        {
            string[] array = new string[] {
                "20170321080826833",
                "20170319015612291",
                "20170321084711412",
                "20170321083024702",
                "20170321081905041",
                "default",
                "20170319020132744",
                "20170319015337324",
                "20170319020632020",
                "20170319021543842"
            };

            foreach (string s in array)
            {
                if ((s + ".btheme").Equals(t.filename))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
