// Stand-in for the common library's collections, multi-language texts, service messaging,
// business transaction and sign-in context, and the reference data values service base, which
// cannot be had here. Sign-in is not rebuilt: UserContext only holds what a caller sets.
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.CommonLibrary.Collections
{
    public class CustomList<T> : List<T>
    {
        public CustomList(IEnumerable<T> items) : base(items)
        {
        }
    }

    public class EntityList<T> : List<T>
    {
    }
}

namespace Fenlalio.CommonLibrary.Entities
{
    /// <summary>
    /// Texts by culture code.
    /// </summary>
    public class MultiLanguageText : Dictionary<string, string>
    {
        /// <summary>
        /// The text in the language of the running business transaction.
        /// </summary>
        public string CurrentValue
        {
            get { return GetValueFromCulture(BusinessTransaction.CurrentContext.GetLanguageCode()); }
        }

        /// <summary>
        /// The text of the culture code, else of its language part, else the first text held.
        /// </summary>
        public string GetValueFromCulture(string cultureCode)
        {
            string text;
            if (cultureCode != null && (TryGetValue(cultureCode, out text) || TryGetValue(cultureCode.Split('-')[0], out text)))
                return text;
            return Values.FirstOrDefault();
        }
    }
}

namespace Fenlalio.CommonLibrary.SOA
{
    public interface IRequestCaller
    {
        string GetLanguageCode();
    }

    public class CustomListDataContract<T>
    {
        public CustomList<T> Items { get; set; }

        public int Count
        {
            get { return Items == null ? 0 : Items.Count; }
        }
    }

    public abstract class RequestMessage
    {
        private readonly IRequestCaller caller;

        protected RequestMessage(IRequestCaller caller)
        {
            this.caller = caller;
        }
    }

    public abstract class ResponseMessage<T>
    {
        public T QueryResult { get; set; }
    }
}

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    /// <summary>
    /// The running business transaction, set by the calling program.
    /// </summary>
    public class BusinessTransaction : IRequestCaller
    {
        private readonly string languageCode;
        private readonly string mainCategorizationSystemCode;

        public BusinessTransaction(string languageCode, string mainCategorizationSystemCode)
        {
            this.languageCode = languageCode;
            this.mainCategorizationSystemCode = mainCategorizationSystemCode;
        }

        public static BusinessTransaction CurrentContext { get; set; }

        public string GetLanguageCode()
        {
            return languageCode;
        }

        public string GetMainCategorizationSystemCode()
        {
            return mainCategorizationSystemCode;
        }
    }
}

namespace Fenlalio.CommonLibrary.MvcLib.STS
{
    /// <summary>
    /// The signed-in user's context; null unless a caller sets it.
    /// </summary>
    public class UserContext : IRequestCaller
    {
        private readonly string languageCode;

        public UserContext(string languageCode)
        {
            this.languageCode = languageCode;
        }

        public static UserContext CurrentUserContext { get; set; }

        public string GetLanguageCode()
        {
            return languageCode;
        }
    }
}

namespace Fenlalio.CommonLibrary.Services
{
    public abstract class ReferenceDataValuesServiceBase
    {
        public string GetCurrencyHtmlCode(string currencyCode, string cultureCode)
        {
            return GetCurrencyHtmlCodeInternal(currencyCode, cultureCode);
        }

        protected abstract string GetCurrencyHtmlCodeInternal(string currencyCode, string cultureCode);
    }
}
