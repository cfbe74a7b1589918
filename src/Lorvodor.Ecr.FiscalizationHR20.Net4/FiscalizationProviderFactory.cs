/*
 * Maps the ProviderType in a settings object to a concrete provider class, passing the whole
 * settings object to its constructor so the provider reads its own credentials and options. Each
 * call returns a new instance, and nothing is cached.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4
{
    using System;
    using System.Collections.Generic;
    using Lorvodor.Ecr.FiscalizationHR20.Enums;
    using Lorvodor.Ecr.FiscalizationHR20.Models;
    using Lorvodor.Ecr.FiscalizationHR20.Net4.Providers.Test;

    internal class FiscalizationProviderFactory
    {
        /// <summary>
        /// Null settings throw NullReferenceException at the switch. A ProviderType without a case
        /// here throws NotSupportedException naming the value, even if the catalogue lists that
        /// provider.
        /// </summary>
        public static FiscalizationProviderBase Create(FiscalizationProviderSettings settings)
        {
            switch (settings.ProviderType)
            {
                case FiscalizationProviderType.MojERacun:
                    return new MerEInvoiceProvider(settings);
                case FiscalizationProviderType.Fina:
                    return new FinaEInvoiceProvider(settings);
                case FiscalizationProviderType.LorvodorERacun:
                    return new LorvodorEInvoiceProvider(settings);
                case FiscalizationProviderType.EPoslovanje:
                    return new Providers.EPoslovanje.EPoslovanjeEInvoiceProvider(settings);
                case FiscalizationProviderType.Test:
                    return new TestEInvoiceProvider(settings);
                default:
                    throw new NotSupportedException($"The provider type '{settings.ProviderType}' is not supported.");
            }
        }

        /// <summary>
        /// Returns the same catalogue that the service's GetSupportedProviders exposes.
        /// </summary>
        public static List<FiscalizationProviderInfo> GetSupportedProviders()
        {
            return SupportedFiscalizationProviders.Providers;
        }

    }
}
