using System;
using MonS3API;
using Xunit;
using static MonS3API.Tests.Session;

namespace MonS3API.Tests {
	public class TextTests {
		[Fact] // job 17
		public void GetSQLCommandStringJoinsBracketsOperatorsAndEachOperatorGroup() {
			MonS3APIDataWhereList where = new MonS3APIDataWhereList();
			where.AddBracketStart();
			where.AddWhere("firma", MonS3APIDataWhereOperator.NotEquals, Str("O'Neil"));
			where.AddOperatorOR();
			where.AddWhere("kredit", MonS3APIDataWhereOperator.GreaterEq, new MonS3APIValue { AsDecimal = 1.5m });
			where.AddBracketEnd();
			where.AddOperatorAND();
			where.AddWhere("firma", MonS3APIDataWhereOperator.NotContains, Str("O'Neil"));
			where.AddOperatorAND();
			where.AddWhere("firma", MonS3APIDataWhereOperator.BeginsWith, Str("A"));
			where.AddOperatorAND();
			where.AddWhere("id", MonS3APIDataWhereOperator.InValues, new MonS3APIValueList { Int(1), Int(2), new MonS3APIValue() });
			where.AddOperatorAND();
			where.AddWhere("zalozeno", MonS3APIDataWhereOperator.NotBetween, new MonS3APIValueList {
				new MonS3APIValue { AsDate = new DateTime(2020, 1, 2) }, new MonS3APIValue { AsDateTime = new DateTime(2021, 3, 4, 5, 6, 7) } });
			Assert.Equal(" ( firma != 'O''Neil' OR  kredit >= 1.5) AND  firma NOT LIKE '%O''Neil%'  AND  firma LIKE 'A%'  AND "
				+ " id IN (1, 2, NULL) AND  zalozeno NOT BETWEEN '2020-01-02' AND '2021-03-04 05:06:07'", where.GetSQLCommandString());
		}

		[Fact] // job 18
		public void MessageComesFromTheTypeAndOnGetMessageMayReplaceIt() {
			Assert.Equal("Tabulka nebyla nalezena.", new MonS3APIException(MonS3APIExceptionType.TableNotFound, "x").Message);
			EventHandler handler = (sender, e) => ((MonS3APIException)sender).MessageStr = "Table not found: " + ((MonS3APIException)sender).Detail;
			MonS3APIException.OnGetMessage += handler;
			try {
				Assert.Equal("Table not found: x", new MonS3APIException(MonS3APIExceptionType.TableNotFound, "x").Message);
			} finally {
				MonS3APIException.OnGetMessage -= handler;
			}
			Assert.Equal("Soubor nebyl nalezen.", new MonS3APIException(MonS3APIExceptionType.FileNotFound, "x").Message);
		}
	}
}
