using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonS3API;
using Xunit;
using static MonS3API.Tests.Session;
using Op = MonS3API.MonS3APIDataWhereOperator;
using ExType = MonS3API.MonS3APIExceptionType;

namespace MonS3API.Tests {
	/// <summary>
	/// The jobs of the library through the stand-in of stubs/, each on a fresh copy of the sample data.
	/// </summary>
	public class JobTests {
		[Fact] // jobs 1 and 2
		public void LoadAndUnloadTheLibrary() {
			MonS3APIDataMain main = new MonS3APIDataMain();
			Throws(ExType.FileNotFound, () => main.LoadDLL(Library + ".missing", "Tests"));
			Throws(ExType.LoadDll, () => main.LoadDLL(Path.Combine(AppContext.BaseDirectory, "Data", "program.db"), "Tests"));
			Throws(ExType.LoadDll, () => main.LoadDLL(Path.Combine(AppContext.BaseDirectory, "libkernel32.dll.so"), "Tests"));
			Throws(ExType.AppName, () => main.LoadDLL(Library, ""));
			Throws(ExType.DLLNotLoaded, () => main.FindData());
			main.LoadDLL(Library, "Tests");
			Assert.Equal("", main.FindDLL());
			main.UnLoadDLL();
			Throws(ExType.DLLNotLoaded, () => main.GetProgramInstance());
		}

		[Fact] // job 3
		public void FindAndSetTheDataFolder() {
			using Session session = new Session();
			Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Data"), session.Main.FindData());
			string empty = Directory.CreateDirectory(Path.Combine(session.DataPath, "empty")).FullName;
			Throws(ExType.DataPath, () => session.Main.SetDataPath(empty));
		}

		[Fact] // jobs 4, 10 and 11: each data object works on its own database
		public void DataObjectsConnectToTheirDatabases() {
			using Session session = new Session();
			MonS3APIDataProgram program = session.Main.GetProgramInstance();
			Throws(ExType.NotConnected, () => program.GetTableList());
			program.ConnectData();
			Throws(ExType.AlreadyConnected, () => program.ConnectData());
			Assert.Equal(new[] { "agendy", "prava", "uzivatele" }, program.GetTableList().Select(t => t.Name));
			program.DisconnectData();
			Throws(ExType.NotConnected, () => program.GetRowCount("agendy"));

			MonS3APIDataAgenda agenda = session.Agenda();
			MonS3APITable table = agenda.GetTableList().Single(t => t.Name == "Adresar");
			Assert.Equal(MonS3APIRight.Allowed, table.RightW);
			MonS3APITableColumnList columns = agenda.GetTableColumns("Adresar");
			Assert.Equal(new[] { MonS3APIColumnDataType.Int, MonS3APIColumnDataType.String, MonS3APIColumnDataType.Int64,
				MonS3APIColumnDataType.Decimal, MonS3APIColumnDataType.Bool, MonS3APIColumnDataType.Date, MonS3APIColumnDataType.Time,
				MonS3APIColumnDataType.DateTime, MonS3APIColumnDataType.Data }, columns.Select(c => c.DataType));
			Assert.Equal(50, columns[1].SimpleDataSize);
			Throws(ExType.TableNotFound, () => agenda.GetTableColumns("Nic"));
		}

		[Fact] // jobs 5 and 6
		public void LogInAndOut() {
			using Session session = new Session();
			MonS3APIDataProgram program = session.Main.GetProgramInstance();
			Assert.Equal(MonS3APILoginInformation.NotLogged, program.GetLoginInformation());
			Throws(ExType.NotLogged, () => program.GetUserInfo());
			Assert.NotEqual("heslo", program.TranslatePassword("heslo"));
			Assert.False(program.Login(program.TranslatePassword("spatne")));
			Assert.True(program.Login(program.TranslatePassword("heslo")));
			Throws(ExType.AlreadyLogged, () => program.Login(program.TranslatePassword("heslo")));
			Assert.Equal(MonS3APILoginInformation.Logged, program.GetLoginInformation());
			using (Session other = new Session())
				Assert.Equal(MonS3APILoginInformation.NotLogged, other.Main.GetProgramInstance().GetLoginInformation());
			MonS3APIUserInfo user = program.GetUserInfo();
			Assert.Equal(("ADM", 1, "admin", "Jan Novák"), (user.UserCode, user.UserIdKey, user.UserName, user.FullName));
			Assert.Equal(new[] { "Adresar Čtení", "Adresar Zápis", "Dokumenty Čtení" }, program.GetUserRights().Select(r => r.TypSeznamu + " " + r.Name));
			program.Logout();
			Throws(ExType.NotLogged, () => program.GetUserInfo());
			Throws(ExType.NotLogged, () => program.Logout());
		}

		[Fact] // job 7
		public void ListTheAgendas() {
			using Session session = new Session();
			MonS3APIDataProgram program = session.Main.GetProgramInstance();
			MonS3APIAgendaList agendas = program.GetListAgend();
			Assert.Equal(new[] { "dem", "fir" }, agendas.Select(a => a.Ext));
			Assert.True(agendas.GetByExt("DEM").IsDemo);
			Assert.Null(agendas.GetByExt("xyz"));
			Assert.Equal("fir", agendas.GetFirstNoDemo().Ext);
			MonS3APIAgenda info = program.GetAgendaInfo("fir");
			Assert.Equal(("Firma s.r.o.", "FIRMA", "12345678", false), (info.VisibleName, info.Name, info.IC, info.IsDemo));
			Throws(ExType.FileNotFound, () => program.GetAgendaInfo("xyz"));
		}

		[Fact] // jobs 8 and 9
		public void OpenAnAgendaAndItsDocuments() {
			using Session session = new Session();
			MonS3APIDataAgenda agenda = session.Main.GetAgendaInstance();
			Throws(ExType.AgendaNotSelect, () => agenda.ConnectData());
			Throws(ExType.FileNotFound, () => agenda.SetAgenda("xyz"));
			agenda.SetAgenda("FIR");
			Throws(ExType.NotLogged, () => agenda.ConnectData());
			session.LoggedIn();
			agenda.ConnectData();
			Assert.Equal("Firma s.r.o.", agenda.GetAgendaInfo().VisibleName);
			MonS3APIYear year = agenda.GetYearList()[1];
			Assert.Equal((2, new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Rok 2026"), (year.Order, year.DateFrom, year.DateTill, year.Name));

			MonS3APIDataDokumenty documents = session.Main.GetDokumentyInstance();
			documents.SetAgenda("fir");
			documents.ConnectData();
			MonS3APIDataValueList values = new MonS3APIDataValueList();
			values.AddValue("nazev", Str("Nový.txt"));
			int id = documents.AddRow("Dokumenty", values);
			MonS3APIDataSelectResult rows = documents.GetRows("Dokumenty", All(), sort: new MonS3APIDataSortList { new MonS3APIDataSort("id", MonS3APIDataSortType.Desc) });
			Assert.True(rows.Next());
			Assert.Equal((id, "Nový.txt"), (rows.GetColByName("ID").AsInt, rows.GetColByName("nazev").AsString));
			Assert.Equal(3, rows.Count);
		}

		[Fact] // jobs 12 and 13
		public void LockTimeoutAndTransactions() {
			using Session session = new Session();
			MonS3APIDataAgenda agenda = session.Agenda();
			agenda.SettingsLockTimeout = -1;
			Assert.Equal(-1, agenda.SettingsLockTimeout);
			MonS3APIDataValueList values = new MonS3APIDataValueList();
			values.AddValue("firma", Str("Nová"));

			Throws(ExType.NoTransaction, () => agenda.TransactionCommit());
			agenda.TransactionStart();
			Throws(ExType.TransactionAlreadyExists, () => agenda.TransactionStart());
			int dropped = agenda.AddRow("Adresar", values);
			agenda.TransactionRollback();
			Assert.False(agenda.GetRowExists("Adresar", Where("id", Op.Equals, Int(dropped))));
			agenda.TransactionStart();
			int kept = agenda.AddRow("Adresar", values);
			agenda.TransactionCommit();
			Assert.True(agenda.GetRowExists("Adresar", Where("id", Op.Equals, Int(kept))));
		}

		[Fact] // jobs 14 and 15: conditions
		public void ConditionsPickTheRightRows() {
			using Session session = new Session();
			MonS3APIDataAgenda agenda = session.Agenda();
			MonS3APIDataWhereList where = new MonS3APIDataWhereList();
			where.AddBracketStart();
			where.AddWhere("firma", Op.BeginsWith, Str("Alfa"));
			where.AddOperatorOR();
			where.AddWhere("firma", Op.Contains, Str("Nov"));
			where.AddBracketEnd();
			where.AddOperatorOR();
			where.AddBracketStart();
			where.AddWhere("id", Op.InValues, new MonS3APIValueList { Int(2), Int(5) });
			where.AddOperatorAND();
			where.AddWhere("kredit", Op.Between, new MonS3APIValueList { new MonS3APIValue { AsDecimal = -100 }, new MonS3APIValue { AsDecimal = 500 } });
			where.AddOperatorAND();
			where.AddWhere("firma", Op.NotEndsWith, Str("x"));
			where.AddBracketEnd();
			Assert.Equal(new List<int> { 1, 2, 4 }, Ids(agenda.GetRows("Adresar", All(), where)));
			Assert.Equal(3, agenda.GetRowCount("Adresar", where));
			Assert.Equal(5, agenda.GetRowCount("Adresar"));
			Assert.False(agenda.GetRowExists("Adresar", Where("firma", Op.EndsWith, Str("x"))));

			MonS3APIDataSortList sort = new MonS3APIDataSortList();
			sort.AddSort("kredit", MonS3APIDataSortType.Desc);
			Assert.Equal(new List<int> { 5, 3 }, Ids(agenda.GetRows("Adresar", All(), null, sort, 1, 2)));
			Assert.False(agenda.GetRows("Adresar", All(), Where("id", Op.GreaterThan, Int(99))).Next());
			Throws(ExType.TableNotFound, () => agenda.GetRows("Nic", All()));
			Throws(ExType.ColNotFound, () => agenda.GetRowCount("Adresar", Where("nic", Op.Equals, Int(1))));
			Throws(ExType.SelectWhat, () => agenda.GetRows("Adresar", new MonS3APIDataWhatList()));
		}

		[Fact] // job 15: values
		public void EveryValueTypeComesBackAsItWasAdded() {
			using Session session = new Session();
			MonS3APIDataAgenda agenda = session.Agenda();
			byte[] logo = { 0, 1, 255 };
			MonS3APIDataValueList values = new MonS3APIDataValueList();
			values.AddValue("firma", Str("Žluťoučký kůň"));
			values.AddValue("ico", new MonS3APIValue { AsInt64 = 9876543210L });
			values.AddValue("kredit", new MonS3APIValue { AsDecimal = 1234.56m });
			values.AddValue("aktivni", new MonS3APIValue { AsBool = true });
			values.AddValue("zalozeno", new MonS3APIValue { AsDate = new DateTime(2024, 2, 29) });
			values.AddValue("otevreno", new MonS3APIValue { AsTime = new TimeSpan(0, 7, 45, 30, 250) });
			values.AddValue("zmeneno", new MonS3APIValue { AsDateTime = new DateTime(2026, 12, 13, 23, 59, 58) });
			values.AddValue("logo", new MonS3APIValue { AsData = logo });
			int id = agenda.AddRow("Adresar", values);
			MonS3APIDataWhatList what = new MonS3APIDataWhatList { new MonS3APIDataWhat("ico"), new MonS3APIDataWhat("firma") };
			what.AddAll();
			MonS3APIDataSelectResult rows = agenda.GetRows("Adresar", what, Where("id", Op.Equals, Int(id)));
			Assert.True(rows.Next());
			Assert.Equal("Žluťoučký kůň", rows.GetColByName("firma").AsString);
			Assert.Equal(9876543210L, rows.GetColByName("ico").AsInt64);
			Assert.Equal(1234.56m, rows.GetColByName("kredit").AsDecimal);
			Assert.True(rows.GetColByName("aktivni").AsBool);
			Assert.Equal(new DateTime(2024, 2, 29), rows.GetColByName("zalozeno").AsDate);
			Assert.Equal(new TimeSpan(0, 7, 45, 30, 250), rows.GetColByName("otevreno").AsTime);
			Assert.Equal(new DateTime(2026, 12, 13, 23, 59, 58), rows.GetColByName("zmeneno").AsDateTime);
			Assert.Equal(logo, rows.GetColByName("logo").AsData);
			Assert.Equal(_MonS3APIParser.ValType.Empty, rows.GetColByName("nic").ValType);
			agenda.SettingErrorIfColNotFound = true;
			Throws(ExType.ColNotFound, () => rows.GetColByName("nic"));
			Assert.False(rows.Next());

			values = new MonS3APIDataValueList();
			values.AddValue("firma", new MonS3APIValue());
			rows = agenda.GetRows("Adresar", All(), Where("id", Op.Equals, Int(agenda.AddRow("Adresar", values))));
			Assert.True(rows.Next());
			Assert.Equal(_MonS3APIParser.ValType.Empty, rows.GetColByName("firma").ValType);
		}

		[Fact] // job 16
		public void UpdateAndDeleteRows() {
			using Session session = new Session();
			MonS3APIDataAgenda agenda = session.Agenda();
			MonS3APIDataValueList values = new MonS3APIDataValueList();
			values.AddValue("aktivni", new MonS3APIValue { AsBool = false });
			values.AddValue("firma", Str("Změněno"));
			Assert.Equal(3, agenda.UpdateRows("Adresar", values, Where("aktivni", Op.Equals, new MonS3APIValue { AsBool = true })));
			Assert.Equal(5, agenda.GetRowCount("Adresar", Where("aktivni", Op.Equals, new MonS3APIValue { AsBool = false })));
			Throws(ExType.DeleteAll, () => agenda.DeleteRows("Adresar", null));
			Assert.Equal(3, agenda.DeleteRows("Adresar", Where("firma", Op.Equals, Str("Změněno"))));
			Assert.Equal(2, agenda.DeleteAll("Adresar"));
			Assert.Equal(0, agenda.GetRowCount("Adresar"));
		}
	}
}
