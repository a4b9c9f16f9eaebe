/*
 * Checks a bound input against a type and its limits. ParameterFrameworkElement holds the type and
 * the limits as dependency properties. ParameterRule passes each value to a Validate extension on
 * that type and turns the exceptions it throws into error texts from the resources.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using SMI2.Properties;

namespace SMI2
{
    public class ParameterFrameworkElement : FrameworkElement
    {
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(Object), typeof(ParameterFrameworkElement), new UIPropertyMetadata(null));
         
        public static readonly DependencyProperty TypeParameterProperty = DependencyProperty.Register("TypeParameter", typeof(Type), typeof(ParameterFrameworkElement));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(Object), typeof(ParameterFrameworkElement), new UIPropertyMetadata(null)); 
        
        public Object MinValue
        {
            get { return GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public Type TypeParameter
        {
            get { return (Type)GetValue(TypeParameterProperty); }
            set { SetValue(TypeParameterProperty, value); }
        }

        public Object MaxValue
        {
            get { return GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public ParameterFrameworkElement() { }

        /// <summary>
        /// The limits are parsed with the invariant culture, so a double limit must be written like
        /// "1.5" whatever the user's locale. Text that does not convert makes Convert.ChangeType
        /// throw here.
        /// </summary>
        public ParameterFrameworkElement(Type type, string min, string max)
        {
            TypeParameter = type;
            MinValue = Convert.ChangeType(min, type, CultureInfo.InvariantCulture);
            MaxValue = Convert.ChangeType(max, type, CultureInfo.InvariantCulture);
        }        
    }
    public class ParameterRule : ValidationRule
    {
        public ParameterFrameworkElement ParameterArguments
        {
            get; set;
        }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string er = null;

            try
            {
                // A null value counts as valid without any check, and ParameterArguments must be
                // set before validation runs.
                if(value != null)
                    ParameterArguments.TypeParameter.Validate(value, ParameterArguments.MinValue, ParameterArguments.MaxValue);
                return ValidationResult.ValidResult;
            }
            catch (InvalidCastException) { er = Resources.String98; }
            catch (FormatException) { er = Resources.String98; }
            catch (OverflowException) { er = Resources.String8; }
            catch (ArgumentException e) { er = Resources.String98 + Environment.NewLine + Environment.NewLine + e.Message; }
            // Only exceptions caught by the handlers above become a failed result.
            // ArgumentOutOfRangeException derives from ArgumentException, so it reaches the last
            // handler, and its message is appended after a blank line.
            return new ValidationResult(false, er);
        }
    }
}
