/*
 * Tests plain rules that need no window. It checks when a text note's alarm counts as enabled and
 * how work-time minutes carry into hours. It also checks that a stored MyTimeSpan gives its span
 * back and adds onto a date, how picked image paths are made relative, and the zero padding of
 * alarm labels.
 */
using System;
using System.IO;
using Xunit;

namespace BlueStickyNote.Tests
{
    /// <summary>
    /// The alarm, time and path rules that the notes rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void OneShotAlarmIsEnabledOnlyUntilItRings()
        {
            SaveDataOfNote future = new SaveDataOfNote() { alarm_date = DateTime.Now.AddMinutes(5) };
            // Five minutes on either side of now keeps both checks clear of the moment the test
            // runs.
            SaveDataOfNote past = new SaveDataOfNote() { alarm_date = DateTime.Now.AddMinutes(-5) };

            Assert.False(future.IsRepeat());
            Assert.True(future.IsAlarmEnable());
            Assert.False(past.IsAlarmEnable());
        }

        [Fact]
        public void WeeklyAlarmStaysEnabledAfterItRings()
        {
            SaveDataOfNote note = new SaveDataOfNote() { alarm_date = DateTime.Now.AddDays(-1) };
            // One day set on is enough for IsRepeat, and that lets a past alarm_date still count
            // as enabled.
            note.alarm_week[(int)DayOfWeek.Sunday] = true;

            Assert.True(note.IsRepeat());
            Assert.True(note.IsAlarmEnable());
        }

        [Fact]
        public void WorkTimeMinutesCarryIntoHours()
        {
            // Start 9:00 and end 10:30 with no work time entered gives 1 h 30 min.
            Alarm a = new Alarm(0, 0, 0, 0);
            a.AddMinute((int)(new DateTime(2024, 5, 3, 10, 30, 0) - new DateTime(2024, 5, 3, 9, 0, 0)).TotalMinutes);

            Assert.Equal(1, a.hour);
            Assert.Equal(30, a.minute);
            Assert.Equal(new TimeSpan(1, 30, 0), a.ToTimeSpan());

            // 1:30 plus 45 is 135 minutes, which AddMinute splits into 2 h 15 min.
            a.AddMinute(45);
            Assert.Equal(2, a.hour);
            Assert.Equal(15, a.minute);
            Assert.False(a.IsZero());
        }

        [Fact]
        public void StoredSpanGivesTheSameTimeBack()
        {
            TimeSpan span = new TimeSpan(1, 2, 3, 4, 5);
            MyTimeSpan stored = MyWork.CloneBySerial(new MyTimeSpan(span));

            Assert.Equal(span, stored.ToTimeSpan());
            // The span is 1 day 2 h 3 min 4 s 5 ms, so adding it to midnight of 3 May lands on 4
            // May at 02:03:04.005.
            Assert.Equal(new DateTime(2024, 5, 4, 2, 3, 4, 5), new DateTime(2024, 5, 3) + stored);
        }

        [Fact]
        public void PickedImagesAreStoredRelativeToTheProgramFolderOnly()
        {
            string root = Path.Combine(Path.GetTempPath(), "app");
            string inside = Path.Combine(root, "img", "cat.png");
            string outside = Path.Combine(Path.GetTempPath(), "appendix", "cat.png");

            Assert.Equal(Path.Combine("img", "cat.png"), MyWork.ToRelativePath(root, inside));
            // appendix begins with the same letters as app but is not inside it, so the path must
            // come back unchanged.
            Assert.Equal(outside, MyWork.ToRelativePath(root, outside));
        }

        [Fact]
        public void AlarmLabelPadsWithZeros()
        {
            Assert.Equal("05", MyWork.Zero(5, 2));
            Assert.Equal("12", MyWork.Zero(12, 2));
        }
    }
}
