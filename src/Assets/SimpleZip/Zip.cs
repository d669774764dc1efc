using UnityEngine;
using Ionic.Zlib;
using System;
using System.Text;

namespace Assets.SimpleZip {
	public class Example : MonoBehaviour {
		
		public UnityEngine.UI.Text Text;
		
		public void Start() {
			try {
				// The accented letters check that non-ASCII text survives the UTF-8 round trip.
				var originalText = "El perro de San Roque no tiene rabo porque Ramón Rodríguez se lo ha robado.";
				
				// repeating the text so there is more data to compress
				originalText = originalText + originalText + originalText + originalText + originalText;
				
				var compressedText = Zip.CompressToString(originalText);
				var decompressedText = Zip.Decompress(compressedText);
				
				Text.text = string.Format("Plain text: {0}\n\nCompressed: {1}\n\nDecompressed: {2}", originalText, compressedText, decompressedText);
			}
			catch(Exception e) {
				// Any failure is shown in the UI text instead of being rethrown.
				Text.text = e.ToString();
			}
		}
	}
	
	/// <summary>
	/// Zip class, a simple wrapper around Ionic.Zlib.ZlibStream
	/// </summary>
	/// <example>
	/// 
	/// string mystring = "a string to compress.";
	/// 
	/// // compress a string and save it as assets
	/// byte[] compressed = Zip.Compress(mystring);
	/// 
	/// // take a compressed string and decompress it
	/// string decompressed = Zip.Decompress(compressed);
	/// 
	/// // if you only need the compressed version as a string, use
	/// string c = Zip.CompressToString(mystring);
	/// 
	/// // or decompress from convert frombase64string into ram and decompress from there
	/// string d = Zip.Decompress(c);
	/// </example>
	public static class Zip {
		
		/// <summary>
		/// compress a string (stored as utf8 encoded)
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static byte[] Compress(string text) {
			// CompressString encodes the text as UTF-8 before zlib compression, and
			// Decompress(byte[]) decodes UTF-8, so the two must stay paired.
			return ZlibStream.CompressString(text);
		}
		
		/// <summary>
		/// compress a string, and return a base64 string
		/// </summary>
		/// <param name="text">the text to compress</param>
		/// <returns></returns>
		public static string CompressToString(string text) {
			var compressed = Compress(text);
			// Base64 makes the bytes safe to store as text but grows them by a third: 3 bytes
			// become 4 characters, so short inputs can come out longer than the original.
			return Convert.ToBase64String(compressed);
		}
		
		/// <summary>
		/// decompress a byte[] array, return a utf8 string.
		/// </summary>
		/// <param name="bytes">the array to decompress</param>
		/// <returns>the resulting string</returns>
		public static string Decompress(byte[] bytes) {
			// Input must be in zlib format, as Compress produces; raw deflate or gzip data will
			// not decode here.
			return Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(bytes));
		}
		
		/// <summary>
		/// Convert from base64 and decompress the data into a string
		/// </summary>
		/// <param name="data">the string to decompress</param>
		/// <returns>the decompressed string</returns>
		public static string Decompress(string data) {
			// FromBase64String throws FormatException when the string is not valid base64.
			return Decompress(Convert.FromBase64String(data));
		}
	}
}
