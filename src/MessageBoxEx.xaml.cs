/*
 * Shows a modal WPF message dialog that stands in for MessageBox.Show. The static Show method
 * creates the window, fills Message and Image, reveals the buttons for the requested
 * MessageBoxButton set, plays a system sound and blocks in ShowDialog. Message and Image raise
 * PropertyChanged so the XAML can display them. A button click stores the result read from the
 * button's Tag and closes the window, and Show then returns that result.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SMI2
{
    /// <summary>
    /// Логика взаимодействия для MessageBoxEx.xaml
    /// </summary>
    public partial class MessageBoxEx: Window, System.ComponentModel.INotifyPropertyChanged
    {
        public MessageBoxEx()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs after base.OnSourceInitialized, when the window's native handle exists, so the
        /// native helper has a window to act on.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            NativeMethods.HiddenIconFromTitle(this);
        }
        private string message;
        public string Message 
        {
            get
            {
                return this.message;
            }
            set 
            {
                // Assigning the same text again, compared by the current culture, raises no
                // PropertyChanged; Image raises it on every assignment.
                if (String.Equals(this.message, value, StringComparison.CurrentCulture))
                    return;
                this.message = value;
                OnPropertyChanged("Message");
            }
        }
        private ImageSource image;
        public ImageSource Image 
        {
            get
            {
                return this.image;
            }
            set
            {
                this.image = value;
                OnPropertyChanged("Image");
            }
        }
        /// <summary>
        /// Stays None unless a button click sets it, so closing the dialog any other way makes Show
        /// return MessageBoxResult.None.
        /// </summary>
        private MessageBoxResult result = MessageBoxResult.None;
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None)
        {
            MessageBoxEx msgBox = new MessageBoxEx();
            
            msgBox.Title = caption;
            msgBox.Message = message;
            // Show only makes buttons visible and picks a default; it never hides any, so an
            // unmatched value leaves the buttons as the XAML declares them. With YesNoCancel,
            // Cancel rather than Yes is the default button.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    msgBox.butOk.IsDefault = true;
                    msgBox.butOk.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.OKCancel:
                    msgBox.butOk.IsDefault = true;
                    msgBox.butOk.Visibility = Visibility.Visible;
                    msgBox.butCancel.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    msgBox.butYes.IsDefault = true;
                    msgBox.butYes.Visibility = Visibility.Visible;
                    msgBox.butNo.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    msgBox.butCancel.IsDefault = true;
                    msgBox.butYes.Visibility = Visibility.Visible;
                    msgBox.butNo.Visibility = Visibility.Visible;
                    msgBox.butCancel.Visibility = Visibility.Visible;
                    break;
            };
            // MessageBoxImage aliases share values, so Information, Error or Stop, and Warning
            // fall into the Asterisk, Hand and Exclamation cases. None gets no image and a plain
            // beep. The sound plays before the window appears.
            switch (image)
            {
                case MessageBoxImage.Asterisk:
                    msgBox.Image = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Information);
                    SystemSounds.Asterisk.Play();
                    break;
                case MessageBoxImage.Hand:
                    msgBox.Image = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Error);
                    SystemSounds.Hand.Play();
                    break;
                case MessageBoxImage.Exclamation:
                    msgBox.Image = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Exclamation);
                    SystemSounds.Exclamation.Play();
                    break;
                case MessageBoxImage.Question:
                    msgBox.Image = IconUtilities.ToImageSource(System.Drawing.SystemIcons.Question);
                    SystemSounds.Question.Play();
                    break;
                default:
                    SystemSounds.Beep.Play();
                    break;
            };
            msgBox.ShowDialog();
            return msgBox.result;
        }
        private void OnClickButton(Object sender, RoutedEventArgs e)
        {
            // The Tag must hold the integer text of a MessageBoxResult value: "6" gives Yes and
            // "2" gives Cancel, and a non-numeric Tag makes int.Parse throw. When the source is
            // not a Button, the result keeps its earlier value but the dialog still closes.
            Button button = e.Source as Button;
            if (button != null)
                result = (MessageBoxResult)Enum.ToObject(typeof(MessageBoxResult), int.Parse(button.Tag.ToString()));
            Close();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
               this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
