/*
 * Sets the log level of each debug category once, in Awake. Four categories are first switched to
 * NONE. A text file of CATEGORY=LEVEL rows, resolved against Application.dataPath, can then
 * override the inspector fields or set those four categories directly. The fields are pushed to
 * Debug only after the file is read, so a value in the file wins over the inspector value.
 */
using System.IO;
using UnityEngine;
using GarroTix.Core;

public class DebugLevelSetter : MonoBehaviour
{
   // Define the path to the setup file
   public string SetupPath = "../DebugLevels.txt";
   /// <summary>
   /// Copied to Debug.DiscardUncategorisedMessages near the end of Awake.
   /// </summary>
   public bool DiscardUncategorisedMessages = true;

   // Define the Log Levels
   public LogLevel Unspecified = LogLevel.DEBUG;
   public LogLevel Triggers = LogLevel.WARN;
   public LogLevel Gui = LogLevel.WARN;
   public LogLevel TX = LogLevel.WARN;
   public LogLevel TXEditor = LogLevel.WARN;
   public LogLevel MissionLoading = LogLevel.WARN;
   public LogLevel GameCore = LogLevel.WARN;


   void Awake()
   {
      // Initialise the Debug Categories to off
      Debug.SetCategoryLogLevel(DebugCategory.DanOnly, LogLevel.NONE);
      Debug.SetCategoryLogLevel(DebugCategory.AndreyOnly, LogLevel.NONE);
      Debug.SetCategoryLogLevel(DebugCategory.ChrisOnly, LogLevel.NONE);
      // These four have no inspector field, so they stay at NONE unless a file row names them.
      Debug.SetCategoryLogLevel(DebugCategory.Animation, LogLevel.NONE);

      // Test to see whether the debug setup file exists
      if (SetupPath != "")
      {
         // If it does then load it
         string path = System.IO.Path.Combine(Application.dataPath, SetupPath);
         // If the file is missing, the inspector values stand and nothing is logged.
         if (System.IO.File.Exists(path))
         {
            string lvldoc = System.IO.File.ReadAllText(path);
            // Splitting on both '\r' and '\n' and dropping empty entries handles CRLF endings
            // without producing blank rows.
            var rows = lvldoc.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var r in rows)
            {
               // This check must come before the [0] index below, which would throw on an empty
               // trimmed row.
               if (r.Trim() == "")
                  continue;
               // Rows starting with '/' are comments, for example "// GUI=DEBUG".
               if (r.Trim()[0]=='/')
                  continue;
               var cr = r.Split('=');
               // Rows with no '=' or with more than one, such as "GUI=DEBUG=X", are skipped.
               if (cr.Length != 2)
                  continue;

               // Upper-casing makes category names case-insensitive, so "gui" matches "GUI".
               string cat = cr[0].Trim().ToUpper();
               // The level text must name a LogLevel member with matching case, such as WARN.
               // Enum.Parse throws on other text, and the rest of Awake does not run.
               LogLevel lvl = (LogLevel)System.Enum.Parse(typeof(LogLevel), cr[1].Trim());

               // A category name that matches no branch is ignored.
               if (cat == "UNSPECIFIED") Unspecified = lvl;
               else if (cat == "TRIGGERS") Triggers = lvl;
               else if (cat == "GUI") Gui = lvl;
               else if (cat == "TXEDITOR") TXEditor = lvl;
               else if (cat == "TX") TX = lvl;
               else if (cat == "MISSIONLOADING") MissionLoading = lvl;
               else if (cat == "ALPHAONLY") Debug.SetCategoryLogLevel(DebugCategory.DanOnly, lvl);
               else if (cat == "BRAVOONLY") Debug.SetCategoryLogLevel(DebugCategory.AndreyOnly, lvl);
               else if (cat == "CHARLIEONLY") Debug.SetCategoryLogLevel(DebugCategory.ChrisOnly, lvl);
               else if (cat == "GAMECORE") GameCore = lvl;
               else if (cat == "ANIMATION") Debug.SetCategoryLogLevel(DebugCategory.Animation, lvl);
            }

            Debug.L("Debug levels setup file found. Debug Levels changed!");
         }
      }

      Debug.DiscardUncategorisedMessages = DiscardUncategorisedMessages;

      // Set the ones defined on the component
      Debug.SetCategoryLogLevel(DebugCategory.UNSPECIFIED, Unspecified);
      Debug.SetCategoryLogLevel(DebugCategory.TRIGGERS, Triggers);
      Debug.SetCategoryLogLevel(DebugCategory.GUI, Gui);
      Debug.SetCategoryLogLevel(DebugCategory.GameCore, GameCore);
      Debug.SetCategoryLogLevel(DebugCategory.TXEditor, TXEditor);
      Debug.SetCategoryLogLevel(DebugCategory.TX, TX);
      Debug.SetCategoryLogLevel(DebugCategory.MissionLoading, MissionLoading);
   }
}
