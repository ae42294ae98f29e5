/*
 * Holds one theme area's appearance settings: solid color or image, tiling, opacity, and font
 * family, color and size.
 */
using System;

namespace BlueStickyNote
{
    [Serializable]
    public class Area
    {
        public bool color = true;
        public string color_color = "#FF050506";
        public string path_image = "";

        public bool tile = false;
        public double alpha = 1;

        public string font = "Meiryo";
        public string font_color = "#FFFFFFFF";
        public int font_size = 10;
    }
}
