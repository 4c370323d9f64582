// Stand-in for the reference data entities (Fenlalio.ReferenceData.Entities.Core), which cannot be
// had here: plain properties only.
using Fenlalio.CommonLibrary.Entities;

namespace Fenlalio.ReferenceData.Entities.Core
{
    public class CategoryRefData
    {
        public string Code { get; set; }
        public string Version { get; set; }
        public string Norm { get; set; }
        public string Description { get; set; }
        public string ParentCategoryCode { get; set; }
        public string ParentCategoryVersion { get; set; }
        public string ParentCategoryNorm { get; set; }
        public bool NotSelectableForInterests { get; set; }
        public bool NotSelectableForMainCategory { get; set; }
        public bool HasChilds { get; set; }
        public bool VisibleNode { get; set; }
        public CategoryRefData ParentCategory { get; set; }
    }

    public class CategoryTypeRefData
    {
        public string Code { get; set; }
    }

    public class CultureRefData
    {
        public string Code { get; set; }
    }

    public class CommercialTermRefData
    {
        public string Code { get; set; }
        public string Version { get; set; }
        public string Norm { get; set; }
    }

    public class LanguageRefData
    {
        public string Code { get; set; }
        public string Version { get; set; }
        public string Norm { get; set; }
    }

    public class CurrencyRefData
    {
        public string Code { get; set; }
        public MultiLanguageText HtmlCode { get; set; }
        public MultiLanguageText Description { get; set; }
    }

    public class TimeZoneRefData
    {
        public string Code { get; set; }
        public MultiLanguageText Description { get; set; }
    }

    public class IndustrialClassificationRefData
    {
        public string Code { get; set; }
        public string Version { get; set; }
        public string Norm { get; set; }
        public string Description { get; set; }
        public string DivisionCode { get; set; }
        public string GroupCode { get; set; }
        public string ClassCode { get; set; }
        public string ParentCode { get; set; }
        public string ParentVersion { get; set; }
        public string ParentNorm { get; set; }
    }

    public class LocationRefData
    {
        public string Code { get; set; }
        public string Version { get; set; }
        public string Norm { get; set; }
        public string Description { get; set; }
        public string CallingCode { get; set; }
        public string ParentLocationCode { get; set; }
        public string ParentLocationVersion { get; set; }
        public string ParentLocationNorm { get; set; }
        public int Level { get; set; }
        public LocationRefData ParentLocation { get; set; }
    }
}
