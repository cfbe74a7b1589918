/*
 * String message-type codes for Fina eRačun web service messages, visible only inside this
 * assembly. Each request code has an Ack code one higher, e.g. GetB2BIncomingInvoiceList "9101" is
 * answered by "9102".
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Providers.Fina
{
    // message types listed at: https://porezna.gov.hr/sites/default/files/2025-09/WebUsluge_eRacun2_tehnicki-uvjeti_v30.pdf
    //  Sekcija 4.4: Popis tipova poruka.
    internal static class FinaMessageTypes
    {
        /// <summary>
        /// Echo has no paired Ack code here.
        /// </summary>
        public const string Echo = "9999";

        /// <summary>
        /// List requests use 9101 for incoming and 9105 for outgoing invoices.
        /// </summary>
        public const string GetB2BIncomingInvoiceList = "9101";
        public const string GetB2BIncomingInvoiceListAck = "9102";
        public const string GetB2BOutgoingInvoiceList = "9105";
        public const string GetB2BOutgoingInvoiceListAck = "9106";
        public const string GetB2BIncomingInvoice = "9103";
        public const string GetB2BIncomingInvoiceAck = "9104";
        /// <summary>
        /// Status-change codes are three digits, unlike the rest; as strings they are sent exactly
        /// as written, with no padding.
        /// </summary>
        public const string ChangeB2BIncomingInvoiceStatus = "107";
        public const string ChangeB2BIncomingInvoiceStatusAck = "108";
        public const string GetB2BOutgoingInvoice = "9107";
        public const string GetB2BOutgoingInvoiceAck = "9108";
        /// <summary>
        /// Sending an outgoing invoice is "9001", acknowledged with "9002".
        /// </summary>
        public const string SendB2BOutgoingInvoice = "9001";
        public const string SendB2BOutgoingInvoiceAck = "9002";
        public const string ChangeB2BOutgoingInvoiceStatus = "109";
        public const string ChangeB2BOutgoingInvoiceStatusAck = "110";
        public const string SendB2BOutgoingInvoiceReporting = "9113";
        public const string SendB2BOutgoingInvoiceReportingAck = "9114";
        public const string GetB2BOutgoingInvoiceFiskStatus = "9111";
        public const string GetB2BOutgoingInvoiceFiskStatusAck = "9112";
        public const string GetB2BIncomingInvoiceFiskStatus = "9109";
        public const string GetB2BIncomingInvoiceFiskStatusAck = "9110";
    }
}
