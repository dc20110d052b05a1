using System;
using System.Collections.Generic;

namespace MonS3API {
	/// <summary>
	/// Reads rows lazily from a parser positioned after the call. Call Next before reading each
	/// row, including the first.
	/// </summary>
	public class MonS3APIDataSelectResult {
		private readonly MonS3APIDataBase dataBase;
		private readonly _MonS3APIParser parser;
		private int row;
		private readonly List<string> cols;
		public readonly int Count;
		private MonS3APIValueList data = new MonS3APIValueList();

		public MonS3APIDataSelectResult(MonS3APIDataBase dataBase, _MonS3APIParser parser) {
			this.dataBase = dataBase;
			this.parser = parser;
			this.row = -1;
			// With zero rows no column header follows, so cols stays null. Next returns false
			// before touching it.
			this.Count = (int)parser.GetArray();
			if (this.Count == 0)
				return;
			int colCount = (int)parser.GetArray();
			cols = new List<string>();
			cols.Capacity = colCount;
			for (int i = 0; i < colCount; i++)
				cols.Add(parser.GetStr());
		}

    	/// <summary>
    	/// Each cell starts with a type word. An unknown type leaves a default value and reads
    	/// nothing more, so every later cell and row would be misread.
    	/// </summary>
    	public bool Next() {
			data.Clear();
			this.row++; 
			if (this.row >= this.Count) 
				return false;
			for(int i = 0; i < cols.Count; i++) {
				MonS3APIValue val = new MonS3APIValue();
				_MonS3APIParser.ValType vT = (_MonS3APIParser.ValType)parser._ReadWord();
				switch (vT) {
					case _MonS3APIParser.ValType.Int: 		val.AsInt = parser._ReadInt() ; break;
					case _MonS3APIParser.ValType.Int64: 	val.AsInt64 = parser._ReadInt64(); break;
					case _MonS3APIParser.ValType.Ext: 		val.AsDecimal = parser._ReadDecimal(); break;
					case _MonS3APIParser.ValType.Str: 		val.AsString = parser._ReadStr(); break;
					case _MonS3APIParser.ValType.Bool: 		val.AsBool = parser._ReadBool(); break;
					case _MonS3APIParser.ValType.Date: 		val.AsDate = parser._ReadDate(); break;
					case _MonS3APIParser.ValType.Time: 		val.AsTime = parser._ReadTime().TimeOfDay; break;
					case _MonS3APIParser.ValType.DateTime:	val.AsDateTime = parser._ReadDateTime(); break;
					case _MonS3APIParser.ValType.Data: 		val.AsData = parser._ReadData(); break;
			   	}
				data.Add(val);
			}
			return true;
		}

		public MonS3APIValue GetColByName(string column) {
			// Column names are lower-cased before comparing, so stored names must already be lower
			// case to match.
			column = column.ToLower();
			for (int i = 0; i < cols.Count; i++)
				if (cols[i] == column)
					return data[i];
			if (dataBase.SettingErrorIfColNotFound)
				throw new MonS3APIException(MonS3APIExceptionType.ColNotFound, string.Empty);
			else
				return new MonS3APIValue();
		}
	}
}
