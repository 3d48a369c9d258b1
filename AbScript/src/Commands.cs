namespace AbScript
{
	/// <summary>
	/// Registers its commands with the host when constructed, so the instance itself need not be
	/// kept.
	/// </summary>
	public class Commands
	{
		public Commands(Welvavio.Globals glob)
		{
			glob.AddCommand("Welvavio.Script.Test", new Welvavio.Commands.CadFunction(Test));
		}

		public void Test(Welvavio.Commands.CommandContext c)
		{
			QuickScript qs = new QuickScript(c.Drawing);

			qs.ShowDialog(c.Drawing.GetTopWindow());
			// A closed dialog is only hidden, so its window handles stay until it is disposed.
			qs.Dispose();
		}


	}
}
