/*
 * Lists byte sizes: primitive sizes from sizeof, then fixed string lengths 8 to 40.
 */
namespace FenlaVex
{
	public enum TYPESIZE
	{
		BYTE = sizeof(byte),
		SHORT = sizeof(short),
		INT = sizeof(int),
		FLOAT = sizeof(float),
		DOUBLE = sizeof(double),
		STRING8 = 8,
		STRING16 = 16,
		STRING24 = 24,
		STRING32 = 32,
		STRING40 = 40,
	}
}
