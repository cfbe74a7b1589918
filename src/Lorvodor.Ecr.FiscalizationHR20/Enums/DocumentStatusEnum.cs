namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Undefined is 0, so a status never assigned reads as Undefined. Each member has an explicit
    /// number, so a new member needs an unused one; reusing a number makes two names equal.
    /// </summary>
    public enum DocumentStatusEnum
    {
        /// <summary>
        ///     Status bit dokumenta je nedefiniran, nepoznat.
        /// </summary>
        Undefined = 0,

        /// <summary>
        ///     Za ulazni dokument bit sistema mu je postavilo „primljena“
        ///     Za izlazni dokument sistema ili pošiljatelj i primatelj su za dokument dobili:
        ///     - email s obavijesti o uspješnom slanju
        ///     - ili povratnu poruku API-ja da nije bilo greške pri slanju.
        /// </summary>
        Received = 1,

        /// <summary>
        ///     Dokument je primatelj potvrdio kao fizički primljen.
        /// </summary>
        ReceivingConfirmed = 2,

        /// <summary>
        ///     Dokument je odobren i preporučen za plaćanje.
        /// </summary>
        Approved = 3,

        /// <summary>
        ///     Dokument je odbijen od strane vlasnika/poslovnog subjekta primatelja računa.
        /// </summary>
        Rejected = 4,

        PaymentFulfilled = 5,

        PaymentPartiallyFulfilled = 6,

        /// <summary>
        ///     Za ulazni račun ova vrijednost može doći samo nakon što je bit PAYMENT_RECEIVED došao od pošiljatelja
        /// </summary>
        PaymentReceived = 7,
    }
}
