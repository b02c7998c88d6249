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

        internal static Bitmap Z
        {
            get { return Blank(); }
        }

        internal static Bitmap X
        {
            get { return Blank(); }
        }

        internal static Bitmap itemGroups
        {
            get { return Blank(); }
        }

        internal static Bitmap money
        {
            get { return Blank(); }
        }

        internal static Bitmap fiscalPrinter
        {
            get { return Blank(); }
        }

        internal static Bitmap departament
        {
            get { return Blank(); }
        }

        internal static Bitmap generalSettings
        {
            get { return Blank(); }
        }

        internal static Bitmap about
        {
            get { return Blank(); }
        }

        internal static Bitmap exit
        {
            get { return Blank(); }
        }

        // A new 32bpp ARGB bitmap is all zeros, i.e. fully transparent.
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }
    }
}
