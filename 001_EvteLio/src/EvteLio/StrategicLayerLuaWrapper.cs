/*
 * Exposes strategic-layer actions to Lua through UniLua as a library named "strategic". Map builds
 * the library table from a list of name and function pairs. Each function reads its arguments from
 * the Lua stack with L_Check calls, which raise a Lua error on a wrong argument type, and returns
 * the number of values it pushed.
 */
using UnityEngine;
using UniLua;

namespace EvteLio
{
    using EvteLio.Tx.Entities;
    using EvteLio.Tx;
    
    public class StrategicLayerLuaWrapper : MonoBehaviour
    {

        public const string LibName = "strategic";

        public static int AddMoney( ILuaState state )
        {
            int set = state.L_CheckInteger(1);
            // The amount is added as given, so a negative integer takes money away.
            EvteLio.Tx.TXC.WorldModel.Money = (EvteLio.Tx.TXC.WorldModel.Money + set);
            return 0;
        }

        public static int UnlockSector( ILuaState state )
        {
            string sectorName = state.L_CheckString(1);
            EvteLio.Tx.TXC.GUIManager.StrategicLayer.UnlockSector(sectorName);
            return 0;
        }

        public static int LockSector( ILuaState state )
        {
            string sectorName = state.L_CheckString(1);
            EvteLio.Tx.TXC.GUIManager.StrategicLayer.LockSector(sectorName);
            return 0;
        }
        
        public static int SaveGame( ILuaState state)
        {
            // Saving is refused with a logged error while a mission is running and its sector is
            // not clear. With no mission, it always saves.
            if(MissionModel.Instance != null && !MissionModel.Instance.SectorClear)
            {
                Debug.LogError("Cannot call SaveGame from Lua when the sector is not clear");
                return 0;
            }
            EvteLio.Tx.TXC.SavePersistedData();
            return 0;
        }
        
        public static int TeleportSquadToSector( ILuaState state )
        {
            int squadID= state.L_CheckInteger(1);
            string sectorName = state.L_CheckString( 2 );
            EvteLio.Tx.TXC.GUIManager.StrategicLayer.TeleportSquadToSector(squadID, sectorName);
            return 0;
        }
        
        public static int NumMercsInSquad(ILuaState state )
        {
            int squadID= state.L_CheckInteger(1);
            // Pushes the squad's merc count, hence one return value.
            state.PushInteger(EvteLio.Tx.TXC.GUIManager.StrategicLayer.NumMercsInSquad(squadID));
            return 1;
        }

        public static int Map( ILuaState lua )
        {
            // Two Lua names differ from the C# ones: "Teleport" and "NumMercs".
            NameFuncPair[] funcs = {
                new NameFuncPair("UnlockSector", UnlockSector),
                new NameFuncPair("LockSector", LockSector),
                new NameFuncPair("AddMoney", AddMoney),
                new NameFuncPair("Teleport", TeleportSquadToSector),
                new NameFuncPair("SaveGame", SaveGame),
                new NameFuncPair("NumMercs", NumMercsInSquad)
            };
            // L_NewLib leaves the new table on the stack, which is the one value returned.
            lua.L_NewLib( funcs );
            return 1;
        }
    }
}
