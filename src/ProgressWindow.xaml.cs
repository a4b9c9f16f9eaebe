using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SMI2
{
    /// <summary>
    /// Представляет окно отображения сообщений процесса
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private ProgressWindowViewModel viewModel;

		public ProgressWindowViewModel ViewModel { get { return viewModel; } }
		
        /// <summary>
        /// Конструктор создает экземпляр ProgressWindow
        /// </summary>
        public ProgressWindow()
        {
			// The view model is set as DataContext before InitializeComponent, so XAML bindings
			// resolve against it from the start.
			viewModel = new ProgressWindowViewModel();
			DataContext = viewModel;
            InitializeComponent();
        }
        
        /// <summary>
        /// Конструктор создает экземпляр ProgressWindow.
        /// Устанавливает владельца окна в параметре owner.
        /// </summary>
        public ProgressWindow(Window owner) : this()
        {
            Owner = owner;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			var selector = sender as Selector;
			// Keeps the newly selected message visible; a sender that is not a ListBox is ignored.
			if(selector is ListBox) ((ListBox)selector).ScrollIntoView(selector.SelectedItem);
        }
    }
}
