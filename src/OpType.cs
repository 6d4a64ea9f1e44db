/*
 * Values are sent as they are: the QiXing frame writes them as its op byte.
 */
namespace Protocol
{
	public enum OpType
	{
		READ = 0x80,
		WRITE = 0x81,
	}
}
