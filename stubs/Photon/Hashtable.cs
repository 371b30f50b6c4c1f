// Stand-in for Photon PUN's ExitGames.Client.Photon.Hashtable: an offline room on this machine (see README).
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { return TryGetValue(key, out object value) ? value : null; }
			set { base[key] = value; }
		}

		public new IEnumerator<DictionaryEntry> GetEnumerator()
		{
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
			{
				yield return new DictionaryEntry(pair.Key, pair.Value);
			}
		}
	}
}
