/*
 * Wraps one slot's game payload as a GameData element with load and save timestamps. Empty slots
 * get only the attributes, a filled slot takes its body from the controller, and reading back
 * keeps the whole element text as Data.
 */
using System ;
using System.Xml ;

namespace GarroTix.SaveGameSystem
{
	/*
	 * <GameData  lastLoaded="" lastSaved="">
	 * [RAW-GAME-DATA]
	 * </GameData>
	 */
	public class GameDataWrapper
	{
		private DateTime lastLoadedDate ;
		private DateTime lastSavedDate ;
		private string   data ;

		public GameDataWrapper()
		{
		}

		/// <summary>
		/// Writes the attributes but no payload; CreateEmptySaveFile uses it for each new empty
		/// slot.
		/// </summary>
		public XmlElement ToXml( XmlDocument doc )
		{
			XmlElement el = doc.CreateElement( "GameData" ) ;

			el.SetAttribute( "lastLoaded", lastLoadedDate.ToString() ) ;
			el.SetAttribute( "lastSaved", lastSavedDate.ToString() ) ;

			return el ;
		}

		/// <summary>
		/// Stamps lastSaved with the current time, then fills the body from controller.New() when
		/// isCreate is true and from controller.Save() otherwise. InnerXml parses the string as an
		/// XML fragment, so malformed text throws.
		/// </summary>
		public XmlElement ToXml( XmlDocument doc, ISaveGameController controller, bool isCreate )
		{
			lastSavedDate = DateTime.Now ;

			XmlElement el = doc.CreateElement( "GameData" ) ;

			el.SetAttribute( "lastLoaded", lastLoadedDate.ToString() ) ;
			el.SetAttribute( "lastSaved", lastSavedDate.ToString() ) ;

			if( isCreate )
			{
				data = controller.New() ;
				el.InnerXml = data ; //here the data is written to the document
			}
			else
			{
				data = controller.Save() ;
				el.InnerXml = data ; //here the data is written to the document
			}

			return el ;
		}

		/// <summary>
		/// lastLoaded is not read back but set to the read time, and Data holds the element's outer
		/// XML, wrapper and attributes included.
		/// </summary>
		public static GameDataWrapper FromXml( XmlElement xml )
		{
			GameDataWrapper data = new GameDataWrapper() ;

			data.lastLoadedDate = DateTime.Now ;
			data.lastSavedDate = DateTime.Parse( xml.Attributes[ "lastSaved" ].InnerText ) ;

			data.data = xml.OuterXml ;

			return data ;
		}

		public string Data
		{
			get
			{
				return data ;
			}
		}
	}
}
