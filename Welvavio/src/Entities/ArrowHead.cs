/*
 * Plain value struct describing an arrow head: width and length as line widths, a head style and a
 * float slant.
 */
using VecLib;
using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio.Entities
{
	[MiscellaneousBits(1)]
	public struct ArrowHead
	{
		public LineWidth Width;
		public LineWidth Length;
		public ArrowHead.HeadStyle Style;
		public float Slant;
		
		public enum HeadStyle
		{
			End = 2,
			FilledArrow = 1,
			Begin = 1,
		}
	}
}
