using VecLib;
using Welvavio.Commands;
using Microsoft.VisualC;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Welvavio
{
	/// <summary>
	/// Thin wrapper over the command processor embedded in a native drawing.
	/// </summary>
	public class CommandProcessor
	{
		internal unsafe AbCommandProcessor* Native;
		
		internal Welvavio.Drawing Drawing;
		
		internal unsafe AbDrawing* NativeDrawing;
		
		internal unsafe CommandProcessor(Welvavio.Drawing pd)
		{
			Drawing = pd;
			NativeDrawing = pd.Native;
			// The processor is not a separate allocation: it lives inside the native drawing at
			// byte offset 424, so it is valid only while that drawing is.
			Native = (AbCommandProcessor*)((byte*)(NativeDrawing) + 424);
		}
		
		public Welvavio.Drawing get_Drawing()
		{
			return Drawing;
		}
		
		/// <summary>
		/// Runs the command as the engine runs its own: wrapped in a native command that holds it
		/// through the GCHandle at offset 108, as the processor's current command.
		/// </summary>
		public unsafe void DoCommand(Command com)
		{
			com.Drawing = Drawing;
			CommandWrapper* wrapper = (CommandWrapper*)Module.ConstructCommand((AbCommand*)Module.@new((uint)sizeof(CommandWrapper)), NativeDrawing);
			*(int*)((byte*)wrapper + 108) = GCHandle.ToIntPtr(GCHandle.Alloc(com)).ToInt32();
			Module.AddCancelingCommand(Native, (AbCommand*)wrapper);
			try
			{
				Module.CommandDo(wrapper);
			}
			finally
			{
				Module.FreeCommandHandle((CommandRoot*)((byte*)wrapper + 108));
				Module.DestroyCommand((AbCommand*)wrapper);
				Module.delete(wrapper);
			}
		}
	}
}
