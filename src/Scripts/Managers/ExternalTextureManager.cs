/*
 * Keeps textures by name in a dictionary, with a list of the names in the order they were added. A
 * name gets its texture either from a URL, downloaded by a coroutine, or from an image file.
 * UITextures asked for while a download runs are queued and filled when it ends. A new load under
 * a name drops the old entry and destroys its Texture2D, unless the same URL is asked for again.
 * Lifetimes decide what ClearTextures drops, and entries kept with KEEP_UNTIL_LIMIT are capped
 * each time a lifetime is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

// Textures loaded from the web or the device (player pictures, competition images ...), kept by name
// with their lifetime and handed to the UITextures that show them.
public class ExternalTextureManager : ComponentSingleton<ExternalTextureManager>
{
    // how many textures are kept with KEEP_UNTIL_LIMIT before the oldest of them goes
    public int texture_limit_ = 32;

    /// <summary>
    /// One entry: texture_ stays null while loading_ is true, from LoadOnlineTexture until the
    /// download is decoded; entries from storage are never loading.
    /// </summary>
    private class ExternalTexture
    {
        public Texture2D texture_;
        public string url_ = string.Empty;
        public bool loading_;
        public TextureLifetime lifetime_ = TextureLifetime.DEFAULT;
        public string storage_path_ = string.Empty; // where to save it once it is loaded
        public List<UITexture> targets_ = new List<UITexture>(); // waiting for it to be loaded
    }

    private Dictionary<string, ExternalTexture> textures_ = new Dictionary<string, ExternalTexture>();
    /// <summary>
    /// Kept in step with textures_ only through addTexture and removeTexture, so each name appears
    /// here once.
    /// </summary>
    private List<string> names_ = new List<string>(); // oldest first

    public bool HasTexture(string name)
    {
        return textures_.ContainsKey(name);
    }

    public bool UsesTexture(string name, UITexture target)
    {
        ExternalTexture tex;
        if (target == null || !textures_.TryGetValue(name, out tex))
            return false;

        // While loading, a target counts as using the texture if it is queued; afterwards, only if
        // it shows this very Texture2D.
        if (tex.loading_)
            return tex.targets_.Contains(target);

        return tex.texture_ != null && target.mainTexture == tex.texture_;
    }

    public void LoadOnlineTexture(string name, string url, UITexture target)
    {
        ExternalTexture tex;
        // Same name and same URL reuse the entry instead of downloading again; a null target is
        // simply not served.
        if (textures_.TryGetValue(name, out tex) && tex.url_ == url)
        {
            if (tex.loading_)
            {
                if (target != null && !tex.targets_.Contains(target))
                    tex.targets_.Add(target);
            }
            else if (target != null)
            {
                target.mainTexture = tex.texture_;
            }
            return;
        }

        // a new picture under this name replaces the old one
        removeTexture(name);

        tex = new ExternalTexture();
        tex.url_ = url;
        tex.loading_ = true;
        if (target != null)
            tex.targets_.Add(target);
        // Registered before the coroutine starts, so that loadOnlineTexture's identity check finds
        // this entry.
        addTexture(name, tex);

        StartCoroutine(loadOnlineTexture(name, tex));
    }

    public bool LoadTextureFromStorage(string name, string path, UITexture target)
    {
        if (!File.Exists(path))
            return false;

        // The 2x2 size is only a start: LoadImage replaces it with the size of the decoded image.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(path)))
        {
            Destroy(texture);
            return false;
        }

        // The old entry goes only after the file decoded, so a missing or unreadable file leaves
        // it in place.
        removeTexture(name);

        ExternalTexture tex = new ExternalTexture();
        tex.texture_ = texture;
        addTexture(name, tex);

        if (target != null)
            target.mainTexture = texture;

        return true;
    }

    public void SaveTextureToStorage(string name, string path)
    {
        ExternalTexture tex;
        if (!textures_.TryGetValue(name, out tex))
            return;

        // A download still running saves the picture itself once it ends; if the download fails,
        // nothing is written.
        if (tex.loading_)
            tex.storage_path_ = path;
        else
            saveTexture(tex.texture_, path);
    }

    public void SetTextureLifeTime(string name, TextureLifetime lifetime)
    {
        ExternalTexture tex;
        if (!textures_.TryGetValue(name, out tex))
            return;

        tex.lifetime_ = lifetime;
        // Checked here because only a change of lifetime can push the KEEP_UNTIL_LIMIT count over
        // texture_limit_; adding a texture does not check.
        checkTextureLimit();
    }

    // clear_all removes every texture; otherwise those whose lifetime ends with this clear
    // (or with the scene change, if it is one)
    public void ClearTextures(bool clear_all, bool scene_change)
    {
        // A copy, because removeTexture edits names_ while this loop walks it.
        List<string> names = new List<string>(names_);
        for (int i = 0; i < names.Count; ++i)
        {
            // Example: with clear_all false and scene_change true, a KEEP_UNTIL_SCENE_CHANGE entry
            // goes, while DEFAULT and other unlisted lifetimes stay.
            bool remove = clear_all;
            switch (textures_[names[i]].lifetime_)
            {
                case TextureLifetime.KEEP_UNTIL_SCENE_CHANGE:
                    remove |= scene_change;
                    break;
                case TextureLifetime.KEEP_UNTIL_FIRST_CLEAR:
                    remove = true;
                    break;
            }

            if (remove)
                removeTexture(names[i]);
        }
    }

    private IEnumerator loadOnlineTexture(string name, ExternalTexture tex)
    {
        WWW www = new WWW(tex.url_);
        yield return www;

        // cleared or replaced in the meantime
        ExternalTexture current;
        // Comparing the entry object catches a name removed, or loaded again under another URL,
        // while this download ran; its result is then dropped.
        if (!textures_.TryGetValue(name, out current) || current != tex)
            yield break;

        // On failure the whole entry goes, so queued targets keep what they showed and HasTexture
        // turns false.
        if (www.error != null)
        {
            StaticDbg.__LOG("loading texture " + name + " failed: " + www.error);
            removeTexture(name);
            yield break;
        }

        tex.texture_ = new Texture2D(2, 2);
        www.LoadImageIntoTexture(tex.texture_);
        tex.loading_ = false;

        for (int i = 0; i < tex.targets_.Count; ++i)
        {
            // Targets destroyed while waiting compare equal to null in Unity and are skipped.
            if (tex.targets_[i] != null)
                tex.targets_[i].mainTexture = tex.texture_;
        }
        tex.targets_.Clear();

        // An empty path means no save was asked for.
        if (tex.storage_path_ != string.Empty)
            saveTexture(tex.texture_, tex.storage_path_);
    }

    private void saveTexture(Texture2D texture, string path)
    {
        if (texture == null)
            return;

        File.WriteAllBytes(path, texture.EncodeToPNG());
    }

    private void addTexture(string name, ExternalTexture tex)
    {
        // Callers remove the name first, so the indexer never overwrites an entry while names_
        // gets a second copy.
        textures_[name] = tex;
        names_.Add(name);
    }

    private void removeTexture(string name)
    {
        ExternalTexture tex;
        if (!textures_.TryGetValue(name, out tex))
            return;

        textures_.Remove(name);
        names_.Remove(name);

        // Destroying the Texture2D also takes it from any UITexture still showing it.
        if (tex.texture_ != null)
            Destroy(tex.texture_);
    }

    private void checkTextureLimit()
    {
        int count = 0;
        // Walks from newest to oldest and counts only KEEP_UNTIL_LIMIT entries. Those beyond
        // texture_limit_ are removed, so the newest stay. Example: with a limit of 32 and 34 such
        // entries, the two oldest go. Removing at index i does not move the entries below i, which
        // are still to be visited.
        for (int i = names_.Count - 1; i >= 0; --i)
        {
            if (textures_[names_[i]].lifetime_ != TextureLifetime.KEEP_UNTIL_LIMIT)
                continue;

            ++count;
            if (count > texture_limit_)
                removeTexture(names_[i]);
        }
    }
}
