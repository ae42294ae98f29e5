/*
 * Adds extension methods that save a RichTextBox to a file as XAML and load it back, with an RTF
 * fallback, plus plain-text save and load for TextBox. An empty note is saved as a single "~"
 * paragraph, and loading a note whose whole text is "~" clears it, so the pair round-trips empty
 * notes. Load errors are logged through App.AddErrorFile instead of being thrown. TrimSuper strips
 * control characters from a string.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

using System;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using DrawingColor = System.Drawing.Color;
using MediaColor = System.Windows.Media.Color;

using LitJson;



namespace BlueStickyNote
{
    static class ExtensionsFromForm
    {

        /// <summary>
        /// テキストをファイルにセーブ
        /// thanks http://www.atmarkit.co.jp/ait/articles/0601/23/news121.html
        /// </summary>
        /// <param name="r"></param>
        /// <param name="path"></param>
        public static void SaveFile(this RichTextBox r, string path)
        {

            // FileMode.Create truncates an existing file, so the previous contents are replaced.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                TextRange range = new TextRange(r.Document.ContentStart, r.Document.ContentEnd);
                // Whitespace-only content counts as empty and is saved as the "~" placeholder.
                if (range.Text.Trim().Length == 0)
                {
                    FlowDocument doc = new FlowDocument(new Paragraph() { Inlines = { "~" } });
                    range = new TextRange(doc.ContentStart, doc.ContentEnd);

                    range.Save(stream, DataFormats.Xaml);
                }
                else
                {

                    range.Save(stream, DataFormats.Xaml);

                }
            }


        }

        public static String TrimSuper(String str)
        {
           

            String result = "";

            foreach (var v in str)
            {
                // Drops every character with code 31 or below, including tab, CR and LF: "a\tb\n"
                // becomes "ab".
                if (v > 31)
                {
                    result += v;
                }
            }

            return result;
            
        }
        /// <summary>
        /// テキストをファイルからロード
        /// </summary>
        /// <param name="r"></param>
        /// <param name="path"></param>
        public static void LoadFile(this RichTextBox r, string path)
        {
            // A missing file returns early and leaves the box's current content untouched.
            if (!MyWork.IsFile(path))
            {
                return;
            }
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {

                    // The old content is cleared before loading, so a failed load leaves the box
                    // empty, not holding the previous text.
                    r.SelectAll();
                    r.Selection.Text = "";

                    TextRange range = new TextRange(r.Document.ContentStart, r.Document.ContentEnd);
                    try
                    {
                        range.Load(stream, DataFormats.Xaml);
                    }
                    catch (Exception)
                    {
                        // Files that fail to load as XAML are retried as RTF, from the file's start.
                        stream.Position = 0;
                        range.Load(stream, DataFormats.Rtf);
                    }
                    // This also clears a note whose only real text is "~".
                    if (range.Text.Trim().Equals("~"))
                    {
                        
                        range.Text = "";
                    }

                }
            }
            catch (Exception e)
            {
                App.AddErrorFile("note text load error:" + e.ToString() + ":" + path);

            }
        }
        public static string Text(this RichTextBox r) { return new TextRange(r.Document.ContentStart, r.Document.ContentEnd).Text; }
        /// <summary>
        /// テキストをファイルにセーブ
        /// </summary>
        /// <param name="r"></param>
        /// <param name="path"></param>
        public static void SaveFile(this TextBox r, string path)
        {

            // Overwrites any existing file.
            System.IO.File.WriteAllText(path, r.Text);



        }

        /// <summary>
        /// テキストをファイルからロード
        /// </summary>
        /// <param name="r"></param>
        /// <param name="path"></param>
        public static void LoadFile(this TextBox r, string path)
        {
            if (!MyWork.IsFile(path))
            {
                return;
            }

            r.Text = System.IO.File.ReadAllText(path);


        }



    }
}
