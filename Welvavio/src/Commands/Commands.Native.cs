/*
 * Thin bridges from command classes to the engine's native yield and delete calls.
 */
namespace Welvavio.Commands
{
	public abstract partial class Command
	{
		internal static void AbSystemYieldControl() { Module.AbSystemYieldControl(); }
	}

	public partial class NativeCommandWrapper
	{
		/// <summary>
		/// Answers the runtime class name, so each subclass names itself.
		/// </summary>
		public override string Name() { return GetType().Name; }

		internal static unsafe void AbCommandDelete(AbCommand* native) { Module.AbCommandDelete(native); }
	}
}
