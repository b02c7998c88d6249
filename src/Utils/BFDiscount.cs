/*
 * Holder for one discount: a text description, an integer DiscountType and a decimal
 * DiscountValue. It can only be built through the three-argument constructor, since no
 * parameterless one is declared, and every property stays writable afterwards.
 */
namespace NorsaRia.Utils
{
    public class BFDiscount
    {
        private string discountDescription;
        private int discountType;
        private decimal discountValue;

        public string DiscountDescription
        {
            get { return discountDescription; }
            set { discountDescription = value; }
        }
        
        public int DiscountType
        {
            get { return discountType; }
            set { discountType = value; }
        }

        public decimal DiscountValue
        {
            get { return discountValue; }
            set { discountValue = value; }
        }

        /// <summary>
        /// Stores the three arguments unchanged through the property setters; no range or sign
        /// check is made on the value or type.
        /// </summary>
        public BFDiscount(string discountDescription, int discountType, decimal discountValue)
        {
            this.DiscountDescription = discountDescription;
            this.DiscountType = discountType;
            this.DiscountValue = discountValue;
        }
    }
}
