/*
 * Signature of the command handlers that Globals.AddCommand registers; each call receives a
 * CommandContext.
 */
using VecLib;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio.Commands
{
	public delegate void CadFunction(CommandContext c);
}
