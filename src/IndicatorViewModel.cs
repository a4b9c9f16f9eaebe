/*
 * Holds a 32-bit indicator value and lets it change in two ways: by setting ValueString, which
 * TypeChar4 turns into four bytes, or by CommandClickSegment, which flips the single bit named by
 * the command parameter. Both paths update the field first, then raise ValueChanged, then announce
 * Value and ValueString, so listeners and bindings read the new state. IsChecked is an independent
 * bound flag with its own notification.
 */
namespace SMI2
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Модель представления для работы с индикатором
    /// </summary>
    public class IndicatorViewModel:BaseViewModel
    {
        public event EventHandler ValueChanged;

        private ICommand commandClickSegment;
        private bool isChecked;
        private UInt32 value;

        /// <summary>
        /// Значение индикатора (4 байта)
        /// </summary>
        public UInt32 Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Строковое представления значения индикатора
        /// </summary>
        public string ValueString
        {
            get
            {
                // GetBytes and ToUInt32 on the setter side use the same platform byte order, so
                // text written through ValueString reads back unchanged.
                var data = BitConverter.GetBytes(this.value);

                return TypeChar4.ConvertFromData(data);
            }
            set
            {
                byte[] dt;
                TypeChar4.ConvertToData(value, out dt);

                this.value = BitConverter.ToUInt32(dt, 0);

                this.FireValueChanged();
                // Value has no setter, so its notification is raised here by hand.
                this.OnPropertyChanged(() => this.Value);
                this.OnPropertyChanged(() => this.ValueString);
            }
        }

        /// <summary>
        /// Команда клика по биту индикатора
        /// </summary>
        public ICommand CommandClickSegment =>
            commandClickSegment ?? (commandClickSegment = new BaseCommand(this.ClickSegment, null));

        /// <summary>
        /// Плавающая панель
        /// </summary>
        public bool IsChecked
        {
            get { return this.isChecked; }
            set { this.isChecked = value; this.OnPropertyChanged(() => this.IsChecked); }
        }


        /// <summary>
        /// Генерирует событие что значение поменялось
        /// </summary>
        private void FireValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The command parameter is the bit number, often a segment Tag string.
        /// </summary>
        private void ClickSegment(object sender)
        {
            try
            {
                var segment = Convert.ToInt32(sender);
                // For example, parameter "3" gives 1 << 3 = 8, so bit 3 is inverted. A uint shift
                // uses only the low five bits of the count, so 32 acts as 0.
                this.value ^= ((UInt32)1 << segment);
                // A parameter that is not a number, or is out of Int32 range, ends in one of the
                // catches below and leaves the value and its events untouched.
                this.FireValueChanged();
                this.OnPropertyChanged(() => this.Value);
                this.OnPropertyChanged(() => this.ValueString);
            }
            catch (InvalidCastException){}
            catch (FormatException){}
            catch (OverflowException){}
            
           
        }
    }
}
