/*
 * Represents a received invoice as the UBL invoice type, adding no members of its own.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Models.Documents
{
    public class IncomingInvoice : Contracts.Ubl.InvoiceType
    {
        public IncomingInvoice()
            :base()
        {
        }
    }
}
