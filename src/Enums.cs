/*
 * Declares enumerations for cash item kinds and port event kinds.
 */
namespace FenlaVex
{
	public enum CashItemType
	{
		Never,
		Nothing,
		Limited,
	}

	public enum EventPortType
	{
		Insertion,
		Removal,
	}
}
