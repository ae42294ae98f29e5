using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;

namespace BlueStickyNote
{
    public class SaveTool
    {
        /// <summary>
        /// Folder name used by GetPathOfSaveRoot; CheckDataFolder tests the literal "Save" instead.
        /// </summary>
        public static string PATH_ROOT = "Save";

        /// <summary>
        /// Default instance that stays in use when LoadSys finds no system file.
        /// </summary>
        public SaveDataOfSystem sys = new SaveDataOfSystem();
        public List<NoteSet> notes;
        /// <summary>
        /// Parallel to cache_theme_name: entry i of one belongs with entry i of the other.
        /// </summary>
        private List<ThemeData> cache_theme = new List<ThemeData>();
        private List<string> cache_theme_name = new List<string>();


        /************************/
        /* パス群                  */
        /************************/
        public static string GetPathOfData()
        {
            // The trailing slash lets the other path helpers append subfolders and file names with
            // plain concatenation.
            return Path.Combine(App.GetRootPath(), "Data/");
        }
        public static bool CheckDataFolder(String path)
        {
            // Null is mapped to an empty string, which Directory.Exists reports as absent, so null
            // yields false.
            var p = path ?? "";
            if (!Directory.Exists(p)) { return false; }
            if (!Directory.Exists(Path.Combine(p, "Save"))) { return false; }
            if (!Directory.Exists(Path.Combine(p, "Data"))) { return false; }

            return true;
        }
        public static string GetPathOfDataTheme()
        {
            return GetPathOfData() + "Theme/";
        }
        public static string GetPathOfDataSound()
        {
            return GetPathOfData() + "Sound/";
        }

        public static string GetPathOfSaveRoot()
        {
            return Path.Combine(App.GetRootPath(), PATH_ROOT + "/");
        }
        public static string GetPathOfSys()
        {
            return GetPathOfSaveRoot() + "Sys.sys";
        }
        public static string GetPathOfNote(DateTime makedate)
        {
            // Extensionless base path; the three helpers below add .noteb, .notet or .notes to it.
            return GetPathOfSaveRoot() + makedate.DateToString();
        }
        public static string GetPathOfNoteBody(DateTime makedate)
        {
            return GetPathOfNote(makedate) + ".noteb";
        }
        public static string GetPathOfNoteTitle(DateTime makedate)
        {
            return GetPathOfNote(makedate) + ".notet";
        }
        public static string GetPathOfNoteSys(DateTime makedate)
        {
            return GetPathOfNote(makedate) + ".notes";
        }
        public static string GetPathOfThemeSysFileList()
        {
            return GetPathOfSaveRoot() + "ThemeList.sys";
        }
        public static string GetPathOfThemeDirectory()
        {
            return GetPathOfSaveRoot() + "Theme/";
        }
        public static string GetPathOfTheme(string name)
        {
            // The extension is stripped and .btheme added, so "blue" and "blue.btheme" name the
            // same file.
            return GetPathOfThemeDirectory() + Path.GetFileNameWithoutExtension(name) + ".btheme";
        }

        public static string MakeThemeFileName()
        {
            return DateTime.Now.DateToString() + ".btheme";
        }
        public void SaveSys()
        {
            MyWork.SaveLitJson<SaveDataOfSystem>(GetPathOfSys(), sys);
        }
        public void LoadSys()
        {
            // With no file, the current sys object is kept.
            if (!GetPathOfSys().IsFile()) { return; }
            sys = MyWork.LoadLitJson<SaveDataOfSystem>(GetPathOfSys());
        }
        public void SaveNote(DateTime makedate, MainWindow w)
        {
            SaveNoteSys(makedate, w);
            SaveNoteText(makedate, w);
        }
        public void SaveNoteSys(DateTime makedate,SaveDataOfNote n)
        {
            MyWork.SaveLitJson<SaveDataOfNote>(GetPathOfNoteSys(makedate), n);
        }
        public void SaveNoteSys(DateTime makedate, MainWindow w)
        {
            w.EnableToSysData();
            MyWork.SaveLitJson<SaveDataOfNote>(GetPathOfNoteSys(makedate), w.save_sys);
        }
        public void SaveNoteText(DateTime makedate, MainWindow w)
        {
            w.richTextBox.SaveFile(GetPathOfNoteBody(makedate));
            w.textBox_title.SaveFile(GetPathOfNoteTitle(makedate));
        }

        public bool LoadAllNote(MainWindow w)
        {
            bool loaded = false;
            var dir = GetPathOfSaveRoot();
            // Only files directly in Save/ are scanned, not subfolders.
            var list = Directory.GetFiles(dir);

            for (int i = 0; i < list.Length; i++)
            {
                if (Path.GetExtension(list[i]).Equals(".noteb"))
                {
                    // For example "...\Save\abc.noteb" gives the stem "abc".
                    var paths = list[i].Split('\\');
                    var name = Path.GetFileNameWithoutExtension(paths[paths.Length - 1]);

                    // Stems shorter than two characters after trimming are skipped.
                    if (name.Trim().Length >= 2)
                    {
                        // Each qualifying body file adds one window. The result is true when at
                        // least one was added.
                        w.Add(name.StringToDate());
                        loaded = true;
                    }
                }
            }

            return loaded;
        }
        public void LoadNote(DateTime makedate, MainWindow w)
        {
            // Steps run in order: the theme name comes from save_sys, so sys data must load first.
            // An exception skips the remaining steps and is logged with the date.
            try {
                LoadNoteSys(makedate, w);
                LoadNoteText(makedate, w);
                LoadNoteTheme(w.save_sys.theme, w);
            } catch(Exception z)
            {
                App.AddErrorFile("note load error:" + z.ToString() + ":" + makedate.ToString());
            }

        }
        public void LoadNoteSys(DateTime makedate, MainWindow w)
        {
            // A missing .notes file leaves the window's current sys data untouched.
            if (!GetPathOfNoteSys(makedate).IsFile()) { return; }
            var data = MyWork.LoadLitJson<SaveDataOfNote>(GetPathOfNoteSys(makedate));
            w.EnableLoadSysData(data);
        }
        public void LoadNoteText(DateTime makedate, MainWindow w)
        {
            // Existence is checked only for the body file, which gates loading the title as well.
            if (!GetPathOfNoteBody(makedate).IsFile()) { return; }
            w.richTextBox.LoadFile(GetPathOfNoteBody(makedate));
            w.textBox_title.LoadFile(GetPathOfNoteTitle(makedate));
        }
        public void LoadNoteTheme(String name, MainWindow w)
        {
            if (name == null || name.Length < 1) { return; }
            if (!GetPathOfTheme(name).IsFile()) { return; }
            ThemeData d = LoadTheme(name);
            w.EnableTheme(d);
        }

        public bool LoadAllTodoNote()
        {
            bool loaded = false;
            var dir = GetPathOfSaveRoot();
            var list = Directory.GetFiles(dir);
            var error_list = "";

            for (int i = 0; i < list.Length; i++)
            {

                try
                {

                    // Every note type has a .notes file, so the type is read from its data rather
                    // than from the extension.
                    if (!Path.GetExtension(list[i]).Equals(".notes")) { continue; }

                    var paths = list[i].Split('\\');
                    var name = Path.GetFileNameWithoutExtension(paths[paths.Length - 1]);

                    if (name.Trim().Length < 2) { continue; }

                    var data = MyWork.LoadLitJson<SaveDataOfNote>(GetPathOfNoteSys(name.StringToDate()));

                    if (data.noteType != MainWindow.NoteType.TODO) { continue; }

                    TodoWindow.MakeWindow(null, this, data, false, App.config);

                    loaded = true;

                }
                catch (Exception)
                {
                    // A failing file is collected and the scan continues. All failures are
                    // reported in one App.AddErrorFile call after the loop.
                    error_list += list[i] + Environment.NewLine;
                    Console.WriteLine(" todo file load error :" + list[i]);

                }
            }

            if (error_list.Length > 0) { App.AddErrorFile(error_list); }

            return loaded;
        }
        public bool LoadAllImageNote()
        {
            bool loaded = false;
            var dir = GetPathOfSaveRoot();
            var list = Directory.GetFiles(dir);
            var error_list = "";

            for (int i = 0; i < list.Length; i++)
            {

                try
                {

                    if (!Path.GetExtension(list[i]).Equals(".notes")) { continue; }

                    var paths = list[i].Split('\\');
                    var name = Path.GetFileNameWithoutExtension(paths[paths.Length - 1]);

                    if (name.Trim().Length < 2) { continue; }

                    var data = MyWork.LoadLitJson<SaveDataOfNote>(GetPathOfNoteSys(name.StringToDate()));

                    if (data.noteType != MainWindow.NoteType.IMAGE) { continue; }

                    // Same scan as LoadAllTodoNote, but only IMAGE notes get a window.
                    ImageWindow.MakeLoadWindow(null, this, data, false, App.config);

                    loaded = true;

                }
                catch (Exception)
                {
                    error_list += list[i] + Environment.NewLine;
                    Console.WriteLine(" imgnote file load error :" + list[i]);

                }
            }

            if (error_list.Length > 0) { App.AddErrorFile(error_list); }

            return loaded;
        }

        public void DeleteNote(DateTime makedate)
        {
            // Only the title file's existence is checked, yet the body is deleted as well.
            if (!GetPathOfNoteTitle(makedate).IsFile()) { return; }
            GetPathOfNoteTitle(makedate).FileDelete();
            GetPathOfNoteBody(makedate).FileDelete();
        }
        public void DeleteNoteSys(DateTime makedate)
        {
            if (!GetPathOfNoteSys(makedate).IsFile()) { return; }
            GetPathOfNoteSys(makedate).FileDelete();
        }

        /************************/
        /* Theme                   */
        /************************/
        public ThemeData LoadTheme(string name)
        {
            return LoadTheme(name, true);
        }
        public ThemeData LoadTheme(string name, bool cacheon)
        {
            // Null or empty names return null without touching the cache.
            if (name == null || name.Length < 1) { return null; }

            // The lookup uses the name exactly as passed, so "blue" and "blue.btheme" are cached
            // as separate entries.
            var t = GetCacheOfTheme(name);
            if (t != null) { return t; }

            // A missing theme falls back to default.btheme, which is then cached under
            // "default.btheme" and not under the requested name.
            if (!GetPathOfTheme(name).IsFile()) { name = "default.btheme"; }
            t = MyWork.LoadLitJson<ThemeData>(GetPathOfTheme(name));

            //キャッシュする
            if (cacheon)
            {
                cache_theme.Add(t);
                cache_theme_name.Add(name);
            }

            return t;
        }
        private ThemeData GetCacheOfTheme(String name)
        {
            // Linear search; the first matching name wins.
            for (int i = 0; i < cache_theme_name.Count; i++)
            {
                if (name.Equals(cache_theme_name[i])) { return cache_theme[i]; }
            }

            return null;
        }
        /// <summary>
        /// The cache is looked up under the file name, as LoadTheme stores it. Themes not yet
        /// cached are loaded with cacheon false, so listing them does not grow the cache.
        /// </summary>
        public List<ThemeData> LoadAllTheme()
        {
            List<ThemeData> list = new List<ThemeData>();
            var themes = Directory.GetFiles(GetPathOfThemeDirectory());

            for (int i = 0; i < themes.Length; i++)
            {
                // Paths are split on '/' first, and on '\' when that finds no separator.
                var n = themes[i].Split('/');
                if (n.Length == 1) { n = themes[i].Split('\\'); }

                String name = Path.GetFileNameWithoutExtension(n[n.Length - 1]);

                ThemeData th = GetCacheOfTheme(name + ".btheme");

                if (th == null) { th = LoadTheme(name, false); }

                list.Add(th);
            }

            return list;
        }

        public void SaveTheme(ThemeData theme)
        {
            // The theme's own filename picks the target file, which SaveTheme overwrites.
            SaveTheme(theme.filename, theme);
        }

        public void SaveTheme(String name, ThemeData theme)
        {
            MyWork.SaveLitJson<ThemeData>(GetPathOfTheme(name), theme);
        }
        public void DeleteTheme(ThemeData theme)
        {
            GetPathOfTheme(theme.filename).FileDelete();
        }


        /// <summary>
        /// Groups a note's creation date, its saved data and its window.
        /// </summary>
        public class NoteSet
        {
            public DateTime makedate;
            public SaveDataOfNote note;
            public MainWindow w;

            public NoteSet() { }
        }

    }
}
