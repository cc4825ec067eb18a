/*
 * Immutable description of a font: family name, size with its unit, and typeface style, read by
 * Form.SetFont.
 */
using Android.Graphics;
using Android.Util;

namespace Alnotor.CompactForms
{
    public class Font
    {
        public Font(string family, float size, ComplexUnitType unit, TypefaceStyle style)
        {
            Family = family;
            Size = size;
            Unit = unit;
            Style = style;
        }

        /// <summary>
        /// Without an explicit unit the size is in scaled pixels (sp), so it follows the user's
        /// text-size setting.
        /// </summary>
        public Font(string family, float size, TypefaceStyle style)
            : this(family, size, ComplexUnitType.Sp, style)
        {
        }

        public string Family { get; }

        public float Size { get; }

        public ComplexUnitType Unit { get; }

        public TypefaceStyle Style { get; }
    }
}
