using System;
using System.IO;
using System.Windows;

namespace BlueStickyNote
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// The program starts here: it loads the settings and every saved note. It ends through Close,
    /// when the last text note closes or an Exit button is pressed.
    /// </summary>
    public partial class App : Application
    {
        public static Config config;
        public static SaveTool save;
        public static MainWindow mainform;
        public static MyTimerSys timerSys;

        /// <summary>
        /// Beside the exe; it holds the data folder chosen in ConfigWindow.
        /// </summary>
        private const string PATH_DATA_FILE = "DataPath.sys";
        private const string ERROR_FILE = "Error.log";
        private static string data_path;
        private static bool closed;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Relative image paths are read from the program's folder.
            Directory.SetCurrentDirectory(GetRootRootPath());

            save = new SaveTool();
            save.LoadSys();
            // ConfigWindow edits config.save and saves through savetool, so both are the same object.
            config = new Config() { save = save.sys, savetool = save };
            timerSys = new MyTimerSys();

            mainform = new BlueStickyNote.MainWindow(true, config, save);

            bool note = save.LoadAllNote(mainform);
            save.LoadAllTodoNote();
            save.LoadAllImageNote();
            // A text note is always there, since the program ends when its last text note closes.
            if (!note)
            {
                AddButton(BlueStickyNote.MainWindow.NoteType.NOTE, mainform, save, config);
            }
        }

        /// <summary>
        /// 付箋を追加する（＋ボタン）
        /// </summary>
        public static void AddButton(BlueStickyNote.MainWindow.NoteType type, Window w, SaveTool st, Config c)
        {
            switch (type)
            {
                case BlueStickyNote.MainWindow.NoteType.NOTE:
                    BlueStickyNote.MainWindow.MakeNewWindow(w);
                    break;
                case BlueStickyNote.MainWindow.NoteType.TODO:
                    TodoWindow.MakeWindow(w, st, true, c);
                    break;
                case BlueStickyNote.MainWindow.NoteType.IMAGE:
                    ImageWindow.MakeNewWindow(w, st, true, c);
                    break;
            }
        }

        /// <summary>
        /// Ends the program once; the to-do and image notes still open are closed first, so each
        /// saves.
        /// </summary>
        public static void Close()
        {
            if (closed) { return; }
            closed = true;

            TodoWindow.AllWindowClose();
            ImageWindow.AllWindowClose();
            Current.Shutdown();
        }

        #region パス
        /// <summary>
        /// The program's own folder.
        /// </summary>
        public static string GetRootRootPath()
        {
            return AppContext.BaseDirectory;
        }

        /// <summary>
        /// The data folder that holds Save/ and Data/: the one chosen in ConfigWindow while it is
        /// still valid, else the program's own folder.
        /// </summary>
        public static string GetRootPath()
        {
            if (data_path == null)
            {
                string file = Path.Combine(GetRootRootPath(), PATH_DATA_FILE);
                data_path = file.IsFile() ? MyWork.LoadText(file) : "";
            }
            return SaveTool.CheckDataFolder(data_path) ? data_path : GetRootRootPath();
        }

        /// <summary>
        /// Called at every keystroke of the data folder box, so a path that is not a data folder
        /// is ignored.
        /// </summary>
        public static void SavePathData(string path)
        {
            if (!SaveTool.CheckDataFolder(path)) { return; }
            data_path = path;
            MyWork.SaveText(Path.Combine(GetRootRootPath(), PATH_DATA_FILE), path);
        }
        #endregion

        /// <summary>
        /// Called from catch blocks, so it never throws.
        /// </summary>
        public static void AddErrorFile(string text)
        {
            try
            {
                File.AppendAllText(Path.Combine(GetRootPath(), ERROR_FILE), DateTime.Now + " " + text + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
