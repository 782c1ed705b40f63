/*
 * Drives the classifier builder form by calling its private click handlers through reflection,
 * each test starting from a new database in its own working directory. The constructor makes the
 * database, shows the form and points its database box at the file. Search fills the
 * beginning-class box, fires the start handler and polls until the form's thread field is null
 * again, which the tests take as the end of a run. Assertions read rows back through the shared
 * query helpers and check the status box and the log file written into the working directory.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PELVAZA_Classifier_NS;
using Xunit;
using static PELVAZA_Tests.Helpers;

namespace PELVAZA_Tests
{
	/// <summary>
	/// The Classifier Builder, driven through its form's own handlers against the stand-in site.
	/// </summary>
	public class ClassifierBuilderTests : IDisposable
	{
		/// <summary>
		/// Path of this test's database; the form's database box is set to it and every row check
		/// reads it back.
		/// </summary>
		private string						strDatabase;
		private PELVAZA_Classifier_Builder	form;

		public ClassifierBuilderTests()
		{
			// NewDatabase also makes the new directory current, so the log file read later by its
			// bare name is this test's own.
			strDatabase = NewDatabase();
			form = new PELVAZA_Classifier_Builder();
			form.Show();
			Box("txtDatabase").Text = strDatabase;
		}

		public void Dispose()
		{
			form.Close();
		}

		private TextBox Box(string strName)
		{
			return (TextBox)Get(form, strName);
		}

		private void Search(string strBeginningClass)
		{
			Box("txtBeginningClass").Text = strBeginningClass;
			Click(form, "btnStartSearch_Click");
			// A null thread field means the background search has ended; WaitUntil gives up after
			// about a minute and the assert then fails the test.
			Assert.True(WaitUntil(() => Get(form, "thread") == null));
		}

		[Fact]
		public void StartSearchCrawlsEveryClassWithParentsAlongIndentLevels()
		{
			// An empty beginning class crawls every class, as the three class rows checked below
			// show.
			Search("");

			// Class rows written by this form carry Subclass '000'.
			AssertClassesAndParentsAlongIndentLevels(strDatabase, "000");
			Assert.Equal("This class provides for printing on sheets and webs.  Typewriters are in class 400.", Row(strDatabase, "101", "000", "Description"));
			Assert.Equal("Presses whose cylinder is turned by a train of gears.", Row(strDatabase, "101", "2", "Description"));
			Assert.Equal("Rails laid on sleepers.", Row(strDatabase, "104", "1", "Description"));

			// The status box keeps every message of the run, so each check only looks for its line
			// somewhere in the text.
			string				strStatus = Box("txtStatus").Text;
			Assert.Contains("Indexed 3 classes.", strStatus);
			Assert.Contains("Added 5 subclasses in class 101.", strStatus);
			Assert.Contains("Search completed at ", strStatus);
			// The same message also goes to the log file in the working directory.
			Assert.Contains("Added 5 subclasses in class 101.", File.ReadAllText("Patent Classifier Builder log.txt"));
		}

		[Fact]
		public void StartSearchBeginsAtTheBeginningClassAndKeepsRowsOnARerun()
		{
			// Running twice from 102 checks that class 101 is never stored and that the rerun
			// leaves a single row for 102/2 rather than a duplicate.
			Search("102");
			Search("102");

			Assert.Equal(new[] { "102", "104" }, Rows(strDatabase, "select Class from Classes where Subclass = '000' order by Class;"));
			Assert.Single(Rows(strDatabase, "select ID from Classes where Class = '102' and Subclass = '2';"));
		}

		[Fact]
		public void TheSameButtonAbortsARunAndThenStartsAgain()
		{
			// The first click starts a run and relabels the button Abort; the second click on the
			// same handler aborts it.
			Click(form, "btnStartSearch_Click");
			Assert.Equal("Abort", ((Button)Get(form, "btnStartSearch")).Text);
			Click(form, "btnStartSearch_Click");

			Assert.Contains("Search aborted at ", Box("txtStatus").Text);
			Assert.Equal("Start Search", ((Button)Get(form, "btnStartSearch")).Text);
			// Two seconds give a thread that kept running after the abort time to write a
			// completion message, which must not appear.
			System.Threading.Thread.Sleep(2000);
			Assert.DoesNotContain("Search completed", Box("txtStatus").Text);

			// After an abort a full run still completes and stores all three class rows.
			Search("");
			Assert.Contains("Search completed at ", Box("txtStatus").Text);
			Assert.Equal(3, Rows(strDatabase, "select ID from Classes where Subclass = '000';").Count);
		}

		[Fact]
		public void FetchClassAndDescribeClassWorkOnOneClass()
		{
			Box("txtFetchClass").Text = "101";
			Click(form, "btnFetch_Click");
			Box("txtDescribeClass").Text = "101";
			Click(form, "btnDescribe_Click");

			// Without the class row, top-level subclasses get Parent -1.
			Assert.Equal("-1|ROTARY PRESSES|Presses with a rotating printing cylinder.", Row(strDatabase, "101", "1", "Parent, Title, Description"));
			// Describe fills descriptions for the subclasses of the class asked for, and the next
			// check shows no other class was touched.
			Assert.Equal("An electric motor drives the gear train.", Row(strDatabase, "101", "3", "Description"));
			Assert.Empty(Rows(strDatabase, "select ID from Classes where Class <> '101';"));
			Assert.Contains("Added 5 subclasses in class 101.", Box("txtStatus").Text);
		}

		[Fact]
		public void FetchAndDescribeCannotBeClickedWhileASearchRuns()
		{
			// Both boxes are filled, so the clicks below would act if their buttons were enabled.
			Box("txtFetchClass").Text = Box("txtDescribeClass").Text = "101";
			// PerformClick raises Click only on an enabled button, so with the search running both
			// clicks do nothing and only the search's three class rows are stored.
			Click(form, "btnStartSearch_Click");
			((Button)Get(form, "btnFetch")).PerformClick();
			((Button)Get(form, "btnDescribe")).PerformClick();
			Assert.True(WaitUntil(() => Get(form, "thread") == null));

			Assert.Equal(3, Rows(strDatabase, "select ID from Classes where Subclass = '000';").Count);
		}

		[Fact]
		public void EmptyBoxesAndMissingOrBrokenDatabasesAreReported()
		{
			// The class box is still empty here.
			Click(form, "btnFetch_Click");
			Assert.StartsWith("Please enter a class first.", Box("txtStatus").Text);

			// A path that does not exist must be refused before any connection or thread is made.
			Box("txtDatabase").Text = strDatabase + ".missing";
			Box("txtDescribeClass").Text = "101";
			Click(form, "btnDescribe_Click");
			Assert.StartsWith("Please select database first.", Box("txtStatus").Text);
			Click(form, "btnStartSearch_Click");
			Assert.StartsWith("Please select database first.", Box("txtStatus").Text);
			Assert.Null(Get(form, "thread"));

			// Text that is not a database makes the open fail, and the handlers report the
			// exception message.
			File.WriteAllText(strDatabase, "not a database");
			Box("txtDatabase").Text = strDatabase;
			Click(form, "btnDescribe_Click");
			Assert.StartsWith("Error: ", Box("txtStatus").Text);
			Click(form, "btnStartSearch_Click");
			Assert.StartsWith("Error: ", Box("txtStatus").Text);
			Assert.Null(Get(form, "thread"));
		}
	}
}
