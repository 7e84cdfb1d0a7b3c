using System.Reflection;

namespace GarroTix.Core
{
   /// <summary>
   /// Fixed settings of the game: where its data resources lie (paths under Resources), whether
   /// saves are encrypted, and the assembly that holds the game's types.
   /// </summary>
   public static class Configuration
   {
      public const string RESOURCE_BASE_PATH = "Data/";
      public const string ACHIEVEMENT_RESOURCE_RELATIVE_PATH = "Achievements";
      public const string UNITGENERATOR_CONFIG_FILE = "UnitGeneratorConfig";

      /// <summary>
      /// Off: saves are written as plain XML (.xml). On: in the encrypted form (.ft), which the
      /// save slots also back up.
      /// </summary>
      public static bool USE_ENCRYPTED_SAVE = false;

      /// <summary>
      /// Set at start-up; types named in data files are looked up in it.
      /// </summary>
      public static Assembly GameAssembly;
   }
}
