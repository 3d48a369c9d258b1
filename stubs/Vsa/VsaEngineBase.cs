// Stand-in for the VSA engine: item bookkeeping shared by the VB engine (handing the work on to
// Microsoft.CodeAnalysis.VisualBasic) and the JScript engine (handing the work on to Jint).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Microsoft.Vsa
{
	internal class VsaItem : IVsaCodeItem, IVsaGlobalItem, IVsaReferenceItem
	{
		public VsaItemType ItemType;

		public VsaItem(string name, VsaItemType itemType)
		{
			Name = name;
			ItemType = itemType;
		}

		public string Name { get; private set; }
		public string SourceText { get; set; }
		public string TypeString { get; set; }
		public string AssemblyName { get; set; }
	}

	internal class VsaItems : IVsaItems
	{
		public readonly List<VsaItem> List = new List<VsaItem>();

		public IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag)
		{
			VsaItem item = new VsaItem(name, itemType);
			List.Add(item);
			return item;
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	internal class VsaError : IVsaError
	{
		public int Severity { get; set; }
		public string Description { get; set; }
		public int Line { get; set; }
		public int StartColumn { get; set; }
		public int EndColumn { get; set; }
	}

	/// <summary>
	/// Holds the engine settings and items; subclasses do the compiling and running.
	/// </summary>
	public abstract class VsaEngineBase : IVsaEngine
	{
		private VsaItems items = new VsaItems();

		public string RootMoniker { get; set; }
		public IVsaSite Site { get; set; }
		public string RootNamespace { get; set; }
		public bool GenerateDebugInfo { get; set; }
		public bool IsRunning { get; protected set; }
		public IVsaItems Items { get { return items; } }
		public abstract Assembly Assembly { get; }

		public void InitNew()
		{
			items = new VsaItems();
			IsRunning = false;
		}

		public abstract bool Compile();
		public abstract void Run();

		public virtual void Reset()
		{
			IsRunning = false;
		}

		/// <summary>
		/// Stops the engine and lets go of its items and its site.
		/// </summary>
		public void Close()
		{
			Reset();
			items = new VsaItems();
			Site = null;
		}

		internal IEnumerable<VsaItem> ItemsOfType(VsaItemType itemType)
		{
			foreach (VsaItem item in items.List)
			{
				if (item.ItemType == itemType)
					yield return item;
			}
		}

		/// <summary>
		/// Passes one error or warning (severity 0 or 1) to the site; false means the site wants
		/// no more.
		/// </summary>
		protected bool ReportError(int severity, int line, int startColumn, int endColumn, string description)
		{
			VsaError error = new VsaError();
			error.Severity = severity;
			error.Line = line;
			error.StartColumn = startColumn;
			error.EndColumn = endColumn;
			error.Description = description;
			return Site == null || Site.OnCompilerError(error);
		}

		/// <summary>
		/// Full path of a reference item's assembly, or null when it can't be found. A full path is
		/// used as given; a bare file name is looked up (ignoring case) in the running framework
		/// folder, then by assembly name.
		/// </summary>
		protected static string FindAssemblyFile(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (Path.IsPathRooted(name))
				return File.Exists(name) ? name : null;

			string dir = FrameworkFolder;
			foreach (string file in Directory.GetFiles(dir, "*.dll"))
			{
				if (string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase))
					return file;
			}
			try
			{
				return Assembly.Load(Path.GetFileNameWithoutExtension(name)).Location;
			}
			catch (IOException)
			{
				return null;
			}
		}

		protected static string FrameworkFolder
		{
			get { return Path.GetDirectoryName(typeof(object).Assembly.Location); }
		}
	}
}
