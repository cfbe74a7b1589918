namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Undefined is 0, the default until a successful send sets the type.
    /// </summary>
    public enum DocumentTypeEnum
    {
        /// <summary>
        ///     Tip dokumenta nije još definiran/nepoznat, vrijednost će biti postavljena tek pri njegovom uspješnom slanju
        /// </summary>
        Undefined = 0,

        Invoice = 1,

        CreditNote = 2,
    }
}
