// Stand-in of the Unity engine: Animator. Nothing is animated; the controller's parameters keep the
// values set on them.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		private readonly Dictionary<int, bool> mBools = new Dictionary<int, bool>();

		/// <summary>The id of a parameter name: the CRC-32 of its UTF-8 bytes.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void SetBool(int id, bool value) { mBools[id] = value; }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }

		public bool GetBool(int id)
		{
			bool value;
			return mBools.TryGetValue(id, out value) && value;
		}

		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
	}
}
