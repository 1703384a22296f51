// Stand-in for the JPGEncoder script (encodes a texture to JPEG): the art is blank here, so it answers
// at once with a minimal JPEG stream (start and end of image markers only).
using UnityEngine;

public class JPGEncoder
{
	public bool isDone;

	public JPGEncoder(Texture2D texture, float quality)
	{
		isDone = true;
	}

	public byte[] GetBytes()
	{
		return new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
	}
}
