namespace MonS3API {
	/// <summary>
	/// Trida pro praci s MON3 API - Data() pro dokumenty.
	/// </summary>
	public class MonS3APIDataDokumenty : MonS3APIDataBase {
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="parent">Nadrazeny objekt, ze ktereho je tato trida inicializovana.</param>
		/// <param name="objectGUID">ObjectGUID tohoto online objektu.</param>
		public MonS3APIDataDokumenty( MonS3APIDataMain parent, byte[] objectGUID ) : base( parent, objectGUID ) {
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
	}
}
