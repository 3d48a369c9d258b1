/*
 * Windows Forms user control that hosts the native view and exposes its drawing through the shared
 * factory.
 */
using VecLib;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public partial class Control : UserControl
	{
		private Welvavio.Globals mGlobals;
		
		protected unsafe Albion.AbControl* mNativeControl;
		
		private Container components;
		
		public unsafe Drawing Drawing
		{
			get
			{
				// The factory caches by drawing, so repeated reads return the same Drawing object.
				return mGlobals.mDrawingFactory.GetDrawing(Module.GetControlDrawing(mNativeControl));
			}
		}
		
		/// <summary>
		/// Returning true sends every key, arrows and Tab included, to the control instead of using
		/// it for focus navigation.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}
		
		private void InitializeComponent()
		{
			Name = "Syvenia Control";
			Size = new Size(256, 216);
		}
	}
}
