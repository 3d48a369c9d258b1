/*
 * Flag values for text styles that combine bitwise; Bold | Italic is 3.
 */
using VecLib;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	[Flags]
	public enum FontStyle
	{
		Strikeout = 8,
		Underline = 4,
		Bold = 1,
		Default = 0,
		Italic = 2,
	}
}
