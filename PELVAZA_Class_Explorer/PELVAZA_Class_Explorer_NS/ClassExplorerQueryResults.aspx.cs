/*
 * Turns keywords and two checkbox choices into one parameterised LIKE query over the same Jet
 * database, and lists each matching class or subclass as links to ClassExplorerSubclass.aspx. On
 * the first request the terms and flags come from the query string written by the search buttons;
 * on a postback they come from the text box and checkboxes as posted. Every term must match, in
 * the title, the description or either, depending on the boxes. With neither box checked no query
 * is built and the table stays empty.
 */
namespace PELVAZA_Class_Explorer_NS
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class ClassExplorerQueryResults : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.HyperLink HyperLink2;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.CheckBox checkSearchClassNames;
		protected System.Web.UI.WebControls.Button btnKeywordSearch;
		protected System.Web.UI.WebControls.CheckBox checkSearchDescriptions;
		protected System.Web.UI.WebControls.TextBox txtKeywordSearch;
		protected System.Web.UI.WebControls.Button btnBackToClassList;
		protected System.Web.UI.WebControls.Table tableClasses;
		protected System.Web.UI.WebControls.Label lblError;

		private void Page_Load(object sender, System.EventArgs e)
		{
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			/// Get query. ///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///

			String[]	searchTokens;

			if (!IsPostBack)
			{
				// A missing Query value searches for an empty term.
				String	queryParameter = Request.Params["Query"] ?? "";

				// Only if this is not a postback (a call to this page from ClassExplorer.aspx).

				txtKeywordSearch.Text = queryParameter.Replace("+", " ");

				// Under Server.Transfer the query string arrives URL-decoded, so the "+" between
				// words reads as a space: both split. Empty entries are kept, so "a++b" gives "a",
				// "", "b". The empty token becomes "%%" and matches any non-null value.
				searchTokens = queryParameter.Split('+', ' ');

				// Only an exact Y checks a box; a missing or other value leaves it unchecked.
				checkSearchClassNames.Checked=	Request.Params["Names"] == "Y";
				checkSearchDescriptions.Checked = Request.Params["Descriptions"] == "Y";
			}
			else
			{
				// Postback terms split on single spaces only, so two spaces in a row leave an
				// empty token between them.
				searchTokens = txtKeywordSearch.Text.Split(' ');
			}

			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			/// Create query. ///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///

			String sqlCommand = "";
			// Holds parameter values in the same order as the ? markers appear in sqlCommand,
			// which is the order OLE DB binds them.
			System.Collections.ArrayList	sqlParameters = new System.Collections.ArrayList();

			// Tokens gear and shaft give where (Title like ? or Description like ?) and (Title
			// like ? or Description like ?), with values %gear%, %gear%, %shaft%, %shaft%: each
			// token fills both markers of its group.
			if (checkSearchClassNames.Checked && checkSearchDescriptions.Checked)
			{
				foreach (String token in searchTokens)
				{
					// The first token adds the select prefix and every later one joins with and.
					// Split always returns at least one token, so sqlCommand stays empty only when
					// neither box is checked.
					sqlCommand += (sqlCommand.Length == 0 ? "select Class, Subclass, Title from Classes where " : " and ") +
						"(Title like ? or Description like ?)";
					sqlParameters.Add("%" + token + "%");
					sqlParameters.Add("%" + token + "%");
				}
			}
			else if (checkSearchClassNames.Checked)
			{
				foreach (String token in searchTokens)
				{
					sqlCommand += (sqlCommand.Length == 0 ? "select Class, Subclass, Title from Classes where " : " and ") +
						"(Title like ?)";
					sqlParameters.Add("%" + token + "%");
				}
			}
			else if (checkSearchDescriptions.Checked)
			{
				foreach (String token in searchTokens)
				{
					sqlCommand += (sqlCommand.Length == 0 ? "select Class, Subclass, Title from Classes where " : " and ") +
						"(Description like ?)";
					sqlParameters.Add("%" + token + "%");
				}
			}

			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			/// Get results. ///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///

			if (sqlCommand.Length > 0)
			{
				System.Reflection.Assembly	nowAssembly = System.Reflection.Assembly.GetExecutingAssembly();
				string						dir = 	nowAssembly.CodeBase.Replace("/", "\\").Substring(8);

				dir = dir.Substring(0,dir.LastIndexOf("\\bin\\"));

				System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dir + "\\db\\Patent Classification Database.mdb;User Id=Admin;Password=;");
				try
				{
					conn.Open();

					System.Data.OleDb.OleDbCommand	command = new System.Data.OleDb.OleDbCommand(sqlCommand, conn);

					// Names @p0, @p1 and so on are labels only; values bind by their index in
					// sqlParameters.
					for (int index = 0; index < sqlParameters.Count; index++)
						command.Parameters.Add(new System.Data.OleDb.OleDbParameter("@p" + index, sqlParameters[index]));

					System.Data.OleDb.OleDbDataReader	reader =
						command.ExecuteReader();

					// No order by is given, so rows appear in the order the database returns them.
					while (reader.Read())
					{
						String	superClass = reader.GetString(0);
						String	subClass = reader.GetString(1);
						// 123 / 45 is shown while 123.45 goes into the link, matching how the
						// subclass page splits its Subclass value at the first dot.
						String	displaySubClass = superClass + (subClass.Length > 0 ? " / " + subClass : "");
						String	queryableSubClass = superClass + (subClass.Length > 0 ? "." + subClass : "");
						String	title = reader.GetString(2);

						System.Web.UI.WebControls.TableCell	cell1 = new System.Web.UI.WebControls.TableCell();
						cell1.Text = "<a href=\"./ClassExplorerSubclass.aspx?Subclass="
							+ queryableSubClass + "\">" + displaySubClass + "</a>";
						System.Web.UI.WebControls.TableCell	cell2 = new System.Web.UI.WebControls.TableCell();
						cell2.Text = "<a href=\"./ClassExplorerSubclass.aspx?Subclass="
							+ queryableSubClass + "\">" + title + "</a>";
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
					// Rows added before a failure stay in the table beside the encoded message.
					lblError.Text = "Error: " + Server.HtmlEncode(exc.Message);
				}
			}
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
			this.btnBackToClassList.Click += new System.EventHandler(this.btnBackToClassList_Click);
			this.btnKeywordSearch.Click += new System.EventHandler(this.btnKeywordSearch_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		/// <summary>
		/// On a postback, Page_Load has already run its search from the current box before this
		/// handler transfers to this same page, with the terms and flags rebuilt as a query string
		/// the way the class list builds them.
		/// </summary>
		private void btnKeywordSearch_Click(object sender, System.EventArgs e)
		{
			if (txtKeywordSearch.Text.Length > 0)
				Server.Transfer("./ClassExplorerQueryResults.aspx?Query=" + txtKeywordSearch.Text.Replace(" ","+")
					+ "&Names=" + (checkSearchClassNames.Checked ? "Y" : "N")
					+ "&Descriptions=" + (checkSearchDescriptions.Checked ? "Y" : "N"));
		}

		private void btnBackToClassList_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("ClassExplorer.aspx");
		}
	}
}
