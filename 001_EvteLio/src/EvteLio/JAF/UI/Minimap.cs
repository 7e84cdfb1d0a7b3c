/*
 * Shows a minimap of the level in a UI texture whose shape follows the playing area's
 * width-to-depth ratio, and animates it between its small resting place and a larger view centred
 * on the UI root. Start caches the texture and UI root, and Init needs both, so Init must run
 * after Start. Init measures the two sizes, points the minimap camera at the render texture and
 * starts loading an optional map image. EnlargeMap and ShrinkMap only set flags, and Update then
 * lerps the position and size over transitionTime. Clicks and drags turn the touch position into a
 * world point and pan the game camera there.
 */
using EvteLio.Tx;
using EvteLio.Tx.View;
using static EvteLio.Tx.TXC;
using System.Collections;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class Minimap : MonoBehaviour
    {
        /// <summary>
        /// Pixels kept clear at each screen edge when the map is enlarged. It is subtracted twice,
        /// once for each side.
        /// </summary>
        [SerializeField]
        private int margin = 10;

        //	Duration of the transition to and fro map maximised
        [SerializeField]
        private float transitionTime = 1.0f;

        //	A reference to the render texture we're drawing into
        [SerializeField]
        private RenderTexture blobRenderTexture;

        //	The layers we're using for the blob mask
        [SerializeField]
        private int sceneLayerMask;

        /// <summary>
        /// Becomes the minimap camera's culling mask in Init.
        /// </summary>
        [SerializeField]
        private int minimapLayerMask;

        /// <summary>
        /// Set to the upper-cased level name in Init.
        /// </summary>
        [SerializeField]
        private UILabel sectorNameLabel;

        /// <summary>
        /// When false, SetVisible hides the texture whatever it is asked to do.
        /// </summary>
        [SerializeField]
        private bool drawMinimap = true;

        private MinimapCamera minimapCamera;
        private EvteLio.Tx.View.CameraController cameraController;
        private UITexture MinimapTexture;
        private UITexture MinimapTextureBlob;
        private UIRoot uiRoot;

        /// <summary>
        /// isChanging is true during a transition and blocks ToggleSize and panning. shrinking
        /// picks the direction of the size lerp and movingBack the direction of the position lerp.
        /// </summary>
        private bool isEnlarged = false;
        private bool isChanging = false;
        private bool shrinking = false;
        private bool movingBack = false;

        private int orgTextureWidth;
        private int orgTextureHeight;
        private int enlargedWidth;
        private int enlargedHeight;
        /// <summary>
        /// Transition progress from 0 to 1. It goes back to 0 when a transition finishes, so the
        /// next one starts from the beginning.
        /// </summary>
        private float increment = 0.0f;
        private Vector3 orgPos;
        private Vector3 enlargedPos;
        private float scalingFactor;

        private float aspectRatio = 1.0f;
        private static GUIManager GUIManager { get { return EvteLio.Tx.TXC.GUIManager; } }

        private void Start()
        {
            this.MinimapTexture = this.GetComponent<UITexture>();
            this.uiRoot = GUIManager.UiRoot;
            // Kept hidden until Init has sized the texture.
            this.SetVisible(false);
        }

        public void Init()
        {
            // A 300 by 200 area gives a ratio of 1.5, which makes the texture 300 by 200.
            this.aspectRatio = (float)LevelSetup.instance.playingAreaWidth / (float)LevelSetup.instance.playingAreaDepth;

            this.MinimapTexture.width = (int)(200.0f * aspectRatio);
            this.MinimapTexture.height = 200;

            // Crops the texture's UVs to a centred band that matches the area's shape. For a width
            // of 300 and a depth of 200, scaling is 0.667 and offset is 0.167, so the rect is (0,
            // 0.167, 1, 0.667).
            if (LevelSetup.instance.playingAreaWidth > LevelSetup.instance.playingAreaDepth)
            {
                float scaling = (float)LevelSetup.instance.playingAreaDepth / (float)LevelSetup.instance.playingAreaWidth;
                float offset = (1.0f - scaling) / 2.0f;
                this.MinimapTexture.uvRect = new Rect(0, offset, 1, scaling);
            }
            else
            {
                float scaling = (float)LevelSetup.instance.playingAreaWidth / (float)LevelSetup.instance.playingAreaDepth;
                float offset = (1.0f - scaling) / 2.0f;
                this.MinimapTexture.uvRect = new Rect(offset, 0, scaling, 1);
            }

            // These resting size and position values are the targets when shrinking.
            this.orgTextureWidth = this.MinimapTexture.width;
            this.orgTextureHeight = this.MinimapTexture.height;
            this.orgPos = this.transform.position;
            // Resizes the collider to cover the whole texture, so clicks anywhere on it register.
            this.GetComponent<BoxCollider>().size = this.MinimapTexture.localSize;
            this.sectorNameLabel.text = LevelSetup.instance.levelName.ToUpper();
            this.SetVisible(true);

            // Checks whether a full-height map would be wider than the screen, and if so fits it
            // to the width instead. On a 1280 by 720 screen with a margin of 10 and a ratio of 2,
            // 700 times 2 is 1400, which is more than 1280. The size is then 1260 by 630 before
            // the pixel adjustment.
            if ((Screen.height - margin * 2) * aspectRatio > Screen.width)
            {
                float h = (float)this.MinimapTexture.height / (float)this.MinimapTexture.width;

                this.enlargedHeight = Mathf.FloorToInt((float)(Screen.width - (this.margin * 2)) * h * uiRoot.pixelSizeAdjustment);
                this.enlargedWidth = Mathf.FloorToInt((float)(Screen.width - (this.margin * 2)) * uiRoot.pixelSizeAdjustment);
            }
            else
            {
                this.enlargedHeight = Mathf.FloorToInt((float)(Screen.height - (this.margin * 2)) * uiRoot.pixelSizeAdjustment);
                this.enlargedWidth = Mathf.FloorToInt((float)(Screen.height - (this.margin * 2)) * aspectRatio * uiRoot.pixelSizeAdjustment);
            }

            // The world position of the UI root's origin is the centre that the enlarged map moves
            // to.
            this.enlargedPos = GUIManager.UiRoot.transform.TransformPoint(new Vector3(0, 0, 0));

            //	Ensure the blob cam is using our render texture
            MinimapCamera.Instance.SetTargetTexture(this.blobRenderTexture);
            MinimapCamera.Instance.camera.cullingMask = this.minimapLayerMask;

            // Clears the anchors so they do not fight Update's writes to width, height and
            // position.
            this.MinimapTexture.leftAnchor.target = this.MinimapTexture.rightAnchor.target = this.MinimapTexture.bottomAnchor.target = this.MinimapTexture.topAnchor.target = null;

            this.StartCoroutine(LoadMiniMapTexture());
        }

        /// <summary>
        /// Looks for "&lt;levelName&gt;_map.jpg" among the mod files. It stops quietly if the file
        /// is absent, the path is empty or the load reports an error, and in each case the current
        /// texture stays.
        /// </summary>
        IEnumerator LoadMiniMapTexture()
        {
            if (!FileManager.ModPathExists("Levels/" + LevelSetup.instance.levelName + "_map.jpg"))
                yield break;

            string path = FileManager.GetModFile("Levels/" + LevelSetup.instance.levelName + "_map.jpg");

            if (string.IsNullOrEmpty(path))
                yield break;

            WWW www = new WWW("file://" + path);

            // Waits until the file has finished loading.
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                MinimapTexture.mainTexture = www.texture;
            }
        }

        /// <summary>
        /// Maps a screen position on the minimap to a world point on the ground plane, with world y
        /// fixed at 0. It finds the texture's bottom-left corner, takes the touch relative to that
        /// corner, and scales by playing-area units per texture pixel. Screen y becomes world z.
        /// </summary>
        private Vector3 LocalToWorld(Vector3 point)
        {
            // Calculate the corners of the minimap texture
            Vector3 ao = GUIManager.UiRoot.transform.InverseTransformPoint(this.transform.position);

            // The UI root's origin is the screen centre, so adding half the screen moves the
            // origin to the bottom-left, where touch positions start.
            ao.x += (Screen.width / 2) * uiRoot.pixelSizeAdjustment;
            ao.y += (Screen.height / 2) * uiRoot.pixelSizeAdjustment;


            Vector2 bo = new Vector3(ao.x - (this.MinimapTexture.width / 2), ao.y - (this.MinimapTexture.height / 2));

            // Just assumme a uniformly scaled HUD for now, calulate the point within the minimap texture
            point.x = (point.x * uiRoot.pixelSizeAdjustment) - bo.x;
            point.y = point.y - (bo.y / uiRoot.pixelSizeAdjustment);

            // Playing-area units per texture pixel along each axis.
            float sa = (float)LevelSetup.instance.playingAreaWidth / this.MinimapTexture.width;
            float sb = (float)LevelSetup.instance.playingAreaDepth / this.MinimapTexture.height;
            point.x *= sa;

            Vector3 p2w = new Vector3(point.x, 0, point.y*sb);
            p2w.z *= uiRoot.pixelSizeAdjustment;

            return p2w;
        }

        /// <summary>
        /// Greys out the scene and hides the tool buttons. Update performs the actual growth.
        /// </summary>
        public void EnlargeMap()
        {
            GUIManager.SceneBlocker.SetFade(true, false, Color.gray);
            GUIManager.ToolsPanel.ToolsButtons.SetVisible(false);
            this.isEnlarged = true;
            this.isChanging = true;
            this.movingBack = false;
            this.shrinking = false;
        }

        public void ShrinkMap()
        {
            GUIManager.SceneBlocker.SetFade(false, false, Color.gray);
            GUIManager.ToolsPanel.ToolsButtons.SetVisible(true);
            this.isEnlarged = false;
            this.isChanging = true;
            this.movingBack = true;
            this.shrinking = true;
        }

        /// <summary>
        /// Requests made during a transition are ignored, so an animation always finishes before it
        /// can be reversed.
        /// </summary>
        public void ToggleSize()
        {
            if (this.isChanging)
                return;

            if (this.isEnlarged)
                ShrinkMap();
            else
                EnlargeMap();
        }

        public void SetVisible(bool isVisible)
        {
            if (!drawMinimap)
            {
                MinimapTexture.gameObject.SetActive(false);
            }
            else
            {
                MinimapTexture.gameObject.SetActive(isVisible);
            }
        }

        private void OnClick()
        {
            // Reacts only to touch ID -1, the left mouse button in NGUI, and not while the map is
            // moving.
            if (UICamera.currentTouchID == -1 && !this.isChanging)
            {
                EvteLio.Tx.TXC.CameraController.PanTo(LocalToWorld(UICamera.currentTouch.pos), false);
            }
        }

        private void OnDrag(Vector2 delta)
        {
            if (UICamera.currentTouchID == -1 && !this.isChanging)
            {
                EvteLio.Tx.TXC.CameraController.PanTo(LocalToWorld(UICamera.currentTouch.pos), true);
            }
        }

        private void Update()
        {
            if (this.isChanging)
            {
                // With a transitionTime of 1, each frame adds its delta time, so at 60 fps the
                // transition takes about 60 frames.
                this.increment += Time.deltaTime / this.transitionTime;

                // Clamped so the last frame lands exactly on the target size and position.
                if (this.increment > 1.0f)
                    this.increment = 1.0f;

                if (movingBack)
                    this.transform.position = Vector3.Lerp(this.enlargedPos, this.orgPos, this.increment);
                else
                    this.transform.position = Vector3.Lerp(this.orgPos, this.enlargedPos, this.increment);

                if (this.shrinking)
                {
                    this.MinimapTexture.width = (int)Mathf.Lerp((float)this.enlargedWidth, (float)this.orgTextureWidth, this.increment);
                    this.MinimapTexture.height = (int)Mathf.Lerp((float)this.enlargedHeight, (float)this.orgTextureHeight, this.increment);
                }
                else
                {
                    this.MinimapTexture.width = (int)Mathf.Lerp((float)this.orgTextureWidth, (float)this.enlargedWidth, this.increment);
                    this.MinimapTexture.height = (int)Mathf.Lerp((float)this.orgTextureHeight, (float)this.enlargedHeight, this.increment);
                }

                // Ends the transition and resets progress for the next one.
                if (this.increment >= 1.0f)
                {
                    this.isChanging = false;
                    this.increment = 0.0f;
                }
            }

            // Pressing M shrinks an enlarged map, but only once it has finished growing.
            if (this.isEnlarged && Input.GetKeyDown(KeyCode.M) && !this.isChanging)
            {
                ShrinkMap();
            }
        }
    }
}
