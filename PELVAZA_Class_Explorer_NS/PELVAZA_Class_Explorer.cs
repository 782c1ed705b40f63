/*
 * Browses a patent classification hierarchy that is loaded from an Access .mdb file into a tree
 * view. The database path goes into txtDatabase, either at startup or from a file dialog, and then
 * LoadDatabase builds a loader, waits on a progress dialog and fills the tree from the loader's
 * nodes. The tree handlers and JumpToSubclass find PatentClass entries in loader.hashClasses,
 * using the node-text key before the colon. Keyword search opens a separate results window that is
 * given the database path and this form. All of these handlers depend on loader, so they need a
 * successful load first.
 */
namespace PELVAZA_Class_Explorer_NS
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using PELVAZA_Classifier_Class_Library_NS;

	public class PELVAZA_Class_Explorer : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView treeClasses;
		private System.Windows.Forms.TextBox txtDatabase;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtCurrentClass;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtJumpToSubclass;
		private System.Windows.Forms.Button btnJumpToSubclass;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtCurrentSubclassDescription;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnLoadDatabase;
		private System.Windows.Forms.TextBox txtCurrentSubclassTitle;
		private System.Windows.Forms.Button btnKeywordSearch;
		private System.Windows.Forms.TextBox txtKeywordSearch;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkSearchTitles;
		private System.Windows.Forms.CheckBox checkSearchDescriptions;

		/// <summary>
		/// Stays null until the first LoadDatabase call, and each later load replaces it. Every
		/// tree handler and JumpToSubclass reads hashClasses from the current instance.
		/// </summary>
		private PELVAZA_Classifier_Loader_Class loader;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PELVAZA_Class_Explorer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PELVAZA_Class_Explorer));
			this.treeClasses = new System.Windows.Forms.TreeView();
			this.txtDatabase = new System.Windows.Forms.TextBox();
			this.btnLoadDatabase = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.txtCurrentClass = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtJumpToSubclass = new System.Windows.Forms.TextBox();
			this.btnJumpToSubclass = new System.Windows.Forms.Button();
			this.txtCurrentSubclassTitle = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.txtCurrentSubclassDescription = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.btnKeywordSearch = new System.Windows.Forms.Button();
			this.txtKeywordSearch = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.checkSearchTitles = new System.Windows.Forms.CheckBox();
			this.checkSearchDescriptions = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// treeClasses
			// 
			this.treeClasses.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.treeClasses.ImageIndex = -1;
			this.treeClasses.Location = new System.Drawing.Point(8, 72);
			this.treeClasses.Name = "treeClasses";
			this.treeClasses.SelectedImageIndex = -1;
			this.treeClasses.Size = new System.Drawing.Size(508, 220);
			this.treeClasses.TabIndex = 7;
			this.treeClasses.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeClasses_AfterSelect);
			this.treeClasses.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeClasses_BeforeExpand);
			// 
			// txtDatabase
			// 
			this.txtDatabase.Location = new System.Drawing.Point(112, 8);
			this.txtDatabase.Name = "txtDatabase";
			this.txtDatabase.ReadOnly = true;
			this.txtDatabase.Size = new System.Drawing.Size(112, 20);
			this.txtDatabase.TabIndex = 0;
			this.txtDatabase.Text = "";
			// 
			// btnLoadDatabase
			// 
			this.btnLoadDatabase.Location = new System.Drawing.Point(8, 8);
			this.btnLoadDatabase.Name = "btnLoadDatabase";
			this.btnLoadDatabase.Size = new System.Drawing.Size(96, 23);
			this.btnLoadDatabase.TabIndex = 3;
			this.btnLoadDatabase.Text = "Load Database";
			this.btnLoadDatabase.Click += new System.EventHandler(this.btnLoadDatabase_Click);
			// 
			// label2
			// 
			this.label2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.label2.Location = new System.Drawing.Point(8, 300);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "Subclass";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCurrentClass
			// 
			this.txtCurrentClass.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtCurrentClass.Location = new System.Drawing.Point(88, 300);
			this.txtCurrentClass.Name = "txtCurrentClass";
			this.txtCurrentClass.ReadOnly = true;
			this.txtCurrentClass.Size = new System.Drawing.Size(428, 20);
			this.txtCurrentClass.TabIndex = 8;
			this.txtCurrentClass.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(240, 8);
			this.label3.Name = "label3";
			this.label3.TabIndex = 6;
			this.label3.Text = "Jump to Subclass";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtJumpToSubclass
			// 
			this.txtJumpToSubclass.Enabled = false;
			this.txtJumpToSubclass.Location = new System.Drawing.Point(344, 8);
			this.txtJumpToSubclass.Name = "txtJumpToSubclass";
			this.txtJumpToSubclass.Size = new System.Drawing.Size(120, 20);
			this.txtJumpToSubclass.TabIndex = 1;
			this.txtJumpToSubclass.Text = "";
			this.txtJumpToSubclass.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtJumpToSubclass_KeyDown);
			// 
			// btnJumpToSubclass
			// 
			this.btnJumpToSubclass.Enabled = false;
			this.btnJumpToSubclass.Location = new System.Drawing.Point(472, 8);
			this.btnJumpToSubclass.Name = "btnJumpToSubclass";
			this.btnJumpToSubclass.TabIndex = 2;
			this.btnJumpToSubclass.Text = "Jump";
			this.btnJumpToSubclass.Click += new System.EventHandler(this.btnJumpToSubclass_Click);
			// 
			// txtCurrentSubclassTitle
			// 
			this.txtCurrentSubclassTitle.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtCurrentSubclassTitle.Location = new System.Drawing.Point(88, 332);
			this.txtCurrentSubclassTitle.Name = "txtCurrentSubclassTitle";
			this.txtCurrentSubclassTitle.ReadOnly = true;
			this.txtCurrentSubclassTitle.Size = new System.Drawing.Size(428, 20);
			this.txtCurrentSubclassTitle.TabIndex = 9;
			this.txtCurrentSubclassTitle.Text = "";
			// 
			// label4
			// 
			this.label4.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.label4.Location = new System.Drawing.Point(8, 332);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 23);
			this.label4.TabIndex = 9;
			this.label4.Text = "Full Title";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCurrentSubclassDescription
			// 
			this.txtCurrentSubclassDescription.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtCurrentSubclassDescription.Location = new System.Drawing.Point(88, 364);
			this.txtCurrentSubclassDescription.Multiline = true;
			this.txtCurrentSubclassDescription.Name = "txtCurrentSubclassDescription";
			this.txtCurrentSubclassDescription.ReadOnly = true;
			this.txtCurrentSubclassDescription.Size = new System.Drawing.Size(428, 80);
			this.txtCurrentSubclassDescription.TabIndex = 10;
			this.txtCurrentSubclassDescription.Text = "";
			// 
			// label5
			// 
			this.label5.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.label5.Location = new System.Drawing.Point(8, 364);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 23);
			this.label5.TabIndex = 11;
			this.label5.Text = "Description";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnKeywordSearch
			// 
			this.btnKeywordSearch.Enabled = false;
			this.btnKeywordSearch.Location = new System.Drawing.Point(472, 40);
			this.btnKeywordSearch.Name = "btnKeywordSearch";
			this.btnKeywordSearch.TabIndex = 6;
			this.btnKeywordSearch.Text = "Search";
			this.btnKeywordSearch.Click += new System.EventHandler(this.btnKeywordSearch_Click);
			// 
			// txtKeywordSearch
			// 
			this.txtKeywordSearch.Enabled = false;
			this.txtKeywordSearch.Location = new System.Drawing.Point(112, 40);
			this.txtKeywordSearch.Name = "txtKeywordSearch";
			this.txtKeywordSearch.Size = new System.Drawing.Size(112, 20);
			this.txtKeywordSearch.TabIndex = 3;
			this.txtKeywordSearch.Text = "";
			this.txtKeywordSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtKeywordSearch_KeyDown);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 40);
			this.label1.Name = "label1";
			this.label1.TabIndex = 13;
			this.label1.Text = "Keyword Search:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// checkSearchTitles
			// 
			this.checkSearchTitles.Checked = true;
			this.checkSearchTitles.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkSearchTitles.Location = new System.Drawing.Point(240, 40);
			this.checkSearchTitles.Name = "checkSearchTitles";
			this.checkSearchTitles.Size = new System.Drawing.Size(96, 24);
			this.checkSearchTitles.TabIndex = 4;
			this.checkSearchTitles.Text = "Search Titles";
			// 
			// checkSearchDescriptions
			// 
			this.checkSearchDescriptions.Checked = true;
			this.checkSearchDescriptions.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkSearchDescriptions.Location = new System.Drawing.Point(336, 40);
			this.checkSearchDescriptions.Name = "checkSearchDescriptions";
			this.checkSearchDescriptions.Size = new System.Drawing.Size(128, 24);
			this.checkSearchDescriptions.TabIndex = 5;
			this.checkSearchDescriptions.Text = "Search Descriptions";
			// 
			// PELVAZA_Class_Explorer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(524, 455);
			this.Controls.Add(this.checkSearchDescriptions);
			this.Controls.Add(this.checkSearchTitles);
			this.Controls.Add(this.txtKeywordSearch);
			this.Controls.Add(this.txtCurrentSubclassDescription);
			this.Controls.Add(this.txtCurrentSubclassTitle);
			this.Controls.Add(this.txtJumpToSubclass);
			this.Controls.Add(this.txtCurrentClass);
			this.Controls.Add(this.txtDatabase);
			this.Controls.Add(this.btnKeywordSearch);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.btnJumpToSubclass);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnLoadDatabase);
			this.Controls.Add(this.treeClasses);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PELVAZA_Class_Explorer";
			this.Text = "PELVAZA Classifier Explorer";
			this.Load += new System.EventHandler(this.PELVAZA_Class_Explorer_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new PELVAZA_Class_Explorer());
		}

		private void PELVAZA_Class_Explorer_Load(object sender, System.EventArgs e)
		{
			// Loads a database in the working directory at startup when one is there. Otherwise
			// the user must pick a file.
			if (System.IO.File.Exists(System.Environment.CurrentDirectory + "\\Patent Classification Database.mdb"))
			{
				this.txtDatabase.Text = System.Environment.CurrentDirectory + "\\Patent Classification Database.mdb";
				LoadDatabase();
			}
		}

		private void btnLoadDatabase_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Microsoft Access database (*.mdb)|*.mdb";
			// If the dialog is cancelled, the current database, loader and tree are left
			// unchanged.
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				this.txtDatabase.Text = ofd.FileName;
				LoadDatabase();
			}
		}

		/// <summary>
		/// Before a node opens, the class and subclass of each of its children are passed to
		/// loader.InsertNodeUpward.
		/// </summary>
		private void treeClasses_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			string strClass, strClassAndSubclass, strChildClass, strSubclass;


			// Node text has the form "key: title", and the part before the colon is the key into
			// hashClasses. Text without a colon makes Substring throw.
			strClass							= e.Node.Text.Substring(0, e.Node.Text.IndexOf(":"));
			PatentClass currentClass			= (PatentClass)loader.hashClasses[strClass];
			// The loop runs over the child nodes of the stored entry's treeNode rather than over
			// e.Node.Nodes, so the two must be the same node for the expansion to match.
			foreach (TreeNode node in currentClass.treeNode.Nodes)
			{
				// Each child's key must hold a "/", so "123/45: Title" splits into class "123" and
				// subclass "45". A child key without "/" makes Substring throw.
				strClassAndSubclass				= node.Text.Substring(0, node.Text.IndexOf(":"));
				strChildClass					= strClassAndSubclass.Substring(0, strClassAndSubclass.IndexOf("/"));
				strSubclass						= strClassAndSubclass.Substring(strClassAndSubclass.IndexOf("/") + 1);
				loader.InsertNodeUpward(strChildClass, strSubclass);
			}
		}

		/// <summary>
		/// Fills the class box, the full-title box and the description box from the selected node
		/// and its entry.
		/// </summary>
		private void treeClasses_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (treeClasses.SelectedNode != null)
			{
				// The lookup key is the text before the first colon, the same key that
				// treeClasses_BeforeExpand uses.
				string strClass						= treeClasses.SelectedNode.Text.Substring(0, treeClasses.SelectedNode.Text.IndexOf(":"));
				PatentClass currentClass			= (PatentClass)loader.hashClasses[strClass];
				// Shows "class/subclass", or only the class when the subclass is empty.
				this.txtCurrentClass.Text			= currentClass.strClass + (currentClass.strSubclass == "" ? "" : "/" + currentClass.strSubclass);

				string strTitle						= "";
				TreeNode node						= treeClasses.SelectedNode;
				while (node != null)
				{
					// Walks from the selected node up to the root and puts each ancestor's title
					// in front. The +2 skips the colon and the following space, so root "12: A"
					// over child "12/3: B" gives "A : B".
					strTitle						= node.Text.Substring(node.Text.IndexOf(":") + 2) + (strTitle.Length == 0 ? "" : " : " + strTitle);
					node							= node.Parent;
				}
				this.txtCurrentSubclassTitle.Text	= strTitle;
				// The description comes from the hash entry, not from the node text.
				this.txtCurrentSubclassDescription.Text = currentClass.strDescription;
			}
		}

		private void btnJumpToSubclass_Click(object sender, System.EventArgs e)
		{
			this.JumpToSubclass(this.txtJumpToSubclass.Text);
		}

		private void txtJumpToSubclass_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Pressing Enter in the box does the same as clicking Jump.
			if (e.KeyCode == Keys.Enter)
				this.JumpToSubclass(this.txtJumpToSubclass.Text);
		}

		private void btnKeywordSearch_Click(object sender, System.EventArgs e)
		{
			// The check boxes are passed as two booleans, together with the path and this form.
			// Show is modeless, so each click opens another results window. Because Owner is set,
			// each window stays above the explorer.
			DatabaseQueryResults formResults = new DatabaseQueryResults(this.txtKeywordSearch.Text, this.checkSearchTitles.CheckState == CheckState.Checked, this.checkSearchDescriptions.CheckState == CheckState.Checked, this.txtDatabase.Text, this);
			formResults.Owner = this;
			formResults.Show();
		}

		private void txtKeywordSearch_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// This repeats the button handler, so a change to the constructor arguments has to
				// be made in both places.
				DatabaseQueryResults formResults = new DatabaseQueryResults(this.txtKeywordSearch.Text, this.checkSearchTitles.CheckState == CheckState.Checked, this.checkSearchDescriptions.CheckState == CheckState.Checked, this.txtDatabase.Text, this);
				formResults.Owner = this;
				formResults.Show();
			}
		}

		/// <summary>
		/// Public, so it can be called from outside this form. It accepts either "class" or
		/// "class/subclass".
		/// </summary>
		public void JumpToSubclass(string strSubclass)
		{
			// Input without "/" is taken as a whole class with an empty subclass. Insertion runs
			// before the lookup so that the entry's treeNode can exist when it is read.
			if (strSubclass.IndexOf("/") == -1)
				loader.InsertNodeUpward(strSubclass, "");
			else
				loader.InsertNodeUpward(strSubclass.Substring(0, strSubclass.IndexOf("/")), strSubclass.Substring(strSubclass.IndexOf("/") + 1));
			// The lookup uses the whole input string as the key. So "123/45" first calls
			// InsertNodeUpward("123", "45") and then looks up "123/45", which only works if the
			// typed text exactly matches a stored key.
			PatentClass subclass = (PatentClass)loader.hashClasses[strSubclass];
			// Unknown keys or entries without a tree node are ignored without any message.
			if (subclass != null)
			{
				if (subclass.treeNode != null)
				{
					this.treeClasses.SelectedNode = subclass.treeNode;
					// Focusing the form and then the tree gives the tree keyboard focus, so the
					// selection highlight is visible.
					this.Focus();
					this.treeClasses.Select();
				}
			}
		}

		public void LoadDatabase()
		{
			// The nodes of an earlier load go while the loader that holds their entries is still in
			// place: removing the selected node selects another, and a new loader may lack it.
			treeClasses.Nodes.Clear();
			// The loader is built from the path currently shown in txtDatabase.
			loader = new PELVAZA_Classifier_Loader_Class(txtDatabase.Text);
			// The progress dialog is given the loader.
			DatabaseLoadProgressIndicator dlpi = new DatabaseLoadProgressIndicator(loader);
			// ShowDialog blocks until the progress dialog closes, so bSuccess is read only after
			// loading ends.
			dlpi.ShowDialog();
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			dlpi.Dispose();

			// If the load fails, the tree stays empty and the enabled state of the controls is not
			// changed.
			if (loader.bSuccess)
			{
				/// Load all nodes into tree:
				///
				treeClasses.BeginUpdate();
				// Clearing first keeps a reload from adding the nodes twice.
				treeClasses.Nodes.Clear();
				// The loader's own TreeNode objects are added directly, so selecting an entry's
				// treeNode in JumpToSubclass acts on nodes in this tree.
				foreach (TreeNode node in loader.arrayTreeNodes)
				{
					treeClasses.Nodes.Add(node);
				}
				treeClasses.EndUpdate();
				this.treeClasses.Refresh();

				// Jump and search stay disabled until a load succeeds, because their handlers need
				// loader.
				this.btnJumpToSubclass.Enabled = this.txtJumpToSubclass.Enabled = this.btnKeywordSearch.Enabled = this.txtKeywordSearch.Enabled = true;
			}
		}


	}
}
