/*
 * Contract for reading and writing an object's attributes as a Hashtable, with an editor-mode
 * flag.
 */
using System.Collections;

namespace GarroTix.NetworkedCombatSystem
{
    public interface IEditorObjectAttributes
    {
        Hashtable GetAttributes();
        void SetAttributes(Hashtable data, bool editorMode);
    }
}
