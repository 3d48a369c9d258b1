/*
 * Constructing the loader registers this plugin's commands with the host globals, and each
 * GetScriptEngine call returns a new Engine.
 */
using Welvavio;
namespace AbScript
{
	public class UniquePluginLoader
	{
		public UniquePluginLoader()
		{
			Welvavio.Globals glob = Welvavio.Globals.GetGlobals();
			Commands c = new Commands(glob);
		}

		public Welvavio.IScriptEngine GetScriptEngine()
		{
			return new Engine();
		}
	}
}
