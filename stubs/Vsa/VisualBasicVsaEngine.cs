// Stand-in for the VSA Visual Basic engine: compiling is handed on to Roslyn
// (Microsoft.CodeAnalysis.VisualBasic), the result is loaded as an in-memory assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using Microsoft.Vsa;

namespace Microsoft.VisualBasic.Vsa
{
	public class VsaEngine : VsaEngineBase
	{
		// Generated module holding one shared field per global item.
		private const string GlobalsModule = "VsaGlobals";

		private byte[] image;
		private Assembly assembly;

		public override Assembly Assembly
		{
			get { return assembly; }
		}

		public override bool Compile()
		{
			image = null;

			List<SyntaxTree> trees = new List<SyntaxTree>();
			foreach (VsaItem item in ItemsOfType(VsaItemType.Code))
				trees.Add(VisualBasicSyntaxTree.ParseText(item.SourceText ?? "", path: item.Name));
			trees.Add(VisualBasicSyntaxTree.ParseText(GlobalsSource(), path: GlobalsModule));

			List<MetadataReference> references = new List<MetadataReference>();
			HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			List<string> files = new List<string>();
			foreach (VsaItem item in ItemsOfType(VsaItemType.Reference))
				files.Add(FindAssemblyFile(item.AssemblyName));
			files.Add(FindAssemblyFile("Microsoft.VisualBasic.dll"));
			foreach (string file in files)
			{
				// References that can't be found are skipped.
				if (file != null && seen.Add(file))
					references.Add(MetadataReference.CreateFromFile(file));
			}

			VisualBasicCompilationOptions options = new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
				rootNamespace: RootNamespace ?? "");
			VisualBasicCompilation compilation = VisualBasicCompilation.Create("VsaScript" + Guid.NewGuid().ToString("N"),
				trees, references, options);
			compilation = compilation.AddSyntaxTrees(VisualBasicSyntaxTree.ParseText(ForwardersSource(compilation), path: "VsaForwarders"));

			using (MemoryStream stream = new MemoryStream())
			{
				// Emit gets no PDB stream, so GenerateDebugInfo has no effect in this stub, unlike
				// the VSA engine, where setting it asks for debug information.
				EmitResult result = compilation.Emit(stream);
				foreach (Diagnostic d in result.Diagnostics)
				{
					if (d.Severity != DiagnosticSeverity.Error && d.Severity != DiagnosticSeverity.Warning)
						continue;
					FileLinePositionSpan span = d.Location.GetLineSpan();
					int line = d.Location.IsInSource ? span.StartLinePosition.Line + 1 : 0;
					int start = d.Location.IsInSource ? span.StartLinePosition.Character + 1 : 0;
					int end = d.Location.IsInSource ? span.EndLinePosition.Character + 1 : 0;
					int severity = d.Severity == DiagnosticSeverity.Error ? 0 : 1;
					if (!ReportError(severity, line, start, end, d.GetMessage()))
						break;
				}
				if (!result.Success)
					return false;
				image = stream.ToArray();
			}
			return true;
		}

		/// <summary>
		/// Loads the compiled assembly, fills in the globals from the site and calls a public
		/// Shared Sub Main() if the script has one.
		/// </summary>
		public override void Run()
		{
			if (image == null)
				throw new InvalidOperationException("The script has not been compiled.");

			assembly = Assembly.Load(image);
			Type globals = assembly.GetType(QualifiedName(GlobalsModule));
			foreach (VsaItem item in ItemsOfType(VsaItemType.AppGlobal))
				globals.GetField(item.Name).SetValue(null, Site.GetGlobalInstance(item.Name));
			IsRunning = true;

			foreach (Type t in assembly.GetTypes())
			{
				MethodInfo main = t.GetMethod("Main", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
				if (main == null)
					continue;
				try
				{
					main.Invoke(null, null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				break;
			}
		}

		public override void Reset()
		{
			base.Reset();
			assembly = null;
		}

		private string QualifiedName(string name)
		{
			return string.IsNullOrEmpty(RootNamespace) ? name : RootNamespace + "." + name;
		}

		/// <summary>
		/// A type in the script's namespace hides a module member of the same name (a global Drawing of
		/// type Welvavio.Drawing under root namespace Welvavio), so every top-level class, structure
		/// and module of the script also gets a partial part with a private property per global that
		/// returns the module field.
		/// </summary>
		private string ForwardersSource(VisualBasicCompilation compilation)
		{
			StringBuilder sb = new StringBuilder();
			foreach (SyntaxTree tree in compilation.SyntaxTrees)
			{
				if (tree.FilePath == GlobalsModule)
					continue;
				SemanticModel model = compilation.GetSemanticModel(tree);
				foreach (TypeBlockSyntax block in tree.GetRoot().DescendantNodes(n => !(n is TypeBlockSyntax)).OfType<TypeBlockSyntax>())
				{
					INamedTypeSymbol type = model.GetDeclaredSymbol(block) as INamedTypeSymbol;
					if (type == null || type.IsGenericType)
						continue;
					string kind = type.TypeKind == TypeKind.Module ? "Module" : type.TypeKind == TypeKind.Structure ? "Structure" : "Class";
					string shared = type.TypeKind == TypeKind.Module ? "" : "Shared ";
					if (!type.ContainingNamespace.IsGlobalNamespace)
						sb.AppendLine("Namespace Global." + type.ContainingNamespace.ToDisplayString());
					sb.AppendLine("Partial " + kind + " [" + type.Name + "]");
					foreach (VsaItem item in ItemsOfType(VsaItemType.AppGlobal))
					{
						if (type.GetMembers(item.Name).Length > 0)
							continue;
						sb.AppendLine("\tPrivate " + shared + "ReadOnly Property [" + item.Name + "] As " + GlobalType(item));
						sb.AppendLine("\t\tGet");
						sb.AppendLine("\t\t\tReturn Global." + QualifiedName(GlobalsModule) + ".[" + item.Name + "]");
						sb.AppendLine("\t\tEnd Get");
						sb.AppendLine("\tEnd Property");
					}
					sb.AppendLine("End " + kind);
					if (!type.ContainingNamespace.IsGlobalNamespace)
						sb.AppendLine("End Namespace");
				}
			}
			return sb.ToString();
		}

		private static string GlobalType(VsaItem item)
		{
			return string.IsNullOrEmpty(item.TypeString) ? "Object" : "Global." + item.TypeString.Replace('+', '.');
		}

		private string GlobalsSource()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Public Module " + GlobalsModule);
			foreach (VsaItem item in ItemsOfType(VsaItemType.AppGlobal))
				sb.AppendLine("\tPublic [" + item.Name + "] As " + GlobalType(item));
			sb.AppendLine("End Module");
			return sb.ToString();
		}
	}
}
