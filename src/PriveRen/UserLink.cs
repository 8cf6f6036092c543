/*
 * Keeps the player's linked external accounts keyed by LinkCode, each with an id, a display name
 * and an image. Load rebuilds the map from the login profile's string triples, SetLink adds or
 * replaces a single entry, and the getters return empty strings for codes that are not bound.
 */
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen
{
    public class UserLink
    {
        private Dictionary<LinkCode, LinkData> m_links = new Dictionary<LinkCode, LinkData>();

        public UserLink()
        {
        }

        public void Create(NetLogin loginData)
        {
            Load(loginData);
        }

        public void Load(LoginData loginData)
        {
            // A login without a profile leaves the existing links untouched. With a profile the
            // map is rebuilt, and a null links array leaves it empty.
            if (loginData.profile != null)
            {
                m_links.Clear();

                if (loginData.profile.links != null)
                {
                    for (int i=0; i<loginData.profile.links.Length; ++i)
                    {
                        // Each entry must be [code name, id, "name,image"]. Wrong lengths, or
                        // names that are not LinkCode members, are logged and skipped. A code that
                        // appears twice makes Dictionary.Add throw.
                        if (loginData.profile.links[i].Length == 3)
                        {
                            string[] data = loginData.profile.links[i];
                            if (System.Enum.IsDefined(typeof(LinkCode), data[0]))
                            {
                                var link = new LinkData(data);
                                m_links.Add(link.code, new LinkData(data));
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("invalid link data");
                            }
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("invalid link data");
                        }
                    }
                }
            }
        }

        public bool isBindLink(LinkCode code)
        {
            return m_links.ContainsKey(code);
        }

        public List<LinkCode> GetBindLinks()
        {
            return new List<LinkCode>(m_links.Keys);
        }

        public void SetLink(LinkCode code, string id, string name, string image)
        {
            // Overwrites any existing entry for the code.
            if (m_links.ContainsKey(code))
            {
                m_links[code] = new LinkData(code, id, name, image);
            }
            else
            {
                m_links.Add(code, new LinkData(code, id, name, image));
            }
        }

        public string GetLinkID(LinkCode code)
        {
            LinkData data = null;
            if (m_links.TryGetValue(code, out data))
            {
                return data.id;
            }
            // An empty string, not null, marks an unbound code. The name and image getters follow
            // the same rule.
            return string.Empty;
        }

        public string GetLinkName(LinkCode code)
        {
            LinkData data = null;
            if (m_links.TryGetValue(code, out data))
            {
                return data.name;
            }
            return string.Empty;
        }

        public string GetLinkImage(LinkCode code)
        {
            LinkData data = null;
            if (m_links.TryGetValue(code, out data))
            {
                return data.image;
            }
            return string.Empty;
        }

        //---

        private class LinkData
        {
            public LinkData(string[] data)
            {
                this.code = (LinkCode)System.Enum.Parse(typeof(LinkCode), data[0]);
                this.id = data[1];
                // Split always yields at least one piece. "nick,icon" gives name "nick" and image
                // "icon", "nick" alone gives an empty image, and pieces past the second are
                // dropped.
                string[] names = data[2].Split(',');
                this.name = (names.Length > 0) ? names[0] : string.Empty;
                this.image = (names.Length > 1) ? names[1] : string.Empty;
            }

            public LinkData(LinkCode code, string id, string name, string image)
            {
                this.code = code;
                this.id = id;
                this.name = name;
                this.image = image;
            }

            public LinkCode code { get; private set; }

            public string id { get; private set; }

            public string name { get; private set; }

            public string image { get; private set; }
        }
    }
}
