/*
 * Maps purchase product ids to payload strings. It can be built from a flat list of (product id,
 * payload, store name) triples, filtered by the running platform.
 */
using System.Collections.Generic;

namespace PriveRen
{
	public class UserPayload
	{
		Dictionary<string, string> m_payload = new Dictionary<string, string>();

		public UserPayload()
		{
		}

        public UserPayload(List<string> list)
        {
	    	// Android keeps only "google" entries and iPhone only "apple" ones; other platforms
	    	// keep none. A trailing incomplete triple logs an error and stops the loop, and a
	    	// product id repeated among the kept triples makes Dictionary.Add throw.
	    	for (int i = 0; i < list.Count; i += 3)
            {
                if ((i + 2) < list.Count)
                {
                    var productID = list[i];
                    var payload = list[i + 1];
                    var storename = list[i + 2];
                    if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
                    {
                        if (storename.Equals("google"))
                        {
                            m_payload.Add(productID, payload);
                        }
                    }
                    else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                    {
                        if (storename.Equals("apple"))
                        {
                            m_payload.Add(productID, payload);
                        }
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("Invalid payload count : " + list.Count);
                    break;
                }
            }
        }

		public void Add(string producid, string payload)
		{
            // An existing product id keeps its first payload.
            if (! m_payload.ContainsKey(producid))
            {
                m_payload.Add(producid, payload);
            }
		}

		public bool Remove(string productid)
		{
			return m_payload.Remove(productid);
		}

		public bool Contains(string productid)
		{
			return m_payload.ContainsKey(productid);
		}


		public bool TryGetValue(string productid, out string value)
		{
			return m_payload.TryGetValue(productid, out value);
		}

		/// <summary>
		/// Exposing the dictionary's enumerator lets callers iterate the pairs directly with
		/// foreach.
		/// </summary>
		public Dictionary<string, string>.Enumerator GetEnumerator()
		{
			return m_payload.GetEnumerator();
		}
	}
}
