/*
 * Mouse buttons numbered from None (0) through the fifth button.
 */
using VecLib;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public enum MouseButton
	{
		Right = 2,
		Left = 1,
		None = 0,
		Mouse5 = 5,
		Mouse4 = 4,
		Middle = 3,
	}
}
