using System;
using System.Collections.Generic;
using System.Text;

namespace MonS3API {
	/// <summary>
	/// One node of a flat filter list. Brackets and AND or OR carry only Type, leaving Column,
	/// Operator and Values null. Where nodes carry all fields.
	/// </summary>
	public class MonS3APIDataWhere {
		public readonly MonS3APIDataWhereType Type;
		public readonly string Column;
		public readonly MonS3APIDataWhereOperator Operator;
		public readonly MonS3APIValueList Values;

		public MonS3APIDataWhere(MonS3APIDataWhereType type) {
			this.Type = type;
		}

		public MonS3APIDataWhere(string column, MonS3APIDataWhereOperator op, MonS3APIValue value) {
			this.Type = MonS3APIDataWhereType.Where;
			this.Column = column;
			this.Operator = op;
			this.Values = new MonS3APIValueList();
			this.Values.Add(value);
		}

		public MonS3APIDataWhere(string column, MonS3APIDataWhereOperator op, MonS3APIValueList values) {
			this.Type = MonS3APIDataWhereType.Where;
			this.Column = column;
			this.Operator = op;
			this.Values = values;
		}
	}

	public class MonS3APIDataWhereList : List<MonS3APIDataWhere> {
		public void AddBracketStart() {
			this.Add(new MonS3APIDataWhere(MonS3APIDataWhereType.BracketStart));
		}

		public void AddBracketEnd() {
			this.Add(new MonS3APIDataWhere(MonS3APIDataWhereType.BracketEnd));
		}

		public void AddOperatorAND() {
			this.Add(new MonS3APIDataWhere(MonS3APIDataWhereType.OperatorAND));
		}

		public void AddOperatorOR() {
			this.Add(new MonS3APIDataWhere(MonS3APIDataWhereType.OperatorOR));
		}

		public void AddWhere(string column, MonS3APIDataWhereOperator op, MonS3APIValue value) {
			this.Add(new MonS3APIDataWhere(column, op, value));
		}

		public void AddWhere(string column, MonS3APIDataWhereOperator op, MonS3APIValueList values) {
			this.Add(new MonS3APIDataWhere(column, op, values));
		}

		/// <summary>
		/// Builds the filter text by joining the nodes in list order, with no check of bracket
		/// balance or operator placement. Equals and the other comparison operators use only the
		/// first value, Between uses the first two, and the In operators use all values.
		/// </summary>
		public string GetSQLCommandString() {
			StringBuilder result = new StringBuilder();
			foreach (MonS3APIDataWhere d in this) {
				switch (d.Type) {
				case MonS3APIDataWhereType.BracketStart:
					result.Append(" (");
					break;
				case MonS3APIDataWhereType.BracketEnd:
					result.Append(")");
					break;
				case MonS3APIDataWhereType.OperatorAND:
					result.Append(" AND ");
					break;
				case MonS3APIDataWhereType.OperatorOR:
					result.Append(" OR ");
					break;
				case MonS3APIDataWhereType.Where:
					result.Append(" " + d.Column + " ");
					switch (d.Operator) {
					case MonS3APIDataWhereOperator.Equals:
						result.Append("= " + d.Values[0].ToSQLString());
						break;
					case MonS3APIDataWhereOperator.NotEquals:
						result.Append("!= " + d.Values[0].ToSQLString());
						break;
					case MonS3APIDataWhereOperator.LessThan:
						result.Append("< " + d.Values[0].ToSQLString());
						break;
					case MonS3APIDataWhereOperator.LessEq:
						result.Append("<= " + d.Values[0].ToSQLString());
						break;
					case MonS3APIDataWhereOperator.GreaterThan:
						result.Append("> " + d.Values[0].ToSQLString());
						break;
					case MonS3APIDataWhereOperator.GreaterEq:
						result.Append(">= " + d.Values[0].ToSQLString());
						break;
					case MonS3APIDataWhereOperator.BeginsWith:
					case MonS3APIDataWhereOperator.NotBeginsWith:
					case MonS3APIDataWhereOperator.EndsWith:
					case MonS3APIDataWhereOperator.NotEndsWith:
					case MonS3APIDataWhereOperator.Contains:
					case MonS3APIDataWhereOperator.NotContains:
						if (d.Operator == MonS3APIDataWhereOperator.NotBeginsWith || d.Operator == MonS3APIDataWhereOperator.NotEndsWith || d.Operator == MonS3APIDataWhereOperator.NotContains)
							result.Append("NOT ");
						result.Append("LIKE '");
						if (d.Operator == MonS3APIDataWhereOperator.EndsWith || d.Operator == MonS3APIDataWhereOperator.NotEndsWith || d.Operator == MonS3APIDataWhereOperator.Contains || d.Operator == MonS3APIDataWhereOperator.NotContains)
							result.Append("%");
						// Single quotes are doubled and a null string becomes empty. For example,
						// O'Neil with Contains gives LIKE '%O''Neil%'.
						result.Append((d.Values[0].AsString ?? string.Empty).Replace("'", "''"));
						if (d.Operator == MonS3APIDataWhereOperator.BeginsWith || d.Operator == MonS3APIDataWhereOperator.NotBeginsWith || d.Operator == MonS3APIDataWhereOperator.Contains || d.Operator == MonS3APIDataWhereOperator.NotContains)
							result.Append("%");
						result.Append("' ");
						break;
					case MonS3APIDataWhereOperator.InValues:
					case MonS3APIDataWhereOperator.NotInValues:
						if (d.Operator == MonS3APIDataWhereOperator.NotInValues)
							result.Append("NOT ");
						result.Append("IN (");
						// An empty value list gives IN ().
						for (int i = 0; i < d.Values.Count;i ++) {
							if (i > 0)
								result.Append(", ");
							result.Append(d.Values[i].ToSQLString());
						}
						result.Append(")");
						break;
					case MonS3APIDataWhereOperator.Between:
					case MonS3APIDataWhereOperator.NotBetween:
						if (d.Operator == MonS3APIDataWhereOperator.NotBetween)
							result.Append("NOT ");
						result.Append("BETWEEN " + d.Values[0].ToSQLString() + " AND " + d.Values[1].ToSQLString());
						break;
					}
					break;
				}
			}
			return result.ToString();
		}
	}

	public enum MonS3APIDataWhereType {
		BracketStart, BracketEnd, OperatorAND, OperatorOR, Where
	}

	public enum MonS3APIDataWhereOperator {
		Equals, NotEquals, LessThan, LessEq, GreaterThan, GreaterEq,
		BeginsWith, NotBeginsWith, EndsWith, NotEndsWith, Contains, NotContains,
		InValues, NotInValues, Between, NotBetween
	}
}
