/*
 * Pairs an integer payment code with a decimal amount; the constructor stores both without
 * validation.
 */
namespace NorsaRia.Utils
{
    public class FiscalPayment
    {
        public int PaymentCode { get; set; }
        public decimal Amount { get; set; }

        public FiscalPayment(int paymentCode, decimal amount)
        {
            this.PaymentCode = paymentCode;
            this.Amount = amount;
        }
    }
}
