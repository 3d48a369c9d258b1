// Stand-in for the VSA engine interfaces (Microsoft.Vsa), which Mono does not ship.
// The engines behind them hand the work on to Roslyn (Microsoft.CodeAnalysis.VisualBasic) and Jint.
using System.Collections;
using System.Reflection;

namespace Microsoft.Vsa
{
	public enum VsaItemType
	{
		Reference,
		AppGlobal,
		Code,
	}

	/// <summary>
	/// Only None here; the Microsoft.Vsa VsaItemFlag also has Module and Class.
	/// </summary>
	public enum VsaItemFlag
	{
		None,
	}

	public interface IVsaError
	{
		int Severity { get; }
		string Description { get; }
		int Line { get; }
		int StartColumn { get; }
		int EndColumn { get; }
	}

	public interface IVsaSite
	{
		void GetCompiledState(out byte[] pe, out byte[] debugInfo);
		object GetEventSourceInstance(string itemName, string eventSourceName);
		object GetGlobalInstance(string name);
		void Notify(string notify, object info);
		bool OnCompilerError(IVsaError error);
	}

	public interface IVsaItem
	{
		string Name { get; }
	}

	public interface IVsaCodeItem : IVsaItem
	{
		string SourceText { get; set; }
	}

	public interface IVsaGlobalItem : IVsaItem
	{
		string TypeString { get; set; }
	}

	public interface IVsaReferenceItem : IVsaItem
	{
		string AssemblyName { get; set; }
	}

	/// <summary>
	/// Only CreateItem here; the Microsoft.Vsa interface also has Count, indexers and Remove.
	/// </summary>
	public interface IVsaItems : IEnumerable
	{
		IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag);
	}

	public interface IVsaEngine
	{
		string RootMoniker { get; set; }
		IVsaSite Site { get; set; }
		string RootNamespace { get; set; }
		bool GenerateDebugInfo { get; set; }
		IVsaItems Items { get; }
		bool IsRunning { get; }
		Assembly Assembly { get; }
		void InitNew();
		bool Compile();
		void Run();
		void Reset();
		void Close();
	}
}
