/*
 * Holds one named, typed device parameter as a string value and converts that value to and from
 * raw byte arrays. The constructor, or the first Name assignment, derives a 16-bit HashCode from
 * the leading characters of the name through Hash(). ConvertFromData and ConvertToData look up a
 * per-type delegate in two static dictionaries, treating enums as Byte, and most of those
 * delegates reverse the byte order around BitConverter. Setting Value, Error, ErrorUser,
 * IsReadOnly, IsNotEditable or IsRecalculateRange raises matching events for views. The custom
 * ISerializable members persist only the name, the value and the two error strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace SMI2
{
	[Serializable()]
	public class Parameter : ICloneable, ISerializable
	{
        /// <summary>
        /// Written as "versionScheme" by GetObjectData; the deserialization constructor restores
        /// fields only when it reads this value back as 1.
        /// </summary>
        const uint versionScheme = 1;

        public event EventHandler Writed;
        public event EventHandler<EventArgs> ValueChanged;
        public event EventHandler<EventArgs> ErrorChanged;
        /// <summary>
        /// The backing fields of this event and the next two are excluded from formatter
        /// serialization; GetObjectData writes no events at all.
        /// </summary>
        [field: NonSerialized()]
        public event EventHandler IsReadOnlyChanged;
        [field: NonSerialized()]
        public event EventHandler IsNotEditableChanged;
        [field: NonSerialized()]
        public event EventHandler RecalculateRangeRequested;

		private string name = default(String); 
        public string Name
        {
			get { return name; }
			set
            {
                name = value;
				// The hash is computed only while hashCode is still 0, which is the case after the
				// parameterless constructor. Renaming a parameter that was built with a name keeps
				// its old HashCode.
				if (hashCode == 0)
					hashCode = Hash();
			}
		}
        /// <summary>
        /// Указывает, что параметр валидный.
        /// </summary>
        public bool IsOperative { get; set; }
        /// <summary>
        /// Номер регистра параметра
        /// </summary>
        public string Register { get; set; }
        private Type type = default(Type);
		[XmlIgnore]
		public Type TypeParameter { get { return type; } set { type = value; } }
		/// <summary>
		/// Carries the Type through XML by name, because TypeParameter itself is XmlIgnore.
		/// Type.GetType returns null for a name it cannot resolve.
		/// </summary>
		public string TypeParameterString { get { return type.ToString(); } set { type = Type.GetType(value); } }

        private bool isReadOnly = default(bool);
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                // An unchanged value returns without events. Otherwise IsNotEditable is forced to
                // the same value, and both change events fire, read-only first.
                if (isReadOnly == value)
                    return;

                isReadOnly = value;
                _isNotEditable = value;

                OnIsReadOnlyChanged();
                OnIsNotEditableChanged();
            }
        }
        private bool _isNotEditable = default(bool);
        public bool IsNotEditable
        {
            get { return _isNotEditable; }
            set
            {
                // Raises IsNotEditableChanged on every set, even when the value is unchanged.
                _isNotEditable = value;
                OnIsNotEditableChanged();
            }
        }
        public bool IsWriteOnly { get; set; }
        public string FullName { get; set; }
		public string Description { get; set; }
		public string MinValue { get; set; }
		public string MaxValue { get; set; }
		public string DefaultValue { get; set; }

        public string MethodChangedValue { get; set; }

        private bool isRecalculateRange;
        /// <summary>
        /// Установка флага в true сообщает представлениям, что границы диапазона нужно пересчитать.
        /// </summary>
        [XmlIgnore]
        public bool IsRecalculateRange
        {
            get { return isRecalculateRange; }
            set
            {
                isRecalculateRange = value;
                // Only true raises the request, and it does so on every such assignment; setting
                // false just clears the flag.
                if (value)
                    OnRecalculateRangeRequested();
            }
        }

		/// <summary>
		/// Enum-typed parameters take this path in both converter lookups, and their raw form is a
		/// single Byte.
		/// </summary>
		internal bool IsEnums { get { return TypeParameter.BaseType == typeof(Enum); } }

        #region Конверторы
        /// <summary>
        /// Built once by the static initializers below; each Initialize method fills the field and
        /// returns that same dictionary.
        /// </summary>
        [NonSerialized()]
        private static Dictionary<Type, ConvertFromDataDelegate> fromConverters = InitializeFromConverters();
        [NonSerialized()]
        private static Dictionary<Type, ConvertToDataDelegate> toConverters = InitializeToConverters();

        /// <summary>
        /// Both delegates receive the owning Parameter. A ConvertTo delegate returns false only
        /// when encoding fails without throwing.
        /// </summary>
        delegate string ConvertFromDataDelegate(byte[] data, Parameter p);
        delegate bool ConvertToDataDelegate(out byte[] data, Parameter p);
        #endregion

        #region Свойства
        private TypeToDestination destinationType = default(TypeToDestination);
		[XmlIgnore]
		public TypeToDestination DestinationType
		{
			get { return destinationType; }
			set { destinationType = value; }
		}

		public string StringDestinationType
		{
			get { return destinationType.ToString(); }
			// TryParse overwrites destinationType even on failure, so an unrecognised name resets
			// it to the default TypeToDestination value.
			set { Enum.TryParse<TypeToDestination>(value, out destinationType); }
		}

		/// <summary>
		/// The value 0 doubles as "not yet computed" for the Name setter.
		/// </summary>
		private ushort hashCode = default(ushort);
		[XmlIgnore]
        internal ushort HashCode { get { return hashCode; } }

		private string valueData;
		public string Value
		{
			get { return valueData; }
			set
            {
                // Uses culture-aware equality; equal strings leave the value untouched and raise
                // no ValueChanged.
                if (String.Equals(valueData, value, StringComparison.CurrentCulture))
                    return;

                valueData = value;
				OnValueChanged();
			}
		}
        private string errorUser = default(String);
        public string ErrorUser
        {
            get { return errorUser; }
            set
            {
                if (String.Equals(errorUser, value, StringComparison.CurrentCulture))
                    return;

                // ErrorUser and Error share the single ErrorChanged event, so handlers must read
                // both properties.
                errorUser = value; OnErrorChanged();
            }
        }
        private string error = default(String);
		public string Error
		{
			get { return error; }
			set
            {
                if (String.Equals(error, value, StringComparison.CurrentCulture))
                    return;

                error = value;
                OnErrorChanged();
            }
		}
		#endregion

		#region Конструкторы
		public Parameter() { }
		
        public Parameter(string name, Type type) : this(name, type, null, null, TypeToDestination.None) { }
		
        public Parameter(string name, Type type, string fullName) : this(name, type, fullName, null, TypeToDestination.None) { }
		
        public Parameter(string name, Type type, string fullName, string description) : this(name, type, fullName, description, TypeToDestination.None) { }
		
        /// <summary>
        /// All shorter constructors chain here. The hash is computed from the name as given, so
        /// name must not be null.
        /// </summary>
        public Parameter(string name, Type type, string fullName, string description, TypeToDestination destinationType)
		{
			this.name = name;
			this.type = type;
			FullName = fullName;
			this.destinationType = destinationType;
            Description = description;
			hashCode = Hash();
		}
		#endregion

		/// <summary>
		/// Feeds the top nbit bits of value into crc, most significant bit first. Whenever the
		/// incoming bit differs from bit 15 of crc, the shifted register is XORed with the
		/// constant. Calls are chained, with each result passed as the next crc.
		/// </summary>
		public static ushort Hash(byte value, byte nbit, ushort crc)
        {
			for (int i = 0; i < nbit; i++) 
            {
				if (((value ^ (crc >> 8)) & 0x80) == 0x80) 
                {
					crc = (ushort)(crc << 1);
					crc ^= 36695; //0x8F57
				}
                else
					crc = (ushort)(crc << 1);

				// Brings the next bit of value into position 7 for the following round.
				value = (byte)(value << 1);
			}
			return crc;
		}

		/// <summary>
		/// Encodes the upper-cased name into code bytes, then hashes the first four at seven bits
		/// each. Letters A to Z map to 20 to 70, and digits 0 to 9 map to 0 to 18. Slots that are
		/// never filled keep 78, the same code as a space. For example, "AB" gives A = 2*(65-65+10)
		/// = 20 and B = 22, so the bytes hashed are 20, 22, 78 and 78.
		/// </summary>
		private ushort Hash()
        {
			byte[] letter = { 78, 78, 78, 78, 0 };
			string paramName = name.ToUpper(CultureInfo.InvariantCulture);
			char[] ch = paramName.ToCharArray();
			// Characters matching none of the branches are skipped and use no slot. The loop stops
			// once slot index 4 has been passed.
			for (byte i = 0, j = 0; i < ch.Length && j <= 4; i++) 
            {
				// Знак точки не увеличивает длину слова, а добавляет еще один байт к предыдущей букве
				if (ch[i] == '.' && i > 0) letter[j - 1]++;
				
                // Знак пробела
                else if (ch[i] == ' ') letter[j++] = 78;
				
                // Знак подчеркивания
                else if (ch[i] == '_') letter[j++] = 74;
				
                // Знак тире
                else if (ch[i] == '-') letter[j++] = 72;
				
                // Буквы
                else if (Char.IsLetter(ch[i]))
					letter[j++] = (byte)(2 * (ch[i] - 65 + 10));
				else if (Char.IsDigit(ch[i]))
					letter[j++] = (byte)(2 * (ch[i] - 48));//Цифры
			}
			// Each code is shifted left once, so the seven bits Hash(byte, ...) reads are its low
			// seven. The innermost call starts from crc 0 with letter[0], so characters are folded
			// in name order, and letter[4] never enters the result.
			return Hash((byte)(letter[3] << 1),
				7,
				Hash((byte)(letter[2] << 1),
					7,
					Hash((byte)(letter[1] << 1),
					7,
					Hash((byte)(letter[0] << 1),
					7,
					0))));
		}

		#region Инициализация конверторов из шестнадцетеричного кода в соответствующий тип
		/// <summary>
		/// Called from the static field initializer. There is no enum entry because ConvertFromData
		/// substitutes Byte for enums.
		/// </summary>
		private static Dictionary<Type, ConvertFromDataDelegate> InitializeFromConverters()
		{
			fromConverters = new Dictionary<Type, ConvertFromDataDelegate>();
			fromConverters[typeof(String)] = ConvertFromString;
			fromConverters[typeof(UInt16)] = ConvertFromUint16;
			fromConverters[typeof(Byte)] = ConvertFromByte;
			fromConverters[typeof(SByte)] = ConvertFromSByte;
			fromConverters[typeof(TypeRealTime)] = ConvertFromTypeRealTime;
			fromConverters[typeof(UInt32)] = ConvertFromUint;
			fromConverters[typeof(Int16)] = ConvertFromInt16;
			fromConverters[typeof(TypeChar8)] = ConvertFromTypeChar8;
			fromConverters[typeof(TypeChar4)] = ConvertFromTypeChar4;
			fromConverters[typeof(float)] = ConvertFromSingle;
			return fromConverters;
		}

		private static Dictionary<Type, ConvertToDataDelegate> InitializeToConverters()
		{
			toConverters = new Dictionary<Type, ConvertToDataDelegate>();
			toConverters[typeof(String)] = ConvertToString;
			toConverters[typeof(UInt16)] = ConvertToUint16;
			toConverters[typeof(Byte)] = ConvertToByte;
			toConverters[typeof(SByte)] = ConvertToSByte;
			toConverters[typeof(TypeRealTime)] = ConvertToTypeRealTime;
			toConverters[typeof(UInt32)] = ConvertToUint;
			toConverters[typeof(Int16)] = ConvertToInt16;
			toConverters[typeof(TypeChar8)] = ConvertToTypeChar8;
			toConverters[typeof(Single)] = ConvertToSingle;
			toConverters[typeof(TypeChar4)] = ConvertToTypeChar4;
			return toConverters;
		}
		#endregion

		#region Процедуры вызова событий
		protected void OnValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}

        protected void OnErrorChanged()
		{
			EventHandler<EventArgs> eh = ErrorChanged;
			if (eh != null)
				eh(this, EventArgs.Empty);
        }

        internal void OnWrited()
		{
			if (Writed != null)
				Writed(this, EventArgs.Empty);
        }

        private void OnIsReadOnlyChanged()
        {
            EventHandler eh = IsReadOnlyChanged;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        private void OnIsNotEditableChanged()
        {
            EventHandler eh = IsNotEditableChanged;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        private void OnRecalculateRangeRequested()
        {
            EventHandler eh = RecalculateRangeRequested;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }
        #endregion

		#region Конвертирование значений
		/// <summary>
		/// Конвертирование значения перечислимого типа в String
		/// </summary>
		/// <param name="value">Значение перечислимого типа</param>
		/// <param name="typeEnum">Тип перечисления</param>
		/// <returns>Строка, содержащая значение перечислимого типа</returns>
		internal static string ValueFromEnum(object value, Type typeEnum)
		{
			// Format "d" yields the underlying integer in decimal; a member whose value is 3 gives
			// "3".
			return Enum.Format(typeEnum, value, "d");
		}

		/// <summary>
		/// Конвертирование процедуры перечесления в String
		/// </summary>
		/// <param name="p">Параметр, тип которого является перечислением</param>
		/// <returns>Строка, представляющая значение параметра в процедуре перечесления</returns>
		internal static string ValueToDisplay(Parameter p)
		{
			return ValueToDisplay(p.Value, p.TypeParameter);
		}
		internal static string ValueToDisplay(string value, Type typeEnum)
		{
			// Null or empty strings, a null type and non-enum types are returned unchanged.
			if (String.IsNullOrEmpty(value) || typeEnum == null || typeEnum.BaseType != typeof(Enum)) return value;
			try
			{
				// Enum.Parse accepts a member name or a numeric string. Numbers matching no
				// member, unparsable text (ArgumentException) and out-of-range numbers
				// (OverflowException) all return the original string.
				object intValue = Enum.Parse(typeEnum, value);

				if (!Enum.IsDefined(typeEnum, intValue)) return value;

				string name = Enum.GetName(typeEnum, intValue);
				FieldInfo fi = typeEnum.GetField(name);
				DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(fi,
					typeof(DescriptionAttribute));
				// The member's DescriptionAttribute text is preferred over its identifier.
				return attr != null ? attr.Description : name;
			}
			catch (ArgumentException) { }
			catch (OverflowException) { }
			return value;
		}

		/// <summary>
		/// Lazily yields one item per enum member, in Enum.GetValues order. It skips members marked
		/// Browsable(false) and members whose display text is empty. Each item carries the display
		/// text, the boxed value and the enum type.
		/// </summary>
		internal static IEnumerable<ComboBoxItemEx> GetListValues(Parameter p)
		{
			foreach (object item in Enum.GetValues(p.TypeParameter))
			{
				string name = Enum.GetName(p.TypeParameter, item);
				FieldInfo info = p.TypeParameter.GetField(name);
				BrowsableAttribute bra = (BrowsableAttribute)Attribute.GetCustomAttribute(info, typeof(BrowsableAttribute));
				if (bra == null || bra.Browsable)
				{
					DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(info,
						typeof(DescriptionAttribute));
					string value = dna != null ? dna.Description : name;
					if (!String.IsNullOrEmpty(value))
						yield return new ComboBoxItemEx(value, item, p.TypeParameter);
				}
			}
		}

        /// <summary>
        /// Конвертирование значения из массива байт в строку
        /// </summary>
        /// <param name="data">Данные, содержащие значение параметра в виде массива байт.</param>
        /// <returns>Строка, содержащая значение параметра.</returns>
		public string ConvertFromData(byte[] data)
		{
			ConvertFromDataDelegate convFromData;
            // A type without a registered converter throws InvalidOperationException.
            Type type = this.IsEnums ? typeof(Byte) : this.TypeParameter;
			if (!fromConverters.TryGetValue(type, out convFromData))
                throw new InvalidOperationException(String.Format(Properties.Resources.String52, TypeParameter.ToString()));

			// Converters that call Array.Reverse do so on the caller's array in place, so data is
			// altered after this call.
			return convFromData(data, this);
		}

		private static string ConvertFromString(byte[] data, Parameter p)
		{
			// Reversed in place, then decoded with Windows code page 1251, one byte per character.
			Array.Reverse(data);
            return Encoding.GetEncoding(1251).GetString(data);
		}

		private static string ConvertFromUint16(byte[] data, Parameter p)
		{
			// Reversing lets BitConverter read most-significant-first data on a little-endian
			// host: {0x01, 0x02} becomes {0x02, 0x01} and reads as 0x0102 = 258. With a longer
			// array, only the last two original bytes are read.
			Array.Reverse(data);
			return BitConverter.ToUInt16(data, 0).ToString();
		}

		private static string ConvertFromByte(byte[] data, Parameter p)
		{
			// Only data[0] is used; any further bytes are ignored.
			return data[0].ToString(CultureInfo.InvariantCulture);
		}

		private static string ConvertFromSByte(byte[] data, Parameter p)
		{
			// The byte is reinterpreted as two's complement, so 0xFF gives "-1".
			return ((sbyte)data[0]).ToString(CultureInfo.CurrentCulture);
		}

		private static string ConvertFromTypeRealTime(byte[] data, Parameter p)
		{
			Array.Reverse(data);
			TypeRealTime realType = new TypeRealTime();
			return realType.ConvertFromData(data);
		}

		private static string ConvertFromTypeChar8(byte[] data, Parameter p)
		{
			// Char8 bytes are passed on in the order received, unlike Char4.
			return TypeChar8.ConvertFromData(data);
		}

		private static string ConvertFromTypeChar4(byte[] data, Parameter p)
		{
			Array.Reverse(data);
			return TypeChar4.ConvertFromData(data);
		}

		private static string ConvertFromUint(byte[] data, Parameter p)
		{
			Array.Reverse(data);
			return BitConverter.ToUInt32(data, 0).ToString();
		}

		private static string ConvertFromInt16(byte[] data, Parameter p)
		{
			Array.Reverse(data);
			return BitConverter.ToInt16(data, 0).ToString();
		}

		private static string ConvertFromSingle(byte[] data, Parameter p)
		{
			Array.Reverse(data);
			// Formatted with the current culture, matching the parse in ConvertToSingle.
			return BitConverter.ToSingle(data, 0).ToString();
		}

        /// <summary>
        /// Конвертирование типа в массив байт
        /// </summary>
        /// <param name="data">Массив байт, в который записывается конвертированное значение</param>
        /// <returns>true - если конвертирование удалось выполнить, false - если не удалось выполнить конвертирование</returns>
		public bool ConvertToData(out byte[] data)
		{
			ConvertToDataDelegate convToData;
			// Only the TypeRealTime path can return false. The other converters either succeed or
			// let exceptions from Convert, such as FormatException or OverflowException,
			// propagate.
			Type type = this.IsEnums ? typeof(Byte) : this.TypeParameter;
			if (!toConverters.TryGetValue(type, out convToData))
                throw new InvalidOperationException(String.Format(Properties.Resources.String52, TypeParameter.ToString()));

			return convToData(out data, this);
		}

		private static bool ConvertToString(out byte[] data, Parameter p)
		{
            // Encodes with code page 1251 and then reverses, mirroring ConvertFromString.
            data = Encoding.GetEncoding(1251).GetBytes(p.Value);
			Array.Reverse(data);
			return true;
		}

		private static bool ConvertToUint16(out byte[] data, Parameter p)
		{
			// Convert.ToUInt16 returns 0 for a null Value. Reversing puts the most significant
			// byte first, so 258 becomes {0x01, 0x02}.
			UInt16 value = Convert.ToUInt16(p.Value);
			data = BitConverter.GetBytes(value);
			Array.Reverse(data);
			return true;
		}

		private static bool ConvertToByte(out byte[] data, Parameter p)
		{
			// Enum parameters land here too, so their Value must hold the numeric form, as
			// produced by ValueFromEnum, not the member name.
			byte value = Convert.ToByte(p.Value);
			data = new byte[1] { value };
			return true;
		}

		private static bool ConvertToSByte(out byte[] data, Parameter p)
		{
			sbyte value = Convert.ToSByte(p.Value);
			// Negative values are stored as two's complement; -1 becomes 0xFF.
			data = new byte[1] { (byte)value };
			return true;
		}

		private static bool ConvertToTypeRealTime(out byte[] data, Parameter p)
		{
			TypeRealTime realType = new TypeRealTime();
			// Seven-byte buffer handed to TypeRealTime by ref. It is reversed only on success; on
			// failure, data still refers to this buffer.
			data = new byte[7];
			if (!realType.ConvertToData(p.Value, ref data))
				return false;
			Array.Reverse(data);
			return true;
		}

		private static bool ConvertToTypeChar8(out byte[] data, Parameter p)
		{
			// Not reversed, matching ConvertFromTypeChar8.
			TypeChar8.ConvertToData(p.Value, out data);
			return true;
		}

		private static bool ConvertToTypeChar4(out byte[] data, Parameter p)
		{
			TypeChar4.ConvertToData(p.Value, out data);
			Array.Reverse(data);
			return true;
		}

		private static bool ConvertToUint(out byte[] data, Parameter p)
		{
			UInt32 value = Convert.ToUInt32(p.Value);
			data = BitConverter.GetBytes(value);
			Array.Reverse(data);
			return true;
		}

		private static bool ConvertToInt16(out byte[] data, Parameter p)
		{
			Int16 value = Convert.ToInt16(p.Value);
			data = BitConverter.GetBytes(value);
			Array.Reverse(data);
			return true;
		}

		private static bool ConvertToSingle(out byte[] data, Parameter p)
		{
			// Parsed with the current culture, so the decimal separator follows the user's locale.
			// The four bytes are then ordered most significant first.
			Single value = Convert.ToSingle(p.Value, CultureInfo.CurrentCulture);
			data = BitConverter.GetBytes(value);
			Array.Reverse(data);
			return true;
		}
		#endregion

		public object Clone()
		{
			// The constructor recomputes HashCode from Name. IsOperative, Register,
			// MethodChangedValue, IsRecalculateRange, Error, ErrorUser and event subscribers are
			// not copied. IsReadOnly is assigned before IsNotEditable, so the copied IsNotEditable
			// value wins.
			return new Parameter(Name, TypeParameter, FullName, Description, DestinationType)
			{
				Value = Value,
				MinValue = MinValue,
				MaxValue = MaxValue,
				IsReadOnly = IsReadOnly,
				IsNotEditable = IsNotEditable,
				IsWriteOnly = IsWriteOnly,
				DefaultValue = DefaultValue,
			};
		}

		#region ISerializable Members
		protected Parameter(SerializationInfo info, StreamingContext context)
		{
            // Only the name, value and error strings come back. Type, hash, flags and ranges stay
            // at their defaults, with hashCode left at 0, and an unknown version restores nothing.
            uint versionScheme = info.GetUInt32("versionScheme");
            switch (versionScheme)
            {
                case 1:
                    name = info.GetString("name");
                    valueData = info.GetString("valueData");
                    error = info.GetString("error");
                    errorUser = info.GetString("errorUser");
                    break;
            }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
            // The version tag read by the deserialization constructor's switch.
            info.AddValue("versionScheme", versionScheme);
            info.AddValue("name", name);
			info.AddValue("valueData", valueData);
			info.AddValue("error", error);
            info.AddValue("errorUser", errorUser);
		}
		#endregion
	}
}
