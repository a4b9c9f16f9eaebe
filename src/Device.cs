using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using Microsoft.Win32;
using SMI2.Properties;

namespace SMI2
{
    /// <summary>
    /// Представляет модуль индикатора, подключенный к последовательному порту.
    /// </summary>
    public class Device : IDisposable
    {
        #region Fields

        /// <summary>
        /// Признак запроса чтения в байте длины кадра.
        /// </summary>
        private const byte ReadFlag = 0x10;
        /// <summary>
        /// Время ожидания ответа модуля, мс.
        /// </summary>
        private const int Timeout = 1000;
        /// <summary>
        /// Хэш имени "n.err", которым модуль помечает ответ с кодом ошибки.
        /// </summary>
        private static readonly ushort errorHash = new Parameter("n.err", typeof(byte)).HashCode;
        /// <summary>
        /// Последовательный порт.
        /// </summary>
        private SerialPort port;
        /// <summary>
        /// Поток, через который идет обмен с модулем.
        /// </summary>
        private Stream stream;

        #endregion Fields

        #region Property

        /// <summary>
        /// Имя порта.
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// Код скорости обмена (значение <see cref="Enums.BaudRate"/>).
        /// </summary>
        public int BaudRate { get; set; }
        /// <summary>
        /// Количество бит данных.
        /// </summary>
        public int DataBits { get; set; }
        /// <summary>
        /// Четность.
        /// </summary>
        public Parity Parity { get; set; }
        /// <summary>
        /// Количество стоп-битов.
        /// </summary>
        public StopBits StopBits { get; set; }
        /// <summary>
        /// Сетевой адрес модуля (0-2047).
        /// </summary>
        public int AddressDevice { get; set; }

        #endregion Property

        #region Constructor

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Device"/> с настройками порта из списка параметров.
        /// </summary>
        /// <param name="parameters">Список параметров.</param>
        public Device(Parameters parameters)
        {
            // Настройки, сохраненные окном настройки порта, заменяют значения из parameters.xml.
            var saved = Registry.GetValue(Path.Combine(Registry.CurrentUser.Name, @"Software\Jalmenex\Configurator SMI2"), "PortSetting", null) as byte[];
            if (saved != null)
            {
                using (var data = new MemoryStream(saved))
                {
                    foreach (Parameter item in SMI2.Parameters.LoadBinaryData(data))
                        parameters[item.Name].Value = item.Value;
                }
            }

            PortName = parameters["_port"].Value;
            BaudRate = int.Parse(parameters["_bps"].Value);
            DataBits = int.Parse(parameters["_len"].Value);
            Parity = (Parity)Enum.Parse(typeof(Parity), parameters["_prty"].Value);
            StopBits = (StopBits)Enum.Parse(typeof(StopBits), parameters["_sbit"].Value);
            AddressDevice = int.Parse(parameters["_addr"].Value);
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Device"/>, обменивающийся через заданный поток (для тестов).
        /// </summary>
        /// <param name="stream">Поток обмена с модулем.</param>
        internal Device(Stream stream)
        {
            this.stream = stream;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Возвращает имена доступных последовательных портов.
        /// </summary>
        public static string[] ScanPort()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Открывает порт с текущими настройками.
        /// </summary>
        /// <exception cref="InvalidOperationException">Порт не удалось открыть.</exception>
        public void OpenPort()
        {
            // Устройство, созданное с готовым потоком, обменивается через него.
            if (port == null && stream != null)
                return;

            ClosePort();
            try
            {
                var speed = (Enums.BaudRatePort)Enum.Parse(typeof(Enums.BaudRatePort), ((Enums.BaudRate)BaudRate).ToString());
                port = new SerialPort(PortName, (int)speed, Parity, DataBits, StopBits) { ReadTimeout = Timeout, WriteTimeout = Timeout };
                port.Open();
                stream = port.BaseStream;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                ClosePort();
                throw new InvalidOperationException(string.Format(Resources.String16, PortName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Закрывает порт.
        /// </summary>
        public void ClosePort()
        {
            if (port == null)
                return;

            port.Dispose();
            port = null;
            stream = null;
        }

        /// <summary>
        /// Считывает значение параметра из модуля.
        /// </summary>
        /// <param name="p">Параметр.</param>
        /// <returns>true - значение считано; false - ошибка записана в <see cref="Parameter.Error"/>.</returns>
        public bool ReadParameter(Parameter p)
        {
            byte[] data;
            if (!Exchange(p, ReadFlag, new byte[0], out data))
                return false;

            p.Value = p.ConvertFromData(data);
            p.Error = null;
            return true;
        }

        /// <summary>
        /// Записывает значение параметра в модуль.
        /// </summary>
        /// <param name="p">Параметр.</param>
        /// <returns>true - модуль подтвердил запись; false - ошибка записана в <see cref="Parameter.Error"/>.</returns>
        public bool WriteParameter(Parameter p)
        {
            byte[] data;
            try
            {
                // В кадре под длину данных отведено четыре бита.
                if (!p.ConvertToData(out data) || data.Length > 15)
                    data = null;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                data = null;
            }

            if (data == null)
            {
                p.Error = string.Format(Resources.String21, p.Value);
                return false;
            }

            byte[] answer;
            if (!Exchange(p, 0, data, out answer))
                return false;

            p.Error = null;
            p.OnWrited();
            return true;
        }

        /// <summary>
        /// Посылает кадр запроса и принимает ответ модуля.
        /// </summary>
        /// <param name="p">Параметр.</param>
        /// <param name="flag">Признак запроса чтения.</param>
        /// <param name="data">Данные запроса.</param>
        /// <param name="answer">Данные ответа.</param>
        /// <returns>true - получен ответ с данными параметра; false - ошибка записана в <see cref="Parameter.Error"/>.</returns>
        private bool Exchange(Parameter p, byte flag, byte[] data, out byte[] answer)
        {
            answer = null;
            var frame = new List<byte>
            {
                (byte)AddressDevice,
                (byte)(((AddressDevice >> 8) & 0x07) << 5 | flag | data.Length),
                (byte)(p.HashCode >> 8),
                (byte)p.HashCode,
            };
            frame.AddRange(data);
            AddChecksum(frame);

            var line = new StringBuilder("#");
            foreach (var b in frame)
                line.Append((char)('G' + (b >> 4))).Append((char)('G' + (b & 0x0F)));
            line.Append('\r');
            var bytes = Encoding.ASCII.GetBytes(line.ToString());

            string received;
            try
            {
                stream.Write(bytes, 0, bytes.Length);
                received = ReadLine();
            }
            catch (TimeoutException)
            {
                p.Error = Resources.String7;
                return false;
            }

            // Ответ несет тот же адрес со сброшенным признаком запроса.
            var reply = Decode(received);
            if (reply == null || reply[0] != frame[0] || (reply[1] & 0xF0) != (frame[1] & 0xE0))
            {
                p.Error = Resources.String17;
                return false;
            }

            var hash = (ushort)(reply[2] << 8 | reply[3]);
            var length = reply[1] & 0x0F;
            if (hash == errorHash && length == 1)
            {
                p.Error = string.Format(Resources.String18, reply[4]);
                return false;
            }
            if (hash != p.HashCode)
            {
                p.Error = Resources.String17;
                return false;
            }

            answer = reply.GetRange(4, length).ToArray();
            return true;
        }

        /// <summary>
        /// Принимает строку ответа от знака '#' до '\r'.
        /// </summary>
        private string ReadLine()
        {
            var line = new StringBuilder();
            var buffer = new byte[1];
            while (true)
            {
                if (stream.Read(buffer, 0, 1) == 0)
                    throw new TimeoutException();

                var c = (char)buffer[0];
                if (c == '#')
                    line.Clear();
                else if (c == '\r')
                    return line.ToString();
                else
                    line.Append(c);
            }
        }

        /// <summary>
        /// Раскодирует строку ответа в байты кадра.
        /// </summary>
        /// <returns>Байты кадра или null, если строка или контрольная сумма повреждены.</returns>
        private static List<byte> Decode(string line)
        {
            if (line.Length % 2 != 0 || line.Length < 12)
                return null;

            var frame = new List<byte>();
            for (int i = 0; i < line.Length; i += 2)
            {
                int high = line[i] - 'G', low = line[i + 1] - 'G';
                if (high < 0 || high > 15 || low < 0 || low > 15)
                    return null;
                frame.Add((byte)(high << 4 | low));
            }

            // Длина данных должна совпадать с байтом длины, а контрольная сумма - с пересчитанной.
            var received = frame.GetRange(frame.Count - 2, 2);
            frame.RemoveRange(frame.Count - 2, 2);
            if (frame.Count != 4 + (frame[1] & 0x0F))
                return null;
            AddChecksum(frame);
            if (frame[frame.Count - 2] != received[0] || frame[frame.Count - 1] != received[1])
                return null;
            return frame;
        }

        /// <summary>
        /// Дописывает в кадр контрольную сумму всех его байтов, старшим байтом вперед.
        /// </summary>
        private static void AddChecksum(List<byte> frame)
        {
            ushort crc = 0;
            foreach (var b in frame)
                crc = Parameter.Hash(b, 8, crc);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
        }

        /// <summary>
        /// Закрывает порт и освобождает ресурсы.
        /// </summary>
        public void Dispose()
        {
            ClosePort();
        }

        #endregion Methods
    }
}
