/*
 * Static hooks for audio-area state: OnStateChange casts both integers to AudioAreaStates and logs
 * the change, while Init, CleanUp, Apply and SetState do nothing as written.
 */
using UnityEngine;

using EvteLio.Tx;

public class AudioAreaStateHandler : MonoBehaviour 
{
    public static void Init()
    {
    }

    public static void CleanUp()
    {
    }

    private static void OnStateChange(int aFrom, int aTo)
    {
        AudioAreaStates from = (AudioAreaStates)aFrom;
        AudioAreaStates to = (AudioAreaStates)aTo;

        Debug.Log("Game state changed from " + from + " to " + to);
    }


    public static void Apply(AudioAreaTransitions transition)
    {
    }

    public static void SetState(AudioAreaStates state)
    {
    }
}
