/*
 * Keeps a bounded, coloured scrollback of terminal lines in a RichTextBox, fed by an observable
 * collection that the host binds or that the control creates itself. Items added to that
 * collection pass through the collection-changed handler into AddLine. AddLine records each one in
 * a locked private list and appends one paragraph per line, plus a trailing empty paragraph that
 * the next AddLine strips off. Keystrokes build a pending command string. Enter turns it into a
 * command line in the collection, hands it to the bound ICommand and redraws the document from the
 * private list. A half-second dispatcher timer performs any scroll that a resize or an append has
 * flagged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;

namespace JaltaVia
{
    /// <summary>
    /// Interaction logic for WelnonexTerm.xaml
    /// </summary>
    /// 
    public partial class WelnonexTerm : UserControl
    {

        #region constructor, calc and setup

        /// <summary>
        /// Set by resizing and by every appended paragraph. The timer clears it and scrolls, so
        /// many appends within one tick cause a single ScrollToEnd.
        /// </summary>
        bool ScrollRequired = false;
        /// <summary>
        /// Stays 0 until Loaded, which is how the size handler knows not to scale before the first
        /// layout.
        /// </summary>
        double StartingWidth;
        double StartingHeight;

        /// <summary>
        /// Private record of the lines shown, guarded by Monitor on the list itself. RedrawAll
        /// rebuilds the document from this list, not from TerminalData.
        /// </summary>
        List<TerminalLine> TerminalLines = new List<TerminalLine>();
        /// <summary>
        /// Text typed since the last Enter, built up from input events rather than read back from
        /// the document.
        /// </summary>
        string NewCommand = "";

        public WelnonexTerm()
        {
            InitializeComponent();

            // seems messy, but this is how you add an event handler at runtime
            System.Windows.Threading.DispatcherTimer ScrollTimer = new System.Windows.Threading.DispatcherTimer();
            // The timer ticks on the dispatcher of the thread that created the control, so the
            // tick can touch richTextBoxMain directly. A flagged scroll waits at most about 500
            // ms.
            ScrollTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 500);    // every 500ms
            ScrollTimer.Tick += (object sender, EventArgs e) =>
            {
                if (ScrollRequired)
                {
                    ScrollRequired = false;
                    richTextBoxMain.ScrollToEnd();
                }
            };
            ScrollTimer.Start();
            // The timer runs only while the control is in a window, so an unloaded control is
            // not kept alive by it.
            Unloaded += (object sender, RoutedEventArgs e) => ScrollTimer.Stop();
            Loaded += (object sender, RoutedEventArgs e) => ScrollTimer.Start();

            // we must create the terminal data observable collection at run-time
            TerminalData = new ObservableCollection<TerminalLine>();
        }
        #endregion

        #region eventhandlers

        /// <summary>
        /// Captures the baseline width and font size that later resizes scale from.
        /// </summary>
        private void WelnonexTermControl_Loaded(object sender, RoutedEventArgs e)
        {
            StartingWidth = this.ActualWidth;
            StartingHeight = this.ActualHeight;
            StartingFontSize = richTextBoxMain.FontSize;
        }

        /// <summary>
        /// Default baseline, replaced at Loaded by the box's actual font size.
        /// </summary>
        double StartingFontSize = 12;
        private void WelnonexTermControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (StartingWidth > 0)
            {
                // Only width drives the scale. Example: baseline width 400 at font 12, resized to
                // 600, gives a factor of 1.5 and a font size of 18.
                double ScaleFactor = this.ActualWidth / StartingWidth;
                richTextBoxMain.FontSize = StartingFontSize * ScaleFactor;
                // Reflowed text can push the newest line out of view, so a scroll is flagged.
                ScrollRequired = true;
            }
        }

        /// <summary>
        /// Maps collection changes onto the control: Add goes to AddLine, Remove to RemoveLine, and
        /// Replace pairs old and new items by index into ReplaceLine. Other actions, such as Reset,
        /// fall through with no effect.
        /// </summary>
        private void TerminalData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ---------- new lines added ----------

            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (TerminalLine NewLine in e.NewItems)
                {
                    // Empty texts, and texts made only of carriage returns, are skipped and never
                    // reach the list or the document.
                    if (NewLine.Text.Length > 0)
                    {
                        // remove any new line characters at the start
                        string WorkingString = NewLine.Text.TrimStart('\r');
                        if (WorkingString.Length > 0)
                        {
                            // make sure new lines are terminated
                            if (WorkingString.Last() != '\r') WorkingString += "\r";

                            NewLine.Text = WorkingString;
                            AddLine(NewLine);
                        }
                    }
                }
            }

            // ---------- remove ----------

            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (TerminalLine OldLine in e.OldItems)
                {
                    RemoveLine(OldLine);
                }
            }

            // ---------- replace ----------

            if (e.Action == NotifyCollectionChangedAction.Replace && e.NewItems != null && e.OldItems != null)
            {
                // The NewItems count also indexes OldItems; a replace through the collection
                // indexer supplies one old and one new item.
                int LineCount = e.NewItems.Count;
                for (int i = 0; i < LineCount; i++)
                {
                    ReplaceLine((TerminalLine)e.OldItems[i], (TerminalLine)e.NewItems[i]);
                }
            }
        }


        #endregion

        #region DependencyProperties

        #region PropertyChangedCallbacks

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so only
        /// the current collection drives the control. Because the constructor assigns a fresh
        /// collection, this also runs during construction.
        /// </summary>
        private static void OnTerminalDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var Term = (WelnonexTerm)d;
            // remove the old collection changed handler if it existed
            if (e.OldValue is ObservableCollection<TerminalLine> OldTerminalData)
            {
                OldTerminalData.CollectionChanged -= new NotifyCollectionChangedEventHandler(Term.TerminalData_CollectionChanged);
            }
            // add the new collection changed handler
            if (e.NewValue is ObservableCollection<TerminalLine> NewTerminalData)
            {
                NewTerminalData.CollectionChanged += new NotifyCollectionChangedEventHandler(Term.TerminalData_CollectionChanged);
                // The redraw reads TerminalLines, so it repaints what the control has already
                // recorded, not the items of the new collection.
                Term.RedrawAll();
            }
        }

        private void RedrawAll()
        {
            // Invoke is synchronous, so a worker-thread caller returns only after the redraw has
            // finished on the UI thread.
            if (richTextBoxMain.Dispatcher.Thread != Thread.CurrentThread)
            {
                richTextBoxMain.Dispatcher.Invoke(new Action(() => RedrawAll()));
                return;
            }

            // clear the window
            richTextBoxMain.Document.Blocks.Clear();

            // copy the existing lines into the window
            bool LockedTaken = false;
            try
            {
                // Held during enumeration so the list is not modified mid-loop by the other
                // methods that take the same lock.
                Monitor.Enter(TerminalLines, ref LockedTaken);
                foreach (var Line in TerminalLines)
                {
                    // Each line becomes one paragraph, and each append trims the document. For
                    // example, 30 recorded lines with BufferLength 20 leave the last 19 on screen
                    // above the empty paragraph appended below.
                    AppendText(Line.Text, Line.IsCommand);
                }
            }
            finally
            {
                if (LockedTaken) Monitor.Exit(TerminalLines);
            }

            // End with the empty paragraph that the next AddLine removes, as AddLine leaves it.
            AppendNewLine();

            // move the caret to the end
            richTextBoxMain.CaretPosition = richTextBoxMain.CaretPosition.DocumentEnd;
        }

        // force redraw when any color changes
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var Term = (WelnonexTerm)d;
            Term.RedrawAll();
        }

        #endregion PropertyChangedCallbacks


        /// <summary>
        /// Both colours default to white. A change repaints every line, because existing paragraphs
        /// keep the brush they were created with.
        /// </summary>
        public static readonly DependencyProperty LineColorCommandProperty =
            DependencyProperty.Register("LineColorCommand", typeof(Brush), typeof(WelnonexTerm),
            new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(255, 255, 255)), OnColorChanged));
        public Brush LineColorCommand
        {
            get { return (Brush)GetValue(LineColorCommandProperty); }
            set { SetValue(LineColorCommandProperty, value); }
        }

        public static readonly DependencyProperty LineColorResponseProperty =
            DependencyProperty.Register("LineColorResponse", typeof(Brush), typeof(WelnonexTerm),
            new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(255, 255, 255)), OnColorChanged));
        public Brush LineColorResponse
        {
            get { return (Brush)GetValue(LineColorResponseProperty); }
            set { SetValue(LineColorResponseProperty, value); }
        }

        /// <summary>
        /// Maximum number of blocks kept in the document, counting the trailing empty paragraph;
        /// the default is 20. There is no change callback, so a new value applies from the next
        /// append onwards.
        /// </summary>
        public static readonly DependencyProperty BufferLengthProperty =
            DependencyProperty.Register("BufferLength", typeof(int), typeof(WelnonexTerm),
            new UIPropertyMetadata(20));
        public int BufferLength
        {
            get { return (int)GetValue(BufferLengthProperty); }
            set { SetValue(BufferLengthProperty, value); }
        }

        // TERMINALDATA
        public static readonly DependencyProperty TerminalDataProperty =
            DependencyProperty.Register("TerminalData", typeof(ObservableCollection<TerminalLine>), typeof(WelnonexTerm),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnTerminalDataChanged)));
        /// <summary>
        /// Host-facing collection: the host adds TerminalLine items to show responses, and Enter
        /// adds command lines to it.
        /// </summary>
        public ObservableCollection<TerminalLine> TerminalData
        {
            get { return (ObservableCollection<TerminalLine>)GetValue(TerminalDataProperty); }
            set { SetValue(TerminalDataProperty, value); }
        }

        // COMMAND ENTERED
        public static readonly DependencyProperty CommandEnteredCommandProperty =
            DependencyProperty.Register("CommandEnteredCommand", typeof(ICommand), typeof(WelnonexTerm),
            new UIPropertyMetadata(null));
        /// <summary>
        /// Receives the command text, trailing carriage return included, as the Execute parameter.
        /// CanExecute is not consulted.
        /// </summary>
        public ICommand CommandEnteredCommand
        {
            get { return (ICommand)GetValue(CommandEnteredCommandProperty); }
            set { SetValue(CommandEnteredCommandProperty, value); }
        }

        #endregion DependencyProperties

        #region functions

        // called by binding change - add one new line to the documents
        public void AddLine(TerminalLine NewLine)
        {
            // Removes the empty paragraph left by the previous call, then appends the text
            // paragraph and a new empty one. Example: a document holding [A, empty] becomes [A, B,
            // empty] after AddLine(B).
            if (richTextBoxMain.Dispatcher.Thread != Thread.CurrentThread)
            {
                richTextBoxMain.Dispatcher.Invoke(new Action(() => AddLine(NewLine)));
                return;
            }

            // remove the new line or paragraph at the end
            TrimEnd();
            // move the caret to the end so the new characters are added there
            richTextBoxMain.CaretPosition = richTextBoxMain.CaretPosition.DocumentEnd;

            // Taken so that the add is ordered against the enumeration in RedrawAll and the edits
            // in RemoveLine and ReplaceLine.
            bool LockedTaken = false;
            try
            {
                Monitor.Enter(TerminalLines, ref LockedTaken);
                // add to the list
                TerminalLines.Add(NewLine);
            }
            finally
            {
                if (LockedTaken) Monitor.Exit(TerminalLines);
            }


            // add text to the end of document
            AppendText(NewLine.Text, NewLine.IsCommand);


            // add a new line character afterwards
            AppendNewLine();

            // move the caret to the end so the new characters are added there
            richTextBoxMain.CaretPosition = richTextBoxMain.CaretPosition.DocumentEnd;
        }

        // appends some text to the end of the document
        // color parameter decides the text color
        void AppendText(string Text, bool IsCommand)
        {
            // The paragraph already breaks the line, so trailing CR and LF are dropped. A command
            // stored as "ls\r" is shown as "ls".
            char[] TrimChars = new char[] { '\r', '\n' };
            Text = Text.TrimEnd(TrimChars);

            Paragraph p = new Paragraph(new Run(Text));
            // Zero margin and padding make consecutive paragraphs sit like single terminal lines
            // instead of using the default paragraph spacing.
            p.Margin = new Thickness(0);
            p.Padding = new Thickness(0);
            if(IsCommand)
                p.Foreground = LineColorCommand;
            else
                p.Foreground = LineColorResponse;

            richTextBoxMain.Document.Blocks.Add(p);

            // Caps the document size after every added paragraph.
            TrimBacklog(BufferLength);
            ScrollRequired = true;

        }

        void AppendNewLine()
        {
            // The empty paragraph puts the caret on a fresh line below the last entry. TrimEnd
            // removes it at the next AddLine.
            Paragraph p = new Paragraph(new Run(""));
            p.Margin = new Thickness(0);
            p.Padding = new Thickness(0);
            richTextBoxMain.Document.Blocks.Add(p);
            TrimBacklog(BufferLength);
            ScrollRequired = true;

        }

        // trim windback - if (RichTextBox.Document.Blocks.Count > WindbackLimit) delete first
        void TrimBacklog(int BufferLength)
        {
            // Removes a single block per call. With BufferLength 20 and 21 blocks, only the oldest
            // block goes.
            if (richTextBoxMain.Document.Blocks.Count > BufferLength)
            {
                richTextBoxMain.Document.Blocks.Remove(richTextBoxMain.Document.Blocks.FirstBlock);
            }
        }

        // removes the new line character at the end of the document
        void TrimEnd()
        {
            if (richTextBoxMain.Dispatcher.Thread != Thread.CurrentThread)
            {
                richTextBoxMain.Dispatcher.Invoke(new Action(() => TrimEnd()));
                return;
            }

            // Removes the last block whatever it holds, relying on AddLine having left the empty
            // paragraph in that position. On an empty document it does nothing.
            if (richTextBoxMain.Document.Blocks.Count > 0)
            {
                richTextBoxMain.Document.Blocks.Remove(richTextBoxMain.Document.Blocks.LastBlock);
            }
        }

        public bool RemoveLine(string ObsoleteLine)
        {
            // Matches the first recorded line with exactly equal text, and returns false when
            // there is none.
            TerminalLine FoundLine = TerminalLines.Where(t => t.Text == ObsoleteLine).FirstOrDefault();
            if (FoundLine == null) return false;

            return RemoveLine(FoundLine);
        }

        /// <summary>
        /// Edits only the private list and returns true whether or not the line was present. The
        /// document keeps its paragraphs until RedrawAll rebuilds it.
        /// </summary>
        public bool RemoveLine(TerminalLine ObsoleteLine)
        {
            bool LockedTaken = false;
            try
            {
                Monitor.Enter(TerminalLines, ref LockedTaken);
                TerminalLines.Remove(ObsoleteLine);
            }
            finally
            {
                if (LockedTaken) Monitor.Exit(TerminalLines);
            }

            return true;
        }

        // replace a line -
        public bool ReplaceLine(string OldLine, string NewLine)
        {
            // A replacement built from plain text is a response line, so it takes the response
            // colour.
            TerminalLine ReplacementLine = new TerminalLine();
            ReplacementLine.Text = NewLine;
            ReplacementLine.IsCommand = false;

            return ReplaceLine(OldLine, ReplacementLine);
        }
        public bool ReplaceLine(string OldLine, TerminalLine NewLine)
        {
            TerminalLine FoundLine = TerminalLines.Where(t => t.Text == OldLine).FirstOrDefault();
            if (FoundLine == null) return false;

            return ReplaceLine(FoundLine, NewLine);
        }
        public bool ReplaceLine(TerminalLine OldLine, TerminalLine NewLine)
        {
            // replace in list
            int Location = TerminalLines.IndexOf(OldLine);
            // A line that was never recorded, such as a skipped empty one, has nothing to replace.
            if (Location < 0) return false;

            bool LockedTaken = false;
            try
            {
                Monitor.Enter(TerminalLines, ref LockedTaken);
                // Removing and inserting at the same index keeps the line's position. As with
                // RemoveLine, the document is not repainted here.
                TerminalLines.RemoveAt(Location);
                TerminalLines.Insert(Location, NewLine);
            }
            finally
            {
                if (LockedTaken) Monitor.Exit(TerminalLines);
            }

            return true;
        }

        #endregion functions

        #region eventhandlers

        /// <summary>
        /// Appends the characters of each text composition to the pending command.
        /// </summary>
        private void richTextBoxMain_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            NewCommand += e.Text;
        }

        private void richTextBoxMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter adds a carriage return and publishes the command to TerminalData, which the
            // collection handler passes to AddLine. It then executes the host command, clears the
            // buffer and redraws from the list, which replaces whatever text had been typed into
            // the box.
            if (e.Key == Key.Return)
            {
                NewCommand += "\r";

                // add new line to the terminalData
                var NewLine = new TerminalLine();
                NewLine.IsCommand = true;
                NewLine.Text = NewCommand;
                if (TerminalData != null)
                    TerminalData.Add(NewLine);

                // invoke the command entered command
                if (CommandEnteredCommand != null)
                    CommandEnteredCommand.Execute(NewCommand);

                NewCommand = "";
                RedrawAll();
                return;

            }

            // A space is added to the buffer here, in the key handler.
            if (e.Key == Key.Space)
            {
                NewCommand += " ";
                return;
            }

            if (e.Key == Key.Back)
            {
                // Drops the last buffered character and leaves an empty buffer unchanged. For
                // example, "lsx" becomes "ls".
                if (NewCommand.Length > 0)
                    NewCommand = NewCommand.Remove(NewCommand.Length - 1);
            }
        }



        private void richTextBoxMain_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Gives the box focus whenever it becomes visible, so typing goes to the terminal
            // without a click.
            if (richTextBoxMain.IsVisible)
            {
                richTextBoxMain.Focus();
            }
        }

        #endregion eventhandlers

    }


    // this implements the INotifyPropertyChanged interface
    public class TerminalLine : INotifyPropertyChanged
    {
        /// <summary>
        /// Each set raises PropertyChanged, even when the value has not changed.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; RaisePropertyChanged("Text"); }
        }
        public bool IsCommand
        {
            get { return _isCommand; }
            set { _isCommand = value; RaisePropertyChanged("IsCommand"); }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so the Length check in the collection
        /// handler works for a default-constructed line.
        /// </summary>
        private string _text = "";
        private bool _isCommand;

        public TerminalLine() { }
        /// <summary>
        /// Sets Text through the property so the notification is raised. IsCommand stays false,
        /// which makes this a response line.
        /// </summary>
        public TerminalLine(string TextString)
        {
            Text = TextString;
        }

        //this is the Inotify _PropertyChanged implementations
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // Reads the event once into a null check, so a line with no subscribers raises
            // nothing.
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }
    }


}
