/*
 * Supplies the drawing's viewport window as an IWin32Window owner for dialogs.
 */
using VecLib;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	internal class TopWindowFinder : IWin32Window
	{
		public unsafe AbDrawing* Native;
		
		public unsafe TopWindowFinder(AbDrawing* pd)
		{
			Native = pd;
		}
		
		public virtual unsafe IntPtr Handle
		{
			get
			{
				// A missing drawing yields a zero handle instead of a lookup.
				if (Native == null)
				{
					return new IntPtr(0);
				}
				return new IntPtr(Module.GetViewportWindow((AbCommandProcessor*)((byte*)(Native) + 424)));
			}
		}
	}
}
