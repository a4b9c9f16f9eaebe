/*
 * A user control that creates its own IndicatorViewModel and uses it as its data context. Clicking
 * a segment rectangle passes that rectangle's Tag unchanged to the view model's segment command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SMI2
{
	/// <summary>
	/// Interaction logic for Indicator4.xaml
	/// </summary>
	public partial class Indicator4 : UserControl, IView<IndicatorViewModel>
	{
        private IndicatorViewModel viewModel;

		public Indicator4()
		{
			this.InitializeComponent();

            this.viewModel = new IndicatorViewModel();
			this.DataContext = viewModel;
            
		}

		private void OnClickSegment(object sender, RoutedEventArgs e)
		{
			Rectangle r = (Rectangle)sender;
			viewModel.CommandClickSegment.Execute(r.Tag);
		}

        public IndicatorViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }
        }
    }
}
