/*
 * Loads four flow documents from XAML files in the application base directory and exposes each
 * through a getter, all work happening in the constructor. Only the parameters document is changed
 * after loading: its table named "table" supplies a cell style and a row style, and a generated
 * row group is appended. That group lists the main window's parameters, grouped by destination
 * with the Extended flag cleared. Each group has a six-column header row followed by one row per
 * parameter, so the main window and its view model must exist before this class is constructed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using SMI2.Properties;

namespace SMI2
{
    /// <summary>
    /// Представление с информацией о параметрах.
    /// </summary>
    public class BrirerenParametersInfoViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Представляет стиль для ячейки.
        /// </summary>
        private readonly Style cellStyle;

        /// <summary>
        /// Таблица с параметрами.
        /// </summary>
        private FlowDocument tableParameters;

        /// <summary>
        /// Таблица с состояниями байта.
        /// </summary>
        private FlowDocument byteStatusTable;

        /// <summary>
        /// Таблица с сетевыми ошибками.
        /// </summary>
        private FlowDocument networkErrorsTable;

        /// <summary>
        /// Таблица с сегментами.
        /// </summary>
        private FlowDocument segmentsTable;

        #endregion Fields

        #region Property
        
        /// <summary>
        /// Получает таблицу с сегментами.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024", Justification = "Modified.")]
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Modified.")]
        public FlowDocument TableSegments
        {
            get
            {
                // The getters return whatever the constructor stored, which is null when the
                // file's root element is not a FlowDocument.
                return segmentsTable;
            }
        }

        /// <summary>
        /// Получает таблицу с сетевыми ошибками.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024", Justification = "Modified.")]
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Modified.")]
        public FlowDocument TableNetworkErrors
        {
            get
            {
                return networkErrorsTable;
            }
        }

        /// <summary>
        /// Получает таблицу с состоянием байтов.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024", Justification = "Modified.")]
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Modified.")]
        public FlowDocument TableByteStatus
        {
            get
            {
                return byteStatusTable;
            }
        }

        /// <summary>
        /// Получает таблицу с параметрами.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024", Justification = "Modified.")]
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Modified.")]
        public FlowDocument TableParameters
        {
            get
            {
                return tableParameters;
            }
        }

        #endregion Property

        #region Constructor

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BrirerenParametersInfoViewModel"/>.
        /// </summary>
        public BrirerenParametersInfoViewModel()
        {
            // Each stream is disposed as soon as its document is parsed. A missing or unparsable
            // file throws out of the constructor, because nothing here catches it.
            using (FileStream fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.TableParametersXaml)))
            {
                tableParameters = XamlReader.Load(fs) as FlowDocument;

                // Row generation runs only for a FlowDocument root. The other three documents are
                // shown exactly as loaded.
                if (tableParameters != null)
                {
                    // The document must contain a Table whose name is "table"; if none is found,
                    // table is null and the following lines cannot run.
                    var table = LogicalTreeHelper.FindLogicalNode(tableParameters, "table") as Table;
                    // cellStyle is readonly, so it can only be set here. It must be read before
                    // GenerateRows, because GenerateRow applies it to every cell; it stays null
                    // when the resource or the document is missing.
                    cellStyle = (Style)table.TryFindResource("cellStyle");

                    // The group is appended after any row groups already in the XAML, so header
                    // rows written in the file stay above the generated data.
                    table.RowGroups.Add(GenerateRows(table));
                }
            }

            using (FileStream fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.ByteStatusXaml)))
            {
                byteStatusTable = XamlReader.Load(fs) as FlowDocument;
            }

            using (FileStream fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.NetworkErrorsXaml)))
            {
                networkErrorsTable = XamlReader.Load(fs) as FlowDocument;
            }

            using (FileStream fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.SegmentsXaml)))
            {
                segmentsTable = XamlReader.Load(fs) as FlowDocument;
            }
        }

        #endregion Constructor

        /// <summary>
        /// The table is used only to look up resources. Rows come from GetAllParameters, which
        /// leaves out parameters flagged with PortSetting, and groups appear in the order their
        /// first member is enumerated.
        /// </summary>
        private TableRowGroup GenerateRows(FrameworkContentElement table)
        {
            // A direct cast, so a main window of another type throws InvalidCastException.
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

            TableRowGroup trg = new TableRowGroup();
            trg.Style = (Style)table.TryFindResource("dataRowStyle");

            // Группируем по типу назначения.
            var groupParameters = mainWindow.ViewModel.ParameterList.GetAllParameters().GroupBy(item => item.DestinationType & ~TypeToDestination.Extended);
            // Grouping clears Extended, so bPS, flagged Network | Extended, shares the Network
            // group with plain Network parameters.
            foreach (var item in groupParameters)
            {
                TableRow tr = new TableRow();
                // A single named flag gives its name, for example "Network"; a combination gives
                // text such as "Worker, Network". No field has that name, so the raw text becomes
                // the heading.
                var key = item.Key.ToString();
                var field = typeof(TypeToDestination).GetField(key);
                if (field != null)
                {
                    // When the enum field carries a Description attribute, that text replaces the
                    // field name as the group heading.
                    var destinationAttribute = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
                    if (destinationAttribute != null)
                        key = destinationAttribute.Description;
                }

                // Заголовок.
                tr.Cells.Add(new TableCell(new Paragraph(new Run(key))) { ColumnSpan = 6, Background = (Brush)Application.Current.TryFindResource("MouseOverBrush"), Style = cellStyle, Padding = new Thickness(10), BorderThickness = new Thickness(1, 0, 1, 1), BorderBrush = (Brush)Application.Current.TryFindResource("DarkBrush") });
                // The header spans six columns, matching the six cells GenerateRow builds for each
                // parameter.
                trg.Rows.Add(tr);

                // Параметры.
                foreach (var parameter in item)
                {
                    // Parameters inside a group keep the dictionary's enumeration order.
                    trg.Rows.Add(GenerateRow(parameter));
                }
            }

            return trg;
        }

        /// <summary>
        /// Only the first cell draws a left border, and every cell draws right and bottom borders,
        /// so neighbouring cells never double a line.
        /// </summary>
        private TableRow GenerateRow(Parameter p)
        {
            // The fourth cell gets the Ok.png URI only for writable parameters; read-only
            // parameters pass null to the image factory.
            return new TableRow()
            {
                Cells =
                {
                    new TableCell(new Paragraph(new Run(p.Name))) { Style = cellStyle, BorderThickness = new Thickness(1, 0, 1, 1) },
                    new TableCell(new Paragraph(new Run(p.Register))) { Style = cellStyle, TextAlignment = TextAlignment.Center, BorderThickness = new Thickness(0, 0, 1, 1) },
                    new TableCell(new Paragraph(new Run(p.FullName))) { Style = cellStyle, TextAlignment = TextAlignment.Left, BorderThickness = new Thickness(0, 0, 1, 1) },
                    new TableCell(new BlockUIContainer(ImageBlockFactory.Create(p.IsReadOnly ? null : "pack://application:,,,/Resources/Ok.png"))) { Style = cellStyle, TextAlignment = TextAlignment.Center, BorderThickness = new Thickness(0, 0, 1, 1) },
                    new TableCell(new Paragraph(new Run(GetTypeParameter(p)))) { Style = cellStyle, TextAlignment = TextAlignment.Center, BorderThickness = new Thickness(0, 0, 1, 1) },
                    new TableCell(new Paragraph(new Run(p.Description))) { Style = cellStyle, TextAlignment = TextAlignment.Left, BorderThickness = new Thickness(0, 0, 1, 1) },
                }
            };
        }

        /// <summary>
        /// The checks run in a fixed order. Enum parameters show "Byte", the type name of byte. dev
        /// and ver (any case) show fixed char arrays. Otherwise the type's Description text is
        /// used, and failing that its simple name. For example, "ver" of type string gives
        /// "Char[4]", and an int parameter without a description gives "Int32".
        /// </summary>
        private static string GetTypeParameter(Parameter p)
        {
            if (p.IsEnums)
                return typeof(byte).Name;

            // Для параметров Dev и Ver заранее прописаны типы, вместо CHAR.
            // CHAR8 - char[8] и CHAR4 - char[4].
            if (string.Equals((p.Name), "dev", StringComparison.InvariantCultureIgnoreCase))
                return "Char[8]";
            if (string.Equals((p.Name), "ver", StringComparison.InvariantCultureIgnoreCase))
                return "Char[4]";
            // TypeParameter must be non-null here; the attribute lookup returns null when the type
            // has no Description.
            var tdc = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(p.TypeParameter, typeof(System.ComponentModel.DescriptionAttribute));
            if (tdc != null)
                return tdc.Description;
            return p.TypeParameter.Name;
        }
    }
}
