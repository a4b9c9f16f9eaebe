/*
 * Wraps one Parameter for binding and exposes its value, range, list items, error text and
 * editability. The constructor subscribes to five parameter events, and Dispose removes the same
 * five. When the value changes, a private method named by MethodChangedValue is found by
 * reflection and run on the UI thread. These methods copy the value into the main window status or
 * adjust linked parameters in the main window's ParameterList. Bounds are kept as strings on the
 * parameter and converted to TypeParameter here. Setting IsRecalculateRange makes the next
 * MinValue read convert them again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SMI2.Properties;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace SMI2
{
    public class ParameterViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of every exposed value; the event subscriptions hang off it.
        /// </summary>
        private readonly Parameter parameter;
        /// <summary>
        /// Filled on first read of Items and kept afterwards.
        /// </summary>
        private ObservableCollection<object> items;
        /// <summary>
        /// Converted bounds; each keeps its previous value when its source string is empty or fails
        /// to convert.
        /// </summary>
        private Object minValue;
        private Object maxValue;

        /// <summary>
        /// Copied once in the constructor; later changes to the parameter's default are not seen.
        /// </summary>
        private readonly string defaultValue;

        private ICommand commandResetParameter;

        public Visibility Visible
        {
            get
            {
                // Only an exact Other destination is hidden; other flag combinations stay visible.
                if (this.parameter.DestinationType == TypeToDestination.Other)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string GroupName
        {
            // The Extended bit alone picks the group: String38 when it is set, String39 otherwise.
            get { return (this.parameter.DestinationType & TypeToDestination.Extended) == TypeToDestination.Extended ? Resources.String38 : Resources.String39; }
        }

        /// <summary>
        /// Reset writes DefaultValue through the Value setter, so the float separator rule and the
        /// clearing of ErrorUser still apply. It is enabled whenever a default exists, even an
        /// empty one.
        /// </summary>
        public ICommand CommandResetParameter => this.commandResetParameter ??
                                                 (this.commandResetParameter =
                                                     new BaseCommand(param => this.Value = this.DefaultValue,
                                                         param => this.DefaultValue != null));

        public string DefaultValue
        {
            get { return this.defaultValue; }
        }

        public Object MaxValue
        {
            get { return this.maxValue; }
        }

        public Object MinValue
        {
            get
            {
                // MaxValue has no such check, so bindings must read MinValue first to get fresh
                // bounds.
                if (this.parameter.IsRecalculateRange)
                    this.CalculateRange();
                return this.minValue;
            }
        }

        public string Remark
        {
            get { return this.IsReadOnly ? Resources.String40 : null; }
        }

        public Cursor CursorValue
        {
            get { return this.IsNotEditable ? Cursors.Arrow : Cursors.Pen; }
        }

        public ObservableCollection<Object> Items
        {
            get
            {
                // For non-enum parameters null is returned and nothing is cached, so the check
                // runs again on every read.
                if (this.items == null)
                {
                    // Special case for _Port
                    if (String.Equals(this.parameter.Name, "_Port", StringComparison.OrdinalIgnoreCase))
                    {
                        // The port list is scanned once; ports that appear later stay unlisted
                        // because the collection is cached.
                        this.items = new ObservableCollection<object>(Device.ScanPort());
                    }
                    else
                    {
                        if (!this.parameter.IsEnums)
                            return null;
                        this.items = new ObservableCollection<object>(Parameter.GetListValues(this.parameter).ToList());
                    }
                }
                return this.items;
            }
        }

        public Type TypeParameter
        {
            get { return this.parameter.TypeParameter; }
        }

        public string ErrorValue
        {
            get
            {
                // A user-side error, such as the address range message, takes precedence over the
                // parameter's own Error.
                if (!String.IsNullOrEmpty(this.parameter.ErrorUser))
                    return this.parameter.ErrorUser;
                return this.parameter.Error;
            }
        }

        public string Value
        {
            get { return this.parameter.Value; }
            set
            {
                // An identical string returns here, so ErrorUser is not cleared and the parameter
                // is not written.
                if (String.Equals(this.parameter.Value, value, StringComparison.Ordinal))
                    return;

                // For float and double, the dot in "12.5" becomes the current culture's decimal
                // separator, as ConvertToSingle parses it. Other types are stored unchanged.
                this.parameter.Value = (this.TypeParameter == typeof (float) || this.TypeParameter == typeof (double)) ? value.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) : value;
                // Any accepted new value clears the user-side error message.
                this.parameter.ErrorUser = null;
            }
        }

        public string Name { get { return this.parameter.Name; } }
        public string Description { get { return this.parameter.Description; } }
        public string FullName { get { return this.parameter.FullName; } }
        public Boolean IsReadOnly { get { return this.parameter.IsReadOnly; } }
        public Boolean IsNotEditable { get { return this.parameter.IsNotEditable; } }

        /// <summary>
        /// The parameter's events hold a reference to this object until Dispose unsubscribes.
        /// </summary>
        public ParameterViewModel(Parameter parameter)
        {
            this.parameter = parameter;
            
            this.parameter.ValueChanged += this.parameter_ValueChanged;
            this.parameter.ErrorChanged += this.parameter_ErrorChanged;
            this.parameter.IsReadOnlyChanged += this.parameter_IsReadOnlyChanged;
            this.parameter.IsNotEditableChanged += ParameterOnIsNotEditableChanged;
            this.parameter.RecalculateRangeRequested += this.parameter_RecalculateRangeRequested;

            this.defaultValue = parameter.DefaultValue;

            // The constructor converts the bounds, so MaxValue is filled even before MinValue is
            // first read.
            this.CalculateRange();
        }

        private void ParameterOnIsNotEditableChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(() => this.IsNotEditable);
            // The cursor follows editability, so it is announced together with it.
            OnPropertyChanged(() => this.CursorValue);
        }

        #region OnValueChange methods

        /// <summary>
        /// Runs through reflection when MethodChangedValue names it; an empty value shows NotDefine
        /// in the status bar.
        /// </summary>
        private void OnDevChanged()
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.ViewModel.StatusDev = String.IsNullOrEmpty(this.parameter.Value) ? Resources.NotDefine : this.parameter.Value;
        }

        private void OnVerChanged()
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.ViewModel.StatusVer = String.IsNullOrEmpty(this.parameter.Value) ? Resources.NotDefine : this.parameter.Value;
        }

        private void OnProtocolChanged()
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            var uAddress = mainWindow.ViewModel.ParameterList["addr"];

            Enums.Protocol protocol;
            // Text that is not a protocol name leaves the address range and work mode unchanged.
            if (!Enum.TryParse(this.parameter.Value, out protocol))
                return;
            var workMode = mainWindow.ViewModel.ParameterList["dev.R"];
            switch (protocol)
            {
                case Enums.Protocol.Jalmenex:
                    uAddress.MinValue = "0";
                    uAddress.MaxValue = "2047";
                    // Under Jalmenex the work mode is forced to Slave and locked against editing.
                    // Other protocols unlock it but keep its current value.
                    workMode.Value = Parameter.ValueFromEnum(Enums.WorkMode.Slave, typeof(Enums.WorkMode));
                    workMode.IsNotEditable = true;
                    break;
                default:
                    uAddress.MinValue = "1";
                    uAddress.MaxValue = "255";
                    workMode.IsNotEditable = false;
                    break;
            }
            
            // The current address is checked against the new range. For example, address 2000
            // passes under Jalmenex (0–2047), but fails after a switch to another protocol
            // (1–255), and so does 0.
            var parameterFrameworkElement = new ParameterFrameworkElement(uAddress.TypeParameter, uAddress.MinValue, uAddress.MaxValue);
            var rule = new ParameterRule { ParameterArguments = parameterFrameworkElement };
            var result = rule.Validate(uAddress.Value, System.Globalization.CultureInfo.CurrentCulture);
            if (!result.IsValid)
            {
                // Only sets the error; the address value itself is not changed.
                uAddress.ErrorUser = Resources.String8;
            }
            // The address row's view model announces MinValue and MaxValue and reconverts its bounds.
            uAddress.IsRecalculateRange = true;
        }

        /// <summary>
        /// Slave mode makes the four sla parameters read-only, and any other mode makes them
        /// editable again. An unparsable mode changes nothing.
        /// </summary>
        private void OnWorkModeChanged()
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            var parameters = mainWindow.ViewModel.ParameterList;
            Enums.WorkMode mode;
            if (!Enum.TryParse(parameters["dev.R"].Value, out mode))
                return;
            var isReadOnly = mode == Enums.WorkMode.Slave;
            parameters["sla.A"].IsReadOnly = isReadOnly;
            parameters["sla.R"].IsReadOnly = isReadOnly;
            parameters["sla.P"].IsReadOnly = isReadOnly;
            parameters["sla.F"].IsReadOnly = isReadOnly;
        }
        #endregion

        private void parameter_ErrorChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(() => this.ErrorValue);
        }

        


        /// <summary>
        /// Raised when a parameter's IsRecalculateRange is set, as OnProtocolChanged does for the
        /// address.
        /// </summary>
        private void parameter_RecalculateRangeRequested(object sender, EventArgs e)
        {
            // MinValue первым: его чтение пересчитывает обе границы.
            OnPropertyChanged(() => this.MinValue);
            OnPropertyChanged(() => this.MaxValue);
        }

        private void parameter_IsReadOnlyChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(() => this.IsReadOnly);
        }

        /// <summary>
        /// Steps run in order: the named handler, then the Value notification, then the main
        /// window's modified flag.
        /// </summary>
        private void parameter_ValueChanged(object sender, EventArgs e)
        {
            MethodInvoker methodInvoker = () =>
            {
                // Only non-public instance methods declared in this class are found, such as
                // OnDevChanged; an unknown name is skipped silently.
                var method = GetType().GetMethod(this.parameter.MethodChangedValue, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (method != null)
                    method.Invoke(this, null);
            };
            if (!String.IsNullOrEmpty(this.parameter.MethodChangedValue))
                Application.Current.Dispatcher.Invoke(methodInvoker);

            this.OnPropertyChanged(() => this.Value);

            MethodInvoker setModified = () =>
            {
                var mainWindow = (MainWindow)Application.Current.MainWindow;
                mainWindow.ViewModel.IsModified = true;
            };
            // IsModified is always set on the UI thread: queued from other threads and set
            // directly on it.
            if (!Application.Current.Dispatcher.CheckAccess())
                Application.Current.Dispatcher.BeginInvoke(setModified);
            else
            {
                var mainWindow = (MainWindow)Application.Current.MainWindow;
                mainWindow.ViewModel.IsModified = true;
            }
        }

        /// <summary>
        /// Re-announces Value so bound controls drop rejected input and show the stored value
        /// again, as the page's validation handler needs.
        /// </summary>
        internal void UpdateValue()
        {
            this.OnPropertyChanged(() => this.Value);
        }

        /// <summary>
        /// For example, MinValue "1" with TypeParameter Byte becomes (byte)1. Parsing uses the
        /// current culture, so the decimal separator must match it.
        /// </summary>
        private void CalculateRange()
        {
            try
            {
                // The flag is cleared before converting, so a failed conversion does not repeat on
                // every MinValue read.
                this.parameter.IsRecalculateRange = false;
                if (!String.IsNullOrEmpty(this.parameter.MinValue))
                    this.minValue = Convert.ChangeType(
                        this.parameter.MinValue, this.parameter.TypeParameter, System.Globalization.CultureInfo.CurrentCulture);

                if (!String.IsNullOrEmpty(this.parameter.MaxValue))
                    this.maxValue = Convert.ChangeType(
                        this.parameter.MaxValue, this.parameter.TypeParameter, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (InvalidCastException) { }
            catch (FormatException) { }
            catch (ArgumentNullException) { }
        }

        /// <summary>
        /// Unsubscribes exactly the handlers hooked in the constructor and empties the cached
        /// items.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.parameter.ValueChanged -= this.parameter_ValueChanged;
                this.parameter.ErrorChanged -= this.parameter_ErrorChanged;
                this.parameter.IsReadOnlyChanged -= this.parameter_IsReadOnlyChanged;
                this.parameter.IsNotEditableChanged -= ParameterOnIsNotEditableChanged;
                this.parameter.RecalculateRangeRequested -= this.parameter_RecalculateRangeRequested;
                if (this.items != null)
                    this.items.Clear();
            }

            base.Dispose(disposing);
        }

    }
}
