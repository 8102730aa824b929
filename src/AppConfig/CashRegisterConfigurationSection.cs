/*
 * Reads a custom System.Configuration section that holds four keyed element collections: fiscal
 * register taxes, categories, driver parameters and errors. Each section property reads its
 * collection from the base indexer, using the element name held in a private constant. The
 * ConfigurationCollection attribute sets the child tag for each entry, such as "tax", "category",
 * "parameter" and "error". When the parser meets an entry, the collection class creates its
 * element type and files it under one attribute, which then identifies the entry within that
 * collection.
 */
using System;
using System.Configuration;

namespace Brarovo.Front.Api.PrinterCustom.AppConfig
{
    public class CashRegisterConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Public so other code can locate the section by this name; nothing in this file reads it.
        /// </summary>
        public const string SectionName = "CashRegisterConfigurationSection";

        /// <summary>
        /// Each constant is both the XML element name in the config file and the indexer key, so
        /// the attribute and getter of a property must use the same constant.
        /// </summary>
        private const string FiscalRegisterTaxElementCollectionName = "FiscalRegisterTaxes";
        private const string CategoryElementCollectionName = "Categories";
        private const string CustomDriverParameterElementCollectionName = "CustomDriverParameters";
        private const string CustomErrorElementCollectionName = "CustomErrors";

        [ConfigurationProperty(FiscalRegisterTaxElementCollectionName)]
        [ConfigurationCollection(typeof(FiscalRegisterTaxCollection), AddItemName = "tax")]
        public FiscalRegisterTaxCollection FiscalRegisterTaxes
        {
            // The cast matches the collection type named in the ConfigurationCollection attribute
            // above; changing one without the other breaks the cast.
            get { return (FiscalRegisterTaxCollection)this[FiscalRegisterTaxElementCollectionName]; }
        }

        [ConfigurationProperty(CategoryElementCollectionName)]
        [ConfigurationCollection(typeof(CategoryCollection), AddItemName = "category")]
        public CategoryCollection Categories
        {
            get { return (CategoryCollection)this[CategoryElementCollectionName]; }
        }

        [ConfigurationProperty(CustomDriverParameterElementCollectionName)]
        [ConfigurationCollection(typeof(CustomDriverParameterCollection), AddItemName = "parameter")]
        public CustomDriverParameterCollection CustomDriverParameters
        {
            get { return (CustomDriverParameterCollection)this[CustomDriverParameterElementCollectionName]; }
        }

        [ConfigurationProperty(CustomErrorElementCollectionName)]
        [ConfigurationCollection(typeof(CustomErrorCollection), AddItemName = "error")]
        public CustomErrorCollection CustomErrors
        {
            get { return (CustomErrorCollection)this[CustomErrorElementCollectionName]; }
        }
    }

    /// <summary>
    /// For each "category" entry the parser calls CreateNewElement to get an empty element, fills
    /// it, then calls GetElementKey to file it.
    /// </summary>
    public class CategoryCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new CategoryElement();
        }

        /// <summary>
        /// BraratroCode is the key that identifies a category entry within this collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            var category = (CategoryElement)element;
            return category.BraratroCode;
        }
    }

    /// <summary>
    /// Maps a category, identified by braratroCode, to a braratroItem and a customItem. All three
    /// attributes are IsRequired, so an entry missing any of them makes loading the section fail
    /// with a configuration error.
    /// </summary>
    public class CategoryElement : ConfigurationElement
    {
        [ConfigurationProperty("braratroCode", IsRequired = true)]
        public string BraratroCode
        {
            get { return (string)this["braratroCode"]; }
            set { this["braratroCode"] = value; }
        }

        [ConfigurationProperty("braratroItem", IsRequired = true)]
        public string BraratroItem
        {
            get { return (string)this["braratroItem"]; }
            set { this["braratroItem"] = value; }
        }

        [ConfigurationProperty("customItem", IsRequired = true)]
        public string CustomItem
        {
            get { return (string)this["customItem"]; }
            set { this["customItem"] = value; }
        }
    }

    /// <summary>
    /// Driver parameters are filed by Name, so each parameter is reached by its name.
    /// </summary>
    public class CustomDriverParameterCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new CustomDriverParameterElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            var param = (CustomDriverParameterElement)element;
            return param.Name;
        }
    }

    /// <summary>
    /// A name/value pair of strings; both attributes are required, and the value is kept as text
    /// with no conversion here.
    /// </summary>
    public class CustomDriverParameterElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }
    }

    /// <summary>
    /// Error entries are filed by the Code of each CustomErrorElement.
    /// </summary>
    public class CustomErrorCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new CustomErrorElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var error = (CustomErrorElement)element;
            return error.Code;
        }
    }
}
