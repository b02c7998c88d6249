/*
 * Holds one ticket's data as get-only properties that only the constructor sets. The fiscal
 * receipt, non-fiscal and FPrint parts sit side by side as separate objects and lists, and which
 * of them carry data depends on whoever builds the ticket.
 */
using System;
using System.Collections.Generic;

using NorsaRia.Utils;

namespace NorsaRia.Data
{
    /// <summary>
    /// One parsed ticket, as the parsers and the web requests build it and PrintTicket reads it.
    /// </summary>
    public class Ticket
    {
        public string FileName { get; }
        public TicketType TicketType { get; }
        public decimal Monetary { get; }
        public int ReportIntervalType { get; }
        public DateTime DateFrom { get; }
        public DateTime DateTo { get; }
        public BF BonFiscal { get; }
        public Operator Operator { get; }
        /// <summary>
        /// The properties are get-only, but the lists can still change: the constructor keeps the
        /// caller's list objects, so adding to one of them after construction also changes this
        /// ticket.
        /// </summary>
        public List<ItemFiscalDetails> Items { get; }
        public List<FiscalPayment> Payments { get; }
        public List<BFDiscount> BfDiscounts { get; }
        public List<BFBarCode> BfBarCodes { get; }
        public List<BFNonFiscalText> BfNonFiscalTexts { get; }
        public BN BonNefiscal { get; }
        public List<NonFiscalItem> NonFiscalItems { get; }
        public FPrintBF FPrintBF { get; }
        public List<FPrintItem> FPrintItems { get; }
        public List<NonFiscalFprintItem> NonFiscalFprintItems { get; }

        /// <summary>
        /// Each argument goes straight into its property with no null, range or date-order checks,
        /// so a property is null whenever its argument was null.
        /// </summary>
        public Ticket(string fileName, TicketType ticketType, decimal monetary, int reportIntervalType,
                      DateTime dateFrom, DateTime dateTo, BF bonFiscal, Operator ticketOperator,
                      List<ItemFiscalDetails> items, List<FiscalPayment> payments, List<BFDiscount> bfDiscounts,
                      List<BFBarCode> bfBarCodes, List<BFNonFiscalText> bfNonFiscalTexts, BN bonNefiscal,
                      List<NonFiscalItem> nonFiscalItems, FPrintBF fPrintBF, List<FPrintItem> fPrintItems,
                      List<NonFiscalFprintItem> nonFiscalFprintItems, Anaf anaf)
        {
            this.FileName = fileName;
            this.TicketType = ticketType;
            this.Monetary = monetary;
            this.ReportIntervalType = reportIntervalType;
            this.DateFrom = dateFrom;
            this.DateTo = dateTo;
            this.BonFiscal = bonFiscal;
            this.Operator = ticketOperator;
            this.Items = items;
            this.Payments = payments;
            this.BfDiscounts = bfDiscounts;
            this.BfBarCodes = bfBarCodes;
            this.BfNonFiscalTexts = bfNonFiscalTexts;
            this.BonNefiscal = bonNefiscal;
            this.NonFiscalItems = nonFiscalItems;
            this.FPrintBF = fPrintBF;
            this.FPrintItems = fPrintItems;
            this.NonFiscalFprintItems = nonFiscalFprintItems;
        }
    }
}
