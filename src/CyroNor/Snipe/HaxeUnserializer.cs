using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace CyroNor.Snipe
{
	/// <summary>
	/// Reads a value written in Haxe's serialization format: anonymous objects and string maps
	/// become ExpandoObject, arrays and lists ArrayList.
	/// </summary>
	public class HaxeUnserializer
	{
		private readonly string mBuf;
		private int mPos;
		private readonly List<string> mStrings = new List<string>();
		private readonly List<object> mObjects = new List<object>();

		private HaxeUnserializer(string buf)
		{
			mBuf = buf;
		}

		public static object Run(string buf)
		{
			return new HaxeUnserializer(buf).Unserialize();
		}

		private object Unserialize()
		{
			char c = mBuf[mPos++];
			switch (c)
			{
				case 'n': return null;
				case 't': return true;
				case 'f': return false;
				case 'z': return 0;
				case 'i': return (int)ReadNumber();
				case 'd': return ReadFloat();
				case 'k': return double.NaN;
				case 'm': return double.NegativeInfinity;
				case 'p': return double.PositiveInfinity;
				case 'y':
				{
					int length = (int)ReadNumber();
					mPos++;
					string s = Uri.UnescapeDataString(mBuf.Substring(mPos, length));
					mPos += length;
					mStrings.Add(s);
					return s;
				}
				case 'R': return mStrings[(int)ReadNumber()];
				case 'r': return mObjects[(int)ReadNumber()];
				case 'o':
				{
					ExpandoObject obj = new ExpandoObject();
					mObjects.Add(obj);
					while (mBuf[mPos] != 'g')
					{
						string key = Convert.ToString(Unserialize());
						obj[key] = Unserialize();
					}
					mPos++;
					return obj;
				}
				case 'b':
				{
					ExpandoObject map = new ExpandoObject();
					mObjects.Add(map);
					while (mBuf[mPos] != 'h')
					{
						string key = Convert.ToString(Unserialize());
						map[key] = Unserialize();
					}
					mPos++;
					return map;
				}
				case 'a':
				case 'l':
				{
					ArrayList list = new ArrayList();
					mObjects.Add(list);
					while (mBuf[mPos] != 'h')
					{
						if (mBuf[mPos] == 'u')
						{
							mPos++;
							int nulls = (int)ReadNumber();
							for (int i = 0; i < nulls; i++) list.Add(null);
						}
						else
						{
							list.Add(Unserialize());
						}
					}
					mPos++;
					return list;
				}
			}
			throw new FormatException("Invalid char " + c + " at position " + (mPos - 1));
		}

		private long ReadNumber()
		{
			int start = mPos;
			if (mBuf[mPos] == '-') mPos++;
			while (mPos < mBuf.Length && char.IsDigit(mBuf[mPos])) mPos++;
			return long.Parse(mBuf.Substring(start, mPos - start), CultureInfo.InvariantCulture);
		}

		private double ReadFloat()
		{
			int start = mPos;
			while (mPos < mBuf.Length && "0123456789+-.eE".IndexOf(mBuf[mPos]) >= 0) mPos++;
			return double.Parse(mBuf.Substring(start, mPos - start), CultureInfo.InvariantCulture);
		}
	}
}
