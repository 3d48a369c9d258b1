using System;
using System.Windows.Forms;
using Welvavio;

namespace AbScript
{
	/// <summary>
	/// Test dialog over a drawing: runs the typed script with the global Drawing and lists the
	/// compile errors when it does not compile.
	/// </summary>
	public class QuickScript : Form
	{
		private Drawing Drawing;
		private TextBox ScriptBox;
		private ComboBox LanguageBox;
		private Button RunButton;
		private ListBox ErrorList;

		public QuickScript(Drawing drawing)
		{
			Drawing = drawing;
			Text = "Script Test";
			ClientSize = new System.Drawing.Size(480, 360);

			ScriptBox = new TextBox();
			ScriptBox.Multiline = true;
			ScriptBox.AcceptsReturn = true;
			ScriptBox.AcceptsTab = true;
			ScriptBox.WordWrap = false;
			ScriptBox.ScrollBars = ScrollBars.Both;
			ScriptBox.Dock = DockStyle.Fill;

			LanguageBox = new ComboBox();
			LanguageBox.DropDownStyle = ComboBoxStyle.DropDownList;
			LanguageBox.Items.Add("JScript");
			LanguageBox.Items.Add("VB");
			LanguageBox.SelectedIndex = 0;

			RunButton = new Button();
			RunButton.Text = "Run";
			RunButton.Click += new EventHandler(RunClick);

			FlowLayoutPanel bar = new FlowLayoutPanel();
			bar.Dock = DockStyle.Top;
			bar.AutoSize = true;
			bar.Controls.Add(LanguageBox);
			bar.Controls.Add(RunButton);

			ErrorList = new ListBox();
			ErrorList.Dock = DockStyle.Bottom;
			ErrorList.Height = 100;

			// Docking goes from the last control added, so the script box fills what is left.
			Controls.Add(ScriptBox);
			Controls.Add(bar);
			Controls.Add(ErrorList);
		}

		private void RunClick(object sender, EventArgs e)
		{
			ErrorList.Items.Clear();

			Engine engine = new Engine();
			engine.DebugThisForm = this;
			engine.SetDrawing(Drawing);
			engine.Script = ScriptBox.Text;
			Language lang = LanguageBox.SelectedIndex == 0 ? Language.JScript : Language.VBScript;
			if (!engine.Compile(lang, new string[] {"Drawing"}))
			{
				foreach (CompileError err in engine.Errors)
					ErrorList.Items.Add(err.Severity + " line " + err.Line + ", columns " + err.ColumnStart + "-" + err.ColumnEnd + ": " + err.Description);
				return;
			}
			engine.SetGlobal("Drawing", Drawing);
			engine.Execute(true);
		}
	}
}
