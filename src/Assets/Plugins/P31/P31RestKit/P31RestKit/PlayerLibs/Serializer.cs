using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Text;


public class Serializer : MonoBehaviour
{
	/// <summary>
	/// XMLs the serialize an object to XMML.
	/// </summary>
	/// <returns>The serialize object as XM.</returns>
	/// <param name="obj">Object.</param>
	public static string SerializeObjectAsXML(object obj)
		{
			// Any failure is logged to the console and returns null.
			try
			{
				string XmlizedString = null;			
				MemoryStream memoryStream = new MemoryStream();
				XmlSerializer xs = new XmlSerializer(obj.GetType());
				// The bytes are ISO-8859-1, so ByteArrayToString maps each byte to one char of the
				// same value.
				XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.GetEncoding("ISO-8859-1"));
				xs.Serialize(xmlTextWriter, obj);
				memoryStream = (MemoryStream)xmlTextWriter.BaseStream;			
				XmlizedString = ByteArrayToString(memoryStream.ToArray());
				return XmlizedString;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return null;
			}
		}
		
		/// <summary>
		/// Deserializes an object from XML.
		/// </summary>
		/// <returns>The object from XML.</returns>
		/// <param name="xml">Xml.</param>
	public static T DeserializeObjectFromXML<T>(string xml)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(T));
				MemoryStream memoryStream = new MemoryStream(StringToByteArray(xml));
				XmlTextReader xmlReader = new XmlTextReader(memoryStream);
				xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
				xmlReader.Normalization = true;
				// With no resolver, external DTDs and entities are not fetched.
				xmlReader.XmlResolver = null;
				return (T)xs.Deserialize(xmlReader);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return default(T);
			}
		}
	
	
	/// <summary>
	/// Strs the byte array.
	/// </summary>
	/// <returns>The byte array.</returns>
	/// <param name="s">S.</param>
	public static byte[] StringToByteArray(string s)
	{
		// Each char is cast to one byte, keeping only its low 8 bits, so only chars 0 to 255
		// round-trip.
		byte[] b = new byte[s.Length];
		for (int i = 0; i < s.Length; i++)
		{
			b[i] = (byte)s[i];
		}
		return b;
	}
	
	/// <summary>
	/// Bytes the byte array to string.
	/// </summary>
	/// <returns>The array to string.</returns>
	/// <param name="b">byte array</param>
	public static string ByteArrayToString(byte[] b)
	{
		string str = string.Empty;
		for (int i = 0; i < b.Length; i++)
		{
			str += (char)b[i];
		}
		return str;
	}
}
