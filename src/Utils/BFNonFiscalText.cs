/*
 * Holds one piece of non-fiscal text with styling flags, an alignment number and a position
 * number, as a plain data carrier.
 */
namespace NorsaRia.Utils
{
    public class BFNonFiscalText
    {
        public string Text { get; set; }
        public int Position { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool DoubleHeight { get; set; }
        public bool Underline { get; set; }
        public int Alignment { get; set; }

        /// <summary>
        /// Stores every argument unchanged, without null or range checks; doubleH sets
        /// DoubleHeight.
        /// </summary>
        public BFNonFiscalText(string text, int position, bool bold, bool italic, bool doubleH, bool underline, int alignment)
        {
            this.Text = text;
            this.Position = position;
            this.Bold = bold;
            this.Italic = italic;
            this.DoubleHeight = doubleH;
            this.Underline = underline;
            this.Alignment = alignment;
        }

    }
}
