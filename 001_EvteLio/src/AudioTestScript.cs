/*
 * Drives FootstepModule for manual listening tests, playing one step about every half second and
 * alternating feet. For the first 5 seconds it plays Tank steps on Rock. After that it plays Melee
 * steps with random pitch ranges on Grass or Rock, and Space toggles between the two materials.
 */
using UnityEngine;

public class AudioTestScript : MonoBehaviour
{
    public AudioClip clip;
    public AudioClip clip2;
    public AudioClip music;
    public AudioClip secondMusic;
    public AudioClip secondMat;
    public AudioClip secondMat2;
    public AudioClip secondMat12;
    public AudioClip secondMat22;
    public AudioClip secondMat23;
    public AudioClip secondMat24;
    public AudioClip secondMat25;
    public AudioClip secondMat26;
    private bool started = false;
    private bool isLeft = false;
    float elapsedTime = 0;
    float elapsedMusicTime = 0;

    void Update()
    {
        elapsedTime += Time.deltaTime;
        elapsedMusicTime += Time.deltaTime;
        if(Input.GetKeyDown(KeyCode.Space))
        {
            started = !started;
        }

        // elapsedTime is reset only when a step plays, so steps come on the first frame after each
        // 0.5 s gap.
        if (elapsedTime > 0.5f)
        {

            // elapsedMusicTime never resets, so once it passes 5 seconds only the Melee branches
            // run.
            if (elapsedMusicTime < 5)
            {
                if (isLeft == true)
                {
                    isLeft = !isLeft;
                    elapsedTime = 0;
                    FootstepModule.Instance.PlayLeftFootStep("Tank", "Rock", null);
                }
                else
                {
                    isLeft = !isLeft;
                    elapsedTime = 0;
                    FootstepModule.Instance.PlayRightFootStep("Tank", "Rock",null);

                }
            }
            else if (isLeft == true)
            {
                string test = (started ? "Grass" : "Rock");
                isLeft = !isLeft;
                elapsedTime = 0;
                FootstepModule.Instance.PlayFootStep("Melee", test, ActiveFoot.LEFT,null, new Vector2(-50f, 50f));
            }
            else
            {
                string test = (started ? "Grass" : "Rock");
                isLeft = !isLeft;
                elapsedTime = 0;
                // The right foot gets two steps in the same frame: one at normal pitch and one
                // with a pitch range.
                FootstepModule.Instance.PlayRightFootStep("Melee", test,null);
                FootstepModule.Instance.PlayFootStep("Melee", test, ActiveFoot.RIGHT, null, new Vector2(-5f, 5f));
            }
        }

    }

   
}
