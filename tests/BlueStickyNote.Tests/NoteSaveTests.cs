/*
 * Tests how a note is stored. A to-do note is written to a .notes JSON file and read back field by
 * field. The date key that names note files must round-trip to the millisecond, ignore the current
 * culture's calendar, and throw on a name that is not a key. The tests also check that tasks can
 * be added when the array is null and are removed by reference, and that deleting a missing file
 * does nothing. Each test runs in its own folder, made in the constructor and removed with its
 * contents in Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace BlueStickyNote.Tests
{
    /// <summary>
    /// A note's files: the .notes settings as JSON and the key that names all three files.
    /// </summary>
    public class NoteSaveTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID folder and no
        /// test sees another's files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "BlueStickyNote.Tests." + Guid.NewGuid().ToString("N"));

        public NoteSaveTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ToDoNoteIsSavedAndReadBack()
        {
            SaveDataOfNote note = new SaveDataOfNote() { noteType = MainWindow.NoteType.TODO, todo_title = "今日" };
            // makedate becomes 20240503090000250, with the 250 ms kept, and the same key names the
            // file below.
            note.SetMakeDate(new DateTime(2024, 5, 3, 9, 0, 0, 250));
            note.AddTodo(new TodoData()
            {
                title = "買い物",
                worktime = new Alarm(1, 30, 0, 0),
                time_start = new DateTime(2024, 5, 3, 9, 0, 0),
                time_end = new DateTime(2024, 5, 3, 10, 30, 0),
                repeat = true,
                repeatTypes = TodoData.RepeatType.WEEK,
                repeatWeeks = new[] { DayOfWeek.Monday, DayOfWeek.Friday },
                status = TodoMenu.MenuStatus.END,
            });
            string path = Path.Combine(dir, note.makedate + ".notes");

            MyWork.SaveLitJson(path, note);
            SaveDataOfNote back = MyWork.LoadLitJson<SaveDataOfNote>(path);

            Assert.True(back.noteType == MainWindow.NoteType.TODO);
            Assert.Equal(note.GetMakeDate(), back.GetMakeDate());
            TodoData t = Assert.Single(back.todo);
            Assert.Equal("買い物", t.title);
            // The 1 h 30 min work time comes back through its fields and reads as 90 minutes.
            Assert.Equal(90, t.worktime.GetTotalMinutes());
            Assert.Equal(new DateTime(2024, 5, 3, 9, 0, 0), t.time_start);
            Assert.Equal(new DateTime(2024, 5, 3, 10, 30, 0), t.time_end);
            Assert.Equal(TodoData.RepeatType.WEEK, t.repeatTypes);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, t.repeatWeeks);
            Assert.True(t.status == TodoMenu.MenuStatus.END);
        }

        [Fact]
        public void KeyOfNoteFilesRoundTripsToTheMillisecond()
        {
            DateTime d = new DateTime(2017, 3, 21, 8, 8, 26, 833);

            Assert.Equal("20170321080826833", d.DateToString());
            Assert.Equal(d, "20170321080826833".StringToDate());
        }

        [Fact]
        public void KeyDoesNotFollowTheUsersCalendar()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            try
            {
                // The Thai calendar counts years from 543 BC.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                DateTime d = new DateTime(2024, 5, 3);

                // Under the current culture the year would be written as 2567, so the invariant
                // culture is what keeps the key at 2024.
                Assert.Equal("20240503000000000", MyWork.DateToString(d));
                Assert.Equal(d, MyWork.StringToDate("20240503000000000"));
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void NameThatIsNotAKeyIsRejected()
        {
            // The loaders catch this and log the file instead of opening a note.
            Assert.Throws<FormatException>(() => "notes-backup".StringToDate());
        }

        [Fact]
        public void TasksAreAddedToAnEmptyNoteAndRemovedByIdentity()
        {
            SaveDataOfNote note = new SaveDataOfNote();
            TodoData first = new TodoData();
            TodoData twin = new TodoData();

            note.AddTodo(first);
            note.AddTodo(twin);
            // twin is built just like first, and Assert.Same below checks that twin itself was
            // removed and first was kept.
            note.RemoveTodo(twin);

            Assert.Same(first, Assert.Single(note.todo));
        }

        [Fact]
        public void FilesAreDeletedOnlyWhenThere()
        {
            string path = Path.Combine(dir, "x.noteb");
            MyWork.SaveText(path, "~");

            Assert.True(path.IsFile());
            path.FileDelete();
            Assert.False(path.IsFile());
            // This second delete meets a missing file and must return without throwing.
            path.FileDelete();
        }
    }
}
