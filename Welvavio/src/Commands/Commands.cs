/*
 * Runs interactive commands as nested, blocking loops. Do keeps yielding to the host through Idle
 * until the command is finished, aborted or cancelled. DoSubCommand runs a child command inside
 * the parent's loop and links it into SubCommand, so the parent passes its mouse, focus, Cancel
 * and Finish calls down to the child. NativeCommandWrapper ties a command to a native object that
 * it deletes when finalized. GetPoint builds one of these and polls the native flags instead of
 * the managed ones.
 */
using System.Runtime.InteropServices;

using Welvavio.Entities;
using VecLib;

namespace Welvavio.Commands
{
	public class CommandContext
	{
		public Drawing Drawing;
		public string[] Parameters;

		public CommandContext() { }
	};

	internal class CadFunctionDelegateHolder
	{
		public CadFunction Function;
		public CadFunctionDelegateHolder(CadFunction func) { Function = func; }
	}

	public abstract partial class Command
	{
		public bool Cancelled;
		public bool Aborted;
		public bool FinishRequested;

		public Command SubCommand;
		public abstract string Name();

		public Drawing Drawing;

		protected void Idle() { AbSystemYieldControl(); }

		public Command() { Drawing = null; SubCommand = null; Cancelled = false; Aborted = false; FinishRequested = false; }
		/// <summary>
		/// Returns at once if the command was cancelled before it started. Cancelled is checked
		/// after each yield because an event handler can call Cancel while the loop waits.
		/// </summary>
		public virtual void Do()
		{
			if (!Cancelled)
				while (!Aborted && !FinishRequested)
				{
					Idle();
					if (Cancelled) break;
				}
		}

		/// <summary>
		/// Runs com to its end inside the caller's Do and returns true only if com was neither
		/// cancelled nor aborted, so a finish counts as success. For native wrappers the native
		/// side is primed first, which dereferences Drawing, so this command's Drawing must be set.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool DoSubCommand(Command com, [MarshalAs(UnmanagedType.U1)] bool requireExplicitInput)
		{
			NativeCommandWrapper clw = com as NativeCommandWrapper;
			if (clw != null)
			{
				clw.Native->PredecessorDrawing = Drawing.Native;
				clw.Native->FinishRequested = 0;
				clw.Native->ExplicitInputRequired = (requireExplicitInput ? 1 : 0);
				clw.Native->PredecessorCommand = (byte*)(Drawing.Native) + 424;
			}
			com.Drawing = Drawing;
			// While this is set, the handlers below forward events to com. It is cleared after
			// com.Do returns, so later events stay with this command.
			SubCommand = com;
			com.Do();
			SubCommand = null;
			if (!com.Cancelled && !com.Aborted) return true;
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)] public bool DoSubCommand(Command com) { return DoSubCommand(com, true); }

		public virtual void OnMouseMove(Vec3 cursorPos) { if (SubCommand != null) SubCommand.OnMouseMove(cursorPos); }
		/// <summary>
		/// The child's result is discarded, and this base version returns false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public virtual bool OnMouseDown(MouseButton button, Vec3 cursorPos) { if (SubCommand != null) SubCommand.OnMouseDown(button, cursorPos); return false; }
		[return: MarshalAs(UnmanagedType.U1)] public virtual bool OnMouseUp(MouseButton button, Vec3 cursorPos) { if (SubCommand != null) SubCommand.OnMouseUp(button, cursorPos); return false; }
		public virtual void OnMouseEnter() { if (SubCommand != null) SubCommand.OnMouseEnter(); }
		public virtual void OnMouseLeave() { if (SubCommand != null) SubCommand.OnMouseLeave(); }
		public virtual void OnLoseFocus() { if (SubCommand != null) SubCommand.OnLoseFocus(); }
		public virtual void OnGetFocus() { if (SubCommand != null) SubCommand.OnGetFocus(); }

		/// <summary>
		/// Recurses down the whole SubCommand chain before setting this command's own flag.
		/// </summary>
		public virtual void Cancel() { if (SubCommand != null) SubCommand.Cancel(); Cancelled = true; }
		public virtual void Finish() { if (SubCommand != null) SubCommand.Finish(); FinishRequested = true; }

	}

	public partial class NativeCommandWrapper : Command
	{
		public unsafe AbCommand* Native;
		public unsafe NativeCommandWrapper(AbCommand* native) { Native = native; }
		public unsafe NativeCommandWrapper() { Native = null; }
		/// <summary>
		/// Deletes the native command when the wrapper is collected, so the native object must not
		/// be used after its wrapper is gone.
		/// </summary>
		unsafe ~NativeCommandWrapper() { AbCommandDelete(Native); }
	}

	public class GetPoint : NativeCommandWrapper
	{
		internal unsafe AbComGetPoint* GP;

		public unsafe GetPoint(string prompt)
		{
			XStringA text;
			// Allocates raw native memory and constructs the command in place, passing the prompt
			// as a native string. The temporary string is released right after construction.
			GP = Module.ConstructGetPointCommand((AbComGetPoint*)Module.@new((uint)sizeof(AbComGetPoint)), (sbyte*)Module.ToNative(&text, prompt)->Buffer);
			Module.ReleaseString(&text);
			// Native and GP point at the same object, so the inherited finalizer deletes it.
			Native = (AbCommand*)GP;
		}

		/// <summary>
		/// Makes the engine's get-point command the active one and waits until the engine
		/// finishes or cancels it.
		/// </summary>
		public override unsafe void Do()
		{
			// The loop also ends on the managed Cancelled flag. A native cancel is turned into
			// Cancel(), so DoSubCommand reports failure.
			Module.AddCancelingCommand(Drawing.Processor.Native, Native);
			while (!Cancelled && Native->FinishRequested == 0 && Native->Cancelled == 0)
				Idle();
			if (Native->Cancelled != 0)
				Cancel();
		}

		public unsafe Vec3 PtWorld { get { return new Vec3(GP->PtWorld.x, GP->PtWorld.y, GP->PtWorld.z); } }
	}
}
