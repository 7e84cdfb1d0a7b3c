/*
 * Maps string ids to Unity assets, which load lazily either from an asset bundle file or through
 * Resources, using JSON lists of [id, path] entries found through FileManager. One lazily created
 * instance holds the id table and a cache of opened bundles. The first LoadAssetBundle or GetAsset
 * call builds the table from the "SourceAssets" bundle, then from the "Resources" list.
 * UnloadAllAssets drops the table, so the next call rebuilds it.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using EvteLio.Tx.JObjectSerialization;

namespace EvteLio.Tx.View {
public class AssetManager{

    private static AssetManager _instance; //the static object
    private Dictionary<string, AssetData> assets = null;
    private Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

    private AssetManager () {}

    private void InitForGame(){
        // The table must exist before LoadAssetBundle runs, or its null check would re-enter this
        // method without end. Because the "Resources" list loads last, an id present in both lists
        // ends with no bundle and loads through Resources.
        assets=new Dictionary<string, AssetData>();
        LoadAssetBundle ("/Assets/", "SourceAssets");
        LoadAssetsData ("/Assets/", "Resources", null);
    }

    private void LoadAssetsData(string path, string bundleName, AssetBundle assetBundle) {
        JArray objects;
        using (StreamReader reader = File.OpenText(FileManager.GetModFile (path+bundleName+".json"))) {
            JsonReader jsonReader = new JsonTextReader(reader);

            jsonReader.Read();
            objects = JObject.DeserializeArray(jsonReader);
        }

        // Each entry is an array whose first string is the id and whose optional second string is
        // the path. A repeated id updates its existing record, so the last list read decides its
        // path and bundle.
        foreach (JObject jobj in objects.arrayValues) {
            JArray jArray = (JArray)jobj;
            string[] values= jArray.AsStringArray();
            AssetData data;
            if (assets.ContainsKey (values [0])) {
                data = assets [values [0]];
            } else {
                data = new AssetData ();
                data.id = values [0];
                assets.Add (data.id, data);
            }
            // ["tree"] stores an empty path, which the path getter turns into "tree". ["tree",
            // "Models/Tree"] yields "Models/Tree".
            if (values.Length == 1) {
                data.path = "";
            } else {
                data.path = values [1];
            }
            data.assetBundle = assetBundle;
        }
    }

    public static AssetManager Instance {
        get {
            if (_instance == null){
                _instance = new AssetManager();
            }
            return _instance;
        }
    }

    public void LoadAssetBundle(string path, string bundleName){
        if (assets==null) {
            Debug.Log("if (assets==null)");
            InitForGame ();
        }
        AssetBundle assetBundle;
        // Bundles are opened once per name and reused, but the JSON list is reread on every call.
        if (bundles.ContainsKey (bundleName)) {
            assetBundle=bundles [bundleName];
        } else {
            assetBundle=AssetBundle.CreateFromFile (FileManager.GetModFile (path+bundleName+".unity3d"));
            bundles.Add (bundleName, assetBundle);
        }
        assetBundle.name = bundleName;
        LoadAssetsData (path, bundleName, assetBundle);
    }

    public T GetAsset<T>(string id) where T: UnityEngine.Object{
        if (assets==null){
            InitForGame ();
        }
        if (assets.ContainsKey(id)) 
            return assets [id].GetAsset<T>();
        else{
            Debug.LogError("No asset with the id of "+id);
            return null;
        }
    }

    public void UnloadAllAssets(){
        if (assets != null)
        foreach (KeyValuePair<string, AssetData> entry in assets) {
            // Only Resources-loaded assets are unloaded explicitly. Bundle assets are just
            // released, and the bundles dictionary is kept.
            if (entry.Value.assetBundle==null && entry.Value.asset != null)
                Resources.UnloadAsset (entry.Value.asset);
            entry.Value.asset = null;
        }
        assets = null;
        Resources.UnloadUnusedAssets ();
    }

    private class AssetData{
        public string id ="";
        public string _path = "";
        public AssetBundle assetBundle = null;
        public UnityEngine.Object asset = null;

        public AssetData(){}

        public string path{
            get{
                if (_path == "")
                    return id;
                else
                    return _path;
            }
            set{_path=value;}
        }

        public T GetAsset<T>() where T: UnityEngine.Object{
            // The loaded object is cached, so later calls skip loading. Resources.Load gets no
            // type, so the cast below is the only type check on that path.
            if (asset == null){
                if (assetBundle!=null)
                    asset = assetBundle.Load(path, typeof(T));
                else
                    asset=Resources.Load(path);
            }
            return (T)asset;
        }

        public override string ToString(){
            return id+", "+_path+", "+assetBundle+", loaded="+(asset!=null);
        }
    }

    public override string ToString(){
        string s="";
        // Gives one line per entry, in the dictionary's enumeration order.
        foreach (KeyValuePair<string, AssetData> entry in assets) {
            s=s+entry.Value.ToString()+"\n";
        }
        return s;
    }
}

} //namespace EvteLio.Tx.View
