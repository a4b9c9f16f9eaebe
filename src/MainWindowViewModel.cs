/*
 * Drives the configuration window. It keeps the document state for a set of converter parameters
 * (new, open, and save to a binary file) and runs read, write and connection-check exchanges with
 * the device on a background thread. Every exchange goes through Transaction, which holds
 * lockObject, opens the port, runs a ReadWriteOperation delegate and closes the port. Progress
 * reaches the UI by dispatching the shared progressInc delegate onto the dispatcher.
 * AsyncOperationIO and OnCheckConnection each install their own progressInc handler before
 * starting the work. IsModified and FileDocument together drive the window title and whether
 * saving is offered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using Application = System.Windows.Application;

namespace SMI2
{
    /// <summary>
    /// Модель представления окна конфигурирования преобразователя.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Делегат метода ввода-вывода.
        /// </summary>
        /// <param name="parameters">Параметры.</param>
        public delegate void ReadWriteOperation(IEnumerable<Parameter> parameters);
        /// <summary>
        /// Делегат метода, отображающего текущий взятых с устройства.
        /// </summary>
        /// <param name="incrementProgress">Признак того, что следует увеличить прогресс выполнения.</param>
        /// <param name="image">Изображение.</param>
        /// <param name="text">Текст.</param>
        /// <param name="description">Описание.</param>
        public delegate void StateAsyncOperation(bool incrementProgress, string image, string text, string description);
        /// <summary>
        /// Коллекция элементов панели ввода-выводв.
        /// </summary>
        private ObservableCollection<ItemToolbar> toolbarButtons;
        /// <summary>
        /// Коллекция узлов дерева с параметрами.
        /// </summary>
        private ObservableCollection<TreeViewItemEx> treeViewItems;
        /// <summary>
        /// Представляет делегат метода, отображающего текущий взятых с устройства.
        /// </summary>
        private StateAsyncOperation progressInc = null;
        /// <summary>
        /// Текущий статус.
        /// </summary>
        private string statusMessage = null;
        /// <summary>
        /// Объект синхронизации транзакций обмена данными.
        /// </summary>
        private Object lockObject = new Object();

        /// <summary>
        /// Текст заголовка окна.
        /// </summary>
        public string TitleWindow
        {
            get
            {
                string appTitle = Properties.Resources.AppTitle;
                // With no file, the title is just the application name. Otherwise the path is
                // appended after " - ", and a trailing asterisk marks unsaved changes: a modified
                // cfg.smi2 gives the name, " - cfg.smi2" and "*".
                return string.IsNullOrEmpty(FileDocument) 
                    ? appTitle 
                    : appTitle + " - " + FileDocument + (IsModified ? "*" : string.Empty);
            }
        }
        /// <summary>
        /// Полный путь к файлу документа.
        /// </summary>
        public string FileDocument { get; private set; }

        // Вспомогательные свойства-команды
        /// <summary>
        /// Вспомогательее свойство-команда: Создать документ.
        /// </summary>
        public ICommand CommandNew { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Открыть документ.
        /// </summary>
        public ICommand CommandOpen { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Сохранить документ.
        /// </summary>
        public ICommand CommandSave { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Сохранить документ как...
        /// </summary>
        public ICommand CommandSaveAs { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Выйти из приложения.
        /// </summary>
        public ICommand CommandExit { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Считать параметры с устройства.
        /// </summary>
        public ICommand CommandReading { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Записать параметры в устройство.
        /// </summary>
        public ICommand CommandWriting { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Проверить состояние коммуникаций.
        /// </summary>
        public ICommand CommandCheckConnection { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: О программе.
        /// </summary>
        public ICommand CommandAbout { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Доступные порты.
        /// </summary>
        public ICommand CommandPortSetting { get; private set; }
        /// <summary>
        /// Вспомогательее свойство-команда: Создать описание параметров.
        /// </summary>
        public ICommand CommandParametersInfo { get; private set; }
        
        /// <summary>
        /// Коллекция параметров конфигурации преобразователя.
        /// </summary>
        public IEnumerable<Parameter> AllParameters
        {
            get 
            {
                // Built once on first access and reused, so every later caller, including the read
                // and write toolbar buttons, gets the same sequence object.
                if (allParameters == null)
                    allParameters = ParameterList.GetAllParameters();

                return allParameters;
            }
        }
        /// <summary>
        /// Признак того, что документ был изменен.
        /// </summary>
        internal bool IsModified
        {
            get { return isModified; }
            set
            {
                // Returning on an unchanged value avoids raising a title notification for nothing.
                if (isModified == value)
                    return;

                isModified = value;
                // The title depends on this flag through its asterisk, so it is refreshed on every
                // real change.
                OnPropertyChanged(() => TitleWindow);
            }
        }
        /// <summary>
        /// Признак того, что следует создать новый документ (true) или сохранить в существующий.
        /// </summary>
        private bool IsNewDocument { get; set; }
        /// <summary>
        /// Коллекция элементов панели ввода-выводв.
        /// </summary>
        public ObservableCollection<ItemToolbar> ToolbarButtons
        {
            get
            {
                // Created lazily on first access after construction, by which time the constructor
                // has assigned every command, so each button receives a non-null command.
                if (toolbarButtons == null)
                {
                    // The read and write buttons get AllParameters as their last argument, the
                    // same collection type that OnReadingParameters and OnWritingParameters cast
                    // their command parameter to; the file buttons pass null.
                    toolbarButtons = new ObservableCollection<ItemToolbar>(new ItemToolbar[] 
                    {
                        new ToolbarButtonEx("../Resources/newFileSmall.png", "../Resources/newFile.png", Properties.Resources.String23, Properties.Resources.String58, CommandNew, null),
                        new ToolbarButtonEx("../Resources/openFile1.png", "../Resources/openFileLarge.png", Properties.Resources.String24, Properties.Resources.String59, CommandOpen, null),
                        new ToolbarButtonEx("../Resources/save.png", "../Resources/saveLarge.png", Properties.Resources.String25, Properties.Resources.String60, CommandSave, null),
                        new SeparatorEx(),
                        new ToolbarButtonEx("../Resources/readingSmall.png", "../Resources/reading.png", Properties.Resources.String61, Properties.Resources.String29, CommandReading, AllParameters),
                        new ToolbarButtonEx("../Resources/writingSmall.png", "../Resources/writing.png", Properties.Resources.String62, Properties.Resources.String30, CommandWriting, AllParameters),
                    });
                }

                return toolbarButtons;
            }
        }
        /// <summary>
        /// Коллекция узлов дерева с параметрами.
        /// </summary>
        public ObservableCollection<TreeViewItemEx> TreeViewItems
        {
            get
            {
                // The three pages and their tree nodes are built only once, on first access;
                // Dispose later walks these same nodes to release each page's view model.
                if (treeViewItems == null)
                {
                    // Each page is filled with one parameter group taken from the matching
                    // ParameterList getter, and the same group is handed to its tree node below.
                    var pageParameterListNet = new PageParameterList();
                    var netParameters = ParameterList.GetNetParameters();
                    pageParameterListNet.ViewModel.ShowParameterList(netParameters, true);

                    var pageParameterListWorker = new PageParameterList();
                    var workerParameters = ParameterList.GetWorkerParameters();
                    pageParameterListWorker.ViewModel.ShowParameterList(workerParameters, true);

                    var pageParameterListVariable = new PageParameterList();
                    var variableParameters = ParameterList.GetVariableParameters();
                    pageParameterListVariable.ViewModel.ShowParameterList(variableParameters, true);

                    treeViewItems = new ObservableCollection<TreeViewItemEx>(new TreeViewItemEx[] 
                    {
                        new TreeViewItemEx(Properties.Resources.String1, pageParameterListNet, Properties.Resources.String2, "../Resources/port32.png", Properties.Resources.String63, netParameters),
                        new TreeViewItemEx(Properties.Resources.String3, pageParameterListWorker, Properties.Resources.String107, "../Resources/edit.png", Properties.Resources.String64, workerParameters),
                        new TreeViewItemEx(Properties.Resources.String5, pageParameterListVariable, Properties.Resources.String6, "../Resources/indicator.png", Properties.Resources.String65, variableParameters),
                    });

                    // Every node shares the window's read and write commands, so reading or
                    // writing from a node goes through the same handlers as the toolbar.
                    foreach (var item in treeViewItems)
                    {
                        item.CommandRead = CommandReading;
                        item.CommandWrite = CommandWriting;
                    }
                }

                return treeViewItems;
            }
        }
        /// <summary>
        /// Вызывается при применении изменордного ввода.
        /// </summary>
        /// <param name="sender">Объект, инициирующий событие.</param>
        /// <param name="e">Аргументы.</param>
        private void OnAplyWrited(object sender, EventArgs e)
        {
            // The comparison and follow-up write are queued onto the UI dispatcher, so the handler
            // returns at once whichever thread raised the event.
            Application.Current.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                // Each row pairs a parameter (left) with its underscore-prefixed counterpart
                // (right); the loop copies left into right where they differ.
                Parameter[,] settingPairs = new Parameter[,]
                {
                    { ParameterList["bps"], ParameterList["_bps"]},
                    { ParameterList["Len"], ParameterList["_Len"]},
                    { ParameterList["PrtY"], ParameterList["_PrtY"]},
                    { ParameterList["Sbit"], ParameterList["_Sbit"]},
                    { ParameterList["Addr"], ParameterList["_Addr"]}
                };

                bool isChanged = false;
                for (int i = 0; i < settingPairs.GetLength(0); i++)
                {
                    // Ordinal comparison, so only an exact textual difference counts as a change
                    // and matching pairs are left untouched.
                    if (string.Equals(settingPairs[i, 0].Value, settingPairs[i, 1].Value, StringComparison.Ordinal))
                        continue;

                    // Example: if bps holds "9600" and _bps holds "19200", _bps becomes "9600" and
                    // isChanged is set; if all five pairs match, it stays false.
                    settingPairs[i, 1].Value = settingPairs[i, 0].Value;
                    isChanged = true;
                }

                // The port setting parameters are sent to the device once, after all pairs are
                // copied, and only when at least one pair differed.
                if (isChanged)
                    PortSettingViewModel.SetParametersToDevice(this, new List<Parameter>(ParameterList.GetPortSettingParameters()));
            }));
        }
        /// <summary>
        /// Версия ПО модуля.
        /// </summary>
        public string StatusVer
        {
            get { return statusVer; }
            set
            {
                // Culture-sensitive comparison; an equal value raises no change notification.
                if (string.Equals(statusVer, value, StringComparison.CurrentCulture))
                    return;

                statusVer = value;
                OnPropertyChanged(() => StatusVer);
            }
        }
        /// <summary>
        /// Наименование и версия аппаратуры модуля.
        /// </summary>
        public string StatusDev
        {
            get { return statusDev; }
            set
            {
                if (string.Equals(statusDev, value, StringComparison.CurrentCulture))
                    return;

                statusDev = value;
                OnPropertyChanged(() => StatusDev);
            }
        }
        /// <summary>
        /// Текущий статус.
        /// </summary>
        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                // Same rule as the other status properties: only a different string notifies the
                // view.
                if (string.Equals(statusMessage, value, StringComparison.CurrentCulture))
                    return;

                statusMessage = value;
                OnPropertyChanged(() => StatusMessage);
            }
        }
        /// <summary>
        /// Признак того, что дополнительные окна (открытые параллельно главному) будут закрываться после завершения операции ввода-вывода автоматически.
        /// </summary>
        public bool IsAutoClose { get; set; }
        /// <summary>
        /// Представляет модуль преобразователя.
        /// </summary>
        public Device Device { get; private set; }
        /// <summary>
        /// Коллекция параметров конфигурации преобразователя.
        /// </summary>
        internal Parameters ParameterList
        {
            get { return parameterList; }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public MainWindowViewModel()
        {
            // A fresh view model starts as a new document, so the first Save asks for a file name.
            IsNewDocument = true;

            // IsAutoClose is set before any command exists that could start an operation depending
            // on it.
            LoadSettingFromRegistry();
            
            CommandNew = new BaseCommand(param => OnNewDocument(), null);
            CommandOpen = new BaseCommand(param => OnOpenDocument(), null);
            // Save and Save As are enabled only while the document has unsaved changes.
            CommandSave = new BaseCommand(param => OnSaveDocument(), param => CanSaveDocument());
            CommandSaveAs = new BaseCommand(param => OnSaveAsDocument(), param => CanSaveDocument());
            CommandExit = new BaseCommand(param => Application.Current.MainWindow.Close(), null);
            // The command parameter is cast directly to Window and used as the owner of the About
            // dialog.
            CommandAbout = new BaseCommand(param => { var about = new About((Window)param); about.ShowDialog(); }, null);
            // Reading and writing receive the parameter collection as the command parameter; it is
            // cast and filtered in their handlers.
            CommandReading = new BaseCommand(param => OnReadingParameters(param), null);
            CommandWriting = new BaseCommand(param => OnWritingParameters(param), null);
            CommandPortSetting = new BaseCommand(param => OnPortSetting(), null);
            CommandCheckConnection = new BaseCommand(param => OnCheckConnection(), null);
            CommandParametersInfo = new BaseCommand(param => GenerateParametersInfo(), null);

            // Device is built from the single Parameters instance held in parameterList, the same
            // one the document and status code use.
            Device = new Device(ParameterList);
            // A confirmed write of Aply brings the program's port settings in line with the
            // module's new network settings.
            ParameterList["Aply"].Writed += OnAplyWrited;

            // The dev and ver parameters are wrapped in view models kept in hiddenParameters,
            // which Dispose walks to release each one.
            hiddenParameters = new List<ParameterViewModel>(new ParameterViewModel[] 
            {
                new ParameterViewModel(ParameterList["dev"]),
                new ParameterViewModel(ParameterList["ver"]),
            });
        }
        /// <summary>
        /// Вызывается при создании нового документа.
        /// </summary>
        private void OnNewDocument()
        {
            // Stops when the user cancels the save prompt or a required save is not completed.
            if (!CheckIsModifiedAndSave(true))
                return;

            // Clears the value and both error fields on every parameter, leaving an empty
            // document.
            foreach (var item in ParameterList.GetAllParameters())
            {
                item.Value = null;
                item.Error = null;
                item.ErrorUser = null;
            }

            // Dropping the file name reduces the title to the application name. UpdateTitleWindow
            // is still needed, because IsModified may already have been false and then raises no
            // notification.
            FileDocument = null;
            IsModified = false;
            // Ensures the next Save prompts for a file name.
            IsNewDocument = true;
            UpdateTitleWindow();
        }
        /// <summary>
        /// Вызывается при открытии документа.
        /// </summary>
        private void OnOpenDocument()
        {
            // Pending changes are offered for saving first; a cancel or an unfinished save aborts
            // the open.
            if (!CheckIsModifiedAndSave(true))
                return;

            var openFileDlg = new System.Windows.Forms.OpenFileDialog();
            openFileDlg.Filter = Properties.Resources.String66;
            openFileDlg.FilterIndex = 1;
            openFileDlg.RestoreDirectory = true;
            openFileDlg.Title = Properties.Resources.String67;
            // Nothing changes when the dialog is dismissed.
            if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The file stream is disposed as soon as loading and copying finish.
                using (var file = System.IO.File.OpenRead(openFileDlg.FileName))
                {
                    var elements = Parameters.LoadBinaryData(file);
                    foreach (Parameter item in elements)
                    {
                        // Each loaded entry is matched to the live parameter by name, and only its
                        // value and error fields are copied, not the object itself.
                        var par = ParameterList[item.Name];
                        // Entries whose live parameter has destination Other are skipped and keep
                        // their current values.
                        if (par.DestinationType == TypeToDestination.Other)
                            continue;
                        
                        par.Value = item.Value;
                        par.Error = item.Error;
                        par.ErrorUser = item.ErrorUser;
                    }
                }

                FileDocument = openFileDlg.FileName;
                // The just-loaded document counts as unmodified, and a later plain Save writes
                // back to the same file.
                IsModified = false;
                IsNewDocument = false;

                UpdateTitleWindow();
            }
        }
        /// <summary>
        /// Определяет, возможно ли сохранять документ.
        /// </summary>
        private bool CanSaveDocument()
        {
            return IsModified;
        }
        /// <summary>
        /// Сохраняет документ.
        /// </summary>
        private void OnSaveDocument()
        {
            // The first Save of a new document behaves as Save As and asks for a file name; later
            // ones write to FileDocument.
            SaveDocument(IsNewDocument);
        }
        /// <summary>
        /// Сохраняет документ в новый файл.
        /// </summary>
        private void OnSaveAsDocument()
        {
            // Always asks for a file name, even when the document already has one.
            SaveDocument(true);
        }
        /// <summary>
        /// Проверяет на необходимость сохранения документа.
        /// </summary>
        /// <param name="canceled">Признак того, что в сообщении должна присутствовать кнопка Отмена.</param>
        /// <returns>true - сохранение не требуется или документ сохранен; false - сохранение требуется, но по выполнена.</returns>
        internal bool CheckIsModifiedAndSave(bool canceled)
        {
            // An unchanged document needs no prompt and counts as handled.
            if (!IsModified)
                return true;

            // The canceled flag decides whether the prompt offers Cancel in addition to Yes and
            // No.
            MessageBoxResult res = MessageBoxEx.Show(
                Properties.Resources.String9,
                Properties.Resources.AppTitle,
                canceled ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo,
                MessageBoxImage.Asterisk);

            // Yes returns the save result, so a Save As dialog dismissed by the user yields false.
            // No discards the changes by clearing IsModified and yields true. Cancel yields false.
            if (res == MessageBoxResult.Yes)
                return SaveDocument(IsNewDocument);
            else if (res != MessageBoxResult.Cancel)
                IsModified = false;

            return !(res == MessageBoxResult.Cancel);
        }
        /// <summary>
        /// Сохраняет документ.
        /// </summary>
        /// <param name="saveAs">если saveAs == true, то сохранить текущий документ в другой файл; если saveAs == false, то сохранить тек документ.</param>
        /// <returns>Признак того, что документ был сохранен.</returns>
        private bool SaveDocument(bool saveAs)
        {
            // In Save As mode, the dialog picks the target; dismissing it returns false and leaves
            // FileDocument as it was.
            if (saveAs)
            {
                var saveDlg = new System.Windows.Forms.SaveFileDialog();
                saveDlg.FileName = Properties.Resources.String68;
                saveDlg.Filter = Properties.Resources.String10 + " (*.smi2)|*.smi2";
                saveDlg.Title = Properties.Resources.String11;
                saveDlg.FilterIndex = 1;
                var result = saveDlg.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                    return false;
                
                // The chosen path becomes the document path before writing, so the title and later
                // Saves use it.
                FileDocument = saveDlg.FileName;
            }
            else if (!IsModified)
            {
                // A plain Save with nothing modified writes nothing and still reports success.
                return true;
            }

            // File.Create creates or overwrites the file, so any previous contents at FileDocument
            // are replaced.
            using (var file = System.IO.File.Create(FileDocument))
            {
                // Every parameter is written, in the order GetAllParameters yields them.
                Parameters.SaveAsBinaryData(file, new List<Parameter>(ParameterList.GetAllParameters()));
            }

            // After a successful write the document counts as saved, and later plain Saves go
            // straight to the same file.
            IsModified = false;
            IsNewDocument = false;
            UpdateTitleWindow();

            return true;
        }
        /// <summary>
        /// Коллкция параметров конфигурации преобразователя.
        /// </summary>
        private IEnumerable<Parameter> allParameters;
        /// <summary>
        /// Вызывается при настройке параметров порта.
        /// </summary>
        private void OnPortSetting()
        {
            // Shown modally with the main window as owner, so this call returns only after the
            // port settings window closes.
            var portSetting = new PortSettingWindow();
            portSetting.Owner = Application.Current.MainWindow;
            portSetting.ShowDialog();
        }
        /// <summary>
        /// Обновляет заголовок окна.
        /// </summary>
        private void UpdateTitleWindow()
        {
            OnPropertyChanged(() => TitleWindow);
        }
        /// <summary>
        /// Считывает настройки из реестра.
        /// </summary>
        private void LoadSettingFromRegistry()
        {
            // Registry.GetValue returns the default False string when the value is absent and null
            // when the key is absent; neither matches True, so IsAutoClose then stays false.
            string autoClose = Registry.GetValue(System.IO.Path.Combine(Registry.CurrentUser.Name, @"Software\Jalmenex\Configurator SMI2"), "IsAutoClose", bool.FalseString) as string;
            // The comparison ignores case, so any casing of True enables auto-close.
            if (string.Equals(autoClose, bool.TrueString, StringComparison.OrdinalIgnoreCase))
                IsAutoClose = true;
        }
        /// <summary>
        /// Признак того, что документ был изменен.
        /// </summary>
        private bool isModified;
        /// <summary>
        /// Создает описание списка параметров.
        /// </summary>
        private void GenerateParametersInfo()
        {
            // Shown modeless, unlike the port settings window, so the main window stays usable
            // while it is open.
            var window = new ParametersInfoWindow();
            window.Owner = Application.Current.MainWindow;
            window.Show();
        }
        /// <summary>
        /// Проверяет состояние коммуникаций с преобразователем.
        /// </summary>
        private void OnCheckConnection()
        {
            // Set by the warning handler below and read by the callback to skip the summary after
            // a failure.
            bool isError = false;
            // Reads each common parameter without reporting progress, so the handler below is
            // reached only through the InvalidOperationException path in Transaction.
            var reads = new ReadWriteOperation(delegate(IEnumerable<Parameter> parameters)
            {
                foreach (var item in parameters)
                    Device.ReadParameter(item);
            });
            var listParameter = new List<Parameter>(ParameterList.GetCommonParameters());
            // Transaction runs on a thread-pool thread through the delegate's BeginInvoke, so the
            // exchange does not block the UI.
            MethodInvoker transaction = new MethodInvoker(() => Transaction(reads, listParameter));
            // Declared first so the callback can capture the variable; it gets its value before
            // the transaction starts.
            StateAsyncOperation checkHandler = null;
            this.progressInc = checkHandler = new StateAsyncOperation(
                delegate(bool isIncrement, string img, string title, string description)
                {
                    // Transaction reports through Dispatcher.Invoke, which waits, so this warning
                    // and the isError assignment complete before Transaction returns and the
                    // callback sees the flag.
                    MessageBoxEx.Show(title, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    isError = true;
                });
            AsyncCallback callback = new AsyncCallback(delegate(IAsyncResult ar)
            {
                // EndInvoke rethrows any exception other than InvalidOperationException that
                // escaped Transaction.
                transaction.EndInvoke(ar);
                ar.AsyncWaitHandle.Close();
                // Cleared only while it is still the check's own handler: a read or write started
                // meanwhile keeps the one it set.
                Interlocked.CompareExchange(ref this.progressInc, null, checkHandler);

                // After a reported failure only the warning is shown; no summary or status update
                // follows.
                if (isError)
                    return;

                StringBuilder res = new StringBuilder();
                // One line per parameter: the full name padded to 30 characters, then the value,
                // or the error text when the value is null or empty.
                foreach (var item in listParameter)
                    res.AppendFormat("{0} {1}{2}", item.FullName.PadRight(30), string.IsNullOrEmpty(item.Value) ? item.Error : item.Value, Environment.NewLine);

                // The status properties and the message box are queued onto the dispatcher instead
                // of running on the callback thread.
                MethodInvoker minvoke = new MethodInvoker(delegate()
                {
                    var value = ParameterList["dev"].Value;
                    // An empty dev or ver value shows the NotDefine resource instead.
                    StatusDev = string.IsNullOrEmpty(value) ? Properties.Resources.NotDefine : value;
                    value = ParameterList["ver"].Value;
                    StatusVer = string.IsNullOrEmpty(value) ? Properties.Resources.NotDefine : value;
                    
                    MessageBoxEx.Show(res.ToString(), Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                });
                Application.Current.Dispatcher.BeginInvoke(minvoke);
            });
            // No state object is passed; the callback learns the outcome only through isError and
            // the parameter values.
            transaction.BeginInvoke(callback, null);
        }
        /// <summary>
        /// Коллекция параметров конфигурации преобразователя.
        /// </summary>
        private Parameters parameterList = new Parameters();
        /// <summary>
        /// Наименование и версия аппаратуры модуля.
        /// </summary>
        private string statusDev = Properties.Resources.NotDefine;
        /// <summary>
        /// Версия ПО модуля.
        /// </summary>
        private string statusVer = Properties.Resources.NotDefine;
        /// <summary>
        /// Вызывается при считывании параметров конфигурации преобразователя.
        /// </summary>
        /// <param name="param">Параметры.</param>
        private void OnReadingParameters(object param)
        {
            // Parameters flagged IsWriteOnly are excluded; the filter is lazy and is evaluated
            // when AsyncOperationIO copies it into a list.
            IEnumerable<Parameter> parameters = ((IEnumerable<Parameter>)param).Where(item => !item.IsWriteOnly);
            var reads = new ReadWriteOperation(delegate(IEnumerable<Parameter> parameters_list)
            {
                // err counts only failures whose error equals String7 across the whole run and is
                // never reset on success, so three such failures anywhere stop the loop.
                int err = 0;
                foreach (var item in parameters_list)
                {
                    if (!Device.ReadParameter(item))
                    {
                        // Each failed read adds a row and advances the bar, as a success does, so
                        // a full run ends with the bar at MaximumProgress.
                        Application.Current.Dispatcher.BeginInvoke(progressInc, true, Properties.Resources.ImageExclamation, Properties.Resources.String49 + " " + item.Name, item.Error);
                        if (string.Equals(item.Error, Properties.Resources.String7, StringComparison.Ordinal))
                        {
                            // Example: with such errors on the 2nd, 5th and 9th parameters, the
                            // 9th adds a final row without advancing the bar, and the remaining
                            // parameters are not read.
                            if (++err >= 3)
                            {
                                Application.Current.Dispatcher.BeginInvoke(progressInc, false, Properties.Resources.ImageError, Properties.Resources.String69, null);
                                break;
                            }
                            continue;
                        }
                        else
                            continue;
                    }

                    // Reached only after a successful read; the row shows the name and the value
                    // formatted by Parameter.ValueToDisplay.
                    Application.Current.Dispatcher.BeginInvoke(progressInc, true, "../Resources/Ok.png", string.Format(Properties.Resources.String70, item.Name, Parameter.ValueToDisplay(item)), null);
                }
            });

            // AsyncOperationIO shows the progress window and runs the reads on a background thread
            // through Transaction.
            AsyncOperationIO(reads, parameters, Properties.Resources.String71, null);
        }
        /// <summary>
        /// Вызывается при записи параметров.
        /// </summary>
        private void OnWritingParameters(object param)
        {
            // Read-only parameters are dropped, and the list is built here on the UI thread before
            // the background work starts.
            List<Parameter> parameters = new List<Parameter>(((IEnumerable<Parameter>)param).Where(item => !item.IsReadOnly));
            var writes = new ReadWriteOperation(delegate(IEnumerable<Parameter> parameters_list)
            {
                // Same counting rule as reading: three failures in total with the String7 error
                // end the write loop.
                int err = 0;
                foreach (var item in parameters_list)
                {
                    // Each write result leads to either an error row or a success row, and both
                    // advance the progress bar.
                    if (!Device.WriteParameter(item))
                    {
                        Application.Current.Dispatcher.BeginInvoke(progressInc, true, Properties.Resources.ImageExclamation, Properties.Resources.String72 + " " + item.Name, item.Error);
                        if (string.Equals(item.Error, Properties.Resources.String7, StringComparison.Ordinal))
                        {
                            if (++err >= 3)
                            {
                                Application.Current.Dispatcher.BeginInvoke(progressInc, false, Properties.Resources.ImageError, Properties.Resources.String69, null);
                                break;
                            }
                            continue;
                        }
                        else
                            continue;
                    }

                    // The success row shows the written value as formatted by
                    // Parameter.ValueToDisplay.
                    Application.Current.Dispatcher.BeginInvoke(progressInc, true, "../Resources/Ok.png", string.Format(Properties.Resources.String73, item.Name, Parameter.ValueToDisplay(item)), null);
                }
            });

            AsyncOperationIO(writes, parameters, Properties.Resources.String74, null);
        }
        /// <summary>
        /// Вызывает окно операций с устройством для заданной операции ввода-выводв.
        /// </summary>
        /// <param name="method">Операция ввода-выводв.</param>
        /// <param name="parameters">Коллекция параметров, подлежащая вводу-выводу.</param>
        /// <param name="text">Текст заголовка окна.</param>
        /// <param name="image">Имя файла изображения.</param>
        private void AsyncOperationIO(ReadWriteOperation method, IEnumerable<Parameter> parameters, string text, string image)
        {
            // The window is owned by the main window and is shown modally at the end of this
            // method.
            var dlg = new ProgressWindow(Application.Current.MainWindow);
            // Copying into a list evaluates any lazy filter once and fixes the count used as the
            // progress maximum.
            List<Parameter> listParameter = new List<Parameter>(parameters);
            dlg.ViewModel.MaximumProgress = listParameter.Count;
            dlg.ViewModel.TextState = text;
            dlg.ViewModel.ImageState = image;

            // BeginInvoke runs Transaction on a thread-pool thread, and the callback below runs on
            // that thread when it ends.
            MethodInvoker transaction = new MethodInvoker(() => Transaction(method, listParameter));
            // Declared null first so the callback can capture the variable; it is assigned before
            // the transaction starts.
            StateAsyncOperation ioHandler = null;
            AsyncCallback callback = new AsyncCallback(delegate(IAsyncResult ar)
            {           
                // The callback runs off the UI thread; after the last progress report, progressInc
                // is cleared unless another operation has set its own handler meanwhile.
                transaction.EndInvoke(ar);
                ar.AsyncWaitHandle.Close();
                Interlocked.CompareExchange(ref this.progressInc, null, ioHandler);

                // Dispatcher.Invoke waits, so the final state text is set before the pause begins.
                MethodInvoker minvoke = new MethodInvoker(() => { dlg.ViewModel.TextState = Properties.Resources.String75; });
                Application.Current.Dispatcher.Invoke(minvoke);

                // Blocks the callback thread for four seconds so the final state stays visible
                // before any automatic close.
                System.Threading.Thread.Sleep(4000);
                // Without IsAutoClose the window stays open until the user closes it.
                if (IsAutoClose)
                {
                    MethodInvoker inv = new MethodInvoker(() => dlg.Close());
                    Application.Current.Dispatcher.BeginInvoke(inv);
                }
            });
            // Installed before BeginInvoke so the first report from the worker already finds this
            // handler; it runs on the UI thread because every report is dispatched.
            this.progressInc = ioHandler = new StateAsyncOperation(delegate(bool isIncrement, string img, string title, string description)
            {
                // Rows that end a loop pass false and are added without moving the bar.
                if (isIncrement)
                   ++dlg.ViewModel.ValueProgress;
               
                dlg.ViewModel.AddRow(img, title, description);
            });
            // dlg is passed as the async state object, while the callback itself reaches the
            // window through its closure.
            transaction.BeginInvoke(callback, dlg);
            // ShowDialog blocks here while still pumping dispatcher messages, which is how queued
            // progress rows and the close request reach the window.
            dlg.ShowDialog();
        }
        /// <summary>
        /// Производит транзакцию обмена данными с устройством.
        /// </summary>
        /// <param name="method">Операция ввода-выводв.</param>
        /// <param name="parameters">Коллекция параметров, подлежащая вводу-выводу.</param>
        private void Transaction(ReadWriteOperation method, IEnumerable<Parameter> parameters)
        {
            // The lock makes exchanges that go through Transaction run one at a time; a second
            // caller waits on its own worker thread.
            lock (lockObject)
            {
                try
                {
                    // The finally closes the port even when opening it or the operation throws.
                    try
                    {
                        Device.OpenPort();
                        method(parameters);
                    }
                    finally { Device.ClosePort(); }
                }
                catch(InvalidOperationException ex)
                {
                    // Only InvalidOperationException is caught. With no handler installed, it is
                    // dropped; other exceptions propagate to EndInvoke in the caller's callback.
                    if (progressInc == null)
                        return;

                    // Reported synchronously and without moving the progress bar, while the lock
                    // is still held.
                    Application.Current.Dispatcher.Invoke(progressInc, false, "../Resources/exclamation.png", ex.Message, null);
                }
            }
        }
        /// <summary>
        /// Освобождает все ресурсы, используемые текущим экземпляром класса <see cref="MainWindowViewModel"/>.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; otherwise, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing is true.
            if (disposing)
            {
                // Releases the dev and ver view models created in the constructor.
                foreach (var item in hiddenParameters)
                    item.Dispose();
                foreach (var item in TreeViewItems)
                {
                    // Only nodes whose Tag is a PageParameterList have a page view model to
                    // dispose; other tags are skipped.
                    var page = item.Tag as PageParameterList;
                    if (page != null)
                    {
                        page.ViewModel.Dispose();
                    }
                }

                // The device is disposed after the view models, then the base class completes
                // cleanup.
                Device.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Коллекция параметров, недоступных в основном окне.
        /// </summary>
        private List<ParameterViewModel> hiddenParameters;
    }
}
