/*
 * Manages a fixed set of save slots kept together in one Slots file under a per-game folder. The
 * file has a SaveSlots root with one Slot per slot, each holding MetaData and GameData. Init must
 * run first: it creates an empty file when none exists and reads the slots into a dictionary keyed
 * by slot number. Each change loads the file again, rebuilds the affected Slot, copies the current
 * encrypted file to a backup, writes through CryptoHelper and rereads, so the dictionary reflects
 * what was last read from disk. Game state itself passes through the ISaveGameController.
 */
using System ;
using System.IO ;
using System.Xml ;
using System.Collections.Generic ;

using GarroTix.Core ;

using Application = UnityEngine.Application ;
using RuntimePlatform = UnityEngine.RuntimePlatform ;

namespace GarroTix.SaveGameSystem
{
	public class SaveGameSystem
	{
		private ISaveGameController saveGameController ;
		/// <summary>
		/// Keyed by the Num value read from each slot's MetaData, which is 1 to NUMSLOTS for files
		/// this class creates.
		/// </summary>
		private Dictionary<int, MetaDataWrapper> saveSlots ;
		private readonly int NUMSLOTS = 3 ;
		/// <summary>
		/// -1 means nothing is selected, and Save() or Load() with it throws KeyNotFoundException
		/// from the dictionary lookup.
		/// </summary>
		private int selectedSlotForLoad = -1 ;
		private string gameAcronym = "TOBECHANGED" ;
		private bool isInitialized = false ;

		/// <summary>
		/// Created eagerly, and GetSaveDirectory reads the acronym through this instance.
		/// </summary>
		private static SaveGameSystem instance = new SaveGameSystem() ;

		public string GameAcronym
		{
			get
			{
				return gameAcronym ;
			}
			set
			{
				gameAcronym = value ;
			}
		}

		public static SaveGameSystem Instance
		{
			get
			{
				return instance ;
			}
		}

		/// <summary>
		/// Removes both the plain and the encrypted form of the slots file but leaves the Slots.bk
		/// backup. File.Delete does nothing for a missing file.
		/// </summary>
		public void ClearSaveState()
		{
			string pathstr = GetSaveFilePath() ;
			File.Delete( pathstr + ".xml" ) ;
			File.Delete( pathstr + ".ft" ) ;
		}

		/// <summary>
		/// Desktop platforms use the user's application-data folder and iOS uses
		/// persistentDataPath, each with a fixed subfolder plus the game acronym; any other
		/// platform throws. The folder is created when missing, so callers always receive a
		/// directory that exists.
		/// </summary>
		public DirectoryInfo GetSaveDirectory()
		{
			string pathstr = "";

			if( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer ||
				Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXEditor ||
				Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXWebPlayer ||
				Application.platform == RuntimePlatform.OSXDashboardPlayer || Application.platform == RuntimePlatform.LinuxPlayer )
			{
				pathstr = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) + "/Bluefin Studio/" + Instance.gameAcronym ;
			}
			else if( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				pathstr = Application.persistentDataPath + "/BluefinStudio/" + Instance.gameAcronym ;
			}
			else
			{
				throw new Exception( "The platform is not supported: " + Application.platform ) ;
			}

			if( !Directory.Exists( pathstr ) )
			{
				Directory.CreateDirectory( pathstr ) ;
			}

			DirectoryInfo dir = new DirectoryInfo( pathstr ) ;
			return dir ;
		}

		private string GetSaveFilePath()
		{
			DirectoryInfo dir = GetSaveDirectory() ;

			// Returned without an extension: callers here append .xml, .ft or .err, and
			// CryptoHelper receives the path bare.
			string fullPathStr = dir.FullName + "/Slots" ;
			
			return fullPathStr ;
		}

		private string GetBackupFilePath()
		{
			DirectoryInfo dir = GetSaveDirectory() ;
			
			string fullPathStr = dir.FullName + "/Slots.bk" ;
			
			return fullPathStr ;
		}

		//1. Check if Save file exists ( [savesDir] + /Slots.xml or .ft )
		//2. If not, create an 'empty' save system xml structure
		//3. Read the save file to the internal structure
		//4. Controller is ready to create/load/save states
		public void Init( ISaveGameController controller, string gameAcronym )
		{
			// The flag is set before any work, so a second call is ignored even if this one later
			// throws, and a different controller or acronym given then has no effect.
			if( isInitialized )
				return ;
			isInitialized = true ;

			this.gameAcronym = gameAcronym ;
			saveGameController = controller ;
			saveGameController.Init( NUMSLOTS ) ;

			// With encryption on, either file form counts as an existing save; otherwise only the
			// .xml form does.
			if( Configuration.USE_ENCRYPTED_SAVE )
			{
				if( !File.Exists( GetSaveFilePath() + ".xml" ) && !File.Exists( GetSaveFilePath() + ".ft" ) )
				{
					CreateEmptySaveFile() ;
				}
			}
			else
			{
				if( !File.Exists( GetSaveFilePath() + ".xml" ) )
				{
					CreateEmptySaveFile() ;
				}
			}

			ReadSaveFile() ;
		}

		private void CreateEmptySaveFile()
		{
			XmlDocument doc = new XmlDocument() ;

			//1. Declaration
			XmlNode dec = doc.CreateNode( XmlNodeType.XmlDeclaration, "", "" ) ;
			doc.AppendChild( dec ) ;

			//2. Root element
			XmlElement saveslotsEl = doc.CreateElement( "SaveSlots" ) ;
			// ReadSaveFileOriginal compares this count with NUMSLOTS on every read.
			saveslotsEl.SetAttribute( "totalSlots", NUMSLOTS.ToString() ) ;
			doc.AppendChild( saveslotsEl ) ;

			// << build the empty slot
			for( int i = 1; i <= NUMSLOTS; i++ )
			{
				XmlElement slotEl = doc.CreateElement( "Slot" ) ;

				// Slots are numbered from 1, so NUMSLOTS = 3 gives empty slots 1, 2 and 3, each
				// with an attribute-only GameData element.
				MetaDataWrapper meta = new MetaDataWrapper( i ) ;
				slotEl.AppendChild( meta.ToXml( doc ) ) ;

				var data = new GameDataWrapper() ;
				slotEl.AppendChild( data.ToXml( doc ) ) ;

				saveslotsEl.AppendChild( slotEl ) ;
			}
			// >>

			//writes the doc with the empty save slots inside
			CryptoHelper.Instance.Save( doc, GetSaveFilePath() ) ;
		}

		/// <summary>
		/// Tries the main file first. On any exception it restores Slots.bk over the encrypted file
		/// and reads once more. A second failure is only logged, leaving saveSlots with whatever
		/// that attempt added before it threw.
		/// </summary>
		private void ReadSaveFile()
		{
			bool restoreFromBackup = false ;
			try
			{
				ReadSaveFileOriginal() ;
			}
			catch( System.Exception exc )
			{
				Debug.LogError( "Error loading Slots file ! " + exc.Message + " " + exc.StackTrace ) ;
				Debug.LW( "Trying to load backup file" ) ;
				restoreFromBackup = true ;
			}
			
			if( restoreFromBackup )
			{
				try
				{
					RestoreFromBackup() ;
					ReadSaveFileOriginal() ;
				}
				catch( System.Exception exc )
				{
					Debug.LogError( "FATAL ERROR: cannot load backup file. " + exc.Message + " " + exc.StackTrace ) ;
				}
			}
		}

		/// <summary>
		/// The dictionary is replaced before loading, so no slots from an earlier read survive. A
		/// count mismatch is only logged and every Slot present is still read. A duplicate Num
		/// makes Add throw, which ReadSaveFile handles as a failed read.
		/// </summary>
		private void ReadSaveFileOriginal()
		{
			saveSlots = new Dictionary<int, MetaDataWrapper>() ;

			var doc = CryptoHelper.Instance.Load( GetSaveFilePath() ) ;

			XmlElement root = doc.DocumentElement ;
			var numSlots = int.Parse( root.Attributes[ "totalSlots" ].InnerText ) ;
			if( NUMSLOTS != numSlots )
			{
				Debug.LogError( "Save slot file contains different num of slots than defined in save game system:" + numSlots + "!=" + NUMSLOTS ) ;
			}

			var lst = root.SelectNodes( "Slot" ) ;
			foreach( XmlNode el in lst )
			{
				XmlElement gameDataEl = el[ "GameData" ] ;
				GameDataWrapper gameDataWrapper = GameDataWrapper.FromXml( gameDataEl ) ;

				XmlElement metaEl = el[ "MetaData" ] ;
				MetaDataWrapper meta = MetaDataWrapper.FromXml( metaEl, gameDataWrapper ) ;

				saveSlots.Add( meta.SlotNumber, meta ) ;
			}
		}

		/// <summary>
		/// Works from the file rather than the dictionary: the Slot whose Num text equals
		/// changedSlotNum (the string "2" for slot 2) is replaced by one holding the in-memory
		/// metadata and either the old GameData or fresh controller data.
		/// </summary>
		private void Save( int changedSlotNum, bool onlyUpdateMetaData, bool isCreate )
		{
			//1. Load the save file
			var doc = CryptoHelper.Instance.Load( GetSaveFilePath() ) ;

			//2. find the correct slot element to replace with new
			XmlElement root = doc.DocumentElement ;
			var slots = root.SelectNodes( "Slot" ) ;
			foreach( XmlNode slot in slots )
			{
				XmlElement slotMetaEl = slot[ "MetaData" ] ;
				if( slotMetaEl[ "Num" ].InnerText == changedSlotNum.ToString() )
				{
					//1. build the new slot to replace
					XmlElement newSlot = doc.CreateElement( "Slot" ) ;
					// NEW GAME META DATA :)
					newSlot.AppendChild( saveSlots[ changedSlotNum ].ToXml( doc ) ) ;
					
					if( onlyUpdateMetaData )
					{
						// Appending a node already in this document moves it out of the old Slot,
						// so the old payload and its timestamps carry over unchanged.
						newSlot.AppendChild( slot[ "GameData" ] ) ;
					}
					else
					{
						//NEW DATA WRITTEN
						newSlot.AppendChild( saveSlots[ changedSlotNum ].GameData.ToXml( doc, saveGameController, isCreate ) ) ;
					}

					//2. replace
					root.ReplaceChild( newSlot, slot ) ;
				}
			}

			// The backup is taken before writing, so Slots.bk holds the previous version; if the
			// copy fails, nothing is written.
			var makeBackupOk = MakeBackup() ;
			if( makeBackupOk )
			{
				//3. write doc to file
				try
				{
					// A write failure is only logged, and callers are not told.
					CryptoHelper.Instance.Save( doc, GetSaveFilePath() ) ;
				}
				catch( System.Exception exc )
				{
					Debug.LogError( "Exception saving the Slots file!: " + exc.Message + " " + exc.StackTrace ) ;
				}
			}

			// Rereading rebuilds every MetaDataWrapper from disk, so objects returned earlier by
			// GetSlot are no longer in the dictionary, and when nothing was written the in-memory
			// metadata changes are dropped.
			ReadSaveFile() ;
		}

		/// <summary>
		/// A missing .ft file counts as success, so saving goes on when only the plain form exists.
		/// </summary>
		private bool MakeBackup()
		{
			var encryptedFile = GetSaveFilePath() + ".ft" ;
			if( !File.Exists( encryptedFile ) )
			{
				//if file does not exists something is wrong, no backup needs to be made!
				return true ;
			}

			try
			{
				File.Copy( encryptedFile, GetBackupFilePath(), true ) ;
			}
			catch( Exception e )
			{
				Debug.LogError( "Exception making backup Slots file ! " + e.Message + " " + e.StackTrace ) ;
				return false ;
			}

			return true ;
		}

		/// <summary>
		/// Only the .ft form is restored. A missing backup throws, which ReadSaveFile logs as
		/// fatal. The corrupted file is first copied to Slots.err, and a failure of that copy does
		/// not stop the restore.
		/// </summary>
		private void RestoreFromBackup()
		{
			string encryptedFile = GetSaveFilePath() + ".ft" ;
			string errorBackupFile = GetSaveFilePath() + ".err" ;
			string backupFilePath = GetBackupFilePath() ;

			if( !File.Exists( backupFilePath ) )
			{
				throw new Exception( "Backup file does not exist !" ) ;
			}

			try
			{
				File.Copy( encryptedFile, errorBackupFile, true ) ; //makes a backup of the corrupted file
			}
			catch( Exception e )
			{
				Debug.LogError( "Cannot make a rserve copy of the corrupted slots file. " + e.Message + " " + e.StackTrace ) ;
			}

			File.Copy( backupFilePath, encryptedFile, true ) ; //overwrites the corrupted file with a backup
		}

		/// <summary>
		/// Throws KeyNotFoundException for a number not present, such as 0 or 4 with three slots.
		/// </summary>
		public MetaDataWrapper GetSlot( int slotNum )
		{
			return saveSlots[ slotNum ] ;
		}

		/// <summary>
		/// Marks the slot filled before saving so the written metadata carries the new dates, then
		/// fills its GameData from controller.New().
		/// </summary>
		public void CreateNew( int slotNum )
		{
			saveSlots[ slotNum ].GameDataUpdated() ;
			Save( slotNum, false, true ) ;
		}

		public void Delete( int slotNum )
		{
			MetaDataWrapper slot = saveSlots[ slotNum ] ;
			slot.Reset() ;
			Save( slotNum, false, false ) ;
		}

		public void SelectForLoad( int slotNum )
		{
			selectedSlotForLoad = slotNum ;
		}

		/// <summary>
		/// Hands the slot's stored XML to the controller, then rewrites the slot while keeping its
		/// GameData element as it was.
		/// </summary>
		public void Load()
		{
			MetaDataWrapper slot = saveSlots[ selectedSlotForLoad ] ;
			saveGameController.Load( slot.GameData.Data ) ;
			Save( selectedSlotForLoad, true, false ) ; //save with only the date metadata updated
		}

		/// <summary>
		/// Also selects the slot, so later Save() calls write to it.
		/// </summary>
		public void Load( int slotNum )
		{
			selectedSlotForLoad = slotNum ;
			Load() ;
		}

		/// <summary>
		/// Updates the access time of the slot last chosen by SelectForLoad or Load, then writes
		/// the controller's current state into it.
		/// </summary>
		public void Save()
		{
			saveSlots[ selectedSlotForLoad ].GameDataUpdated() ;
			Save( selectedSlotForLoad, false, false ) ;
		}
	}
}
