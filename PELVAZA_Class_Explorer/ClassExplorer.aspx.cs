/*
 * Lists each row of the Classes table with an empty Subclass as a two-column table, each row
 * linking by class code to ClassExplorerSubclass.aspx. The rows come from a Jet database found
 * beside the site's bin folder. Two buttons pass the visitor on with Server.Transfer: one goes to
 * a single entry typed as class/subclass, the other to ClassExplorerQueryResults.aspx with the
 * keywords and Y/N flags in the query string. Database errors are caught and shown HTML-encoded in
 * lblError.
 */
namespace PELVAZA_Class_Explorer
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Lists every class, with a jump box and a keyword search.
	/// </summary>
	public class ClassExplorer : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.HyperLink HyperLink2;
		protected System.Web.UI.WebControls.Table tableClasses;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Button btnJumpToClass;
		protected System.Web.UI.WebControls.TextBox txtKeywordSearch;
		protected System.Web.UI.WebControls.Button btnKeywordSearch;
		protected System.Web.UI.WebControls.TextBox txtJumpToClass;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.CheckBox checkSearchClassNames;
		protected System.Web.UI.WebControls.CheckBox checkSearchDescriptions;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label lblError;

		private void Page_Load(object sender, System.EventArgs e)
		{
			System.Reflection.Assembly	nowAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			string						dir = 	nowAssembly.CodeBase.Replace("/", "\\").Substring(8);
				
			// Cuts at the last \bin\, so C:\site\bin\App.dll gives C:\site and the database is
			// read from C:\site\db; with no \bin\ in the path Substring throws here, before the
			// try.
			dir = dir.Substring(0,dir.LastIndexOf("\\bin\\"));

			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			/// Get patent classes. ///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	

			System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dir + "\\db\\Patent Classification Database.mdb;User Id=Admin;Password=;");
			try
			{
				conn.Open();

				// An empty Subclass marks a class's own row, the same row the subclass page picks
				// for a value with no dot.
				System.Data.OleDb.OleDbDataReader	reader =
					new System.Data.OleDb.OleDbCommand(
						"select Class, Title from Classes where Subclass = '' order by Class;"
						, conn).ExecuteReader();

				while (reader.Read())
				{
					System.Web.UI.WebControls.TableCell	cell1 = new System.Web.UI.WebControls.TableCell();
					cell1.Text = "<a href=\"./ClassExplorerSubclass.aspx?Subclass="
						+ reader.GetString(0) + "\">" + reader.GetString(0) + "</a>";
					System.Web.UI.WebControls.TableCell	cell2 = new System.Web.UI.WebControls.TableCell();
					cell2.Text = "<a href=\"./ClassExplorerSubclass.aspx?Subclass="
						+ reader.GetString(0) + "\">" + reader.GetString(1) + "</a>";
					System.Web.UI.WebControls.TableRow	row = new System.Web.UI.WebControls.TableRow();

					row.Cells.Add(cell1);
					row.Cells.Add(cell2);

					tableClasses.Rows.Add(row);
				}

				reader.Close();
				conn.Close();

			}
			catch (Exception exc)
			{
				conn.Close();
				lblError.Text = "Error: " + Server.HtmlEncode(exc.Message);
			}
		}

		private void btnJumpToClass_Click(object sender, System.EventArgs e)
		{
			// The box takes the displayed form class/subclass; replacing / with . gives the form
			// the subclass page splits at its first dot, so 123/45 is sent as Subclass=123.45. An
			// empty box does nothing.
			if (txtJumpToClass.Text.Length > 0)
				Server.Transfer("./ClassExplorerSubclass.aspx?Subclass=" + txtJumpToClass.Text.Replace("/","."));
		}

		private void btnKeywordSearch_Click(object sender, System.EventArgs e)
		{
			// Spaces become + so all terms travel as one Query value; checkbox states go as Y or
			// N.
			if (txtKeywordSearch.Text.Length > 0)
				Server.Transfer("./ClassExplorerQueryResults.aspx?Query=" + txtKeywordSearch.Text.Replace(" ","+")
					+ "&Names=" + (checkSearchClassNames.Checked ? "Y" : "N")
					+ "&Descriptions=" + (checkSearchDescriptions.Checked ? "Y" : "N"));
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnKeywordSearch.Click += new System.EventHandler(this.btnKeywordSearch_Click);
			this.btnJumpToClass.Click += new System.EventHandler(this.btnJumpToClass_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
	}
}
