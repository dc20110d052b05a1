namespace MonS3API {
	/// <summary>
	/// Trida pro praci s MON3 API - Data() pro agendu.
	/// </summary>
	public class MonS3APIDataAgenda : MonS3APIDataBase {
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="parent">Nadrazeny objekt, ze ktereho je tato trida inicializovana.</param>
		/// <param name="objectGUID">ObjectGUID tohoto online objektu.</param>
		public MonS3APIDataAgenda( MonS3APIDataMain parent, byte[] objectGUID ) : base( parent, objectGUID ) {
		}
		
		/// <summary>
		/// Nastaví aktuální agendu pro aktuální uživatelské jméno a heslo.
		/// </summary>
		/// <param name="agendaExt">Externí název agendy.</param>
		public void SetAgenda( string agendaExt ) {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "Agenda.SetAgenda" );
			parser.AddStr( agendaExt );
			parser.Call();
		}
		
		/// <summary>
		/// Vrací informace o agendě.
		/// </summary>
		/// <returns>Informace o agendě.</returns>
		public MonS3APIAgenda GetAgendaInfo() {
			_MonS3APIParser parser;

			parser = _CreateParser( "Agenda.GetAgendaInfo" );
			parser.Call();
			
			return _ParseAgendaInfo( parser );
		}
		
		/// <summary>
		/// Vrací info o rocích.
		/// </summary>
		/// <returns>Kolekce rocniku.</returns>
		public MonS3APIYearList GetYearList() {
			_MonS3APIParser parser;
			uint count;
			int i, order;
			System.DateTime dateFrom, dateTill;
			MonS3APIRight right;
			string name;
			MonS3APIYearList retval;
			MonS3APIYear item;
			
			parser = _CreateParser( "Agenda.GetYearList" );
			parser.Call();
			
			count = parser.GetArray();
			retval = new MonS3APIYearList();
			retval.Capacity = (int)count;
			for( i = 0; i < count; i++ ) {
				order = parser.GetWord();
				dateFrom = parser.GetDate();
				dateTill = parser.GetDate();
				right = (MonS3APIRight)parser.GetByte();
				name = parser.GetStr();
				item = new MonS3APIYear( order, dateFrom, dateTill, right, name );
				retval.Add( item );
			}
			
			return retval;
		}
	}
	
	/// <summary>
	/// Informace o ročníku agendy.
	/// </summary>
	public class MonS3APIYear {
		/// <summary>
		/// Pořadí ročníku.
		/// </summary>
		public readonly int Order;
		
		/// <summary>
		/// Začátek ročníku.
		/// </summary>
		public readonly System.DateTime DateFrom;
		
		/// <summary>
		/// Konec ročníku.
		/// </summary>
		public readonly System.DateTime DateTill;
		
		/// <summary>
		/// Oprávnění uživatele.
		/// </summary>
		public readonly MonS3APIRight Right;
		
		/// <summary>
		/// Název ročníku.
		/// </summary>
		public readonly string Name;
		
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="order">Pořadí ročníku.</param>
		/// <param name="dateFrom">Začátek ročníku.</param>
		/// <param name="dateTill">Konec ročníku.</param>
		/// <param name="right">Oprávnění uživatele.</param>
		/// <param name="name">Název ročníku.</param>
		public MonS3APIYear( int order, System.DateTime dateFrom, System.DateTime dateTill, MonS3APIRight right, string name ) {
			Order = order;
			DateFrom = dateFrom;
			DateTill = dateTill;
			Right = right;
			Name = name;
		}
	}
	
	/// <summary>
	/// Collection pro třídu MonS3APIYear.
	/// </summary>
	public class MonS3APIYearList : System.Collections.Generic.List<MonS3APIYear> {
	}
}
