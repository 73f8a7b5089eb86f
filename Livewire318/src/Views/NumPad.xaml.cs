/*
 * Collects a whole number from on-screen keys in a modal dialog. Digit buttons add to the shown
 * text, and backspace removes the last character. Enter or Cancel sets DialogResult, which closes
 * the window when it was opened with ShowDialog. The caller then reads CurrentValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace Livewire318.Views
{
    public partial class NumPad : Window
    {
        int MinValue;
        int MaxValue;

        /// <summary>
        /// Returns the typed text, or MinValue as text when nothing is left, for example after
        /// every digit was erased.
        /// </summary>
        public string CurrentValue
        {
            get
            {
                if (!string.IsNullOrEmpty(TBlk_Content.Text))
                {
                    return TBlk_Content.Text;
                }
                else
                {
                    return MinValue.ToString();
                }
            }
        }

        public NumPad()
        {
            InitializeComponent();
        }

        // Constructor
        public NumPad(int MinValue, int MaxValue, int Value)
        {
            InitializeComponent();
            this.MinValue = MinValue;
            this.MaxValue = MaxValue;
            this.TBlkMessage.Text = "Enter between " + MinValue.ToString() + " and " + MaxValue.ToString();
            this.TBlk_Content.Text = Value.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string ContentText = ((Button)sender).Content.ToString();

            switch (ContentText)
            {
                case "Enter":
                    // A number below MinValue is raised to it, as an empty entry is.
                    if (int.Parse(CurrentValue) < MinValue)
                        TBlk_Content.Text = MinValue.ToString();
                    this.DialogResult = true;
                    break;
                case "Cancel":
                    this.DialogResult = false;
                    break;
                default:                    
                    TBlk_Content.Text += ContentText;
                    // A digit that would take the number past MaxValue is taken back: with
                    // MaxValue 250 and "25" shown, pressing 3 gives "253", which is trimmed back
                    // to "25".
                    if (int.Parse(TBlk_Content.Text) > MaxValue)
                    {
                        TBlk_Content.Text = TBlk_Content.Text.Remove(TBlk_Content.Text.Length - 1);
                    }
                    break;
            }
        }

        private void BackSpace_Click(object sender, RoutedEventArgs e)
        {
            if (TBlk_Content.Text.Length > 0)
            {
                TBlk_Content.Text = TBlk_Content.Text.Remove(TBlk_Content.Text.Length - 1);
            }
        }
    }
}
