/*
 * Declares how callers build a fiscalization provider from a provider type and settings, and list
 * which providers can be created.
 */
using System.Collections.Generic;
using Lorvodor.Ecr.FiscalizationHR20.Models;
using Lorvodor.Ecr.FiscalizationHR20.Enums;


namespace Lorvodor.Ecr.FiscalizationHR20
{
	public interface IFiscalizationProviderFactory
	{
		FiscalizationProviderBase Create(FiscalizationProviderType providerType, FiscalizationProviderSettings settings);

		List<FiscalizationProviderInfo> GetSupportedProviders();
	}
}
