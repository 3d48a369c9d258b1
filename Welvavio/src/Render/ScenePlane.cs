/*
 * Scene planes identified by number, with Null as zero.
 */
using VecLib;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio.Render
{
	public enum ScenePlane
	{
		Main = 1,
		Surface = 3,
		Interactor = 2,
		Null = 0,
	}
}
