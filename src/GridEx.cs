/*
 * Grid that carries a list position and a theme.
 */
using System.Windows.Controls;

namespace BlueStickyNote
{
    internal class GridEx : Grid
    {
        public int listIndex;
        public ThemeData theme;
    }
}
