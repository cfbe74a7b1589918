/*
 * Identifies the fiscalization provider; Test sits at 999, well away from the provider values 1 to
 * 4.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Enums
{
    /// <summary>
    /// Fiscalization Solution Provider.
    /// </summary>
    public enum FiscalizationProviderType
    {
        MojERacun = 1,

        Fina = 2,

        LorvodorERacun = 3,

        EPoslovanje = 4,

        Test = 999,
    }
}
