// Stand-in for Android.Graphics.Color (Mono.Android): an ARGB value with its components and parsing.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly uint _argb;
        public Color(int argb) { _argb = (uint)argb; }
        public Color(int r, int g, int b, int a = 255) { _argb = (uint)((a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff)); }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;
        public int ToArgb() => (int)_argb;

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Gray => new Color(unchecked((int)0xff888888));
        public static Color Transparent => new Color(0);

        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            if (colorString[0] != '#' || (hex.Length != 6 && hex.Length != 8)) throw new ArgumentException("Unknown color");
            var argb = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color((int)(hex.Length == 6 ? argb | 0xff000000 : argb));
        }
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
        public static int GetRedComponent(int color) => (color >> 16) & 0xff;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
        public static int GetBlueComponent(int color) => color & 0xff;

        public static implicit operator int(Color c) => c.ToArgb();
        public static bool operator ==(Color a, Color b) => a._argb == b._argb;
        public static bool operator !=(Color a, Color b) => a._argb != b._argb;
        public bool Equals(Color other) => _argb == other._argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (int)_argb;
        public override string ToString() => "#" + _argb.ToString("x8");
    }
}
