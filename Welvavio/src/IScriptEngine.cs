/*
 * Contract for a script engine that is handed a Drawing and can run a test.
 */
using VecLib;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public interface IScriptEngine
	{
		void SetDrawing(Drawing draw);
		void Test();
	}
}
