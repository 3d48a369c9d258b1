using System.Windows.Forms;

namespace Welvavio
{
	public partial class Control
	{
		public unsafe Control()
		{
			mGlobals = Globals.GetGlobals();
			mNativeControl = Module.ConstructControl((Albion.AbControl*)Module.@new((uint)sizeof(Albion.AbControl)));
			InitializeComponent();
		}
		
		/// <summary>
		/// The native view lives in the window, so it is made once the handle exists; handed no
		/// drawing, it makes one of its own.
		/// </summary>
		protected override unsafe void OnHandleCreated(System.EventArgs e)
		{
			base.OnHandleCreated(e);
			Module.CreateControl(mNativeControl, ClientCRect(), (HWND__*)Handle.ToPointer(), null, null);
		}
		
		protected override unsafe void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			if (IsHandleCreated)
			{
				Module.SetControlRect(mNativeControl, ClientCRect());
			}
		}
		
		protected override unsafe void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Module.InvalidateControl(mNativeControl);
		}
		
		/// <summary>
		/// The native control destroys the drawing it made, so the factory forgets that drawing.
		/// </summary>
		protected override unsafe void Dispose(bool disposing)
		{
			if (mNativeControl != null)
			{
				AbDrawing* drawing = Module.GetControlDrawing(mNativeControl);
				if (drawing != null)
				{
					mGlobals.mDrawingFactory.DrawingDestroyed(drawing);
				}
				Module.DestroyControl(mNativeControl);
				Module.delete(mNativeControl);
				mNativeControl = null;
			}
			base.Dispose(disposing);
		}
		
		private CRect ClientCRect()
		{
			CRect rect;
			rect.left = 0;
			rect.top = 0;
			rect.right = ClientSize.Width;
			rect.bottom = ClientSize.Height;
			return rect;
		}
	}
}
