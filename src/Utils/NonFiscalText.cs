/*
 * Holds one piece of non-fiscal text with four style flags and an integer alignment; unlike
 * BFNonFiscalText it has no position.
 */
namespace NorsaRia.Utils
{
    public class NonFiscalText
    {
        public string Text { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool DoubleHeight { get; set; }
        public bool Underline { get; set; }
        public int Alignment { get; set; }

        /// <summary>
        /// Stores each argument as given, with no checks; doubleH sets DoubleHeight.
        /// </summary>
        public NonFiscalText(string text, bool bold, bool italic, bool doubleH, bool underline, int alignment)
        {
            this.Text = text;
            this.Bold = bold;
            this.Italic = italic;
            this.DoubleHeight = doubleH;
            this.Underline = underline;
            this.Alignment = alignment;
        }
        
    }
}
