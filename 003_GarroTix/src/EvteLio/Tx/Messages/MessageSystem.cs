/*
 * Declares the message callback signature and enums naming message queues and message kinds. Queue
 * ids are explicit values from 1000 up, with 1003 not used.
 */
namespace EvteLio.Tx.Messages
{
   public delegate void MessageDelegate(Message message);

   public enum SystemQueues 
   { 
      SystemMessages = 1000,
      NetworkMessages = 1001,
      CombatMessages = 1002,
      AchievementEvents = 1004,
      AchievementResults = 1005,
   };

   public enum SystemMessages 
   { 
      CommandStarted, 
      CommandFinished 
   };

   public enum CombatMessages { ModelUpdated };

   public enum AchievementResults { AchievementReached }
}
