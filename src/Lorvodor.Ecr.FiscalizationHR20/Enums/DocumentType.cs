/*
 * Classifies a fiscal document as invoice or credit note; zero marks an unset type.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    public enum DocumentType
    {
        Undefined=0,
        Invoice=1,
        CreditNote=2
    }
}
