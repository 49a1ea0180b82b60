using System;
using System.Text;

/// <summary>
/// RC4 stream cipher for the server payloads and the issue-report data. The key and text are
/// UTF-8; the string form of encrypt returns Base64 so the result can sit in JSON.
/// Encrypting and decrypting are the same operation.
/// </summary>
public static class RC4Helper
{
	public static byte[] encrypt(string key, byte[] data)
	{
		return Apply(Encoding.UTF8.GetBytes(key), data);
	}

	public static string encrypt(string key, string data)
	{
		return Convert.ToBase64String(encrypt(key, Encoding.UTF8.GetBytes(data)));
	}

	/// <summary>
	/// Decrypts a payload and reads it as UTF-8 text.
	/// </summary>
	public static string decrypt(string key, byte[] data)
	{
		return Encoding.UTF8.GetString(Apply(Encoding.UTF8.GetBytes(key), data));
	}

	private static byte[] Apply(byte[] key, byte[] data)
	{
		byte[] s = new byte[256];
		for (int i = 0; i < 256; i++) {
			s[i] = (byte)i;
		}

		int j = 0;
		for (int i = 0; i < 256; i++) {
			j = (j + s[i] + key[i % key.Length]) & 0xFF;
			byte swap = s[i];
			s[i] = s[j];
			s[j] = swap;
		}

		byte[] output = new byte[data.Length];
		int x = 0;
		int y = 0;
		for (int n = 0; n < data.Length; n++) {
			x = (x + 1) & 0xFF;
			y = (y + s[x]) & 0xFF;
			byte swap = s[x];
			s[x] = s[y];
			s[y] = swap;
			output[n] = (byte)(data[n] ^ s[(s[x] + s[y]) & 0xFF]);
		}
		return output;
	}
}
