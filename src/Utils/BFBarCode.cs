/*
 * Immutable-looking but fully settable holder for a barcode's integer type, its string data and an
 * integer QR size. The constructor fills all three properties at once, and the setters can still
 * change them later.
 */
namespace NorsaRia.Utils
{
    public class BFBarCode
    {
        private int bfBarCodeType;
        private string bfBarCodeData;
        private int bfBarCodeQrSize;

        public int BFBarCodeType
        {
            get { return bfBarCodeType; }
            set { bfBarCodeType = value; }
        }

        public string BFBarCodeData
        {
            get { return bfBarCodeData; }
            set { bfBarCodeData = value; }
        }

        public int BFBarCodeQrSize
        {
            get { return bfBarCodeQrSize; }
            set { bfBarCodeQrSize = value; }
        }

        /// <summary>
        /// Assigns through the public setters rather than the fields, so any logic later added to a
        /// setter also runs at construction; arguments are stored as given, null data included.
        /// </summary>
        public BFBarCode(int barCodeType, string barCodeData, int barCodeQrSize)
        {
            this.BFBarCodeType = barCodeType;
            this.BFBarCodeData = barCodeData;
            this.BFBarCodeQrSize = barCodeQrSize;
        }
    }
}
