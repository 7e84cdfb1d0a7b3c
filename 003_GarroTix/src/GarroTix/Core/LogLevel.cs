namespace GarroTix.Core
{
   /// <summary>
   /// Severities in rising order, DEBUG=0 to NONE=4. NONE is used to switch a category off.
   /// </summary>
   public enum LogLevel { DEBUG, INFO, WARN, ERROR, NONE };
}
