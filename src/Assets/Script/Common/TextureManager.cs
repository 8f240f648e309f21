/*
 * Queues texture file paths and loads one queued path per frame through a coroutine, either from
 * an asset bundle or from raw PNG/JPG bytes. LoadTexture turns the path into a name (the file name
 * without its extension) and records it in the loading list. The position of that name in the list
 * serves as a handle. The texture itself appears in the texture list only when the coroutine
 * finishes, so lookups return null until then. Awake must run before any call, because it creates
 * all three collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TextureManager : MonoBehaviour {
    private Queue _loadWait;
    private List<Texture2D> _textureList;
    private List<string> _loadingList;
    // Use this for initialization
    void Awake () {
        _loadWait = new Queue();
        _textureList = new List<Texture2D>();
        _loadingList = new List<string>();
    }

    // Update is called once per frame
    void Update () {
        // Only one path is taken per frame, so three requests made together start loading over
        // three frames.
        if (_loadWait.Count > 0)
        {
            string path = (string)_loadWait.Dequeue();
            StartCoroutine("LoadLocal", path);
        }
    }

    void OnDestroy() {
        UnloadAll();
        _loadWait = null;
        _loadingList = null;
        _textureList = null;
    }

    public int LoadTexture(string path)
    {
        // For example, "a/b/tex.png" becomes "tex.png" and then "tex".
        string texName = path.Substring(path.LastIndexOf('/') + 1);
        texName = texName.Substring(0, texName.LastIndexOf('.'));

        // A repeated request returns the handle it already has and does not enqueue the path
        // again.
        if (_loadingList.Contains(texName))
        {
            int index = _loadingList.IndexOf(texName);
            return index;
        }

        _loadWait.Enqueue(path);
        _loadingList.Add(texName);

        // The handle is the name's position in the loading list, and it stays meaningful until
        // UnloadAll clears that list.
        return _loadingList.Count - 1;
    }

    public Texture2D GetTexture(string name)
    {
        foreach (Texture2D texture in _textureList)
        {
            if (texture.name == name)
                return texture;
        }

        return null;
    }

    public Texture2D GetTexture(int index)
    {
        // A handle outside the list returns null instead of throwing.
        if (index < 0 || index >= _loadingList.Count)
            return null;

        return GetTexture(_loadingList[index]);
    }

    public int GetIndex(string texName)
    {
        int index = 0;
        foreach (Texture2D texture in _textureList)
        {
            if (texture.name == texName)
                return _loadingList.IndexOf(texName);
            index++;
        }

        return -1;
    }

    public bool IsExist(string texName)
    {
        // This is true as soon as the texture is requested, even before it has loaded.
        return _loadingList.Contains(texName);
    }

    public void UnloadAll()
    {
        if(_loadWait != null)
            _loadWait.Clear();
        if (_loadingList != null)
            _loadingList.Clear();
        if (_textureList != null)
        {
            _textureList.Clear();
        }
    }

    IEnumerator LoadLocal(string path)
    {
        string url = "file://" + path;
        WWW wwwLoader = new WWW(url);
        yield return wwwLoader;

        if (wwwLoader.hasError() == false && wwwLoader.isDone)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            // A file whose name contains the bundle extension is read as a bundle, and the asset
            // is looked up under the file name without its extension.
            if (name.Contains(AssetBundleManager.BundleExt))
            {
                AssetBundle bundle = wwwLoader.assetBundle;
                DebugUtils.Assert(bundle != null, "AssetBundle == null ( " + name + ")\n");

                string texName = name.Substring(0, name.LastIndexOf('.'));

                AssetBundleRequest req = bundle.LoadAsync(texName, typeof(Texture2D));
                yield return req;

                Texture2D data = req.asset as Texture2D;
                data.name = texName;
                _textureList.Add(data);

                // Unload(false) frees the bundle but keeps the texture that was already loaded
                // from it.
                bundle.Unload(false);
            }
            else
            {
                byte[] binData = wwwLoader.bytes;

                Texture2D data = null;
                TextureFormat texFormat = TextureFormat.RGBA32;

                if (name.Contains(".png"))
                {
                    texFormat = TextureFormat.ASTC_RGBA_6x6;
                    // The 1x1 size is only a placeholder, because LoadImage replaces the size and
                    // pixels with those decoded from the file bytes.
                    data = new Texture2D(1, 1, texFormat, false);
                }
                else if (name.Contains(".jpg"))
                {
                    texFormat = TextureFormat.ASTC_RGB_6x6;
                    data = new Texture2D(1, 1, texFormat, false);
                }

                data.LoadImage(binData);

                string texName = name.Substring(0, name.LastIndexOf('.'));
                data.name = texName;

                _textureList.Add(data);
            }
        }
        else
        {
            DebugUtils.Assert(false, wwwLoader.error);
        }

        wwwLoader.Dispose();
        wwwLoader = null;
    }
}
