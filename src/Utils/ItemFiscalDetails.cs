/*
 * Groups the details of one sold item, such as price, quantity, VAT, discount and barcode data;
 * with no constructor, unset properties stay null or zero.
 */
namespace NorsaRia.Utils
{
    public class ItemFiscalDetails
    {
        public string ProductName { get; set; }
        public int VatCode { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities fit.
        /// </summary>
        public decimal ProductQuantity { get; set; }
        public int DiscountType { get; set; }
        public decimal DiscountValue { get; set; }
        public int DepartmentCode { get; set; }
        public string UmName { get; set; }
        public string ProductDescription { get; set; }
        public string ProductBarCodeData { get; set; }
        public int ProductBarCodeType { get; set; }
        public int ProductQRSize { get; set; }
    }
}
