namespace PELVAZA_Class_Explorer_NS
{
	using System;
	using System.Collections;
	using System.Data.OleDb;
	using System.Windows.Forms;

	/// <summary>
	/// Lists the classes and subclasses whose title, description or either one contains every
	/// keyword, the same rule as the web results page. Choosing one jumps the explorer to it.
	/// </summary>
	public class DatabaseQueryResults : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listResults;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private PELVAZA_Class_Explorer explorer;

		public DatabaseQueryResults(string strQuery, bool bSearchTitles, bool bSearchDescriptions, string strDatabase, PELVAZA_Class_Explorer explorer)
		{
			InitializeComponent();
			this.explorer = explorer;
			this.Text = "Search Results: " + strQuery;

			string				strSQL = "";
			// OLE DB binds the ? marks by position, so the values go in the same order.
			ArrayList			arrayParameters = new ArrayList();

			// Each space-separated word adds an "and" clause, so a row must hold every word. With
			// neither box checked no SQL is built and the list stays empty.
			foreach (string strWord in strQuery.Split(' '))
			{
				if (! bSearchTitles && ! bSearchDescriptions)
				{
					break;
				}

				strSQL += (strSQL.Length == 0 ? "select Class, Subclass, Title from Classes where " : " and ")
					+ "(" + (bSearchTitles ? "Title like ?" : "") + (bSearchTitles && bSearchDescriptions ? " or " : "") + (bSearchDescriptions ? "Description like ?" : "") + ")";

				if (bSearchTitles)
				{
					arrayParameters.Add("%" + strWord + "%");
				}

				if (bSearchDescriptions)
				{
					arrayParameters.Add("%" + strWord + "%");
				}
			}

			if (strSQL.Length > 0)
			{
				try
				{
					OleDbConnection		connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strDatabase + ";User Id=Admin;Password=;");
					connection.Open();

					OleDbCommand		command = new OleDbCommand(strSQL, connection);

					for (int i = 0; i < arrayParameters.Count; i ++)
					{
						command.Parameters.Add(new OleDbParameter("@p" + i, arrayParameters[i]));
					}

					OleDbDataReader		reader = command.ExecuteReader();

					// Shown as the tree shows it, "key: Title", where the key is "Class" or
					// "Class/Subclass".
					while (reader.Read())
					{
						listResults.Items.Add(reader.GetString(0) + (reader.GetString(1).Length > 0 ? "/" + reader.GetString(1) : "") + ": " + reader.GetString(2));
					}

					reader.Close();
					connection.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.listResults = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// listResults
			// 
			this.listResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listResults.Name = "listResults";
			this.listResults.TabIndex = 0;
			this.listResults.SelectedIndexChanged += new System.EventHandler(this.listResults_SelectedIndexChanged);
			// 
			// DatabaseQueryResults
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(424, 271);
			this.Controls.Add(this.listResults);
			this.Name = "DatabaseQueryResults";
			this.ResumeLayout(false);
		}

		private void listResults_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (listResults.SelectedItem != null)
			{
				string strItem = (string)listResults.SelectedItem;
				explorer.JumpToSubclass(strItem.Substring(0, strItem.IndexOf(":")));
			}
		}
	}
}
