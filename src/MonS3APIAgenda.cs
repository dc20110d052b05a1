namespace MonS3API {	
	/// <summary>
	/// Informace o agendě.
	/// </summary>
	public class MonS3APIAgenda {
		/// <summary>
		/// Zobrazovaný název agendy.
		/// </summary>
		public readonly string VisibleName;
		
		/// <summary>
		/// Název DB.
		/// </summary>
		public readonly string Name;
		
		/// <summary>
		/// IČ
		/// </summary>
		public readonly string IC;
		
		/// <summary>
		/// Oprávnění uživatele.
		/// </summary>
		public readonly MonS3APIRight Right;
		
		/// <summary>
		/// Rozšíření souborů agendy.
		/// </summary>
		public readonly string Ext;
		
		/// <summary>
		/// Jedná se o demo agendu?
		/// </summary>
		public readonly bool IsDemo;
		
		/// <summary>
		/// Poznámka k agendě.
		/// </summary>
		public readonly string Poznamka;
		

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="visibleName">Zobrazovaný název agendy.</param>
		/// <param name="name">Název DB.</param>
		/// <param name="ic">IČ</param>
		/// <param name="right">Oprávnění uživatele.</param>
		/// <param name="ext">Rozšíření souborů agendy.</param>
		/// <param name="isDemo">Jedná se o demo agendu?</param>
		/// <param name="poznamka">Poznámka k agendě.</param>
		public MonS3APIAgenda( string visibleName, string name, string ic, MonS3APIRight right, string ext, bool isDemo, string poznamka ) {
			VisibleName = visibleName;
			Name = name;
			IC = ic;
			Right = right;
			Ext = ext;
			IsDemo = isDemo;
			Poznamka = poznamka;
		}
	}
	
	/// <summary>
	/// Collection pro třídu MonS3APIAgenda.
	/// </summary>
	public class MonS3APIAgendaList : System.Collections.Generic.List<MonS3APIAgenda> {
		/// <summary>
		/// Najde agendu podle jejího rozšíření.
		/// </summary>
		/// <param name="ext">Rozšíření agendy.</param>
		/// <returns>Nalezená agenda, nebo null pokud agendu nenajde.</returns>
		public MonS3APIAgenda GetByExt( string ext ) {
			MonS3APIAgenda item;
			
			ext = ext.ToLower();
			for( int i = 0; i < this.Count; i++ ) {
				item = this[i];
				if( item.Ext == ext )
					return item;
			}
			
			return null;
		}
		
		
		/// <summary>
		/// Najde první agendu která není DEMO.
		/// </summary>
		/// <returns>Nalezená agenda, nebo null pokud agendu nenajde.</returns>
		public MonS3APIAgenda GetFirstNoDemo() {
			MonS3APIAgenda item, retval = null;
			int i;
			
			for( i = 0; i < this.Count; i++ ) {
				item = this[i];
				if( ! item.IsDemo ) {
					retval = item;
					break;
				}
			}
			
			return retval;
		}
	}
	
	/// <summary>
	/// Oprávnění uživatele k agendě, ročníku nebo tabulce.
	/// </summary>
	public enum MonS3APIRight {
		Denied, Allowed
	}
}
