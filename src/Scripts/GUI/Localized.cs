using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// A Singleton in charge of all the different texts displayed via GUI. It contains a list of keys linked to texts to be displayed.
/// </summary>
public class Localized : Singleton<Localized>
{
	public TextAsset mTextTable; // The file where all texts are initially stored in key TAB value pair
	private Hashtable mhDictionary; // The key TAB value pair internalized as a dictionary for quick lookups
	/// <summary>
	/// Columns are zero-based, so column 0 is ignored and a line needs at least three cells to be
	/// read.
	/// </summary>
	private int COLUMN_KEY = 1; // Which column of the file is the key stored in
	private int COLUMN_TEXT = 2; // Which column of the file is the texts stored in
	
	public override void AwakeSingleton()
	{
		mhDictionary = new Hashtable();
		// Only newlines are trimmed here. A trailing '\r' is stripped from the text cell alone,
		// and the key is trimmed separately.
		string[] arrLines = mTextTable.text.Trim('\n').Split('\n'); // Remove trailing line ending and break into single lines
		foreach (string strLine in arrLines) // For each file line of the text file
		{
			string[] arrCells = strLine.Split('\t'); // Break into cells
			if(arrCells.Length > COLUMN_TEXT) // If there are enough columns to hold a key and a text
			{
				string strKey = arrCells[COLUMN_KEY].Trim();
				// Rows whose key lacks '#' are skipped. A repeated key keeps the text from its
				// last line.
				if (strKey.StartsWith("#")) // If it is a localized entry and not a comment, feed the hastable
				{
					string strText = arrCells[COLUMN_TEXT].TrimEnd('\r');
					mhDictionary[strKey] = strText;
				}
			}
		}
		// Keeps the table alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
	
	public static string Text(string strKey, string strHighlightColor = "blue")
	{
		string strText = String.Empty;
		
		strKey = strKey.Trim();
		// Strings without '#' are shown literally, but still get the markup replacements below.
		if(!strKey.StartsWith("#"))
		{
			strText = strKey;
		}
		
		else if (!Singleton<Localized>.Instance.mhDictionary.Contains(strKey)) // If the localized entry is not in the dictionary
		{
			Debug.LogWarning("Localized entry not found for key [" + strKey + "]");
			strText = "<Entry not found: " + strKey + ">";
		}
		
		else // If the localized entry exists
		{
			strText = (string)Singleton<Localized>.Instance.mhDictionary[strKey];
		}
		
		// "<n>" becomes a newline. "Press [Go]" becomes "Press <b><color=blue>Go</color></b>".
		// This also applies to the not-found message.
		strText = strText.Replace("<n>", "\n")
			.Replace("[", "<b><color=" + strHighlightColor + ">")
			.Replace("]", "</color></b>");
		
		return strText;
	}
}
