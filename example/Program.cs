using System;
using System.IO;
using MonS3API;

// Loads the native API library from this program's folder (here the stand-in built from stubs/),
// logs in and reads and writes the first agenda that is not a demo.
MonS3APIDataMain main = new MonS3APIDataMain();
main.LoadDLL(Path.Combine(AppContext.BaseDirectory, "MonS3API-x64.dll"), "Example");
main.SetDataPath(main.FindData());

MonS3APIDataProgram program = main.GetProgramInstance();
if (!program.Login(program.LoginDialog(IntPtr.Zero)))
{
	Console.WriteLine("Login failed.");
	main.UnLoadDLL();
	return 1;
}
MonS3APIUserInfo user = program.GetUserInfo();
Console.WriteLine($"User: {user.UserCode} {user.UserName} ({user.FullName}, {user.TypUzivatele})");

MonS3APIAgendaList agendas = program.GetListAgend();
foreach (MonS3APIAgenda item in agendas)
	Console.WriteLine($"Agenda: {item.Ext} {item.VisibleName}{(item.IsDemo ? " (demo)" : "")}");

MonS3APIDataAgenda agenda = main.GetAgendaInstance();
agenda.SetAgenda(agendas.GetFirstNoDemo().Ext);
agenda.ConnectData();
foreach (MonS3APIYear year in agenda.GetYearList())
	Console.WriteLine($"Year: {year.Order} {year.Name} {year.DateFrom:yyyy-MM-dd} - {year.DateTill:yyyy-MM-dd}");
foreach (MonS3APITable table in agenda.GetTableList())
	Console.WriteLine($"Table: {table.Name}");

MonS3APIDataWhatList what = new MonS3APIDataWhatList();
what.AddAll();
MonS3APIDataWhereList where = new MonS3APIDataWhereList();
where.AddWhere("aktivni", MonS3APIDataWhereOperator.Equals, new MonS3APIValue { AsBool = true });
where.AddOperatorAND();
where.AddWhere("kredit", MonS3APIDataWhereOperator.GreaterThan, new MonS3APIValue { AsDecimal = 0 });
MonS3APIDataSortList sort = new MonS3APIDataSortList();
sort.AddSort("firma", MonS3APIDataSortType.Desc);
Console.WriteLine($"Rows where{where.GetSQLCommandString()}, by firma descending:");
PrintRows(agenda.GetRows("Adresar", what, where, sort));

MonS3APIDataValueList values = new MonS3APIDataValueList();
values.AddValue("firma", new MonS3APIValue { AsString = "Nová firma" });
values.AddValue("kredit", new MonS3APIValue { AsDecimal = 100.25m });
values.AddValue("zalozeno", new MonS3APIValue { AsDate = new DateTime(2026, 12, 1) });
MonS3APIDataWhereList added = new MonS3APIDataWhereList();
added.AddWhere("id", MonS3APIDataWhereOperator.Equals, new MonS3APIValue { AsInt = agenda.AddRow("Adresar", values) });
Console.WriteLine("Added row:");
PrintRows(agenda.GetRows("Adresar", what, added));

agenda.DisconnectData();
program.Logout();
main.UnLoadDLL();
return 0;

static void PrintRows(MonS3APIDataSelectResult rows)
{
	while (rows.Next())
		Console.WriteLine($"  {rows.GetColByName("id").AsInt} {rows.GetColByName("firma").AsString}, kredit {rows.GetColByName("kredit").AsDecimal}, založeno {rows.GetColByName("zalozeno").AsDate:yyyy-MM-dd}");
}
