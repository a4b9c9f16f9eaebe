/*
 * Defines the enumerations for serial-port, protocol and display settings. Each member carries a
 * label attribute: Description with literal text, or MyDescription with a key such as String77,
 * and members that share a label reuse the same key. Several pairs describe one setting in two
 * encodings. Parity and ParityPort share labels but swap the codes for even and odd. BaudRate
 * numbers the rates by position, while BaudRatePort holds the rate itself. Members marked
 * Browsable(false) are placeholder or extra choices kept out of browsable lists.
 */
using System;
using System.ComponentModel;
using SMI2;

namespace Enums
{
    /// <summary>
    /// Четность
    /// </summary>
    public enum Parity
    {
        [MyDescription("String77")]
        No = 0,
        [MyDescription("String78")]
        Even = 1,
        [MyDescription("String79")]
        Odd = 2,
    }

    /// <summary>
    /// Четность порта
    /// </summary>
    public enum ParityPort
    {
        [MyDescription("String77")]
        No = 0x00,
        /// <summary>
        /// Port encoding: even is 0x02 and odd is 0x01, the reverse of Parity, so converting
        /// between the two by value would turn even into odd. Map by name instead.
        /// </summary>
        [MyDescription("String78")]
        Even = 0x02,
        [MyDescription("String79")]
        Odd = 0x01,
    }

    /// <summary>
    /// количество стоп-битов
    /// </summary>
    public enum StopBits
    {
        /// <summary>
        /// None and stop_15 are non-browsable, which leaves 1 and 2 stop bits as the visible
        /// choices.
        /// </summary>
        [Browsable(false)]
        [MyDescription("String77")]
        None = 0x00,
        [Description("1")]
        stop_1 = 0x01,
        [Description("2")]
        stop_2 = 0x02,
        [Browsable(false)]
        [Description("1.5")]
        stop_15 = 0x03,
    }

    /// <summary>
    /// Скорость передачи порта
    /// </summary>
    public enum BaudRatePort
    {
        /// <summary>
        /// Values are the rate itself, e.g. baud_9600 = 9600, and None is 0 here but -1 in
        /// BaudRate.
        /// </summary>
        [Browsable(false)]
        [Description("")]
        None = 0,
        [Description("2400")]
        baud_2400 = 2400,
        [Description("4800")]
        baud_4800 = 4800,
        [Description("9600")]
        baud_9600 = 9600,
        [Description("14400")]
        baud_14400 = 14400,
        [Description("19200")]
        baud_19200 = 19200,
        [Description("28800")]
        baud_28800 = 28800,
        [Description("38400")]
        baud_38400 = 38400,
        [Description("57600")]
        baud_57600 = 57600,
        [Description("115200")]
        baud_115200 = 115200,
    }

    /// <summary>
    /// Протокол
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// ModbusRtu is 1 and ModbusAscii is 0, so the declaration order does not follow the
        /// numeric order.
        /// </summary>
        [Description("ModBus RTU")]
        ModbusRtu = 0x01,
        [Description("ModBus ASCII")]
        ModbusAscii = 0x00,
        [MyDescription("String80")]
        Jalmenex = 0x02,
    }

    /// <summary>
    /// Длина адреса
    /// </summary>
    public enum AddressLength
    {
        [Description("8")]
        Length_8 = 8,
        [Description("11")]
        Length_11 = 11,
    }

    /// <summary>
    /// количество бит данных
    /// </summary>
    public enum DataBits
    {
        [Description("7")]
        data_7 = 7,
        [Description("8")]
        data_8 = 8,
    }

    /// <summary>
    /// Скорость передачи порта
    /// </summary>
    public enum BaudRate
    {
        /// <summary>
        /// Values are list positions, not rates: baud_9600 is 2. Casting that 2 to BaudRatePort
        /// matches no member, so convert through the name or the Description text.
        /// </summary>
        [Browsable(false)]
        [Description("")]
        None = -1,
        [Description("2400")]
        baud_2400 = 0,
        [Description("4800")]
        baud_4800 = 1,
        [Description("9600")]
        baud_9600 = 2,
        [Description("14400")]
        baud_14400 = 3,
        [Description("19200")]
        baud_19200 = 4,
        [Description("28800")]
        baud_28800 = 5,
        [Description("38400")]
        baud_38400 = 6,
        [Description("57600")]
        baud_57600 = 7,
        [Description("115200")]
        baud_115200 = 8,
    }

    /// <summary>
    /// Позиция точки
    /// </summary>
    public enum PositionDot
    {
        /// <summary>
        /// Each Description pairs the value with a four-digit pattern showing where the point
        /// falls.
        /// </summary>
        [Description("0 (0000)")]
        Dot_0 = 0,
        [Description("1 (0000.)")]
        Dot_1 = 1,
        [Description("2 (000.0)")]
        Dot_2 = 2,
        [Description("3 (00.00)")]
        Dot_3 = 3,
        [Description("4 (0.000)")]
        Dot_4 = 4
    }

    public enum WorkMode
    {
        Slave = 0,
        Master = 1,
    }

    /// <summary>
    /// Состояние работы (0 - отмена, 1 - начало процесса, 2 - отмена выполнения)
    /// </summary>
    public enum StateOperation
    {
        [MyDescription("String85")]
        Value_0 = 0,
        [MyDescription("String86")]
        Value_1 = 1,
        [MyDescription("String87")]
        Value_2 = 2,
    }

    public enum TypeVariable
    {
        /// <summary>
        /// Int, Word and Float have no label attribute, unlike the other members.
        /// </summary>
        Int = 0x0,
        Word = 0x1,
        Float = 0x2,
        [Description("String[8]")]
        String_4 = 0x3,
        [MyDescription("String81")]
        Portret = 0x4,
    }

    public enum ModeIndicator
    {
        [MyDescription("String88")]
        Item_0 = 0,
        /// <summary>
        /// Values are not sequential: Item_1 is 187, so compare against the member rather than
        /// assuming 0 and 1.
        /// </summary>
        [MyDescription("String89")]
        Item_1 = 187,
    }

    public enum LogicWorker
    {
        [MyDescription("String82")]
        Disable = 0,
        [MyDescription("String83")]
        P_logic = 1,
        [MyDescription("String84")]
        U_logic = 2,
    }
}
