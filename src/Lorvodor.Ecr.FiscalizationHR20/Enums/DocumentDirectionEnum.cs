namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Outgoing is 0, so an unset direction reads as Outgoing; there is no unknown member.
    /// </summary>
    public enum DocumentDirectionEnum
    {
        /// <summary>
        ///     izlazni
        /// </summary>
        Outgoing = 0,

        /// <summary>
        ///     ulazni
        /// </summary>
        Incoming = 1,
    }
}
