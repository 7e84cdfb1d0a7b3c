/*
 * Plain data record for one sector: its id, whether enemies are present, an integer alignment, and
 * lock and active-quest flags. The constructor sets every field, and all of them stay publicly
 * writable.
 */
namespace EvteLio.Tx.Entities
{
	public class Sector
	{
		public string sectorID;
		public bool hasEnemies;
		public int alignment;
		public bool locked;
		public bool activeQuest;
		
		public Sector(string sectorID, bool hasEnemies, int alignment, bool locked, bool activeQuest)
		{
			this.sectorID = sectorID;
			this.hasEnemies = hasEnemies;
			this.alignment = alignment;
			this.locked = locked;
			this.activeQuest = activeQuest;
		}
	}
}
