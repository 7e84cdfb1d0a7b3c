namespace GarroTix.SaveGameSystem
{
	public interface ISaveGameController
	{
		void Init( int maxSlotNums ) ;
		/// <summary>
		/// Returned as inner XML of the slot's GameData element, so it must be a well-formed XML
		/// fragment.
		/// </summary>
		string New() ; //should return an xml serialized version of the default game state
		string Save() ; //serialize the current game state into an xml string
		/// <summary>
		/// Receives the whole GameData element, wrapper tag included.
		/// </summary>
		void Load( string gameData ) ; //deserialize an xml string into the current game state
		
		void Delete( int slotNum ) ; //this should not be exposed, manage deletion via the metadata flags
	}
}
