/*
 * Wraps a WPF DocumentViewer that shows a read-only XPS package and drives it from a custom
 * toolbar, page turner, zoom slider, search box, Ctrl shortcuts and a context menu. OpenDocument
 * must run first: it hands the package's sequence to the viewer and keeps the package for later
 * saving. Two shared flags, CodePageNumberUpdate and IgnoreScrolls, stop the page-number box and
 * scroll events from triggering each other in a loop, while ZoomKludge polls the viewer's zoom
 * into the slider. In thumbnail view, timers wait for layout and scrolling to settle and then lay
 * transparent rectangles over each visible page, so a click jumps to that page. Find and copy
 * reach non-public members of DocumentViewer through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing;
using Microsoft.Win32;


namespace JalnoVia
{
    /// <summary>
    /// Interaction logic for VelviVio.xaml
    /// </summary>
    public partial class VelviVio : UserControl
    {
        /// <summary>
        /// Sequence read from the opened package when saving; the progress handler divides by its
        /// page count, so it must be set before writing starts.
        /// </summary>
        FixedDocumentSequence CurrentDocument = null;
        /// <summary>
        /// Package opened read-only by OpenDocument and kept open so SaveDocument can read its
        /// sequence again.
        /// </summary>
        XpsDocument xpsOpenedDocument = null;
        /// <summary>
        /// Destination package for an asynchronous save; it is closed in the writing-completed
        /// handler.
        /// </summary>
        XpsDocument xpsSavedDocument = null;

        DispatcherTimer TimerGridLoaded;
        DispatcherTimer TimerGridScroll;
        DispatcherTimer ZoomKludge;
        DispatcherTimer GridSelect;
        /// <summary>
        /// One-based page picked in the thumbnail grid and waiting for GridSelect to go to it; zero
        /// means no pending choice.
        /// </summary>
        int GridSelectedPageNumber = 0;
        /// <summary>
        /// Text box and button inside the viewer's built-in find toolbar, found by reflection in
        /// documentViewer_Loaded; the custom search box drives them.
        /// </summary>
        TextBox DocumentViewerFindTextBox;
        Button DocumentViewerFindButton;
        /// <summary>
        /// Becomes true only at the end of the constructor, so slider changes raised while
        /// InitializeComponent applies XAML values don't reach the viewer.
        /// </summary>
        bool ControlLoaded = false;
        /// <summary>
        /// Layout chosen by the last fit or grid action; forward paging and scroll handling branch
        /// on it. It starts as Single, the enum's zero value.
        /// </summary>
        PageViews PageView;


        enum PageViews
        {
            Single = 0,
            Double = 1,
            Grid = 2
        }

        /// <summary>
        /// True when code, not the user, has just set the page-number box, so the next TextChanged
        /// is skipped once and clears the flag.
        /// </summary>
        bool CodePageNumberUpdate;
        /// <summary>
        /// Count of scroll events still expected from code-driven double-page moves; each such
        /// event is swallowed instead of rewriting the page box.
        /// </summary>
        int IgnoreScrolls = 0;

        public VelviVio()
        {
            InitializeComponent();

            // keep zoom slider in step with the viewer's zoom
            ZoomKludge = new DispatcherTimer();
            // Polling every 50 ms lets the slider follow zoom changes the viewer makes itself,
            // such as fit modes or Ctrl+wheel.
            ZoomKludge.Interval = new TimeSpan(0, 0, 0, 0, 50);
            ZoomKludge.Tick += new EventHandler(ZoomKludge_Tick);

            // select page image timer to give UI a chance to refresh
            GridSelect = new DispatcherTimer();
            // The short delay lets the switch to single-page layout take effect before GoToPage
            // runs.
            GridSelect.Interval = new TimeSpan(0, 0, 0, 0, 10);
            GridSelect.Tick += new EventHandler(GridSelect_Tick);

            // wait for grid page view to finish loading
            TimerGridLoaded = new DispatcherTimer();
            // One second gives the thumbnail page views time to be created before the hotspots are
            // measured.
            TimerGridLoaded.Interval = new TimeSpan(0, 0, 1);
            TimerGridLoaded.Tick += new EventHandler(TimerGridLoaded_Tick);

            // wait for grid to scroll ends before updating hotspots
            TimerGridScroll = new DispatcherTimer();
            // Restarted on every scroll event, so it fires only after scrolling has paused for 100
            // ms.
            TimerGridScroll.Interval = new TimeSpan(0, 0, 0, 0, 100);
            TimerGridScroll.Tick += new EventHandler(TimerGridScroll_Tick);

            ControlLoaded = true;
        }

        /// <summary>
        /// The template must already be applied before its parts can be found, so this runs on
        /// Loaded rather than in the constructor. It reads the find host's Content, then that
        /// object's non-public FindTextBox and FindNextButton fields, and keeps both for
        /// textBoxSearch_PreviewKeyDown.
        /// </summary>
        private void documentViewer_Loaded(object sender, RoutedEventArgs e)
        {
            object FindToolBarHost = documentViewer.Template.FindName("PART_FindToolBarHost", documentViewer);

            PropertyInfo Finder = FindToolBarHost.GetType().GetProperty("Content");
            object myFinder = Finder.GetValue(FindToolBarHost, null);

            FieldInfo findTextBox = myFinder.GetType().GetField("FindTextBox", BindingFlags.NonPublic | BindingFlags.Instance);
            DocumentViewerFindTextBox = (TextBox)findTextBox.GetValue(myFinder);

            FieldInfo findButton = myFinder.GetType().GetField("FindNextButton", BindingFlags.NonPublic | BindingFlags.Instance);
            DocumentViewerFindButton = (Button)findButton.GetValue(myFinder);
        }

        /// <summary>
        /// Opens the file read-only and keeps the package referenced in xpsOpenedDocument, then
        /// shows its sequence and a total label such as "of 12". Returns true once the document is
        /// shown.
        /// </summary>
        public Boolean OpenDocument(String XpsFilePath)
        {
            xpsOpenedDocument = new XpsDocument(XpsFilePath, FileAccess.Read, System.IO.Packaging.CompressionOption.NotCompressed);
            if (xpsOpenedDocument != null)
            {
                FixedDocumentSequence xpsDocSeq = xpsOpenedDocument.GetFixedDocumentSequence();
                documentViewer.Document = xpsDocSeq;
                // This user-style update raises TextChanged with the flag clear, which parses 1
                // and calls GoToPage(1).
                textboxPageNumber.Text = "1";
                textBlockNumberPages.Text = "of " + documentViewer.PageCount;

                return true;
            }

            return false;
        }

        #region Button browser
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            documentViewer.Print();
        }

        private void buttonFitWidth_Click(object sender, RoutedEventArgs e)
        {
            // The hotspot rectangles belong to the old layout, so they are hidden; ZoomKludge then
            // copies the new fit zoom to the slider. Leaving grid view also stops scrolls from
            // bringing the thumbnails back.
            documentViewer.FitToWidth();
            PageView = PageViews.Single;
            canvasHotSpotContainer.Visibility = Visibility.Hidden;
            ZoomKludge.Start();
        }

        private void buttonFitHeight_Click(object sender, RoutedEventArgs e)
        {
            documentViewer.FitToHeight();
            PageView = PageViews.Single;
            canvasHotSpotContainer.Visibility = Visibility.Hidden;
            ZoomKludge.Start();
        }

        private void buttonFitOnePage_Click(object sender, RoutedEventArgs e)
        {
            // Records Single so that the forward button steps one page at a time.
            documentViewer.FitToMaxPagesAcross(1);
            PageView = PageViews.Single;
            canvasHotSpotContainer.Visibility = Visibility.Hidden;
            ZoomKludge.Start();
        }

        private void buttonFitTwoPage_Click(object sender, RoutedEventArgs e)
        {
            // Records Double so that the forward button keeps odd pages on the left.
            documentViewer.FitToMaxPagesAcross(2);
            PageView = PageViews.Double;
            canvasHotSpotContainer.Visibility = Visibility.Hidden;
            ZoomKludge.Start();
        }

        private void buttonGridView_Click(object sender, RoutedEventArgs e)
        {
            // ViewThumbnails lays out many small pages. Hotspots are built only after
            // TimerGridLoaded's delay, and ZoomKludge moves the slider to the reduced zoom.
            documentViewer.ViewThumbnails();
            PageView = PageViews.Grid;
            TimerGridLoaded.Start();
            ZoomKludge.Start();
        }
        #endregion

        private void TimerGridLoaded_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once.
            TimerGridLoaded.Stop();

            // Skips the rebuild if the user left grid view during the wait.
            if (PageView == PageViews.Grid)
            {
                CreateHotspots();
            }
        }

        /// <summary>
        /// Puts one invisible rectangle over each page view the viewer currently holds, matching
        /// its size and its position relative to documentViewer. The canvas sits over the viewer in
        /// the same grid cell. Each rectangle's Name carries the page's zero-based number, for
        /// example "page4", which the click handler reads back. Only page views that exist now get
        /// a hotspot, so scrolling in grid view calls this again.
        /// </summary>
        private void CreateHotspots()
        {
            // create hot spots to catch mouse clicks on pages
            canvasHotSpotContainer.Children.Clear();
            canvasHotSpotContainer.Visibility = Visibility.Visible;
            List<DocumentPageView> NewPageViews = documentViewer.PageViews.ToList();

            foreach (var CurrentPageView in NewPageViews)
            {
                Point PagePosition = CurrentPageView.TransformToAncestor(documentViewer).Transform(new Point(0, 0));

                Rectangle PageArea = new Rectangle();
                PageArea.Name = "page" + CurrentPageView.PageNumber;
                // Opacity 0 with a white Fill keeps the rectangle invisible but still
                // hit-testable; without a Fill, clicks would pass through to the page.
                PageArea.Opacity = 0;
                PageArea.MouseEnter += new MouseEventHandler(PageArea_MouseEnter);
                PageArea.MouseLeave += new MouseEventHandler(PageArea_MouseLeave);
                PageArea.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(PageArea_PreviewMouseLeftButtonDown);
                PageArea.Fill = Brushes.White;
                PageArea.Cursor = Cursors.Hand;
                PageArea.Width = CurrentPageView.ActualWidth;
                PageArea.Height = CurrentPageView.ActualHeight;

                Canvas.SetTop(PageArea, PagePosition.Y);
                Canvas.SetLeft(PageArea, PagePosition.X);

                canvasHotSpotContainer.Children.Add(PageArea);
            }

            // adjust the margins of hotspots so they don't overlay the scroll bars
            ScrollViewer DocumentScroller = FindVisualChild<ScrollViewer>(documentViewer);

            // Where a scroll bar is shown, the canvas is pulled in by 17 so the rectangles don't
            // cover it and block it.
            Visibility VChecker = DocumentScroller.ComputedVerticalScrollBarVisibility;
            Visibility HChecker = DocumentScroller.ComputedHorizontalScrollBarVisibility;
            int ScrollbarSize = 17;
            int MarginLeft = 0;
            int MarginBottom = 0;
            if (VChecker == Visibility.Visible)
            {
                MarginLeft = ScrollbarSize;
            }
            if (HChecker == Visibility.Visible)
            {
                MarginBottom = ScrollbarSize;
            }

            // Thickness takes left, top, right, bottom, so MarginLeft is applied to the right
            // side, where the vertical bar is.
            canvasHotSpotContainer.Margin = new Thickness(0, 0, MarginLeft, MarginBottom);
        }

        private void PageArea_MouseEnter(object sender, MouseEventArgs e)
        {
            Rectangle PageNumberState = sender as Rectangle;
            // A faint white overlay marks the page under the mouse; MouseLeave sets it back to 0.
            PageNumberState.Opacity = 0.3;
        }

        private void PageArea_MouseLeave(object sender, MouseEventArgs e)
        {
            Rectangle PageNumberState = sender as Rectangle;
            PageNumberState.Opacity = 0;
        }

        /// <summary>
        /// Depth-first search that checks each child before that child's subtree and returns the
        /// first descendant of the requested type, or null when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// A Name of "page4" gives 4, which is zero-based, so GridSelectedPageNumber becomes 5 for
        /// the one-based GoToPage. The switch to single-page fit and the slider sync happen right
        /// away. The jump itself is left to GridSelect so that it runs after the new layout.
        /// </summary>
        private void PageArea_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle PageRectangle = sender as Rectangle;
            int PageNumber = Convert.ToInt32(PageRectangle.Name.Replace("page", ""));
            documentViewer.FitToMaxPagesAcross(1);
            PageView = PageViews.Single;
            sliderZoom.Value = documentViewer.Zoom;
            GridSelectedPageNumber = PageNumber + 1;
            GridSelect.Start();
            canvasHotSpotContainer.Visibility = Visibility.Hidden;
        }

        #region Forward/Back controls
        private void buttonBackStart_Click(object sender, RoutedEventArgs e)
        {
            documentViewer.FirstPage();
            // Setting "1" raises TextChanged, which also goes to page 1.
            textboxPageNumber.Text = "1";
        }

        private void buttonBackOne_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 the target is 0, which fails CanGoToPage, so nothing happens.
            int PageNumber = documentViewer.MasterPageNumber - 1;

            if (documentViewer.CanGoToPage(PageNumber))
            {
                documentViewer.PreviousPage();
                textboxPageNumber.Text = PageNumber.ToString();
            }
        }

        private void buttonForwardOne_Click(object sender, RoutedEventArgs e)
        {
            // In double view, from page 1 the target is 2, which is even, so the viewer jumps to 3
            // and the box shows 3. From page 2 the target is 3, which is odd, so NextPage is used.
            // Grid view takes neither branch.
            int PageNumber = documentViewer.MasterPageNumber + 1;

            if (documentViewer.CanGoToPage(PageNumber))
            {
                if (PageView == PageViews.Single)
                {
                    documentViewer.NextPage();
                    textboxPageNumber.Text = PageNumber.ToString();
                }
                else if (PageView == PageViews.Double)
                {
                    // The increment makes documentViewer_ScrollChanged skip one page-box update
                    // for this move.
                    IgnoreScrolls++; // flag that the page change will raise a scroll event
                    // double page will shift odd page number visible on left

                    if (PageNumber % 2 == 0)
                    {
                        int TestPageNumber = PageNumber + 1;

                        if (documentViewer.CanGoToPage(TestPageNumber))
                        {
                            documentViewer.GoToPage(TestPageNumber);
                            textboxPageNumber.Text = TestPageNumber.ToString();
                        }
                        else
                        {
                            IgnoreScrolls--; // no move, so no scroll event to skip
                        }
                    }
                    else
                    {
                        documentViewer.NextPage();
                        textboxPageNumber.Text = PageNumber.ToString();
                    }
                }
            }
        }

        private void buttonForwardEnd_Click(object sender, RoutedEventArgs e)
        {
            documentViewer.LastPage();
            // The box is set to the page count, which LastPage has just shown.
            textboxPageNumber.Text = documentViewer.PageCount.ToString();
        }
        #endregion

        #region Zoom controls
        /// <summary>
        /// The slider value is a zoom percentage from 0 to 500. The cast truncates the tooltip
        /// text, so 137.5 shows as "137%".
        /// </summary>
        private void sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ControlLoaded)
            {
                documentViewer.Zoom = sliderZoom.Value;
                sliderZoom.ToolTip = String.Format("{0}%", (int)sliderZoom.Value);
            }
        }

        /// <summary>
        /// Steps in 25s up to a cap of 500: 450 becomes 475, and 480 becomes 500.
        /// </summary>
        private void buttonZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (sliderZoom.Value < 475)
            {
                sliderZoom.Value = sliderZoom.Value + 25;
            }
            else
            {
                sliderZoom.Value = 500;
            }
        }

        /// <summary>
        /// Steps in 25s down to a floor of 0: 100 becomes 75, and 20 becomes 0.
        /// </summary>
        private void buttonZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (sliderZoom.Value > 25)
            {
                sliderZoom.Value = sliderZoom.Value - 25;
            }
            else
            {
                sliderZoom.Value = 0;
            }
        }
        #endregion

        #region Find a page
        /// <summary>
        /// User-typed text is parsed and clamped to the range 1 to PageCount before the viewer
        /// moves. Whenever this handler rewrites the box it sets CodePageNumberUpdate first, so the
        /// TextChanged raised by that rewrite only clears the flag.
        /// </summary>
        private void textboxPageNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            int PageNumber = 0;

            if (!CodePageNumberUpdate)
            {
                if (Int32.TryParse(textboxPageNumber.Text, out PageNumber))
                {
                    if (PageNumber > documentViewer.PageCount)
                    {
                        // keyed big number - peel off 0s to try to fit
                        int NewPageNumber = PageNumber / 10;

                        if (NewPageNumber > 0 && NewPageNumber <= documentViewer.PageCount)
                        {
                            CodePageNumberUpdate = true;
                            textboxPageNumber.Text = NewPageNumber.ToString();
                            documentViewer.GoToPage(NewPageNumber);
                        }
                        else
                        {
                            CodePageNumberUpdate = true;
                            textboxPageNumber.Text = documentViewer.PageCount.ToString();
                            documentViewer.LastPage();
                        }
                    }
                    else if (PageNumber < 1)
                    {
                        CodePageNumberUpdate = true;
                        textboxPageNumber.Text = "1";
                        documentViewer.FirstPage();
                    }
                    else if (textboxPageNumber.Text[0] == '0')
                    {
                        CodePageNumberUpdate = true;
                        textboxPageNumber.Text = PageNumber.ToString();
                        documentViewer.GoToPage(PageNumber);
                    }
                    else
                    {
                        documentViewer.GoToPage(PageNumber);
                    }

                    if (e != null)
                    {
                        e.Handled = true;
                    }
                }
                else if (textboxPageNumber.Text.Length > 0)
                {
                    // out of range characters -- invalid - lock to end
                    // (an emptied box is left for the user to type a page into)
                    CodePageNumberUpdate = true;
                    textboxPageNumber.Text = documentViewer.PageCount.ToString();
                    documentViewer.LastPage();
                }
            }
            else
            {
                CodePageNumberUpdate = false;
            }
        }

        private void textboxPageNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed input that contains a character other than a digit.
            if (!IsNumericInput(e.Text))
            {
                e.Handled = true;
            }
        }

        private bool IsNumericInput(string text)
        {
            foreach (char c in text)
            {
                if (!Char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Runs once scrolling in grid view has paused: it reapplies the thumbnail layout and
        /// rebuilds hotspots for the pages now shown.
        /// </summary>
        private void TimerGridScroll_Tick(object sender, EventArgs e)
        {
            TimerGridScroll.Stop();
            documentViewer.ViewThumbnails();
            CreateHotspots();
        }

        /// <summary>
        /// In grid view, each scroll restarts the pause timer. The page box is then set from
        /// MasterPageNumber with CodePageNumberUpdate raised, so the change doesn't send the viewer
        /// through TextChanged again. Scrolls counted in IgnoreScrolls are used up instead.
        /// </summary>
        private void documentViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (PageView == PageViews.Grid)
            {
                TimerGridScroll.Stop();
                TimerGridScroll.Start();
            }

            if (IgnoreScrolls == 0)
            {
                String PageNumber = documentViewer.MasterPageNumber.ToString();

                if (textboxPageNumber.Text != PageNumber)
                {
                    CodePageNumberUpdate = true; // fake page number box update
                    textboxPageNumber.Text = PageNumber;
                }
            }
            else
            {
                IgnoreScrolls -= 1; // ignore duplicate scroll
            }
        }

        /// <summary>
        /// Copies the viewer's zoom to the slider only when the two differ, which avoids needless
        /// ValueChanged events. It keeps polling while Ctrl is held, because Ctrl+wheel may keep
        /// changing the zoom, and stops on the first tick without Ctrl.
        /// </summary>
        private void ZoomKludge_Tick(object sender, EventArgs e)
        {
            if (sliderZoom.Value != documentViewer.Zoom)
            {
                sliderZoom.Value = documentViewer.Zoom;
            }

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) == false)
            {
                ZoomKludge.Stop();
            }
        }

        private void textBoxSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter copies the query into the built-in find box and raises Click on its Find Next
            // button, so the viewer's own search runs.
            if (e.Key == Key.Return)
            {
                DocumentViewerFindTextBox.Text = textBoxSearch.Text;
                DocumentViewerFindButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void GridSelect_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once; the pending page is cleared after
            // use.
            GridSelect.Stop();

            if (GridSelectedPageNumber > 0)
            {
                documentViewer.GoToPage(GridSelectedPageNumber);
            }

            GridSelectedPageNumber = 0; // reset selection
        }

        /// <summary>
        /// Handles Ctrl+P to print, Ctrl+C to copy, Ctrl+F to focus the search box, Ctrl+H for
        /// thumbnails, Ctrl+S to save, and plus or minus to zoom. Handled is set for every Ctrl key
        /// press, listed or not, so none of them reaches the viewer's own key handling.
        /// </summary>
        private void WelnonexDocViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) == true)
            {
                switch(e.Key)
                {
                    case Key.P:
                        documentViewer.Print();
                        break;
                    case Key.C:
                        CopyText();
                        break;
                    case Key.F:
                        textBoxSearch.Focus();
                        break;
                    case Key.H:
                        this.buttonGridView_Click(sender, e);
                        break;
                    case Key.S:
                        SaveAs();
                        break;
                    case Key.Add:
                    case Key.OemPlus:
                        this.buttonZoomIn_Click(sender, e);
                        break;
                    case Key.Subtract:
                    case Key.OemMinus:
                        this.buttonZoomOut_Click(sender, e);
                        break;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// The viewer zooms on Ctrl+wheel by itself; starting the poll lets the slider follow that
        /// zoom.
        /// </summary>
        private void Grid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) == true)
            {
                ZoomKludge.Start();
            }
        }

        /// <summary>
        /// Chooses the action by the menu item's x:Name, using the same routines as the keyboard
        /// shortcuts.
        /// </summary>
        private void ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem ItemSender = sender as MenuItem;

            if (ItemSender != null)
            {
                switch (ItemSender.Name)
                {
                    case "cmiSave":
                        SaveAs();
                        break;
                    case "cmiPrint":
                        documentViewer.Print();
                        break;
                    case "cmiCopy":
                        CopyText();
                        break;
                    case "cmiFind":
                        textBoxSearch.Focus();
                        break;
                    case "cmiZoomIn":
                        buttonZoomIn_Click(sender, e);
                        break;
                    case "cmiZoomOut":
                        buttonZoomOut_Click(sender, e);
                        break;
                    case "cmiThumbnails":
                        buttonGridView_Click(sender, e);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the viewer's non-public TextSelection property and puts its plain text on the
        /// clipboard.
        /// </summary>
        private void CopyText()
        {
            PropertyInfo txtPropInfo = documentViewer.GetType().GetProperty("TextSelection",
                                            BindingFlags.NonPublic | BindingFlags.Instance);

            var textRange = txtPropInfo.GetValue(documentViewer, null) as TextSelection;

            Clipboard.SetText(textRange.Text);
        }

        /// <summary>
        /// The dialog starts on the desktop and offers only .xps; nothing is saved unless the user
        /// confirms.
        /// </summary>
        private void SaveAs()
        {

            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dlg.Filter = "xps files (*.xps)|*.xps";
            dlg.FilterIndex = 1;

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                SaveDocument(dlg.FileName);
            }
        }

        /// <summary>
        /// Writes the opened package's sequence to a new writable package asynchronously. The
        /// writer's events update ProgressWindow and then hide it. CurrentDocument must stay set
        /// until writing ends, because the progress handler reads its page count.
        /// </summary>
        private void SaveDocument(String DestinationPath)
        {
            CurrentDocument = xpsOpenedDocument.GetFixedDocumentSequence();

            if (CurrentDocument != null)
            {
                ProgressWindow.Text = "Saving...";
                ProgressWindow.ProgressValue = 0;
                ProgressWindow.Visibility = Visibility.Visible;

                // Write XPS document from XPS package to new path.
                xpsSavedDocument = new XpsDocument(DestinationPath, FileAccess.Write);
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsSavedDocument);
                writer.WritingProgressChanged += new WritingProgressChangedEventHandler(documentWriter_WritingProgressChanged);
                writer.WritingCompleted += new WritingCompletedEventHandler(documentWriter_WritingCompleted);
                writer.WriteAsync(CurrentDocument);
            }
        }

        private void documentWriter_WritingProgressChanged(object sender, WritingProgressChangedEventArgs e)
        {
            // With 8 pages and e.Number of 2, this gives 100 / 8 * 2 = 25.
            ProgressWindow.ProgressValue = (100.0 / CurrentDocument.DocumentPaginator.PageCount) * e.Number;
        }

        private void documentWriter_WritingCompleted(object sender, WritingCompletedEventArgs e)
        {
            // Closing finishes writing the new package file; hiding ProgressWindow ends the save
            // display.
            xpsSavedDocument.Close();
            ProgressWindow.Visibility = Visibility.Hidden;
        }
    }
}
