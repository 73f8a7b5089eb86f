/*
 * Edits a short text note in a rich text box and publishes it through the Notes property and
 * SettingsChangedCommand. The box is refilled from Notes whenever Notes changes or the control
 * becomes visible, so reopening after a cancel drops unsaved edits. Key releases and pastes trim
 * the box text, and Save copies the box text back into Notes before sending NotesChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Livewire318.Controls
{
    /// <summary>
    /// Interaction logic for PopupNotes.xaml
    /// </summary>
    public partial class PopupNotes : UserControl
    {
        public string Notes
        {
            get { return (string)GetValue(NotesProperty); }
            set { SetValue(NotesProperty, value); }
        }

        /// <summary>
        /// TrimText cuts any text of this length or longer down to CharacterLimit - 1 characters.
        /// </summary>
        private int CharacterLimit = 64;
        private RichTextBox textBoxNotes;

        public PopupNotes()
        {
            InitializeComponent();
        }

        #region Dependecy Properties
        public static DependencyProperty NotesProperty = DependencyProperty.Register( "Notes", typeof(string), typeof(PopupNotes), new PropertyMetadata(string.Empty, OnNotesChanged));
        #endregion

        private void RichTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxNotes = sender as RichTextBox;

            // Hooks pasting so that a paste into the box also runs the trim.
            DataObject.AddPastingHandler(textBoxNotes, textBoxPaste);
        }

        #region UI Event Handlers
        private void NotesPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Refilling before the popup shows replaces any text left from a cancelled edit
                // with the saved Notes.
                this.UpdateDisplay();
                popupNotes.Visibility = Visibility.Visible;
            }
        }

        private void popupNotes_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.popupNotes.IsVisible)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        private static void OnNotesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupNotes control = (PopupNotes)d;
            control.UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // textBoxNotes is null before loading, so a change to Notes made then is only shown
            // the next time the control becomes visible.
            if (IsLoaded)
            {
                textBoxNotes.Document.Blocks.Clear();
                textBoxNotes.AppendText(this.Notes);
                textBoxNotes.CaretPosition = textBoxNotes.Document.ContentEnd;
            }
        }

        private void NotesPopup_OnClickedButtonSave(object sender, RoutedEventArgs e)
        {
            // A TextRange over the whole document ends with the last paragraph's line break, which
            // TrimEnd strips. Setting Notes then refills the box through OnNotesChanged, and the
            // token is sent afterwards so the owner reads the new value.

            this.Notes = new TextRange(textBoxNotes.Document.ContentStart, textBoxNotes.Document.ContentEnd).Text.TrimEnd(new Char[] { '\r', '\n' });

            if (this.SettingsChangedCommand != null)
            {
                this.SettingsChangedCommand.Execute("NotesChanged");
            }

            this.popupNotes.CloseWindow();
        }

        private void NotesPopup_OnClickedButtonCancel(object sender, RoutedEventArgs e)
        {
            this.popupNotes.CloseWindow();
        }
        #endregion

        #region RichTextBox Events
        private void RichTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((null != textBoxNotes) && textBoxNotes.IsVisible)
            {
                textBoxNotes.Focus();
            }
        }

        private void RichTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Shift or Ctrl alone does not trim, and nothing is trimmed while a
            // selection exists.
            if( (Key.LeftShift != e.Key) && 
                (Key.RightShift != e.Key) && 
                (Key.LeftCtrl != e.Key) && 
                (Key.RightCtrl != e.Key) &&
                (textBoxNotes.Selection.IsEmpty))
            {
                TrimText();
                e.Handled = true;
            }
        }

        private void textBoxPaste(object sender, DataObjectEventArgs e)
        {
            if (textBoxNotes.Selection.IsEmpty)
            { 
                // The pasted text is inserted after this event, so the trim runs once it is in.
                Dispatcher.BeginInvoke(new Action(TrimText));
            }

            // The pasting event is marked handled whether or not any trimming happened.
            e.Handled = true;
        }

        private void TrimText()
        {
            TextRange tr = new TextRange(textBoxNotes.Document.ContentStart, textBoxNotes.Document.ContentEnd);
            // The range ends with the last paragraph's line break, which is not counted.
            string text = tr.Text.TrimEnd(new Char[] { '\r', '\n' });

            // For example, a 70-character text is cut to its first 63 characters and the caret
            // moves to the end, while a 63-character text is left unchanged.
            if (text.Length >= CharacterLimit)
            {
                tr.Text = text.Remove(CharacterLimit - 1);
                textBoxNotes.CaretPosition = textBoxNotes.Document.ContentEnd;
            }
        }
        #endregion

        #region Command Handling for Communication between main window and this control
        /// <summary>
        /// Receives NotesChanged after a save; with no command bound, a save still updates Notes
        /// and closes the popup.
        /// </summary>
        public static readonly DependencyProperty SettingsChangedCommandProperty =
            DependencyProperty.Register( "SettingsChangedCommand", typeof( ICommand ), typeof( PopupNotes ), new UIPropertyMetadata(null));

        public ICommand SettingsChangedCommand
        {
            get { return (ICommand)GetValue( SettingsChangedCommandProperty ); }
            set { SetValue( SettingsChangedCommandProperty, value ); }
        }
        #endregion
    }
}
