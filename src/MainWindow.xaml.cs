/*
 * Code-behind that creates a MainWindowViewModel as the data context. Hyperlink clicks go to its
 * read or write command, with the clicked element's Tag as the parameter. Closing is cancelled
 * unless the view model's save check succeeds, and the view model is disposed when the window
 * closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace SMI2
{
    public partial class MainWindow
    {
        public MainWindowViewModel ViewModel { get; private set; }

        public MainWindow()
        {
            InitializeComponent();

            ViewModel = new MainWindowViewModel();
            this.DataContext = ViewModel;

            // Declared before assignment so the lambda can unsubscribe itself, and disposal runs
            // only once.
            EventHandler closedHandler = null;
            closedHandler = (sender, e) => {
                this.Closed -= closedHandler;
                ViewModel.Dispose();
            };
            this.Closed += closedHandler;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItemEx item = e.NewValue as TreeViewItemEx;
            // When nothing is selected, or the item has no Tag, a border without a top edge is
            // drawn; tagged items get none.
            borderContent.BorderThickness = (item == null || item.Tag == null) ? new Thickness(1, 0, 1, 1) : new Thickness(0);
        }

        private void OnClickHyperlinkRead(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            this.ViewModel.CommandReading.Execute(element.Tag);
        }

        private void OnClickHyperlinkWrite(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            this.ViewModel.CommandWriting.Execute(element.Tag);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!this.ViewModel.CheckIsModifiedAndSave(true)) {
                e.Cancel = true;
            }
        }

    }
}
