/*
 * Declares shared enumerations that classify tickets, print progress, output formats, non-fiscal
 * text placement, communication errors and follow-up actions, and connection and communication
 * modes.
 */
namespace NorsaRia.Utils
{
    /// <summary>
    /// BonFiscal is fixed at 0, and the other members count up from it in the order listed.
    /// </summary>
    public enum TicketType { BonFiscal = 0, BonNefiscal, ReportX, ReportZ, ReportEcr, ReportDep, ReportItems, ReportPeriod, MonetaryAdd, MonetarySubstract, AnafZ, AnafPeriod, FPrint, FprintNonFiscal };
    public enum PrintStatus { None, Begin, End }
    public enum FormatType { XML, JSON }

    public enum NonFiscalTextPosition { BeforeProducts = 1, BeforePayment = 2, BeforeClose = 3 }
    public enum CommunicationErrorType { None, CommnuincationError, CommandError, BlockingError }
    public enum CommunicationNextAction { Continue, Retry, Abort }
    public enum CommunicationErrorContext { Status, FiscalReport, Monetary, BeginFiscal, FiscalText, PrintItem, Pay, EndFiscal }
    public enum ConnectionType { RS232, LAN }
    public enum CommunicationType { Fisier, FPrint, Web }
}
