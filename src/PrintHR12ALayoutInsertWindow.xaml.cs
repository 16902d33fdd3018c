using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DanceWizard.RemoteControl;
using DanceWizard.RemoteControl.X10;
using Serilog;

namespace DanceWizard
{
    // Shows and prints the paper insert of an X10 HR12A PalmPad remote for a code set: beside each
    // button, the command that the code set runs for it. The HR12A has an On and an Off button for
    // each of the 8 unit codes of the selected range, and a Bright and a Dim button below them.

    public partial class PrintHR12ALayoutInsertWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged implementation

        // Window properties

        public WindowConfiguration WindowConfiguration { get; set; }

        // The code set whose insert is printed
        public X10CommandProcessor Processor { get; private set; }

        public string WindowTitle
        {
            get { return "HR12A Layout Insert - " + Processor.Name; }
        }

        // Commands

        public OperationCommand PrintLayoutInsertCommand { get; private set; }
        public OperationCommand CloseWindowCommand { get; private set; }

        const string PrintDescription = "DanceWizard HR12A Layout Insert";

        #region Initialization and Cleanup

        public PrintHR12ALayoutInsertWindow(X10CommandProcessor processor)
        {
            InitializeComponent();

            this.Processor = processor;

            this.Closed += new System.EventHandler(PrintHR12ALayoutInsertWindow_Closed);
            Log.Information("PrintHR12ALayoutInsertWindow: Opened {@Processor}", processor);

            this.WindowConfiguration = new WindowConfiguration("PrintHR12ALayoutInsertWindow", 500, 650, double.NaN, double.NaN, WindowState.Normal);

            PrintLayoutInsertCommand = new OperationCommand(PrintLayoutInsert, o => true);
            CloseWindowCommand = new OperationCommand(CloseWindow, o => true);

            // The document on the screen; a document can be shown in only one place, so a new one is printed
            InsertDocumentViewer.Document = CreateLayoutInsertDocument();

            // Last, once the properties that the XAML binds are set
            this.DataContext = this;
        }

        private void PrintHR12ALayoutInsertWindow_Closed(object sender, EventArgs e)
        {
            this.WindowConfiguration.Save();
            Log.Information("PrintHR12ALayoutInsertWindow: Closed");
        }

        #endregion // Initialization and Cleanup

        #region Layout

        //==  CreateLayoutInsertDocument  ==========================================
        /// <summary> The insert: title, code set, and a table laid out like the buttons of the remote </summary>
        //===========================================================================
        private FlowDocument CreateLayoutInsertDocument()
        {
            FlowDocument document = new FlowDocument();
            document.FontFamily = new FontFamily("Arial");
            document.FontSize = 12;
            document.PagePadding = new Thickness(48);

            Paragraph paragraph = new Paragraph(new Run(Processor.Name));
            paragraph.FontSize = 16;
            paragraph.FontWeight = FontWeights.Bold;
            paragraph.Margin = new Thickness(0, 0, 0, 4);
            document.Blocks.Add(paragraph);

            paragraph = new Paragraph(new Run("HR12A PalmPad - House Code " + Processor.HouseCode + ", Units " + Processor.UnitCodeRange.ToString()));
            paragraph.Margin = new Thickness(0, 0, 0, 12);
            document.Blocks.Add(paragraph);

            // On command, unit number, Off command
            Table table = new Table();
            table.CellSpacing = 0;
            table.BorderBrush = Brushes.Black;
            table.BorderThickness = new Thickness(1);
            table.Columns.Add(new TableColumn() { Width = new GridLength(120) });
            table.Columns.Add(new TableColumn() { Width = new GridLength(50) });
            table.Columns.Add(new TableColumn() { Width = new GridLength(120) });

            TableRowGroup rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            TableRow headerRow = new TableRow();
            headerRow.FontWeight = FontWeights.Bold;
            headerRow.Cells.Add(CreateCell("On"));
            headerRow.Cells.Add(CreateCell(""));
            headerRow.Cells.Add(CreateCell("Off"));
            rowGroup.Rows.Add(headerRow);

            for (int index = 0; index < 8; index++)
            {
                TableRow row = new TableRow();
                row.Cells.Add(CreateCell(InsertText(RemoteButton.A1 + index)));
                row.Cells.Add(CreateCell((Processor.UnitCodeRange.Minimum + index).ToString()));
                row.Cells.Add(CreateCell(InsertText(RemoteButton.B1 + index)));
                rowGroup.Rows.Add(row);
            }

            TableRow brightDimRow = new TableRow();
            brightDimRow.Cells.Add(CreateCell(InsertText(RemoteButton.Up)));
            brightDimRow.Cells.Add(CreateCell(""));
            brightDimRow.Cells.Add(CreateCell(InsertText(RemoteButton.Down)));
            rowGroup.Rows.Add(brightDimRow);

            document.Blocks.Add(table);

            return document;
        } //========================================== CreateLayoutInsertDocument ===

        // The text printed beside a button: the printable text of the command bound to it
        private string InsertText(RemoteButton button)
        {
            return Processor.CommandBindings[(int)button].PrintableInsertText;
        }

        private static TableCell CreateCell(string text)
        {
            Paragraph paragraph = new Paragraph(new Run(text));
            paragraph.TextAlignment = TextAlignment.Center;
            paragraph.Margin = new Thickness(0);

            TableCell cell = new TableCell(paragraph);
            cell.BorderBrush = Brushes.Black;
            cell.BorderThickness = new Thickness(0.5);
            cell.Padding = new Thickness(4, 8, 4, 8);
            return cell;
        }

        #endregion // Layout

        #region Command Handling

        //==  PrintLayoutInsert  ===================================================
        /// <summary> Print the insert on the printer the user chooses </summary>
        //===========================================================================
        private void PrintLayoutInsert(object source)
        {
            PrintDialog printDialog = new PrintDialog();

            if (printDialog.ShowDialog() == true)
            {
                FlowDocument document = CreateLayoutInsertDocument();
                document.PageWidth = printDialog.PrintableAreaWidth;
                document.PageHeight = printDialog.PrintableAreaHeight;
                document.ColumnWidth = printDialog.PrintableAreaWidth;

                Log.Information("PrintHR12ALayoutInsertWindow: Print {@Processor}", Processor);
                printDialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, PrintDescription);
            }
        } //=================================================== PrintLayoutInsert ===

        private void CloseWindow(object source)
        {
            Close();
        }

        #endregion // Command Handling
    }
}
