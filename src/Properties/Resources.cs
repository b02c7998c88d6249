using System.Drawing;

// The program's art (icon and menu images) is not in the sources, so every resource here is a
// blank placeholder made in code: a transparent 32x32 icon and transparent 16x16 bitmaps.
namespace NorsaRia.Properties
{
    internal static class Resources
    {
        private static Icon icon;

        internal static Icon ICON
        {
            get
            {
                // Made once: Icon.FromHandle does not own the handle from GetHicon, so a new icon
                // on every call would leak one handle each time.
                if (icon == null)
                {
                    using (var bitmap = new Bitmap(32, 32))
                    {
                        icon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }
                return icon;
            }
        }

        internal static Bitmap Z => Blank();

        internal static Bitmap X => Blank();

        internal static Bitmap itemGroups => Blank();

        internal static Bitmap money => Blank();

        internal static Bitmap fiscalPrinter => Blank();

        internal static Bitmap departament => Blank();

        internal static Bitmap generalSettings => Blank();

        internal static Bitmap about => Blank();

        internal static Bitmap exit => Blank();

        // A new 32bpp ARGB bitmap is all zeros, i.e. fully transparent.
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }
    }
}
