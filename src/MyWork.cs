using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace BlueStickyNote
{
    /// <summary>
    /// 共通の便利関数
    /// WPF types stay out of the static fields and generic constraints, so the file, date and copy
    /// helpers load without the desktop runtime.
    /// </summary>
    public static class MyWork
    {
        /// <summary>
        /// The key that names a note's files and new theme files, e.g. 20170321080826833.
        /// </summary>
        private const string DATE_FORMAT = "yyyyMMddHHmmssfff";
        private static Random random = new Random();

        public enum WindowCloseType
        {
            CANCEL,
            OK
        }

        #region ファイルと日付
        public static string DateToString(this DateTime d)
        {
            return d.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
        }
        public static DateTime StringToDate(this string s)
        {
            return DateTime.ParseExact(s, DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        public static bool IsFile(this string path)
        {
            return File.Exists(path);
        }
        public static void FileDelete(this string path)
        {
            if (!path.IsFile()) { return; }
            File.Delete(path);
        }

        public static void SaveLitJson<T>(string path, T obj)
        {
            File.WriteAllText(path, JsonMapper.ToJson(obj));
        }
        public static T LoadLitJson<T>(string path)
        {
            return JsonMapper.ToObject<T>(File.ReadAllText(path));
        }

        public static void SaveText(string path, string text)
        {
            File.WriteAllText(path, text);
        }
        public static string LoadText(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// A path under basePath is made relative to it; any other path is returned unchanged.
        /// </summary>
        public static string ToRelativePath(string basePath, string path)
        {
            string relative = Path.GetRelativePath(basePath, path);
            if (Path.IsPathRooted(relative) || relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar))
            {
                return path;
            }
            return relative;
        }
        #endregion

        #region コピー
        /// <summary>
        /// A deep copy made through the same JSON as the save files.
        /// </summary>
        public static T CloneBySerial<T>(T o)
        {
            return JsonMapper.ToObject<T>(JsonMapper.ToJson(o));
        }

        /// <summary>
        /// Overwrites every instance field of to with a deep copy of from's, so the two share
        /// nothing afterwards and every holder of to sees the new values.
        /// </summary>
        public static void DeepCopy<T>(T from, T to)
        {
            T copy = CloneBySerial(from);
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                f.SetValue(to, f.GetValue(copy));
            }
        }

        /// <summary>
        /// A value is copied as it is; an element is copied through XAML, template included.
        /// </summary>
        public static T Copy<T>(T o)
        {
            if (typeof(T).IsValueType) { return o; }
            return (T)XamlReader.Parse(XamlWriter.Save(o));
        }
        #endregion

        #region 色
        /// <summary>
        /// "#AARRGGBB" to a colour; text that is not a colour gives Transparent.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            try
            {
                return (Color)ColorConverter.ConvertFromString(hex);
            }
            catch (Exception)
            {
                return Colors.Transparent;
            }
        }
        public static string ColorToHex(Color c)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
        }
        #endregion

        #region ビジュアルツリー
        /// <summary>
        /// Searches the visual tree, so template parts are found too.
        /// </summary>
        public static T GetChildByName<T>(DependencyObject root, string name)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is T found && child is FrameworkElement fe && name.Equals(fe.Name))
                {
                    return found;
                }
                T result = GetChildByName<T>(child, name);
                if (result != null) { return result; }
            }
            return default(T);
        }
        public static void GetChild<T>(DependencyObject root, List<T> list)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is T found) { list.Add(found); }
                GetChild<T>(child, list);
            }
        }
        public static T GetInstance<T>(FrameworkElement owner, string name)
        {
            return (T)owner.FindName(name);
        }
        #endregion

        #region タイマー
        public static void DelTimer(ref DispatcherTimer t)
        {
            if (t == null) { return; }
            t.Stop();
            t.IsEnabled = false;
            t = null;
        }
        public static void DelTimer(ref MyTimer t)
        {
            DispatcherTimer d = t;
            DelTimer(ref d);
            t = null;
        }
        public static void CleanList<T>(List<T> list)
        {
            list.RemoveAll(x => x == null);
        }
        #endregion

        #region 画像と音
        /// <summary>
        /// A relative path reads from the program's folder. The file is read at once so it is not
        /// kept locked; a missing file gives null.
        /// </summary>
        public static ImageSource LoadImageForBlueStickyNote(string path)
        {
            string full = Path.Combine(App.GetRootRootPath(), path);
            if (!full.IsFile()) { return null; }
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(full);
            img.EndInit();
            return img;
        }
        public static ImageSource LoadImageByResource(string path)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + path.TrimStart('/')));
        }
        public static MediaPlayer BGM(string path)
        {
            MediaPlayer player = new MediaPlayer();
            player.Open(new Uri(Path.GetFullPath(path)));
            return player;
        }
        #endregion

        #region その他
        public static string Zero(int value, int digits)
        {
            return value.ToString().PadLeft(digits, '0');
        }
        public static bool Per(int percent)
        {
            return random.Next(100) < percent;
        }
        public static int NewLine()
        {
            return '\n';
        }
        #endregion
    }
}
