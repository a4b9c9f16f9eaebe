using System.Windows;

namespace SMI2
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App
    {
        #region Methods

        /// <summary>
        /// Only calls the base; the main window comes from StartupUri in App.xaml.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        #endregion


    }
}
