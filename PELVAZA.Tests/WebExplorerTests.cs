/*
 * Exercises the web explorer over plain HTTP at a fixed local address, on a copy of a freshly
 * crawled database placed in the site's db folder. Open fetches a page and remembers both its
 * address and its HTML. Post then rebuilds the page's postback from its hidden fields plus the
 * given name and value pairs and sends it to the form's action, so page state carries from one
 * request to the next. Tests read the returned HTML, and for error cases they null a column in the
 * site's copy and look for the error label.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static PELVAZA_Tests.Helpers;

namespace PELVAZA_Tests
{
	/// <summary>
	/// The web explorer over HTTP, as ./serve serves it, on a database that ZenmeDex filled
	/// from the stand-in site and that was put in the site's db/ folder.
	/// </summary>
	public class WebExplorerTests
	{
		/// <summary>
		/// A null proxy sends requests straight to the local server rather than through any system
		/// proxy.
		/// </summary>
		private WebClient		client = new WebClient { Proxy = null };
		/// <summary>
		/// Address of the current page; Post resolves the form's action against it and then
		/// replaces it.
		/// </summary>
		private Uri				uriPage;
		private string			strPage;
		/// <summary>
		/// The site reads its database from this folder, so tests alter the copy here, not their
		/// own.
		/// </summary>
		private string			strSiteDatabase = Path.Combine(Root(), "PELVAZA_Class_Explorer/db");

		public WebExplorerTests()
		{
			string				strDatabase = NewDatabase();

			Crawl();
			Directory.CreateDirectory(strSiteDatabase);
			// Overwriting replaces the copy a previous test may have altered, so each test starts
			// from the crawled rows.
			File.Copy(strDatabase, Path.Combine(strSiteDatabase, strDatabaseName), true);
		}

		private void Open(string strPath)
		{
			// A relative path is resolved against the server root, so an empty one opens the index
			// page.
			uriPage = new Uri(new Uri("http://127.0.0.1:8643/"), strPath);
			strPage = client.DownloadString(uriPage);
		}

		/// <summary>
		/// Posts the page's form back as a browser does: its hidden fields and the given ones, to
		/// its action.
		/// </summary>
		private void Post(params string[] astrFields)
		{
			NameValueCollection	values = new NameValueCollection();

			// Only hidden inputs whose names start with two underscores are copied, HTML-decoded
			// as a browser would submit them.
			foreach (Match match in Regex.Matches(strPage, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
			{
				values[match.Groups[1].Value] = WebUtility.HtmlDecode(match.Groups[2].Value);
			}

			// Arguments come as name then value; a later pair with the same name replaces the
			// earlier value.
			for (int i = 0; i < astrFields.Length; i += 2)
			{
				values[astrFields[i]] = astrFields[i + 1];
			}

			// The action is HTML-decoded and resolved against the current page, and the answer
			// becomes the new current page.
			uriPage = new Uri(uriPage, WebUtility.HtmlDecode(Regex.Match(strPage, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value));
			strPage = Encoding.UTF8.GetString(client.UploadValues(uriPage, values));
		}

		[Fact]
		public void IndexLeadsToTheClassListOfEveryClass()
		{
			Open("");
			// Posting a button's name with its caption is how the page learns which button was
			// pressed.
			Post("btnClassList", "Class List");

			Assert.Contains("<a href=\"./ClassExplorerSubclass.aspx?Subclass=101\">PRINTING</a>", strPage);
			Assert.Contains("<a href=\"./ClassExplorerSubclass.aspx?Subclass=102\">AMMUNITION AND EXPLOSIVES</a>", strPage);
			Assert.Contains("<a href=\"./ClassExplorerSubclass.aspx?Subclass=104\">RAILWAYS</a>", strPage);

			// A row that cannot be read is reported.
			Execute(Path.Combine(strSiteDatabase, strDatabaseName), "update Classes set Title = null where Class = '104';");
			Open("ClassExplorer.aspx");
			Assert.Contains("<span id=\"lblError\">Error: ", strPage);
		}

		[Fact]
		public void SubclassPageShowsTheEntryItsParentAndChildren()
		{
			// The query joins class and subclass with a dot, while the page shows them with a
			// slash.
			Open("ClassExplorerSubclass.aspx?Subclass=101.2");
			Assert.Contains("<span id=\"lblID\">101/2</span>: <span id=\"lblTitle\">Gear driven</span>", strPage);
			Assert.Contains("Presses whose cylinder is turned by a train of gears.", strPage);
			Assert.Contains("Subclass=101.1\">101 / 1: ROTARY PRESSES</a>", strPage);
			Assert.Contains("Subclass=101.3\">Motor and gear drive</a>", strPage);

			// A bare class number opens the class's own page.
			Open("ClassExplorerSubclass.aspx?Subclass=101");
			Assert.Contains("(This is a top-level patent class.)", strPage);
			Assert.Contains("Subclass=101.Unnumbered1\">MISCELLANEOUS</a>", strPage);

			Post("btnBackToClassList", "Back to Class List");
			Assert.Contains("Subclass=104\">RAILWAYS</a>", strPage);

			// A null Description makes the subclass page show its error label instead.
			Execute(Path.Combine(strSiteDatabase, strDatabaseName), "update Classes set Description = null where Class = '101' and Subclass = '2';");
			Open("ClassExplorerSubclass.aspx?Subclass=101.2");
			Assert.Contains("<span id=\"lblError\">Error: ", strPage);
		}

		[Fact]
		public void JumpBoxOpensTheSubclass()
		{
			Open("ClassExplorer.aspx");
			// The jump box takes the slash form that the pages display.
			Post("txtJumpToClass", "101/2", "btnJumpToClass", "Jump");

			Assert.Contains("<span id=\"lblID\">101/2</span>", strPage);
		}

		[Fact]
		public void KeywordSearchFromTheClassListAndAgainFromTheResults()
		{
			Open("ClassExplorer.aspx");
			// Every word must appear, so 101/2, whose text has no 'motor', is left out.
			Post("txtKeywordSearch", "gear motor", "checkSearchClassNames", "on", "checkSearchDescriptions", "on", "btnKeywordSearch", "Search");
			Assert.Contains("Subclass=101.3\">101 / 3</a>", strPage);
			Assert.DoesNotContain("Subclass=101.2\"", strPage);

			// This search is posted from the results page itself; leaving a check box's field out
			// submits it unchecked, as a browser does.
			Post("txtKeywordSearch", "train", "checkSearchDescriptions", "on", "btnKeywordSearch", "Search");
			Assert.Contains("Subclass=101.2\">101 / 2</a>", strPage);
			Assert.Contains("Subclass=101.3\">101 / 3</a>", strPage);
			Assert.DoesNotContain("Subclass=101.1\"", strPage);

			Post("btnBackToClassList", "Back to Class List");
			Assert.Contains("Subclass=104\">RAILWAYS</a>", strPage);
		}
	}
}
