/*
 * Checks the explorer form on a database filled by one crawl of the test site, reading its private
 * tree, boxes and result list through reflection. The constructor makes a new database, crawls
 * into it and only then shows the explorer, so the tree already holds the classes when a test
 * runs. Tests expand and select tree nodes, jump by class key, reload from another file and run
 * keyword searches; each search opens an owned results form, and the newest owned form is taken as
 * the one for the latest query.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELVAZA_Class_Explorer_NS;
using Xunit;
using static PELVAZA_Tests.Helpers;

namespace PELVAZA_Tests
{
	/// <summary>
	/// The Windows Forms explorer, opened on a working directory holding a database that
	/// ZenmeDex filled from the stand-in site.
	/// </summary>
	public class ExplorerTests : IDisposable
	{
		/// <summary>
		/// The explorer is never handed this path; the load test only copies and alters it.
		/// </summary>
		private string					strDatabase;
		private PELVAZA_Class_Explorer	explorer;

		public ExplorerTests()
		{
			strDatabase = NewDatabase();
			// The crawl must finish before the explorer is made, or there would be no rows for it
			// to show.
			Crawl();
			explorer = new PELVAZA_Class_Explorer();
			explorer.Show();
		}

		public void Dispose()
		{
			explorer.Close();
		}

		private TreeView Tree()
		{
			return (TreeView)Get(explorer, "treeClasses");
		}

		private TextBox Box(string strName)
		{
			return (TextBox)Get(explorer, strName);
		}

		/// <summary>
		/// Captions in display order, so the comparisons also check ordering.
		/// </summary>
		private static string[] Texts(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
		}

		[Fact]
		public void LoadsTheDatabaseAtStartAndTheOneChosenWithLoadDatabase()
		{
			Assert.Equal(new[] { "101: PRINTING", "102: AMMUNITION AND EXPLOSIVES", "104: RAILWAYS" }, Texts(Tree().Nodes));
			// A subclass caption is 'Class/Subclass: Title'; the top level of class 101 holds 1,
			// Unnumbered1 and 5, in that order.
			Assert.Equal(new[] { "101/1: ROTARY PRESSES", "101/Unnumbered1: MISCELLANEOUS", "101/5: PLATEN PRESSES" }, Texts(Tree().Nodes[0].Nodes));

			// Load Database loads the file chosen in its dialog the same way.
			string				strOther = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mdb");
			// Deleting class 101 from a copy lets the reload be told apart from the first load.
			File.Copy(strDatabase, strOther);
			Execute(strOther, "delete from Classes where Class = '101';");
			Box("txtDatabase").Text = strOther;
			// LoadDatabase takes the path from the database box set above.
			explorer.LoadDatabase();

			Assert.Equal(new[] { "102: AMMUNITION AND EXPLOSIVES", "104: RAILWAYS" }, Texts(Tree().Nodes));

			// A load that fails, with a node selected, keeps no nodes of the one before, whose entries
			// the new loader lacks.
			Tree().SelectedNode = Tree().Nodes[0];
			// Overwriting the file makes the next load fail while a node of the earlier tree is
			// selected.
			File.WriteAllText(strOther, "not a database");
			explorer.LoadDatabase();
			Assert.Empty(Tree().Nodes);
		}

		[Fact]
		public void ExpandingShowsChildrenAndSelectingShowsNumberTitlesAndDescription()
		{
			// Children are shown once a node is expanded; under 101/1 sit 2 and 4, the level-one
			// entries.
			Tree().Nodes[0].Expand();
			TreeNode			node1 = Tree().Nodes[0].Nodes[0];
			Assert.Equal(new[] { "101/2: Gear driven", "101/4: Motor driven" }, Texts(node1.Nodes));

			node1.Expand();
			Assert.Equal(new[] { "101/3: Motor and gear drive" }, Texts(node1.Nodes[0].Nodes));
			// Subclass 4 has no children, so its node stays empty.
			Assert.Empty(node1.Nodes[1].Nodes);

			// Selecting a node puts its key in the current-class box and joins the titles from the
			// class down with ' : '.
			Tree().SelectedNode = node1.Nodes[0];
			Assert.Equal("101/2", Box("txtCurrentClass").Text);
			Assert.Equal("PRINTING : ROTARY PRESSES : Gear driven", Box("txtCurrentSubclassTitle").Text);
			Assert.Equal("Presses whose cylinder is turned by a train of gears.", Box("txtCurrentSubclassDescription").Text);
		}

		[Fact]
		public void JumpToSubclassByButtonAndByEnter()
		{
			Box("txtJumpToSubclass").Text = "101/3";
			Click(explorer, "btnJumpToSubclass_Click");
			Assert.Equal("101/3: Motor and gear drive", Tree().SelectedNode.Text);
			Assert.Equal("PRINTING : ROTARY PRESSES : Gear driven : Motor and gear drive", Box("txtCurrentSubclassTitle").Text);

			Box("txtJumpToSubclass").Text = "102";
			// Enter in the jump box does what the button does.
			Call(explorer, "txtJumpToSubclass_KeyDown", explorer, new KeyEventArgs(Keys.Enter));
			Assert.Equal("102: AMMUNITION AND EXPLOSIVES", Tree().SelectedNode.Text);

			Box("txtJumpToSubclass").Text = "999";
			// An unknown key leaves the earlier selection in place.
			Click(explorer, "btnJumpToSubclass_Click");
			Assert.Equal("102: AMMUNITION AND EXPLOSIVES", Tree().SelectedNode.Text);
		}

		/// <summary>
		/// Sets both check boxes, runs the query by pressing Enter and returns the captions of the
		/// newest results form.
		/// </summary>
		private string[] Search(bool bTitles, bool bDescriptions, string strQuery)
		{
			((CheckBox)Get(explorer, "checkSearchTitles")).Checked = bTitles;
			((CheckBox)Get(explorer, "checkSearchDescriptions")).Checked = bDescriptions;
			Box("txtKeywordSearch").Text = strQuery;
			Call(explorer, "txtKeywordSearch_KeyDown", explorer, new KeyEventArgs(Keys.Enter));
			return ((ListBox)Get(explorer.OwnedForms.Last(), "listResults")).Items.Cast<string>().ToArray();
		}

		[Fact]
		public void KeywordSearchListsRowsHoldingEveryWordAndJumpsToTheChosenOne()
		{
			// Every word must appear, so only 101/3 holds both 'gear' and 'motor'.
			Box("txtKeywordSearch").Text = "gear motor";
			Click(explorer, "btnKeywordSearch_Click");
			DatabaseQueryResults	results = (DatabaseQueryResults)explorer.OwnedForms.Last();
			ListBox				listResults = (ListBox)Get(results, "listResults");
			Assert.Equal(new[] { "101/3: Motor and gear drive" }, listResults.Items.Cast<string>());

			// Choosing a result jumps the tree to the key before its colon.
			listResults.SelectedIndex = 0;
			Assert.Equal("101/3: Motor and gear drive", Tree().SelectedNode.Text);

			// 'train' is only in descriptions: a titles-only search finds nothing, a descriptions
			// search finds 101/2 and 101/3, and with neither box checked no query is run at all.
			Assert.Empty(Search(true, false, "train"));
			Assert.Equal(new[] { "101/2: Gear driven", "101/3: Motor and gear drive" }, Search(false, true, "train"));
			Assert.Empty(Search(false, false, "train"));
		}
	}
}
