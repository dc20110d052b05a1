using System.Collections.Generic;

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
}
