using System;

namespace BlueStickyNote
{
    /// <summary>
    /// The global settings, saved as Save/Sys.sys. The defaults are those of a first start.
    /// </summary>
    [Serializable]
    public class SaveDataOfSystem
    {
        public bool startup;
        public bool topmost;
        public bool tooltip = true;
        public bool taskbar;

        //グリッドスナップ（移動とサイズの刻み、付箋の間隔）
        public bool grid_move_on;
        public int grid_move = 10;
        public bool grid_size_on;
        public int grid_size = 10;
        public int grid_padding;

        //アラーム音（Data/Sound のファイル名）
        public string alarmFileName = "alarm.wav";
        public string alarmFileNameOfToDo = "alarm.wav";

        public SaveDataOfSystem() { }
    }
}
