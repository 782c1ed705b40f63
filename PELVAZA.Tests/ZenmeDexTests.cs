/*
 * Drives the crawl dialog from the class library, calling its start, abort and timer handlers
 * through reflection on a new database in a new working directory. Run sets the beginning class
 * and the override box, clicks start and waits until the start button is enabled again, which the
 * tests take as the end of a run. Other tests set the builder's progress fields by hand before a
 * timer tick, crawl twice to see unchanged pages skipped, and send requests through a local proxy
 * that cuts off each class page once so that a retry has to parse it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PELVAZA_Classifier_Class_Library_NS;
using Xunit;
using static PELVAZA_Tests.Helpers;

namespace PELVAZA_Tests
{
	/// <summary>
	/// ZenmeDex: the dialog that its Main opens on the working directory, over the library's
	/// builder class, against the stand-in site.
	/// </summary>
	public class ZenmeDexTests : IDisposable
	{
		/// <summary>
		/// Class rows written here have an empty Subclass, unlike the '000' of the builder form.
		/// </summary>
		private string		strDatabase;
		private PELVAZA_Classifier_Builder_Service_Configurator_Dialog dialog;

		public ZenmeDexTests()
		{
			strDatabase = NewDatabase();
			// The dialog is given the current directory, where NewDatabase put the database.
			dialog = new PELVAZA_Classifier_Builder_Service_Configurator_Dialog(Environment.CurrentDirectory);
			dialog.Show();
		}

		public void Dispose()
		{
			dialog.Close();
		}

		private string Status()
		{
			return ((TextBox)Get(dialog, "txtStatus")).Text;
		}

		private void Run(string strBeginningClass, bool bOverrideFreshness)
		{
			((TextBox)Get(dialog, "txtBeginningClass")).Text = strBeginningClass;
			((CheckBox)Get(dialog, "checkOverrideFreshness")).Checked = bOverrideFreshness;
			Click(dialog, "btnStart_Click");
			// An enabled start button again marks the end of the run.
			Assert.True(WaitUntil(() => ((Button)Get(dialog, "btnStart")).Enabled));
		}

		[Fact]
		public void CrawlFillsClassesSubclassesAndDescriptions()
		{
			Run("", false);

			AssertClassesAndParentsAlongIndentLevels(strDatabase, "");
			// Unnumbered1 counts in this crawl, giving 6 subclasses in class 101 where the builder
			// form reports 5.
			Assert.Equal(Row(strDatabase, "101", "", "ID") + "|0|MISCELLANEOUS", Row(strDatabase, "101", "Unnumbered1", "Parent, IndentLevel, Title"));
			Assert.Equal("This class provides for printing on sheets and webs.  Typewriters are in class 400.", Row(strDatabase, "101", "", "Description"));
			Assert.Equal("Presses whose cylinder is turned by a train of gears.", Row(strDatabase, "101", "2", "Description"));
			Assert.Equal("This class provides for railways and their tracks. ", Row(strDatabase, "104", "", "Description"));

			Assert.Contains("Indexed 3 classes.", Status());
			Assert.Contains("Added 6 subclasses in class 101.", Status());
			Assert.Contains("Added 5 descriptions for class 101.", Status());
			Assert.Contains("Search completed at ", Status());
		}

		[Fact]
		public void ProgressShowsTheCurrentClass()
		{
			// The dialog's own builder object, read from its private field.
			PELVAZA_Classifier_Builder_Class builder = (PELVAZA_Classifier_Builder_Class)Get(dialog, "builder");

			// Held where a run stands while it parses the second of three classes.
			builder.bComplete = false;
			// With 2 of 3 and class 102 set by hand, the label must read 'Class 2 of 3: 102'.
			builder.iCurrentClass = 2;
			builder.iTotalClasses = 3;
			builder.strCurrentClass = "102";
			Call(dialog, "timer_Tick", dialog, EventArgs.Empty);

			Assert.Equal("Class 2 of 3: 102", ((Label)Get(dialog, "lblProgress")).Text);
		}

		[Fact]
		public void BeginningClassCrawlsItAndThoseAfterIt()
		{
			Run("102", false);

			// Class 101 comes before 102, so a run from 102 never stores it.
			Assert.Equal(new[] { "102", "104" }, Rows(strDatabase, "select distinct Class from Classes order by Class;"));
		}

		[Fact]
		public void ASecondRunSkipsUnchangedPagesUnlessOverridden()
		{
			Run("", false);
			// Row count after one full crawl, compared after each later run.
			int					iRows = Rows(strDatabase, "select ID from Classes;").Count;

			Run("", false);
			// Pages not changed since the last parse are skipped, for subclasses and descriptions
			// alike, and no rows are added.
			Assert.Contains("Skipping Subclasses update for class 101 (has not been updated since last parsed.)", Status());
			Assert.Contains("Skipping Descriptions update for class 104 (has not been updated since last parsed.)", Status());
			Assert.Equal(iRows, Rows(strDatabase, "select ID from Classes;").Count);

			((TextBox)Get(dialog, "txtStatus")).Text = "";
			// With the override set every page is parsed again, yet the row count stays the same,
			// so a reparse adds no rows.
			Run("", true);
			Assert.DoesNotContain("Skipping", Status());
			Assert.Contains("Added 6 subclasses in class 101.", Status());
			Assert.Equal(iRows, Rows(strDatabase, "select ID from Classes;").Count);
		}

		/// <summary>
		/// A proxy that serves the stand-in site's pages with one Last-Modified, but breaks off its
		/// first answer for each class's page partway through the body.
		/// </summary>
		private static int BreakingProxy()
		{
			// Port 0 lets the system choose a free port, returned at the end for the proxy
			// address.
			TcpListener			listener = new TcpListener(IPAddress.Loopback, 0);
			// Add returns true only the first time a path is seen, so each class page is broken
			// once and whole afterwards.
			HashSet<string>		setBroken = new HashSet<string>();

			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					using (TcpClient client = listener.AcceptTcpClient())
					{
						StreamReader	reader = new StreamReader(client.GetStream());
						// A proxy request line carries the full URL, so the second field parses as
						// a Uri and only its path is kept to find the file under stubs/site.
						string			strPath = new Uri(reader.ReadLine().Split(' ')[1]).AbsolutePath;
						string			strBody = File.ReadAllText(Path.Combine(Root(), "stubs/site" + strPath));
						// Only paths containing '/uspc' are ever broken; all other pages are
						// always sent whole.
						bool			bBreak = strPath.Contains("/uspc") && setBroken.Add(strPath);
						// The chunk header announces the whole body's length in hex, but a broken
						// answer sends only half and no closing chunk, so the client sees the body
						// end early when the connection closes.
						byte[]			abyteAnswer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nLast-Modified: Mon, 14 Dec 2026 00:00:00 GMT\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n" + strBody.Length.ToString("x") + "\r\n" + (bBreak ? strBody.Substring(0, strBody.Length / 2) : strBody + "\r\n0\r\n\r\n"));

						// The request headers are read up to the blank line before the answer is
						// written.
						while (reader.ReadLine() != "")
						{
						}

						client.GetStream().Write(abyteAnswer, 0, abyteAnswer.Length);
					}
				}
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		[Fact]
		public void APageBrokenOffIsParsedWholeOnTheRetry()
		{
			IWebProxy			proxy = WebRequest.DefaultWebProxy;

			// The proxy applies to this run only; finally restores the default even if the run
			// throws.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + BreakingProxy());
			try
			{
				Run("104", false);
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
			}

			// Each broken page is reported, yet the stored title and descriptions are whole, which
			// shows the second, unbroken answer was the one parsed.
			Assert.Contains("Error while parsing page for subclass 104: ", Status());
			Assert.Contains("Error while parsing description page for class 104: ", Status());
			Assert.Equal("TRACKS|Rails laid on sleepers.", Row(strDatabase, "104", "1", "Title, Description"));
			Assert.Equal("This class provides for railways and their tracks. ", Row(strDatabase, "104", "", "Description"));
		}

		[Fact]
		public void AbortStopsARunAndStartWorksAgain()
		{
			// Abort follows start at once, while the run is still in progress.
			Click(dialog, "btnStart_Click");
			Click(dialog, "btnAbort_Click");
			Assert.True(WaitUntil(() => ((Button)Get(dialog, "btnStart")).Enabled));
			// A second's pause and a manual tick give a run that had not really stopped the chance
			// to post its completion message.
			Thread.Sleep(1000);
			Call(dialog, "timer_Tick", dialog, EventArgs.Empty);
			Assert.DoesNotContain("Search completed", Status());

			Run("", false);
			Assert.Contains("Search completed at ", Status());
			// The aborted run followed by a full one leaves 12 rows in all.
			Assert.Equal(12, Rows(strDatabase, "select ID from Classes;").Count);
		}

		[Fact]
		public void AMissingDatabaseStartsNothing()
		{
			((TextBox)Get(dialog, "txtDatabase")).Text = strDatabase + ".missing";
			// With no database file, start reports it, and bComplete staying true shows that no
			// run was begun.
			Click(dialog, "btnStart_Click");

			Assert.StartsWith("Database " + strDatabase + ".missing not found.", Status());
			Assert.True(((PELVAZA_Classifier_Builder_Class)Get(dialog, "builder")).bComplete);
		}
	}
}
