using System.ComponentModel;
using System.Resources;
using System.Windows;
using SMI2.Properties;

namespace SMI2
{
    /// <summary>
    /// Предоставляет реализацию атрибута для связывания категории свойства и  коллекции локализованных ресурсов.
    /// </summary>
    sealed class MyCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// The key is passed to the base class, which later asks GetLocalizedString for its text.
        /// </summary>
        public MyCategoryAttribute(string categoryKey) : base(categoryKey) { }

        /// <summary>
        /// A new ResourceManager is built on each lookup. If the key is missing, null is returned
        /// and the category keeps the raw key as its name.
        /// </summary>
        protected override string GetLocalizedString(string key)
        {
            var rm = new ResourceManager(typeof(Resources));
            return rm.GetString(key);
        }
    }

    /// <summary>
    /// Предоставляет реализацию атрибута для перевода отображаемого имени объекта в локализованных значениях, хранящихся в ресурсах.
    /// </summary>
    public sealed class MyDisplayNameAttribute : DisplayNameAttribute
    {
        static ResourceManager rm = new ResourceManager(typeof(Resources));
        
        /// <summary>
        /// The text is resolved once, when the attribute is constructed, under the UI culture
        /// current at that moment.
        /// </summary>
        public MyDisplayNameAttribute(string key) : base(rm.GetString(key)) { }
    }
    
    /// <summary>
    /// Предоставляет реализацию атрибута для перевода описания объекта в локализованных значениях, хранящихся в ресурсах.
    /// </summary>
    public sealed class MyDescriptionAttribute : DescriptionAttribute
    {
        static ResourceManager rm = new ResourceManager(typeof(Resources));
        
        public MyDescriptionAttribute(string key) : base(rm.GetString(key)) { }
    }
}
