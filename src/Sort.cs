using System;
using System.Collections.Generic;

namespace MonS3API {
	/// <summary>
	/// One sort entry, a column name with a direction.
	/// </summary>
	public class MonS3APIDataSort {
		public readonly string Column;
		public readonly MonS3APIDataSortType Type;

		public MonS3APIDataSort(string column, MonS3APIDataSortType type) {
			this.Column = column;
			this.Type = type;
		}
	}

	public class MonS3APIDataSortList : List<MonS3APIDataSort> {
		public void AddSort(string column, MonS3APIDataSortType type) {
			this.Add(new MonS3APIDataSort(column, type));
		}
	}

	public enum MonS3APIDataSortType {
		Asc, Desc
	}
}
