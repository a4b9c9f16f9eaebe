using System;
using System.Windows;
using SMI2.Properties;

namespace SMI2
{
    /// <summary>
    /// Окно <see cref="PortSettingWindow"/> для установки связи с <see cref="SerialPort"/>.
    /// </summary>
    public partial class PortSettingWindow : System.Windows.Window
    {
        /// <summary>
        /// ViewModel окна <see cref="PortSettingWindow"/>.
        /// </summary>
        internal PortSettingViewModel ViewModel { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PortSettingWindow"/>.
        /// </summary>  
        public PortSettingWindow()
        {
            this.InitializeComponent();

            this.ViewModel = new PortSettingViewModel();
            this.DataContext = this.ViewModel;

            // Регистрация на закрытие окна.
            EventHandler handler = null;
            // The handler removes itself before closing so it runs at most once and the view model
            // keeps no reference to a closed window.
            handler = (b, e) =>
            {
                this.ViewModel.RequestClose -= handler;
                this.Close();
            };

            this.ViewModel.RequestClose += handler;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Done on Loaded rather than in the constructor so the named child page is fully
            // constructed.
            this.pageParameterList.ViewModel.ShowParameterList(ViewModel.Parameters);
        }

        /// <summary>
        /// Raises the System.Windows.Window.SourceInitialized event.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Called after the base so the native window handle already exists.
            NativeMethods.HiddenIconFromTitle(this);
        }
    }
}
