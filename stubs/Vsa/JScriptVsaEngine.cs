// Stand-in for the VSA JScript engine: parsing and running the script is handed on to Jint.
using System;
using System.Collections.Generic;
using System.Reflection;
using Jint.Parser;
using Jint.Parser.Ast;
using Jint.Runtime.Interop;
using Microsoft.Vsa;

namespace Microsoft.JScript.Vsa
{
	public class VsaEngine : VsaEngineBase
	{
		private List<Program> programs = new List<Program>();

		/// <summary>
		/// Always null: the script is interpreted, no assembly is built.
		/// </summary>
		public override Assembly Assembly
		{
			get { return null; }
		}

		/// <summary>
		/// Parses every code item; a syntax error is reported to the site and makes this false.
		/// </summary>
		public override bool Compile()
		{
			programs = new List<Program>();
			bool ok = true;
			foreach (VsaItem item in ItemsOfType(VsaItemType.Code))
			{
				try
				{
					ParserOptions options = new ParserOptions();
					options.Source = item.Name;
					programs.Add(new JavaScriptParser().Parse(item.SourceText ?? "", options));
				}
				catch (ParserException e)
				{
					ok = false;
					if (!ReportError(0, e.LineNumber, e.Column, e.Column, e.Description))
						break;
				}
			}
			return ok;
		}

		/// <summary>
		/// Runs the parsed code with the globals and the public types of the referenced assemblies
		/// in scope. Script exceptions propagate to the caller.
		/// </summary>
		public override void Run()
		{
			List<Assembly> assemblies = new List<Assembly>();
			foreach (VsaItem item in ItemsOfType(VsaItemType.Reference))
			{
				// References that can't be found are skipped.
				string file = FindAssemblyFile(item.AssemblyName);
				if (file != null)
					assemblies.Add(Assembly.LoadFrom(file));
			}

			Jint.Engine js = new Jint.Engine(options => options.AllowClr(assemblies.ToArray()));
			foreach (VsaItem item in ItemsOfType(VsaItemType.AppGlobal))
				js.SetValue(item.Name, Site.GetGlobalInstance(item.Name));

			// A type name already taken by a JS built-in, a global or an earlier type is skipped.
			foreach (Assembly a in assemblies)
			{
				foreach (Type t in a.GetExportedTypes())
				{
					if (t.IsNested || t.IsGenericTypeDefinition || js.Global.HasProperty(t.Name))
						continue;
					js.SetValue(t.Name, TypeReference.CreateTypeReference(js, t));
				}
			}

			IsRunning = true;
			foreach (Program program in programs)
				js.Execute(program);
		}
	}
}
