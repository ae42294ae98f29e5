/*
 * Converts colours between RGB and HSL with the usual chroma formulas, and keeps no state. ToRgb
 * places chroma and a second component by the hue's 60-degree sector, then adds a lightness offset
 * to all three channels. FromRgb finds the hue from whichever channel is largest.
 */
using System;
using System.Windows.Media;

namespace BlueStickyNote
{
    /// <summary>
    /// A colour as hue (degrees, 0-360), saturation and lightness (0-1).
    /// </summary>
    public class HslColor
    {
        public float H { get; private set; }
        public float S { get; private set; }
        public float L { get; private set; }

        public HslColor(float h, float s, float l)
        {
            H = h;
            S = s;
            L = l;
        }

        /// <summary>
        /// Alpha is 255; the caller sets its own.
        /// </summary>
        public static Color ToRgb(HslColor hsl)
        {
            float c = (1 - Math.Abs(2 * hsl.L - 1)) * hsl.S;
            // The hue is taken modulo 360 and split into six sectors. For example, H 200 gives h
            // 3.33, so green gets x and blue gets the chroma.
            float h = (hsl.H % 360) / 60f;
            float x = c * (1 - Math.Abs(h % 2 - 1));
            float r = 0, g = 0, b = 0;
            if (h < 1) { r = c; g = x; }
            else if (h < 2) { r = x; g = c; }
            else if (h < 3) { g = c; b = x; }
            else if (h < 4) { g = x; b = c; }
            else if (h < 5) { r = x; b = c; }
            else { r = c; b = x; }
            float m = hsl.L - c / 2;
            return Color.FromArgb(255, ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        public static HslColor FromRgb(Color c)
        {
            float r = c.R / 255f, g = c.G / 255f, b = c.B / 255f;
            float max = Math.Max(r, Math.Max(g, b));
            float min = Math.Min(r, Math.Min(g, b));
            float d = max - min;
            float l = (max + min) / 2;
            // A grey has no chroma, so its hue and saturation are 0 and the division below is
            // never reached.
            if (d == 0) { return new HslColor(0, 0, l); }

            float s = d / (1 - Math.Abs(2 * l - 1));
            float h;
            if (max == r) { h = ((g - b) / d + 6) % 6; }
            else if (max == g) { h = (b - r) / d + 2; }
            else { h = (r - g) / d + 4; }
            return new HslColor(h * 60, s, l);
        }

        private static byte ToByte(float v)
        {
            // Clamps to 0-1 before scaling, so float rounding just past either end can't wrap the
            // byte.
            return (byte)Math.Round(Math.Min(1, Math.Max(0, v)) * 255);
        }
    }
}
