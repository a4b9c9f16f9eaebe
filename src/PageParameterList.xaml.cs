/*
 * Code-behind for the parameter list page. The constructor builds a closed popup holding an
 * Indicator4 and gives it to a new PageListParameterViewModel, which becomes the DataContext.
 * Binding validation errors refresh the selected parameter's value and show a message box. A
 * mouse-up on the value label lets the popup close when focus moves elsewhere.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace SMI2
{
    /// <summary>
    /// Логика взаимодействия для PageListParameter.xaml
    /// </summary>
    public partial class PageParameterList : UserControl
    {
        private PageListParameterViewModel viewModel;
        private Popup popup;

        /// <summary>
        /// Defaults to Left, and AffectsArrange makes a change run a new arrange pass.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignProperty = DependencyProperty.Register("HorizontalAlign", typeof (HorizontalAlignment), typeof (PageParameterList), new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

        public HorizontalAlignment HorizontalAlign
        {
            get { return (HorizontalAlignment) GetValue(HorizontalAlignProperty); }
            set { SetValue(HorizontalAlignProperty, value); }
        }

        public PageListParameterViewModel ViewModel => viewModel;

        public PageParameterList()
        {
            InitializeComponent();
            popup = new Popup();
            popup.IsOpen = false;
            // WPF plays popup animations, here Slide, only while AllowsTransparency is true.
            popup.AllowsTransparency = true;
            popup.PopupAnimation = PopupAnimation.Slide;
            popup.VerticalOffset = 2.0;
            Indicator4 indicator4 = new Indicator4();
            // Lets the indicator inside the popup take keyboard focus.
            indicator4.Focusable = true;
            popup.Child = indicator4;

            // The view model owns the popup from here on.
            viewModel = new PageListParameterViewModel(popup); //новый view model
            this.DataContext = viewModel; 
        }

        private void validationError(object sender, ValidationErrorEventArgs e)
        {
            // Removed errors are ignored, so each new error shows the message only once.
            if (e.Action != ValidationErrorEventAction.Added)
                return;

            // Для обновления View в случае ошибки
            if (this.ViewModel.SelectedParameter != null)
                this.ViewModel.SelectedParameter.UpdateValue();

            // The caption is String15 followed by the selected parameter's name, which is empty
            // when nothing is selected.
            MessageBoxEx.Show(e.Error.ErrorContent.ToString(), Properties.Resources.String15 + " " + this.ViewModel.SelectedParameter?.Name, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void labelValue_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // With StaysOpen false, the popup closes when the user clicks outside it.
            if (popup.StaysOpen)
                popup.StaysOpen = false;
        }
    }
}
