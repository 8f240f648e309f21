using System;

/// <summary>
/// Hex text to bytes, for the session id (daSession.getSIDArray).
/// </summary>
public static class HexStringExtensions {
	// "0a1B" -> { 0x0a, 0x1b }; an odd last digit is ignored
	public static byte[] HexToBytes(this string hex) {
		if (hex == null) {
			return null;
		}
		byte[] bytes = new byte[hex.Length / 2];
		for (int i = 0; i < bytes.Length; i++) {
			bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
		}
		return bytes;
	}
}
