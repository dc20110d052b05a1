using System.Collections.Generic;

namespace MonS3API {
	/// <summary>
	/// One entry in the list of columns to select.
	/// </summary>
	public class MonS3APIDataWhat {
		public readonly string Value;

		public MonS3APIDataWhat(string value) {
			this.Value = value;
		}
	}

	public class MonS3APIDataWhatList : List<MonS3APIDataWhat> {
		/// <summary>
		/// "*" selects every column.
		/// </summary>
		public void AddAll() {
			this.Add(new MonS3APIDataWhat("*"));
		}
	}
}
