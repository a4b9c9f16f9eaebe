using System;

namespace SMI2
{
    /// <summary>
    /// Представляет элемент выпадающего списка.
    /// </summary>
    public class ComboBoxItemEx
    {
        /// <summary>
        /// Отображаемое значение.
        /// </summary>
        public string DisplayValue { get; private set; }
        /// <summary>
        /// Значение.
        /// </summary>
        public object Value { get; private set; }
        /// <summary>
        /// Тип перечисления.
        /// </summary>
        public Type TypeEnum { get; private set; }

        /// <summary>
        /// Создает экземпляр класса ComboBoxItemEx.
        /// </summary>
        /// <param name="displayValue">Отображаемое значение.</param>
        /// <param name="value">Значение.</param>
        /// <param name="typeEnum">Тип перечисления.</param>
        public ComboBoxItemEx(string displayValue, object value, Type typeEnum)
        {
            // TypeEnum records which enumeration Value belongs to; the constructor does not check
            // this.
            DisplayValue = displayValue;
            Value = value;
            TypeEnum = typeEnum;
        }
        /// <summary>
        /// Возвращает отображаемое значение.
        /// </summary>
        public override string ToString()
        {
            // The display text is returned so that the list shows it when no template is set.
            return DisplayValue;
        }
    }
}
