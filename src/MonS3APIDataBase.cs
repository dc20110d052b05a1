namespace MonS3API {
	/// <summary>
	/// Parent trida pro tridy zajistujici praci se soubory agendy podle <c>DataType</c>.
	/// </summary>
	public class MonS3APIDataBase {
		/// <summary>
		/// MonS3API instance class, do ktere v konstruktoru predame sebe sama,
		/// pro vyuziti pri volani metod online.
		/// </summary>
		private readonly MonS3APIDataMain _parent;
		
		/// <summary>
		/// ObjectGUID tohoto online objektu.
		/// </summary>
		private readonly byte[] _objectGUID;
		
		/// <summary>
		/// Indikuje, zda v metodach <c>GetCol</c> vyhazovat chybu pokud sloupec nenajdeme.
		/// </summary>
		public bool SettingErrorIfColNotFound;
		
		/// <summary>
		/// konstruktor.
		/// </summary>
		/// <param name="parent">MonS3API nadrazeny objekt, ze ktereho je tato trida inicializovana.</param>
		/// <param name="objectGUID">ObjectGUID tohoto online objektu.</param>
		public MonS3APIDataBase( MonS3APIDataMain parent, byte[] objectGUID ) {
			_parent = parent;
			_objectGUID = objectGUID;
		}
		
		
		/// <summary>
		/// Destruktor.
		/// </summary>
		~MonS3APIDataBase() {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "_._Destroy", true );
			parser.Call();
		}
		
		
		/// <summary>
		/// Připojí tento objekt do online paměti.
		/// </summary>
		public void ConnectData() {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "_._Connect" );
			parser.Call();
		}
		
		
		/// <summary>
		/// Odpojí tento objekt z online paměti.
		/// </summary>
		public void DisconnectData() {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "_._Disconnect" );
			parser.Call();
		}
		
		
		/// <summary>
		/// Načte info o tabulkách.
		/// </summary>
		/// <returns>Seznam tabulek.</returns>
		public MonS3APITableList GetTableList() {
			_MonS3APIParser parser;
			uint count;
			int i;
			string name;
			MonS3APIRight rightR, rightW, rightD;
			MonS3APITableList retval;
			MonS3APITable item;

			parser = _CreateParser( "_._GetTableList" );
			parser.Call();
			
			count = parser.GetArray();
			retval = new MonS3APITableList();
			retval.Capacity = (int)count;
			for( i = 0; i < count; i++ ) {
				name = parser.GetStr();
				rightR = (MonS3APIRight)parser.GetByte();
				rightW = (MonS3APIRight)parser.GetByte();
				rightD = (MonS3APIRight)parser.GetByte();
				
				item = new MonS3APITable( name, rightR, rightW, rightD );
				retval.Add( item );
			}
			
			return retval;
		}
		
		
		/// <summary>
		/// Nacte info o sloupcich tabulky.
		/// </summary>
		/// <param name="TableName">Nazev tabulky.</param>
		/// <returns>Seznam sloupcu tabulky.</returns>
		public MonS3APITableColumnList GetTableColumns( string TableName ) {
			_MonS3APIParser parser;
			uint count;
			int i;
			string name;
			MonS3APIColumnDataType dataType;
			int simpleDataSize;
			MonS3APITableColumnList retval;
			MonS3APITableColumn item;
			

			parser = _CreateParser( "_._GetTableColumns" );
			parser.AddStr( TableName );
			parser.Call();
			
			count = parser.GetArray();
			retval = new MonS3APITableColumnList();
			retval.Capacity = (int)count;
			
			for( i = 0; i < count; i++ ) {
				name = parser.GetStr();
				dataType = (MonS3APIColumnDataType)parser.GetByte();
				simpleDataSize = (int)parser.GetCardinal();
				
				item = new MonS3APITableColumn( name, dataType, simpleDataSize );
				retval.Add( item );
			}
			
			return retval;
		}

		/// <summary>
		/// Nastavuje, jak dlouho se bude čekat na uvolnění zámku v souboru.
		/// </summary>
		public int SettingsLockTimeout {
			get {
				_MonS3APIParser parser;
				int retval;

				parser = _CreateParser( "_._SettingsLockTimeout_Get" );
				parser.Call();
				retval = parser.GetInt();
				return retval;
			}
			set {
				_MonS3APIParser parser;

				parser = _CreateParser( "_._SettingsLockTimeout_Set" );
				parser.AddInt( value );
				parser.Call();
			}
		}


		/// <summary>
		/// Zajistí začátek transakce.
		/// </summary>
		public void TransactionStart() {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "_._TransactionStart" );
			parser.Call();
		}


		/// <summary>
		/// Zajistí potvrzení zahájené transakce.
		/// </summary>
		public void TransactionCommit() {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "_._TransactionCommit" );
			parser.Call();
		}


		/// <summary>
		/// Zajistí zahození zahájené transakce.
		/// </summary>
		public void TransactionRollback() {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "_._TransactionRollback", true );
			parser.Call();
		}

		/// <summary>
		/// Zjišťuje, zda existuje řádek splňující dané podmínky.
		/// </summary>
		/// <param name="table">Tabulka, ze které chceme data.</param>
		/// <param name="where">Volitelně, podmínky, se kterými chceme řádky načítat.</param>
		public bool GetRowExists( string table, MonS3APIDataWhereList where = null ) {
			_MonS3APIParser parser;
			bool retval;

			parser = _CreateParser( "_._GetRowExists" );
			parser.AddStr( table );
			_WriteWhereList( parser, where );
			parser.Call();
			
			retval = parser.GetBool();
			return retval;
		}


		/// <summary>
		/// Zjišťuje počet řádků splňující dané podmínky.
		/// </summary>
		/// <param name="table">Tabulka, ze které chceme data.</param>
		/// <param name="where">Volitelně, podmínky, se kterými chceme řádky načítat.</param>
		public int GetRowCount( string table, MonS3APIDataWhereList where = null ) {
			_MonS3APIParser parser;
			int retval;

			parser = _CreateParser( "_._GetRowCount" );
			parser.AddStr( table );
			_WriteWhereList( parser, where );
			parser.Call();
			
			retval = (int)parser.GetCardinal();
			return retval;
		}


		/// <summary>
		/// Pokusí se načíst data.
		/// </summary>
		/// <param name="table">Tabulka, ze které chceme data.</param>
		/// <param name="what">Co se má ze sloupců vybrat.</param>
		/// <param name="where">Volitelně, podmínky, se kterými chceme řádky načítat.</param>
		/// <param name="sort">Volitelně, jak se mají seřadit načtené řádky.</param>
		/// <param name="from">Od kolikátého řádku chceme načítat (od nuly).</param>
		/// <param name="limit">Kolik řádku z daného rozsahu chceme načítat (-1 pro neomezené).</param>
		public MonS3APIDataSelectResult GetRows( string table, MonS3APIDataWhatList what, MonS3APIDataWhereList where = null, MonS3APIDataSortList sort = null, int from = 0, int limit = -1 ) {
			_MonS3APIParser parser;
			
			parser = _CreateParser( "_._GetRows" );
			parser.AddStr( table );
			_WriteWhatList( parser, what );
			_WriteWhereList( parser, where );
			_WriteSortList( parser, sort );
			parser.AddInt( from );
			parser.AddInt( limit );
			parser.Call();
			
			return new MonS3APIDataSelectResult( this, parser );
		}
		
		
		/// <summary>
		/// Přidá nový řádek.
		/// </summary>
		/// <param name="table">Tabulka, do které chceme přidat nový řádek.</param>
		/// <param name="values">Data, která se mají vložit do sloupců.</param>
		/// <returns>Číslo vytvořeného řádku.</returns>
		public int AddRow( string table, MonS3APIDataValueList values ) {
			_MonS3APIParser parser;
			int retval;
			
			parser = _CreateParser( "_._AddRow" );
			parser.AddStr( table );
			_WriteValueList( parser, values );
			parser.Call();
			
			retval = parser.GetInt();
			return retval;
		}


		/// <summary>
		/// Změní hodnoty ve sloupcích dané tabulky.
		/// </summary>
		/// <param name="table">Tabulka, na které se mají změny ve sloupce provést.</param>
		/// <param name="values">Data, se kterými se mají ve sloupcích změnit.</param>
		/// <param name="where">Volitelně, podmínky, se kterými chceme řádky změnit.</param>
		public int UpdateRows( string table, MonS3APIDataValueList values, MonS3APIDataWhereList where = null ) {
			_MonS3APIParser parser;
			int retval;
			
			parser = _CreateParser( "_._UpdateRows" );
			parser.AddStr( table );
			_WriteValueList( parser, values );
			_WriteWhereList( parser, where );
			parser.Call();
			
			retval = parser.GetInt();
			return retval;
		}


		/// <summary>
		/// Smaže řádky dané tabulky.
		/// </summary>
		/// <param name="table">Tabulka, ze které se mají řádky smazat.</param>
		/// <param name="where">Podmínky, se kterými chceme řádky smazat.</param>
		/// <returns>Počet dotčených řádků.</returns>
		public int DeleteRows( string table, MonS3APIDataWhereList where ) {
			_MonS3APIParser parser;
			int retval;
			
			parser = _CreateParser( "_._DeleteRows" );
			parser.AddStr( table );
			_WriteWhereList( parser, where );
			parser.Call();
			
			retval = parser.GetInt();
			return retval;
		}
		
		
		/// <summary>
		/// Maže veškerá data v tabulce.
		/// </summary>
		/// <param name="table">Tabulka, z níž se mají smazat data.</param>
		/// <returns>Počet dotčených řádků.</returns>
		public int DeleteAll( string table ) {
			_MonS3APIParser parser;
			int retval;
			
			parser = _CreateParser( "_._DeleteAll" );
			parser.AddStr( table );
			parser.Call();
			
			retval = parser.GetInt();
			return retval;
			
		}
		
		
		/// <summary>
		/// Vytváří <c>_MonS3APIParser</c> objekt pro zadané jméno funkce.
		/// </summary>
		/// <param name="func">Název volané funkce.</param>
		/// <param name="ignoreErrors">Indikuje, zda se budou ignorovat chyby.</param>
		/// <returns>Vrací instanci <c>_MonS3APIParser</c>.</returns>
		protected _MonS3APIParser _CreateParser( string func, bool ignoreErrors = false ) {
			return _parent._CreateParser( func, _objectGUID, ignoreErrors );
		}
			
		private void _WriteWhatList( _MonS3APIParser parser, MonS3APIDataWhatList list ) {
			MonS3APIDataWhat item;
			
			parser.AddArray( (uint)list.Count );
			foreach( MonS3APIDataWhat item1 in list ) {
				item = item1;
				parser.AddStr( item.Value );
			}
		}
		private void _WriteWhereList( _MonS3APIParser parser, MonS3APIDataWhereList list ) {
			MonS3APIDataWhere item;
			
			if( list == null ) {
				parser.AddArray( 0 );
				return;
			}
			
			parser.AddArray( (uint)list.Count );
			foreach( MonS3APIDataWhere item1 in list ) {
				item = item1;
				parser.AddByte( (byte)item.Type );
				if( item.Type == MonS3APIDataWhereType.Where ) {
					parser.AddStr( item.Column );
					parser.AddByte( (byte)item.Operator );
					_WriteValueList( parser, item.Values );
				}
			}
		}
		private void _WriteSortList( _MonS3APIParser parser, MonS3APIDataSortList list ) {
			MonS3APIDataSort item;
			
			if( list == null ) {
				parser.AddArray( 0 );
				return;
			}
			
			parser.AddArray( (uint)list.Count );
			foreach( MonS3APIDataSort item1 in list ) {
				item = item1;
				parser.AddStr( item.Column );
				parser.AddByte( (byte)item.Type );
			}
		}
		private void _WriteValueList( _MonS3APIParser parser, MonS3APIDataValueList list ) {
			MonS3APIDataValue item;
			
			parser.AddArray( (uint)list.Count );
			
			foreach( MonS3APIDataValue item1 in list ) {
				item = item1;
				parser.AddStr( item.Column );
				_WriteValue( parser, item.Value );
			}
		}
		private void _WriteValueList( _MonS3APIParser parser, MonS3APIValueList list ) {
			MonS3APIValue item;
			
			parser.AddArray( (uint)list.Count );
			
			foreach( MonS3APIValue item1 in list ) {
				item = item1;
				_WriteValue( parser, item );
			}
		}
		private void _WriteValue( _MonS3APIParser parser, MonS3APIValue value ) {
			switch( value.ValType ) {
				case _MonS3APIParser.ValType.Int:
					parser.AddInt( value.AsInt );
					break;
				case _MonS3APIParser.ValType.Int64:
					parser.AddInt64( value.AsInt64 );
					break;
				case _MonS3APIParser.ValType.Ext:
					parser.AddExt( value.AsDecimal );
					break;
				case _MonS3APIParser.ValType.Str:
					parser.AddStr( value.AsString );
					break;
				case _MonS3APIParser.ValType.Bool:
					parser.AddBool( value.AsBool );
					break;
				case _MonS3APIParser.ValType.Date:
					parser.AddDate( value.AsDate );
					break;
				case _MonS3APIParser.ValType.Time:
					parser.AddTime( new System.DateTime( 2000, 1, 1 ).Add( value.AsTime ) );
					break;
				case _MonS3APIParser.ValType.DateTime:
					parser.AddDateTime( value.AsDateTime );
					break;
				case _MonS3APIParser.ValType.Data:
					parser.AddData( value.AsData );
					break;
				default:
					parser.AddEmpty();
					break;
			}
		}
		
		
		/// <summary>
		/// Parsuje informace o agendě.
		/// </summary>
		/// <param name="parser">Inicializovaný parser.</param>
		/// <returns>Informace o agendě.</returns>
		public MonS3APIAgenda _ParseAgendaInfo( _MonS3APIParser parser ) {
			string visibleName, name, ic, ext, poznamka;
			MonS3APIRight right;
			bool isDemo;
			
			visibleName = parser.GetStr();
			name = parser.GetStr();
			ic = parser.GetStr();
			right = (MonS3APIRight)parser.GetByte();
			ext = parser.GetStr();
			isDemo = parser.GetBool();
			poznamka = parser.GetStr();
			
			return new MonS3APIAgenda( visibleName, name, ic, right, ext, isDemo, poznamka );
		}
	}
	
	/// <summary>
	/// Datový typ sloupce tabulky.
	/// </summary>
	public enum MonS3APIColumnDataType {
		String, Int, Int64, Decimal, Bool, Date, Time, DateTime, Data
	}
	
	/// <summary>
	/// Informace o tabulce.
	/// </summary>
	public class MonS3APITable {
		/// <summary>
		/// Název tabulky.
		/// </summary>
		public readonly string Name;
		
		/// <summary>
		/// Oprávnění ke čtení.
		/// </summary>
		public readonly MonS3APIRight RightR;
		
		/// <summary>
		/// Oprávnění k zápisu.
		/// </summary>
		public readonly MonS3APIRight RightW;
		
		/// <summary>
		/// Oprávnění k mazání.
		/// </summary>
		public readonly MonS3APIRight RightD;
		
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="name">Název tabulky.</param>
		/// <param name="rightR">Oprávnění ke čtení.</param>
		/// <param name="rightW">Oprávnění k zápisu.</param>
		/// <param name="rightD">Oprávnění k mazání.</param>
		public MonS3APITable( string name, MonS3APIRight rightR, MonS3APIRight rightW, MonS3APIRight rightD ) {
			Name = name;
			RightR = rightR;
			RightW = rightW;
			RightD = rightD;
		}
	}
	
	/// <summary>
	/// Collection pro třídu MonS3APITable.
	/// </summary>
	public class MonS3APITableList : System.Collections.Generic.List<MonS3APITable> {
	}
	
	/// <summary>
	/// Informace o sloupci tabulky.
	/// </summary>
	public class MonS3APITableColumn {
		/// <summary>
		/// Název sloupce.
		/// </summary>
		public readonly string Name;
		
		/// <summary>
		/// Datový typ sloupce.
		/// </summary>
		public readonly MonS3APIColumnDataType DataType;
		
		/// <summary>
		/// Velikost dat sloupce (u textu jeho délka, jinak 0).
		/// </summary>
		public readonly int SimpleDataSize;
		
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="name">Název sloupce.</param>
		/// <param name="dataType">Datový typ sloupce.</param>
		/// <param name="simpleDataSize">Velikost dat sloupce.</param>
		public MonS3APITableColumn( string name, MonS3APIColumnDataType dataType, int simpleDataSize ) {
			Name = name;
			DataType = dataType;
			SimpleDataSize = simpleDataSize;
		}
	}
	
	/// <summary>
	/// Collection pro třídu MonS3APITableColumn.
	/// </summary>
	public class MonS3APITableColumnList : System.Collections.Generic.List<MonS3APITableColumn> {
	}
}
