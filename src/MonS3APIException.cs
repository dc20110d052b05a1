using System;

namespace MonS3API {
	/// <summary>
	/// Its Message is the Czech text chosen by ExceptionType. A type with no case in the switch
	/// leaves MessageStr null.
	/// </summary>
	public class MonS3APIException: Exception {
		public MonS3APIExceptionType ExceptionType;
		public string Detail;
		public string MessageStr;
		private static EventHandler OnGetMessageHandler;

		public MonS3APIException(MonS3APIExceptionType ExceptionType, string Detail) {
			this.ExceptionType = ExceptionType;
			this.Detail = Detail;
			switch (ExceptionType)
			{
				case MonS3APIExceptionType.Unknown:
					this.MessageStr = "Neznámá chyba.";
					break;
				case MonS3APIExceptionType.UnknownFunction:
					this.MessageStr = "Neznámá funkce.";
					break;
				case MonS3APIExceptionType.UnknownDBError:
					this.MessageStr = "Neznámá chyba databáze.";
					break;
				case MonS3APIExceptionType.FileNotFound:
					this.MessageStr = "Soubor nebyl nalezen.";
					break;
				case MonS3APIExceptionType.AppName:
					this.MessageStr = "Parametr AppName nebyl nastaven.";
					break;
				case MonS3APIExceptionType.LoadDll:
					this.MessageStr = "Chyba při načítání DLL.";
					break;
				case MonS3APIExceptionType.DLLNotLoaded:
					this.MessageStr = "DLL nebylo načteno.";
					break;
				case MonS3APIExceptionType.DataPath:
					this.MessageStr = "Neplatná cesta k programu.";
					break;
				case MonS3APIExceptionType.NotConnected:
					this.MessageStr = "Program není připojen k databázi.";
					break;
				case MonS3APIExceptionType.AlreadyConnected:
					this.MessageStr = "Program je již připojen k databázi.";
					break;
				case MonS3APIExceptionType.OldClient:
					this.MessageStr = "Plugin není ověřený pro tuto verzi klientského programu.";
					break;
				case MonS3APIExceptionType.OldAPI:
					this.MessageStr = "Plugin požaduje novější API klientského programu.";
					break;
				case MonS3APIExceptionType.DBNewer:
					this.MessageStr = "DLL pouzívá novější schéma databáze.";
					break;
				case MonS3APIExceptionType.DBElder:
					this.MessageStr = "DLL pouzívá starší schéma databáze.";
					break;
				case MonS3APIExceptionType.NotLogged:
					this.MessageStr = "Nejsou přihlášeni žádní uživatelé.";
					break;
				case MonS3APIExceptionType.SHA256:
					this.MessageStr = "DLL požaduje přihlázení uživatelů bez hesla.";
					break;
				case MonS3APIExceptionType.AlreadyLogged:
					this.MessageStr = "Uživatelé jsou již přihlášeni.";
					break;
				case MonS3APIExceptionType.AgendaNotSelect:
					this.MessageStr = "Agenda není otevřena.";
					break;
				case MonS3APIExceptionType.NoTransaction:
					this.MessageStr = "Není spuštěna žádná transakce.";
					break;
				case MonS3APIExceptionType.TransactionAlreadyExists:
					this.MessageStr = "Transakce je již spuštěna.";
					break;
				case MonS3APIExceptionType.Timeout:
					this.MessageStr = "Operace trvá příliš dlouho.";
					break;
				case MonS3APIExceptionType.TableNotFound:
					this.MessageStr = "Tabulka nebyla nalezena.";
					break;
				case MonS3APIExceptionType.ColNotFound:
					this.MessageStr = "Sloupeček nebyl nalezen.";
					break;
				case MonS3APIExceptionType.NoRights:
					this.MessageStr = "Přístup odepřen.";
					break;
				case MonS3APIExceptionType.SelectWhat:
					this.MessageStr = "Vyberte sloupeky.";
					break;
				case MonS3APIExceptionType.DeleteAll:
					this.MessageStr = "Musíte specifikovat where klauzuli.";
					break;
				case MonS3APIExceptionType.BFWriteLock:
					this.MessageStr = "Záznam je zamčen pro zápis.";
					break;
			}
			// Handlers run at the end of the constructor and may replace MessageStr to localize
			// it. Message returns the replaced text.
			if (OnGetMessageHandler != null)
				OnGetMessageHandler(this, null);
		}

		public static event EventHandler OnGetMessage {
			add {
				OnGetMessageHandler += value;
			}
			remove {
				OnGetMessageHandler -= value;
			}
		}

		public override string Message {
			get {
				return this.MessageStr;
			}
		}
	}

	/// <summary>
	/// Error codes of the native answers; 0 is no error, so the codes start at 1.
	/// </summary>
	public enum MonS3APIExceptionType {
		Unknown = 1, UnknownFunction, UnknownDBError, FileNotFound, AppName, LoadDll, DLLNotLoaded,
		DataPath, NotConnected, AlreadyConnected, OldClient, OldAPI, DBNewer, DBElder, NotLogged, SHA256,
		AlreadyLogged, AgendaNotSelect, NoTransaction, TransactionAlreadyExists, Timeout, TableNotFound,
		ColNotFound, NoRights, SelectWhat, DeleteAll, BFWriteLock
	}
}
