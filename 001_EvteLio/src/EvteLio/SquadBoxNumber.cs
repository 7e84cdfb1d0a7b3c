/*
 * Holds the sprite and label that show a squad box's number.
 */
using UnityEngine;

namespace EvteLio
{
    public class SquadBoxNumber : MonoBehaviour
    {   
        public UISprite sprite;
        
        public UILabel label;
    }
}
