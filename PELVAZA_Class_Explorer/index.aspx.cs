namespace PELVAZA_Class_Explorer
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Entry page. Its only action is moving on to the class list.
	/// </summary>
	public class index : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Table Table1;
		protected System.Web.UI.WebControls.Button btnClassList;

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
			this.btnClassList.Click += new System.EventHandler(this.btnClassList_Click);
		}

		private void btnClassList_Click(object sender, System.EventArgs e)
		{
			// Server.Transfer renders the class list in the same request, so the browser address
			// stays on index.aspx.
			Server.Transfer("ClassExplorer.aspx");
		}
	}
}
