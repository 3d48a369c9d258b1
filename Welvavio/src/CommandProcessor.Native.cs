using System.Runtime.InteropServices;
using Welvavio.Commands;

namespace Welvavio
{
	public partial class CommandProcessor
	{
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
