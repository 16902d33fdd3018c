/*
 * Builds an on-screen print preview of a playlist and exports the same playlist to RTF, plain
 * text, HTML or CSV. LoadView takes an ICollectionView of PlaylistEntry items, subscribes to list
 * and per-entry change events, and builds the layout at once. Later changes to entries, to the
 * list or to the bound report properties go through UpdatePrintLayout, which merges them into one
 * rebuild on the UI thread after a short delay. Each rebuild creates a FlowDocument table,
 * paginates it into a temporary XPS file and shows the resulting FixedDocument in
 * PrintDocumentArea. The exporters walk the same list in view order; RTF, text and HTML render
 * every entry type while CSV writes only Dance entries. Closing the window stores the orientation
 * and figure-column choices, unhooks the events and removes the temp file.
 */
using Serilog;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using DanceWizard.Controls;

namespace DanceWizard
{
  public partial class PrintPlaylistWindow : Window, INotifyPropertyChanged
  {
    // delay in millisconds to wait for additional changes before requesting the print layout be updated 
    private static int UpdatePrintLayoutDelayInMilliseconds = 250;
    /// <summary>
    /// Rebuilt from scratch on every layout pass by CreatePrintFlowLayout; CreatePrintFixedDocument
    /// then paginates it, so the two are always rebuilt together and in that order.
    /// </summary>
    private FlowDocument PrintFlowDocument;
    /// <summary>
    /// The paginated result read back from the temporary XPS file; this is the document
    /// PrintDocumentArea displays and prints.
    /// </summary>
    private FixedDocument PrintFixedDocument;
    /// <summary>
    /// Backing fields for the bound report properties below; the constructor and LoadView write
    /// them directly, which skips the notify-and-relayout work the setters do.
    /// </summary>
    private string __ReportTitle;
    private string __ReportSubtitle;
    private string __Venue;
    private string __Date;
    private bool __IncludePlusFigures;
    private bool __IncludeNotableFigures;
    private PageOrientation __PageOrientation;
    private Task UpdatePrintLayoutTask;  // null when no update is scheduled - locked by UpdatePrintLayoutLock
    /// <summary>
    /// Guards UpdatePrintLayoutTask: UpdatePrintLayout tests and sets it on the calling thread
    /// while DelayedCreatePrintLayout clears it inside a dispatcher callback, so the test-and-set
    /// and the clear must not interleave.
    /// </summary>
    private Object UpdatePrintLayoutLock;
    /// <summary>
    /// The playlist as an ICollectionView, so every renderer enumerates entries in the view's
    /// current order and filtering; null until LoadView is called.
    /// </summary>
    private ICollectionView DanceList;
    /// <summary>
    /// Column headings shared by the preview table and every export format; the text export also
    /// uses their lengths as minimum column widths, so Choreographer gives that column at least 13
    /// characters.
    /// </summary>
    const string DanceNameColumnText = "Dance Name";
    const string RhythmColumnText = "Rhythm";
    const string PhaseColumnText = "Phase";
    const string ChoreographerColumnText = "Choreographer";
    const string PlusFiguresColumnText = "Plus Figures";
    const string NotableFiguresColumnText = "Notable Figures";
    /// <summary>
    /// Printed as the page footer in the preview and the RTF export, and as a centered last line in
    /// the text export.
    /// </summary>
    const string PrintedByFooterText = "Printed by DanceWizard";
    /// <summary>
    /// Suffixes appended to a dance name; at most one is used per entry, checked in the order
    /// teach, review, demo.
    /// </summary>
    const string DanceTeachText = " (Teach)";
    const string DanceReviewText = " (Review)";
    const string DanceDemoText = " (Demo)";
    /// <summary>
    /// Four spaces placed between text-export columns; its length also enters the total line width
    /// computed in SaveAsText.
    /// </summary>
    const string ColumnSeperatorText = "    ";

    // for INotifyPropertyChanged interface
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged for the named property so bindings against this window, which is its
    /// own DataContext, refresh; nothing happens when no handler is attached.
    /// </summary>
    protected void Notify(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public WindowConfiguration WindowConfiguration { get; set; }

    /// <summary>
    /// Pass-throughs to application-wide objects: Settings holds the persisted orientation and
    /// figure-column choices, AppContext supplies the unpack directory and the last export folder.
    /// </summary>
    public Settings Settings { get { return App.Settings; } }
    public AppContext AppContext { get { return App.AppContext; } }
    public AppSettings AppSettings { get { return AppContext.AppSettings; } }

    /// <summary>
    /// Bound commands, both created in the constructor with a can-execute predicate that returns
    /// true.
    /// </summary>
    public OperationCommand PrintPlaylistCommand { get; private set; }
    public OperationCommand ExportPlaylistCommand { get; private set; }


    /// <summary>
    /// Each report property setter follows one pattern: store the value, raise PropertyChanged,
    /// then request a delayed relayout, so several changes made within the delay produce a single
    /// rebuild.
    /// </summary>
    public string ReportTitle
    {
      get { return __ReportTitle; }
      set
      {
        __ReportTitle = value;
        Notify("ReportTitle");
        this.UpdatePrintLayout();
      }
    }
    public string ReportSubtitle
    {
      get { return __ReportSubtitle; }
      set
      {
        __ReportSubtitle = value;
        Notify("ReportSubtitle");
        this.UpdatePrintLayout();
      }
    }
    public string ReportVenue
    {
      get { return __Venue; }
      set
      {
        __Venue = value;
        Notify("ReportVenue");
        this.UpdatePrintLayout();
      }
    }
    public string ReportDate
    {
      get { return __Date; }
      set
      {
        __Date = value;
        Notify("ReportDate");
        this.UpdatePrintLayout();
      }
    }
    /// <summary>
    /// Toggling a figure column changes the table's column count and the page padding, so the whole
    /// layout is rebuilt rather than patched.
    /// </summary>
    public bool IncludePlusFigures
    {
      get { return __IncludePlusFigures; }
      set
      {
        __IncludePlusFigures = value;
        Notify("IncludePlusFigures");
        this.UpdatePrintLayout();
      }
    }
    public bool IncludeNotableFigures
    {
      get { return __IncludeNotableFigures; }
      set
      {
        __IncludeNotableFigures = value;
        Notify("IncludeNotableFigures");
        this.UpdatePrintLayout();
      }
    }
    /// <summary>
    /// Switches the page between 8.5 x 11 and 11 x 8.5 inches in the preview and the RTF export;
    /// written back to Settings when the window closes.
    /// </summary>
    public PageOrientation PageOrientation
    {
      get { return __PageOrientation; }
      set
      {
        __PageOrientation = value;
        Notify("PageOrientation");
        this.UpdatePrintLayout();
      }
    }

    /// <summary>
    /// One fixed path under AppContext.UnpackDirectoryPath, reused for every rebuild; it is passed
    /// to Utility.RemoveFile before each write and again on close.
    /// </summary>
    private string XpsDocumentTempFile = null;


    public PrintPlaylistWindow()
    {
      InitializeComponent();

      // The window binds to itself, so the XAML can reach ReportTitle, PageOrientation and the
      // commands directly.
      this.DataContext = this;

      // set up for notification when the window is closing, so we can do final cleanup operations
      this.Closed += new System.EventHandler(this.PrintPlaylistWindow_Closed);

      // notification when the window is fully laid out
      this.ContentRendered += new EventHandler(this.PrintPlaylistWindow_ContentRendered);

      this.WindowConfiguration = new WindowConfiguration("PrintPlaylistWindow", 1000, 650, double.NaN, double.NaN, WindowState.Normal);

      this.XpsDocumentTempFile = System.IO.Path.Combine(this.AppContext.UnpackDirectoryPath, "PrintPlaylist.xps");

      // Fields are assigned directly instead of through the setters, so no PropertyChanged or
      // delayed relayout is raised while DanceList is still null; the first layout waits for
      // LoadView.
      this.DanceList = null;
      this.__ReportTitle = "Dance Program";
      this.__ReportSubtitle = "";
      this.__Venue = "";
      this.__Date = "";
      try
      {
        // Parses the stored orientation ignoring case, with Portrait as the default; stored text
        // that names no PageOrientation value throws and is replaced by Portrait in the catch.
        this.__PageOrientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), this.Settings.GetValue("PrintPlaylistWindow", "PageOrientation", "Portrait"), true);
      }
      catch
      {
        this.__PageOrientation = DanceWizard.PageOrientation.Portrait;
      }
      // The figure columns are shown when no stored setting exists.
      this.__IncludePlusFigures = this.Settings.GetValue("PrintPlaylistWindow", "IncludePlusFigures", true);
      this.__IncludeNotableFigures = this.Settings.GetValue("PrintPlaylistWindow", "IncludeNotableFigures", true);

      this.PrintPlaylistCommand = new OperationCommand(PrintPlaylist, (o) => true);
      this.ExportPlaylistCommand = new OperationCommand(ExportPlaylist, (o) => true);
      // No relayout is pending at start; the lock object has to exist before any setter can reach
      // UpdatePrintLayout.
      this.UpdatePrintLayoutTask = null;
      this.UpdatePrintLayoutLock = new Object();
    }

    /// <summary>
    /// Attaches the window to a playlist view and builds the first layout synchronously, not
    /// through the delay. It re-reads the persisted orientation and figure choices, so values set
    /// on this window before the call are replaced by the stored ones.
    /// </summary>
    public void LoadView(ICollectionView danceList)
    {
      Log.Information("PrintPlaylistWindow: Opened");

      // List-level changes are observed so that added and removed entries get their
      // PropertyChanged handlers hooked or unhooked.
      danceList.CollectionChanged += this.DanceList_CollectionChanged;

      // Handlers are removed from the entries of any previously loaded view before the new entries
      // are hooked, so a second LoadView does not leave old entries triggering relayouts.
      if (this.DanceList != null)
      {
        foreach (PlaylistEntry d in this.DanceList)
        {
          d.PropertyChanged -= this.PlaylistEntryPropertyChanged;
        }
      }

      if (danceList != null)
      {
        foreach (PlaylistEntry d in danceList)
        {
          d.PropertyChanged += this.PlaylistEntryPropertyChanged;
        }
      }

      // DanceList is assigned before CreatePrintLayout, which enumerates it.
      this.DanceList = danceList;
      try
      {
        this.__PageOrientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), this.Settings.GetValue("PrintPlaylistWindow", "PageOrientation", "Portrait"), true);
      }
      catch
      {
        this.__PageOrientation = DanceWizard.PageOrientation.Portrait;
      }
      this.__IncludePlusFigures = this.Settings.GetValue("PrintPlaylistWindow", "IncludePlusFigures", true);
      this.__IncludeNotableFigures = this.Settings.GetValue("PrintPlaylistWindow", "IncludeNotableFigures", true);

      this.CreatePrintLayout();
    }

    /// <summary>
    /// Keeps per-entry subscriptions in step with the collection: removed entries are unhooked,
    /// added ones hooked, then one delayed relayout is requested. A Reset notification carries
    /// neither item list, so in that case only the relayout happens.
    /// </summary>
    private void DanceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (PlaylistEntry d in e.OldItems)
        {
          d.PropertyChanged -= this.PlaylistEntryPropertyChanged;
        }
      }

      if (e.NewItems != null)
      {
        foreach (PlaylistEntry d in e.NewItems)
        {
          d.PropertyChanged += this.PlaylistEntryPropertyChanged;
        }
      }

      this.UpdatePrintLayout();
    }

    /// <summary>
    /// A change to any property of any entry requests a relayout; the delay in UpdatePrintLayout
    /// merges bursts of such changes into one rebuild.
    /// </summary>
    private void PlaylistEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.UpdatePrintLayout();
    }


    /// <summary>
    /// Runs after the window's content has rendered, and fits the preview to the viewer's width.
    /// </summary>
    private void PrintPlaylistWindow_ContentRendered(object sender, EventArgs e)
    {
      this.PrintDocumentArea.FitToWidth();
    }

    /// <summary>
    /// Debounces layout requests. The first call starts a 250 ms Task.Delay whose continuation
    /// rebuilds the layout; calls made while UpdatePrintLayoutTask is non-null do nothing, so ten
    /// setter calls within 250 ms cause one rebuild that reads all ten values.
    /// </summary>
    private void UpdatePrintLayout()
    {
      lock (this.UpdatePrintLayoutLock)
      {
        if (this.UpdatePrintLayoutTask == null)
        {
          this.UpdatePrintLayoutTask = Task.Delay(UpdatePrintLayoutDelayInMilliseconds).ContinueWith(t => this.DelayedCreatePrintLayout());
        }
      }
    }

    /// <summary>
    /// Runs on a thread-pool continuation, so the rebuild is marshalled to the UI thread with
    /// Dispatcher.Invoke, since it creates WPF documents and sets the viewer. The task field is
    /// cleared before building, so a change raised from here on schedules a fresh rebuild instead
    /// of being dropped.
    /// </summary>
    private void DelayedCreatePrintLayout()
    {
      Application.Current.Dispatcher.Invoke(() =>
      {
        lock (this.UpdatePrintLayoutLock)
        {
          // clear the update request to enable new updates to be scheduled
          this.UpdatePrintLayoutTask = null;

          this.CreatePrintLayout();
        }
      });
    }

    /// <summary>
    /// The flow document has to be built first because CreatePrintFixedDocument paginates it; the
    /// wait cursor covers both steps, and the viewer receives the new fixed document only at the
    /// end.
    /// </summary>
    private void CreatePrintLayout()
    {
      Mouse.OverrideCursor = Cursors.Wait;

      this.CreatePrintFlowLayout();

      this.CreatePrintFixedDocument();

      Mouse.OverrideCursor = null;

      this.PrintDocumentArea.Document = this.PrintFixedDocument;
    }

    /// <summary>
    /// Builds the preview as a FlowDocument holding a title block and one table. WPF units are 1/96
    /// inch, so portrait pages are 816 x 1056 and landscape 1056 x 816. ColumnWidth is set to twice
    /// the page height, wider than the page, so only one flow column fits.
    /// </summary>
    private void CreatePrintFlowLayout()
    {
      Paragraph paragraph;
      Line line;

      this.PrintFlowDocument = new FlowDocument();
      // the defined minimum size of the printable area could be considered when deciding to use the landscape or portrait page orientation, but is is just as easy to let the user make the decision and not aoutomtically reduce the font size of the report.

      int g = -1;  // for next RowGroup index - incremented BEFORE use so 0<=g 
      // Narrower side padding, 30 instead of 50, when figure columns are shown leaves more width
      // for the extra columns; the bottom padding of 80 is kept in both cases.
      if (this.IncludePlusFigures || this.IncludeNotableFigures)
      {
        this.PrintFlowDocument.PagePadding = new Thickness(30, 10, 30, 80);
      }
      else
      {
        this.PrintFlowDocument.PagePadding = new Thickness(50, 20, 50, 80);
      }
      this.PrintFlowDocument.ColumnGap = 0;
      if (this.PageOrientation == PageOrientation.Portrait)
      {
        this.PrintFlowDocument.ColumnWidth = 11.0 * 96 * 2;
        this.PrintFlowDocument.PageHeight = 11.0 * 96;
        this.PrintFlowDocument.PageWidth = 8.5 * 96;
      }
      else
      {
        this.PrintFlowDocument.ColumnWidth = 8.5 * 96 * 2;
        this.PrintFlowDocument.PageHeight = 8.5 * 96;
        this.PrintFlowDocument.PageWidth = 11.0 * 96;
      }

      // report title
      paragraph = new Paragraph(new Run(this.ReportTitle));
      paragraph.TextAlignment = TextAlignment.Center;
      paragraph.FontSize = 24;
      paragraph.FontWeight = FontWeights.Bold;
      paragraph.Margin = new Thickness(0, 5, 0, 5);
      this.PrintFlowDocument.Blocks.Add(paragraph);

      // report subtitle
      if (!string.IsNullOrWhiteSpace(this.ReportSubtitle))
      {
        paragraph = new Paragraph(new Run(this.ReportSubtitle));
        paragraph.TextAlignment = TextAlignment.Center;
        paragraph.FontSize = 14;
        paragraph.FontWeight = FontWeights.Bold;
        paragraph.Margin = new Thickness(0, 0, 0, 0);
        this.PrintFlowDocument.Blocks.Add(paragraph);
      }

      // venue and date
      if (!string.IsNullOrWhiteSpace(this.ReportVenue) || !string.IsNullOrWhiteSpace(this.ReportDate))
      {
        // Venue and date share one row of a two-column table with equal star widths, venue
        // left-aligned and date right-aligned, so they sit at opposite edges; the row appears when
        // either value is non-blank.
        Table t = new Table();
        this.PrintFlowDocument.Blocks.Add(t);

        t.Columns.Add(new TableColumn());
        t.Columns[0].Width = new GridLength(1, GridUnitType.Star);
        t.Columns.Add(new TableColumn());
        t.Columns[1].Width = new GridLength(1, GridUnitType.Star);
        t.RowGroups.Add(new TableRowGroup());
        t.RowGroups[0].Rows.Add(new TableRow());

        TableRow tr = t.RowGroups[0].Rows[0];

        // venue
        paragraph = new Paragraph(new Run(this.ReportVenue));
        paragraph.TextAlignment = TextAlignment.Left;
        paragraph.FontSize = 18;
        paragraph.FontWeight = FontWeights.Bold;
        paragraph.Margin = new Thickness(0, 0, 0, 0);
        tr.Cells.Add(new TableCell(paragraph));

        // date
        paragraph = new Paragraph(new Run(this.ReportDate));
        paragraph.TextAlignment = TextAlignment.Right;
        paragraph.FontSize = 18;
        paragraph.FontWeight = FontWeights.Bold;
        paragraph.Margin = new Thickness(0, 0, 0, 0);
        tr.Cells.Add(new TableCell(paragraph));
      }

      // playlist table
      Table table = new Table();
      this.PrintFlowDocument.Blocks.Add(table);

      // set the column widths
      int columnIndex = 0;
      // Star widths give relative sizes: with both figure columns the ratio is 10:4:3:10:8:8, so
      // the dance name gets 10/43 of the table width. columnIndex ends as the column count, 4, 5
      // or 6, and is later used as the ColumnSpan of full-width rows.
      table.Columns.Add(new TableColumn());
      table.Columns[columnIndex++].Width = new GridLength(10, GridUnitType.Star);
      table.Columns.Add(new TableColumn());
      table.Columns[columnIndex++].Width = new GridLength(4, GridUnitType.Star);
      table.Columns.Add(new TableColumn());
      table.Columns[columnIndex++].Width = new GridLength(3, GridUnitType.Star);
      table.Columns.Add(new TableColumn());
      table.Columns[columnIndex++].Width = new GridLength(10, GridUnitType.Star);
      if (this.IncludePlusFigures)
      {
        table.Columns.Add(new TableColumn());
        table.Columns[columnIndex++].Width = new GridLength(8, GridUnitType.Star);
      }
      if (this.IncludeNotableFigures)
      {
        table.Columns.Add(new TableColumn());
        table.Columns[columnIndex++].Width = new GridLength(8, GridUnitType.Star);
      }

      // Column headings
      int rowIndex;
      // Row group 0 holds the headings and the two rules below them; row group 1, created further
      // down, holds every playlist entry.
      g++;  // next RowGroup index
      rowIndex = 0;

      table.RowGroups.Add(new TableRowGroup());
      table.RowGroups[g].Rows.Add(new TableRow());
      
      var tableRow = table.RowGroups[g].Rows[rowIndex];

      tableRow.FontSize = 14;
      tableRow.FontWeight = FontWeights.Bold;

      // Heading cells are added in the same order and under the same conditions as the columns
      // above, so heading and column counts match.
      tableRow.Cells.Add(new TableCell(new Paragraph(new Run(DanceNameColumnText))));
      tableRow.Cells.Add(new TableCell(new Paragraph(new Run(RhythmColumnText))));
      tableRow.Cells.Add(new TableCell(new Paragraph(new Run(PhaseColumnText))));
      tableRow.Cells.Add(new TableCell(new Paragraph(new Run(ChoreographerColumnText))));
      if (this.IncludePlusFigures)
      {
        tableRow.Cells.Add(new TableCell(new Paragraph(new Run(PlusFiguresColumnText))));
      }
      if (this.IncludeNotableFigures)
      {
        tableRow.Cells.Add(new TableCell(new Paragraph(new Run(NotableFiguresColumnText))));
      }
      rowIndex++;

      // horizontal lines below column headings
      for (int i = 0; i < 2; i++)
      {
        // Each rule is a one-cell row spanning all columns; only the second of the pair gets a
        // bottom margin of 5.
        table.RowGroups[g].Rows.Add(new TableRow());

        tableRow = table.RowGroups[g].Rows[rowIndex];

        // A Line with X2 = 1 and Stretch.Fill is scaled to the width of its cell; every horizontal
        // rule in this table is drawn this way.
        line = new Line();
        line.Stretch = Stretch.Fill;
        line.Stroke = Brushes.Black;
        line.X2 = 1; // stretch around the Fill width

        paragraph = new Paragraph();
        paragraph.Inlines.Add(line);
        paragraph.Margin = new Thickness(0, 0, 0, i == 0 ? 0 : 5);
        tableRow.FontSize = 12;
        tableRow.Cells.Add(new TableCell(paragraph));
        tableRow.Cells[0].ColumnSpan = columnIndex;

        rowIndex++;
      }

      // playlist entries
      g++;  // next RowGroup index
      rowIndex = 0;

      table.RowGroups.Add(new TableRowGroup());
      table.RowGroups[g].Rows.Add(new TableRow());

      // Holds the type of the previous entry and drives the top margins below; starting as Dance
      // means the first entry is treated as following a dance row.
      PlaylistEntryType rowPlaylistEntryType = PlaylistEntryType.Dance;
      foreach (PlaylistEntry playlistEntry in this.DanceList)
      {
        switch (playlistEntry.Type)
        {
          case PlaylistEntryType.Dance:

            // rowIndex counts rows already filled in this group; each case adds a row and then
            // fills the one at rowIndex.
            table.RowGroups[g].Rows.Add(new TableRow());

            tableRow = table.RowGroups[g].Rows[rowIndex];

            tableRow.FontSize = 13;

            if (playlistEntry.IsTeach)
            {
              paragraph = new Paragraph(new Run(playlistEntry.Dance.Name + DanceTeachText));
            }
            else if (playlistEntry.IsReview)
            {
              paragraph = new Paragraph(new Run(playlistEntry.Dance.Name + DanceReviewText));
            }
            else if (playlistEntry.IsDemo)
            {
              paragraph = new Paragraph(new Run(playlistEntry.Dance.Name + DanceDemoText));
            }
            else
            {
              paragraph = new Paragraph(new Run(playlistEntry.Dance.Name));
            }
            // Dance cells get a top margin of 4 only when the previous entry was not a dance, such
            // as the first dance after a separator or text line; consecutive dances are packed
            // with no gap.
            paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance ? 0 : 4, 0, 0);
            paragraph.TextAlignment = TextAlignment.Left;
            paragraph.FontWeight = FontWeights.Bold;
            tableRow.Cells.Add(new TableCell(paragraph));

            paragraph = new Paragraph(new Run(playlistEntry.Dance.Rhythm));
            paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance ? 0 : 4, 0, 0);
            paragraph.TextAlignment = TextAlignment.Left;
            tableRow.Cells.Add(new TableCell(paragraph));

            paragraph = new Paragraph(new Run(playlistEntry.Dance.Phase));
            paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance ? 0 : 4, 0, 0);
            paragraph.TextAlignment = TextAlignment.Left;
            tableRow.Cells.Add(new TableCell(paragraph));

            paragraph = new Paragraph(new Run(playlistEntry.Dance.Choreographer));
            paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance ? 0 : 4, 0, 0);
            paragraph.TextAlignment = TextAlignment.Left;
            tableRow.Cells.Add(new TableCell(paragraph));

            // Figure cells are added under the same conditions as their columns, so every dance
            // row has exactly columnIndex cells.
            if (this.IncludePlusFigures)
            {
              paragraph = new Paragraph(new Run(playlistEntry.Dance.PlusFigures));
              paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance ? 0 : 4, 0, 0);
              paragraph.TextAlignment = TextAlignment.Left;
              tableRow.Cells.Add(new TableCell(paragraph));
            }

            if (this.IncludeNotableFigures)
            {
              paragraph = new Paragraph(new Run(playlistEntry.Dance.NotableFigures));
              paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance ? 0 : 4, 0, 0);
              paragraph.TextAlignment = TextAlignment.Left;
              tableRow.Cells.Add(new TableCell(paragraph));
            }

            rowIndex++;
            break;

          case PlaylistEntryType.Separator:
            table.RowGroups[g].Rows.Add(new TableRow());

            tableRow = table.RowGroups[g].Rows[rowIndex];

            line = new Line();
            line.Stretch = Stretch.Fill;
            line.Stroke = Brushes.Black;
            line.X2 = 1; // stretch around the Fill width

            paragraph = new Paragraph();
            paragraph.Inlines.Add(line);
            // The reverse rule for separators: a gap of 4 above the line only when it follows a
            // dance.
            paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance ? 4 : 0, 0, 0);
            tableRow.FontSize = 12;
            tableRow.Cells.Add(new TableCell(paragraph));
            tableRow.Cells[0].ColumnSpan = columnIndex;

            rowIndex++;
            break;

          case PlaylistEntryType.DoubleSeparator:
            // double separators are printed as two seperate stroked lines
            for (int i = 0; i < 2; i++)
            {
              table.RowGroups[g].Rows.Add(new TableRow());

              tableRow = table.RowGroups[g].Rows[rowIndex];

              line = new Line();
              line.Stretch = Stretch.Fill;
              line.Stroke = Brushes.Black;
              line.X2 = 1; // stretch around the Fill width

              paragraph = new Paragraph();
              paragraph.Inlines.Add(line);
              // Only the first of the two lines gets the gap after a dance, so the pair itself
              // stays tight.
              paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance && i == 0 ? 4 : 0, 0, 0);
              tableRow.FontSize = 12;
              tableRow.Cells.Add(new TableCell(paragraph));
              tableRow.Cells[0].ColumnSpan = columnIndex;

              rowIndex++;
            }
            break;

          case PlaylistEntryType.TextString:
            table.RowGroups[g].Rows.Add(new TableRow());

            tableRow = table.RowGroups[g].Rows[rowIndex];

            paragraph = new Paragraph(new Run(playlistEntry.Text));
            // Text strings always get a top margin of 4 and span the full table width, whatever
            // came before.
            paragraph.Margin = new Thickness(0, 4, 0, 0);
            paragraph.TextAlignment = TextAlignment.Left;
            paragraph.FontWeight = FontWeights.Bold;
            tableRow.FontSize = 13;
            tableRow.Cells.Add(new TableCell(paragraph));
            tableRow.Cells[0].ColumnSpan = columnIndex;

            rowIndex++;
            break;

          case PlaylistEntryType.SectionTitle:
            if (rowIndex != 0)  // true if other than first row
            {
              // don't insert a second row of lines for consecutive section headers
              if (rowPlaylistEntryType != PlaylistEntryType.SectionTitle)
              {
                // horizontal stroked lines before section header
                for (int i = 0; i < 2; i++)
                {
                  table.RowGroups[g].Rows.Add(new TableRow());

                  tableRow = table.RowGroups[g].Rows[rowIndex];

                  line = new Line();
                  line.Stretch = Stretch.Fill;
                  line.Stroke = Brushes.Black;
                  line.X2 = 1; // stretch around the Fill width

                  paragraph = new Paragraph();
                  paragraph.Inlines.Add(line);
                  // The top gap of 4 appears only above the first line and only after a dance; the
                  // bottom margin of 5 on the second line separates the rules from the section
                  // title.
                  paragraph.Margin = new Thickness(0, rowPlaylistEntryType == PlaylistEntryType.Dance && i == 0 ? 4 : 0, 0, i == 0 ? 0 : 5);
                  tableRow.FontSize = 12;
                  tableRow.Cells.Add(new TableCell(paragraph));
                  tableRow.Cells[0].ColumnSpan = columnIndex;

                  rowIndex++;
                }
              }
            }

            // The title row is centered and spans every column; two rules follow it
            // unconditionally, so consecutive section titles each keep their own trailing rules.
            table.RowGroups[g].Rows.Add(new TableRow());

            tableRow = table.RowGroups[g].Rows[rowIndex];

            paragraph = new Paragraph(new Run(playlistEntry.Text));
            paragraph.Margin = new Thickness(0, 4, 0, 0);
            paragraph.TextAlignment = TextAlignment.Center;
            paragraph.FontWeight = FontWeights.Bold;
            tableRow.FontSize = 14;
            tableRow.Cells.Add(new TableCell(paragraph));
            tableRow.Cells[0].ColumnSpan = columnIndex;

            rowIndex++;

            // horizontal stroked lines after section header
            for (int i = 0; i < 2; i++)
            {
              table.RowGroups[g].Rows.Add(new TableRow());

              tableRow = table.RowGroups[g].Rows[rowIndex];

              line = new Line();
              line.Stretch = Stretch.Fill;
              line.Stroke = Brushes.Black;
              line.X2 = 1; // stretch around the Fill width

              paragraph = new Paragraph();
              paragraph.Inlines.Add(line);
              paragraph.Margin = new Thickness(0, i == 0 ? 4 : 0, 0, 0);
              tableRow.FontSize = 12;
              tableRow.Cells.Add(new TableCell(paragraph));
              tableRow.Cells[0].ColumnSpan = columnIndex;

              rowIndex++;
            }

            break;
        }

        // Recorded after each entry so the next entry's margin and rule decisions see the type
        // that came before it.
        rowPlaylistEntryType = playlistEntry.Type;
      }
    }

    /// <summary>
    /// Converts the flow document into fixed pages through XPS. The flow paginator is wrapped in
    /// DocumentPaginatorWrapper with the page size, a Size(0, 20) and the footer text, the
    /// wrapper's output is written into the temp XPS file, and the first FixedDocument of that
    /// file's sequence becomes the preview.
    /// </summary>
    private void CreatePrintFixedDocument()
    {
      DocumentPaginator paginator = ((IDocumentPaginatorSource)this.PrintFlowDocument).DocumentPaginator;

      // page size setting added in case provided document paginator did not do it
      paginator.PageSize = new Size(this.PrintFlowDocument.PageWidth, this.PrintFlowDocument.PageHeight);

      // use a wrapper class to make the print come out right
      DocumentPaginator wrapper = new DocumentPaginatorWrapper(paginator, paginator.PageSize, new Size(0, 20), null, PrintedByFooterText);

      // Called on the temp path before a new XpsDocument is created on it with read-write access.
      Utility.RemoveFile(this.XpsDocumentTempFile);

      FixedDocumentSequence fixedDocumentSequence;
      using (XpsDocument xpsDocument = new XpsDocument(this.XpsDocumentTempFile, FileAccess.ReadWrite, CompressionOption.NotCompressed))
      {
        XpsDocumentWriter xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);

        xpsDocumentWriter.Write(wrapper);
        fixedDocumentSequence = xpsDocument.GetFixedDocumentSequence();
      }

      // Only the first document reference is used; passing true to GetDocument asks for the
      // document to be loaded afresh rather than from a cached copy.
      this.PrintFixedDocument = fixedDocumentSequence.References[0].GetDocument(true);
    }


    /// <summary>
    /// Handles clicking of PrintPlaylist command
    /// </summary>
    /// <param name="source">not used</param>
    private void PrintPlaylist(object source)
    {
      this.PrintDocumentArea.Print();
    }

    /// <summary>
    /// Handles clicking of ExportPlaylist command
    /// </summary>
    /// <param name="source">not used</param>
    private void ExportPlaylist(object source)
    {
      // Offers all four export formats in one dialog; the extension of the chosen file name, not
      // the selected filter, decides the format.
      this.SaveAs("Comma Delimited Files(*.csv)|*.csv|Rich Text Format Files(*.rtf)|*.rtf|Text Files(*.txt)|*.txt|Web Page Files(*.htm, *.html)|*.htm;*.html");
    }

    /// <summary>
    /// Handles clicking of SaveAsRtf menu item
    /// </summary>
    private void SaveAsRtf_Click(object sender, RoutedEventArgs e)
    {
      this.SaveAs("Rich Text Format Files(*.rtf)|*.rtf");
    }

    /// <summary>
    /// Handles clicking of SaveAsHtml menu item
    /// </summary>
    private void SaveAsHtml_Click(object sender, RoutedEventArgs e)
    {
      this.SaveAs("Web Page Files(*.htm, *.html)|*.htm;*.html");
    }

    /// <summary>
    /// Handles clicking of SaveAsTxt menu item
    /// </summary>
    private void SaveAsTxt_Click(object sender, RoutedEventArgs e)
    {
      this.SaveAs("Text Files(*.txt)|*.txt");
    }

    /// <summary>
    /// Handles clicking of SaveAsCsv menu item
    /// </summary>
    private void SaveAsCsv_Click(object sender, RoutedEventArgs e)
    {
      this.SaveAs("Comma Delimited Files(*.csv)|*.csv");
    }

    /// <summary>
    /// Saves playlist to a user selected file of a filtered choice of file types
    /// </summary>
    private void SaveAs(string fileFilter)
    {
      // Loops until the dialog is cancelled, a supported extension is written, or the user cancels
      // the unknown-type message; choosing OK on that message reopens the dialog. Extensions are
      // compared in lower case, so Playlist.HTML is saved as HTML.
      while (true)
      {
        Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

        saveFileDialog.Title = "Save Playlist As";
        // Starts in the folder of the last export, passed through Utility.VerifiedInitialDirectory
        // first.
        saveFileDialog.InitialDirectory = Utility.VerifiedInitialDirectory(this.AppContext.LastPrintPlaylistSaveAsPath);
        saveFileDialog.Filter = fileFilter;

        if (saveFileDialog.ShowDialog() == false)
        {
          break;
        }

        string extension = System.IO.Path.GetExtension(saveFileDialog.FileName).ToLower();

        if (extension == ".rtf")
        {
          this.SaveAsRtf(saveFileDialog.FileName);
          // The folder is stored after the writer returns and becomes the next dialog's
          // InitialDirectory.
          this.AppContext.LastPrintPlaylistSaveAsPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
          break;
        }
        else if (extension == ".txt")
        {
          this.SaveAsText(saveFileDialog.FileName);
          this.AppContext.LastPrintPlaylistSaveAsPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
          break;
        }
        else if (extension == ".htm" || extension == ".html")
        {
          this.SaveAsHtml(saveFileDialog.FileName);
          this.AppContext.LastPrintPlaylistSaveAsPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
          break;
        }
        else if (extension == ".csv")
        {
          this.SaveAsCsv(saveFileDialog.FileName);
          this.AppContext.LastPrintPlaylistSaveAsPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
          break;
        }
        else
        {
          // not a supported file type
          CustomDialogBox c1 = new CustomDialogBox("Unknown File Type", CustomDialogButton.OKCancel, saveFileDialog.FileName, "has an unknown file type.");
          c1.ShowDialog();
          if (c1.Choice == CustomDialogChoice.Cancel)
          {
            // allow user to select to skip updating the file in question
            break;
          }
        }
      }
    }


    /// <summary>
    /// Save the playlist as a Rich Text Format (rtf) file.
    /// </summary>
    private void SaveAsRtf(string fileName)
    {
      // Builds the whole RTF text in memory before writing it. Page size and the half-inch margins
      // are written in twips, the unit RTF reads for paper and margin values, 1440 per inch, so
      // portrait gives a 7.5 x 10 inch printable area and landscape 10 x 7.5.
      StringBuilder playlistText = new StringBuilder(10 * 1000);

      double paperWidthInInches;
      double paperHeightInInches;

      double paperMarginTop = 0.5;
      double paperMarginBottom = 0.5;
      double paperMarginLeft = 0.5; 
      double paperMarginRight = 0.5;

      if (this.PageOrientation == PageOrientation.Portrait)
      {
        paperWidthInInches = 8.5;
        paperHeightInInches = 11;
      }
      else  // Landscape
      {
        paperWidthInInches = 11;
        paperHeightInInches = 8.5;
      }
      double printableWidthInInches = paperWidthInInches - paperMarginLeft - paperMarginRight;
      double printableHeightInInches = paperHeightInInches - paperMarginTop - paperMarginBottom;

      // RTF header: ANSI code page 1252 and a font table whose only font, f0, is Times New Roman,
      // which every later run selects.
      playlistText.Append("{\\rtf1\\ansi\\ansicpg1252\\deff0\\nouicompat\\deflang1033{\\fonttbl{\\f0\\fnil\\fcharset0 Times New Roman;}}" + Environment.NewLine);

      if (this.PageOrientation == PageOrientation.Landscape)
      {
        playlistText.Append(@"\landscape");
      }
      playlistText.Append(@"\paperw" + RtfUtility.InchesToTwips(paperWidthInInches).ToString());
      playlistText.Append(@"\paperh" + RtfUtility.InchesToTwips(paperHeightInInches).ToString());

      playlistText.Append(@"\margt" + RtfUtility.InchesToTwips(paperMarginTop).ToString());
      playlistText.Append(@"\margb" + RtfUtility.InchesToTwips(paperMarginBottom).ToString());
      playlistText.Append(@"\margl" + RtfUtility.InchesToTwips(paperMarginLeft).ToString());
      playlistText.Append(@"\margr" + RtfUtility.InchesToTwips(paperMarginRight).ToString() + Environment.NewLine);

      // declare a custom footer for the page with a left align center align tab type, center point at 1/2 way across the printable width, a right align center align tab at the right end of the printable width, text centered at the middle, and page number at the right end
      playlistText.Append(@"{\footer\pard\f0" + RtfUtility.EncodeFontSize(10));
      // The footer paragraph defines a centered tab at half the printable width and a right tab at
      // its full width; the first tab puts the footer text in the middle, the second puts Page and
      // the current page number field at the right edge.
      playlistText.Append(@"\tqc\tx" + RtfUtility.InchesToTwips(printableWidthInInches / 2.0) + @"\tqr\tx" + RtfUtility.InchesToTwips(printableWidthInInches) + "\\tab " + PrintedByFooterText + @"\tab Page \chpgn\par}" + Environment.NewLine);

      playlistText.Append(@"\pard\qc\b\f0" + RtfUtility.EncodeFontSize(24));
      playlistText.Append(RtfUtility.EncodeText(this.ReportTitle));
      playlistText.Append(@"\b0\par" + Environment.NewLine);

      // Subtitle, venue and date are written when their length is non-zero; unlike the preview,
      // whitespace-only text still produces a line here.
      if (this.ReportSubtitle.Length > 0)
      {
        playlistText.Append(@"\pard\qc\b\f0" + RtfUtility.EncodeFontSize(18));
        playlistText.Append(RtfUtility.EncodeText(this.ReportSubtitle));
        playlistText.Append(@"\b0\par" + Environment.NewLine);
      }

      if (this.ReportVenue.Length + this.ReportDate.Length > 0)
      {
        playlistText.Append(@"\pard\b\f0" + RtfUtility.EncodeFontSize(16));
        // A right-aligned tab at the printable width pushes the date flush right while the venue
        // stays at the left margin.
        playlistText.Append(@"\tqr\tx" + RtfUtility.InchesToTwips(printableWidthInInches).ToString() + " ");
        playlistText.Append(RtfUtility.EncodeText(this.ReportVenue) + "\\tab " + RtfUtility.EncodeText(this.ReportDate));
        playlistText.Append(@"\b0\par" + Environment.NewLine);
      }

      playlistText.Append(@"\pard\par" + Environment.NewLine);

      // set column widths
      int columnCount = 0;
      double columnWidthSum = 0;
      // The weights 9:4:3:9:7:7 are summed over the columns actually shown. For a portrait page
      // with both figure columns the sum is 39, and the 7.5-inch width gives the dance name 7.5 *
      // 9 / 39, about 1.73 inches.
      columnCount++;
      columnWidthSum += 9.0;
      columnCount++;
      columnWidthSum += 4.0;
      columnCount++;
      columnWidthSum += 3.0;
      columnCount++;
      columnWidthSum += 9.0;
      if (this.IncludePlusFigures)
      {
        columnCount++;
        columnWidthSum += 7.0;
      }
      if (this.IncludeNotableFigures)
      {
        columnCount++;
        columnWidthSum += 7.0;
      }
      double[] columnRelativeWidths = new double[columnCount];
      int i = 0;
      columnRelativeWidths[i++] = printableWidthInInches * (9.0 / columnWidthSum);
      columnRelativeWidths[i++] = printableWidthInInches * (4.0 / columnWidthSum);
      columnRelativeWidths[i++] = printableWidthInInches * (3.0 / columnWidthSum);
      columnRelativeWidths[i++] = printableWidthInInches * (9.0 / columnWidthSum);

      if (this.IncludePlusFigures)
      {
        columnRelativeWidths[i++] = printableWidthInInches * (7.0 / columnWidthSum);
      }
      if (this.IncludeNotableFigures)
      {
        columnRelativeWidths[i++] = printableWidthInInches * (7.0 / columnWidthSum);
      }

      // calculate cell boundries
      StringBuilder boundries = new StringBuilder(80);
      string column = "";
      double boundry = 0;
      // RTF cell boundaries are cumulative right edges, so each cellx is a running total: about
      // 1.73, 2.50, 3.08, 4.81, 6.15 and 7.5 inches in the example above. After the loop, column
      // holds the last boundary, the full printable width, and is reused for single-cell rows that
      // span the table.
      for (int j = 0; j < columnCount; j++)
      {
        boundry += columnRelativeWidths[j];
        column = @"\cellx" + RtfUtility.InchesToTwips(boundry).ToString();
        boundries.Append(column);
      }
      boundries.Append(" ");

      // Portrait with any figure column uses 12-point headings and 10-point entries, portrait
      // without them 14 and 12, and landscape always 16 and 14.
      int headerFontSize = this.PageOrientation == PageOrientation.Portrait ? this.IncludePlusFigures || this.IncludeNotableFigures ? 12 : 14 : 16;
      int listEntryFontSize = this.PageOrientation == PageOrientation.Portrait ? this.IncludePlusFigures || this.IncludeNotableFigures ? 10 : 12 : 14;

      // trhdr marks the heading row as a table header row, which RTF readers repeat at the top of
      // each page; each cell ends with intbl and cell, and the row with row.
      playlistText.Append(@"\trowd\trhdr\f0" + RtfUtility.EncodeFontSize(headerFontSize) + @"\b" + boundries);
      playlistText.Append(RtfUtility.EncodeText(PrintPlaylistWindow.DanceNameColumnText) + "\\intbl\\cell ");
      playlistText.Append(RtfUtility.EncodeText(PrintPlaylistWindow.RhythmColumnText) + "\\intbl\\cell ");
      playlistText.Append(RtfUtility.EncodeText(PrintPlaylistWindow.PhaseColumnText) + "\\intbl\\cell ");
      playlistText.Append(RtfUtility.EncodeText(PrintPlaylistWindow.ChoreographerColumnText) + "\\intbl\\cell ");
      if (this.IncludePlusFigures)
      {
        playlistText.Append(RtfUtility.EncodeText(PrintPlaylistWindow.PlusFiguresColumnText) + "\\intbl\\cell ");
      }
      if (this.IncludeNotableFigures)
      {
        playlistText.Append(RtfUtility.EncodeText(PrintPlaylistWindow.NotableFiguresColumnText) + "\\intbl\\cell ");
      }
      playlistText.Append(@"\b0\row" + Environment.NewLine);

      // One empty row in 1-point type with a single bottom border; it is appended twice to draw
      // the double rule under the headings.
      StringBuilder horizontalLinesTwoRows = new StringBuilder(200);

      // when last row had bottom border and this row has bottom border and first column has no bottom border then Apple OS TextEdit does not show this row's top border so we need to put in the top border on the row below where it belongs. RTF is strange this way. - same below
      horizontalLinesTwoRows.Append(@"\trowd\trhdr\trbrdrb\brdrb\brdrs\f0" + RtfUtility.EncodeFontSize(1) + boundries);
      horizontalLinesTwoRows.Append(@"\intbl\cell\intbl\cell\intbl\cell\intbl\cell");  // one cell for each column
      if (this.IncludePlusFigures)
      {
        horizontalLinesTwoRows.Append(@"\intbl\cell");
      }
      if (this.IncludeNotableFigures)
      {
        horizontalLinesTwoRows.Append(@"\intbl\cell");
      }
      horizontalLinesTwoRows.Append(@"\trbrdrb\brdrb\clbrdrt\row" + Environment.NewLine);

      playlistText.Append(horizontalLinesTwoRows);
      playlistText.Append(horizontalLinesTwoRows);

      // Starts as SectionTitle so a section title at the top of the list gets no extra double rule
      // right under the heading rules.
      PlaylistEntryType rowPlaylistEntryType = PlaylistEntryType.SectionTitle;
      foreach (PlaylistEntry playlistEntry in this.DanceList)
      {
        switch (playlistEntry.Type)
        {
          case PlaylistEntryType.Dance:

            playlistText.Append(@"\trowd\f0" + RtfUtility.EncodeFontSize(listEntryFontSize) + boundries);

            string danceName = playlistEntry.Dance.Name;
            if (playlistEntry.IsTeach)
            {
              danceName += PrintPlaylistWindow.DanceTeachText;
            }
            else if (playlistEntry.IsReview)
            {
              danceName += PrintPlaylistWindow.DanceReviewText;
            }
            else if (playlistEntry.IsDemo)
            {
              danceName += PrintPlaylistWindow.DanceDemoText;
            }
            playlistText.Append(@"\b\ql " + RtfUtility.EncodeText(danceName) + @"\b0\intbl\cell ");

            playlistText.Append(RtfUtility.EncodeText(playlistEntry.Dance.Rhythm) + @"\intbl\cell ");

            playlistText.Append(RtfUtility.EncodeText(playlistEntry.Dance.Phase) + @"\intbl\cell ");

            playlistText.Append(RtfUtility.EncodeText(playlistEntry.Dance.Choreographer) + @"\intbl\cell ");

            if (this.IncludePlusFigures)
            {
              playlistText.Append(RtfUtility.EncodeText(playlistEntry.Dance.PlusFigures) + @"\intbl\cell ");
            }

            if (this.IncludeNotableFigures)
            {
              playlistText.Append(RtfUtility.EncodeText(playlistEntry.Dance.NotableFigures) + @"\intbl\cell ");
            }

            playlistText.Append(@"\row" + Environment.NewLine);

            break;

          case PlaylistEntryType.Separator:

            // Separators are one-cell rows reaching to the last boundary with a single bottom
            // border (brdrs); double separators use a double border (brdrdb).
            playlistText.Append(@"\trowd\trbrdrb\brdrb\brdrs" + column + @"\intbl\cell\trbrdrb\brdrb\clbrdrt\row" + Environment.NewLine);
            break;

          case PlaylistEntryType.DoubleSeparator:

            playlistText.Append(@"\trowd\trbrdrb\brdrb\brdrdb" + column + @"\intbl\cell\trbrdrb\brdrb\clbrdrt\row" + Environment.NewLine);
            break;

          case PlaylistEntryType.TextString:

            // Text strings are a single full-width cell, bold and centered, at the entry font
            // size.
            playlistText.Append(@"\trowd\f0" + RtfUtility.EncodeFontSize(listEntryFontSize) + column);
            playlistText.Append(@"\b\qc " + RtfUtility.EncodeText(playlistEntry.Text) + @"\b0\intbl\cell\row" + Environment.NewLine);
            break;

          case PlaylistEntryType.SectionTitle:

            // A double rule goes above a section title unless the previous entry was also a
            // section title, so consecutive titles are not split apart; a double rule always
            // follows the title.
            if (rowPlaylistEntryType != PlaylistEntryType.SectionTitle)
            {
              playlistText.Append(@"\trowd\trbrdrb\brdrb\brdrdb" + column + @"\intbl\cell\trbrdrb\brdrb\clbrdrt\row" + Environment.NewLine);
            }

            playlistText.Append(@"\trowd\f0" + RtfUtility.EncodeFontSize(listEntryFontSize) + column);
            playlistText.Append(@"\b\qc " + RtfUtility.EncodeText(playlistEntry.Text) + @"\b0\intbl\cell\row" + Environment.NewLine);
            playlistText.Append(@"\trowd\trbrdrb\brdrb\brdrdb" + column + @"\intbl\cell\trbrdrb\brdrb\clbrdrt\row" + Environment.NewLine);
            break;
        }

        rowPlaylistEntryType = playlistEntry.Type;
      }

      // Closes the group opened by rtf1 at the start of the text.
      playlistText.Append("}");

      try
      {
        // A failure to write is reported to the user with the exception message instead of
        // propagating.
        using (StreamWriter file = new StreamWriter(fileName))
        {
          file.Write(playlistText);
          file.Flush();
          file.Close();
        }
      }
      catch (Exception e)
      {
        CustomDialogBox c1 = new CustomDialogBox("Create Playlist Print File Failed", CustomDialogButton.OK, "Creation of file " + fileName + " failed.", e.Message);
        c1.ShowDialog();
      }
    }


    /// <summary>
    /// Save the playlist as a text file.
    /// </summary>
    private void SaveAsText(string fileName)
    {
      // Writes a fixed-width text version. The file is opened first, and failure to create it is
      // reported and ends the export. Column widths are the longest text per column among headings
      // and dance entries, so rows line up when viewed in a monospaced font.
      StreamWriter file;
      CustomDialogBox c1;

      try
      {
        file = new StreamWriter(fileName);
      }
      catch (Exception e)
      {
        c1 = new CustomDialogBox("Create Playlist Print File Failed", CustomDialogButton.OK, "Creation of file " + fileName + " failed.", e.Message);
        c1.ShowDialog();
        return;
      }

      // get column widths
      int columnCount = 0;
      // Four fixed columns plus one for each shown figure column.
      columnCount++;
      columnCount++;
      columnCount++;
      columnCount++;
      if (this.IncludePlusFigures)
      {
        columnCount++;
      }
      if (this.IncludeNotableFigures)
      {
        columnCount++;
      }
      int[] columnWidth = new int[columnCount];
      int i = 0;
      // Each width starts at its heading length: 10, 6, 5 and 13, then 12 and 15 for the figure
      // columns.
      columnWidth[i++] = PrintPlaylistWindow.DanceNameColumnText.Length;
      columnWidth[i++] = PrintPlaylistWindow.RhythmColumnText.Length;
      columnWidth[i++] = PrintPlaylistWindow.PhaseColumnText.Length;
      columnWidth[i++] = PrintPlaylistWindow.ChoreographerColumnText.Length;
      if (this.IncludePlusFigures)
      {
        columnWidth[i++] = PrintPlaylistWindow.PlusFiguresColumnText.Length;
      }
      if (this.IncludeNotableFigures)
      {
        columnWidth[i++] = PrintPlaylistWindow.NotableFiguresColumnText.Length;
      }
      foreach (PlaylistEntry playlistEntry in this.DanceList)
      {
        // The four non-dance types listed skip to the next entry, so separators, text strings and
        // section titles never widen a column.
        switch (playlistEntry.Type)
        {
          case PlaylistEntryType.Dance:
            break;
          case PlaylistEntryType.Separator:
          case PlaylistEntryType.DoubleSeparator:
          case PlaylistEntryType.TextString:
          case PlaylistEntryType.SectionTitle:
            continue;
        }

        int length = 0;
        i = 0;

        // The dance name is measured with its teach, review or demo suffix, since that is the text
        // written later; a 12-character name marked as a teach measures 12 + 8 = 20.
        length = playlistEntry.Dance.Name.Length;
        if (playlistEntry.IsTeach)
        {
          length += PrintPlaylistWindow.DanceTeachText.Length;
        }
        else if (playlistEntry.IsReview)
        {
          length += PrintPlaylistWindow.DanceReviewText.Length;
        }
        else if (playlistEntry.IsDemo)
        {
          length += PrintPlaylistWindow.DanceDemoText.Length;
        }
        if (length > columnWidth[i])
        {
          columnWidth[i] = length;
        }
        i++;

        length = playlistEntry.Dance.Rhythm.Length;
        if (length > columnWidth[i])
        {
          columnWidth[i] = length;
        }
        i++;

        length = playlistEntry.Dance.Phase.Length;
        if (length > columnWidth[i])
        {
          columnWidth[i] = length;
        }
        i++;

        length = playlistEntry.Dance.Choreographer.Length;
        if (length > columnWidth[i])
        {
          columnWidth[i] = length;
        }
        i++;

        if (this.IncludePlusFigures)
        {
          length = playlistEntry.Dance.PlusFigures.Length;
          if (length > columnWidth[i])
          {
            columnWidth[i] = length;
          }
          i++;
        }

        if (this.IncludeNotableFigures)
        {
          length = playlistEntry.Dance.NotableFigures.Length;
          if (length > columnWidth[i])
          {
            columnWidth[i] = length;
          }
          i++;
        }
      }
      // Line width is the column widths plus four spaces between each pair of columns, widened to
      // fit the title, the subtitle, or venue and date with at least four spaces between them.
      // With heading widths only and no figure columns: 10 + 6 + 5 + 13 + 3 * 4 = 46.
      int width = 0;
      for (i = 0; i < columnCount; i++)
      {
        width += columnWidth[i];
      }
      width += (columnCount - 1) * PrintPlaylistWindow.ColumnSeperatorText.Length;
      if (this.ReportTitle.Length > width)
      {
        width = this.ReportTitle.Length;
      }
      if (this.ReportSubtitle.Length > width)
      {
        width = this.ReportSubtitle.Length;
      }
      if (this.ReportVenue.Length + this.ReportDate.Length + PrintPlaylistWindow.ColumnSeperatorText.Length > width)
      {
        width = this.ReportVenue.Length + this.ReportDate.Length + PrintPlaylistWindow.ColumnSeperatorText.Length;
      }

      if (this.ReportTitle.Length > 0)
      {
        // Centers by padding on the left with half the leftover space, rounded down: a
        // 13-character title in a width of 46 gets (46 - 13) / 2 = 16 leading spaces.
        file.WriteLine(ReportTitle.PadLeft(this.ReportTitle.Length + (width - this.ReportTitle.Length) / 2));
      }

      if (this.ReportSubtitle.Length > 0)
      {
        file.WriteLine(this.ReportSubtitle.PadLeft(this.ReportSubtitle.Length + (width - this.ReportSubtitle.Length) / 2));
      }

      if (this.ReportVenue.Length + this.ReportDate.Length > 0)
      {
        // The venue is padded so that the date ends exactly at the line width; the width computed
        // above leaves room for both.
        file.WriteLine(this.ReportVenue.PadRight(width - this.ReportDate.Length) + this.ReportDate);
      }
      file.WriteLine();

      StringBuilder playlistText = new StringBuilder(width);

      i = 0;
      playlistText.Append(PrintPlaylistWindow.DanceNameColumnText.PadRight(columnWidth[i++]));
      playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
      playlistText.Append(PrintPlaylistWindow.RhythmColumnText.PadRight(columnWidth[i++]));
      playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
      playlistText.Append(PrintPlaylistWindow.PhaseColumnText.PadRight(columnWidth[i++]));
      playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
      playlistText.Append(PrintPlaylistWindow.ChoreographerColumnText.PadRight(columnWidth[i++]));
      if (this.IncludePlusFigures)
      {
        playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
        playlistText.Append(PrintPlaylistWindow.PlusFiguresColumnText.PadRight(columnWidth[i++]));
      }
      if (this.IncludeNotableFigures)
      {
        playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
        playlistText.Append(PrintPlaylistWindow.NotableFiguresColumnText.PadRight(columnWidth[i++]));
      }
      file.WriteLine(playlistText);

      i = 0;
      StringBuilder line = new StringBuilder(width);

      i = 0;
      // The underline beneath the headings uses '=' at each column's width with the same
      // separators, so it lines up with the heading text.
      line.Append(new String('=', columnWidth[i++]));
      line.Append(PrintPlaylistWindow.ColumnSeperatorText);
      line.Append(new String('=', columnWidth[i++]));
      line.Append(PrintPlaylistWindow.ColumnSeperatorText);
      line.Append(new String('=', columnWidth[i++]));
      line.Append(PrintPlaylistWindow.ColumnSeperatorText);
      line.Append(new String('=', columnWidth[i++]));

      if (this.IncludePlusFigures)
      {
        line.Append(PrintPlaylistWindow.ColumnSeperatorText);
        line.Append(new String('=', columnWidth[i++]));
      }
      if (this.IncludeNotableFigures)
      {
        line.Append(PrintPlaylistWindow.ColumnSeperatorText);
        line.Append(new String('=', columnWidth[i++]));
      }
      file.WriteLine(line);

      // Starts as Dance, so a section title at the top still gets a line of asterisks above it.
      PlaylistEntryType rowPlaylistEntryType = PlaylistEntryType.Dance;
      foreach (PlaylistEntry playlistEntry in this.DanceList)
      {
        switch (playlistEntry.Type)
        {
          case PlaylistEntryType.Dance:

            playlistText = new StringBuilder(width);
            i = 0;

            string dance = playlistEntry.Dance.Name;
            if (playlistEntry.IsTeach)
            {
              dance += PrintPlaylistWindow.DanceTeachText;
            }
            else if (playlistEntry.IsReview)
            {
              dance += PrintPlaylistWindow.DanceReviewText;
            }
            else if (playlistEntry.IsDemo)
            {
              dance += PrintPlaylistWindow.DanceDemoText;
            }
            // Each field is padded to its column width, which was measured from this same text, so
            // no field spills past its column.
            playlistText.Append(dance.PadRight(columnWidth[i]));
            i++;

            playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
            playlistText.Append(playlistEntry.Dance.Rhythm.PadRight(columnWidth[i]));
            i++;

            playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
            playlistText.Append(playlistEntry.Dance.Phase.PadRight(columnWidth[i]));
            i++;

            playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
            playlistText.Append(playlistEntry.Dance.Choreographer.PadRight(columnWidth[i]));
            i++;

            if (this.IncludePlusFigures)
            {
              playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
              playlistText.Append(playlistEntry.Dance.PlusFigures.PadRight(columnWidth[i]));
              i++;
            }

            if (this.IncludeNotableFigures)
            {
              playlistText.Append(PrintPlaylistWindow.ColumnSeperatorText);
              playlistText.Append(playlistEntry.Dance.NotableFigures.PadRight(columnWidth[i]));
              i++;
            }

            file.WriteLine(playlistText);

            break;

          case PlaylistEntryType.Separator:

            // Separators fill the whole width with '-', double separators with '='; text strings
            // are written as they are, without centering or padding.
            file.WriteLine(new String('-', width));
            break;

          case PlaylistEntryType.DoubleSeparator:

            file.WriteLine(new String('=', width));
            break;

          case PlaylistEntryType.TextString:

            file.WriteLine(playlistEntry.Text);
            break;

          case PlaylistEntryType.SectionTitle:

            // Section titles are framed by lines of '*', with the upper line left out when the
            // previous entry was also a section title.
            if (rowPlaylistEntryType != PlaylistEntryType.SectionTitle)
            {
              file.WriteLine(new String('*', width));
            }

            file.WriteLine(playlistEntry.Text);
            file.WriteLine(new String('*', width));
            break;
        }

        rowPlaylistEntryType = playlistEntry.Type;
      }

      file.WriteLine();
      // The footer is centered over the same width as the title, by the same formula.
      file.WriteLine(PrintedByFooterText.PadLeft(PrintedByFooterText.Length + (width - PrintedByFooterText.Length) / 2));

      file.Close();
    }


    /// <summary>
    /// Save the playlist as an html file.
    /// </summary>
    private void SaveAsHtml(string fileName)
    {
      // Writes a single HTML table. Every displayed string goes through WebUtility.HtmlEncode, so
      // characters such as < and & appear as text. Full-width rows use colspan 100%, and rules are
      // hr elements, double-bordered for the heading rule, double separators and section frames.
      try
      {
        using (StreamWriter file = new StreamWriter(fileName))
        {
          file.WriteLine("<!DOCTYPE HTML>");
          file.WriteLine("<html lang=\"en\">");
          file.WriteLine("<meta charset=\"UTF-8\">");
          file.WriteLine("<body>");
          file.WriteLine("<table cellspacing=10>");
          file.WriteLine("<tbody>");
          if (this.ReportTitle.Length > 0)
          {
            file.WriteLine("<tr><td align=\"center\" colspan=\"100%\"><b><font size=\"6\">" + WebUtility.HtmlEncode(this.ReportTitle) + "</td></tr>");
          }
          if (this.ReportSubtitle.Length > 0)
          {
            file.WriteLine("<tr><td align=\"center\" colspan=\"100%\"><b><font size=\"5\">" + WebUtility.HtmlEncode(this.ReportSubtitle) + "</td></tr>");
          }
          if (this.ReportVenue.Length + this.ReportDate.Length > 0)
          {
            file.WriteLine("<tr><td style=\"text-align:left;\" colspan=\"100%\"><font size=\"4\"><b>" + WebUtility.HtmlEncode(this.ReportVenue) + "</b><span style=\"float:right;\"><b>" + WebUtility.HtmlEncode(this.ReportDate) + "</b></font></td></tr>");
          }
          file.WriteLine("<tr>");
          file.WriteLine("  <th align=\"left\">" + WebUtility.HtmlEncode(PrintPlaylistWindow.DanceNameColumnText) + "</th>");
          file.WriteLine("  <th align=\"left\">" + WebUtility.HtmlEncode(PrintPlaylistWindow.RhythmColumnText) + "</th>");
          file.WriteLine("  <th align=\"left\">" + WebUtility.HtmlEncode(PrintPlaylistWindow.PhaseColumnText) + "</th>");
          file.WriteLine("  <th align=\"left\">" + WebUtility.HtmlEncode(PrintPlaylistWindow.ChoreographerColumnText) + "</th>");
          if (this.IncludePlusFigures)
          {
            file.WriteLine("  <th align=\"left\">" + WebUtility.HtmlEncode(PrintPlaylistWindow.PlusFiguresColumnText) + "</th>");
          }
          if (this.IncludeNotableFigures)
          {
            file.WriteLine("  <th align=\"left\">" + WebUtility.HtmlEncode(PrintPlaylistWindow.NotableFiguresColumnText) + "</th>");
          }
          file.WriteLine("</tr>");
          file.WriteLine("<tr><td colspan=\"100%\"><hr style=\"border: double; \"></td></tr>");

          // Starts as SectionTitle, as in the RTF export, so a leading section title gets no extra
          // rule under the heading rule.
          PlaylistEntryType rowPlaylistEntryType = PlaylistEntryType.SectionTitle;
          foreach (PlaylistEntry playlistEntry in this.DanceList)
          {
            switch (playlistEntry.Type)
            {
              case PlaylistEntryType.Dance:

                file.WriteLine("<tr>");

                string dance = playlistEntry.Dance.Name;
                if (playlistEntry.IsTeach)
                {
                  dance += PrintPlaylistWindow.DanceTeachText;
                }
                else if (playlistEntry.IsReview)
                {
                  dance += PrintPlaylistWindow.DanceReviewText;
                }
                else if (playlistEntry.IsDemo)
                {
                  dance += PrintPlaylistWindow.DanceDemoText;
                }
                file.WriteLine("  <td align=\"left\"><b>" + WebUtility.HtmlEncode(dance) + "</b></td>");
                file.WriteLine("  <td align=\"left\">" + WebUtility.HtmlEncode(playlistEntry.Dance.Rhythm) + "</td>");
                file.WriteLine("  <td align=\"left\">" + WebUtility.HtmlEncode(playlistEntry.Dance.Phase) + "</td>");
                file.WriteLine("  <td align=\"left\">" + WebUtility.HtmlEncode(playlistEntry.Dance.Choreographer) + "</td>");
                if (this.IncludePlusFigures)
                {
                  file.WriteLine("  <td align=\"left\">" + WebUtility.HtmlEncode(playlistEntry.Dance.PlusFigures) + "</td>");
                }
                if (this.IncludeNotableFigures)
                {
                  file.WriteLine("  <td align=\"left\">" + WebUtility.HtmlEncode(playlistEntry.Dance.NotableFigures) + "</td>");
                }

                file.WriteLine("</tr>");

                break;

              case PlaylistEntryType.Separator:

                file.WriteLine(@"<tr><td colspan=""100%""><hr></td></tr>");
                break;

              case PlaylistEntryType.DoubleSeparator:

                file.WriteLine("<tr><td colspan=\"100%\"><hr style=\"border: double; \"></td></tr>");
                break;

              case PlaylistEntryType.TextString:

                file.WriteLine("<tr><td colspan=\"100%\"><b>" + WebUtility.HtmlEncode(playlistEntry.Text) + "</b></td></tr>");
                break;

              case PlaylistEntryType.SectionTitle:

                // As in the other formats, a double rule comes before a section title unless the
                // previous entry was also one, and one always follows it.
                if (rowPlaylistEntryType != PlaylistEntryType.SectionTitle)
                {
                  file.WriteLine("<tr><td colspan=\"100%\"><hr style=\"border: double; \"></td></tr>");
                }

                file.WriteLine("<tr><td align=\"center\" colspan=\"100%\"><b>" + WebUtility.HtmlEncode(playlistEntry.Text) + "</b></td></tr>");
                file.WriteLine("<tr><td colspan=\"100%\"><hr style=\"border: double; \"></td></tr>");
                break;
            }

            rowPlaylistEntryType = playlistEntry.Type;
          }

          file.WriteLine("</tbody>");
          file.WriteLine("</table>");
          file.WriteLine("</body>");
          file.WriteLine("</html>");

          file.Close();
        }
      }
      catch (Exception e)
      {
        CustomDialogBox c1 = new CustomDialogBox("Create Playlist Print File Failed", CustomDialogButton.OK, "Creation of file " + fileName + " failed.", e.Message);
        c1.ShowDialog();
      }
    }


    /// <summary>
    /// Save the playlist as a comma delimited (csv) file.
    /// </summary>
    private void SaveAsCsv(string fileName)
    {
      // Writes one quoted CSV line for the headings and one per dance entry; the switch handles
      // only Dance, so separators, text strings and section titles are not exported. Figure
      // columns appear in the header and the rows under the same conditions, keeping the field
      // counts equal.
      try
      {
        using (StreamWriter file = new StreamWriter(fileName))
        {
          string playlistEntry = "";
          playlistEntry = "\"" + PrintPlaylistWindow.DanceNameColumnText + "\",\"" + PrintPlaylistWindow.RhythmColumnText + "\",\"" + PrintPlaylistWindow.PhaseColumnText + "\",\"" + PrintPlaylistWindow.ChoreographerColumnText;
          if (this.IncludePlusFigures)
          {
            playlistEntry += "\",\"" + PrintPlaylistWindow.PlusFiguresColumnText;
          }
          if (this.IncludeNotableFigures)
          {
            playlistEntry += "\",\"" + PrintPlaylistWindow.NotableFiguresColumnText;
          }
          playlistEntry += "\"";
          file.WriteLine(playlistEntry);

          foreach (PlaylistEntry d in this.DanceList)
          {
            switch (d.Type)
            {
              case PlaylistEntryType.Dance:

                string dance = d.Dance.Name;
                if (d.IsTeach)
                {
                  dance += PrintPlaylistWindow.DanceTeachText;
                }
                else if (d.IsReview)
                {
                  dance += PrintPlaylistWindow.DanceReviewText;
                }
                else if (d.IsDemo)
                {
                  dance += PrintPlaylistWindow.DanceDemoText;
                }
                // A quote within a field is written twice
                playlistEntry = "\"" + dance.Replace("\"", "\"\"") + "\",\"" + d.Dance.Rhythm.Replace("\"", "\"\"") + "\",\"" + d.Dance.Phase + "\",\"" + d.Dance.Choreographer.Replace("\"", "\"\"");
                if (this.IncludePlusFigures)
                {
                  playlistEntry += "\",\"" + d.Dance.PlusFigures.Replace("\"", "\"\"");
                }
                if (this.IncludeNotableFigures)
                {
                  playlistEntry += "\",\"" + d.Dance.NotableFigures.Replace("\"", "\"\"");
                }
                playlistEntry += "\"";

                file.WriteLine(playlistEntry);

                break;
            }
          }

          file.Close();
        }
      }
      catch (Exception e)
      {
        CustomDialogBox c1 = new CustomDialogBox("Create Playlist Print File Failed", CustomDialogButton.OK, "Creation of file " + fileName + " failed.", e.Message);
        c1.ShowDialog();
      }
    }


    /// <summary>
    /// Invoked after window is closed.
    /// </summary>
    /// <remarks>
    /// Update configurations, free resources.
    /// </remarks>
    private void PrintPlaylistWindow_Closed(object sender, EventArgs e)
    {
      // Saves the window configuration and the three print choices, which the next constructor and
      // LoadView read back.
      this.WindowConfiguration.Save();

      this.Settings.SetValue("PrintPlaylistWindow", "PageOrientation", this.PageOrientation.Description());
      this.Settings.SetValue("PrintPlaylistWindow", "IncludePlusFigures", this.IncludePlusFigures);
      this.Settings.SetValue("PrintPlaylistWindow", "IncludeNotableFigures", this.IncludeNotableFigures);

      // Handlers are removed so the playlist entries and the view no longer call back into this
      // closed window.
      if (this.DanceList != null)
      {
        foreach (PlaylistEntry d in this.DanceList)
        {
          d.PropertyChanged -= this.PlaylistEntryPropertyChanged;
        }
      }
      this.DanceList.CollectionChanged -= this.DanceList_CollectionChanged;

      // The temp XPS file is removed once the preview is no longer needed.
      if (this.XpsDocumentTempFile != null)
      {
        Utility.RemoveFile(this.XpsDocumentTempFile);
      }

      Log.Information("PrintPlaylistWindow: Closed");
    }
  }
}
