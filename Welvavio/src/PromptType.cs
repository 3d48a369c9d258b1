/*
 * Kinds of prompt message; Drawing.Prompt(string) always uses NeedsInput.
 */
using VecLib;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public enum PromptType
	{
		NeedsInput = 1,
		Normal = 0,
		Error = 3,
		Warning = 2,
	}
}
