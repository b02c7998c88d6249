using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Text;

using NorsaRia.Data;

namespace NorsaRia.Utils
{
    partial class Datecs : GenericFiscalPrinter, IDisposable
    {
        /// <summary>
        /// Connection settings copied from Program.Settings by the constructor. OpenDriver hands
        /// either the address and port or the COM port and baud rate to a new driver object, so a
        /// change made through the properties below takes effect on the next OpenDriver.
        /// </summary>
        private string _comPort;
        private int _baudRate;
        private string _serverAddress;
        private int _serverPort;
        /// <summary>
        /// Set only by the constructor. OpenDriver treats every value other than LAN as serial, so
        /// a settings value that is neither RS232 nor LAN still ends up on the serial branch.
        /// </summary>
        private ConnectionType _connection;
        public ConnectionType Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// Field separator of the printer's parameter strings. Every command builder appends it
        /// after each field, and GetErrorStatus, GetFiscalSerial and ExecCommand split replies on
        /// it, so changing it changes both the sent and the parsed format at once.
        /// </summary>
        private string _separator = "\t";
        /// <summary>
        /// Selects the error status built by GetCommErrorStatus. WriteCommand resets it to 0 before
        /// each command, and 0 matches none of the Receive codes, so that case falls through to
        /// GetCommError.
        /// </summary>
        private byte _receiveCode;
        /// <summary>
        /// Text copied into every status's LastCommand: the Command enum name, a colon and the
        /// parameter string, e.g. "FISCAL_REPORTS:Z\t" for a Z report, with the tab kept as a raw
        /// character.
        /// </summary>
        private string lastCommand;
        /// <summary>
        /// Raw reply bytes for the checksum and data helpers. WriteCommand sets it to null, and
        /// while it is null the LastCommand text carries no READ= dump; InitReadBlock replaces it
        /// with an empty list and sets receiveBlock.
        /// </summary>
        private List<byte> readCommand;
        private bool receiveBlock = false;
        /// <summary>
        /// Frame sequence number. GetNextSequence keeps it in 32..125, and 255 is the transient
        /// value SetBackSequence leaves after stepping back from 32. It starts at 32, so the first
        /// GetNextSequence call yields 33.
        /// </summary>
        private byte sequenceNo = 32;
        /// <summary>
        /// currentdata and currentStatus hold the reply of the last command. WriteCommand clears
        /// them, the driver fills currentdata through its ref argument and the bit loop fills the
        /// status; GetErrorStatus reads both into the returned status. The next command overwrites
        /// them, so they must be read before the next WriteCommand.
        /// </summary>
        private string currentdata = String.Empty;
        /// <summary>
        /// Six bytes, each packed from eight status bits. CanForceClose and ForceClose test bits of
        /// byte 2, and BeginFiscal tests a bit of byte 1.
        /// </summary>
        private byte[] currentStatus = new byte[6];

        /// <summary>
        /// The COM driver object; null means not open. OpenDriver creates it and drops it on a
        /// failed open, and WriteCommand drops it when a call throws. GetStatus, GetDeviceInfo,
        /// Display and the PrintReport methods reopen it when they find it null, and ExecCommand
        /// reopens it after a Retry answer.
        /// </summary>
        private dude.CFD_DUDE dude;

        /// <summary>
        /// reading is cleared by WaitForReading when its wait ends. resetTimeout is written through
        /// ResetTimeout and StopReading while WaitForReading's loop reads it, and volatile keeps
        /// those cross-thread writes visible to the waiting loop.
        /// </summary>
        private volatile bool reading = false;
        private volatile bool resetTimeout = false;
        /// <summary>
        /// readingTimeOut is the length of one wait round in milliseconds. blockingTimeOut is
        /// compared with waitcount, not with a time, so it caps the number of rounds: 200 rounds of
        /// 500 ms allow up to about 100 seconds while the reader keeps calling ResetTimeout.
        /// </summary>
        private int readingTimeOut = 500;
        private int blockingTimeOut = 200;
        /// <summary>
        /// Static, so every instance shares the same counter; WaitForReading sets it to 0 on entry
        /// and counts its rounds in it.
        /// </summary>
        private static int waitcount = 0;
        /// <summary>
        /// Switches on the retry lines ExecCommand writes to Program.Logger; the constructor always
        /// sets it to true.
        /// </summary>
        private bool logPrinterBytes = false;
        /// <summary>
        /// Auto-reset event: each Set releases one WaitOne in WaitForReading and then resets
        /// itself, so a signal sent while nobody waits is kept for the next wait. Dispose(true)
        /// closes it.
        /// </summary>
        private EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        /// <summary>
        /// The four checksum characters of a received frame, in the layout CheckSum produces.
        /// InitReadBlock zeroes it and CheckCrc compares against it; crcStart and crcCount are the
        /// matching state that InitReadBlock clears.
        /// </summary>
        private byte[] commandCrc = new byte[4];

        private bool crcStart = false;
        private int crcCount = 0;

        /// <summary>
        /// Line length limits. maxFreeTextLength is 64 unless the constructor's settings value
        /// replaces it; it truncates free and non-fiscal text and is the chunk size PrintTicket
        /// splits long texts into. maxFiscalTextLength truncates item names in PrintFiscalItem.
        /// </summary>
        private int maxFreeTextLength = 64;
        private int maxFiscalTextLength = 72;

        /// <summary>
        /// Maps a report type to the single letter FISCAL_REPORTS expects, and PrintFiscalReport
        /// appends the tab, so DEPARTMENTS gives "D\t". An undefined enum value falls back to the X
        /// letter.
        /// </summary>
        private string getFiscalReportType(Datecs.FiscalReportType repType)
        {
            switch (repType)
            {
                case FiscalReportType.X:
                    return "X";
                case FiscalReportType.Z:
                    return "Z";
                case FiscalReportType.ECR:
                    return "E";
                case FiscalReportType.DEPARTMENTS:
                    return "D";
                case FiscalReportType.ITEM_GROUPS:
                    return "G";
                default:
                    return "X";
            }

        }

        #region Properties

        /// <summary>
        /// Plain accessors over the connection fields. OpenDriver reads them when it creates the
        /// driver object, and GetCommError quotes ComPort and BaudRate in its advice text.
        /// </summary>
        public string ComPort
        {
            get { return _comPort; }
            set { _comPort = value; }
        }
        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }
        public string ServerAddress
        {
            get { return _serverAddress; }
            set { _serverAddress = value; }
        }
        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// Reads every connection setting once, from Program.Settings.FiscalPrinter. A baud rate or
        /// LAN port that does not parse as an integer leaves BaudRate or ServerPort at 0, and
        /// OpenDriver then passes that 0 to the driver as is.
        /// </summary>
        public Datecs()
        {
            // Replaces the default of 64. This value sets the chunk size PrintTicket splits free
            // text into and the truncation applied in PrintFreeFiscalText and PrintNonFiscal.
            maxFreeTextLength = Program.Settings.GetMaxFreeFiscalTextLength();

            if (Program.Settings.FiscalPrinter.TipConexiune == ConnectionType.RS232)
            {
                this.ComPort = Program.Settings.FiscalPrinter.ComPort;
                int vc = 0;
                if (int.TryParse(Program.Settings.FiscalPrinter.VitezaCom, out vc))
                {
                    this.BaudRate = vc;
                }
                _connection = ConnectionType.RS232;
            }
            if (Program.Settings.FiscalPrinter.TipConexiune == ConnectionType.LAN)
            {
                this.ServerAddress = Program.Settings.FiscalPrinter.LanIP;
                int vs = 0;
                if (int.TryParse(Program.Settings.FiscalPrinter.LanPort, out vs))
                {
                    this.ServerPort = vs;
                }
                _connection = ConnectionType.LAN;
            }
            logPrinterBytes = true;
        }
        #endregion

        /// <summary>
        /// Returns the base class's model constant for this driver.
        /// </summary>
        public override string GetModel()
        {
            return GenericFiscalPrinter.MODEL_DATECS;
        }

        #region E-SERVER-OCX

        #region EventHandlers
        /// <summary>
        /// Does no work beyond blocking the calling thread for 100 ms.
        /// </summary>
        private void Serv_OnStatusChange()
        {
            Thread.Sleep(100);
        }
        #endregion

        /// <summary>
        /// Creates the COM object, gives it the connection read in the constructor and opens it.
        /// On failure the object is dropped, so the next GetStatus tries again.
        /// </summary>
        public override CommunicationStatus OpenDriver()
        {
            // A new driver object is created on every call, so ExecCommand's close-and-reopen gets
            // a fresh object rather than reopening the old one.
            dude = new global::dude.CFD_DUDE();
            if (_connection == ConnectionType.LAN)
            {
                // Only LAN selects TCP/IP; the setting read in the constructor decides which of
                // the two branches runs.
                dude.set_TCPIP(ServerAddress, ServerPort);
            }
            else
            {
                dude.set_RS232(ComPort, BaudRate);
            }

            // open_Connection reports success as 0. Any other result maps to GetCommError, a
            // CommnuincationError, so ExecCommand treats a failed reopen like a lost connection.
            if (dude.open_Connection() != 0)
            {
                dude = null;
                return GetCommError();
            }

            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Closes the connection but keeps the driver object, so GetStatus and the other lazy
        /// openers do not reopen it afterwards; ExecCommand calls OpenDriver itself right after
        /// this. A null driver counts as already closed.
        /// </summary>
        public override CommunicationStatus CloseDriver()
        {
            try
            {
                if (dude != null)
                {
                    dude.close_Connection();
                }

                return CommunicationStatus.Empty;
            }
            catch (Exception ex)
            {
                // The errors carry a generic communication text followed by the exception's
                // message. ExecCommand treats this status as a failed close and judges it on its
                // next pass instead of running the command.
                CommunicationStatus reply = CommunicationStatus.Empty;
                reply.HasError = true;
                reply.Errors = new string[] { "Eroare de comunicatie.", ex.Message };
                return reply;
            }
        }

        #region Lucru cu status

        /// <summary>
        /// Runs one printer command synchronously through the driver. It first clears the shared
        /// reply state, so a failed call never leaves the previous command's reply behind. It then
        /// passes the command byte as an int, the parameter string, and currentdata by reference
        /// for the reply text. True means only that the driver calls did not throw; the printer's
        /// own verdict is read afterwards from currentdata and currentStatus by GetErrorStatus.
        /// </summary>
        private bool WriteCommand(Command command, string data)
        {
            this.lastCommand = String.Format(CultureInfo.InvariantCulture, "{0}:{1}", command.ToString(), data);
            this.readCommand = null;
            this.currentdata = String.Empty;
            // A new array rather than clearing the old one: a CommunicationStatus returned earlier
            // keeps its StatusBytes reference to the previous array, so this command does not
            // change it.
            this.currentStatus = new byte[6];
            this._receiveCode = 0;

            try
            {
                int response = dude.execute_Command((int)command, data, ref this.currentdata);
                // Builds each of the six status bytes from eight bit queries to the driver, one
                // byte at a time.
                for (byte index = 0; index <= 5; index++)
                {
                    bool[] bits = new bool[8];
                    for (byte i = 0; i <= 7; i++)
                    {
                        bits[i] = dude.get_SBit_State(index, i);
                    }

                    // BitArray.CopyTo packs bits[0] into the lowest bit of the target byte and
                    // writes one byte at offset index. For example, if only bits 0 and 2 of status
                    // byte 1 are set, currentStatus[1] becomes 0x05.
                    BitArray bitArray = new BitArray(bits);
                    bitArray.CopyTo(this.currentStatus, index);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends here and is logged, including the NullReferenceException
                // raised when the driver object was dropped earlier. Setting dude to null marks
                // the connection as lost: ExecCommand closes and reopens it when the main thread
                // answers Retry, and the lazy openers recreate it.
                Program.Logger.WriteMessage("Eroare DUDE" + ex.Message);
                dude = null;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Encodes a command byte as four characters: two '0' characters, then the high and low
        /// nibble, each added to 48. Nibbles above 9 land past '9', so 0x4A gives '0','0','4',':'
        /// rather than hexadecimal letters.
        /// </summary>
        private List<byte> GenerateCommand(byte command)
        {
            List<byte> commandBytes = new List<byte>()
            {
                48,48
            };
            commandBytes.Add((byte)((command >> 4) + 48));
            commandBytes.Add((byte)((command & 15) + 48));
            return commandBytes;
        }
        /// <summary>
        /// Uses the same four-character nibble encoding for a length, e.g. 0x1F gives
        /// '0','0','1','?'. A byte has only two nibbles, so the first two characters are always
        /// '0'.
        /// </summary>
        private List<byte> CalculateLength(byte length)
        {
            List<byte> lengthBytes = new List<byte>()
            {
                48,48
            };
            lengthBytes.Add((byte)((length >> 4) + 48));
            lengthBytes.Add((byte)((length & 15) + 48));
            return lengthBytes;
        }

        /// <summary>
        /// Blocks the calling thread until the reader signals the handle or a round of
        /// readingTimeOut ms passes with no signal. A signal while resetTimeout is set starts
        /// another round; a signal with it cleared by StopReading, or reaching the blockingTimeOut
        /// cap, ends the loop. Returns true when the last round was signalled and false on a
        /// time-out; reading is cleared either way.
        /// </summary>
        private bool WaitForReading()
        {
            waitcount = 0;
            bool waited = false;
            do
            {
                waitcount++;
                waited = waitHandle.WaitOne(readingTimeOut);
            } while (waited && resetTimeout && waitcount < blockingTimeOut);

            reading = false;
            return waited;
        }
        /// <summary>
        /// Ends a wait successfully. resetTimeout is cleared before the signal so that the woken
        /// WaitForReading loop exits instead of starting another round.
        /// </summary>
        private void StopReading()
        {
            resetTimeout = false;
            waitHandle.Set();
        }
        /// <summary>
        /// Extends a wait by one more round of readingTimeOut ms. The flag stays set after the loop
        /// wakes, so every later signal extends the wait too until StopReading clears it.
        /// </summary>
        private void ResetTimeout()
        {
            resetTimeout = true;
            waitHandle.Set();
        }
        /// <summary>
        /// Prepares for a new incoming frame with an empty byte buffer and a cleared checksum
        /// state, so CheckCrc fails until four checksum characters have been stored.
        /// </summary>
        private void InitReadBlock()
        {
            readCommand = new List<byte>();
            receiveBlock = true;
            crcStart = false;
            crcCount = 0;
            commandCrc[0] = 0x00;
            commandCrc[1] = 0x00;
            commandCrc[2] = 0x00;
            commandCrc[3] = 0x00;
        }

        /// <summary>
        /// Advances the frame sequence number within 32..125: 124 becomes 125, and 125 wraps to 32.
        /// </summary>
        private byte GetNextSequence()
        {
            if (sequenceNo > 124)
                sequenceNo = 32;
            else
                sequenceNo++;

            return sequenceNo;
        }
        /// <summary>
        /// Undoes one GetNextSequence so that the resend reuses the same number. From 40 it gives
        /// 39, and the next GetNextSequence returns 40 again. From 32 it gives 255, which
        /// GetNextSequence treats as above 124 and turns back into 32.
        /// </summary>
        private void SetBackSequence()
        {
            if (sequenceNo == 32)
                sequenceNo = 255;
            else
                sequenceNo--;
        }

        /// <summary>
        /// Adds up every byte of the message as an int and encodes the sum with CheckSum. For
        /// example, bytes 0x30 and 0x31 sum to 0x61, which gives '0','0','6','1'.
        /// </summary>
        private byte[] GetCheckSum(byte[] message)
        {
            int num = 0;
            foreach (int value in message)
            {
                num += value;
            }

            return CheckSum(num);
        }

        /// <summary>
        /// Checks the stored frame checksum against the sum of readCommand's bytes. Both four-byte
        /// arrays are compared as integers, which amounts to comparing the four characters position
        /// by position.
        /// </summary>
        private Boolean CheckCrc()
        {
            // All four characters still zero, as InitReadBlock leaves them, means no checksum was
            // stored, so the check fails instead of comparing.
            if (BitConverter.ToInt32(commandCrc, 0) == 0)
                return false;

            if (readCommand == null)
                return false;

            int num = 0;
            foreach (int value in this.readCommand)
            {
                num += value;
            }

            byte[] actualCrc = CheckSum(num);
            if (BitConverter.ToInt32(actualCrc, 0) == BitConverter.ToInt32(commandCrc, 0))
                return true;

            return false;
        }

        /// <summary>
        /// Keeps only the low 16 bits of the sum and writes them as four nibble characters, most
        /// significant first, each nibble plus 48. For 0x1A3, the low byte 0xA3 gives bytes[2]=':'
        /// (10+48) and bytes[3]='3', and the high byte 0x01 gives bytes[0]='0' and bytes[1]='1', so
        /// the result reads "01:3".
        /// </summary>
        private byte[] CheckSum(int integerValue)
        {
            byte[] bytes = new byte[4];
            byte num = (byte)integerValue;
            bytes[3] = (byte)((num & 15) + 48);
            bytes[2] = (byte)(((num & 240) >> 4) + 48);
            // Bits above 15 are lost in the byte cast, so sums wrap every 0x10000: 0x101A3 gives
            // the same four characters as 0x1A3.
            num = (byte)(integerValue >> 8);
            bytes[1] = (byte)((num & 15) + 48);
            bytes[0] = (byte)(((num & 240) >> 4) + 48);

            return bytes;
        }

        /// <summary>
        /// Assumed reply layout: data starts at offset 9 and ends at the last Receive.SEP (0x04),
        /// followed by the six status bytes. Without SEP the previous currentdata and status stay
        /// as they were. If SEP sits before offset 9, or fewer than six bytes follow it, GetRange
        /// or Array.Copy throws.
        /// </summary>
        private void GetDataFromCommand()
        {
            int endData = this.readCommand.LastIndexOf((byte)Receive.SEP);
            if (endData > -1)
            {
                // GetRange(9, endData - 9) takes the bytes from offset 9 up to, but not including,
                // the separator. With SEP at offset 14 that is offsets 9 to 13, five characters,
                // and the status is then copied from offsets 15 to 20. Encoding.ASCII turns any
                // byte above 127 into '?'.
                this.currentdata = Encoding.ASCII.GetString(this.readCommand.GetRange(9, endData - 9).ToArray());
                Array.Copy(this.readCommand.ToArray(), endData + 1, this.currentStatus, 0, 6);
            }
        }

        #endregion

        #region Comenzi imprimare

        #region OLD Last doc message
        /// <summary>
        /// Prints a barcode after checking length and characters for each type. A failed check
        /// throws before anything is sent, and inside PrintTicket ExecCommand turns the exception
        /// into an error status carrying its message. The parameter string is the type number, the
        /// data and, for QR codes only, the size, so QRCODE with "ABC" and size 5 sends
        /// "4\tABC\t5\t".
        /// </summary>
        public CommunicationStatus PrintBarcode(BarcodeType codeType, string data, int qrSize)
        {
            // Digits only, at least one; the length checks that use it set the exact counts for
            // each type.
            string pattern = @"^\d+$";

            if (codeType == BarcodeType.EAN8 && data.Length != 8)
            {
                throw new ArgumentNullException("codeType EAN8", "must have 8 digits");
            }
            if (codeType == BarcodeType.EAN8 && !Regex.IsMatch(data, pattern))
            {
                throw new ArgumentNullException("codeType EAN8", "must contains only digits");
            }
            if (codeType == BarcodeType.EAN13 && data.Length != 13)
            {
                throw new ArgumentNullException("codeType EAN13", "must have 13 digits");
            }
            if (codeType == BarcodeType.EAN13 && !Regex.IsMatch(data, pattern))
            {
                throw new ArgumentNullException("codeType EAN13", "must contains only digits");
            }
            if (codeType == BarcodeType.CODE2OF5 && (data.Length < 3 || data.Length > 22))
            {
                throw new ArgumentNullException("codeType CODE2OF5", "must have between 3-22 digits");
            }
            if (codeType == BarcodeType.CODE2OF5 && !Regex.IsMatch(data, pattern))
            {
                throw new ArgumentNullException("codeType CODE2OF5", "must contains only digits");
            }
            // CODE128 is checked for length only, so letters and symbols pass; QR data is likewise
            // checked only for length, plus a size of 3 to 10.
            if (codeType == BarcodeType.CODE128 && (data.Length < 3 || data.Length > 31))
            {
                throw new ArgumentNullException("codeType CODE128", "must have between 3-31 chars");
            }
            if (codeType == BarcodeType.QRCODE && (data.Length < 3 || data.Length > 279))
            {
                throw new ArgumentNullException("codeType QRCODE", "must have between 3-279 chars");
            }
            if (codeType == BarcodeType.QRCODE && (qrSize < 3 || qrSize > 10))
            {
                throw new ArgumentNullException("qrSize", "must have between 3-10");
            }

            var data1 = "";
            // Only QR codes carry the third field, and for every other type qrSize is ignored,
            // e.g. EAN8 with "12345670" sends "1\t12345670\t".
            if (codeType == BarcodeType.QRCODE)
            {
                data1 = string.Format(CultureInfo.InvariantCulture, "{0}{3}{1}{3}{2}{3}", (int)codeType, data, qrSize, _separator);
            }
            else
            {
                data1 = string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}{2}", (int)codeType, data, _separator);
            }


            // A failed driver call returns GetCommErrorStatus; otherwise GetErrorStatus reads the
            // printer's status bits and error code. Every command method below ends with this same
            // two-way check.
            bool commandWriteResult = this.WriteCommand(Command.PRINT_BARCODE, data1);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Asks the printer for its date and time; the reply text comes back unparsed in the
        /// status's ReturnData.
        /// </summary>
        public CommunicationStatus GetDateTime()
        {
            bool commandWriteResult = this.WriteCommand(Command.INFO_DATE_HOUR, String.Empty);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Reads the active VAT rates; the reply comes back unparsed in ReturnData for the caller
        /// to split.
        /// </summary>
        public CommunicationStatus GetActiveVatRates()
        {
            bool commandWriteResult = this.WriteCommand(Command.GET_ACTIVE_VAT_RATES, String.Empty);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Sets five VAT rates, each checked to lie between 0 and 99.99 before anything is sent.
        /// Decimals are written with the invariant culture and keep their scale, so 19M, 9.00M, 5M,
        /// 0M and 0M give "19\t9.00\t5\t0\t0\t".
        /// </summary>
        public CommunicationStatus SetVatRates(decimal vatA, decimal vatB, decimal vatC, decimal vatD, decimal vatE)
        {
            if (vatA < 0 || vatA > 99.99M)
            {
                throw new ArgumentNullException("vatA", "must be between 0 and 99.99");
            }
            if (vatB < 0 || vatB > 99.99M)
            {
                throw new ArgumentNullException("vatB", "must be between 0 and 99.99");
            }
            if (vatC < 0 || vatC > 99.99M)
            {
                throw new ArgumentNullException("vatC", "must be between 0 and 99.99");
            }
            if (vatD < 0 || vatD > 99.99M)
            {
                throw new ArgumentNullException("vatD", "must be between 0 and 99.99");
            }
            if (vatE < 0 || vatE > 99.99M)
            {
                throw new ArgumentNullException("vatE", "must be between 0 and 99.99");
            }

            string data = string.Format(CultureInfo.InvariantCulture, "{0}{5}{1}{5}{2}{5}{3}{5}{4}{5}", vatA, vatB, vatC, vatD, vatE, _separator);

            bool commandWriteResult = this.WriteCommand(Command.SET_VAT_RATES, data);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            CommunicationStatus reply = GetErrorStatus();
            // Any comments from GetErrorStatus are dropped; only errors and warnings are kept for
            // this command.
            reply.Comments = new string[] { };
            return reply;
        }

        /// <summary>
        /// Prints one of the daily reports by its letter, e.g. Z sends "Z\t". Unlike the
        /// PrintReport wrappers further down, this method does not open the driver itself.
        /// </summary>
        public CommunicationStatus PrintFiscalReport(FiscalReportType repType)
        {
            bool commandWriteResult = this.WriteCommand(Command.FISCAL_REPORTS, String.Format(CultureInfo.InvariantCulture, "{0}{1}",
                getFiscalReportType(repType), _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }
        /// <summary>
        /// Reads the device information and takes the fiscal serial from the reply. Only the number
        /// of reply fields is checked before the serial is taken.
        /// </summary>
        private CommunicationStatus GetFiscalSerial()
        {
            // The parameter is the single field 1. The reply is split on tabs with empty fields
            // kept, so "0\tA\tB\t" splits into four fields and field 2, "B", becomes the serial.
            bool commandWriteResult = this.WriteCommand(Command.DEVICE_INFO, String.Format(CultureInfo.InvariantCulture, "1{0}", _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();

            string[] data = this.currentdata.Split(new string[] { _separator }, StringSplitOptions.None);
            CommunicationStatus reply = CommunicationStatus.Empty;
            // Fewer than three fields gives an error; an empty reply, for example, splits into one
            // empty field.
            if (data.Count() < 3)
            {
                reply.HasError = true;
                reply.Errors = new string[] { "Raspuns citire serie fiscala invalid" };
                return reply;
            }
            else
            {
                // Program.FiscalSerial is program-wide state, so this call changes the serial seen
                // by every other part of the program.
                Program.FiscalSerial = data[2];
            }

            return reply;
        }
        /// <summary>
        /// Turns the last command's shared reply into a status in two stages. First
        /// DatecsStatusMessage.GetError reads the six status bytes and fills errors, warnings and
        /// comments. Only when that finds no error is the reply text checked: its first
        /// tab-separated field must be an integer, and a non-zero value is an error looked up in
        /// ErrorCodes. The status is typed CommandError even when nothing failed, and it carries
        /// currentdata and the status array.
        /// </summary>
        private CommunicationStatus GetErrorStatus()
        {
            CommunicationStatus reply = new CommunicationStatus(false);
            List<string> errors = new List<string>();
            List<string> warnings = new List<string>();
            List<string> comments = new List<string>();

            if (DatecsStatusMessage.GetError(this.currentStatus, errors, warnings, comments))
            {
                reply.HasError = true;
            }

            reply.ErrorType = CommunicationErrorType.CommandError;
            reply.Errors = errors.ToArray();
            reply.Warnings = warnings.ToArray();
            reply.Comments = comments.ToArray();
            // When raw bytes are present, they are appended after "READ=" in BitConverter's
            // hyphenated hex, e.g. bytes 0x01 and 0x2A give "01-2A".
            reply.LastCommand = (readCommand != null) ? String.Format(CultureInfo.InvariantCulture, "{0} READ={1}", this.lastCommand, BitConverter.ToString(this.readCommand.ToArray())) : this.lastCommand;

            if (!reply.HasError)
            {
                if (currentdata == null)
                {
                    reply.HasError = true;
                    reply.Errors = new string[] { "Raspuns comanda CURRENT_FISCAL invalid." }.Join(reply.Errors);
                }
                else
                {
                    // The error code is the text before the first tab. A reply with no tab (index
                    // -1) or starting with one (index 0) has no code field and counts as invalid,
                    // so even an empty reply to a command the printer accepted becomes an error.
                    int indexOfSeparator = currentdata.IndexOf(_separator);
                    if (indexOfSeparator <= 0)
                    {
                        reply.HasError = true;
                        reply.Errors = new string[] { "Raspuns comanda CURRENT_FISCAL invalid." }.Join(reply.Errors);
                    }
                    else
                    {
                        string errorCode = currentdata.Substring(0, indexOfSeparator);
                        int intErrorCode = 0;
                        if (!Int32.TryParse(errorCode, out intErrorCode))
                        {
                            reply.HasError = true;
                            reply.Errors = new string[] { "Raspuns comanda CURRENT_FISCAL invalid." }.Join(reply.Errors);
                        }
                        else
                        {
                            // Zero is success. A reply starting "-42\t" carries a code that is not
                            // in ErrorCodes and yields "Cod eroare necunoscut: -42", while a
                            // listed code yields its table text; either way that text is joined
                            // with reply.Errors.
                            if (intErrorCode != 0)
                            {
                                string sError;
                                if (!ErrorCodes.TryGetValue(intErrorCode, out sError))
                                {
                                    sError = string.Format(CultureInfo.InvariantCulture, "Cod eroare necunoscut: {0}", intErrorCode);
                                }
                                reply.HasError = true;
                                reply.Errors = new string[] { sError }.Join(reply.Errors);
                            }
                        }
                    }
                }
            }

            // ReturnData is the whole raw reply, which ExecCommand splits again when it checks the
            // receipt state after a retry.
            reply.ReturnData = this.currentdata;
            reply.StatusBytes = currentStatus;

            return reply;
        }

        /// <summary>
        /// Chooses the error status for a failed driver call from _receiveCode. Only NAK, BLK and
        /// SER have their own texts; any other value, including the 0 that WriteCommand sets, gives
        /// GetCommError.
        /// </summary>
        private CommunicationStatus GetCommErrorStatus()
        {
            switch (_receiveCode)
            {
                case (byte)Receive.BLK:
                    return this.GetBlockingError();
                case (byte)Receive.NAK:
                    return this.GetNAKError();
                case (byte)Receive.SER:
                    return this.GetSerialError();
                default:
                    return GetCommError();
            }
        }
        /// <summary>
        /// Its ErrorType is BlockingError, not the communication type, so ExecCommand hands it to
        /// the main thread at once instead of resending it automatically.
        /// </summary>
        private CommunicationStatus GetBlockingError()
        {
            string[] errors = new string[] { "Imprimanta blocata." };
            string[] comments = new string[] { "Inchide/Deschide imprimnata." };

            CommunicationStatus reply = new CommunicationStatus(true);
            reply.ErrorType = CommunicationErrorType.BlockingError;
            reply.Errors = errors;
            reply.Warnings = new string[] { };
            reply.Comments = comments;
            reply.LastCommand = (readCommand != null) ? String.Format(CultureInfo.InvariantCulture, "{0} READ={1}", this.lastCommand, BitConverter.ToString(this.readCommand.ToArray())) : this.lastCommand;

            return reply;
        }
        /// <summary>
        /// A communication error, so ExecCommand resends it automatically. After a Retry answer, a
        /// NAK in _receiveCode also makes ExecCommand close and reopen the connection before
        /// resending.
        /// </summary>
        private CommunicationStatus GetNAKError()
        {
            string[] errors = new string[] { "Eroare de comunicatie.(NAK)." };
            string[] comments = new string[] { "Inchide/Deschide imprimnata." };

            CommunicationStatus reply = new CommunicationStatus(true);
            reply.ErrorType = CommunicationErrorType.CommnuincationError;
            reply.Errors = errors;
            reply.Warnings = new string[] { };
            reply.Comments = comments;
            reply.LastCommand = (readCommand != null) ? String.Format(CultureInfo.InvariantCulture, "{0} READ={1}", this.lastCommand, BitConverter.ToString(this.readCommand.ToArray())) : this.lastCommand;

            return reply;
        }
        /// <summary>
        /// A failed port write, reported as a communication error with a single empty comment line.
        /// </summary>
        private CommunicationStatus GetSerialError()
        {
            string[] errors = new string[] { "Eroare de comunicatie.(com.Write exception)." };
            string[] comments = new string[] { "" };

            CommunicationStatus reply = new CommunicationStatus(true);
            reply.ErrorType = CommunicationErrorType.CommnuincationError;
            reply.Errors = errors;
            reply.Warnings = new string[] { };
            reply.Comments = comments;
            reply.LastCommand = (readCommand != null) ? String.Format(CultureInfo.InvariantCulture, "{0} READ={1}", this.lastCommand, BitConverter.ToString(this.readCommand.ToArray())) : this.lastCommand;

            return reply;
        }
        /// <summary>
        /// The default communication failure, used for driver exceptions and failed opens. Its last
        /// comment quotes the ComPort and BaudRate properties as they are at the time of the call.
        /// </summary>
        private CommunicationStatus GetCommError()
        {
            string[] errors = new string[] { "Eroare de comunicatie. Nu sa primit nici un raspuns de la imprimanta" };
            string[] comments = new string[] { "Verifica daca imprimanta este pornita sau daca are erori.",
                                           "Verifica cablul de conectare.",
                                           "Verifica setarile de conectare (Port si BaudRate)",
                                           String.Format(CultureInfo.InvariantCulture, "Setari curente: Port={0},BaudRate={1}", this.ComPort, this.BaudRate)};

            CommunicationStatus reply = new CommunicationStatus(true);
            reply.ErrorType = CommunicationErrorType.CommnuincationError;
            reply.Errors = errors;
            reply.Warnings = new string[] { };
            reply.Comments = comments;
            reply.LastCommand = (readCommand != null) ? String.Format(CultureInfo.InvariantCulture, "{0} READ={1}", this.lastCommand, BitConverter.ToString(this.readCommand.ToArray())) : this.lastCommand;

            return reply;
        }

        /// <summary>
        /// Reads the printer status. PrintTicket calls it before opening any receipt, so a printer
        /// fault is reported before a receipt command is sent.
        /// </summary>
        public CommunicationStatus GetPrinterStatus()
        {
            bool commandWriteResult = this.WriteCommand(Command.INFO_STATUS, String.Empty);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Reads the state of the open fiscal transaction. ExecCommand calls it after a Retry
        /// answer to decide whether the failed command already took effect.
        /// </summary>
        public CommunicationStatus GetFiscalTransactionStatus()
        {
            bool commandWriteResult = this.WriteCommand(Command.INFO_FISCAL_TRANSACTION, String.Empty);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        #endregion

        /// <summary>
        /// Opens a fiscal receipt after range checks on the operator code (1-30), password
        /// (1-99999999) and till number (1-99999); invoice may only be null, empty or "I" in either
        /// case. The password is padded to at least four digits, so operator 1, password 12, till
        /// 1, no invoice and no client send "1\t0012\t1\t\t\t".
        /// </summary>
        public CommunicationStatus BeginFiscal(int opCode, int opPwd, int tillNo, string invoice, string clientTaxNo)
        {
            if (opCode < 1 || opCode > 30)
            {
                throw new ArgumentException("opCode", "Must be between 1 and 30");
            }
            if (opPwd < 1 || opPwd > 99999999)
            {
                throw new ArgumentException("opPwd", "Must be between 1 and 99999999");
            }
            if (tillNo < 1 || tillNo > 99999)
            {
                throw new ArgumentException("tillNo", "Must be between 1 and 99999");
            }
            // Lower-case "i" passes the check and is sent as given, not upper-cased.
            if (!string.IsNullOrEmpty(invoice) && (invoice.ToUpper() != "I"))
            {
                throw new ArgumentException("invoice", "Must be I or nothing");
            }
            string data = string.Format(CultureInfo.InvariantCulture, "{0}{5}{1}{5}{2}{5}{3}{5}{4}{5}", opCode, opPwd.ToString().PadLeft(4, '0'), tillNo, invoice, clientTaxNo, _separator);

            bool commandWriteResult = this.WriteCommand(Command.FISCAL_OPEN, data);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            CommunicationStatus reply = GetErrorStatus();


            // Bit 2 of status byte 1 picks which of two advice texts goes with the status. One of
            // them is added whether or not the command failed.
            if (DatecsStatusMessage.GetStatusBit(currentStatus[1], 2))
            {
                reply.Comments = new string[] { "Apasati Renunta si Inchide. Apoi mergeti al sectiunea rapoarte si generati raportul Z" }.Join(reply.Comments);
            }
            else
            {
                reply.Comments = new string[] { "Posibile cauze:bon fiscal deschis, bon nefiscal deschis, parola sau operator gresite,erori de memorie fiscala" }.Join(reply.Comments);
            }
            return reply;
        }

        /// <summary>
        /// Prints a line of free text inside an open fiscal receipt, truncated to
        /// maxFreeTextLength. The flags become 1 or 0 and the alignment its number, so "Hi" in bold
        /// and centred sends "Hi\t1\t0\t0\t0\t1\t".
        /// </summary>
        public CommunicationStatus PrintFreeFiscalText(string freeText, bool bold, bool italic, bool doubleH, bool underline, NonFiscalTextAlignment alignment)
        {
            string data = string.Format(CultureInfo.InvariantCulture, "{0}{6}{1}{6}{2}{6}{3}{6}{4}{6}{5}{6}"
                , freeText.Truncate(this.maxFreeTextLength), bold ? 1 : 0, italic ? 1 : 0, doubleH ? 1 : 0, underline ? 1 : 0, (int)alignment, _separator);

            bool commandWriteResult = this.WriteCommand(Command.FISCAL_FREE_TEXT, data);
            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Registers one sale line. The name must be non-empty, the VAT group 1-6, the quantity
        /// above 0 and the department 0-99, and percent discounts or surcharges must lie between 0
        /// and 100. Price is not checked, so negative prices pass; PrintTicket relies on this for
        /// lines with a negative quantity or price.
        /// </summary>
        public CommunicationStatus PrintFiscalItem(string pluName, int vat, decimal price, decimal qty, FiscalItemDiscountType discType, decimal discVal
            , int dep, string um)
        {
            if (String.IsNullOrEmpty(pluName))
                throw new ArgumentException("pluName", "Must be a string not empty");
            if (vat < 1 || vat > 6)
                throw new ArgumentException("vat", "Must be between 1-6");
            if (qty <= 0)
                throw new ArgumentException("qty", "Must be > 0");
            if (dep < 0 || dep > 99)
                throw new ArgumentException("dep", "Must be between 0-99");
            if ((discType == FiscalItemDiscountType.DISCOUNT_PERCENT || discType == FiscalItemDiscountType.SURCHARGE_PERCENT) && (discVal < 0 || discVal > 100))
                throw new ArgumentException("discVal", "Must be between 0-100 pentru discType procent");

            // The discount field is left empty for NO_DISCOUNT, and the unit name is cut to six
            // characters. For example, "Tea", VAT 1, price 2.50M, quantity 2M, no discount,
            // department 1 and "BUC" send "Tea\t1\t2.50\t2\t0\t\t1\tBUC\t".
            string data = string.Format(CultureInfo.InvariantCulture, "{0}{8}{1}{8}{2}{8}{3}{8}{4}{8}{5}{8}{6}{8}{7}{8}"
                , pluName.Truncate(this.maxFiscalTextLength), vat, price, qty, (int)discType
                , (discType == FiscalItemDiscountType.NO_DISCOUNT) ? String.Empty : discVal.ToString(CultureInfo.InvariantCulture)
                , dep, um.Truncate(6), _separator);

            bool commandWriteResult = this.WriteCommand(Command.FISCAL_SALE, data);
            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Payment codes by name. SendPayment and PrintTicket pass plain integers, so these names
        /// do not constrain the codes sent on that path.
        /// </summary>
        public enum FiscalPaymentType
        {
            NUMERAR = 0,
            CARD = 1,
            CREDIT = 2,
            TICHETE_MASA = 3,
            TICHETE_VALORICE = 4,
            VOUCHER = 5,
            PLATA_MODERNA = 6,
            CARD_AVANS_NUMERAR = 7,
            ALTE_METODE = 8
        };

        /// <summary>
        /// Records a payment of amount under paymentCode; a negative amount throws before sending.
        /// Zero is accepted, and PrintTicket sends code 0 with amount 0 when a ticket has no
        /// positive payment. Code 0 with 12.50 sends "0\t12.50\t".
        /// </summary>
        public CommunicationStatus SendPayment(int paymentCode, decimal amount)
        {
            if (amount < 0)
                throw new ArgumentException("amount", "Must be >0");

            bool commandWriteResult = this.WriteCommand(Command.FISCAL_PAY, string.Format(
                CultureInfo.InvariantCulture, "{0}{2}{1}{2}", paymentCode, amount, _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Closes the fiscal receipt. When it fails inside PrintTicket and the main thread answers
        /// Retry, ExecCommand skips the resend if the printer already reports no open receipt.
        /// </summary>
        public CommunicationStatus EndFiscal()
        {
            bool commandWriteResult = this.WriteCommand(Command.FISCAL_CLOSE, String.Empty);

            if (!commandWriteResult)
                return GetCommErrorStatus();
            return GetErrorStatus();
        }

        /// <summary>
        /// With the flag set, the parameter is "1\t"; without it, only the tab is sent.
        /// </summary>
        public CommunicationStatus GetDiagInfo(bool withFirmwareChecksum)
        {

            bool commandWriteResult = this.WriteCommand(Command.INFO_DIAG, string.Format(CultureInfo.InvariantCulture, "{0}{1}", (withFirmwareChecksum) ? "1" : String.Empty, _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();
            return GetErrorStatus();
        }

        /// <summary>
        /// Cancels the open fiscal receipt. CancelReceipt calls it directly, without opening the
        /// driver first.
        /// </summary>
        public CommunicationStatus CancelFiscal()
        {

            bool commandWriteResult = this.WriteCommand(Command.FISCAL_CANCEL, String.Empty);

            if (!commandWriteResult)
                return GetCommErrorStatus();
            return GetErrorStatus();
        }

        /// <summary>
        /// Values are sent as numbers. PrintTicket passes a non-fiscal item's Line only when it is
        /// 1, 2 or 3, which matches these members.
        /// </summary>
        public enum LineSeparator { MINUS = 1, MINUS_SPACE = 2, EQUAL = 3 };
        public CommunicationStatus PrintSeparatorLine(LineSeparator tip)
        {
            bool commandWriteResult = this.WriteCommand(Command.PRINT_SEPARATOR_LINE, string.Format(CultureInfo.InvariantCulture, "{0}{1}", (int)tip, _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Report kinds are sent as the first field; PrintFiscalReportInInterval only maps to SHORT
        /// and DETAILED.
        /// </summary>
        public enum FiscalMemoryReportType { SHORT = 0, DETAILED = 1, FILE_SHORT = 10, FILE_DETAILED = 11 };
        public CommunicationStatus FiscalMemoryReport(FiscalMemoryReportType repType, DateTime startDate, DateTime endDate)
        {
            // Equal dates pass, so a one-day report has the same start and end date.
            if (endDate < startDate)
                throw new InvalidOperationException("endDate must be greater the startDate");

            // Dates are written as two-digit day, month and year joined by hyphens. A hyphen is a
            // literal in a custom format string, so the current culture's date separator does not
            // change it.
            string data = string.Format(CultureInfo.InvariantCulture, "{0}{3}{1}{3}{2}{3}", (int)repType, startDate.ToString("dd-MM-yy"), endDate.ToString("dd-MM-yy"), _separator);

            bool commandWriteResult = this.WriteCommand(Command.FISCAL_MEMORY_REPORT_BY_DATE, data);

            if (!commandWriteResult)
            {
                return GetCommErrorStatus();
            }

            return GetErrorStatus();
        }

        /// <summary>
        /// Sends a cash movement whose first field is the direction: 0 from
        /// AddMoneyIntoCashRegister and 1 from ExtractMoneyFromCashRegister. Neither tip nor amount
        /// is range-checked here.
        /// </summary>
        public CommunicationStatus CashInOut(int tip, decimal amount)
        {
            string data = string.Format(CultureInfo.InvariantCulture, "{0}{2}{1}{2}", tip, amount, _separator);

            bool commandWriteResult = this.WriteCommand(Command.FISCAL_CASH, data);

            if (!commandWriteResult)
            {
                return GetCommErrorStatus();
            }

            return GetErrorStatus();
        }
        #endregion

        #region Display
        /// <summary>
        /// Clears the display; PrintDisplay calls it first when a line is empty.
        /// </summary>
        public CommunicationStatus ClearDisplay()
        {
            bool commandWriteResult = this.WriteCommand(Command.DISPLAY_CLEAR, String.Empty);

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        /// <summary>
        /// Writes the two display lines as two separate commands. When either line is null or empty
        /// the display is cleared first, and a null line is then sent as just the tab. An error on
        /// the clear or on the upper line returns before the lower line is sent.
        /// </summary>
        public CommunicationStatus PrintDisplay(string line1, string line2)
        {
            if (String.IsNullOrEmpty(line1) || String.IsNullOrEmpty(line2))
            {
                CommunicationStatus status1 = this.ClearDisplay();
                if (status1.HasError)
                {
                    return status1;
                }
            }

            bool commandWriteResult = this.WriteCommand(Command.DISPLAY_SHOW_UPPER_LINE, String.Format(CultureInfo.InvariantCulture, "{0}{1}", line1, _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();

            CommunicationStatus upper = GetErrorStatus();
            if (upper.HasError)
                return upper;

            commandWriteResult = this.WriteCommand(Command.DISPLAY_SHOW_LOWER_LINE, String.Format(CultureInfo.InvariantCulture, "{0}{1}", line2, _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }
        #endregion

        #region NonFiscal
        /// <summary>
        /// Opens a non-fiscal receipt. The flag is inverted in the parameter: header true sends
        /// "0\t" and false sends "1\t". EndNonFiscal maps footer the same way.
        /// </summary>
        public CommunicationStatus BeginNonFiscal(bool header)
        {
            bool commandWriteResult = this.WriteCommand(Command.NONFISCAL_OPEN, String.Format(CultureInfo.InvariantCulture, "{0}{1}", (header) ? 0 : 1, _separator));
            if (!commandWriteResult)
                return GetCommErrorStatus();
            return GetErrorStatus();
        }
        public CommunicationStatus EndNonFiscal(bool footer)
        {
            bool commandWriteResult = this.WriteCommand(Command.NONFISCAL_CLOSE, String.Format(CultureInfo.InvariantCulture, "{0}{1}", (footer) ? 0 : 1, _separator));
            if (!commandWriteResult)
                return GetCommErrorStatus();
            return GetErrorStatus();
        }

        /// <summary>
        /// Prints one non-fiscal line after truncating it to maxFreeTextLength. The fields follow
        /// PrintFreeFiscalText's order, with a condensed flag added at the end, and comments from
        /// GetErrorStatus are dropped.
        /// </summary>
        public CommunicationStatus PrintNonFiscal(string rowToPrint, bool bold, bool italic, bool doubleH, bool underline, NonFiscalTextAlignment alignment, bool condensed)
        {
            if (rowToPrint == null)
                throw new ArgumentNullException(rowToPrint);

            rowToPrint = rowToPrint.Truncate(this.maxFreeTextLength);
            string data = string.Format(CultureInfo.InvariantCulture, "{0}{7}{1}{7}{2}{7}{3}{7}{4}{7}{5}{7}{6}{7}",
                rowToPrint, bold ? 1 : 0, italic ? 1 : 0, doubleH ? 1 : 0, underline ? 1 : 0, (int)alignment, condensed ? 1 : 0, _separator);
            bool commandWriteResult = this.WriteCommand(Command.NONFISCAL_TEXT, data);
            if (!commandWriteResult)
                return GetCommErrorStatus();

            CommunicationStatus reply = GetErrorStatus();
            List<string> comments = new List<string>();
            reply.Comments = comments.ToArray();
            return reply;
        }
        #endregion

        #region Functions for Status
        /// <summary>
        /// Sends the subtotal with an optional discount or surcharge, e.g. no print, no display and
        /// a 10 percent discount send "0\t0\t2\t10\t". PrintTicket calls it with both flags false
        /// to apply receipt-level discounts.
        /// </summary>
        public CommunicationStatus PrintSubTotal(bool print, bool display, FiscalItemDiscountType discType, decimal discValue)
        {
            bool commandWriteResult = this.WriteCommand(Command.FISCAL_SUBTOTAL, string.Format(CultureInfo.InvariantCulture, "{0}{4}{1}{4}{2}{4}{3}{4}", (print) ? 1 : 0, (display) ? 1 : 0, (int)discType, discValue, _separator));

            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        #endregion

        #region Generic fiscal printer methods
        /// <summary>
        /// Opens the driver if it is not open, then reads the printer status; a failed open is
        /// returned without sending anything. Several entry points below call this first, so they
        /// get the lazy open too.
        /// </summary>
        public override CommunicationStatus GetStatus()
        {
            CommunicationStatus response = CommunicationStatus.Empty;
            if (this.dude == null)
            {
                response = this.OpenDriver();
            }
            if (response.HasError)
                return response;

            return this.GetPrinterStatus();
        }

        /// <summary>
        /// Uses the same lazy open, then reads the fiscal serial into Program.FiscalSerial.
        /// </summary>
        public override CommunicationStatus GetDeviceInfo(bool lastFiscalReceipt)
        {
            CommunicationStatus response = CommunicationStatus.Empty;
            if (this.dude == null)
            {
                response = this.OpenDriver();
            }
            if (response.HasError)
                return response;

            return this.GetFiscalSerial();
        }

        /// <summary>
        /// Prints a whole ticket, chosen by its type, as a chain of printer commands, each run
        /// through ExecCommand. A step that ends in Abort jumps to FIN and the remaining steps are
        /// skipped; no cancel is sent, so a partly printed receipt stays as the printer holds it.
        /// Both exits mark AsyncStatus completed and signal ThreadingHelper.MainThread. The normal
        /// exit returns AsyncStatus, FIN returns CommunicationStatus.Empty, and an unknown ticket
        /// type goes straight to FIN.
        /// </summary>
        public override CommunicationStatus PrintTicket(Ticket ticket)
        {
            // Reset so that the result reflects only this ticket's commands; ExecCommand replaces
            // it with each command's status.
            AsyncStatus = CommunicationStatus.Empty;

            List<FPrintItem> lines = null;

            switch (ticket.TicketType)
            {
                case TicketType.ReportX:
                    // Report and cash tickets run a single command with no check sum. The report
                    // commands use whatever driver is open, while the period and cash methods open
                    // it through GetStatus.
                    if (ExecCommand(() => PrintFiscalReport(FiscalReportType.X), null, null, CommunicationErrorContext.FiscalReport, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                case TicketType.ReportZ:
                    if (ExecCommand(() => PrintFiscalReport(FiscalReportType.Z), null, null, CommunicationErrorContext.FiscalReport, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                case TicketType.ReportEcr:
                    if (ExecCommand(() => PrintFiscalReport(FiscalReportType.ECR), null, null, CommunicationErrorContext.FiscalReport, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                case TicketType.ReportDep:
                    if (ExecCommand(() => PrintFiscalReport(FiscalReportType.DEPARTMENTS), null, null, CommunicationErrorContext.FiscalReport, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                case TicketType.ReportItems:
                    if (ExecCommand(() => PrintFiscalReport(FiscalReportType.ITEM_GROUPS), null, null, CommunicationErrorContext.FiscalReport, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                case TicketType.ReportPeriod:
                    if (ExecCommand(() => PrintFiscalReportInInterval(ticket.ReportIntervalType, ticket.DateFrom, ticket.DateTo), null, null, CommunicationErrorContext.FiscalReport, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                case TicketType.MonetaryAdd:
                    if (ExecCommand(() => AddMoneyIntoCashRegister(ticket.Monetary), null, null, CommunicationErrorContext.Monetary, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                case TicketType.MonetarySubstract:
                    if (ExecCommand(() => ExtractMoneyFromCashRegister(ticket.Monetary), null, null, CommunicationErrorContext.Monetary, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                // Fiscal receipt, in this order: status, open, header lines, items with their
                // barcodes and descriptions, receipt discounts, texts before payment, payments,
                // receipt barcodes, closing texts, and close.
                case TicketType.BonFiscal:
                    if (ExecCommand(() => GetPrinterStatus(), null, null, CommunicationErrorContext.Status, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    // Operator code and password come from the ticket's operator; till, invoice
                    // flag and client tax number come from its receipt data. BeginFiscal's range
                    // checks throw for out-of-range values, and ExecCommand reports that as an
                    // error status.
                    if (ExecCommand(() => BeginFiscal(ticket.Operator.Cod, ticket.Operator.Parola, ticket.BonFiscal.Casa, ticket.BonFiscal.Factura, ticket.BonFiscal.Client), null, null, CommunicationErrorContext.BeginFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };

                    // Numar and Operator.Nume must not be null, since Trim is called on them;
                    // blank values just skip the line.
                    if (!string.IsNullOrEmpty(ticket.BonFiscal.Numar.Trim()))
                    {
                        if (ExecCommand(() => PrintFreeFiscalText(string.Format(CultureInfo.InvariantCulture, "{0}{1}", Program.Settings.GeneralSettings.TextNumarBon, ticket.BonFiscal.Numar), true, false, false, false, NonFiscalTextAlignment.LEFT), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                    }
                    if (!string.IsNullOrEmpty(ticket.Operator.Nume.Trim()))
                    {
                        if (ExecCommand(() => PrintFreeFiscalText(string.Format(CultureInfo.InvariantCulture, "{0}{1}", Program.Settings.GeneralSettings.TextOperator, ticket.Operator.Nume), false, false, false, false, NonFiscalTextAlignment.LEFT), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                    }
                    // Texts placed before the products are split into maxFreeTextLength chunks,
                    // and each chunk is printed with the text's own style.
                    foreach (BFNonFiscalText nonFiscalText in ticket.BfNonFiscalTexts.Where(nf => nf.Position == (int)NonFiscalTextPosition.BeforeProducts))
                    {
                        foreach (string item in nonFiscalText.Text.Split(maxFreeTextLength))
                        {
                            if (ExecCommand(() => PrintFreeFiscalText(item, nonFiscalText.Bold, nonFiscalText.Italic, nonFiscalText.DoubleHeight, nonFiscalText.Underline, (NonFiscalTextAlignment)nonFiscalText.Alignment), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort)
                            {
                                goto FIN;
                            }
                        }
                    }
                    // Running receipt total: each line amount is rounded to two decimals, midpoint
                    // away from zero, before it is added. ExecCommand compares it with the
                    // printer's total after a Retry answer to tell whether the line was already
                    // registered.
                    decimal curentSaleAmount = 0;
                    foreach (ItemFiscalDetails aFiscalItem in ticket.Items)
                    {
                        switch ((FiscalItemDiscountType)aFiscalItem.DiscountType)
                        {
                            case FiscalItemDiscountType.DISCOUNT_PERCENT:
                                // Percent discount example: quantity 2, price 10 and 10 percent
                                // give 20 - 2 = 18.00 added to the total.
                                curentSaleAmount = curentSaleAmount + Math.Round(aFiscalItem.ProductQuantity * aFiscalItem.UnitPrice - (aFiscalItem.ProductQuantity * aFiscalItem.UnitPrice * aFiscalItem.DiscountValue / 100), 2, MidpointRounding.AwayFromZero);
                                break;
                            case FiscalItemDiscountType.DISCOUNT_VALUE:
                                // Value discounts and surcharges follow the quantity's sign, so a
                                // negative line shrinks in magnitude: quantity -1, price 10 and
                                // discount 2 give -10 - (-1 × 2) = -8.00.
                                curentSaleAmount = curentSaleAmount + Math.Round(aFiscalItem.ProductQuantity * aFiscalItem.UnitPrice - Math.Sign(aFiscalItem.ProductQuantity) * aFiscalItem.DiscountValue, 2, MidpointRounding.AwayFromZero);
                                break;
                            case FiscalItemDiscountType.SURCHARGE_PERCENT:
                                curentSaleAmount = curentSaleAmount + Math.Round(aFiscalItem.ProductQuantity * aFiscalItem.UnitPrice + (aFiscalItem.ProductQuantity * aFiscalItem.UnitPrice * aFiscalItem.DiscountValue / 100), 2, MidpointRounding.AwayFromZero);
                                break;
                            case FiscalItemDiscountType.SURCHARGE_VALUE:
                                curentSaleAmount = curentSaleAmount + Math.Round(aFiscalItem.ProductQuantity * aFiscalItem.UnitPrice + Math.Sign(aFiscalItem.ProductQuantity) * aFiscalItem.DiscountValue, 2, MidpointRounding.AwayFromZero);
                                break;
                            default:
                                curentSaleAmount = curentSaleAmount + Math.Round(aFiscalItem.ProductQuantity * aFiscalItem.UnitPrice, 2, MidpointRounding.AwayFromZero);
                                break;
                        }

                        // A negative quantity becomes a positive quantity with a negative unit
                        // price, and the discount is folded into that price and then cleared, so
                        // PrintFiscalItem's quantity check passes. Quantity -2, price 10 and a 10
                        // percent discount become quantity 2 at -9.00, i.e. -18.00, the same
                        // amount the running total received.
                        if (aFiscalItem.ProductQuantity < 0)
                        {
                            aFiscalItem.ProductQuantity = aFiscalItem.ProductQuantity * -1;
                            switch ((FiscalItemDiscountType)aFiscalItem.DiscountType)
                            {
                                case FiscalItemDiscountType.DISCOUNT_PERCENT:
                                    aFiscalItem.UnitPrice = -1 * Math.Round(aFiscalItem.UnitPrice - (aFiscalItem.UnitPrice * aFiscalItem.DiscountValue / 100), 2, MidpointRounding.AwayFromZero);
                                    break;
                                case FiscalItemDiscountType.DISCOUNT_VALUE:
                                    // The value discount is spread over the now positive quantity:
                                    // quantity -2, price 10 and discount 4 become 2 × -(10 - 2) =
                                    // -16.00, matching the -20 - (-1 × 4) added to the running
                                    // total.
                                    aFiscalItem.UnitPrice = -1 * Math.Round(aFiscalItem.UnitPrice - (aFiscalItem.DiscountValue / aFiscalItem.ProductQuantity), 2, MidpointRounding.AwayFromZero);
                                    break;
                                case FiscalItemDiscountType.SURCHARGE_PERCENT:
                                    aFiscalItem.UnitPrice = -1 * Math.Round(aFiscalItem.UnitPrice + (aFiscalItem.UnitPrice * aFiscalItem.DiscountValue / 100), 2, MidpointRounding.AwayFromZero);
                                    break;
                                case FiscalItemDiscountType.SURCHARGE_VALUE:
                                    aFiscalItem.UnitPrice = -1 * Math.Round(aFiscalItem.UnitPrice + (aFiscalItem.DiscountValue / aFiscalItem.ProductQuantity), 2, MidpointRounding.AwayFromZero);
                                    break;
                                default:
                                    aFiscalItem.UnitPrice = aFiscalItem.UnitPrice * -1;
                                    break;
                            }
                            // The ticket item itself is changed, so after printing it holds the
                            // positive quantity, the adjusted price and no discount.
                            aFiscalItem.DiscountType = 0;
                            aFiscalItem.DiscountValue = 0;
                        }

                        // add barcode
                        if (!string.IsNullOrEmpty(aFiscalItem.ProductBarCodeData) && aFiscalItem.ProductBarCodeType > 0)
                        {
                            // An item's barcode is printed before its sale line, and only when it
                            // has data and a type above 0.
                            if (ExecCommand(() => PrintBarcode((BarcodeType)aFiscalItem.ProductBarCodeType, aFiscalItem.ProductBarCodeData, aFiscalItem.ProductQRSize), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; };
                        }

                        //add item
                        if (ExecCommand(() => PrintFiscalItem(aFiscalItem.ProductName, aFiscalItem.VatCode, aFiscalItem.UnitPrice, aFiscalItem.ProductQuantity, (FiscalItemDiscountType)aFiscalItem.DiscountType, aFiscalItem.DiscountValue, aFiscalItem.DepartmentCode, aFiscalItem.UmName), null, null, CommunicationErrorContext.PrintItem, curentSaleAmount) == CommunicationNextAction.Abort) { goto FIN; };

                        // Descriptions follow the sale line as unstyled, left-aligned free text,
                        // chunked like the other texts.
                        if (!string.IsNullOrEmpty(aFiscalItem.ProductDescription))
                        {
                            foreach (string item in aFiscalItem.ProductDescription.Split(maxFreeTextLength))
                            {
                                if (ExecCommand(() => PrintFreeFiscalText(item, false, false, false, false, NonFiscalTextAlignment.LEFT), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                            }
                        }
                    }

                    // Each receipt discount prints its description, if there is one, and is then
                    // applied through a subtotal. These steps use the FiscalText context, so a
                    // Retry answer resends them without checking whether the printer already
                    // applied them.
                    foreach (BFDiscount disc in ticket.BfDiscounts)
                    {
                        if (!string.IsNullOrEmpty(disc.DiscountDescription.Trim()))
                        {
                            foreach (string item in disc.DiscountDescription.Split(maxFreeTextLength))
                            {
                                if (ExecCommand(() => PrintFreeFiscalText(item, false, false, false, false, NonFiscalTextAlignment.LEFT), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                            }
                        }
                        if (ExecCommand(() => PrintSubTotal(false, false, (FiscalItemDiscountType)disc.DiscountType, disc.DiscountValue), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                    }

                    // Texts placed before payment, chunked and styled like the ones before the
                    // products.
                    foreach (BFNonFiscalText nonFiscalText in ticket.BfNonFiscalTexts.Where(nf => nf.Position == (int)NonFiscalTextPosition.BeforePayment))
                    {
                        foreach (string item in nonFiscalText.Text.Split(maxFreeTextLength))
                        {
                            if (ExecCommand(() => PrintFreeFiscalText(item, nonFiscalText.Bold, nonFiscalText.Italic, nonFiscalText.DoubleHeight, nonFiscalText.Underline, (NonFiscalTextAlignment)nonFiscalText.Alignment), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                        }
                    }

                    // Payments of zero or less are skipped, and amount is the running sum of those
                    // sent. Payments of 50 and 30 therefore pass check sums of 50 and then 80 to
                    // ExecCommand, which compares them with the paid field of the transaction
                    // state.
                    bool anyPayment = false;
                    decimal amount = 0;
                    foreach (FiscalPayment pay in ticket.Payments)
                    {
                        if (pay.Amount <= 0)
                            continue;
                        amount += pay.Amount;
                        if (ExecCommand(() => SendPayment(pay.PaymentCode, pay.Amount), null, null, CommunicationErrorContext.Pay, amount) == CommunicationNextAction.Abort) { goto FIN; };
                        anyPayment = true;
                    }

                    // With no positive payment, a single payment of code 0 and amount 0 is sent.
                    // Its check sum is 0, so after a Retry answer any paid field of zero or more
                    // counts as done.
                    if (!anyPayment)
                    {
                        if (ExecCommand(() => SendPayment(0, 0), null, null, CommunicationErrorContext.Pay, amount) == CommunicationNextAction.Abort) { goto FIN; };
                    }

                    // Receipt barcodes come after the payments and before the closing texts;
                    // entries without data or with a type of 0 or less are skipped.
                    foreach (BFBarCode barCode in ticket.BfBarCodes)
                    {
                        if (!string.IsNullOrEmpty(barCode.BFBarCodeData) && barCode.BFBarCodeType > 0)
                        {
                            if (ExecCommand(() => PrintBarcode((BarcodeType)barCode.BFBarCodeType, barCode.BFBarCodeData, barCode.BFBarCodeQrSize), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; };
                        }
                    }

                    foreach (BFNonFiscalText nonFiscalText in ticket.BfNonFiscalTexts.Where(nf => nf.Position == (int)NonFiscalTextPosition.BeforeClose))
                    {
                        foreach (string item in nonFiscalText.Text.Split(maxFreeTextLength))
                        {
                            if (ExecCommand(() => PrintFreeFiscalText(item, nonFiscalText.Bold, nonFiscalText.Italic, nonFiscalText.DoubleHeight, nonFiscalText.Underline, (NonFiscalTextAlignment)nonFiscalText.Alignment), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                        }
                    }

                    // The close runs under the EndFiscal context: after a Retry answer,
                    // ExecCommand skips the resend when the printer already reports no open
                    // receipt.
                    if (ExecCommand(() => EndFiscal(), null, null, CommunicationErrorContext.EndFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    break;

                // Non-fiscal receipt. The open and close steps use the BeginFiscal context, so a
                // Retry answer on either one checks the fiscal receipt flag of the transaction
                // state.
                case TicketType.BonNefiscal:
                    if (ExecCommand(() => GetPrinterStatus(), null, null, CommunicationErrorContext.Status, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    if (ExecCommand(() => BeginNonFiscal(ticket.BonNefiscal.PrintHeader), null, null, CommunicationErrorContext.BeginFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };

                    // Each item prints only its first non-null part: its text, otherwise its
                    // barcode, otherwise a separator line of kind 1 to 3. Texts are chunked to
                    // maxFreeTextLength and printed without condensing.
                    foreach (NonFiscalItem item in ticket.NonFiscalItems)
                    {
                        if (item.Text != null)
                        {
                            foreach (string s in item.Text.Text.Split(maxFreeTextLength))
                            {
                                if (ExecCommand(() => PrintNonFiscal(s, item.Text.Bold, item.Text.Italic, item.Text.DoubleHeight, item.Text.Underline, (NonFiscalTextAlignment)item.Text.Alignment, false), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                            }
                        }
                        else if (item.BarCode != null)
                        {
                            if (!string.IsNullOrEmpty(item.BarCode.BFBarCodeData) && item.BarCode.BFBarCodeType > 0)
                            {
                                if (ExecCommand(() => PrintBarcode((BarcodeType)item.BarCode.BFBarCodeType, item.BarCode.BFBarCodeData, item.BarCode.BFBarCodeQrSize), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; };
                            }
                        }
                        else if (item.Line > 0 && item.Line < 4)
                        {
                            // A Line value outside 1..3 on an item with no text and no barcode
                            // prints nothing for that item.
                            if (ExecCommand(() => PrintSeparatorLine((LineSeparator)item.Line), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; };
                        }
                    }

                    if (ExecCommand(() => EndNonFiscal(ticket.BonNefiscal.PrintFooter), null, null, CommunicationErrorContext.BeginFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };

                    break;

                // Receipt described by the ticket's FPrint line list. The operator code and
                // password come from the general settings, and the till number is the receipt's
                // LogicalNumber. A line may carry text, a product and a total, handled in that
                // order. A Discount line is only read as the line following a product or a code-4
                // total, and the index is then advanced past it.
                case TicketType.FPrint:
                    if (ExecCommand(() => GetPrinterStatus(), null, null, CommunicationErrorContext.Status, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    if (ExecCommand(() => BeginFiscal(Program.Settings.GeneralSettings.CodOperator, Program.Settings.GeneralSettings.ParolaOperator, ticket.FPrintBF.LogicalNumber, string.Empty, string.Empty), null, null, CommunicationErrorContext.BeginFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    lines = ticket.FPrintItems;
                    // curentSale is the running receipt total passed as the check sum for items;
                    // payAmount is the running sum of payments passed for payments.
                    decimal curentSale = 0;
                    decimal payAmount = 0;
                    for (var i = 0; i <= lines.Count - 1; i++)
                    {
                        // Text entries skip empty strings and are printed as plain, left-aligned
                        // free text in maxFreeTextLength chunks.
                        if (lines[i].Text != null)
                        {
                            foreach (var text in lines[i].Text.Lines)
                            {
                                if (string.IsNullOrEmpty(text))
                                    continue;
                                foreach (string item in text.Split(maxFreeTextLength))
                                {
                                    if (ExecCommand(() => PrintFreeFiscalText(item, false, false, false, false, NonFiscalTextAlignment.LEFT), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                                }
                            }
                        }

                        if (lines[i].Product != null)
                        {
                            var prod = lines[i].Product;

                            // A Discount on the next line applies to this product: the running
                            // total receives the adjusted amount, and i++ below consumes the
                            // discount line. Here the sign of a value discount follows the price
                            // rather than the quantity.
                            if (i + 1 <= lines.Count - 1 && lines[i + 1].Discount != null)
                            {
                                switch ((FiscalItemDiscountType)lines[i + 1].Discount.Tip)
                                {
                                    case FiscalItemDiscountType.DISCOUNT_PERCENT:
                                        curentSale = curentSale + Math.Round(prod.Quantity * prod.Price - (prod.Quantity * prod.Price * lines[i + 1].Discount.Amount / 100), 2, MidpointRounding.AwayFromZero);
                                        break;
                                    case FiscalItemDiscountType.DISCOUNT_VALUE:
                                        // With price -10, quantity 2 and a value discount of 3,
                                        // the total gets -20 - (-1 × 3) = -17.00.
                                        curentSale = curentSale + Math.Round(prod.Quantity * prod.Price - Math.Sign(prod.Price) * lines[i + 1].Discount.Amount, 2, MidpointRounding.AwayFromZero);
                                        break;
                                    case FiscalItemDiscountType.SURCHARGE_PERCENT:
                                        curentSale = curentSale + Math.Round(prod.Quantity * prod.Price + (prod.Quantity * prod.Price * lines[i + 1].Discount.Amount / 100), 2, MidpointRounding.AwayFromZero);
                                        break;
                                    case FiscalItemDiscountType.SURCHARGE_VALUE:
                                        curentSale = curentSale + Math.Round(prod.Quantity * prod.Price + Math.Sign(prod.Price) * lines[i + 1].Discount.Amount, 2, MidpointRounding.AwayFromZero);
                                        break;
                                }

                                // With a negative price, the discount is folded into the unit
                                // price and the item is sent with NO_DISCOUNT. Price -10, quantity
                                // 2 and 10 percent become 2 × -9.00 = -18.00, matching the -20 -
                                // (-2) added to the total. prod.Price is changed in the ticket's
                                // line.
                                if (prod.Price < 0)
                                {
                                    switch ((FiscalItemDiscountType)lines[i + 1].Discount.Tip)
                                    {
                                        case FiscalItemDiscountType.DISCOUNT_PERCENT:
                                            prod.Price = -1 * Math.Round(Math.Abs(prod.Price) - (Math.Abs(prod.Price) * lines[i + 1].Discount.Amount / 100), 2, MidpointRounding.AwayFromZero);
                                            break;
                                        case FiscalItemDiscountType.DISCOUNT_VALUE:
                                            prod.Price = -1 * Math.Round(Math.Abs(prod.Price) - (lines[i + 1].Discount.Amount / prod.Quantity), 2, MidpointRounding.AwayFromZero);
                                            break;
                                        case FiscalItemDiscountType.SURCHARGE_PERCENT:
                                            prod.Price = -1 * Math.Round(Math.Abs(prod.Price) + (Math.Abs(prod.Price) * lines[i + 1].Discount.Amount / 100), 2, MidpointRounding.AwayFromZero);
                                            break;
                                        case FiscalItemDiscountType.SURCHARGE_VALUE:
                                            prod.Price = -1 * Math.Round(Math.Abs(prod.Price) + (lines[i + 1].Discount.Amount / prod.Quantity), 2, MidpointRounding.AwayFromZero);
                                            break;
                                    }

                                    if (ExecCommand(() => PrintFiscalItem(prod.Item, prod.Vat, prod.Price, prod.Quantity, FiscalItemDiscountType.NO_DISCOUNT, 0, prod.Department, "BUC"), null, null, CommunicationErrorContext.PrintItem, curentSale) == CommunicationNextAction.Abort) { goto FIN; };
                                    // i++ followed by continue skips the discount line and also
                                    // this line's own Total check.
                                    i++;

                                    continue;
                                }

                                // With a non-negative price, the discount goes to the printer
                                // together with the item, and the running total already holds the
                                // discounted amount.
                                if (ExecCommand(() => PrintFiscalItem(prod.Item, prod.Vat, prod.Price, prod.Quantity, (FiscalItemDiscountType)lines[i + 1].Discount.Tip, lines[i + 1].Discount.Amount, prod.Department, "BUC"), null, null, CommunicationErrorContext.PrintItem, curentSale) == CommunicationNextAction.Abort) { goto FIN; };
                                i++;
                                continue;
                            }

                            // Without a following discount, the full rounded line amount is added,
                            // e.g. 3 × 1.335 = 4.005 becomes 4.01.
                            curentSale = curentSale + Math.Round(prod.Quantity * prod.Price, 2, MidpointRounding.AwayFromZero);
                            if (ExecCommand(() => PrintFiscalItem(prod.Item, prod.Vat, prod.Price, prod.Quantity, FiscalItemDiscountType.NO_DISCOUNT, 0, prod.Department, "BUC"), null, null, CommunicationErrorContext.PrintItem, curentSale) == CommunicationNextAction.Abort) { goto FIN; };
                        }

                        if (lines[i].Total != null)
                        {
                            // A total with no code ends the line walk. A payment of code 0 and
                            // amount 0 is sent and break leaves the for loop, so any later lines
                            // are not printed and the receipt goes straight to EndFiscal.
                            if (lines[i].Total.Code == null)
                            {
                                if (ExecCommand(() => SendPayment(0, 0), null, null, CommunicationErrorContext.Pay, payAmount) == CommunicationNextAction.Abort) { goto FIN; };
                                break;
                            }

                            // Code 4 is a subtotal; any other code is a payment of Total.Sum under
                            // that code.
                            if (lines[i].Total.Code == 4)
                            {
                                // A discount on the line after a subtotal applies to the running
                                // total so far, e.g. 100.00 with 10 percent becomes 90.00, and the
                                // check sums of later items build on that reduced value. i++ then
                                // consumes the discount line.
                                if (i + 1 <= lines.Count - 1 && lines[i + 1].Discount != null)
                                {
                                    switch ((FiscalItemDiscountType)lines[i + 1].Discount.Tip)
                                    {
                                        case FiscalItemDiscountType.DISCOUNT_PERCENT:
                                            curentSale = curentSale - Math.Round(curentSale * lines[i + 1].Discount.Amount / 100, 2, MidpointRounding.AwayFromZero);
                                            break;
                                        case FiscalItemDiscountType.DISCOUNT_VALUE:
                                            curentSale = curentSale - lines[i + 1].Discount.Amount;
                                            break;
                                        case FiscalItemDiscountType.SURCHARGE_PERCENT:
                                            curentSale = curentSale + Math.Round(curentSale * lines[i + 1].Discount.Amount / 100, 2, MidpointRounding.AwayFromZero);
                                            break;
                                        case FiscalItemDiscountType.SURCHARGE_VALUE:
                                            curentSale = curentSale + lines[i + 1].Discount.Amount;
                                            break;
                                    }
                                    // Subtotal steps run under the FiscalText context, so a Retry
                                    // answer resends them without a state check.
                                    if (ExecCommand(() => PrintSubTotal(false, false, (FiscalItemDiscountType)lines[i + 1].Discount.Tip, lines[i + 1].Discount.Amount), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                                    i++;
                                }
                                else
                                {
                                    if (ExecCommand(() => PrintSubTotal(false, false, FiscalItemDiscountType.NO_DISCOUNT, 0), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; };
                                }
                            }
                            else
                            {
                                // payAmount grows before the payment is sent, so the check sum for
                                // this payment already includes it.
                                payAmount += (decimal)lines[i].Total.Sum;
                                if (ExecCommand(() => SendPayment((int)lines[i].Total.Code, (decimal)lines[i].Total.Sum), null, null, CommunicationErrorContext.Pay, payAmount) == CommunicationNextAction.Abort) { goto FIN; };
                            }
                        }
                    }

                    if (ExecCommand(() => EndFiscal(), null, null, CommunicationErrorContext.EndFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };

                    break;

                // Non-fiscal text from FPrint lines: header and footer are always on, empty lines
                // are skipped, and each line is chunked and printed plain and left-aligned.
                case TicketType.FprintNonFiscal:
                    if (ExecCommand(() => GetPrinterStatus(), null, null, CommunicationErrorContext.Status, 0) == CommunicationNextAction.Abort) { goto FIN; };
                    if (ExecCommand(() => BeginNonFiscal(true), null, null, CommunicationErrorContext.BeginFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };

                    foreach (NonFiscalFprintItem item in ticket.NonFiscalFprintItems)
                    {
                        foreach (var text in item.Text.Lines)
                        {
                            if (string.IsNullOrEmpty(text))
                                continue;
                            foreach (string s in text.Split(maxFreeTextLength))
                            {
                                if (ExecCommand(() => PrintNonFiscal(s, false, false, false, false, NonFiscalTextAlignment.LEFT, false), null, null, CommunicationErrorContext.FiscalText, 0) == CommunicationNextAction.Abort) { goto FIN; }
                            }
                        }
                    }
                    if (ExecCommand(() => EndNonFiscal(true), null, null, CommunicationErrorContext.BeginFiscal, 0) == CommunicationNextAction.Abort) { goto FIN; };

                    break;

                default:
                    goto FIN;
            }

            // Normal end: the status returned is that of the last command run, with AsyncCompleted
            // set.
            AsyncStatus.AsyncCompleted = true;
            ThreadingHelper.MainThread.Set();
            return AsyncStatus;

        // An Abort answer or an unknown ticket type lands here. The result is an empty status, not
        // AsyncStatus, so the last command's details remain only in AsyncStatus.
        FIN:
            AsyncStatus.AsyncCompleted = true;
            ThreadingHelper.MainThread.Set();
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Opens the driver only when it is not open yet and returns a failed open as is, then
        /// sends the report with no retry loop. Each of the PrintReport methods below follows the
        /// same steps with its own report type.
        /// </summary>
        public override CommunicationStatus PrintReportItems()
        {
            CommunicationStatus response = CommunicationStatus.Empty;
            if (this.dude == null)
            {
                response = this.OpenDriver();
                if (response.HasError)
                    return response;
            }

            return this.PrintFiscalReport(FiscalReportType.ITEM_GROUPS);
        }

        public override CommunicationStatus PrintReportDEP()
        {
            CommunicationStatus response = CommunicationStatus.Empty;
            if (this.dude == null)
            {
                response = this.OpenDriver();
                if (response.HasError)
                    return response;
            }

            return this.PrintFiscalReport(FiscalReportType.DEPARTMENTS);
        }

        public override CommunicationStatus PrintReportECR()
        {
            CommunicationStatus response = CommunicationStatus.Empty;
            if (this.dude == null)
            {
                response = this.OpenDriver();
                if (response.HasError)
                    return response;
            }
            return this.PrintFiscalReport(FiscalReportType.ECR);
        }

        public override CommunicationStatus PrintReportZ()
        {
            CommunicationStatus response = CommunicationStatus.Empty;
            if (this.dude == null)
            {
                response = this.OpenDriver();
                if (response.HasError)
                    return response;
            }

            return this.PrintFiscalReport(FiscalReportType.Z);
        }

        public override CommunicationStatus PrintReportX()
        {
            CommunicationStatus response = CommunicationStatus.Empty;
            if (this.dude == null)
            {
                response = this.OpenDriver();
                if (response.HasError)
                    return response;
            }

            return this.PrintFiscalReport(FiscalReportType.X);
        }

        /// <summary>
        /// Cancels without opening the driver first.
        /// </summary>
        public override CommunicationStatus CancelReceipt()
        {
            return this.CancelFiscal();
        }

        /// <summary>
        /// Goes through GetStatus, which opens the driver when needed and returns early when the
        /// printer status has an error; the short fiscal memory report follows.
        /// </summary>
        public override CommunicationStatus PrintFiscalReportInInterval(DateTime inStartDate, DateTime inStopDate)
        {
            CommunicationStatus response = this.GetStatus();
            if (response.HasError)
                return response;

            return this.FiscalMemoryReport(FiscalMemoryReportType.SHORT, inStartDate, inStopDate);
        }

        /// <summary>
        /// reportType 0 selects SHORT and 1 selects DETAILED; any other value keeps the SHORT
        /// default.
        /// </summary>
        public override CommunicationStatus PrintFiscalReportInInterval(int reportType, DateTime inStartDate, DateTime inStopDate)
        {
            CommunicationStatus response = this.GetStatus();
            if (response.HasError)
                return response;

            FiscalMemoryReportType tip = FiscalMemoryReportType.SHORT;
            switch (reportType)
            {
                case 0:
                    tip = FiscalMemoryReportType.SHORT;
                    break;
                case 1:
                    tip = FiscalMemoryReportType.DETAILED;
                    break;
            }
            return this.FiscalMemoryReport(tip, inStartDate, inStopDate);
        }

        /// <summary>
        /// Cash in, sent as direction 0 after a status check; ExtractMoneyFromCashRegister sends
        /// direction 1 the same way.
        /// </summary>
        public override CommunicationStatus AddMoneyIntoCashRegister(decimal inMoneySum)
        {
            CommunicationStatus response = this.GetStatus();
            if (response.HasError)
                return response;

            return this.CashInOut(0, inMoneySum);
        }

        public override CommunicationStatus ExtractMoneyFromCashRegister(decimal inMoneySum)
        {
            CommunicationStatus response = this.GetStatus();
            if (response.HasError)
                return response;

            return this.CashInOut(1, inMoneySum);
        }

        /// <summary>
        /// Lazy open, then the two-line display write through PrintDisplay.
        /// </summary>
        public override CommunicationStatus Display(string line1, string line2)
        {
            CommunicationStatus response = CommunicationStatus.Empty;

            if (this.dude == null)
            {
                response = this.OpenDriver();
            }
            if (response.HasError)
                return response;

            return this.PrintDisplay(line1, line2);
        }

        /// <summary>
        /// Queries the printer each time it is read, so reading it sends a command. It is true when
        /// bit 3 or bit 5 of status byte 2 is set, the two states ForceClose can end, and false
        /// when the status has an error.
        /// </summary>
        public override bool CanForceClose
        {
            get
            {
                CommunicationStatus response = GetStatus();

                if (response.HasError)
                    return false;

                return (DatecsStatusMessage.GetStatusBit(response.StatusBytes[2], 3) || DatecsStatusMessage.GetStatusBit(response.StatusBytes[2], 5));
            }
        }

        /// <summary>
        /// Ends whatever receipt the status bits show as open. For bit 3 of byte 2 it closes the
        /// fiscal receipt; if that close fails, a payment of code 0 and amount 0 is sent and the
        /// close is tried once more. For bit 5 it closes a non-fiscal receipt with the footer on.
        /// With neither bit set, the status from GetStatus is returned unchanged.
        /// </summary>
        public override CommunicationStatus ForceClose()
        {
            CommunicationStatus response = this.GetStatus();
            if (DatecsStatusMessage.GetStatusBit(response.StatusBytes[2], 3))
            {
                //Bon fiscal
                response = this.EndFiscal();
                if (response.HasError)
                {
                    response = this.SendPayment(0, 0);
                    if (response.HasError)
                        return response;

                    response = this.EndFiscal();
                    if (response.HasError)
                        return response;
                }
                return response;
            }
            else
            {
                if (DatecsStatusMessage.GetStatusBit(response.StatusBytes[2], 5))
                {
                    response = this.EndNonFiscal(true);
                    if (response.HasError)
                        return response;
                }
                return response;
            }
        }

        /// <summary>
        /// The base operator code passes only when it parses as an integer from 1 to 30, the range
        /// BeginFiscal accepts. "7" is returned as is, while "45", "0" or "abc" give "1".
        /// </summary>
        public override string FpCode
        {
            get
            {
                int iOperator = 1;
                if(Int32.TryParse(base.FpCode,out iOperator))
                {
                    if(iOperator>0 && iOperator<=30)
                        return base.FpCode;
                }

                return "1";
            }

        }

        /// <summary>
        /// A null or empty base password gives "1", the lowest value BeginFiscal accepts.
        /// </summary>
        public override string FpPass
        {
            get
            {
                if(String.IsNullOrEmpty(base.FpPass))
                    return "1";
                return base.FpPass;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shortcut with no extra texts, the Status context and a zero check sum, so a Retry answer
        /// simply resends the command.
        /// </summary>
        private CommunicationNextAction ExecCommand(Func<CommunicationStatus> func)
        {
            return ExecCommand(func, null, null, CommunicationErrorContext.Status, 0);
        }

        /// <summary>
        /// Runs one printer call with retries and decisions from the main thread, and returns the
        /// final decision: Continue, or whatever non-Retry answer the main thread gave, such as
        /// Abort. Communication errors are resent automatically after a 300 ms pause, at most five
        /// times per call; the count is not renewed after a Retry answer. Any other error, or a
        /// communication error once those resends are used up, is handed to the main thread. After
        /// a Retry answer in a receipt context, the printer's transaction state is read first, and
        /// the command is skipped when it already took effect.
        /// </summary>
        private CommunicationNextAction ExecCommand(Func<CommunicationStatus> func, string[] errors, string[] comments, CommunicationErrorContext errorContext, decimal retryCheckSum)
        {
            int retryCount = 5;
            // When true, the previous pass ended without running func: the next pass judges the
            // status already in AsyncStatus, from a close, an open or a state query, instead of
            // calling the command again.
            bool closeAndOpen = false;
            do
            {
                if (!closeAndOpen)
                {
                    try
                    {
                        // func runs the command, and its status becomes the shared AsyncStatus the
                        // main thread reads.
                        AsyncStatus = func();
                    }
                    catch (Exception ex)
                    {
                        // An exception from func, such as an argument check, marks the previous
                        // AsyncStatus object, or a new empty one, as failed with the exception's
                        // message, and the exception is logged.
                        if (AsyncStatus == null)
                            AsyncStatus = CommunicationStatus.Empty;

                        AsyncStatus.HasError = true;
                        AsyncStatus.Errors = new string[] { "Erroare de software sau parametri incorecti.", ex.Message };
                        Program.Logger.WriteMessage(typeof(Datecs), "Erroare de software sau parametri incorecti.", ex);
                    }
                }

                // Cleared here so that only the pass directly after a close, an open or a state
                // query skips func.
                closeAndOpen = false;

                // Continue is the default and only the branches below change it, so a status
                // without HasError ends the loop.
                AsyncStatus.AsyncNextAction = CommunicationNextAction.Continue;

                if (AsyncStatus.HasError)
                {
                    // Only CommnuincationError is resent without asking; CommandError and
                    // BlockingError go to the main thread at once.
                    if (AsyncStatus.ErrorType == CommunicationErrorType.CommnuincationError)
                    {
                        if (retryCount > 0)
                        {
                            retryCount--;
                            AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                            // Logged before SetBackSequence runs, so seq shows the number of the
                            // failed frame.
                            if (logPrinterBytes) Program.Logger.WriteMessage(String.Format(CultureInfo.InvariantCulture, "Retry={0},seq={1},last_command={2}", retryCount, this.sequenceNo, AsyncStatus.LastCommand));
                            // Steps the sequence back before the resend; see SetBackSequence.
                            this.SetBackSequence();
                            Thread.Sleep(300);
                            continue;
                        }
                    }
                    else
                    {
                        // Extra caller texts are joined to the status, and errorContext is stored
                        // in AsyncErrorContext so the main thread can see which step failed.
                        AsyncStatus.Errors = errors.Join(AsyncStatus.Errors);
                        AsyncStatus.Comments = comments.Join(AsyncStatus.Comments);
                        AsyncStatus.AsyncErrorContext = errorContext;
                    }

                    // Hands control to the main thread: MainThread is signalled and this worker
                    // waits on WorkerThread until it is signalled back. The answer is whatever the
                    // main thread leaves in AsyncStatus.AsyncNextAction.
                    ThreadingHelper.MainThread.Set();
                    ThreadingHelper.WorkerThread.WaitOne();

                    // Any answer other than Retry ends the loop and is returned; a Retry answer
                    // continues below.
                    if (AsyncStatus.AsyncNextAction == CommunicationNextAction.Retry)
                    {
                        // After a NAK, or once a COM call that threw has dropped the driver, the
                        // connection is closed, paused for 500 ms and reopened before anything is
                        // resent. If the close or the open fails, its status is evaluated on the
                        // next pass instead of the command.
                        if (_receiveCode == (byte)Receive.NAK || dude == null)
                        {
                            AsyncStatus = CloseDriver();
                            if (AsyncStatus.HasError)
                            {
                                closeAndOpen = true;
                                AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                continue;
                            }
                            Thread.Sleep(500);
                            AsyncStatus = OpenDriver();
                            if (AsyncStatus.HasError)
                            {
                                closeAndOpen = true;
                                AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                continue;
                            }
                            if (logPrinterBytes) Program.Logger.WriteMessage(String.Format(CultureInfo.InvariantCulture, "Retry NAK close/open port"));
                            // OpenDriver's status took the place of the user's answer, which stands.
                            AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                        }

                        // Only the four receipt contexts read the transaction state. Every other
                        // context resends the command on the next pass through the default
                        // branch's continue.
                        switch (errorContext)
                        {
                            case CommunicationErrorContext.PrintItem:
                            case CommunicationErrorContext.Pay:
                            case CommunicationErrorContext.BeginFiscal:
                            case CommunicationErrorContext.EndFiscal:
                                //verifica status bon
                                try
                                {
                                    // The reply is read as four tab-separated fields. Field 0 is
                                    // the error code, field 1 is "1" while a fiscal receipt is
                                    // open and "0" once it is closed. Field 2 is the receipt total
                                    // and field 3 the paid amount, both in hundredths.
                                    AsyncStatus = GetFiscalTransactionStatus();
                                }
                                catch (Exception ex)
                                {
                                    if (AsyncStatus == null)
                                        AsyncStatus = CommunicationStatus.Empty;

                                    AsyncStatus.HasError = true;
                                    AsyncStatus.Errors = new string[] { "Erroare de software sau parametri incorecti.", ex.Message };
                                    Program.Logger.WriteMessage(typeof(Datecs), "Erroare de software sau parametri incorecti.", ex);
                                    AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                    closeAndOpen = true;
                                    continue;

                                }
                                //check for error

                                if (AsyncStatus.HasError)
                                {
                                    // A failed state query is not repeated by itself. With
                                    // closeAndOpen set, the next pass judges this failed status
                                    // instead of running the command: a communication failure then
                                    // takes the automatic-resend path, which runs the command
                                    // itself again, and other failures go back to the main thread.
                                    closeAndOpen = true;
                                    AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                    continue;
                                }

                                //check status parse by separator
                                if (string.IsNullOrEmpty(AsyncStatus.ReturnData))
                                {
                                    AsyncStatus.Errors = new string[] { "Raspuns comanda CURRENT_FISCAL invalid." }.Join(AsyncStatus.Errors);
                                    closeAndOpen = true;
                                    AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                    continue;
                                }

                                // Exactly four fields are required. A reply like "0\t1\t1550\t0"
                                // qualifies, while one with a fifth field, even an empty one after
                                // a trailing tab, counts as invalid.
                                string[] cfData = AsyncStatus.ReturnData.Split(new string[] { _separator }, StringSplitOptions.None);
                                if (cfData.Length != 4)
                                {
                                    AsyncStatus.Errors = new string[] { "Raspuns comanda CURRENT_FISCAL invalid." }.Join(AsyncStatus.Errors);
                                    closeAndOpen = true;
                                    AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                    continue;
                                }
                                if (errorContext == CommunicationErrorContext.PrintItem)
                                {
                                    decimal currentSale = 0;
                                    // Parsed with NumberStyles.Any and the invariant culture. A
                                    // total of 1550 hundredths is 15.50; with a check sum of 15.50
                                    // the sale counts as registered and the loop ends with
                                    // Continue, while 1000 (10.00) keeps Retry and the item is
                                    // sent again.
                                    if (!decimal.TryParse(cfData[2], NumberStyles.Any, CultureInfo.InvariantCulture, out currentSale))
                                    {
                                        AsyncStatus.Errors = new string[] { "Raspuns comanda CURRENT_FISCAL invalid." }.Join(AsyncStatus.Errors);
                                        closeAndOpen = true;
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                        continue;
                                    }
                                    if ((currentSale/100) >= retryCheckSum)
                                    {
                                        if (logPrinterBytes) Program.Logger.WriteMessage(String.Format(CultureInfo.InvariantCulture, "Retry SKIP SALE"));
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Continue;
                                        // This break leaves only the switch; the do loop then ends
                                        // because AsyncNextAction is Continue.
                                        break;
                                    }
                                    else
                                    {
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                        continue;
                                    }

                                }
                                else if (errorContext == CommunicationErrorContext.Pay)
                                {
                                    // Compares the paid field, in hundredths, with the running
                                    // payment sum: paid 8000 with a check sum of 80 skips the
                                    // resend, while paid 5000 sends the payment again.
                                    decimal amountPayed = 0;
                                    if (!decimal.TryParse(cfData[3], NumberStyles.Any, CultureInfo.InvariantCulture, out amountPayed))
                                    {
                                        AsyncStatus.Errors = new string[] { "Raspuns comanda CURRENT_FISCAL invalid." }.Join(AsyncStatus.Errors);
                                        closeAndOpen = true;
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                        continue;
                                    }
                                    if ((amountPayed /100) >= retryCheckSum)
                                    {
                                        if (logPrinterBytes) Program.Logger.WriteMessage(String.Format(CultureInfo.InvariantCulture, "Retry SKIP PAY"));
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Continue;
                                        break;
                                    }
                                    else
                                    {
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                        continue;
                                    }
                                }
                                else if (errorContext == CommunicationErrorContext.BeginFiscal)
                                {
                                    // check fisical, must be opened
                                    if (cfData[1] == "1")
                                    {
                                        // Field 1 is "1", so the receipt is already open and a
                                        // second open is not sent.
                                        if (logPrinterBytes) Program.Logger.WriteMessage(String.Format(CultureInfo.InvariantCulture, "Retry SKIP begin fiscal"));
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Continue;
                                        break;
                                    }
                                    else
                                    {
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                        continue;
                                    }
                                }
                                else if (errorContext == CommunicationErrorContext.EndFiscal)
                                {
                                    //check fiscal is closed
                                    if (cfData[1] == "0")
                                    {
                                        // Field 1 is "0", so the receipt is already closed and the
                                        // close counts as done.
                                        if (logPrinterBytes) Program.Logger.WriteMessage(String.Format(CultureInfo.InvariantCulture, "Retry SKIP end fiscal"));
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Continue;
                                        break;
                                    }
                                    else
                                    {
                                        AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            default:
                                continue;
                        }
                    }
                }
            } while (AsyncStatus.AsyncNextAction == CommunicationNextAction.Retry);
            // Continue after success, a skip or a Continue answer; otherwise the main thread's
            // non-Retry answer.
            return AsyncStatus.AsyncNextAction;
        }

        #endregion

        #endregion

        /// <summary>
        /// Decodes Base64 text into bytes and reads them as UTF-8; malformed Base64 makes
        /// Convert.FromBase64String throw FormatException.
        /// </summary>
        public string ConvertFrom64ToString(string conv)
        {
            byte[] encodeDataAsBytes = System.Convert.FromBase64String(conv);
            return Encoding.UTF8.GetString(encodeDataAsBytes);
        }

        /// <summary>
        /// Downloads the range startValue..endValue to path through the driver's Z-range call. It
        /// uses dude directly, so the driver must already be open. A non-zero result becomes an
        /// error carrying the ErrorCodes text for that code.
        /// </summary>
        public override CommunicationStatus DownloadAnaf(string path, int startValue, int endValue)
        {
            this.dude.set_Download_Path(path);
            this.dude.zRange_StartValue = startValue;
            this.dude.zRange_EndValue = endValue;
            int status = this.dude.download_ANAF_ZRange();

            CommunicationStatus cstatus = CommunicationStatus.Empty;

            if (status != 0)
            {
                cstatus.HasError = true;
                cstatus.Errors = new[] { ErrorCodes[status] };
            }
            return cstatus;
        }

        /// <summary>
        /// Same download, by a start and end value given as strings and passed unparsed to the
        /// driver's date-range properties.
        /// </summary>
        public override CommunicationStatus DownloadAnaf(string path, string startValue, string endValue)
        {
            this.dude.set_Download_Path(path);
            this.dude.DateRange_StartValue = startValue;
            this.dude.DateRange_EndValue = endValue;
            int status = this.dude.download_ANAF_DTRange();

            CommunicationStatus cstatus = CommunicationStatus.Empty;

            if (status != 0)
            {
                cstatus.HasError = true;
                cstatus.Errors = new[] { ErrorCodes[status] };
            }
            return cstatus;
        }
        /// <summary>
        /// Uploads a logo in steps: a START command, the bitmap text in the pieces returned by
        /// Split(72), a STOPP command, a parameter write of "LogoPrint\t0\t1\t", and an UPDATE
        /// command. Between steps only the success of the driver call is checked; the printer's
        /// status bits and error code are read once, after UPDATE.
        /// </summary>
        public override CommunicationStatus LoadLogo(string bitmap)
        {
            bool commandWriteResult = this.WriteCommand(Command.LOAD_LOGO, String.Format(CultureInfo.InvariantCulture, "START{0}", _separator));
            if (!commandWriteResult)
                return GetCommErrorStatus();

            // Each piece goes out as its own LOAD_LOGO command, followed by a tab.
            var items = bitmap.Split(72).ToList();
            for (var i = 0; i < items.Count; i++)
            {
                commandWriteResult = this.WriteCommand(Command.LOAD_LOGO, String.Format(CultureInfo.InvariantCulture, "{0}{1}", items[i], _separator));
                if (!commandWriteResult)
                    return GetCommErrorStatus();
            }

            commandWriteResult = this.WriteCommand(Command.LOAD_LOGO, String.Format(CultureInfo.InvariantCulture, "STOPP{0}", _separator));
            if (!commandWriteResult)
                return GetCommErrorStatus();

            //salveaza logo cu Id default LogoPrint
            commandWriteResult = this.WriteCommand(Command.GET_SET_PARAMETERS, String.Format(CultureInfo.InvariantCulture, "{0}{1}0{1}1{1}", "LogoPrint", _separator));
            if (!commandWriteResult)
                return GetCommErrorStatus();

            commandWriteResult = this.WriteCommand(Command.LOAD_LOGO, String.Format(CultureInfo.InvariantCulture, "UPDATE{0}", _separator));
            if (!commandWriteResult)
                return GetCommErrorStatus();

            return GetErrorStatus();
        }

        #region IDisposable Members

        /// <summary>
        /// The finalizer only marks the object disposed; the wait handle is closed only through
        /// Dispose().
        /// </summary>
        ~Datecs()
        {
            Dispose(false);
        }

        /// <summary>
        /// Closes the wait handle once; later calls do nothing because of the disposed flag. The
        /// driver connection is handled separately, by CloseDriver.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (this.waitHandle != null)
                        this.waitHandle.Close();
                }
                this.disposed = true;
            }
        }
        #endregion


        #region Enums
        /// <summary>
        /// Command codes: each value is the single command byte, cast to int when WriteCommand
        /// passes it to the driver, and its name is what lastCommand records. Most values are
        /// written as characters, a few as plain numbers.
        /// </summary>
        public enum Command : byte
        {
            DISPLAY_CLEAR = (byte)'!',
            DISPLAY_SHOW_UPPER_LINE = (byte)'/',
            DISPLAY_SHOW_LOWER_LINE = (byte)'#',
            NONFISCAL_OPEN = (byte)'&',
            NONFISCAL_CLOSE = (byte)'\'',
            NONFISCAL_TEXT = (byte)'*',
            SET_GET_HEADER = (byte)'+',
            ADVANCE_PAPER = (byte)',',
            MOD_CONNECTION_PC = (byte)'-',
            CUT_PAPER = (byte)'.',
            FISCAL_OPEN = (byte)'0',
            FISCAL_SALE = (byte)'1',
            GET_ACTIVE_VAT_RATES = (byte)'2',
            FISCAL_SUBTOTAL = (byte)'3',
            FISCAL_PAY = (byte)'5',
            FISCAL_FREE_TEXT = (byte)'6',
            FISCAL_CLOSE = (byte)'8',
            FISCAL_ITEM_SALE = (byte)':',
            FISCAL_CANCEL = (byte)'<',
            SET_DATE_HOUR = (byte)'=',
            INFO_DATE_HOUR = (byte)'>',
            INFO_LAST_FISCAL_ENTRY = (byte)'@',
            INFO_DAILY_TAXES = (byte)'A',
            FISCAL_MEMORY_FIELDS_NO = (byte)'D',
            FISCAL_REPORTS = (byte)'E',
            FISCAL_CASH = (byte)'F',
            PRINT_DIAG = (byte)'G',
            FISCALISATION = (byte)'H',
            INFO_STATUS = (byte)'J',
            INFO_FISCAL_TRANSACTION = (byte)'L',
            PLAY_SOUND = (byte)'P',
            SET_VAT_RATES = (byte)'S',
            PRINT_BARCODE = (byte)'T',
            FISCAL_LAST_DATE = (byte)'V',
            ITEM_GROUP_INFO = (byte)'W',
            DEPARTMENT_INFO = (byte)'X',
            FISCAL_MEMORY_TEST = (byte)'Y',
            INFO_DIAG = (byte)'Z',
            SET_SERIAL_COUNTRY_FISCAL_MEMORY_NUMBER = (byte)'[',
            PRINT_SEPARATOR_LINE = (byte)'\\',
            FISCAL_MEMORY_REPORT_BY_DATE = (byte)'^',
            FISCAL_MEMORY_REPORT_BY_Z = (byte)'_',
            INFO_TAX_REGISTRATION_NUMBER = (byte)'c',
            READ_ERROR = (byte)'d',
            SET_OPERATOR_PASS = (byte)'e',
            INFO_CURRENT_RECEIPT = (byte)'g',
            PRINT_OPERATOR_REPORT = (byte)'i',
            DRAWER_OPEN = (byte)'j',
            SET_PLU_ITEMS = (byte)'k',
            INFO_DAILY_ADITIONAL = (byte)'n',
            PLU_REPORT = (byte)'o',
            INFO_OPERATOR_DATA = (byte)'p',
            READ_FM = (byte)'t',
            DEVICE_INFO = (byte)'{',
            SEARCH_DOCUMENT = (byte)'|',
            INFO_EJ = (byte)'}',
            STAMP_OPERATIONS = (byte)'\u007F',
            EXPORT_XML = (byte)'\u0080',
            SWITCH_PRINTER_MODE = (byte)'\u0095',
            LOAD_LOGO = 202,
            LOAD_STAMP = 203,
            SERVICE_OPERATIONS = (byte)'\u00FD',
            GET_SET_PARAMETERS = 0xFF,
        }

        /// <summary>
        /// The numeric values of this enum are not sent; getFiscalReportType maps them to letters.
        /// </summary>
        public enum FiscalReportType { X = 0, Z = 1, ECR = 2, DEPARTMENTS = 3, ITEM_GROUPS = 4 };
        /// <summary>
        /// Sent as numbers in the sale and subtotal parameters, e.g. DISCOUNT_PERCENT as 2.
        /// PrintTicket casts stored integers to this type.
        /// </summary>
        public enum FiscalItemDiscountType { NO_DISCOUNT = 0, SURCHARGE_PERCENT = 1, DISCOUNT_PERCENT = 2, SURCHARGE_VALUE = 3, DISCOUNT_VALUE = 4 };
        /// <summary>
        /// Sent as the first barcode field, e.g. EAN13 as 2. PrintTicket casts stored type numbers
        /// to this type and skips types of 0 or less.
        /// </summary>
        public enum BarcodeType { EAN8 = 1, EAN13 = 2, CODE128 = 3, QRCODE = 4, CODE2OF5 = 5 };

        /// <summary>
        /// Sent as 0, 1 or 2 in the alignment field of the text commands.
        /// </summary>
        public enum NonFiscalTextAlignment { LEFT = 0, CENTER = 1, RIGHT = 2 };

        /// <summary>
        /// Control byte values. GetCommErrorStatus compares _receiveCode with NAK, BLK and SER, and
        /// GetDataFromCommand looks for SEP.
        /// </summary>
        private enum Receive : byte
        {
            BEG = 0x01,
            TER = 0x03,
            SEP = 0x04,
            END = 0x05,
            NAK = 0x15,
            SYN = 0x16,
            BLK = 0x17,
            SER = 0x18,
        }
        #endregion
        /// <summary>
        /// Lookup from negative error codes to message texts. GetErrorStatus reads it with
        /// TryGetValue and falls back to an unknown-code text; DownloadAnaf looks codes up by
        /// index.
        /// </summary>
        public Dictionary<int, String> ErrorCodes
        {
            get { return errorCodes; }
        }

        /// <summary>
        /// Keys are negative codes, as found in the first reply field and in the results of the
        /// download calls; the texts are passed to the user as given.
        /// </summary>
        Dictionary<int, String> errorCodes = new Dictionary<int, string>()
        {
{-1, "Eroare generala."},
{-2, "Eroare de creare"},
{-3, "Eroare de deschidere"},
{-4, "Eroare de inchidere"},
{-5, "Dispozitiv sau resursa ocupata"},
{-6, "Timp asteptare expirat"},
{-7, "Operatiunea nu este suportata"},
{-8, "Eroare alocare memorie"},
{-9, "Parametru incorect"},
{-10, "Eroare intrare/iesire"},
{-11, "Eroare CRC"},
{-12, "Eroare memorie flash"},
{-13, "Eroare EEPROM"},
{-14, "Eroare dispozitiv"},
{-15, "Operatia nu este implementata"},
{-16, "Dispozitivul sau resursa nu exista"},
{-17, "Comanda incorecta"},
{-18, "Obiect inexistent"},
{-19, "Nu mai exista elemente sau operatiuni"},
{-20, "Comanda esuata"},
{-21, "Comanda incorecta"},
{-22, "Neinregistrat"},
{-23, "Eroare care a fost obtinuta in metoda GetStatus"},
{-10500, "Lipseste parametrul de intrare. [INPUT]"},
{-10502, "Verifica depasirea limitei superioare a parametrului (lungime). [INPUT]"},
{-10503, "Verifica depasirea limitei inferioare a parametrului (lungime). [INPUT]"},
{-10504, "Verifica disponibilitatea in lista de valori enumerata. [INPUT]"},
{-10505, "Verifica daca parametrul este numar real"},
{-10506, "Verifica depasirea limitei superioare a parametrului (Valoare moneda). [INPUT]"},
{-10507, "Verifica depasirea limitei inferioare a parametrului (Valoare moneda). [INPUT]"},
{-10508, "Verifica depasirea limitei superioare a parametrului (Valoare cantitate). [INPUT]"},
{-10509, "Verifica depasirea limitei inferioare a parametrului (Valoare cantitate). [INPUT]"},
{-10510, "Verifica daca parametrul este o valoare intreaga. [INPUT]"},
{-10511, "Verifica depasirea limitei superioare a parametrului (Valoare INT). [INPUT]"},
{-10512, "Verifica depasirea limitei inferioare a parametrului (Valoare INT). [INPUT]"},
{-10513, "Verifica depasirea limitei superioare a parametrului (lungime). [OUTPUT]"},
{-10514, "Verifica depasirea limitei inferioare a parametrului (lungime). [OUTPUT]"},
{-10515, "Verifica disponibilitatea in lista de valori enumerata. [OUTPUT]"},
{-10516, "Verifica daca parametrul este numar real. [OUTPUT]"},
{-10517, "Verifica depasirea limitei superioare a parametrului (Valoare moneda). [OUTPUT]"},
{-10518, "Verifica depasirea limitei inferioare a parametrului (Valoare moneda). [OUTPUT]"},
{-10519, "Verifica depasirea limitei superioare a parametrului (Valoare cantitate). [OUTPUT]"},
{-10520, "Verifica depasirea limitei inferioare a parametrului (Valoare cantitate). [OUTPUT]"},
{-10521, "Verifica daca parametrul este o valoare intreaga. [OUTPUT]"},
{-10522, "Verifica depasirea limitei superioare a parametrului (Valoare INT). [OUTPUT]"},
{-10523, "Verifica depasirea limitei inferioare a parametrului (Valoare INT). [OUTPUT]"},
{-10524, "Lipseste parametrul de iesire. [OUTPUT]"},
{-10525, "Eroare timeout."},
{-10526, "Comanda nu a fost gasita. (Dupa nume)"},
{-10527, "Comanda nu a fost gasita. (Dupa valori)"},
{-10528, "Anulare cu succes a tranzactiei PinPad (automat - din setari)."},
{-10529, "Fisierul CSV nu este in format (';';';)."},
{-10530, "Este un rand antet."},
{-23000, "Lipsa conexiune internet."},
{-23001, "Clientul nu se poate conecta la server."},
{-23002, "Clientul nu poate inregistra un callback."},
{-23003, "Clientul nu se poate deconecta de pe server."},
{-23004, "Clientul nu poate obtine tabela de utilizatori de pe server."},
{-23005, "Clientul nu poate sterge tranzactii vechi de pe server."},
{-23006, "Clientul nu poate difuza mesajul."},
{-23007, "Clientul nu poate executa metoda de actualizare (2)."},
{-33000, "Incarcare de la a esuat."},
{-33001, "Salvarea catre fisier a esuat."},
{-33002, "Protocol gresit - metoda readByte:(lipseste SOH byte)."},
{-33003, "Protocol gresit - metoda readByte:(lipseste SEQ byte)."},
{-33004, "Protocol gresit - metoda readByte:(lipseste EOT byte)."},
{-33005, "Protocol gresit - metoda readByte:(lipseste ENQ byte)."},
{-33006, "Protocol gresit - metoda readByte:(lipseste BCC byte)."},
{-33007, "Protocol gresit - metoda readByte:(lipseste ETX byte)."},
{-33008, "Eroare la parsare. Ceva este eronat in linia script-ului."},
{-33009, "Script-ul este gol."},
{-33010, "Executarea script-ului a fost intrerupta de catre utilizator."},
{-33011, "Eticheta duplicat"},
{-33012, "Valoare parametru invalida."},
{-33013, "Componenta dispozitivului fiscal nu este atribuita script engine-ului."},
{-33014, "Componenta misc nu este atribuita script engine-ului."},
{-33015, "Index-ul este in afara limitelor. Valoarea este mai mare decat numarul campurilor din raspuns."},
{-33016, "Componenta misc nu este atribuita."},
{-33017, "Componenta error container nu este atribuita."},
{-33018, "Componenta description container nu este atribuita."},
{-33019, "Componenta conector nu este atribuita."},
{-33020, "Metoda dependenta de dispozitiv nu este pregatita."},
{-33021, "Componenta dispozitivului fiscal nu este atribuita."},
{-33022, "Dispozitivul nu este conectat."},
{-33023, "Dispozitivul este conectat - nu puteti schimba aceste valori cat dispozitivul este conectat."},
{-33024, "Nume de fisier invalid."},
{-33025, "Model de dispozitiv necunoscut."},
{-33026, "Protocolul de transport nu este suportat."},
{-33027, "Script engine-ul nu este suporat."},
{-33028, "Raspunsul dispozitivului nu este conform protocolului."},
{-33029, "Nu exista fisiere pentru descarcare."},
{-33030, "Stergere fisier - acces blocat."},
{-33031, "Descarcarea a fost anulata de catre utilizator."},
{-33032, "Checksum incorect."},
{-33033, "Nume de stampila gol."},
{-33034, "Lungimea numelui de stampila trebuie sa fie <= 12 simboluri."},
{-33035, "Nume de comanda invalid."},
{-33036, "Index de parametru invalid."},
{-33037, "Nume de parametru invalid."},
{-33038, "Comanda nu a fost gasita."},
{-33039, "Index-ul listei enumerate este invalid."},
{-33040, "Nu exista parametrii de intrare pentru aceasta comanda."},
{-33041, "Parametrul nu a fost gasit."},
{-33042, "Fara parametrii de iesire - eroare generala."},
{-33043, "COM server-ul nu este atribuit."},
{-100001, "eroare in - out (nu poate citi sau scrie)"},
{-100002, "Suma de control gresita"},
{-100003, "Lipsa informatii"},
{-100004, "Element inexistent"},
{-100005, "Nu sunt inregistrari"},
{-100006, "Operatie abandonata"},
{-100007, "Selectare Mod Gresit (standard training)"},
{-100100, "Memorie fiscala ocupata"},
{-100101, "Esuare Memorie Fiscala. nu poate citi sau scrie"},
{-100102, "Scriere interzisa in MF"},
{-100103, "Adresa gresita in MF"},
{-100104, "Marime gresita in MF"},
{-100105, "MF nu e conectata"},
{-100106, "Suma de control gresita in MF( invalid data)"},
{-100107, "Bloc de memorie gol in MF"},
{-100108, "Numar maxim de blocuri in MF"},
{-100109, "Zona de memorie gresita in MF"},
{-100110, "zona de memorie goala in MF"},
{-100111, "Modul nou MF"},
{-100112, "MF nu e goala"},
{-100113, "MF nu e egala"},
{-100114, "MF plina"},
{-100115, "MF necesita update"},
{-100116, "MF blocata"},
{-100400, "Eroare alimentare ( 3V)"},
{-100401, "Eroare alimentare ( 24V sau 8V )"},
{-100402, "Cap imprimare supraincalzit"},
{-100403, "Lipsa hartie"},
{-100404, "Capac deschis"},
{-100405, "Atentie! Se termina hartia"},
{-100406, "Mark sensor - not used"},
{-100407, "Eroare Cutter"},
{-100414, "Tiparire desincronizata."},
{-100500, "Eroare structura memorie"},
{-100501, "Eroare RAM"},
{-100502, "Eroare memorie flash"},
{-100503, "Eroare card SD"},
{-100504, "Fisier mesaje invalid"},
{-100505, "Eroare memorie fiscala( nu poate scrie sau citi)"},
{-100506, "Lipsa baterie RAM"},
{-100507, "eroare modul SAM"},
{-100508, "eroare ceas timp real"},
{-100509, "eroare de memorie"},
{-101000, "memorie insuficienta"},
{-101001, "fisier eronat"},
{-101003, "operatie respinsa"},
{-101004, "Introducere gresita. Parametri incorecti"},
{-101005, "programare aplicatie gresita"},
{-101006, "operatiunea nu poate fi executata"},
{-101007, "Timp de executie depasit"},
{-101008, "data invalida"},
{-101009, "Operatiune abandonata"},
{-101010, "format invalid"},
{-101011, "informatie invalida"},
{-101012, "eroare analiza informatie"},
{-101013, "eroare configurare hw"},
{-101014, "ERR_ACCESS_DENIED"},
{-101500, "Nu necesita actualizare. Aparatul este actualizat deja."},
{-102000, "Nivel scazut acumulator"},
{-102001, "Atentie, nivel scazut acumulator"},
{-102002, "parola operator gresita"},
{-102003, "Numar ID necompletat"},
{-102004, "Nu exista Bluetooth"},
{-102005, "Afisaj client deconectat"},
{-102006, "Printer deconectat"},
{-102007, "Nu exista card SD"},
{-102008, "Nu exista card SD2"},
{-102009, "Cota TVA ne-setata."},
{-102010, "Linii antet goale"},
{-103000, "Baza de date PLU inexistenta"},
{-103001, "codul PLU existent"},
{-103002, "Cod bare existent"},
{-103003, "Baza date PLU plina"},
{-103004, "PLU are rulaj"},
{-103005, "Nume PLU existent."},
{-103006, "Nume PLU duplicat"},
{-103007, "Formatul bazei de date nu e compatibil."},
{-103008, "Baza date PLU nu poate fi deschisa"},
{-104000, "Rulati Raport Z inaintea acestei operatiuni"},
{-104001, "Service jumper este necesar pentru aceasta operatiune"},
{-104002, "Parola Service este necesara pentru aceasta operatiune"},
{-104003, "Operatiune interzisa"},
{-104004, "Interventie Service"},
{-104005, "Rulati toate rapoartele de golire inaintea acestei operatiuni"},
{-104006, "Raport  inchis"},
{-104007, "Introduceti luna de raportare."},
{-104008, "Introduceti anul de raportare"},
{-104009, "Efectuati Backup."},
{-104010, "ERR_NEED_ALL_PAIDOUT"},
{-105000, "Nu sunt inregistrari in JE"},
{-105001, "Nu se poate adauga in JE"},
{-105002, "Eroare semnatura SAM in JE"},
{-105003, "Versiune cheie semnatura schimbata ->Verificare imposibila"},
{-105004, "Inregistrare gresita in JE"},
{-105005, "eroare generare semnatura"},
{-105006, "Tip document gresit pt semnare"},
{-105007, "Document deja semnat"},
{-105008, "JE nu apartine AMEF"},
{-105009, "JE la limita"},
{-105010, "JE plin"},
{-105011, "Format gresit JE"},
{-105012, "JE nu e pregatit."},
{-106000, "Firma inexistenta"},
{-106001, "Cod firma existent"},
{-106002, "CUI existent"},
{-106003, "Baza date firme plina"},
{-106004, "Baza date firme inexistenta"},
{-107001, "Certificat invalid."},
{-107002, "Certificat existent."},
{-107003, "Dezarhivare certificat esuata."},
{-107004, "Parola certificat gresita."},
{-107005, "Eroare scriere fisier."},
{-107006, "Eroare citire fisier."},
{-107007, "Certificatul nu a fost gasit."},
{-109981, "Lipsa card."},
{-109982, "Configurare esuata"},
{-109983, "Eroare comunicare SmartCard."},
{-109984, "Soc tensiune de alimentare sau supraincalzire."},
{-109985, "Raspuns necunoscut."},
{-110000, "Eroare initializare SAM"},
{-110001, "Eroare la dechiderea modulului SAM cu ID programat."},
{-110002, "Deschidere SAM cu ID nul"},
{-110003, "Eroare fisier selectare SAM"},
{-110004, "SAM init telegram error"},
{-110005, "SAM deschis"},
{-110006, "Eroare comunicare SAM"},
{-110010, "Executare operatiune esuata in SAM"},
{-110011, "Nu se poate obtine ultima tranzactie de la SAM"},
{-110012, "Nu se poate inregistra operatiunea in SAM"},
{-110013, "Nu se poate obtine rap.Z din SAM"},
{-110014, "Nu se poate inregistra rap.Z in SAM"},
{-110021, "Tranzactia e inchisa in SAM -> Inchideti'"},
{-110022, "Rap.Z deja inchis in SAM -> 'Rulati Z'"},
{-110023, "Rap. Z netrimis-> 'Porniti comunicatia'"},
{-110024, "Registri plini -> 'Rulati Z'"},
{-110025, "Nu exista rap. Z deschis-> 'Rulare Z imposibila'"},
{-110100, "Eroare comunicatie"},
{-110101, "Format structura eronat"},
{-110102, "Indicator ST activ"},
{-110103, "Informatie invalida"},
{-110104, "Aparatul nu e fiscalizat"},
{-110105, "Aparat deja fiscalizat"},
{-110106, "Aparat in mod service"},
{-110107, "Data Service depasita"},
{-110108, "Tura este deschisa"},
{-110109, "Tura este inchisa"},
{-110110, "Numar rap. Z si numarul turei nu sunt egale"},
{-110111, "Permis doar pt. admin"},
{-110200, "Eroare deschidere sesiune"},
{-110201, "Eroare pregatire date pt. server"},
{-110202, "Exista date netrimise"},
{-110203, "Eroare primire date"},
{-110204, "Lipsa date"},
{-110205, "Raspuns negativ de la server"},
{-110206, "Raspuns cu format eronat"},
{-110207, "Identificator server este zero"},
{-110208, "Exceptie server"},
{-110209, "Neinregistrat la server"},
{-110210, "Comunicarea cu serverul  blocata"},
{-110211, "Eroare modem"},
{-110212, "Retea ocupata"},
{-110213, "Deja inregistrat"},
{-110214, "Tip PS eronat"},
{-110215, "Delogare de la retea"},
{-110216, "Numar IMSI eronat"},
{-110217, "Aparatul e blocat( numar maxim rap. Z)"},
{-110218, "Tip eronat de aparat fiscal"},
{-110219, "Aparat fiscal blocat de server"},
{-110220, "Aparatul fiscal e blocat - Eroare server"},
{-110221, "Adresa server lipsa"},
{-110222, "S-a atins numarul maxim de inregistrari."},
{-110223, "Invalid INN (id retea) pentru casier"},
{-110224, "Invalid INN (id retea) pentru server"},
{-110300, "Fisier invalid"},
{-110301, "Parametru invalid"},
{-110400, "Eroare la initiere conectare"},
{-110401, "Parametri invalizi"},
{-110402, "Lipsa GPRS"},
{-110500, "Eroare comunicare intre modem si AMEF"},
{-110501, "Lipsa SIM card"},
{-110502, "PIN invalid pt. SIM"},
{-110503, "Nu se poate conecta la reteaua mobila"},
{-110504, "lipsa conexiune PPP ( nu se poate conecta )"},
{-110505, "Configurare eronata modem( ex.APN ne-programat )"},
{-110506, "Modemul se initializeaza"},
{-110507, "Modemul nu e pregatit"},
{-110508, "Scoateti cardul SIM"},
{-110509, "Modemul a localizat o celula"},
{-110510, "Modemul nu a localizat o celula"},
{-110511, "Failed lot days"},
{-110601, "Aparat neconectat la AP( access point )"},
{-110700, "Adresa nu a putut fi identificata"},
{-110701, "Nu se poate deschide conexiune (socket) cu serverul"},
{-110702, "Eroare conexiune ( nu se poate conecta la server )"},
{-110703, "Eroare configurare ( ex.: lipsa adresa server )"},
{-110704, "Conexiune (socket) deja deschisa"},
{-110705, "Eroare comunicare SSL( eroare in protocolul criptografic )"},
{-110706, "Eroare comunicare HTTP (eroare in protocolul  http )"},
{-110800, "Fara erori"},
{-110801, "ID necunoscut"},
{-110802, "Token invalid ( cheia serverului )"},
{-110803, "Eroare protocol"},
{-110804, "Comanda necunoscuta"},
{-110805, "Comanda nu e suportata"},
{-110806, "Configuratie invalida"},
{-110807, "SSL nu e permis"},
{-110808, "Numar cerere invalid"},
{-110809, "Repetare cerere invalida"},
{-110810, "Tichetul nu poate fi anulat"},
{-110811, "S-au depasit 24 ore de la deschiderea turei"},
{-110812, "Nume sau parola de conectare, invalide"},
{-110813, "Continutul cererii e incorect"},
{-110814, "Numerar insuficient"},
{-110815, "Blocat de server"},
{-110854, "Serviciu temporar indisponibil"},
{-110855, "Eroare necunoscuta"},
{-111000, "Eroare - stergeti toate datele comenzii"},
{-111001, "Eroare - stergeti componentele gresite din comanda"},
{-111002, "Eroare sintaxa. Verificati parametrii comenzii"},
{-111003, "Operatiunea nu poate fi executata"},
{-111004, "Codul PLU nu a fost gasit"},
{-111005, "TVA interzis"},
{-111006, "Depasire in produsul dintre cantitate si pret"},
{-111007, "PLU nu are pret"},
{-111008, "Grup in afara domeniului"},
{-111009, "Departament in afara domeniului"},
{-111010, "Codul de bare nu exista"},
{-111011, "Depasire rulaj PLU"},
{-111012, "Depasire cantitate PLU"},
{-111013, "Depasire registri zilnici AMEF"},
{-111014, "Depasire registrii total"},
{-111015, "Bon dechis"},
{-111016, "Bon inchis"},
{-111017, "AMEF fara numerar"},
{-111018, "Plata e initiata"},
{-111019, "Numar maxim de vanzari in bon"},
{-111020, "Fara tranzactii"},
{-111021, "Posibil rulaj negativ"},
{-111022, "Rest pentru plata in valuta"},
{-111023, "Tranzactia nu este inregistrata in bon"},
{-111024, "Au trecut 24 ore fara Raport Z!"},
{-111025, "Nr factura in afara domeniului"},
{-111026, "Operatiune anulata de operator"},
{-111027, "Operatiune aprobata la POS"},
{-111028, "Operatiune  respinsa la POS"},
{-111029, "Eroare comunicatie POS"},
{-111030, "Produsul cantitate x pret este 0"},
{-111031, "Valoare prea mare"},
{-111032, "Valoare gresita"},
{-111033, "Pret prea mare"},
{-111034, "Pret gresit"},
{-111035, "Operatiunea de stergere totala a fost selectata pentru executie"},
{-111036, "Doar stergerea totala e permisa"},
{-111040, "Restaurant: Nu mai este spatiu pentru alte vanzari"},
{-111041, "Restaurant: Nu mai este spatiu pentru nota noua"},
{-111042, "Restaurant: Nota deja deschisa"},
{-111043, "Restaurant: Index  gresit"},
{-111044, "Restaurant: Nota nu e gasita"},
{-111045, "Restaurant: Nu e permis (doar pt.  admin )"},
{-111046, "Bon nefiscal deschis"},
{-111047, "Bon fiscal deschis"},
{-111048, "CIF cumparator deja introdus"},
{-111049, "CIF cumparator nu a fost introdus"},
{-111050, "Plata nu a fost initiata"},
{-111051, "Tip bon gresit"},
{-111052, "Limita total bon atinsa"},
{-111053, "Suma nu poate fi data in monede"},
{-111054, "Suma trebuie sa fie <= decat valoarea platii"},
{-111055, "Suma pe vouchere se introduce doar la plata cu voucher"},
{-111056, "Valoarea majorarii este diferenta dintre suma voucherelor si total atunci cand: se plateste cu vouchere si suma lor e mai mare decat totalul"},
{-111057, "Plata cu valuta este dezactivata"},
{-111058, "Plata cu valuta nu este posibila"},
{-111059, "Suma in valuta trebuie sa fie mai mare sau egala decat  valoarea de plata"},
{-111060, "Deschidere sertar dezactivata"},
{-111061, "Plata interzisa"},
{-111062, "Tasta majorare/reducere interzisa"},
{-111063, "Suma introdusa este mai mare decat suma bonului"},
{-111064, "Suma introdusa este mai mica decat suma bonului"},
{-111065, "Fiscal printer: Suma bonului este 0. Executati operatiunea de anulare 'void'"},
{-111066, "Fiscal printer: Operatiunea 'void' este executata. Inchideti bonul"},
{-111067, "Bon Storno este deschis"},
{-111068, "Suma nu a fost introdusa"},
{-111069, "Tip pret invalid"},
{-111070, "Majorarea asociata este interzisa"},
{-111071, "Pretul negativ este interzis"},
{-111072, "Este permisa o singura cota TVA pe bon"},
{-111073, "Eroare Pinpad"},
{-111074, "Datele cumparatorului sunt gresite"},
{-111075, "Sistem TVA deconectat."},
{-111076, "Operatorul nu s-a logat"},
{-111080, "Depasire stoc"},
{-111081, "Apasati  STL inaintea TL."},
{-111082, "Arhiva nu exista"},
{-111083, "Unitatea de masura nu e gasita"},
{-111084, "Categoria nu e gasita in baza de date"},
{-111085, "Nume departament incorect"},
{-111086, "Terminal bancar neconfigurat"},
{-111089, "Pretul introdus e mai mare decat cel programat"},
{-111090, "Pret PLU fix"},
{-111500, "Fara eroare pinpad"},
{-111501, "Eroare generala"},
{-111502, "comanda sau cod comanda invalide"},
{-111503, "parametru invalid"},
{-111504, "Adresare in afara domeniului"},
{-111505, "Valoare peste limite"},
{-111506, "Lungime depasita"},
{-111507, "Actiune nepermisa"},
{-111508, "Nu sunt date de transmis"},
{-111509, "Timeout"},
{-111510, "Numar cheie invalid"},
{-111511, "Atribut cheie invalid (usage)"},
{-111512, "Apel la aparat inexistent"},
{-111514, "Depasire numar incercari PIN"},
{-111515, "Eroare generala - flash command"},
{-111516, "Eroare hardware generala"},
{-111518, "Tasta 'CANCEL' este apasata"},
{-111519, "Semnatura invalida"},
{-111520, "Informatie eronata in antet"},
{-111521, "Parola incorecta"},
{-111522, "Format cheie invalid"},
{-111523, "Eroare generala cititor cip"},
{-111524, "Cod eroare returnat de functii HAL"},
{-111525, "Cheie invalida"},
{-111526, "Lungimea PIN este mai mica de 4 sau mai mare de 12"},
{-111527, "Cheia emitent sau ICC are o lungime invalida"},
{-111531, "Actiunea nu e permisa"},
{-111532, "Cheia TMK nu e incarcata. Actiunea nu poate fi executata"},
{-111533, "Format cheie invalid"},
{-111534, "Cheie duplicata"},
{-111535, "Eroare generala tastatura"},
{-111536, "Tastatura nu e calibrata."},
{-111537, "Eroare tastatura detectata."},
{-111538, "Aparatul este ocupat"},
{-111539, "Aparatul este corupt"},
{-111540, "Eroare in antetul incriptat"},
{-111541, "Tasta 'OK' este apasata"},
{-111542, "Numar card incorect"},
{-111543, "Depasire memorie"},
{-111544, "Eroare EMV"},
{-111545, "Eroare criptografica"},
{-111546, "Eroare de comunicatie"},
{-111547, "Versiune firmware invalida"},
{-111548, "Lipsa hartie la imprimanta"},
{-111549, "Imprimanta supraincalzita"},
{-111550, "Aparatul nu e conectat"},
{-111551, "Folositi cititorul cip"},
{-111552, "Intai, inchideti ziua"},
{-111554, "Eroare de la host"},
{-111555, "Nu exista conexiune cu PinPad"},
{-111556, "Conectare cu succes la PinPad - esuata la AMEF"},
{-111557, "Conectare neconfigurata intre AMEF si PinPad"},
{-111558, "Ultimele tranzactii sunt egale sau conexiunea e intrerupta- Incercati inca odata ."},
{-111559, "Tip de plata: card debit/credit via PinPad. In AMEF e permisa doar o tranzactie de acest tip."},
{-111560, "Nu s-a receptionat raspuns la tranzactie"},
{-111561, "Tipul PinPad nu e configurat"},
{-111700, "Suma incorecta."},
{-111701, "Tranzactia nu exista."},
{-111702, "Fisier gol."},
{-111800, "ERR_CANTARUL_NU_RASPUNDE"},
{-111801, "ERR_CANTARUL_NU_CALCULEAZA"},
{-111802, "ERR_CANTAR_RASPUNS_INCORECT"},
{-111803, "ERR_CANTAR_ZERO_GREUTATE"},
{-111804, "ERR_CANTAR_GREUTATE_NEGATIVA"},
{-111805, "ERR_CANTAR_INTERFATA_INCORECTA"},
{-111806, "ERR_CANTAR_T_CONEXIUNE"},
{-111807, "ERR_CANTAR_CERERE"},
{-111808, "ERR_CANTAR_RASPUNS"},
{-111809, "ERR_CANTAR_GENERARE_FISIER"},
{-111810, "ERR_CANTAR_NU_E_CONFIG"},
{-112000, "Comanda gresita imprimanta fiscala"},
{-112001, "Sintaxa gresita in comanda imprimanta fiscala"},
{-112002, "Comanda nu e permisa"},
{-112003, "Depasire registri"},
{-112004, "Data/ora gresita"},
{-112005, "Treceti in mod PC"},
{-112006, "Lipsa hartie"},
{-112007, "Capac deschis"},
{-112008, "Eroare mecanism imprimare"},
{-112100, "_ERR_FP_SYNTAX_PARAM_BEGIN"},
{-112101, "Sintaxa gresita a parametrului 1."},
{-112102, "Sintaxa gresita a parametrului 2."},
{-112103, "Sintaxa gresita a parametrului 3."},
{-112104, "Sintaxa gresita a parametrului 4."},
{-112105, "Sintaxa gresita a parametrului 5."},
{-112106, "Sintaxa gresita a parametrului 6."},
{-112107, "Sintaxa gresita a parametrului 7."},
{-112108, "Sintaxa gresita a parametrului 8."},
{-112109, "Sintaxa gresita a parametrului 9."},
{-112110, "Sintaxa gresita a parametrului 10."},
{-112111, "Sintaxa gresita a parametrului 11."},
{-112112, "Sintaxa gresita a parametrului 12."},
{-112113, "Sintaxa gresita a parametrului 13."},
{-112114, "Sintaxa gresita a parametrului 14."},
{-112115, "Sintaxa gresita a parametrului 15."},
{-112116, "Sintaxa gresita a parametrului 16."},
{-112199, "_ERR_FP_SYNTAX_PARAM_END"},
{-112200, "_ERR_FP_BAD_PARAM_BEGIN"},
{-112202, "Valoare incorecta a parametrului 2."},
{-112203, "Valoare incorecta a parametrului 3."},
{-112204, "Valoare incorecta a parametrului 4."},
{-112205, "Valoare incorecta a parametrului 5."},
{-112206, "Valoare incorecta a parametrului 6."},
{-112207, "Valoare incorecta a parametrului 7."},
{-112208, "Valoare incorecta a parametrului 8."},
{-112209, "Valoare incorecta a parametrului 9."},
{-112210, "Valoare incorecta a parametrului 10."},
{-112211, "Valoare incorecta a parametrului 11."},
{-112212, "Valoare incorecta a parametrului 12."},
{-112213, "Valoare incorecta a parametrului 13."},
{-112214, "Valoare incorecta a parametrului 14."},
{-112215, "Valoare incorecta a parametrului 15."},
{-112216, "Valoare incorecta a parametrului 16."},
{-112299, "_ERR_FP_BAD_PARAM_END"},
{-112900, "_ERR_RANGE_EM_BEGIN"},
{-112999, "_ERR_RANGE_EM_END"},
{-113000, "Eroare citire ID"},
{-113001, "Eroare marime sector"},
{-114000, "Canal de comunicatie inchis"},
{-114998, "Numar ID gresit"},
{-114999, "Raspuns neconform"},
{-115000, "Modul Cripto deconectat"},
{-115001, "Eroare comunicatie"},
{-115002, "Timeout"},
{-116000, "Eroare inceput domeniu Modul Cripto."},
{-117999, "Eroare sfarsit domeniu Modul Cripto."},
{-118000, "Conexiunea nu e deschisa"},
{-118001, "Setul pentru aceasta comanda nu este deschis"},
{-118002, "Parametru incorect"},
{-118003, "Eroare transmitere date. Nu se pot trimite date la server"},
{-118004, "Receptie date intarziata. Nu se primesc date de la server"},
{-118005, "Conexiune inchisa"},
{-118006, "Status necunoscut"},
{-118007, "Operatiune interzisa"},
{-170000, "Eroare initializare Host"},
{-170001, "Lipsa aparat"},
{-170002, "Lipsa fisier sistem"},
{-170003, "Eroare la deschidere fisier"},
{-170004, "Eroare la copiere fisier"},
{-170005, "Eroare la dezarhivare fisier"}

        };
    }
}
