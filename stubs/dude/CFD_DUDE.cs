// Stand-in for the Datecs fiscal printer and its COM driver (dude.CFD_DUDE), which cannot be had
// here. It keeps the receipt state in the instance, "prints" every command as one line in a paper
// file and simulates running out of paper while a file named dude.paperout sits next to it.
using System;
using System.Globalization;
using System.IO;

namespace dude
{
    public class CFD_DUDE
    {
        private const int ERR_NOT_CONNECTED = -33022;
        private const int ERR_BAD_PARAMETER = -9;
        private const int ERR_FILE_WRITE = -107005;
        private const int ERR_SYNTAX = -112001;
        private const int ERR_PAPER_OUT = -112006;
        private const int ERR_FISCAL_OPEN = -111047;

        private const string MODEL = "FP-SIM";
        private const string SERIAL = "DT000001";

        private string _port;
        private int _speed;
        private bool _open;
        private bool _fiscalOpen;
        private bool _nonFiscalOpen;
        private decimal _total;
        private decimal _paid;
        private string _downloadPath;
        private byte[] _status = new byte[6];
        private readonly string _paper = PaperFile();

        public int zRange_StartValue { get; set; }
        public int zRange_EndValue { get; set; }
        public string DateRange_StartValue { get; set; }
        public string DateRange_EndValue { get; set; }

        public void set_RS232(string port, int baud)
        {
            _port = port;
            _speed = baud;
        }

        public void set_TCPIP(string ip, int port)
        {
            _port = ip;
            _speed = port;
        }

        /// <summary>
        /// 0 when opened, -33022 when the last connection given is incomplete.
        /// </summary>
        public int open_Connection()
        {
            // Unlike the Datecs driver, which connects to the printer, this stub opens no port or
            // socket. Success here only needs a non-empty port and a positive speed from the last
            // set_RS232 or set_TCPIP call.
            _open = !string.IsNullOrEmpty(_port) && _speed > 0;
            return _open ? 0 : ERR_NOT_CONNECTED;
        }

        public void close_Connection()
        {
            _open = false;
        }

        public void set_Download_Path(string path)
        {
            _downloadPath = path;
        }

        /// <summary>
        /// Status bytes of the last answer: index 0-5, bit 0 is the lowest bit.
        /// </summary>
        public bool get_SBit_State(int index, int bit)
        {
            if (index < 0 || index >= _status.Length || bit < 0 || bit > 7)
            {
                return false;
            }
            return (_status[index] & (1 << bit)) != 0;
        }

        /// <summary>
        /// Prints the command, updates the receipt state and answers "code\t..." with the code
        /// also returned.
        /// </summary>
        public int execute_Command(int command, string data, ref string answer)
        {
            _status = new byte[6];
            if (!_open)
            {
                answer = Field(ERR_NOT_CONNECTED);
                return ERR_NOT_CONNECTED;
            }

            if (File.Exists(Path.Combine(Path.GetDirectoryName(_paper), "dude.paperout")))
            {
                SetStateBits();
                _status[2] |= 0x01;
                answer = Field(ERR_PAPER_OUT);
                return ERR_PAPER_OUT;
            }

            data = data ?? string.Empty;
            string[] fields = data.Split('\t');
            int code = 0;
            answer = Field(0);
            switch ((char)command)
            {
                case '0':
                    _fiscalOpen = true;
                    _total = 0;
                    _paid = 0;
                    break;
                case '1':
                    decimal price, qty, value;
                    if (fields.Length < 6 || !Num(fields[2], out price) || !Num(fields[3], out qty)
                        || !Adjust(Math.Round(price * qty, 2, MidpointRounding.AwayFromZero), fields[4], fields[5], out value))
                    {
                        code = ERR_SYNTAX;
                        break;
                    }
                    _total += value;
                    break;
                case '3':
                    decimal after;
                    if (fields.Length < 4 || !Adjust(_total, fields[2], fields[3], out after))
                    {
                        code = ERR_SYNTAX;
                        break;
                    }
                    _total = after;
                    break;
                case '5':
                    decimal amount;
                    if (fields.Length < 2 || !Num(fields[1], out amount))
                    {
                        code = ERR_SYNTAX;
                        break;
                    }
                    _paid += amount;
                    break;
                case 'F':
                    // No cash in or out while a fiscal receipt is open.
                    if (_fiscalOpen)
                    {
                        code = ERR_FISCAL_OPEN;
                    }
                    break;
                case '8':
                    _fiscalOpen = false;
                    break;
                case '<':
                    // A cancelled receipt keeps no sale.
                    _fiscalOpen = false;
                    _total = 0;
                    _paid = 0;
                    break;
                case '&':
                    _nonFiscalOpen = true;
                    break;
                case '\'':
                    _nonFiscalOpen = false;
                    break;
                case '{':
                    answer = string.Format(CultureInfo.InvariantCulture, "0\t{0}\t{1}\t", MODEL, SERIAL);
                    break;
                case 'L':
                    answer = string.Format(CultureInfo.InvariantCulture, "0\t{0}\t{1}\t{2}",
                        _fiscalOpen ? 1 : 0, Cents(_total), Cents(_paid));
                    break;
            }

            SetStateBits();
            if (code != 0)
            {
                // A refused command prints and changes nothing; a syntax error also sets status bit 0.0.
                if (code == ERR_SYNTAX)
                {
                    _status[0] |= 0x01;
                }
                answer = Field(code);
                return code;
            }
            File.AppendAllText(_paper, string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}", (char)command, data, Environment.NewLine));
            return 0;
        }

        /// <summary>
        /// One file per Z number from zRange_StartValue to zRange_EndValue.
        /// </summary>
        public int download_ANAF_ZRange()
        {
            if (!_open)
            {
                return ERR_NOT_CONNECTED;
            }
            if (zRange_StartValue > zRange_EndValue)
            {
                return ERR_BAD_PARAMETER;
            }
            for (int z = zRange_StartValue; z <= zRange_EndValue; z++)
            {
                string name = string.Format(CultureInfo.InvariantCulture, "Z_{0:D4}.txt", z);
                int result = WriteDownload(name, z.ToString(CultureInfo.InvariantCulture));
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// One file for the date range; dates as dd-MM-yy.
        /// </summary>
        public int download_ANAF_DTRange()
        {
            if (!_open)
            {
                return ERR_NOT_CONNECTED;
            }
            DateTime start, end;
            if (!Date(DateRange_StartValue, out start) || !Date(DateRange_EndValue, out end) || start > end)
            {
                return ERR_BAD_PARAMETER;
            }
            string name = string.Format(CultureInfo.InvariantCulture, "D_{0:yyMMdd}_{1:yyMMdd}.txt", start, end);
            return WriteDownload(name, string.Format(CultureInfo.InvariantCulture, "{0}\t{1}", DateRange_StartValue, DateRange_EndValue));
        }

        private int WriteDownload(string name, string content)
        {
            if (string.IsNullOrEmpty(_downloadPath) || !Directory.Exists(_downloadPath))
            {
                return ERR_FILE_WRITE;
            }
            try
            {
                File.WriteAllText(Path.Combine(_downloadPath, name), content + Environment.NewLine);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return ERR_FILE_WRITE;
            }
            return 0;
        }

        /// <summary>
        /// Receipt states: 2.3 fiscal receipt open, 2.5 non-fiscal receipt open.
        /// </summary>
        private void SetStateBits()
        {
            _status[2] |= (byte)((_fiscalOpen ? 0x08 : 0) | (_nonFiscalOpen ? 0x20 : 0));
        }

        /// <summary>
        /// Applies a discount or surcharge (0 none, 1 +%, 2 -%, 3 +value, 4 -value) to a sum.
        /// </summary>
        private static bool Adjust(decimal sum, string type, string value, out decimal result)
        {
            result = sum;
            int t;
            decimal v = 0;
            if (!int.TryParse(type, NumberStyles.Integer, CultureInfo.InvariantCulture, out t) || t < 0 || t > 4
                || (t != 0 && !Num(value, out v)))
            {
                return false;
            }
            decimal change = (t <= 2) ? Math.Round(sum * v / 100, 2, MidpointRounding.AwayFromZero) : v;
            result = (t == 1 || t == 3) ? sum + change : sum - change;
            return true;
        }

        private static bool Num(string s, out decimal value)
        {
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        private static bool Date(string s, out DateTime value)
        {
            return DateTime.TryParseExact(s, "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        private static long Cents(decimal sum)
        {
            return (long)Math.Round(sum * 100, 0, MidpointRounding.AwayFromZero);
        }

        private static string Field(int code)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}\t", code);
        }

        private static string PaperFile()
        {
            string path = Environment.GetEnvironmentVariable("DUDE_JOURNAL");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dude.txt");
            }
            return Path.GetFullPath(path);
        }
    }
}
