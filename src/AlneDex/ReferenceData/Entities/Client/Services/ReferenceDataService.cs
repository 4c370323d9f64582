/*
 * Supplies a currency's HTML code for a culture by reading the currency from CurrencyRefDataCache
 * and taking its culture-specific HtmlCode value; a code the cache does not know yields an empty
 * string rather than null.
 */
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Services;
using Fenlalio.ReferenceData.Entities.Core;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Services.Implementation.Core;
using AlneDex.ReferenceData.Entities.Client.Helpers;

namespace AlneDex.ReferenceData.Entities.Client.Services
{
	public class ReferenceDataService : ReferenceDataValuesServiceBase
	{
		protected override string GetCurrencyHtmlCodeInternal(string currencyCode, string cultureCode)
		{
			var currency = CurrencyRefDataCache.Instance.Get(currencyCode);
			if (currency == null)
				return string.Empty;

			return currency.HtmlCode.GetValueFromCulture(cultureCode);
		}
	}
}
