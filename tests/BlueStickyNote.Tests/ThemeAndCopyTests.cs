/*
 * Tests theme files and copying. A theme built by MakeTheme is written to a temporary .btheme file
 * and read back. The default theme beside the test output must load with two areas. SetThemeData
 * and SetToDo must overwrite held objects with values that later edits to the source can no longer
 * reach. CloneBySerial copies must share no nested object with their source.
 */
using System;
using System.IO;
using Xunit;

namespace BlueStickyNote.Tests
{
    /// <summary>
    /// Themes as files, and the copies that the theme and to-do editors rely on.
    /// </summary>
    public class ThemeAndCopyTests
    {
        private static ThemeData MakeTheme(string name, string color)
        {
            ThemeData t = new ThemeData() { filename = name + ".btheme", theme_name = name, systemicon = ThemeData.SysIcon.BLACK };
            // The round-trip test reads this colour back from area[1], so it relies on
            // AreaType.IMAGE being 1.
            t.Init();
            t.area[(int)ThemeData.AreaType.IMAGE].color_color = color;
            t.area[(int)ThemeData.AreaType.IMAGE].alpha = 0.5;
            return t;
        }

        [Fact]
        public void ThemeIsSavedAndReadBack()
        {
            // A GUID name keeps separate runs from clashing, and the finally deletes the file even
            // when an assert fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".btheme");
            try
            {
                MyWork.SaveLitJson(path, MakeTheme("blue", "#FF0000FF"));
                ThemeData back = MyWork.LoadLitJson<ThemeData>(path);

                Assert.Equal("blue.btheme", back.filename);
                Assert.Equal(ThemeData.SysIcon.BLACK, back.systemicon);
                Assert.Equal(2, back.area.Length);
                Assert.Equal("#FF0000FF", back.area[1].color_color);
                Assert.Equal(0.5, back.area[1].alpha);
                // MakeTheme never sets area 0, so this font is a default that must come through
                // the file.
                Assert.Equal("Meiryo", back.area[0].font);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ShippedDefaultThemeLoads()
        {
            // Every missing theme falls back to this file.
            ThemeData t = MyWork.LoadLitJson<ThemeData>(Path.Combine(AppContext.BaseDirectory, "Save", "Theme", "default.btheme"));

            Assert.Equal("default.btheme", t.filename);
            Assert.Equal(2, t.area.Length);
            Assert.All(t.area, a => Assert.NotNull(a.color_color));
        }

        [Fact]
        public void EditedThemeAndTaskOverwriteTheHeldObjectsInPlaceAndShareNothing()
        {
            ThemeData heldTheme = MakeTheme("old", "#FF000000");
            ThemeData editedTheme = MakeTheme("new", "#FFFFFFFF");
            // cannot_del is set only on the edited theme, so heldTheme shows whether that flag is
            // copied too.
            editedTheme.cannot_del = true;
            TodoData heldTask = new TodoData() { title = "old" };
            TodoData editedTask = new TodoData()
            {
                title = "new",
                row = 3,
                worktime = new Alarm(2, 0, 0, 0),
                time_end = new DateTime(2024, 5, 3, 18, 0, 0),
                repeatSpan = new MyTimeSpan(TimeSpan.FromHours(2)),
            };

            heldTheme.SetThemeData(editedTheme);
            heldTask.SetToDo(editedTask);
            // These edits come after the copies, so the held objects must still show the values
            // from before them.
            editedTheme.area[1].color_color = "#FF123456";
            editedTask.worktime.AddMinute(30);

            Assert.Equal("new.btheme", heldTheme.filename);
            Assert.True(heldTheme.cannot_del);
            Assert.Equal("#FFFFFFFF", heldTheme.area[1].color_color);
            Assert.Equal("new", heldTask.title);
            Assert.Equal(3, heldTask.row);
            Assert.Equal(new DateTime(2024, 5, 3, 18, 0, 0), heldTask.time_end);
            Assert.Equal(2, heldTask.repeatSpan.Hours);
            // The result is 120, not 150, because the 30 minutes added to editedTask's work time
            // must not reach heldTask.
            Assert.Equal(120, heldTask.worktime.GetTotalMinutes());
        }

        [Fact]
        public void CloneBySerialGivesAnIndependentCopy()
        {
            TodoData original = new TodoData() { title = "original", worktime = new Alarm(0, 45, 0, 0) };
            ThemeData theme = MakeTheme("t", "#FF000000");

            TodoData clone = MyWork.CloneBySerial(original);
            clone.title = "edited";
            clone.worktime.AddMinute(15);
            // The clone needs a new area array as well, or the colour change below would show in
            // theme.
            ThemeData themeClone = MyWork.CloneBySerial(theme);
            themeClone.area[1].color_color = "#FFFFFFFF";

            Assert.Equal("original", original.title);
            Assert.Equal(45, original.worktime.GetTotalMinutes());
            Assert.Equal("#FF000000", theme.area[1].color_color);
        }
    }
}
