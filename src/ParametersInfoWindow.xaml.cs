/*
 * Window whose data context comes from the view-model factory; once its native handle exists it
 * hides the title-bar icon.
 */
using System;
using System.Windows;

namespace SMI2
{
    public partial class ParametersInfoWindow : Window
    {
        /// <summary>
        /// Конструктор создает экземпляр окна ParametersInfoWindow
        /// </summary>
        public ParametersInfoWindow()
        {
            InitializeComponent();
            DataContext = ViewModelsFactory.GetParametersInfoViewModel();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            
            // Needs the window handle, which exists only from OnSourceInitialized onward.
            NativeMethods.HiddenIconFromTitle(this);
        }
    }
}
