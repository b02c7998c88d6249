/*
 * Provides standalone extension helpers for string arrays, text validation and slicing, and bitmap
 * conversion. It also checks a licence by comparing the fiscal serial against a bcrypt hash stored
 * in a licence file under the application path. The rest are plain property holders describing
 * fiscal printer receipts (products, text lines, discounts, totals) and non-fiscal lines. The
 * extensions share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
namespace NorsaRia.Utils
{
    using NorsaRiaUpdate.Utils;
    using System.Linq;
    using System.Runtime.InteropServices;

    public static class Extensions
    {
        /// <summary>
        /// A null side returns the other array itself rather than a copy, so both null gives null;
        /// otherwise ["a"] joined with ["b","c"] gives a new three-element array.
        /// </summary>
        public static String[] Join(this String[] firstArray, String[] secondArray)
        {
            if (firstArray == null)
                return secondArray;

            if (secondArray == null)
                return firstArray;

            String[] joinedArray = new String[firstArray.Length + secondArray.Length];
            firstArray.CopyTo(joinedArray, 0);
            secondArray.CopyTo(joinedArray, firstArray.Length);
            return joinedArray;
        }
        public static bool ValidateIPv4(this string IP)
        {
            String[] splitValues = IP.Split('.');
            // A string like "1.2.3" or "1.2.3.4.5" fails on the part count before any parsing.
            if (splitValues.Length != 4)
            {
                return false;
            }
            byte tempForParsing;

            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }
        public static bool ValidateLanPort(this string port)
        {
            int splitValue = 0;
            if (int.TryParse(port, out splitValue))
            {
                // Accepts 1 through 65535; "0" and "65536" both return false.
                return splitValue > 0 && splitValue < 65536;
            }
            return false;
        }
        /// <summary>
        /// Returns the same string when it is already no longer than length; only longer input is
        /// cut.
        /// </summary>
        public static string Truncate(this string source, int length)
        {
            if (source == null) return null;
            if (source.Length > length)
            {
                source = source.Substring(0, length);
            }

            return source;
        }
        /// <summary>
        /// The last chunk takes the remainder, so "abcdefg" with size 3 yields "abc", "def", "g";
        /// an empty string yields nothing.
        /// </summary>
        public static IEnumerable<string> Split(this string str, int chunkSize)
        {
            for (int i = 0; i < str.Length; i += chunkSize)
                yield return str.Substring(i, Math.Min(chunkSize, str.Length - i));
        }
        public static string Repeat(this string instr, int n)
        {
            // A count of zero or less returns null, not an empty string.
            if (n <= 0)
            {
                return null;
            }

            if (String.IsNullOrEmpty(instr) || n == 1)
            {
                return (instr);
            }

            // The builder is sized to the final length up front; "ab" repeated 3 times gives
            // "ababab" with capacity 6.
            return (new StringBuilder(instr.Length * n).Insert(0, instr, n).ToString());
        }
        public static Bitmap BitmapTo1Bpp(this Bitmap img)
        {
            int w = img.Width, h = img.Height;
            var dst = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            var bd = dst.LockBits(new Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            // One bit per pixel, rounded up to whole bytes: a width of 10 needs 2 bytes.
            byte[] line = new byte[(w + 7) / 8];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Clears each byte when its first pixel is reached, so bits from the previous
                    // row don't carry over.
                    if (x % 8 == 0)
                        line[x / 8] = 0;
                    // Pixels at half brightness or more set their bit, most significant first: x =
                    // 9 falls in byte 1 with mask 0x80 >> 1 = 0x40.
                    if (img.GetPixel(x, y).GetBrightness() >= 0.5)
                        line[x / 8] |= (byte)(0x80 >> (x % 8));
                }
                // Rows are placed at Scan0 plus Stride times y because the locked stride can be
                // wider than the packed row.
                Marshal.Copy(line, 0, (IntPtr)((long)bd.Scan0 + bd.Stride * y), line.Length);
            }
            dst.UnlockBits(bd);
            return dst;
        }
        public static byte[] ConvertBitmapToBytes(this Bitmap bitmap)
        {
            byte[] byteArray;
            using (var stream = new MemoryStream())
            {
                // Saves in BMP format, so the bytes include the file header, not just raw pixel
                // data.
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                byteArray = stream.ToArray();
            }

            return byteArray;
        }
        public static bool CheckLicence(this string fiscalSerial, out string error, out string licenceCode)
        {
            error = string.Empty;
            licenceCode = string.Empty;

            var licenceFilePath = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"{0}\NorsaRia.lic", Program.ApplicationPath);

            // A missing licence file returns false with error left empty.
            if (!File.Exists(licenceFilePath))
            {
                return false;
            }

            try
            {
                licenceCode = File.ReadAllText(licenceFilePath);
            }
            catch (Exception ex)
            {
                Program.Logger.WriteMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Eroare citire fisier licenta:\r\n{0}", ex.Message));
                // Only a read failure fills error; a failed hash check below logs the exception
                // but leaves error empty.
                error = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Eroare citire fisier licenta:\r\n{0}", ex.Message);
                return false;
            }

            try
            {
                // The fixed bcrypt prefix is joined to the trimmed file text to form the full hash
                // the serial is tested against; licenceCode keeps the untrimmed file text whether
                // or not the check passes.
                return BCrypt.CheckPassword(fiscalSerial, string.Format(System.Globalization.CultureInfo.InvariantCulture, "$2a$10${0}", licenceCode.Trim()));
            }
            catch (Exception ex)
            {
                Program.Logger.WriteMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Eroare verificare licenta:\r\n{0}", ex.Message));
                return false;
            }

        }
    }

    public class NonFiscalFprintItem
    {
        public FPrintText Text { get; set; }

        public NonFiscalFprintItem(FPrintText text)
        {
            this.Text = text;
        }
    }
    public class FPrintBF
    {
        public int LogicalNumber { get; set; }
        public FPrintBF()
        {

        }
    }
    public class FPrintProduct
    {
        public string Item { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public int Department { get; set; }
        public int Vat { get; set; }
        public FPrintProduct(string item, decimal price, decimal quantity, int department, int vat)
        {
            this.Item = item;
            this.Price = price;
            this.Quantity = quantity;
            this.Department = department;
            this.Vat = vat;
        }
    }
    public class FPrintItem
    {
        public FPrintProduct Product { get; set; }
        public FPrintText Text { get; set; }
        public FPrintDiscount Discount { get; set; }
        public FPrintTotal Total { get; set; }
        public FPrintItem(FPrintProduct product, FPrintText text, FPrintDiscount discount, FPrintTotal total)
        {
            this.Product = product;
            this.Text = text;
            this.Discount = discount;
            this.Total = total;
        }
    }
    public class FPrintDiscount
    {
        public int Tip { get; set; }
        public decimal Amount { get; set; }
        public FPrintDiscount(int tip, decimal amount)
        {
            this.Tip = tip;
            this.Amount = amount;
        }
    }
    public class Anaf
    {
    }
    public class FPrintText
    {
        public List<string> Lines { get; set; }
        public FPrintText(List<string> lines)
        {
            this.Lines = lines;
        }
    }
    public class FPrintTotal
    {
        /// <summary>
        /// Both parts are nullable, so a total can carry a code, a sum, both or neither.
        /// </summary>
        public int? Code { get; set; }
        public decimal? Sum { get; set; }
        public FPrintTotal(int? code, decimal? sum)
        {
            this.Code = code;
            this.Sum = sum;
        }
    }
    public class BN
    {
        public bool PrintHeader { get; set; }
        public bool PrintFooter { get; set; }
        public BN()
        {

        }
    }
    public class NonFiscalItem
    {
        public NonFiscalText Text { get; set; }
        public BFBarCode BarCode { get; set; }
        /// <summary>
        /// Stored as given; nothing here checks its range.
        /// </summary>
        public int Line { get; set; }
        public NonFiscalItem(NonFiscalText nonFiscalText, BFBarCode barCode, int line)
        {
            this.Text = nonFiscalText;
            this.BarCode = barCode;
            this.Line = line;
        }
    }
}
