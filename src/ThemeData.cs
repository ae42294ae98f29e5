/*
 * Describes a saved theme: its file name, display name, memo, icon choice and two Area settings
 * indexed by AreaType. Call Init before use to fill the area array. Clone is shallow, so a clone
 * shares the area array, while SetThemeData copies another theme into this instance.
 */
using System;

namespace BlueStickyNote
{
    [Serializable]
    public class ThemeData
    {
        public SysIcon systemicon;
        public string filename = "";
        public Area[] area = new Area[2];
        public string theme_name = "";
        public string theme_memo = "";

        public void Init()
        {
            for (int i = 0; i < area.Length; i++)
            {
                area[i] = new Area();
            }
        }

        public int GetAreaIndex(AreaType t)
        {
            return (int)t;
        }

        public ThemeData Clone()
        {
            return (ThemeData)MemberwiseClone();
        }

        public void SetThemeData(ThemeData t)
        {
            MyWork.DeepCopy(t, this);
        }

        public bool cannot_del = false;

        public enum AreaType
        {
            COLOR = 0,
            IMAGE = 1
        }

        public enum SysIcon
        {
            WHITE = 0,
            BLACK = 1,
        }
    }
}
