/*
 * Backs a progress window with a progress value and maximum, a state image and text, and a list of
 * status rows that a command expands or collapses. Setters raise property-change notifications for
 * data binding. IsAutoClose is kept in step with the main window's view model and is saved under a
 * per-user registry key whenever it changes.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using SMI2.Properties;
using System.Collections.ObjectModel;

namespace SMI2
{
    public class ProgressWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Height restored when the list is expanded. The field also starts at this value, matching
        /// the initial visible state.
        /// </summary>
        private const int MaxHeightListStatus = 200;

        private string textButton;
        private bool isAutoClose;
        private string text;
        private string imageState;
        private Visibility visibleListStatus;
        private ICommand commandExpanded;
        /// <summary>
        /// Created on the first read of StatusOperations.
        /// </summary>
        private ObservableCollection<StatusOperationItem> statusOperations;
        private double maximumProgress;
        private double valueProgress;

        private int heightListStatus = MaxHeightListStatus;

        public double ValueProgress
        {
            get { return valueProgress; }
            set { valueProgress = value;
            OnPropertyChanged(() => ValueProgress); }
        }

        public double MaximumProgress
        {
            get { return maximumProgress; }
            set
            {
                maximumProgress = value;
                OnPropertyChanged(() => MaximumProgress);
            }
        }

        public ObservableCollection<StatusOperationItem> StatusOperations
        {
            get
            {
                if (statusOperations == null)
                    statusOperations = new ObservableCollection<StatusOperationItem>();

                return statusOperations;
            }
        }

        public ICommand CommandExpanded
        {
            get
            {
                if (commandExpanded == null)
                    commandExpanded = new BaseCommand((param) => { this.OnExpanded(); }, null);

                return commandExpanded;
            }
        }

        public int HeightListStatus
        {
            get { return heightListStatus; }
            set { heightListStatus = value; OnPropertyChanged(() => HeightListStatus); }
        }

        public Visibility VisibleListStatus
        {
            get { return visibleListStatus; }
            set
            {
                visibleListStatus = value;
                OnPropertyChanged(() => VisibleListStatus);
            }
        }

        public String ImageState
        {
            get { return imageState; }
            set
            {
                if (String.Equals(imageState, value, StringComparison.Ordinal))
                    return;

                imageState = value; OnPropertyChanged(() => ImageState);
            }
        }

        public String TextState
        {
            get { return text; }
            set
            {
                if (String.Equals(text, value, StringComparison.Ordinal))
                    return;

                text = value; OnPropertyChanged(() => TextState);
            }
        }

        public bool IsAutoClose
        {
            get { return isAutoClose; }
            set
            {
                // Only a real change propagates. The new value is pushed to the main window's view
                // model, when the main window is a MainWindow, and written under a per-user
                // registry key before the notification is raised.
                if (isAutoClose == value)
                    return;

                isAutoClose = value;
                MainWindow mainWin = System.Windows.Application.Current.MainWindow as MainWindow;
                if (mainWin != null)
                    mainWin.ViewModel.IsAutoClose = value;
                Registry.SetValue(Path.Combine(Registry.CurrentUser.Name,
                    "Software\\Jalmenex\\Configurator SMI2"), "IsAutoClose", IsAutoClose);
                OnPropertyChanged(() => IsAutoClose);
            }
        }

        public String TextButton
        {
            get { return textButton; }
            set
            {
                if (this.textButton == value)
                    return;

                this.textButton = value;
                OnPropertyChanged(() => TextButton);
            }
        }

        public ProgressWindowViewModel()
        {
            MainWindow mainWin = System.Windows.Application.Current.MainWindow as MainWindow;
            // Copying the main window's setting goes through the setter, so a true value is also
            // written back to the registry here.
            if (mainWin != null)
                IsAutoClose = mainWin.ViewModel.IsAutoClose;
            // VisibleListStatus still holds default(Visibility), which is Visible. The button
            // therefore starts with String37, the text OnExpanded uses for the visible state.
            TextButton = VisibleListStatus == Visibility.Hidden ? Resources.String36 : Resources.String37;
        }

        private void OnExpanded()
        {
            // Only Hidden counts as collapsed. Visible and Collapsed both take the else branch,
            // which hides the list and sets its height to 0.
            if (VisibleListStatus == Visibility.Hidden)
            {
                HeightListStatus = MaxHeightListStatus;
                VisibleListStatus = Visibility.Visible;
                TextButton = Resources.String37;
            }
            else
            {
                HeightListStatus = 0;
                VisibleListStatus = Visibility.Hidden;
                TextButton = Resources.String36;
            }
        }

        internal void AddRow(string image, string title, string description)
        {
            StatusOperations.Add(new StatusOperationItem(image, title, description));
            // Makes the newly added row the default view's current item, so bound controls that
            // track the current item follow the newest entry.
            CollectionViewSource.GetDefaultView(StatusOperations).MoveCurrentToLast();
        }
    }
}
