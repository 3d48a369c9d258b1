/*
 * Holds the drawing factory shared by the controls and lists its drawings.
 */
using VecLib;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public partial class Globals
	{
		public DrawingFactory mDrawingFactory;
		
		public Globals()
		{
			mDrawingFactory = new DrawingFactory();
		}
		
		public static void Hello()
		{
			MessageBox.Show("Hello fokker");
		}
		
		public Drawing[] GetDrawings()
		{
			return mDrawingFactory.GetDrawings();
		}
	}
}
