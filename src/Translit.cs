/*
 * Transliterates Russian Cyrillic text to Latin letters one character at a time through a fixed
 * lookup table; Global.PrepareName uses it for every locale except "ru".
 */
using System.Collections.Generic;


public class Translit {
	/// <summary>
	/// Covers all 33 Russian letters in both cases. Capitals map to fully upper-case output, so "Щ"
	/// gives "SHCH". The soft sign maps to nothing and the hard sign to an apostrophe.
	/// </summary>
	static Dictionary<string, string> mTranslitDictionary = new Dictionary<string, string>() {
		{"А", "A"},
		{"Б", "B"},
		{"В", "V"},
		{"Г", "G"},
		{"Д", "D"},
		{"Е", "E"},
		{"Ё", "E"},
		{"Ж", "ZH"},
		{"З", "Z"},
		{"И", "I"},
		{"Й", "Y"},
		{"К", "K"},
		{"Л", "L"},
		{"М", "M"},
		{"Н", "N"},
		{"О", "O"},
		{"П", "P"},
		{"Р", "R"},
		{"С", "S"},
		{"Т", "T"},
		{"У", "U"},
		{"Ф", "F"},
		{"Х", "KH"},
		{"Ц", "TS"},
		{"Ч", "CH"},
		{"Ш", "SH"},
		{"Щ", "SHCH"},
		{"Ъ", "'"},
		{"Ы", "Y"},
		{"Ь", ""},
		{"Э", "E"},
		{"Ю", "YU"},
		{"Я", "YA"},
		{"а", "a"},
		{"б", "b"},
		{"в", "v"},
		{"г", "g"},
		{"д", "d"},
		{"е", "e"},
		{"ё", "e"},
		{"ж", "zh"},
		{"з", "z"},
		{"и", "i"},
		{"й", "y"},
		{"к", "k"},
		{"л", "l"},
		{"м", "m"},
		{"н", "n"},
		{"о", "o"},
		{"п", "p"},
		{"р", "r"},
		{"с", "s"},
		{"т", "t"},
		{"у", "u"},
		{"ф", "f"},
		{"х", "kh"},
		{"ц", "ts"},
		{"ч", "ch"},
		{"ш", "sh"},
		{"щ", "shch"},
		{"ъ", "'"},
		{"ы", "y"},
		{"ь", ""},
		{"э", "e"},
		{"ю", "yu"},
		{"я", "ya"} 
	};

	/// <summary>
	/// Looks up each character on its own; anything not in the table, such as Latin letters or
	/// digits, is copied unchanged. "Жук" gives "ZHuk" and "Щи 2" gives "SHCHi 2". str must not be
	/// null.
	/// </summary>
	public static string Transliterate(string str) {
		string result = string.Empty;
		string token;

		int n = str.Length;
		for (int i = 0; i < n; i++) {
			token = str.Substring(i, 1);
			result += (mTranslitDictionary.ContainsKey(token)) ? mTranslitDictionary[token] : token;
		} // next i

		return result;
	}
}
