/*
 * Converts a string to one byte per character, keeping only each character's low eight bits; null
 * or empty gives an empty array.
 */
namespace ProtectorNet.Controllers;

public static class DirectorHelpers
{
	public static byte[] ToByteArray(this string data)
	{
		if(string.IsNullOrEmpty(data)) return Array.Empty<byte>();
		var newArray = new byte[data.Length];
		for(var i = 0; i < data.Length; i++)
			newArray[i] = (byte)data[i];
		return newArray;
	}
}
