// Stand-in for Xamarin.Forms: value types (Color, Thickness, LayoutOptions, GridLength, Rectangle),
// enums, and the TypeConverters the XAML loader uses to turn attribute strings into them.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public abstract class TypeConverter
    {
        public virtual object ConvertFromInvariantString(string value) => throw new NotSupportedException();
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) { ConverterTypeName = type.AssemblyQualifiedName; }
        public TypeConverterAttribute(string typeName) { ConverterTypeName = typeName; }
        public string ConverterTypeName { get; }
    }

    internal static class Parse
    {
        public static double D(string s) => double.Parse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
        public static double[] Ds(string s) => s.Split(',').Select(D).ToArray();
    }

    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color
    {
        private readonly bool _set;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
            _set = true;
        }

        private static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => !_set;
        /// <summary>
        /// In this stub, R, G, B and A all read 0 on the default color; in Xamarin.Forms each of
        /// them reads -1 on Color.Default.
        /// </summary>
        public static Color Default => default(Color);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            hex = hex?.Trim().TrimStart('#') ?? "";
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            int H(int i) => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
            if (hex.Length == 6) return FromRgb(H(0), H(2), H(4));
            if (hex.Length == 8) return FromRgba(H(2), H(4), H(6), H(0));
            return Default;
        }

        /// <summary>
        /// Gives "#AARRGGBB" or "Default" here, while the Xamarin.Forms Color.ToString gives a
        /// bracketed list of A, R, G, B, Hue, Saturation and Luminosity.
        /// </summary>
        public override string ToString() => IsDefault ? "Default" : $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";

        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Color c && c._set == _set && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => (R, G, B, A, _set).GetHashCode();

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color LightGreen = FromRgb(144, 238, 144);
    }

    public sealed class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim() ?? "";
            if (value.StartsWith("#")) return Color.FromHex(value);
            var name = value.StartsWith("Color.") ? value.Substring(6) : value;
            // Only the few named colors declared on this struct resolve, and rgb(), rgba() and
            // hsl() strings are not parsed; the Xamarin.Forms converter accepts the full set of
            // named colors and those function forms.
            var field = typeof(Color).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null) return field.GetValue(null);
            if (name.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Color.Default;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Color");
        }
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public sealed class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var d = Parse.Ds(value);
            switch (d.Length)
            {
                case 1: return new Thickness(d[0]);
                case 2: return new Thickness(d[0], d[1]);
                case 4: return new Thickness(d[0], d[1], d[2], d[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into Thickness");
            }
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public sealed class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var name = value.Trim();
            if (name.StartsWith("LayoutOptions.")) name = name.Substring(14);
            var f = typeof(LayoutOptions).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into LayoutOptions");
            return f.GetValue(null);
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// No argument check in this stub; the Xamarin.Forms GridLength throws ArgumentException
        /// for a negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value.Trim();
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (value == "*") return GridLength.Star;
            if (value.EndsWith("*")) return new GridLength(Parse.D(value.TrimEnd('*')), GridUnitType.Star);
            return new GridLength(Parse.D(value));
        }
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() => $"{X},{Y},{Width},{Height}";
    }

    public sealed class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            // Two values and the AutoSize keyword are accepted here; Xamarin.Forms handles those
            // in its BoundsTypeConverter, and its RectangleTypeConverter takes exactly four
            // numbers.
            var parts = value.Split(',').Select(p => p.Trim()).ToArray();
            double P(string s) => s.Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize : Parse.D(s);
            if (parts.Length == 4) return new Rectangle(P(parts[0]), P(parts[1]), P(parts[2]), P(parts[3]));
            if (parts.Length == 2) return new Rectangle(P(parts[0]), P(parts[1]), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Rectangle");
        }
    }

    public enum TextAlignment { Start, Center, End }
    /// <summary>
    /// Holds fewer members than the Xamarin.Forms enum, so the underlying numbers differ (WordWrap
    /// is 0 here but 1 there, after NoWrap), and casts from integers do not match.
    /// </summary>
    public enum LineBreakMode { WordWrap, TailTruncation }

    [Flags, TypeConverter(typeof(FontAttributesConverter))]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public sealed class FontAttributesConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            value.Split(',', ' ', '|').Where(p => p.Length > 0).Aggregate(FontAttributes.None, (a, p) => a | (FontAttributes)Enum.Parse(typeof(FontAttributes), p.Trim(), true));
    }

    public enum Aspect { AspectFit, AspectFill, Fill }
    /// <summary>
    /// Only three sizes exist here, whereas Xamarin.Forms also defines Micro, Large and others, so
    /// names such as "Large" make the font size converter throw in this stub.
    /// </summary>
    public enum NamedSize { Default, Small, Medium }

    // Font sizes as numbers or names ("Small", "Medium").
    public sealed class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return d;
            var name = value.Trim();
            if (name.StartsWith("NamedSize.")) name = name.Substring(10);
            return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), name, true), typeof(Label));
        }
    }

    public enum ScrollToPosition { Start }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewSelectionMode { None, Single }
    public enum MasterBehavior { Default, SplitOnLandscape }
}
