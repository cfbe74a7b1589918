namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// SendFailed is -1, below Undefined, so the default 0 is never a failure. The numbers do not
    /// follow the order of delivery: Undeliverable (6) is above Paid (5), so compare statuses by
    /// member, not with greater-than.
    /// </summary>
    public enum ElectronicDocumentStatusEnum
    {
        /// <summary>
        ///     Izlazni dokument nije uspješno poslan i potrebno ga je ispraviti te ponoviti slanje
        /// </summary>
        SendFailed = -1,

        /// <summary>
        ///     Dokument nije još ni poslan pa zato nema niti FIS statusa
        /// </summary>
        Undefined = 0,

        /// <summary>
        ///     Stanje u kojem se čeka da sistem potvrdi slanje dokumenta
        /// </summary>
        NotSent = 1,

        /// <summary>
        ///     Stanje u kojem pošiljatelju sistem obznani da je primatelju poslao put eRačuna (konkretno on je obrađen i uporedio
        ///     se može dekodirati use polja i sl.)
        /// </summary>
        Sent = 2,

        /// <summary>
        ///     Za dokumente koje je pošiljatelj poslao, poruka da ih je Fina primatelju uspješno dostavila
        /// </summary>
        Received = 3,

        /// <summary>
        ///     Stanje kada je dokument, ili jer u procesu obrade došlo do greški, ili jer u gornjoj aplikaciji nije potvrđen, odbijen
        /// </summary>
        Rejected = 4,

        /// <summary>
        ///     Stanje u kojem primatelj računa preko svoje aplikacije statusom odobrava račun za isplatu
        /// </summary>
        Paid = 5,

        /// <summary>
        ///     Stanje u kojem Finin UBL sistem za račun izgubi trag i obznani pošiljatelju da mu primatelj nije uspješno primio
        ///     poslani račun s X razlogom
        /// </summary>
        Undeliverable = 6,
    }
}
