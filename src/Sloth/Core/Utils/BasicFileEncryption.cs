/*
 * On enable, joins the text asset's lines with the line breaks dropped, appends a newline and the
 * Utils.Md5Sum hash of the joined text, and writes the result to Encoded.txt in the working
 * directory.
 */
using UnityEngine;
using System.IO;

public class BasicFileEncryption : MonoBehaviour
{
	public TextAsset txt_asset_;

	private void OnEnable()
	{
		if (txt_asset_ == null)
			return;

		ByteReader reader = new ByteReader(txt_asset_);
		string textFile;
		string decodedTxt = string.Empty;

		while ((textFile = reader.ReadLine()) != null)
		{
			decodedTxt += textFile;
		}
		
		// save hash
		string crc = Utils.Md5Sum(decodedTxt);
		decodedTxt = decodedTxt + "\n" + crc;


		File.WriteAllText("Encoded.txt", decodedTxt);
	}
}
