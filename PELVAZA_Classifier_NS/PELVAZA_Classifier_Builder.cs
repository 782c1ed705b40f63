/*
 * Fills a Classes table in a chosen Access database from classification web pages. A background
 * search reads the class list, then each class's subclass schedule and its definitions page,
 * inserting rows and then filling in their descriptions. The form keeps one shared OleDbConnection
 * that the search and the Fetch and Describe handlers each replace, open and close, so Start
 * Search disables those two buttons until the search ends or is aborted. Each page gets up to five
 * attempts, is flattened to one line and is matched with regular expressions, and a database error
 * on one row is logged and skipped. Status lines go to a log file and to the top of the status
 * box.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Data.OleDb;
using System.IO;

namespace PELVAZA_Classifier_NS
{
	public class PELVAZA_Classifier_Builder : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtDatabase;
		private System.Windows.Forms.Button btnBrowseForDatabase;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtBeginningClass;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox txtStatus;
		/// <summary>
		/// Every handler that touches the database assigns a new connection to the chosen file here
		/// before any query runs, and closes it when its work ends.
		/// </summary>
		private System.Data.OleDb.OleDbConnection connection;
		private System.Windows.Forms.Button btnStartSearch;
		private System.Windows.Forms.Button btnFetch;
		private System.Windows.Forms.TextBox txtFetchClass;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnDescribe;
		private System.Windows.Forms.TextBox txtDescribeClass;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Non-null only while a search runs; btnStartSearch_Click uses it to choose between
		/// starting and aborting, and Search sets it back to null when it finishes.
		/// </summary>
		private Thread thread = null;

		public PELVAZA_Classifier_Builder()
		{
			InitializeComponent();
			// Has no connection string; it is only a placeholder until a button handler replaces
			// it.
			connection = new OleDbConnection();
			AddStatusLine("PELVAZA Classifier Builder staring at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
		}

		/// <summary>
		/// Lays out the controls and wires the four buttons' Click events; the status box sits in a
		/// group anchored on all sides, so it grows with the form.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtDatabase = new System.Windows.Forms.TextBox();
			this.btnBrowseForDatabase = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.txtBeginningClass = new System.Windows.Forms.TextBox();
			this.btnStartSearch = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.btnFetch = new System.Windows.Forms.Button();
			this.txtFetchClass = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.btnDescribe = new System.Windows.Forms.Button();
			this.txtDescribeClass = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Database";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtDatabase
			// 
			this.txtDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDatabase.Location = new System.Drawing.Point(72, 8);
			this.txtDatabase.Name = "txtDatabase";
			this.txtDatabase.Size = new System.Drawing.Size(420, 20);
			this.txtDatabase.TabIndex = 1;
			this.txtDatabase.Text = "";
			// 
			// btnBrowseForDatabase
			// 
			this.btnBrowseForDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBrowseForDatabase.Location = new System.Drawing.Point(500, 8);
			this.btnBrowseForDatabase.Name = "btnBrowseForDatabase";
			this.btnBrowseForDatabase.TabIndex = 2;
			this.btnBrowseForDatabase.Text = "Browse";
			this.btnBrowseForDatabase.Click += new System.EventHandler(this.btnBrowseForDatabase_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Beginning Class";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtBeginningClass
			// 
			this.txtBeginningClass.Location = new System.Drawing.Point(104, 40);
			this.txtBeginningClass.Name = "txtBeginningClass";
			this.txtBeginningClass.Size = new System.Drawing.Size(88, 20);
			this.txtBeginningClass.TabIndex = 4;
			this.txtBeginningClass.Text = "";
			// 
			// btnStartSearch
			// 
			this.btnStartSearch.Location = new System.Drawing.Point(200, 40);
			this.btnStartSearch.Name = "btnStartSearch";
			this.btnStartSearch.Size = new System.Drawing.Size(88, 23);
			this.btnStartSearch.TabIndex = 5;
			this.btnStartSearch.Text = "Start Search";
			this.btnStartSearch.Click += new System.EventHandler(this.btnStartSearch_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.txtStatus);
			this.groupBox1.Location = new System.Drawing.Point(8, 104);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(564, 192);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Status";
			// 
			// txtStatus
			// 
			this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtStatus.Location = new System.Drawing.Point(8, 16);
			this.txtStatus.Multiline = true;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtStatus.Size = new System.Drawing.Size(548, 168);
			this.txtStatus.TabIndex = 0;
			this.txtStatus.Text = "";
			this.txtStatus.WordWrap = false;
			// 
			// btnFetch
			// 
			this.btnFetch.Location = new System.Drawing.Point(200, 72);
			this.btnFetch.Name = "btnFetch";
			this.btnFetch.Size = new System.Drawing.Size(88, 23);
			this.btnFetch.TabIndex = 9;
			this.btnFetch.Text = "Fetch";
			this.btnFetch.Click += new System.EventHandler(this.btnFetch_Click);
			// 
			// txtFetchClass
			// 
			this.txtFetchClass.Location = new System.Drawing.Point(104, 72);
			this.txtFetchClass.Name = "txtFetchClass";
			this.txtFetchClass.Size = new System.Drawing.Size(88, 20);
			this.txtFetchClass.TabIndex = 8;
			this.txtFetchClass.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 23);
			this.label3.TabIndex = 7;
			this.label3.Text = "Fetch Class";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnDescribe
			// 
			this.btnDescribe.Location = new System.Drawing.Point(488, 72);
			this.btnDescribe.Name = "btnDescribe";
			this.btnDescribe.Size = new System.Drawing.Size(88, 23);
			this.btnDescribe.TabIndex = 12;
			this.btnDescribe.Text = "Fetch";
			this.btnDescribe.Click += new System.EventHandler(this.btnDescribe_Click);
			// 
			// txtDescribeClass
			// 
			this.txtDescribeClass.Location = new System.Drawing.Point(392, 72);
			this.txtDescribeClass.Name = "txtDescribeClass";
			this.txtDescribeClass.Size = new System.Drawing.Size(88, 20);
			this.txtDescribeClass.TabIndex = 11;
			this.txtDescribeClass.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(304, 72);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 23);
			this.label4.TabIndex = 10;
			this.label4.Text = "Describe Class";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PELVAZA_Classifier_Builder
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 299);
			this.Controls.Add(this.btnDescribe);
			this.Controls.Add(this.txtDescribeClass);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.btnFetch);
			this.Controls.Add(this.txtFetchClass);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnStartSearch);
			this.Controls.Add(this.txtBeginningClass);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnBrowseForDatabase);
			this.Controls.Add(this.txtDatabase);
			this.Controls.Add(this.label1);
			this.Name = "PELVAZA_Classifier_Builder";
			this.Text = "PELVAZA Classifier Builder";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Windows Forms and the file dialog need a single-threaded apartment on the main thread.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new PELVAZA_Classifier_Builder());
		}

		private void btnBrowseForDatabase_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			// Only .mdb files are offered, matching the Jet 4.0 provider used in the connection
			// strings.
			ofd.Filter = "Microsoft Access files (*.mdb)|*.mdb";
			if (ofd.ShowDialog(this) == DialogResult.OK)
			{
				txtDatabase.Text = ofd.FileName;
			}
		}

		/// <summary>
		/// Puts the newest line at the top of the box and appends the same line to a log file.
		/// </summary>
		private void AddStatusLine(string strStatus)
		{
			// Lines from the search thread are handed to the form's thread, which owns the box.
			if (InvokeRequired)
			{
				Invoke(new Action<string>(AddStatusLine), new object[] { strStatus });
				return;
			}
			// The writer appends because of true, opens and closes once per line, and uses a
			// relative path, so the log lands in the current working directory.
			StreamWriter writer = new StreamWriter("Patent Classifier Builder log.txt", true);
			if (writer != null)
			{
				writer.WriteLine(strStatus);
				writer.Close();
			}
			// Keeps at most the first 3000 characters of old text under the new line, so the
			// oldest lines fall off the bottom; a box of 3100 characters becomes the new line,
			// CRLF, and the first 3000 of those characters.
			if (txtStatus.Text.Length > 3000)
			{
				txtStatus.Text = strStatus +"\r\n" + txtStatus.Text.Substring(0, 3000);
			}
			else
			{
				txtStatus.Text = strStatus + "\r\n" + txtStatus.Text;
			}
		}

		/// <summary>
		/// Runs on the background thread and receives the beginning class as an object. Subclass
		/// pages are parsed before description pages because descriptions are written by update
		/// into rows that the subclass parse inserts.
		/// </summary>
		private void Search(object objectBeginningClass)
		{
			AddStatusLine("Search started at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
			ArrayList classes = ParseClassPage((string)objectBeginningClass);
			foreach (string strClassID in classes)
			{
				ParseSubclassPage(strClassID);
				ParseDescriptionPage(strClassID);
			}
			AddStatusLine("Search completed at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
			connection.Close();
			// Cleared on the form's thread, with the button's label, so the next click starts a new
			// search rather than aborting.
			Invoke(new MethodInvoker(delegate
			{
				thread = null;
				btnStartSearch.Text = "Start Search";
				btnFetch.Enabled = btnDescribe.Enabled = true;
			}));
		}

		/// <summary>
		/// Returns the class IDs listed on the class page from the beginning class onward. For each
		/// one not yet stored, it inserts a top-level row with subclass '000', parent 0 and indent
		/// -1.
		/// </summary>
		private ArrayList ParseClassPage(string strBeginningClass)
		{
			ArrayList classes = new ArrayList();
			// An empty beginning class adds from the first match. Otherwise nothing is added until
			// a class equal to it appears, so an ID that is not on the page yields an empty list.
			bool bDoAdd = (strBeginningClass.Length > 0 ? false : true);
			// A pass that completes ends the loop with break; a thrown exception logs the attempt
			// number and the loop tries again, up to five attempts in all.
			for (int retryCounter = 1; retryCounter <= 5; retryCounter++)
			{
				try
				{
					WebRequest wr = WebRequest.Create("http://www.pelvaza.gov/go/classification/selectnumwithtitle.htm");
					wr.Timeout = 60000;
					WebResponse response = wr.GetResponse();
					Stream datastream = response.GetResponseStream();
					string strData = (new StreamReader(datastream, System.Text.Encoding.ASCII)).ReadToEnd();
					response.Close();
					// Line breaks and &nbsp; become spaces and &quot; becomes an apostrophe, so
					// the patterns below can match across what were separate lines.
					strData = strData.Replace('\r', ' ').Replace('\n', ' ').Replace("&nbsp;", " ").Replace("&quot;", "'");
					// One Replace pass halves a run of spaces rather than removing it, so it
					// repeats: four spaces become two, then one.
					while (strData.IndexOf("  ") != -1)
					{
						strData = strData.Replace("  ", " ");
					}
					// (...) captures exactly three characters from the first size="-1" font cell
					// as the class ID, and the lazy .*? pairs it with the nearest following such
					// cell as the title.
					Regex classData = new Regex("size=\"-1\">(...)</font>.*?size=\"-1\">(.*?)</font></td>", RegexOptions.IgnoreCase);
					MatchCollection matches = classData.Matches(strData);
					foreach (Match match in matches)
					{
						string strClassID = match.Groups[1].Value.Trim();
						string strTitle = match.Groups[2].Value.Trim();
						if (!bDoAdd && strClassID == strBeginningClass)
						{
							bDoAdd = true;
						}
						if (bDoAdd)
						{
							try
							{
								// Checking first makes a rerun leave existing class rows, and
								// their titles, unchanged.
								OleDbCommand countCommand = new OleDbCommand("select count(*) from Classes where Class = ? and subclass = '000';", connection);
								countCommand.Parameters.AddWithValue("@Class", strClassID);
								int nCount = int.Parse(countCommand.ExecuteScalar().ToString());
								if (nCount == 0)
								{
									OleDbCommand insertCommand = new OleDbCommand("insert into Classes (Class, Subclass, Title, Parent, IndentLevel) values (?, '000', ?, 0, -1);", connection);
									insertCommand.Parameters.AddWithValue("@Class", strClassID);
									insertCommand.Parameters.AddWithValue("@Title", strTitle);
									insertCommand.ExecuteNonQuery();
								}
							}
							catch (Exception eError)
							{
								AddStatusLine("Error while adding class " + strClassID + ": " + eError.Message);
							}

							// Added whether the row was inserted, already present or failed to
							// insert, so its subclass and description pages are still parsed.
							classes.Add(strClassID);
						}
					}

					break;
				}
				catch (Exception e)
				{
					AddStatusLine("Error while parsing class page: " + e.Message + ". Retry #" + retryCounter + "...");
				}

			}
			AddStatusLine("Indexed " + classes.Count + " classes.");
			return classes;
		}

		/// <summary>
		/// Reads one class's schedule page and inserts a row per subclass, with each row's Parent
		/// derived from the indent levels given on the page.
		/// </summary>
		private void ParseSubclassPage(string strClassID)
		{
			int nSubclassesAdded = 0;
			// Holds row IDs of the current ancestor chain, with the stack depth one more than the
			// indent of the last row pushed.
			Stack nParentStack = new Stack();
			// Stays -1 when the class row is missing or the lookup throws, and top-level
			// subclasses then get Parent -1.
			int nClassRecordID = -1;
			try
			{
				OleDbCommand classCommand = new OleDbCommand("select ID from Classes where Class = ? and subclass = '000';", connection);
				classCommand.Parameters.AddWithValue("@Class", strClassID);
				nClassRecordID = int.Parse(classCommand.ExecuteScalar().ToString());
			}
			catch (Exception)
			{
			}
			for (int retryCounter = 1; retryCounter <= 5; retryCounter++)
			{
				try
				{
					WebRequest wr = WebRequest.Create("http://www.pelvaza.gov/go/classification/uspc" + strClassID + "/sched" + strClassID + ".htm");
					wr.Timeout = 60000;
					WebResponse response = wr.GetResponse();
					Stream datastream = response.GetResponseStream();
					string strData = (new StreamReader(datastream, System.Text.Encoding.ASCII)).ReadToEnd();
					response.Close();
					strData = strData.Replace('\r', ' ').Replace('\n', ' ').Replace("&nbsp;", " ").Replace("&quot;", "'");
					while (strData.IndexOf("  ") != -1)
					{
						strData = strData.Replace("  ", " ");
					}
					// The subclass ID comes from the link's ALT text after "subclass ", and the
					// title is the text after the closing big tag up to the next tag.
					Regex subclassData = new Regex("ALT=\"\\[Link to .*?subclass (.*?)\\].*?/big> (.*?)</", RegexOptions.IgnoreCase);
					MatchCollection matches = subclassData.Matches(strData);
					foreach (Match match in matches)
					{
						string strSubclassID = match.Groups[1].Value.Trim();
						string strTitle = match.Groups[2].Value.Trim();
						int nIndentLevel = 0;
						int nParentID = 0;
						// Searches only this subclass's matched text; no "indent level is" text
						// marks a top-level subclass.
						Regex indentLevel = new Regex("indent level is (.*?)\"", RegexOptions.IgnoreCase);
						Match indentMatch = indentLevel.Match(match.Value);
						if (indentMatch.Groups[1].Length == 0)
						{
							nIndentLevel = 0;
							nParentID = nClassRecordID;
							nParentStack.Clear();
						}
						else
						{
							nIndentLevel = int.Parse(indentMatch.Groups[1].Value.Trim());
							// Pops until the depth equals the indent, leaving the most recent row
							// one level up on top. Trace: after rows at indents 0, 1 and 2 the
							// depth is 3, so a new indent-1 row pops twice and peeks the indent-0
							// row's ID.
							while (nIndentLevel < nParentStack.Count)
							{
								nParentStack.Pop();
							}
							nParentID = (int)nParentStack.Peek();
						}
						try
						{
							OleDbCommand countCommand = new OleDbCommand("select count(*) from Classes where Class = ? and subclass = ?;", connection);
							countCommand.Parameters.AddWithValue("@Class", strClassID);
							countCommand.Parameters.AddWithValue("@Subclass", strSubclassID);
							int nCount = int.Parse(countCommand.ExecuteScalar().ToString());
							if (nCount == 0)
							{
								OleDbCommand insertCommand = new OleDbCommand("insert into Classes (Class, Subclass, Title, Parent, IndentLevel) values (?, ?, ?, " + nParentID + ", " + nIndentLevel + ");", connection);
								insertCommand.Parameters.AddWithValue("@Class", strClassID);
								insertCommand.Parameters.AddWithValue("@Subclass", strSubclassID);
								insertCommand.Parameters.AddWithValue("@Title", strTitle);
								insertCommand.ExecuteNonQuery();
							}
							// Counts every parsed row that is stored, including rows that were already
							// stored.
							nSubclassesAdded++;
						}
						catch (Exception eError)
						{
							AddStatusLine("Error while adding subclass " + strSubclassID + " in class " + strClassID + ": " + eError.Message);
						}

						try
						{
							// The ID is read even when the row already existed, so children on a
							// rerun still get the right parent.
							OleDbCommand idCommand = new OleDbCommand("select ID from Classes where Class = ? and subclass = ?;", connection);
							idCommand.Parameters.AddWithValue("@Class", strClassID);
							idCommand.Parameters.AddWithValue("@Subclass", strSubclassID);
							int nSubclassRecordID = int.Parse(idCommand.ExecuteScalar().ToString());
							nParentStack.Push(nSubclassRecordID);
						}
						catch (Exception)
						{
							// Pushing a marker keeps the stack depth in step with the indent
							// levels; children of this row get Parent -2.
							nParentStack.Push(-2);
						}
					}
					break;
				}
				catch (Exception e)
				{
					AddStatusLine("Error while parsing page for subclass " + strClassID + ": " + e.Message + ". Retry #" + retryCounter + "...");
				}

			}
			AddStatusLine("Added " + nSubclassesAdded + " subclasses in class " + strClassID + ".");
		}

		private void ParseDescriptionPage(string strClassID)
		{
			int nDescriptionAdded = 0;

			for (int retryCounter = 1; retryCounter <= 5; retryCounter++)
			{
				try
				{
					WebRequest wr = WebRequest.Create("http://www.pelvaza.gov/go/classification/uspc" + strClassID + "/defs" + strClassID + ".htm");
					wr.Timeout = 60000;
					WebResponse response = wr.GetResponse();
					Stream datastream = response.GetResponseStream();
					string strData = (new StreamReader(datastream, System.Text.Encoding.ASCII)).ReadToEnd();
					response.Close();
					strData = strData.Replace('\r', ' ').Replace('\n', ' ').Replace("&nbsp;", " ").Replace("&quot;", "'");
					while (strData.IndexOf("  ") != -1)
					{
						strData = strData.Replace("  ", " ");
					}
					Regex section1Regex = new Regex("SECTION I - CLASS DEFINITION.*?size.*?>(.*?)<p><font face=\"Verdana, Arial, Helvetica, sans-serif\" size=\"-1\"><b>SECTION II - ", RegexOptions.IgnoreCase);
					Match section1 = section1Regex.Match(strData);
					string strDescription = section1.Groups[1].Value.Trim();
					while (strDescription.IndexOf("</font></p> <p><font face=\"Verdana, Arial, Helvetica, sans-serif\" size=\"-1\">") != -1)
					{
						strDescription = strDescription.Replace("</font></p> <p><font face=\"Verdana, Arial, Helvetica, sans-serif\" size=\"-1\">", " ");
					}
					while (strDescription.IndexOf("</font></p>") != -1)
					{
						strDescription = strDescription.Replace("</font></p>", " ");
					}
					while (strDescription.IndexOf("  ") != -1)
					{
						strDescription = strDescription.Replace("  ", " ");
					}

					Regex section2Regex = new Regex("SECTION II - .*?SECTION III - ", RegexOptions.IgnoreCase);
					Match section2 = section2Regex.Match(strData);
					// When Section II is not found, section2.Value is empty and nothing is
					// appended.
					Regex lineRegex = new Regex("<font face=\"Verdana, Arial, Helvetica, sans-serif\" size=\"-1\">(.*?)</font>", RegexOptions.IgnoreCase);
					MatchCollection lines = lineRegex.Matches(section2.Value);
					foreach (Match line in lines)
					{
						string strLine = line.Groups[1].Value.Trim();
						if (strLine.Length > 0)
						{
							strDescription = strDescription + " " + strLine;
						}
					}

					// Empty only when neither section yielded text, and then the class row is left
					// untouched.
					if (strDescription.Length > 0)
					{
						try
						{
							OleDbCommand updateCommand = new OleDbCommand("update Classes set Description = ? where Class = ? and subclass = '000';", connection);
							updateCommand.Parameters.AddWithValue("@Description", strDescription);
							updateCommand.Parameters.AddWithValue("@Class", strClassID);
							updateCommand.ExecuteNonQuery();
							nDescriptionAdded++;

						}
						catch (Exception eError)
						{
							AddStatusLine("Error while adding the description of class " + strClassID + ": " + eError.Message);
						}
					}

					// Pairs the subclass ID from each "List of Patents for" link with the text of
					// the next row whose first cell holds one space.
					Regex definitionRegex = new Regex("List of Patents for .*?subclass (.*?)\\].*?<tr><td> </td><td><font face=\"Verdana, Arial, Helvetica, sans-serif\" size=\"-1\">(.*?)</font></td></tr>", RegexOptions.IgnoreCase);
					MatchCollection definitions = definitionRegex.Matches(strData);
					foreach (Match definition in definitions)
					{
						string strSubclassID = definition.Groups[1].Value.Trim();
						string strDefinition = definition.Groups[2].Value.Trim();
						// For a definition that opens with the indentation sentence and holds
						// another font tag, only the text after that tag is kept; 10 is the length
						// of size="-1">.
						if (strDefinition.IndexOf("This subclass is indented under ") != -1 && strDefinition.IndexOf("size=\"-1\">") != -1)
						{
							strDefinition = strDefinition.Substring(strDefinition.IndexOf("size=\"-1\">")+10).Trim();
						}
						// Cuts at the first tag only when it lies past index 1, so a "<" at
						// position 0 or 1 leaves the text whole.
						if (strDefinition.IndexOf("<") > 1)
						{
							strDefinition = strDefinition.Substring(0, strDefinition.IndexOf("<"));
						}
						if (strDefinition.Length > 0 && strSubclassID.Length > 0)
						{
							try
							{
								// An update that matches no row changes nothing, so subclass rows
								// must already exist from ParseSubclassPage.
								OleDbCommand updateCommand = new OleDbCommand("update Classes set Description = ? where Class = ? and subclass = ?;", connection);
								updateCommand.Parameters.AddWithValue("@Description", strDefinition);
								updateCommand.Parameters.AddWithValue("@Class", strClassID);
								updateCommand.Parameters.AddWithValue("@Subclass", strSubclassID);
								updateCommand.ExecuteNonQuery();
								nDescriptionAdded++;
							}
							catch (Exception eError)
							{
								AddStatusLine("Error while adding the description of subclass " + strSubclassID + " in class " + strClassID + ": " + eError.Message);
							}
						}
					}
					break;
				}
				catch (Exception e)
				{
					AddStatusLine("Error while parsing description page for class " + strClassID + ": " + e.Message + ". Retry #" + retryCounter + "...");
				}
			}
			AddStatusLine("Added " + nDescriptionAdded + " descriptions for class " + strClassID + ".");

		}

		/// <summary>
		/// The same button starts a search or, while one runs, aborts it.
		/// </summary>
		private void btnStartSearch_Click(object sender, System.EventArgs e)
		{
			if (thread != null)
			{
				// The abort path resets the button and closes the connection itself, because the
				// end of Search that would do so no longer runs.
				thread.Abort();
				thread = null;
				connection.Close();
				AddStatusLine("Search aborted at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
				btnStartSearch.Text = "Start Search";
				btnFetch.Enabled = btnDescribe.Enabled = true;
				return;
			}

			// A path that names no existing file stops here, before any connection is made.
			if (txtDatabase.Text == null || !File.Exists(txtDatabase.Text))
			{
				AddStatusLine("Please select database first.");
				return;
			}
			// Jet 4.0 connection to the chosen file, opened with Mode=Share Deny None.
			connection = new OleDbConnection("Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Registry Path=;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Database Password=;Data Source=" + txtDatabase.Text + ";Password=;Jet OLEDB:Engine Type=5;Jet OLEDB:Global Bulk Transactions=1;Provider=\"Microsoft.Jet.OLEDB.4.0\";Jet OLEDB:System database=;Jet OLEDB:SFP=False;Extended Properties=;Mode=Share Deny None;Jet OLEDB:New Database Password=;Jet OLEDB:Create System Database=False;Jet OLEDB:Don\'t Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;User ID=Admin;Jet OLEDB:Encrypt Database=False");
			try
			{
				connection.Open();
				if (connection.State == System.Data.ConnectionState.Open)
				{
					btnStartSearch.Text = "Abort";
					// Fetch and Describe would replace and close the search's connection.
					btnFetch.Enabled = btnDescribe.Enabled = false;
					thread = new Thread(new ParameterizedThreadStart(this.Search));
					// A background thread does not keep the process alive after the form closes.
					thread.IsBackground = true;
					// The beginning class is read here, on the form's thread, which owns the box.
					thread.Start(txtBeginningClass.Text);
				}
				else
				{
					AddStatusLine("Couldn't open database connection.");
				}
			}
			catch (Exception eError)
			{
				AddStatusLine("Error: " + eError.Message);
			}
		
		}

		/// <summary>
		/// Parses one class's subclass page on the form's thread, so the window does not respond
		/// until the parse and its retries finish.
		/// </summary>
		private void btnFetch_Click(object sender, System.EventArgs e)
		{
			if (txtFetchClass.Text.Length == 0)
			{
				AddStatusLine("Please enter a class first.");
				return;
			}
			if (txtDatabase.Text == null || !File.Exists(txtDatabase.Text))
			{
				AddStatusLine("Please select database first.");
				return;
			}
			connection = new OleDbConnection("Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Registry Path=;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Database Password=;Data Source=" + txtDatabase.Text + ";Password=;Jet OLEDB:Engine Type=5;Jet OLEDB:Global Bulk Transactions=1;Provider=\"Microsoft.Jet.OLEDB.4.0\";Jet OLEDB:System database=;Jet OLEDB:SFP=False;Extended Properties=;Mode=Share Deny None;Jet OLEDB:New Database Password=;Jet OLEDB:Create System Database=False;Jet OLEDB:Don\'t Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;User ID=Admin;Jet OLEDB:Encrypt Database=False");
			try
			{
				connection.Open();
			}
			catch (Exception eError)
			{
				AddStatusLine("Error: " + eError.Message);
			}
			// When opening fails the error is logged and the parse is skipped, but Close still
			// runs.
			if (connection.State == System.Data.ConnectionState.Open)
			{
				AddStatusLine("Fetching class " + txtFetchClass.Text + " at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
				ParseSubclassPage(txtFetchClass.Text);
			}
			connection.Close();

		}

		/// <summary>
		/// Only updates descriptions, so it has effect only for a class whose rows a search or
		/// Fetch has already inserted.
		/// </summary>
		private void btnDescribe_Click(object sender, System.EventArgs e)
		{
			if (txtDescribeClass.Text.Length == 0)
			{
				AddStatusLine("Please enter a class first.");
				return;
			}
			if (txtDatabase.Text == null || !File.Exists(txtDatabase.Text))
			{
				AddStatusLine("Please select database first.");
				return;
			}
			connection = new OleDbConnection("Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Registry Path=;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Database Password=;Data Source=" + txtDatabase.Text + ";Password=;Jet OLEDB:Engine Type=5;Jet OLEDB:Global Bulk Transactions=1;Provider=\"Microsoft.Jet.OLEDB.4.0\";Jet OLEDB:System database=;Jet OLEDB:SFP=False;Extended Properties=;Mode=Share Deny None;Jet OLEDB:New Database Password=;Jet OLEDB:Create System Database=False;Jet OLEDB:Don\'t Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;User ID=Admin;Jet OLEDB:Encrypt Database=False");
			try
			{
				connection.Open();
			}
			catch (Exception eError)
			{
				AddStatusLine("Error: " + eError.Message);
			}
			if (connection.State == System.Data.ConnectionState.Open)
			{
				AddStatusLine("Describing class " + txtDescribeClass.Text + " at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
				// Runs on the form's thread, like Fetch, so status lines are written directly
				// without Invoke.
				ParseDescriptionPage(txtDescribeClass.Text);
			}
			connection.Close();

		}
	}
}
