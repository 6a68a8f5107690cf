/*
 * Hashes a string to a uint, XOR-ing in each char then multiplying with wraparound; null gives 0.
 */
namespace A5Core
{
	internal sealed class TreeNodeTree
	{
		internal static uint ConnectConfig(string text)
		{
			uint num = default(uint);
			if ((object)text != null)
			{
				num = 2166136261u;
				int i = 0;
				for (int length = text.Length; i < length; i++)
				{
					num = unchecked((text[i] ^ num) * 16777619);
				}
			}
			return num;
		}
	}
}
