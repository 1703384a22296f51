// Stand-in for NGUI: Localization (the CSV table in the TextAsset "Localization"), UILocalize and ByteReader.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The table's first row is "KEY,English,German,..."; each further row is a key and its texts in those languages.
public static class Localization
{
	static Dictionary<string, string[]> table_;
	static string[] languages_ = new string[0];
	static string language_;
	static int column_;
	static int tried_frame_ = -1;

	public static string language
	{
		get
		{
			Load();
			return language_;
		}
		set
		{
			Load();
			language_ = value;
			column_ = Mathf.Max(0, System.Array.IndexOf(languages_, value));
			UILocalize.LocalizeAll();
		}
	}

	public static bool Exists(string key)
	{
		Load();
		return key != null && table_ != null && table_.ContainsKey(key);
	}

	// The text of the current language (else of the first one), or the key itself when there is none.
	public static string Get(string key)
	{
		Load();
		string[] texts;
		if (key != null && table_ != null && table_.TryGetValue(key, out texts) && column_ < texts.Length && texts[column_] != "")
			return texts[column_];
		return key;
	}

	// Loads the table when first needed (while there is no such asset, tried again once a frame).
	static void Load()
	{
		if (table_ != null || tried_frame_ == Time.frameCount)
			return;
		tried_frame_ = Time.frameCount;
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null)
			return;
		table_ = new Dictionary<string, string[]>();
		List<string[]> rows = ParseCsv(Encoding.UTF8.GetString(asset.bytes));
		if (rows.Count == 0)
			return;
		languages_ = new string[rows[0].Length - 1];
		System.Array.Copy(rows[0], 1, languages_, 0, languages_.Length);
		for (int i = 1; i < rows.Count; ++i)
		{
			string[] row = rows[i];
			if (row[0] == "")
				continue;
			string[] texts = new string[row.Length - 1];
			for (int j = 1; j < row.Length; ++j)
				texts[j - 1] = row[j].Replace("\\n", "\n");
			table_[row[0]] = texts;
		}
		if (language_ == null && languages_.Length > 0)
			language_ = languages_[0];
		column_ = Mathf.Max(0, System.Array.IndexOf(languages_, language_));
	}

	// Comma-separated fields; a field in double quotes may hold commas, line breaks and "" for a quote.
	static List<string[]> ParseCsv(string text)
	{
		var rows = new List<string[]>();
		var fields = new List<string>();
		var field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"')
					field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"')
					field.Append(text[++i]);
				else
					quoted = false;
			}
			else if (c == '"')
				quoted = true;
			else if (c == ',')
			{
				fields.Add(field.ToString());
				field.Clear();
			}
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					++i;
				EndRow(rows, fields, field);
			}
			else if (c != '\uFEFF')
				field.Append(c);
		}
		EndRow(rows, fields, field);
		return rows;
	}

	static void EndRow(List<string[]> rows, List<string> fields, StringBuilder field)
	{
		fields.Add(field.ToString());
		field.Clear();
		if (fields.Count > 1 || fields[0] != "")
			rows.Add(fields.ToArray());
		fields.Clear();
	}
}

// Puts the localized text of `key` into the UILabel of its object when enabled and when the language changes.
public class UILocalize : MonoBehaviour
{
	static readonly List<UILocalize> enabled_ = new List<UILocalize>();

	public string key;

	void OnEnable()
	{
		enabled_.Add(this);
		Localize();
	}

	void OnDisable()
	{
		enabled_.Remove(this);
	}

	void Start()
	{
		Localize();
	}

	void Localize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(key))
			label.text = Localization.Get(key);
	}

	internal static void LocalizeAll()
	{
		foreach (UILocalize localize in enabled_.ToArray())
			localize.Localize();
	}
}

// Reads text lines (UTF-8, "\n" or "\r\n" ends) out of bytes.
public class ByteReader
{
	readonly byte[] buffer_;
	int offset_;

	public ByteReader(byte[] bytes)
	{
		buffer_ = bytes;
	}

	public ByteReader(TextAsset asset)
	{
		buffer_ = asset.bytes;
	}

	public bool canRead { get { return buffer_ != null && offset_ < buffer_.Length; } }

	// The next line, or null at the end.
	public string ReadLine()
	{
		if (!canRead)
			return null;
		// Empty lines come back as empty strings here, unlike NGUI, whose ReadLine skips empty
		// lines by default.
		int start = offset_;
		while (offset_ < buffer_.Length && buffer_[offset_] != (byte)'\n')
			++offset_;
		int end = offset_;
		if (offset_ < buffer_.Length)
			++offset_;
		if (end > start && buffer_[end - 1] == (byte)'\r')
			--end;
		if (start == 0 && end >= 3 && buffer_[0] == 0xEF && buffer_[1] == 0xBB && buffer_[2] == 0xBF)
			start = 3;
		return Encoding.UTF8.GetString(buffer_, start, end - start);
	}
}
