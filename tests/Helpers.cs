using System;
using System.Collections.Generic;
using System.IO;
using MonS3API;
using Xunit;

// The stand-in keeps one mutex and OnGetMessage is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonS3API.Tests {
	/// <summary>
	/// The stand-in library from stubs/, loaded on its own copy of the sample Data folder.
	/// </summary>
	sealed class Session : IDisposable {
		public static readonly string Library = Path.Combine(AppContext.BaseDirectory, "MonS3API-x64.dll");
		public readonly MonS3APIDataMain Main = new MonS3APIDataMain();
		public readonly string DataPath = Path.Combine(Path.GetTempPath(), "mons3api-" + Guid.NewGuid().ToString("N"));

		public Session() {
			Directory.CreateDirectory(DataPath);
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
				File.Copy(file, Path.Combine(DataPath, Path.GetFileName(file)));
			Main.LoadDLL(Library, "Tests");
			Main.SetDataPath(DataPath);
		}

		public MonS3APIDataProgram LoggedIn() {
			MonS3APIDataProgram program = Main.GetProgramInstance();
			Assert.True(program.Login(program.TranslatePassword("heslo")));
			return program;
		}

		/// <summary>The agenda "fir", connected after a login.</summary>
		public MonS3APIDataAgenda Agenda() {
			LoggedIn();
			MonS3APIDataAgenda agenda = Main.GetAgendaInstance();
			agenda.SetAgenda("fir");
			agenda.ConnectData();
			return agenda;
		}

		public void Dispose() {
			Main.UnLoadDLL();
			Directory.Delete(DataPath, true);
		}

		public static void Throws(MonS3APIExceptionType type, Action action) {
			Assert.Equal(type, Assert.Throws<MonS3APIException>(action).ExceptionType);
		}

		public static MonS3APIValue Int(int value) { return new MonS3APIValue { AsInt = value }; }
		public static MonS3APIValue Str(string value) { return new MonS3APIValue { AsString = value }; }

		public static MonS3APIDataWhatList All() {
			MonS3APIDataWhatList what = new MonS3APIDataWhatList();
			what.AddAll();
			return what;
		}

		public static MonS3APIDataWhereList Where(string column, MonS3APIDataWhereOperator op, MonS3APIValue value) {
			MonS3APIDataWhereList where = new MonS3APIDataWhereList();
			where.AddWhere(column, op, value);
			return where;
		}

		public static List<int> Ids(MonS3APIDataSelectResult rows) {
			List<int> ids = new List<int>();
			while (rows.Next())
				ids.Add(rows.GetColByName("id").AsInt);
			return ids;
		}
	}
}
