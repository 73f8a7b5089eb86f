/*
 * Asks the user for a password and reports the outcome through ValidPasswordCommand as a
 * KeyValuePair of ValidPasswordCommandParameter and a bool. Pressing OK or Return compares the
 * entry with RequiredPassword. A match sends true. A mismatch shows a message box, then clears and
 * refocuses the box without running the command. Cancel sends false. Showing this control shows
 * the inner popupAuthentication panel, and that panel turning invisible collapses this control.
 * Neither OK nor Cancel closes the panel in the code here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Livewire318.Controls
{
    /// <summary>
    /// Interaction logic for PopupAuthentication.xaml
    /// </summary>
    public partial class PopupAuthentication : UserControl
    {
        /// <summary>
        /// This is captured in passwordBoxEntry_Loaded and stays null until then.
        /// </summary>
        private PasswordBox passwordBoxEntry;

        //DependencyProperties
        public static DependencyProperty RequiredPasswordProperty =
            DependencyProperty.Register("RequiredPassword",
                                            typeof(string),
                                            typeof(PopupAuthentication),
                                            new PropertyMetadata(string.Empty)
                                            );

        /// <summary>
        /// The value is sent back unchanged as the Key of the pair that FireCommand passes to the
        /// command.
        /// </summary>
        public static DependencyProperty ValidPasswordCommandParameterProperty =
            DependencyProperty.Register("ValidPasswordCommandParameter",
                                            typeof(string),
                                            typeof(PopupAuthentication),
                                            new PropertyMetadata(string.Empty)
                                            );

        //DependencyProperties with extended set and get
        public string RequiredPassword
        {
            get
            {
                return (string)GetValue(RequiredPasswordProperty);
            }
            set
            {
                SetValue(RequiredPasswordProperty, value);
            }
        }

        public string ValidPasswordCommandParameter
        {
            get
            {
                return (string)GetValue(ValidPasswordCommandParameterProperty);
            }
            set
            {
                SetValue(ValidPasswordCommandParameterProperty, value);
            }
        }

        //Routed Commands
        public static readonly DependencyProperty ValidPasswordCommandProperty =
                    DependencyProperty.Register("ValidPasswordCommand",
                                                typeof(ICommand),
                                                typeof(PopupAuthentication),
                                                new UIPropertyMetadata(null));

        /// <summary>
        /// FireCommand calls Execute on this without a null check, so it must be bound before OK or
        /// Cancel can be used.
        /// </summary>
        public ICommand ValidPasswordCommand
        {
            get
            {
                return (ICommand)GetValue(ValidPasswordCommandProperty);
            }
            set
            {
                SetValue(ValidPasswordCommandProperty, value);
            }
        }

        //Constructor
        public PopupAuthentication()
        {
            InitializeComponent();
        }

        #region Event Handlers

        private void passwordBoxEntry_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBoxEntry = sender as PasswordBox;
        }

        private void popupAuthentication_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (popupAuthentication.IsVisible == false)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This tests the control's own Visibility rather than IsVisible, so the inner panel is
        /// shown whenever this control is set to Visible.
        /// </summary>
        private void AuthenticationPopup_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                popupAuthentication.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// The == operator on strings is an ordinal, case-sensitive comparison. With the default
        /// empty RequiredPassword, an empty entry passes.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (passwordBoxEntry.Password == RequiredPassword)
            {
                //Raise the corresponding event
                FireCommand(true);
            }
            else
            {
                //Present an error message
                MessageBox.Show("    Invalid Password.  Please try again...", "318 Livewire - Information Box", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                //Reset the password
                passwordBoxEntry.Password = string.Empty;
                //Refocus
                passwordBoxEntry.Focus();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            FireCommand(false);
        }

        /// <summary>
        /// The OK handler ignores its event arguments, so passing null here is harmless and Return
        /// behaves exactly like clicking OK.
        /// </summary>
        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                buttonOK_Click(sender, null);
            }
        }
        /// <summary>
        /// The null check covers a visibility change that arrives before Loaded has captured the
        /// box. Focusing the box on show lets the user start typing at once.
        /// </summary>
        private void PasswordBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (passwordBoxEntry != null)
            {
                if (passwordBoxEntry.IsVisible)
                {
                    passwordBoxEntry.Focus();
                }
            }
        }
        #endregion Event Handlers

        //---------- Support Functions ------------

        private void FireCommand(bool Authenticated)
        {
            // The bool is true only for a matching password. Cancel sends false with the same Key.
            ValidPasswordCommand.Execute(new KeyValuePair<string, bool>(ValidPasswordCommandParameter, Authenticated));

        }

    }
}
