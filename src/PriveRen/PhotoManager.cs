/*
 * Caches textures downloaded by URL at two strengths and remembers URLs whose download failed.
 * s_bind holds strong references for URLs registered with AddBindURL and for the current user's
 * image, so those textures stay loaded. s_dic holds weak references for every loaded texture, so
 * the garbage collector can reclaim any texture nothing else holds. Find only reads these caches,
 * while the Load coroutine also downloads on a miss and fills both. Clear empties everything,
 * including the failure set, so failed URLs are tried again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen
{
    public static class PhotoManager
    {
        #region Variables
        /// <summary>
        /// A bound URL can map to null until its texture loads, because AddBindURL stores whatever
        /// Find returns at that moment.
        /// </summary>
        static Dictionary<string, Texture> s_bind = new Dictionary<string, Texture>();
        static Dictionary<string, WeakReference> s_dic = new Dictionary<string, WeakReference>();
        static HashSet<string> s_failed = new HashSet<string>();

        #endregion
        #region Methods
        public static void AddBindURL(string url)
        {
            // Preset names starting with color are not URLs and are never bound; a URL that is
            // already bound keeps its current entry.
            if (!string.IsNullOrEmpty(url) && !url.StartsWith("color") && !s_bind.ContainsKey(url))
            {
                s_bind.Add(url, Find(url));
            }
        }

        public static void RemoveBindURL(string url)
        {
            if (!string.IsNullOrEmpty(url)) s_bind.Remove(url);
        }

        public static void Clear()
        {
            s_bind.Clear();
            s_dic.Clear();
            s_failed.Clear();
        }

        public static Texture Find(string url)
        {
            Texture texture = null;
            if (s_bind.TryGetValue(url, out texture) && texture != null)
            {
                return texture;
            }
            else
            {
                WeakReference reference = null;
                if (s_dic.TryGetValue(url, out reference))
                {
                    if (reference.Target != null)
                    {
                        return reference.Target as Texture;
                    }
                    else
                    {
                        // A weak entry whose texture has been collected is dropped here, and the
                        // method returns null.
                        s_dic.Remove(url);
                    }
                }
            }

            return null;
        }

        public static IEnumerator Load(string url, Action<string, Texture> callback)
        {
            Texture tex = null;

            if (s_bind.TryGetValue(url, out tex) && tex != null)
            {
                callback(url, tex);
            }
            else if (s_failed.Contains(url))
            {
                // A URL that failed once is not downloaded again until Clear; the callback gets
                // null at once.
                callback(url, null);
            }
            else
            {
                WeakReference reference = null;
                if (s_dic.TryGetValue(url, out reference))
                {
                    if (reference.Target != null)
                    {
                        tex = reference.Target as Texture;
                    }
                    else
                    {
                        s_dic.Remove(url);
                    }
                }

                if (tex != null)
                {
                    callback(url, tex);
                }
                else
                {
                    // On a cache miss the texture is downloaded, and the coroutine resumes when
                    // the request finishes.
                    var www = new WWW(url);
                    yield return www;
                    if (www.error == null)
                    {
                        tex = www.texture;
                        if (tex != null)
                        {
                            // An existing bound entry, even one still holding null, is filled in.
                            // Otherwise only the current user's image URL gets a new bound entry,
                            // and any other URL is cached weakly only.
                            if (s_bind.ContainsKey(url))
                            {
                                s_bind[url] = tex;
                            }
                            else if (url == PriveRen.Me.image)
                            {
                                s_bind.Add(url, tex);
                            }

                            if (s_dic.ContainsKey(url))
                            {
                                s_dic[url] = new WeakReference(tex);
                            }
                            else
                            {
                                s_dic.Add(url, new WeakReference(tex));
                            }

                            callback(url, tex);
                        }
                        else
                        {
                            // A response with no error but no texture is also recorded as a
                            // failure.
                            s_failed.Add(url);
                            callback(url, null);
                        }
                    }
                    else
                    {
                        s_failed.Add(url);
                        callback(url, null);
                    }
                    // Reached on every download path, after the callback has run.
                    www.Dispose();
                }
            }
        }
        #endregion
    }
}
