using System;
using System.Collections.Generic;
using System.Globalization;

namespace MonS3API {
	/// <summary>
	/// Pairs a column name with the value to write to it.
	/// </summary>
	public class MonS3APIDataValue {
		public readonly string Column;
		public readonly MonS3APIValue Value;

		public MonS3APIDataValue(string column, MonS3APIValue value) {
			this.Column = column;
			this.Value = value;
		}
	}

	public class MonS3APIDataValueList : List<MonS3APIDataValue> {
		public void AddValue(string column, MonS3APIValue value) {
			this.Add(new MonS3APIDataValue(column, value));
		}
	}

	/// <summary>
	/// One value of a cell or a condition. Each As* setter sets the value and its ValType; a new
	/// value is empty.
	/// </summary>
	public class MonS3APIValue {
		private object _value;

		public _MonS3APIParser.ValType ValType { get; private set; }

		private void _Set(_MonS3APIParser.ValType type, object value) {
			ValType = type;
			_value = value;
		}

		public int AsInt {
			get { return _value == null ? 0 : Convert.ToInt32(_value, CultureInfo.InvariantCulture); }
			set { _Set(_MonS3APIParser.ValType.Int, value); }
		}

		public long AsInt64 {
			get { return _value == null ? 0 : Convert.ToInt64(_value, CultureInfo.InvariantCulture); }
			set { _Set(_MonS3APIParser.ValType.Int64, value); }
		}

		public decimal AsDecimal {
			get { return _value == null ? 0 : Convert.ToDecimal(_value, CultureInfo.InvariantCulture); }
			set { _Set(_MonS3APIParser.ValType.Ext, value); }
		}

		public string AsString {
			get { return _value == null ? null : Convert.ToString(_value, CultureInfo.InvariantCulture); }
			set { _Set(_MonS3APIParser.ValType.Str, value); }
		}

		public bool AsBool {
			get { return _value != null && Convert.ToBoolean(_value, CultureInfo.InvariantCulture); }
			set { _Set(_MonS3APIParser.ValType.Bool, value); }
		}

		public DateTime AsDate {
			get { return _value is DateTime date ? date.Date : DateTime.MinValue; }
			set { _Set(_MonS3APIParser.ValType.Date, value.Date); }
		}

		public TimeSpan AsTime {
			get { return _value is TimeSpan time ? time : TimeSpan.Zero; }
			set { _Set(_MonS3APIParser.ValType.Time, value); }
		}

		public DateTime AsDateTime {
			get { return _value is DateTime dateTime ? dateTime : DateTime.MinValue; }
			set { _Set(_MonS3APIParser.ValType.DateTime, value); }
		}

		public byte[] AsData {
			get { return _value as byte[]; }
			set { _Set(_MonS3APIParser.ValType.Data, value); }
		}

		/// <summary>
		/// The value as a SQL literal: text in single quotes with quotes doubled, numbers in the
		/// invariant culture, a bool as 1 or 0, dates and times as ISO text, data as X'hex', and an
		/// empty value as NULL.
		/// </summary>
		public string ToSQLString() {
			switch(ValType) {
				case _MonS3APIParser.ValType.Int:
				case _MonS3APIParser.ValType.Int64:
				case _MonS3APIParser.ValType.Ext:
					return Convert.ToString(_value, CultureInfo.InvariantCulture);
				case _MonS3APIParser.ValType.Str:
					return "'" + (AsString ?? string.Empty).Replace("'", "''") + "'";
				case _MonS3APIParser.ValType.Bool:
					return AsBool ? "1" : "0";
				case _MonS3APIParser.ValType.Date:
					return "'" + AsDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
				case _MonS3APIParser.ValType.Time:
					return "'" + AsTime.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture) + "'";
				case _MonS3APIParser.ValType.DateTime:
					return "'" + AsDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
				case _MonS3APIParser.ValType.Data:
					return "X'" + BitConverter.ToString(AsData ?? new byte[0]).Replace("-", "") + "'";
				default:
					return "NULL";
			}
		}
	}

	public class MonS3APIValueList : List<MonS3APIValue> {
	}
}
