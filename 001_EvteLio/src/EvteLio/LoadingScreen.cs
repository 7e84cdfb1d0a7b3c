/*
 * Singleton that loads sectors behind a full-screen overlay and, each time the overlay hides, sets
 * lighting, bloom and water-tile colours for the current time of day. Start picks a path by
 * whether TXC.LevelLoader exists. Without it, LoadGameSectorLoop first loads the game sector scene
 * additively and then, for a new game, passes the sector to LoadSector. With it, LoadSector asks
 * the level loader for the scene and hides the overlay when OnLevelLoadFinished fires.
 * Loading(true) shows the overlay and the animated label, and Loading(false) hides them and
 * reapplies the lighting.
 */
using UnityEngine;
using System.Collections;
using EvteLio.Tx;
using EvteLio.Tx.Entities;

namespace EvteLio
{

    public class LoadingScreen : MonoBehaviour
    {
        #region Public variables

        /// <summary>
        /// Loading sets this to match whether the overlay is showing.
        /// </summary>
        [HideInInspector]
        public bool loading = false;

        #endregion

        #region Serialized Fields

        [SerializeField]
        public string firstSectorToLoad;
        [SerializeField]
        private StrategicLayer strategicLayer;

        public bool skipStrategicMap = false;

        [SerializeField]
        private UILabel label;

        /// <summary>
        /// Scene name that LoadGameSectorLoop loads additively before any sector.
        /// </summary>
        [SerializeField]
        private string gameSector = "_GameSector";

        #endregion

        #region Private variables

        /// <summary>
        /// Replaced by the operation from LoadLevelAdditiveAsync and polled only inside
        /// LoadGameSectorLoop.
        /// </summary>
        private AsyncOperation gameSectorLoad = new AsyncOperation();
        /// <summary>
        /// First child of this object. Loading dereferences it, so Loading must not run before
        /// Start assigns it.
        /// </summary>
        private GameObject background;
        /// <summary>
        /// False only until the first LoadSector call through the level loader; every later call
        /// clears the game before loading.
        /// </summary>
        private bool sectorLoaded = false;
        /// <summary>
        /// Stop condition for LoadingScreenAnimation; Loading always sets it to the opposite of its
        /// argument.
        /// </summary>
        private bool activeLoadDone = false;

        #endregion

        #region Properties

        /// <summary>
        /// Static instance of loadingScreen which allows it to be accessed by any other script.
        /// </summary>
        public static LoadingScreen Instance { get; private set; }

        #endregion

        #region MonoBehaviour functions

        /// <summary>
        /// Hides the overlay, then either boots the game sector when no level loader exists yet, or
        /// loads the first sector directly. In the boot branch a new game toggles the strategic
        /// layer on and then off, while a save game leaves it on.
        /// </summary>
        void Start()
        {
            // Child index 0 must be the overlay background.
            background = transform.GetChild(0).gameObject;
            Loading(false);

            if (TXC.LevelLoader == null)
            {
                LoadGameSector(firstSectorToLoad);
                if (!TXC.isSaveGame)
                {
                    strategicLayer.ToggleStrategicLayer(true);
                    strategicLayer.ToggleStrategicLayer(false);
                }
                else
                {
                    strategicLayer.ToggleStrategicLayer(true);
                }
            }
            else
            {
                strategicLayer.ToggleStrategicLayer(false);
                LoadSector(firstSectorToLoad);
                strategicLayer.SetlevelLoaded();
            }
        }

        /// <summary>
        /// Keeps the first instance across scene loads and destroys the whole GameObject of any
        /// later duplicate, so Instance always refers to the survivor.
        /// </summary>
        void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(this);
        }

        #endregion

        #region IEnumerators

        /// <summary>
        /// startEnd true shows the overlay and starts the dot animation. False hides it and applies
        /// the lighting preset, so each finished load ends with the scene matching
        /// TXC.WorldModel.TimeOfDay.
        /// </summary>
        private void Loading(bool startEnd)
        {
            // Set before the coroutine starts, so LoadingScreenAnimation sees false while loading
            // and leaves its loop once a later call sets it to true.
            activeLoadDone = !startEnd;
            if (startEnd)
            {
                StartCoroutine(LoadingScreenAnimation());
                label.enabled = true;
                label.text = "LOADING";
                loading = true;
                
                background.SetActive(true);
            }
            else
            {
                StopCoroutine("LoadingScreenAnimation");
                label.enabled = false;
                loading = false;
                background.SetActive(false);

                // Found by name on each call. Only the light and tile are null-checked, so the
                // camera must exist whenever the light does, or the Bloom lookups throw.
                GameObject globalLight = GameObject.Find("GlobalLight(Clone)");
                GameObject camera = GameObject.Find("Main Camera");
                GameObject tile = GameObject.Find("Tile");


                if (globalLight != null)
                {
                    Light l = globalLight.GetComponentInChildren<Light>();

                    // Night, Dawn and Dusk have their own presets; any other TimeOfDay value falls
                    // through to the bright preset in the final else.
                    if (TXC.WorldModel.TimeOfDay == WorldModel.DayCycle.Night)
                    {
                        
                        RenderSettings.ambientLight = new Color(0.184f, 0.349f, 0.521f);
                        l.color = new Color(0.090f, 0.105f, 0.286f);
                        l.intensity = 0.5f;
                        l.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

                        // Bloom values change only while the effect is enabled on the camera.
                        if (camera.GetComponent<Bloom>().enabled)
                        {
                            camera.GetComponent<Bloom>().bloomIntensity = 1.54f;
                            camera.GetComponent<Bloom>().bloomThreshhold = 0.36f;
                        }

                        if (tile != null)
                        {
                            // sharedMaterial edits the material shared by every renderer that uses
                            // it, not a per-object copy.
                            tile.renderer.sharedMaterial.SetColor("_BaseColor", new Color(0.062f, 0.149f, 0.168f, 0.525f));
                            tile.renderer.sharedMaterial.SetColor("_ReflectionColor", new Color(0.258f, 0.38f, 0.396f, 1f));
                            tile.renderer.sharedMaterial.SetVector("_Foam", new Vector4(0.25f, 0.25f, 0f, 0f));
                        }
                    }
                    else if (TXC.WorldModel.TimeOfDay == WorldModel.DayCycle.Dawn)
                    {
                        
                        RenderSettings.ambientLight = new Color(0.250f, 0.270f, 0.390f);
                        l.color = new Color(0.619f, 0.258f, 0.172f);
                        l.intensity = 1.25f;
                        l.transform.localRotation = Quaternion.Euler(57.95f, -108.1f, -94.91f);
                        if (camera.GetComponent<Bloom>().enabled)
                        {
                            camera.GetComponent<Bloom>().bloomIntensity = 2f;
                            camera.GetComponent<Bloom>().bloomThreshhold = 0.45f;
                        }

                        if (tile != null)
                        {
                            tile.renderer.sharedMaterial.SetColor("_BaseColor", new Color(0.109f, 0.231f, 0.266f, 0.525f));
                            tile.renderer.sharedMaterial.SetColor("_ReflectionColor", new Color(0.486f, 0.364f, 0.274f, 1f));
                            tile.renderer.sharedMaterial.SetVector("_Foam", new Vector4(0.25f, 0.25f, 0f, 0f));
                        }
                      
                    }
                    else if (TXC.WorldModel.TimeOfDay == WorldModel.DayCycle.Dusk)
                    {
                        
                        RenderSettings.ambientLight = new Color(0.211f, 0.321f, 0.545f);
                        l.color = new Color(0.55f, 0.145f, 0.145f);
                        l.intensity = 1.25f;
                        l.transform.localRotation = Quaternion.Euler(-42.83f, 19.95f, 4.82f);
                        
                        if (camera.GetComponent<Bloom>().enabled)
                        {
                            camera.GetComponent<Bloom>().bloomIntensity =2f;
                            camera.GetComponent<Bloom>().bloomThreshhold = 0.45f;
                        }

                        if (tile != null)
                        {
                            tile.renderer.sharedMaterial.SetColor("_BaseColor", new Color(0.121f, 0.168f, 0.258f, 0.525f));
                            tile.renderer.sharedMaterial.SetColor("_ReflectionColor", new Color(0.286f, 0.172f, 0.141f, 1f));
                            tile.renderer.sharedMaterial.SetVector("_Foam", new Vector4(0.25f, 0.25f, 0f, 0f));
                        }
                      
                    }
                    else
                    {
                        RenderSettings.ambientLight = new Color(0.552f, 0.737f, 0.866f);
                        l.color = new Color(1f, 0.945f, 0.79f);
                        l.intensity = 0.5f;
                        l.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                        
                        if (camera.GetComponent<Bloom>().enabled)
                        {
                            camera.GetComponent<Bloom>().bloomIntensity = 0.4f;
                            camera.GetComponent<Bloom>().bloomThreshhold = 0.50f;
                        }

                        if (tile != null)
                        {
                            tile.renderer.sharedMaterial.SetColor("_BaseColor", new Color(0.094f, 0.666f, 0.815f, 0.525f));
                            tile.renderer.sharedMaterial.SetColor("_ReflectionColor", new Color(0.682f, 0.972f, 1f, 1f));
                            // Only this preset widens the foam vector to 0.35 instead of 0.25.
                            tile.renderer.sharedMaterial.SetVector("_Foam", new Vector4(0.35f, 0.35f, 0f, 0f));
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Shows the overlay, starts the additive load of the game sector scene and yields once per
        /// frame until it is done. A new game then continues into LoadSector, while a save game
        /// only hides the overlay. Both paths end by rebuilding the strategic map.
        /// </summary>
        private IEnumerator LoadGameSectorLoop(string sector)
        {
            Loading(true);
            gameSectorLoad = Application.LoadLevelAdditiveAsync(gameSector);

            while (!gameSectorLoad.isDone)
            {
                yield return null;
            }
            MusicHandler.Instance.PlayMusic(AudioHandler.Instance.AudioFiles["Nothin"], true);
            if (!TXC.isSaveGame)
            {
                LoadSector(sector);
                strategicLayer.SetlevelLoaded();
            }
            else
            {
                Loading(false);
            }
            strategicLayer.RebuildMap();
        }

        /// <summary>
        /// Adds one dot per second and resets LOADING... to LOADING, so the label cycles through
        /// LOADING, LOADING. and LOADING.. until activeLoadDone becomes true.
        /// </summary>
        private IEnumerator LoadingScreenAnimation()
        {
            while (!activeLoadDone)
            {
                label.text += ".";
                if (label.text.ToUpper().Equals("LOADING..."))
                {
                    label.text = "LOADING";
                }
                yield return new WaitForSeconds(1f);
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Handler for OnLevelLoadFinished: it hides the overlay and unsubscribes itself, so each
        /// subscription made in LoadSector fires only once.
        /// </summary>
        private void MyMethod()
        {
            Loading(false);
            TXC.LevelLoader.OnLevelLoadFinished -= MyMethod;
        }

		private void LoadGameSector(string alternateSector)
		{
			StartCoroutine(LoadGameSectorLoop(alternateSector));
		}

        public void LoadSector(string sector)
        {
            // Sector names are checked only when a level loader exists; without one, the name goes
            // to LoadGameSector unchecked.
            if (TXC.LevelLoader != null && !TXC.LevelLoader.HasSector(sector))
            {
                Debug.LogError("Sector not found: " + sector);
                return;
            }
            if (MusicHandler.Instance != null && AudioHandler.Instance != null)
            {
                MusicHandler.Instance.PlayMusic(AudioHandler.Instance.AudioFiles["Nothin"], true);
            }
            if (TXC.LevelLoader != null)
            {
                Loading(true);
                // Subscribed before LoadScene, so the handler is already in place even if the
                // loader raises the event during that call.
                TXC.LevelLoader.OnLevelLoadFinished += MyMethod;
                if (!sectorLoaded)
                {
                    TXC.LevelLoader.LoadScene(sector);
                    sectorLoaded = true;
                }
                else                
                {
                    // Every load after the first clears the current game before the new scene
                    // loads.
                    TXC.GameManager.ClearGame();
                    TXC.LevelLoader.LoadScene(sector);
                }
            }
            else
            {
                LoadGameSector(sector);
            }
        }

        #endregion
    }
}
