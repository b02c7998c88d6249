/*
 * Drawing helpers for rounded rectangles. DrawRoundRect outlines a shape by stroking paths built
 * by GetRoundRectPath repeatedly with a 1-pixel pen, and CreateRgn builds a clip Region through
 * the GDI CreateRoundRectRgn call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace NorsaRia.Utils
{
    class RoundedRectangle
    {
        /// <summary>
        /// Native GDI imports; the handle returned by CreateRoundRectRgn must be released with
        /// DeleteObject.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);


        /// <summary>
        /// Thickness is simulated: one 1-pixel outline, then further outlines each shrunk inward,
        /// with PageUnit forced to pixels for the drawing and restored at the end.
        /// </summary>
        public static void DrawRoundRect(Graphics pGraphics, Rectangle r, Color color, int radius, int width)
        {
            int d = 2 * radius;
            GraphicsUnit oldPageUnit = pGraphics.PageUnit;
            pGraphics.PageUnit = GraphicsUnit.Pixel;
            using (Pen pen = new Pen(color, 1))
            {
                pen.Alignment = PenAlignment.Center;
                GraphicsPath path = GetRoundRectPath(r, d);
                pGraphics.DrawPath(pen, path);
                path.Dispose();

                // Each pass draws two paths, first 2 pixels narrower, then 2 pixels shorter; width
                // 3 gives 1 + 2×2 = 5 outlines. Width 1 or less draws only the first.
                for (int i = 1; i < width; i++)
                {
                    r.Inflate(-1, 0);
                    path = GetRoundRectPath(r, d);
                    pGraphics.DrawPath(pen, path);
                    path.Dispose();

                    r.Inflate(0, -1);
                    path = GetRoundRectPath(r, d);
                    pGraphics.DrawPath(pen, path);
                    path.Dispose();
                }
            }
            pGraphics.PageUnit = oldPageUnit;
        }


        /// <summary>
        /// The diameter is clamped to the rectangle's width and height, so a 30×10 rectangle with
        /// dia 20 uses 10.
        /// </summary>
        public static GraphicsPath GetRoundRectPath(Rectangle r, int dia)
        {
            GraphicsPath path = new GraphicsPath();
            if (dia > r.Width)
                dia = r.Width;
            if (dia > r.Height)
                dia = r.Height;
            Rectangle rc = new Rectangle(r.X, r.Y, dia, dia);
            path.Reset();
            // upper-left corner
            path.AddArc(rc, 180, 90);
            // A diameter of exactly 20 enlarges the corner box and shrinks the rectangle by one
            // pixel before the remaining corners are placed.
            if (dia == 20)
            {
                rc.Width += 1;
                rc.Height += 1;
                r.Width -= 1;
                r.Height -= 1;
            }
            // Moves the corner box to the right edge: with r at X 0, width 100 and dia 10, rc.X
            // becomes 89.
            rc.X += r.Width - dia - 1;
            // upper-right corner
            path.AddArc(rc, 270, 90);

            rc.Y += r.Height - dia - 1;
            // lower-right corner
            path.AddArc(rc, 0, 90);
            rc.X -= r.Width - dia - 1;

            // lower-left corner
            path.AddArc(rc, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// The region is always anchored at 0,0, using only rect's size; the GDI handle is released
        /// in finally even if FromHrgn throws.
        /// </summary>
        public static Region CreateRgn(Rectangle rect, int radius)
        {

            IntPtr reg = CreateRoundRectRgn(0, 0, rect.Width + 1, rect.Height + 1, radius, radius);

            try
            {
                return System.Drawing.Region.FromHrgn(reg);
            }
            finally
            {
                DeleteObject(reg);
            }
        }
    }
}
