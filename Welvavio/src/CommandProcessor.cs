/*
 * Wraps the command processor that sits at a fixed offset inside the native drawing, and keeps the
 * managed Drawing it came from so callers can get back to it.
 */
using VecLib;
using Welvavio.Commands;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public partial class CommandProcessor
	{
		internal unsafe AbCommandProcessor* Native;
		
		internal Welvavio.Drawing Drawing;
		
		internal unsafe AbDrawing* NativeDrawing;
		
		internal unsafe CommandProcessor(Welvavio.Drawing pd)
		{
			Drawing = pd;
			NativeDrawing = pd.Native;
			// The processor is part of the drawing's own memory, so this pointer stays valid only
			// while the native drawing does.
			Native = (AbCommandProcessor*)((byte*)(NativeDrawing) + 424);
		}
		
		public Welvavio.Drawing get_Drawing()
		{
			return Drawing;
		}
	}
}
