/*
 * Keeps parameters in a dictionary keyed by the upper-cased name, filled from parameters.xml in
 * the base directory during construction. The indexer upper-cases its argument as well, so lookups
 * ignore case in the same way loading does. The Get methods lazily filter the dictionary by
 * destination flags, and three of them append the "Aply" parameter after the filtered ones.
 * SaveParameters writes every value to _parameters.xml, whose name differs from the loaded file,
 * so the loaded file is never overwritten. The static pair serialises parameter lists to and from
 * caller-owned streams.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using SMI2.Properties;

namespace SMI2
{
    /// <summary>
    /// Список параметров.
    /// </summary>
    public sealed class Parameters
    {
        #region Fields

        /// <summary>
        /// Обрабатываемые параметры. Key - Имя параметра, Value - Значения параметров.
        /// </summary>
        private Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();

        #endregion Fields

        #region Property

        /// <summary>
        /// Возвращает параметр.
        /// </summary>
        /// <param name="name">Имя параметра.</param>
        /// <returns>Параметр.</returns>
        public Parameter this[string name]
        {
            get
            {
                Parameter value;
                // An unknown name throws instead of returning null, with a message formatted from
                // a resource and the requested name; a null name throws before the lookup.
                if (!parameters.TryGetValue(name.ToUpper(), out value))
                    throw new ArgumentNullException(string.Format(Resources.String92, name));
                return value;
            }
        }

        #endregion Property

        #region Constructor

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="Parameters"/>.
        /// </summary>  
        public Parameters()
        {
            // The load result is discarded. A failure has already been shown in a message box, and
            // the object still constructs, with an empty dictionary if deserialisation failed.
            LoadParameters();
        }

        #endregion Constructor
        
        #region Methods

        /// <summary>
        /// Создать по умолчанию список параметров.
        /// </summary>
        private Dictionary<string, Parameter> Initialize()
        {
            // Replaces the dictionary instead of clearing it, so loaded entries are dropped. The
            // keys are upper case to match the indexer, for example "bPS" is stored as "BPS".
            this.parameters = new Dictionary<string, Parameter>();

            this.parameters["DEV"] = new Parameter("dev", typeof(string), Resources.String20, Resources.String93, TypeToDestination.Worker);
            this.parameters["VER"] = new Parameter("ver", typeof(string), Resources.String19, null, TypeToDestination.Worker);
            this.parameters["BPS"] = new Parameter("bPS", typeof(TypeChar8), Resources.String94, null, TypeToDestination.Network | TypeToDestination.Extended);
            return this.parameters;
        }

        /// <summary>
        /// Сохранить список параметров.
        /// </summary>
        public void SaveParameters()
        {
            // Every exception is traced and swallowed, so the caller cannot tell whether the file
            // was written.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Parameter>));
                var list = new List<Parameter>(parameters.Select(param => param.Value));
                using (Stream fs = File.Create(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "_parameters.xml")))
                {
                    serializer.Serialize(fs, list);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Загружает список параметров.
        /// </summary>
        /// <returns>Возвращает значение, показывающее, что список параметров успешно загружен или ошибка в процессе загрузки списка параметров.</returns>
        internal bool LoadParameters()
        {
            // Only the four caught exception types become a message box and false.
            // InvalidOperationException is how XmlSerializer reports malformed XML, and a missing
            // file arrives as an IOException subclass; any other exception propagates.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Parameter>));
                using (Stream fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "parameters.xml")))
                {
                    var list = (List<Parameter>)serializer.Deserialize(fs);
                    foreach (Parameter item in list)
                    {
                        // The indexer assignment overwrites instead of adding, so of "dev" and
                        // "DEV" in one file the later one wins. Entries already present under
                        // other names are kept.
                        parameters[item.Name.ToUpper()] = item;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            catch (IOException ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            catch (ArgumentException ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            catch (InvalidOperationException ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // True only after the file was read and every item was stored.
            return true;
        }

        #region Test
        
        /// <summary>
        /// Сохранит список параметров в поток.
        /// </summary>
        /// <param name="stream">Поток, который включает в себя информацию о списке параметров.</param>
        /// <param name="parameters">Список параметров.</param>
        internal static void SaveAsBinaryData(Stream stream, System.Collections.IList parameters)
        {
            // Each element is cast to Parameter, so any other element type throws
            // InvalidCastException. The stream is left open for the caller.
            XmlSerializer serializer = new XmlSerializer(typeof(List<Parameter>));
            serializer.Serialize(stream, new List<Parameter>(parameters.Cast<Parameter>()));
        }

        /// <summary>
        /// Загрузит список параметров из потока.
        /// </summary>
        /// <param name="stream">Поток, который включает в себя информацию о списке параметров.</param>
        /// <returns>Возвращает список параметров.</returns>
        internal static System.Collections.IList LoadBinaryData(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Parameter>));
            // DTDs are rejected and no resolver is set, so external references are never fetched.
            // Disposing the reader leaves the caller's stream open.
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (System.Collections.IList)serializer.Deserialize(reader);
            }
        }

        #endregion Test
        #endregion Methods

        #region GetParameters

        /// <summary>
        /// Предоставляет параметры по группам.
        /// </summary>
        /// <returns>Возвращает параметры.</returns>
        internal IEnumerable<Parameter> GetAllParameters()
        {
            // Only parameters whose flags include PortSetting are left out. Extended and combined
            // destinations are all yielded.
            foreach (var param in parameters.Values)
            {
                if ((param.DestinationType & TypeToDestination.PortSetting) != TypeToDestination.PortSetting)
                    yield return param;
            }
        }

        /// <summary>
        /// Предоставляет параметры для рабочей области.
        /// </summary>
        /// <returns>Возвращает параметры.</returns>
        internal IEnumerable<Parameter> GetWorkerParameters()
        {
            foreach (var param in this.parameters.Values)
            {
                // This is a containment test, so a parameter flagged Worker | Network appears in
                // both the worker and network lists.
                if ((param.DestinationType & TypeToDestination.Worker) == TypeToDestination.Worker)
                    yield return param;
            }

            // These iterators are lazy, so a missing "Aply" throws only when enumeration reaches
            // this line, after all the worker parameters have been yielded.
            yield return this["Aply"];
        }

        /// <summary>
        /// Предоставляет параметры окна <see cref="PortSettingWindow"/>.
        /// </summary>
        /// <returns>Возвращает параметры.</returns>
        internal IEnumerable<Parameter> GetPortSettingParameters()
        {
            foreach (var param in this.parameters.Values)
            {
                // Unlike the other filters, this one needs an exact match, so a parameter with
                // PortSetting plus any other flag appears neither here nor in GetAllParameters.
                if (param.DestinationType == TypeToDestination.PortSetting)
                    yield return param;
            }
        }

        /// <summary>
        /// Предоставляет параметры окна <see cref="NetWindow"/>.
        /// </summary>
        /// <returns>Возвращает параметры.</returns>
        internal IEnumerable<Parameter> GetNetParameters()
        {
            foreach (var param in this.parameters.Values)
            {
                // This includes Network | Extended entries such as bPS.
                if ((param.DestinationType & TypeToDestination.Network) == TypeToDestination.Network)
                    yield return param;
            }

            yield return this["Aply"];
        }

        /// <summary>
        /// Предоставляет параметры окна <see cref="VariablesWindow"/> 
        /// </summary>
        /// <returns>Возвращает параметры.</returns>
        internal IEnumerable<Parameter> GetVariableParameters()
        {
            foreach (var param in this.parameters.Values)
            {
                if ((param.DestinationType & TypeToDestination.Variable) == TypeToDestination.Variable)
                    yield return param;
            }

            yield return this["Aply"];
        }

        /// <summary>
        /// Предоставляет параметры для <see cref="MainWindow"/>.
        /// </summary>
        /// <returns>Возвращает параметры.</returns>
        internal IEnumerable<Parameter> GetCommonParameters()
        {
            foreach (var param in this.parameters.Values)
            {
                if ((param.DestinationType & TypeToDestination.Common) == TypeToDestination.Common)
                    yield return param;
            }
        }
        #endregion GetParameters
    }
}
