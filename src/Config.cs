using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace BlueStickyNote
{
    /// <summary>
    /// What the settings windows do: each change is set in save, the same object as savetool.sys,
    /// and applied at once to every open note.
    /// </summary>
    public class Config
    {
        public SaveDataOfSystem save;
        public SaveTool savetool;

        private const string RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RUN_NAME = "BlueStickyNote";

        #region スタートアップ（レジストリ）
        public void RegisterStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                key.SetValue(RUN_NAME, "\"" + Environment.ProcessPath + "\"");
            }
            save.startup = true;
        }
        public void RemoveStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                key.DeleteValue(RUN_NAME, false);
            }
            save.startup = false;
        }
        #endregion

        #region 全付箋に反映
        /// <summary>
        /// Every open note: text, to-do and image.
        /// </summary>
        private static List<Window> GetAllNote()
        {
            List<Window> list = new List<Window>(MainWindow.list_f);
            list.AddRange(TodoWindow.l_todowindow);
            list.AddRange(ImageWindow.l_imgwindow);
            list.RemoveAll(w => w == null || !w.IsLoaded);
            return list;
        }
        public void ChangeWindowTopmost(bool on)
        {
            save.topmost = on;
            foreach (Window w in GetAllNote()) { w.Topmost = on; }
        }
        public void TooltipOn(bool on)
        {
            save.tooltip = on;
            foreach (Window w in GetAllNote()) { MainWindow.ToolTipHide(!on, w); }
        }
        public void TaskbarOn(bool on)
        {
            save.taskbar = on;
            foreach (Window w in GetAllNote()) { w.ShowInTaskbar = on; }
        }
        #endregion

        #region グリッド
        public void SetGridMove(bool? on, int size)
        {
            save.grid_move_on = on == true;
            save.grid_move = size;
        }
        public void SetGridSize(bool? on, int size)
        {
            save.grid_size_on = on == true;
            save.grid_size = size;
        }
        public void SetGridPadding(int padding)
        {
            save.grid_padding = padding;
        }
        #endregion

        #region アラーム音
        public void SetAlarm(string name)
        {
            save.alarmFileName = name;
            savetool.SaveSys();
        }
        public void SetAlarmOfToDo(string name)
        {
            save.alarmFileNameOfToDo = name;
            savetool.SaveSys();
        }
        /// <summary>
        /// Lists the sound files by name. h is taken off while the list is filled, so it sees only
        /// later changes, and is hooked once even though the XAML wires it too.
        /// </summary>
        public static void MakeComboBoxOfAlarm(ComboBox c, string selectedName, SelectionChangedEventHandler h)
        {
            c.SelectionChanged -= h;
            c.Items.Clear();
            foreach (string file in Directory.GetFiles(SaveTool.GetPathOfDataSound()))
            {
                c.Items.Add(Path.GetFileName(file));
            }
            c.SelectedItem = selectedName;
            c.SelectionChanged += h;
        }
        #endregion

        /// <summary>
        /// Closes every note, each saving as it closes, then ends the program.
        /// </summary>
        public void ApplicationExit()
        {
            foreach (Window w in MainWindow.list_f.ToArray())
            {
                w.Close();
            }
            App.Close();
        }
    }
}
