/*
 * Base class for fiscal printer drivers. A static factory maps a model string to a concrete
 * subclass. Every device operation is virtual: by default it returns CommunicationStatus.Empty, a
 * null object or a fixed flag, so a subclass overrides only the commands its hardware supports.
 * Callers get a status object back from each call.
 */
using System;
using System.Collections.Generic;

using NorsaRia.Data;

namespace NorsaRia.Utils
{
    public abstract class GenericFiscalPrinter
    {
        /// <summary>
        /// Backs FpCode. FpCode is virtual, so a subclass may return its own value instead of this
        /// field.
        /// </summary>
        private string _fpCode;
        private string _fpPass;

        /// <summary>
        /// The class only stores this status. Writing and reading it is up to callers or
        /// subclasses.
        /// </summary>
        private CommunicationStatus _asyncStatus;

        /// <summary>
        /// The factory compares against this key with case-sensitive string.Equals, so "datecs"
        /// matches nothing.
        /// </summary>
        protected static readonly string MODEL_DATECS = "DATECS";

        /// <summary>
        /// Same signature as PrintTicket, so a PrintTicket method can be bound to this delegate and
        /// invoked through it.
        /// </summary>
        public delegate CommunicationStatus PrintTicketDelegate(Ticket ticket);

        public abstract string GetModel();

        public virtual string FpCode => _fpCode;

        public virtual string FpPass => _fpPass;

        public CommunicationStatus AsyncStatus
        {
            get { return _asyncStatus; }
            set { _asyncStatus = value; }
        }

        /// <summary>
        /// Returns null for a null, empty or unknown model, so callers must check for null. Only
        /// MODEL_DATECS produces an instance.
        /// </summary>
        public static GenericFiscalPrinter GetFiscalPrinterInstance(string model, string comPort, int baudRate)
        {
            if (model == null || model.Equals("")) return null;
            else if (model.Equals(MODEL_DATECS)) return new Datecs();
            return null;
        }

        public virtual CommunicationStatus OpenDriver()
        {
            // Empty is the base "not implemented" result, shared by every status-returning default
            // below.
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus CloseDriver()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus GetStatus()
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Defaults to false. A caller can check this before calling the matching operation.
        /// </summary>
        public virtual bool CanCancelCurrent => false;

        public virtual bool CanForceClose => false;

        public virtual CommunicationStatus ForceClose()
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Takes both a percentage and an absolute discount. MinDiscount, MaxDiscount and
        /// SupportAbsoluteDiscount describe the device's limits for callers to check first.
        /// </summary>
        public virtual CommunicationStatus PrintFiscalBill(string inOrderName,
                List<ItemFiscalDetails> inItemsList,
                List<FiscalPayment> payments,
                int inOperator,
                decimal inDiscountPercent,
                decimal inDiscountValue,
                decimal inOrderFinalValue,
                List<NonFiscalText> nonfiscalText)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus PrintTicket(Ticket ticket)
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Unlike PrintFiscalBill, this takes each tender as its own amount rather than a payment
        /// list, and the operator as a string rather than an int.
        /// </summary>
        public virtual CommunicationStatus PrintNonFiscalBill(string inOrderName,
                    List<ItemFiscalDetails> inItemsList,
                    decimal inCash,
                    decimal inCard,
                    decimal inBonVal,
                    decimal inCecVal,
                    decimal inGiftCardVal,
                    string inOperator,
                    decimal inDiscountValue,
                    decimal inOrderFinalValue)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus ReprintLastFiscalBill()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus AddMoneyIntoCashRegister(decimal inMoneySum)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus ExtractMoneyFromCashRegister(decimal inMoneySum)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus PrintReportZ()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus PrintReportX()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus PrintReportECR()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus PrintReportDEP()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus PrintReportItems()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus PrintFiscalReportInInterval(DateTime inStartDate,
                DateTime inStopDate)
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// This overload adds a report type. Both overloads do nothing in the base class.
        /// </summary>
        public virtual CommunicationStatus PrintFiscalReportInInterval(int repType, DateTime inStartDate,
                DateTime inStopDate)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus LoadLogo(string img)
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// The range bounds come as ints here and as strings in the next overload. A subclass picks
        /// the form its device uses.
        /// </summary>
        public virtual CommunicationStatus DownloadAnaf(string path, int startValue, int endValue)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus DownloadAnaf(string path, string startValue, string endValue)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus GetDeviceInfo(bool lastFiscalReceipt)
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Returns null rather than a status, so callers must handle null when a subclass doesn't
        /// override it.
        /// </summary>
        public virtual object GetProperties()
        {
            return null;
        }

        public virtual CommunicationStatus CancelReceipt()
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus OpenDrawer()
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Together with MinDiscount, the default range is 0 to 100, which fits a percentage.
        /// </summary>
        public virtual decimal MaxDiscount => 100;

        public virtual decimal MinDiscount => 0;

        public virtual CommunicationStatus Display(string line1, string line2)
        {
            return CommunicationStatus.Empty;
        }

        public virtual CommunicationStatus GetDailyIncome()
        {
            return CommunicationStatus.Empty;
        }

        /// <summary>
        /// Defaults to true, unlike the capability flags above, which default to false.
        /// </summary>
        public virtual bool SupportAbsoluteDiscount => true;

        public virtual bool SupportVoid => true;
    }
}
