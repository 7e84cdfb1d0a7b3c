using UnityEngine;

/// <summary>
/// Plays a sprite sheet of _uvTieX columns by _uvTieY rows by moving the main texture's offset and
/// scale.
/// </summary>
public class AnimatedTexture : MonoBehaviour
{
    public int _uvTieX = 1;      //texture cols
    public int _uvTieY = 1;      //texture rows
    public int _fps = 10;            // animation FPS

    Vector2 _size;
    Renderer _myRenderer;
    int _lastIndex = -1;

    void Start()
    {
        // One frame's share of the UV space; a 4x2 sheet gives (0.25, 0.5). Both counts must be
        // above zero.
        _size = new Vector2(1f / _uvTieX, 1f / _uvTieY);  //calculate size of one frame
        _myRenderer = renderer;

        if (_myRenderer == null)
        {
            enabled = false;
        }
        //get the renderer. Disable script if no renderer present
    }

    void Update()
    {
        // Frame from time since level load, wrapping over all cells. At 10 fps on a 4x2 sheet,
        // 1.25 s gives frame 12 % 8 = 4.
        int index = (int)((Time.timeSinceLevelLoad * _fps)) % (_uvTieX * _uvTieY);
        //calculate index

        if (index != _lastIndex)
        {
            //split into horizontal and vertical index
            int uIndex = index % _uvTieX;
            // Frames run left to right from the top row; V is flipped because texture V starts at
            // the bottom. Frame 4 of 4x2 gives offset (0, 0).
            int vIndex = index / _uvTieX;
            //build offset
            Vector2 offset = new Vector2(uIndex * _size.x, 1.0f - _size.y - vIndex * _size.y);

            // Updated only when the frame changes. Using .material gives this renderer its own
            // material copy.
            _myRenderer.material.SetTextureOffset("_MainTex", offset);
            _myRenderer.material.SetTextureScale("_MainTex", _size);
            //set the current frame
            _lastIndex = index;
            //remember current index
        }
    }
}
