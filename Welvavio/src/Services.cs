/*
 * Class with no members and no behaviour.
 */
using VecLib;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public class Services
	{
	}
}
