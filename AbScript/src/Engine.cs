/*
 * Compiles and runs script text through Microsoft VSA engines for JScript or VB. A caller sets
 * Script and any extra references, then calls Compile, which builds a fresh VSA engine and
 * registers references, globals and one code item with it before compiling. During compilation the
 * engine reports problems through OnCompilerError, which fills Errors. Global values live in the
 * Globals table, filled by SetGlobal and handed to VSA through GetGlobalInstance. After
 * Execute(false), GetScriptBase finds and constructs the script's ScriptBase subclass.
 */
using System;
using System.Collections;
using System.Reflection;
using Microsoft.Vsa;
using Microsoft.JScript.Vsa;
using Microsoft.VisualBasic.Vsa;
using Welvavio;

namespace AbScript
{
	public enum Language
	{
		JScript,
		VBScript,
		CSharp,
	}

	public enum ErrorType
	{
		Error,
		Warning,
		Hint
	}

	public class CompileError
	{
		public ErrorType Severity;
		public int Line;
		public int ColumnStart;
		public int ColumnEnd;
		public string Description;
	}

	public class ScriptState
	{

	}

	public class ScriptBase
	{
		public virtual void Main(ScriptState state)
		{
		}
	}

	public class Engine : IVsaSite, IScriptEngine, IDisposable
	{
#region members
		private Drawing Drawing = null;
		private IVsaEngine IntEngine = null; 
		private int EngineId;
		private Language Lang;
		private string RootNamespace; 
		private Hashtable Globals;
		private ArrayList ExtraAssemblies; //add to before Compile().
		public string Script; // set before Compile()
		public ArrayList Errors;
		public QuickScript DebugThisForm = null;
		static int NextEngineId = 0;
#endregion // members

#region construction
		public Engine()
		{
			RootNamespace = "Welvavio";
			// The static counter gives each instance its own number, so the RootMoniker strings
			// built in Compile differ between engines.
			EngineId = NextEngineId++;
			ExtraAssemblies = new ArrayList();
		}

		public void Dispose()
		{
			if (IntEngine != null)
				IntEngine.Close();
			IntEngine = null;
		}
#endregion // construction

#region methods
		public void SetDrawing(Drawing draw)
		{
			Drawing = draw;
		}

		public void AddAssemblyReference(string fullPath)
		{
			// Duplicates are found by exact, case-sensitive comparison here, while
			// ContainsEngineItem later matches references regardless of case.
			foreach (string s in ExtraAssemblies)
			{
				if (s == fullPath)
					return;
			}
			ExtraAssemblies.Add(fullPath);
		}

		public bool Compile(Language lang, string[] globals)
		{
			Lang = lang;

			// The last call's VSA engine is closed before a new one takes its place.
			if (IntEngine != null)
				IntEngine.Close();
			// Language.CSharp has no VSA engine here, so it reaches the throw.
			if (Lang == Language.JScript)
				IntEngine = new Microsoft.JScript.Vsa.VsaEngine();
			else if (Lang == Language.VBScript)
				IntEngine = new Microsoft.VisualBasic.Vsa.VsaEngine();
			else
				throw new Exception("Undefined Language");


			IntEngine.RootMoniker = "AbScript://Engine/" + EngineId.ToString();
			IntEngine.Site = this;
			IntEngine.InitNew();
			IntEngine.RootNamespace = RootNamespace;
			IntEngine.GenerateDebugInfo = false;

			System.Reflection.Assembly ourassembly = System.Reflection.Assembly.GetExecutingAssembly();

			// These are smart references they already include all needed files.
			AddReference("Mscorlib.dll");
			AddReference("System.dll");
			AddReference("System.Data.dll");
			AddReference("System.Drawing.dll");
			AddReference("System.Windows.Forms.dll");
			AddReference("System.Xml.dll");

			// Script embedding
			AddReference("Microsoft.Vsa.dll");

			// Make sure we have the following files
			string loc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			AddReference(System.IO.Path.Combine(loc, "AlbionNet.dll"));
			AddReference(System.IO.Path.Combine(loc, "VecLib.dll"));

			// Add ourself.
			AddReference(System.Reflection.Assembly.GetExecutingAssembly().Location);

			// Any plugin specific references.
			foreach (string assembly in ExtraAssemblies)
				AddReference(assembly);


			// Globals are registered before the code item so the script can refer to them when it
			// compiles.
			AddGlobals(globals);

			const string ExtraText = "";
	
			IVsaCodeItem item = AddCodeItem("MyScript");
			item.SourceText = ExtraText + Script;

			bool r=false;
			try
			{
				
				// Errors is replaced here because OnCompilerError adds to it while
				// IntEngine.Compile runs. A false result with an empty list means Compile threw
				// before reporting anything.
				Errors = new ArrayList();
				r = IntEngine.Compile();

			}catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show("Compile Error: " + e.Message);
			}

			return r;
		}

		public bool Execute(bool onceOff)
		{
			try
			{
				
				
				IntEngine.Run();
				// Reset drops the running state, and GetTypeDerivedFrom and GetScriptBase require
				// IsRunning, so callers who need the script's types must pass false.
				if (onceOff)
					IntEngine.Reset();
				return true;
			}catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show("Script runtime error: " + e.Message);
				return false;
			}
		}

		public System.Reflection.Assembly Assembly
		{
			get { return IntEngine.Assembly; }
		}

		/// <summary>
		/// Returns the first matching type in the order GetTypes lists them, or null if none
		/// matches. IsSubclassOf excludes oftype itself.
		/// </summary>
		public Type GetTypeDerivedFrom(Type oftype)
		{
			if (!IntEngine.IsRunning)
				throw new Exception("Assembly is not running. Did you forget to Execute(false)?");
	
			Type[] types = IntEngine.Assembly.GetTypes();
			foreach(Type t in types)
			{
				if (t.IsSubclassOf(oftype))
				{
					return t;
				}
			}
			return null;
		}

		public ScriptBase GetScriptBase(ScriptState state)
		{
			if (!IntEngine.IsRunning)
				throw new Exception("Assembly is not running. Did you forget to Execute(false)?");

			Type basetype = GetTypeDerivedFrom(typeof(ScriptBase));
			if (basetype == null)
				throw new Exception("Assembly does not export a single class derived from " + typeof(ScriptBase).FullName);

			// The script class needs a public constructor whose only parameter is exactly
			// ScriptState.
			ConstructorInfo basector = basetype.GetConstructor(new Type[] {typeof(ScriptState)});
			if (basector == null)
				throw new Exception("Script has no constructor that takes a single argument of type " + typeof(ScriptState).FullName);

			ScriptBase sb = (ScriptBase) basector.Invoke(new object[]{state});
			
			return sb;
		} 
		
		protected IVsaCodeItem AddCodeItem(string itemName)
		{
			if (ContainsEngineItem(itemName)) 
				return null; //Already added.

			// If an item with this name already exists, ignoring case, the method returns null
			// instead.
			IVsaCodeItem item = (IVsaCodeItem)IntEngine.Items.CreateItem(itemName, VsaItemType.Code, VsaItemFlag.None);
			return item;
		}

		protected bool AddReference(string itemName)
		{
			return AddReference(itemName, itemName);
		}

		protected bool AddGlobals(string[] globals)
		{
			// The table is rebuilt on each Compile, so values set earlier must be set again for
			// the new engine.
			Globals = new Hashtable();
			if (DebugThisForm != null)
				AddGlobal("ThisForm", DebugThisForm);

			foreach (string global in globals)
			{
				// Each name is registered without an instance, so SetGlobal must give it one
				// before the engine asks for it, or GetGlobalInstance throws.
				AddGlobal(global, null); // ref to null
			}
			return true;
		}

		protected bool AddGlobal(string itemName, object obj)
		{
			// A name already held by a reference or code item makes this return false and leaves
			// the table unchanged.
			if (ContainsEngineItem(itemName))
				return false;

			IVsaGlobalItem item = (IVsaGlobalItem)IntEngine.Items.CreateItem(itemName, VsaItemType.AppGlobal, VsaItemFlag.None);
			GlobalItem gi;

			gi.Instance = null;
			gi.Item = item;

			Globals[itemName] = gi;

			// Set object instance too.
			if (obj != null)
				SetGlobal(itemName, obj);
			
			return true;

		}

		public bool SetGlobal(string itemName, object obj)
		{
			// This works only after Compile has created the table, and only for names registered
			// by that call.
			if (!Globals.Contains(itemName))
				throw new Exception("Unrecognized global '" + itemName + "'");
		
			// GlobalItem is a struct, so unboxing yields a copy. The copy is stored back below, or
			// the change would be lost.
			GlobalItem gi =	(GlobalItem)Globals[itemName];
			// obj must be non-null because its runtime type is read to set the global's
			// TypeString.
			gi.Item.TypeString = obj.GetType().FullName;
			gi.Instance = obj;
			Globals[itemName] = gi;
			
			
			return true;
		}
		private struct GlobalItem
		{
			public IVsaGlobalItem Item;
			public object Instance;
		}

		protected bool AddReference(string itemName, string assemblyName)
		{
			if (ContainsEngineItem(itemName)) 
				return false;

			IVsaReferenceItem item = (IVsaReferenceItem)IntEngine.Items.CreateItem(itemName, VsaItemType.Reference, VsaItemFlag.None);
			item.AssemblyName = assemblyName;			
			return true;
		}

		protected bool ContainsEngineItem(string itemName)
		{
			foreach (IVsaItem lookup in IntEngine.Items)
			{
				// The comparison ignores case, so "system.dll" matches an existing "System.dll".
				if (String.Compare(lookup.Name, itemName, true) == 0)
					return true;
			}
			return false;
		}

		#endregion // methods
			

#region IVsaSite Members
		public void Test()
		{

		}
		public void GetCompiledState(out byte[] pe, out byte[] debugInfo)
		{
			// No cached compiled image is kept, so both outputs are null.
			pe = null;
			debugInfo = null;
		}
		public object GetEventSourceInstance(string itemName, string eventSourceName)
		{
			return null;
		}
		public object GetGlobalInstance(string name)
		{
			// Unknown names give null, while known names with no instance throw.
			if (!Globals.Contains(name))
				return null;
			
			GlobalItem gi = (GlobalItem)Globals[name];
			if (gi.Instance == null)
				throw new Exception("Global instance of '" + name + "' not set to anything");
			return gi.Instance;
		}
		public void Notify(string notify, object info)
		{			
		}
		public bool OnCompilerError(IVsaError error)
		{
			CompileError err = new CompileError();
			
			// Severity 0 maps to Error, 1 to Warning, and 2 or any other value to Hint.
			switch (error.Severity)
			{
				case 0:
					err.Severity = ErrorType.Error;
					break;
				case 1:
					err.Severity = ErrorType.Warning;
					break;
				case 2:
					err.Severity = ErrorType.Hint;
					break;
				default:
					err.Severity = ErrorType.Hint;
					break;
			}
			err.Description = error.Description;
			err.Line = error.Line;
			err.ColumnStart = error.StartColumn;
			err.ColumnEnd = error.EndColumn;
			
			Errors.Add(err);

			// Returning true lets compilation go on, so later errors are also collected.
			return true;
		}

#endregion
	
	}
}
