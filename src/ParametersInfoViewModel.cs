/*
 * Builds four FlowDocuments from XAML files next to the executable, using file names from
 * Properties.Resources. In the parameters document it finds the Table named "table", takes its
 * cellStyle and appends a generated row group. For each destination group there is a header row
 * spanning six columns, then one six-cell row per parameter. The byte status, network errors and
 * segments documents are loaded unchanged. The constructor reads the parameter list from the main
 * window's view model, so that window must already exist.
 */
namespace SMI2
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    public class ParametersInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from the table's resources and applied to every generated cell, so it must be set
        /// before GenerateRows runs.
        /// </summary>
        private readonly Style cellStyle;

        private FlowDocument tableParameters;

        private FlowDocument byteStatusTable;
        private FlowDocument networkErrorsTable;
        private FlowDocument segmentsTable;

        public FlowDocument TableSegments => this.segmentsTable;

        public FlowDocument TableNetworkErrors => this.networkErrorsTable;

        public FlowDocument TableByteStatus => this.byteStatusTable;

        public FlowDocument TableParameters => this.tableParameters;

        public ParametersInfoViewModel()
        {
            // File.OpenRead throws when the file is missing, and the exception leaves the
            // constructor.
            using (var fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Resources.TableParametersXaml)))
            {
                this.tableParameters = XamlReader.Load(fs) as FlowDocument;
                // A file whose root is not a FlowDocument gives null here, and no rows are
                // generated.
                if (this.tableParameters != null)
                {
                    var table = LogicalTreeHelper.FindLogicalNode(this.tableParameters, "table") as Table;
                    this.cellStyle = (Style)table.TryFindResource("cellStyle");

                    table.RowGroups.Add(this.GenerateRows(table));
                }
            }

            using (var fs1 = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Resources.ByteStatusXaml)))
            {
                this.byteStatusTable = XamlReader.Load(fs1) as FlowDocument;
            }

            using (var fs2 = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Resources.NetworkErrorsXaml)))
            {
                this.networkErrorsTable = XamlReader.Load(fs2) as FlowDocument;
            }

            using (var fs3 = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Resources.SegmentsXaml)))
            {
                this.segmentsTable = XamlReader.Load(fs3) as FlowDocument;
            }
        }




        private TableRowGroup GenerateRows(Table table)
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            var rg = new TableRowGroup();
            rg.Style = (Style)table.TryFindResource("dataRowStyle");
            // Masking out Extended puts extended and ordinary parameters with the same destination
            // into one group. GroupBy keeps groups in the order their keys first appear.
            var group = mainWindow.ViewModel.ParameterList.GetAllParameters().GroupBy(item => item.DestinationType & ~TypeToDestination.Extended);

            foreach (var item in group)
            {
                    var row = new TableRow();
                    var dest = item.Key.ToString();

                    // A key that is not a single named enum member has no matching field, so its
                    // ToString text is shown as is.
                    var field = typeof(TypeToDestination).GetField(dest);
                    if (field != null)
                    {
                        var attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                        if (attribute != null)
                            dest = attribute.Description;
                    }
                    // ColumnSpan 6 matches the six cells GenerateRow adds to each parameter row.
                    row.Cells.Add(new TableCell(new Paragraph(new Run(dest))) { ColumnSpan = 6, Background = (Brush)Application.Current.TryFindResource("MouseOverBrush"), Style = this.cellStyle, Padding = new Thickness(10), BorderThickness = new Thickness(1, 0, 1, 1), BorderBrush = (Brush)Application.Current.TryFindResource("DarkBrush") });
                    rg.Rows.Add(row);
                    foreach (var p in item)
                    {
                        rg.Rows.Add(this.GenerateRow(p));
                    }
            }
            return rg;
        }

        private TableRow GenerateRow(Parameter p)
        {
            TableRow rw = new TableRow();
            // Only the first cell draws a left border; the others draw right and bottom only, so
            // shared edges are not doubled.
            rw.Cells.Add(new TableCell(new Paragraph(new Run(p.Name))) { Style = this.cellStyle, BorderThickness = new Thickness(1, 0, 1, 1) });
            rw.Cells.Add(new TableCell(new Paragraph(new Run(p.Register))) { Style = this.cellStyle, BorderThickness = new Thickness(0, 0, 1, 1) });
            rw.Cells.Add(new TableCell(new Paragraph(new Run(p.FullName))) { Style = this.cellStyle, TextAlignment = TextAlignment.Left, BorderThickness = new Thickness(0, 0, 1, 1) });
            // Read-only parameters get an empty image, so the writable column keeps its place.
            Image image = new Image();
            if (!p.IsReadOnly)
            {
                image.Stretch = Stretch.None;
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                // The pack URI points to Ok.png built into the application's resources.
                logo.UriSource = new Uri(@"pack://application:,,,/Resources/Ok.png", UriKind.RelativeOrAbsolute);
                logo.EndInit();
                image.Source = logo;
            }

            rw.Cells.Add(new TableCell(new BlockUIContainer(image)) { Style = this.cellStyle, TextAlignment = TextAlignment.Center, BorderThickness = new Thickness(0, 0, 1, 1) });
            // Cell order: name, register, full name, writable mark, type, description.
            rw.Cells.Add(new TableCell(new Paragraph(new Run(GetTypeParameter(p)))) { Style = this.cellStyle, TextAlignment = TextAlignment.Center, BorderThickness = new Thickness(0, 0, 1, 1) });

            rw.Cells.Add(new TableCell(new Paragraph(new Run(p.Description))) { Style = this.cellStyle, TextAlignment = TextAlignment.Left, BorderThickness = new Thickness(0, 0, 1, 1) });
            
            return rw;
        }

        /// <summary>
        /// Enum parameters show as Byte, and the names dev and ver get fixed char array sizes.
        /// Otherwise a Description attribute on the type is used, and failing that the CLR type
        /// name, for example "UInt16".
        /// </summary>
        private static string GetTypeParameter(Parameter p)
        {
            if (p.IsEnums)
            {
                return typeof(Byte).Name;
            }

            if (String.Equals(p.Name, "dev", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Char[8]";
            }

            if (String.Equals(p.Name, "ver", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Char[4]";
            }

            var attribute = Attribute.GetCustomAttribute(p.TypeParameter, typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attribute != null)
                return attribute.Description;

            return p.TypeParameter.Name;

        }
    }
}
