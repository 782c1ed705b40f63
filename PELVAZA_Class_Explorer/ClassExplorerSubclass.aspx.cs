/*
 * Shows one class or subclass, chosen by the Subclass request value, with a link to its parent
 * entry and a table of its direct children, from the same Jet database the class list reads.
 * Page_Load runs three queries in turn on one open connection: the entry by Class and Subclass,
 * its parent by the entry's Parent ID, then every row whose Parent equals the entry's ID. Each
 * reader is closed before the next command runs, since an OleDbConnection serves one open reader
 * at a time. An unmatched entry sets no labels and adds no rows.
 */
namespace PELVAZA_Class_Explorer
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class ClassExplorerSubclass : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.HyperLink HyperLink2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.TextBox txtDescription;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Label lblParentClass;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label lblID;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.Table tableClasses;
		protected System.Web.UI.WebControls.Button btnBackToClassList;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lblError;

		private void Page_Load(object sender, System.EventArgs e)
		{
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			/// Get query. ///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///

			String	query = Request.Params["Subclass"] ?? "";

			// Splits at the first ".": "123.45" gives class "123" and subclass "45", and "123"
			// gives subclass "", which selects the class's own row. A missing value selects no row.
			String	classString = query.IndexOf(".") == -1 ? query : query.Substring(0, query.IndexOf("."));
			String	subclassString = query.IndexOf(".") == -1 ? "" : query.Substring(query.IndexOf(".") + 1);

			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			/// Get result. ///	///	///	///	///	///	///	///	///	///	///	///	///	///	///
			///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///	///

			System.Reflection.Assembly	nowAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			// Same path derivation as the class list: the assembly's file URI minus its file:
			// prefix, cut at the last \bin\ folder.
			string						dir = 	nowAssembly.CodeBase.Replace("/", "\\").Substring(8);
				
			dir = dir.Substring(0,dir.LastIndexOf("\\bin\\"));

			System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dir + "\\db\\Patent Classification Database.mdb;User Id=Admin;Password=;");
			try
			{
				conn.Open();

				// Get this subclass description.

				System.Data.OleDb.OleDbCommand	command = new System.Data.OleDb.OleDbCommand(
					"select ID, Title, Description, Parent from Classes where Class = ? and Subclass = ?;", conn);

				// OLE DB binds ? markers by position, so these must be added in the order Class
				// then Subclass; the names are only labels.
				command.Parameters.Add(new System.Data.OleDb.OleDbParameter("@Class", classString));
				command.Parameters.Add(new System.Data.OleDb.OleDbParameter("@Subclass", subclassString));

				System.Data.OleDb.OleDbDataReader	reader =
					command.ExecuteReader();

				if (reader.Read())
				{
					// Shows the slash form: class 123 with subclass 45 reads 123/45, and a class
					// row with an empty subclass reads just 123.
					lblID.Text = classString + (subclassString.Length > 0 ? "/" + subclassString : "");
					lblTitle.Text = reader.GetString(1);
					txtDescription.Text = reader.GetString(2);

					// ID and Parent are kept as integers to build the parent and children queries
					// below.
					int	ID = reader.GetInt32(0),
						parentID = reader.GetInt32(3);

					reader.Close();				

					// Get this subclass parent.

					reader = new System.Data.OleDb.OleDbCommand(
						"select Class, Subclass, Title from Classes where ID = "
						+ parentID + ";", conn).ExecuteReader();

					// When no row carries the parent ID, the entry is shown as top-level.
					if (reader.Read())
					{
						String	superClass = reader.GetString(0);
						String	subClass = reader.GetString(1);
						// Two forms of the same parent: 123 / 45 for display and 123.45 for the
						// link, since this page splits its own Subclass value at the first dot.
						String	displaySubClass = superClass + (subClass.Length > 0 ? " / " + subClass : "");
						String	queryableSubClass = superClass + (subClass.Length > 0 ? "." + subClass : "");
						String	title = reader.GetString(2);

						lblParentClass.Text = "<a href=\".\\ClassExplorerSubclass.aspx?Subclass="
							+ queryableSubClass + "\">" 
							+ displaySubClass + ": "
							+ title
							+ "</a>";
					}
					else
					{
						lblParentClass.Text = "(This is a top-level patent class.)";
					}

					reader.Close();

					// Get list of children.

					reader = new System.Data.OleDb.OleDbCommand(
						"select Class, Subclass, Title from Classes where Parent = "
						+ ID + " order by Subclass;", conn).ExecuteReader();

					// Children come back ordered by the text of Subclass, and each becomes a row
					// of two links to that child's own page, one showing its code and one its
					// title.
					while (reader.Read())
					{
						String	superClass = reader.GetString(0);
						String	subClass = reader.GetString(1);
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
				}
				else
				{
					// Nothing matched, so the reader is closed and no parent or children are
					// looked up.
					reader.Close();
				}

				conn.Close();

			}
			catch (Exception exc)
			{
				// Any failure in the three queries ends here; rows already added to the table
				// stay, and the message is HTML-encoded into lblError.
				conn.Close();
				lblError.Text = "Error: " + Server.HtmlEncode(exc.Message);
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
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btnBackToClassList_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("ClassExplorer.aspx");
		}
		
	}
}
