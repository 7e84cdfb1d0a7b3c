/*
 * Holds a save slot's bookkeeping: its number, whether it is empty, its creation and last-access
 * times, and a link to its GameDataWrapper. ToXml and FromXml write and read the MetaData child of
 * a Slot, and FromXml is given the game data parsed beside it. GameDataUpdated and Reset change
 * the empty flag and dates ahead of a save.
 */
using System ;
using System.Xml ;

namespace GarroTix.SaveGameSystem
{
	/*
	 * <MetaData>
	 *   <Num>###</Num>
	 *   <IsEmpty>###</IsEmpty>
	 *   <CreatedDate>###</CreatedDate>
	 *   <LastAccessedDate>###</LastAccessedDate>
	 * </MetaData>
	 */
	public class MetaDataWrapper
	{
		private int            slotNumber ;
		private DateTime       createdDate ;
		private DateTime       lastAccessedDate ;
		private bool           isEmpty ;
		private GameDataWrapper gameData ;

		/// <summary>
		/// Only FromXml calls this, and it sets every field itself.
		/// </summary>
		private MetaDataWrapper()
		{
		}

		/// <summary>
		/// A new slot starts empty with default dates (DateTime.MinValue) until GameDataUpdated
		/// runs.
		/// </summary>
		public MetaDataWrapper( int slotNumber )
		{
			this.slotNumber = slotNumber ;

			this.gameData = new GameDataWrapper() ;
			isEmpty = true ;
		}

		public XmlElement ToXml( XmlDocument doc )
		{
			XmlElement el = doc.CreateElement( "MetaData" ) ;

			XmlElement numEl = doc.CreateElement( "Num" ) ;
			numEl.InnerText = slotNumber.ToString() ;
			el.AppendChild( numEl ) ;

			XmlElement isEmptyEl = doc.CreateElement( "IsEmpty" ) ;
			// bool.ToString writes True or False, which bool.Parse in FromXml accepts.
			isEmptyEl.InnerText = isEmpty.ToString() ;
			el.AppendChild( isEmptyEl ) ;

			XmlElement createdDateEl = doc.CreateElement( "CreatedDate" ) ;
			// Dates are written and parsed in the current culture's format, so they read back
			// reliably only under the same culture.
			createdDateEl.InnerText = createdDate.ToString() ;
			el.AppendChild( createdDateEl ) ;

			XmlElement lastAccessedDateEl = doc.CreateElement( "LastAccessedDate" ) ;
			lastAccessedDateEl.InnerText = lastAccessedDate.ToString() ;
			el.AppendChild( lastAccessedDateEl ) ;

			return el ;
		}

		/// <summary>
		/// Each of the four children must be present, because a missing one gives a null lookup and
		/// its parse line throws.
		/// </summary>
		public static MetaDataWrapper FromXml( XmlElement xml, GameDataWrapper gameData )
		{
			MetaDataWrapper meta = new MetaDataWrapper() ;

			meta.slotNumber       = int.Parse( xml[ "Num" ].InnerText ) ;
			meta.isEmpty          = bool.Parse( xml[ "IsEmpty" ].InnerText ) ;
			meta.createdDate      = DateTime.Parse( xml[ "CreatedDate" ].InnerText ) ;
			meta.lastAccessedDate = DateTime.Parse( xml[ "LastAccessedDate" ].InnerText ) ;

			meta.gameData = gameData ;

			return meta ;
		}

		public int SlotNumber
		{
			get
			{
				return slotNumber ;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return isEmpty ;
			}
		}

		public GameDataWrapper GameData
		{
			get
			{
				return gameData ;
			}
			set
			{
				gameData = value ;
			}
		}

		/// <summary>
		/// The first update of an empty slot sets both created and accessed to the same moment;
		/// later updates move only the access time.
		/// </summary>
		public void GameDataUpdated()
		{
			if( IsEmpty )
			{
				isEmpty = false ;
				createdDate = lastAccessedDate = DateTime.Now ;
			}
			else
			{
				lastAccessedDate = DateTime.Now ;
			}
		}

		/// <summary>
		/// Only the flag changes; the dates and the game data stay as they were.
		/// </summary>
		public void Reset()
		{
			isEmpty = true ;
		}

		public DateTime LastAccess
		{
			get
			{
				return lastAccessedDate ;
			}
		}
	}
}
