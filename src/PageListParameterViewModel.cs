/*
 * Drives a page that lists parameters. ShowParameterList wraps each Parameter in a
 * ParameterViewModel and splits them by the Extended destination flag into the bound Parameters
 * collection and the ExtendedParameters list. The show/hide command moves the extended ones into
 * or out of Parameters and flips IsShowExtended, which the arrow image and tooltip follow.
 * Clicking a label selects that parameter and opens an editor found through the clicked element:
 * the shared popup for TypeChar4 values, a text box, or a combo box when the parameter has Items.
 * Reset commands copy DefaultValue into Value, and disposal disposes every wrapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace SMI2
{
    /// <summary>
    /// Модель представления страницы со списком параметров
    /// </summary>
    public class PageListParameterViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// While IsShowExtended is true this collection also holds the extended parameters,
        /// appended after the regular ones.
        /// </summary>
        private ObservableCollection<ParameterViewModel> parameters;
        private ParameterViewModel selectedParameter;
        private ICommand commandShowExParameters;
        private bool isShowExtended;
        private ICommand commandResetParameters;
        private ICommand commandClickLabel;
        private ICommand commandResetOnlyParameter;

        /// <summary>
        /// Комманда для сброса одиного параметра, для текущего выбраного
        /// </summary>
        public ICommand CommandResetOnlyParameter
        {
            // Execute copies DefaultValue into Value of the ParameterViewModel passed as the
            // command parameter, casting it directly. CanExecute is false for any other object,
            // for a null DefaultValue, or for a non-editable parameter.
            get { return commandResetOnlyParameter ?? (commandResetOnlyParameter = new BaseCommand(param => { ParameterViewModel paramVM = (ParameterViewModel) param; paramVM.Value = paramVM.DefaultValue; }, delegate(object param) { ParameterViewModel paramVM = param as ParameterViewModel; return paramVM != null && paramVM.DefaultValue != null && !paramVM.IsNotEditable; })); }
        }

        /// <summary>
        /// Комманда вызываемая по клику на лейбл, для редактирования значения
        /// </summary>
        public ICommand CommandClickLabel
        {
            get
            {
                if(commandClickLabel == null)
                {
                    // Built on first access. The command parameter must be the clicked
                    // FrameworkElement, because ClickToEditValue casts it.
                    commandClickLabel = new BaseCommand(sender => ClickToEditValue(sender));
                }
                return commandClickLabel;
            }
        }

        /// <summary>
        /// Комманда для сброса значений всех параметров
        /// </summary>
        public ICommand CommandResetParameters
        {
            get
            {
                return commandResetParameters
                       ?? (commandResetParameters = new BaseCommand(param =>
                                                                        {
                                                                            // Only items currently in Parameters are reset, so
                                                                            // extended parameters are included only while shown.
                                                                            // A null DefaultValue leaves that value untouched,
                                                                            // and IsNotEditable is not checked here.
                                                                            foreach (ParameterViewModel par in Parameters)
                                                                            {
                                                                                if (par.DefaultValue != null)
                                                                                {
                                                                                    par.Value = par.DefaultValue;
                                                                                }
                                                                            }
                                                                        }));
            }
        }

        /// <summary>
        /// Stays Collapsed until ShowParameterList finds at least one extended parameter.
        /// </summary>
        private Visibility visibleExtended = Visibility.Collapsed;

        public bool IsShowExtended
        {
            get { return isShowExtended; }
            // The setter has no equality check and notifies only the two values derived from it,
            // so every assignment refreshes the arrow and tooltip.
            set { isShowExtended = value; OnPropertyChanged(() => ImageArrow); OnPropertyChanged(() => TooltipExtended); }
        }

        public string ImageArrow 
        {
            // Relative image paths: the up arrow while extended parameters are shown, the down
            // arrow otherwise.
            get { return IsShowExtended ? "../Resources/up.png" : "../Resources/down.png"; }
        }

        public string TooltipExtended
        {
            get { return IsShowExtended ? Properties.Resources.String13 : Properties.Resources.String14; }
        }

        public Visibility VisibleExtended
        {
            get { return visibleExtended; }
            set { visibleExtended = value; OnPropertyChanged(()=>VisibleExtended); }
        }

        /// <summary>
        /// Комманда для свертывания\развертывания разширенных параметров
        /// </summary>
        public ICommand CommandShowExParameters
        {
            get
            {
                return commandShowExParameters ??
                       (commandShowExParameters = new BaseCommand(param =>
                                                                      {
                                                                          // Adding while hidden and removing while shown keeps
                                                                          // Parameters in step with the flag. Removal works by
                                                                          // reference, and the items are the same wrappers
                                                                          // that were added.
                                                                          if(!IsShowExtended)
                                                                          {
                                                                              foreach (ParameterViewModel par in ExtendedParameters)
                                                                              {
                                                                                  Parameters.Add(par);
                                                                              }
                                                                          }
                                                                          else
                                                                          {
                                                                              foreach (ParameterViewModel par in ExtendedParameters)
                                                                              {
                                                                                  Parameters.Remove(par);
                                                                              }
                                                                          }
                                                                          // The flag flips after the collection has changed,
                                                                          // which also updates the arrow and tooltip.
                                                                          IsShowExtended = !IsShowExtended;
                                                                      }));
            }
        }

        public ParameterViewModel SelectedParameter
        {
            get { return selectedParameter; }
            set { selectedParameter = value; OnPropertyChanged(()=>SelectedParameter); }
        }
        /// <summary>
        /// Port popup.
        /// </summary>
        private readonly Popup popup;

        /// <summary>
        /// Список разширенных параметров
        /// </summary>
        public List<ParameterViewModel> ExtendedParameters { get; private set; }

        /// <summary>
        /// The setter replaces the whole collection and notifies, so bound lists switch to the new
        /// instance.
        /// </summary>
        public ObservableCollection<ParameterViewModel> Parameters { get { return parameters; } set { parameters = value; OnPropertyChanged(() => Parameters); } }


        #endregion

        #region Ctor

        /// <summary>
        /// Конструктор PageParameterViewModel
        /// </summary>
        /// <param name="popup">Port popup.</param>
        public PageListParameterViewModel(Popup popup)
        {
            // The popup edits TypeChar4 values; ClickToEditValue expects its Child to implement
            // IView<IndicatorViewModel>.
            this.popup = popup;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Показать список параметров
        /// </summary>
        /// <param name="parameters">IEnumerable</param>
        /// <param name="isGroup">Группировать ли параметры по типу Group</param>
        internal void ShowParameterList(IEnumerable<Parameter> parameters, bool isGroup)
        {
            // The previous wrappers are disposed and both lists emptied before the new ones are
            // built.
            ClearListParameter();
            // Only the Extended bit of DestinationType is tested, so a value combining Extended
            // with other flags still goes to ExtendedParameters. The input sequence is enumerated
            // twice, once for each list.
            this.Parameters = new ObservableCollection<ParameterViewModel>(
                parameters.Where(par => (par.DestinationType & TypeToDestination.Extended) != TypeToDestination.Extended).
                    Select(par => new ParameterViewModel(par)));
            ExtendedParameters = new List<ParameterViewModel>(parameters.Where(par => (par.DestinationType & TypeToDestination.Extended) == TypeToDestination.Extended).
                    Select(par => new ParameterViewModel(par)));
            VisibleExtended = ExtendedParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            if(isGroup)
            {
                // Grouping by each item's GroupName is added to the default view of the new
                // collection. Each call builds a fresh collection, so groupings from earlier calls
                // do not carry over.
                var viewSource = CollectionViewSource.GetDefaultView(Parameters);
                viewSource.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            }
            // Matches the new state, where Parameters holds no extended items, and resets the
            // arrow and tooltip to collapsed.
            IsShowExtended = false;
        }
        internal void ShowParameterList(IEnumerable<Parameter> parameters)
        {
            ShowParameterList(parameters, false);
        }

        /// <summary>
        /// Очистить список параметров
        /// </summary>
        private void ClearListParameter()
        {
            // The null checks cover the first call, when neither list exists yet.
            if (parameters != null)
            {
                foreach (ParameterViewModel par in parameters)
                {
                    par.Dispose();
                }
                // Clearing the old collection also empties any view still bound to it before
                // Parameters is replaced.
                parameters.Clear();
            }
            if (ExtendedParameters != null)
            {
                foreach (ParameterViewModel par in ExtendedParameters)
                {
                    par.Dispose();
                }
                ExtendedParameters.Clear();
            }
        }

        private void ClickToEditValue(object sender)
        {
            // The sender must be a FrameworkElement whose DataContext is the parameter; anything
            // else makes this cast throw.
            FrameworkElement clickedElement = (FrameworkElement)sender;
            UIElement elementEdit = null;
           
            ParameterViewModel paramVM = clickedElement.DataContext as ParameterViewModel;
            if (paramVM != null)
            {
                // Selection happens even for non-editable parameters, which then get no editor.
                SelectedParameter = paramVM;
                if (paramVM.IsNotEditable) return;
                // Editor choice: with no Items, TypeChar4 uses the popup and other types use a
                // text box. With Items, a combo box is used.
                if (paramVM.Items == null)
                {
                    if (paramVM.TypeParameter == typeof(TypeChar4))
                    {
                        // The popup anchors at the clicked label and stays open on outside clicks.
                        // Its child is the element that gets focus at the end.
                        popup.PlacementTarget = clickedElement;
                        popup.StaysOpen = true;
                        popup.IsOpen = true;
                        elementEdit = popup.Child;
                        var view = popup.Child as IView<IndicatorViewModel>;
                        if (view != null)
                        {
                            // The indicator starts from the current value, and each ValueChanged
                            // copies ValueString straight back into the parameter, so edits apply
                            // while typing, not on close.
                            view.ViewModel.ValueString = paramVM.Value;
                            EventHandler handlerChanged = (b, e) => paramVM.Value = view.ViewModel.ValueString;
                            view.ViewModel.ValueChanged += handlerChanged;
                            EventHandler handler = null;
                            // On close this handler removes itself and the ValueChanged link.
                            // Otherwise a later popup session for another parameter would also
                            // write into this one.
                            handler = (b, e) =>
                                          {
                                              popup.Closed -= handler;
                                              view.ViewModel.ValueChanged -= handlerChanged;
                                          };
                            popup.Closed += handler;
                        }
                    }
                    else
                    {
                        // The text box comes from the clicked element's Tag.
                        elementEdit = GetTextEditor(clickedElement);
                    }
                }
                else
                {
                    elementEdit = GetListEditor(clickedElement);
                }
                if (elementEdit!=null)
                {
                    if (elementEdit.Visibility != Visibility.Visible) elementEdit.Visibility = Visibility.Visible;
                    // Focus is queued on the dispatcher rather than set now, so it runs after the
                    // current click handling and after the editor has just been made visible.
                    System.Windows.Forms.MethodInvoker action = () => elementEdit.Focus();
                    //Присескорбию Form.Invoke не работает, нужно было совершить какие-то махинации с потоками....
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
                }
            }

        }

        internal IEnumerable<ParameterViewModel> GetParameters()
        {
            // While extended parameters are shown they sit in both lists. Union returns each item
            // once, regular ones first.
            return Parameters.Union(ExtendedParameters);
        }

        private FrameworkElement GetTextEditor(FrameworkElement clickedElement)
        {
            // The clicked element's Tag must hold the TextBox. Return collapses it, but only the
            // lost-focus handler detaches both handlers.
            TextBox textBox = clickedElement.Tag as TextBox;
            KeyEventHandler keyHandler = null;
            keyHandler = (obj, args) =>
                             {
                                 if (args.Key == Key.Return)
                                 {
                                     textBox.Visibility = Visibility.Collapsed;
                                     args.Handled = true;
                                 }
                             };
             textBox.KeyDown += keyHandler;
             RoutedEventHandler focusHandler = null;
             focusHandler = (b, e) =>
                                {
                                    textBox.KeyDown -= keyHandler;
                                    textBox.LostFocus -= focusHandler;
                                    textBox.Visibility = Visibility.Collapsed;
                                };
             textBox.LostFocus += focusHandler;
            // Selecting all text means typing replaces the whole value.
            textBox.SelectAll();
            return textBox;
        }

        private FrameworkElement GetListEditor(FrameworkElement clickedElement)
        {
            FrameworkElement panel = clickedElement.Tag as FrameworkElement;
            // The combo is two Tags deep: the clicked element's Tag holds a panel whose Tag holds
            // the ComboBox. If no combo is found, null is returned and no editor opens.
            ComboBox combo = panel.Tag as ComboBox;
            if (combo != null)
            {
                SelectionChangedEventHandler selHandler = null;
                        RoutedEventHandler focusHandler = null;
                        // Picking an item hides the combo and removes both handlers. Each click
                        // attaches a fresh pair, so they do not pile up.
                        selHandler = (b, e) =>
                                          {
                                              combo.SelectionChanged -= selHandler;
                                              combo.LostFocus -= focusHandler;
                                              combo.Visibility = Visibility.Collapsed;
                                          };
                        combo.SelectionChanged += selHandler;
                        // Lost focus is ignored while the drop-down is open so that the list stays
                        // usable; picking an item hides the combo and detaches both handlers in any case.
                        focusHandler = (b, e) =>
                                           {
                                               if (!combo.IsDropDownOpen)
                                               {
                                                   combo.SelectionChanged -= selHandler;
                                                   combo.LostFocus -= focusHandler;
                                                   combo.Visibility = Visibility.Collapsed;
                                               }
                                           };
                        combo.LostFocus+=focusHandler;
            }

            return combo;
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the managed path clears the lists, disposing each wrapped parameter.
            if (disposing)
            {
                ClearListParameter();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
