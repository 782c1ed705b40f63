/*
 * Crawls a classification web site on a background thread and stores the classes, subclasses and
 * descriptions it finds in an OLE DB database. BeginSearch starts Search on a new thread. Search
 * reads the class list through ParseClassPage, then runs ParseSubclassPage and
 * ParseDescriptionPage for each class in that order, since the description pass looks for the
 * ClassDates row the subclass pass writes. Progress and warnings go to queueOutputMessages as
 * strings, and the public counters and bComplete expose progress to other threads. Each page fetch
 * is tried up to five times, and a stored Last-Modified header lets unchanged pages be skipped
 * unless bOverrideFreshness is set.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PELVAZA_Classifier_Class_Library_NS
{
	public class PELVAZA_Classifier_Builder_Class
	{
		/// <summary>
		/// Wrapped with Queue.Synchronized, so enqueuing from the worker and reading from another
		/// thread are serialized.
		/// </summary>
		public Queue		queueOutputMessages = Queue.Synchronized(new Queue());
		/// <summary>
		/// Class ID at which indexing starts; an empty string takes every class on the list page.
		/// </summary>
		public string		strBeginningClass = "";
		/// <summary>
		/// When true, pages are reparsed even if their Last-Modified header matches the stored one.
		/// </summary>
		public bool			bOverrideFreshness = false;
		public Thread		thread = null;
		/// <summary>
		/// True when no search is running: cleared by BeginSearch and set again at the end of
		/// Search or by AbortSearch.
		/// </summary>
		public bool			bComplete = true;
		/// <summary>
		/// Counts every class matched on the list page before filtering by strBeginningClass, so it
		/// can exceed the number actually processed.
		/// </summary>
		public int			iTotalClasses = 0;
		/// <summary>
		/// 1-based position of the class being processed in the list Search walks; reset to 0 at
		/// start and on abort.
		/// </summary>
		public int			iCurrentClass = 0;
		public string		strCurrentClass = "";
		/// <summary>
		/// Group 1 captures exactly three characters of a class ID, and group 2 the title from the
		/// next size="-1" font cell.
		/// </summary>
		private Regex		regexClasses = new Regex(@"size=""-1"">(...)</font>.*?size=""-1"">(.*?)</font></td>", RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Matches one subclass table row, with group 1 the title after the closing big tag; the
		/// row text is then searched by the next two patterns.
		/// </summary>
		private Regex		regexSubclasses = new Regex(@"<tr valign.*?class=""Sub.*?</big> (.*?)<.*?</tr>", RegexOptions.Multiline | RegexOptions.Compiled);
		private Regex		regexSubclassID = new Regex(@"List of Patents for class .*? subclass (.*?)\]", RegexOptions.Multiline | RegexOptions.Compiled);
		private Regex		regexSubclassIndent = new Regex(@"indent level is (.*?)""", RegexOptions.Multiline | RegexOptions.Compiled);
		private Regex		regexClassDescription = new Regex("SECTION I - CLASS DEFINITION.*?size.*?>(.*?)<b>(?:SECTION II|SUBCLASSES)", RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Spans the notes section, from the SECTION II heading to the SECTION III heading.
		/// </summary>
		private Regex		regexClassDescriptionNotes = new Regex(@"SECTION II - .*?SECTION III - ", RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Each font block inside the notes section is one note appended to the class description.
		/// </summary>
		private Regex		regexClassDescriptionNoteSet = new Regex(@"<font face=""Verdana, Arial, Helvetica, sans-serif"" size=""-1"">(.*?)</font>", RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Pairs a subclass ID with the first description cell that follows it.
		/// </summary>
		private Regex		regexSubclassDescriptions = new Regex(@"List of Patents for .*?subclass (.*?)\].*?<tr><td> </td><td><font face=""Verdana, Arial, Helvetica, sans-serif"" size=""-1"">(.*?)</font></td></tr>", RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Lazy, so it matches a single tag rather than everything from the first &lt; to the last
		/// &gt;.
		/// </summary>
		private Regex		regexHTML = new Regex("<.*?>", RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Set by BeginSearch, used by the worker and closed at the end of Search or by
		/// AbortSearch.
		/// </summary>
		private OleDbConnection connection;

		/// <summary>
		/// Starts a search only when thread is null; a call while one runs is ignored. The
		/// background flag lets the process exit without waiting for the worker.
		/// </summary>
		public void BeginSearch(string strBeginningClass, bool bOverrideFreshness, OleDbConnection connection)
		{
			if (thread == null)
			{
				this.strBeginningClass = strBeginningClass;
				this.connection = connection;
				this.bOverrideFreshness = bOverrideFreshness;
				bComplete = false;
				thread = new Thread(new ThreadStart(this.Search));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		public void AbortSearch()
		{
			// The thread is aborted wherever it stands, a blocked network read included.
			if ((thread != null) && thread.IsAlive)
			{
				thread.Abort();
			}
			// Clearing thread lets BeginSearch start again. BeginSearch does not open the
			// connection it is given, so the caller must reopen it first.
			thread = null;
			iCurrentClass = 0;
			strCurrentClass = "";

			if ((connection != null) && (connection.State == System.Data.ConnectionState.Open))
			{
				connection.Close();
			}
			
			bComplete = true;
		}

		/// <summary>
		/// OLE DB binds parameters by position, not by name, so each value fills the next ? in
		/// strSQL in the order given.
		/// </summary>
		private static OleDbCommand CreateCommand(string strSQL, OleDbConnection connection, params object[] aobjectParameters)
		{
			OleDbCommand		command = new OleDbCommand(strSQL, connection);

			foreach (object objectParameter in aobjectParameters)
			{
				command.Parameters.Add(new OleDbParameter("?", objectParameter));
			}

			return command;
		}

		private void Search()
		{
			ArrayList			arrayListClasses;

			queueOutputMessages.Enqueue("Search started at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
			arrayListClasses = ParseClassPage(strBeginningClass, connection);

			iCurrentClass = 0;

			foreach (string strClass in arrayListClasses)
			{
				iCurrentClass ++;
				strCurrentClass = strClass;

				ParseSubclassPage(strClass, bOverrideFreshness, connection);
				ParseDescriptionPage(strClass, connection);
			}

			queueOutputMessages.Enqueue("Search completed at " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
			strCurrentClass = "";

			if (connection.State == System.Data.ConnectionState.Open)
			{
				connection.Close();
			}

			// The thread reference is cleared only once this run's connection is closed, so a new
			// run begun by BeginSearch keeps its own.
			thread = null;
			bComplete = true;
		}

		/// <summary>
		/// Returns class IDs in page order from strBeginningClass onward. For IDs 001, 002, 003 and
		/// a start of 002, bDoAdd turns true at 002, so 002 and 003 are returned; a start not on
		/// the page returns nothing.
		/// </summary>
		public ArrayList ParseClassPage(string strBeginningClass, OleDbConnection connection)
		{
			ArrayList				arrayListClasses = new ArrayList();
			string					strSource;
			WebRequest				request;
			WebResponse				response;
			Stream					objStream;
			MatchCollection			collectionMatches;
			bool					bDoAdd = strBeginningClass.Length > 0 ? false : true;

			// Up to five attempts: an exception reaches the continue, and a full pass reaches the
			// break.
			for (int i = 1; i <= 5; i ++)
			{
				try
				{
					request = WebRequest.Create(@"http://www.pelvaza.gov/go/classification/selectnumwithtitle.htm");
					request.Timeout = 60000;
					response = request.GetResponse();
					objStream = response.GetResponseStream();
					strSource = (new StreamReader(objStream, Encoding.ASCII)).ReadToEnd();
					response.Close();
					// Line breaks become spaces because the patterns are not Singleline, so their
					// dots could not otherwise cross what were lines.
					strSource = strSource.Replace("\r", " ").Replace("\n", " ").Replace("&nbsp;", " ").Replace("&quot;", "'");

					// Each pass halves runs of spaces, so five spaces become three, then two, then
					// one.
					while (strSource.IndexOf("  ") != -1)
					{
						strSource = strSource.Replace("  ", " ");
					}

					collectionMatches = regexClasses.Matches(strSource);
					iTotalClasses = collectionMatches.Count;

					foreach (Match match in collectionMatches)
					{
						string				strID = match.Groups[1].Value.Trim();
						string				strTitle = match.Groups[2].Value.Trim();
						int					iCount;

						// The flag flips before the add test, so the starting class itself is
						// included.
						if ((! bDoAdd) && (strID == strBeginningClass))
						{
							bDoAdd = true;
						}

						if (bDoAdd)
						{
							try
							{
								// Insert the class row only once. Database errors are reported, and
								// the class is still returned for the subclass and description
								// passes.
								iCount = int.Parse(CreateCommand("select count(*) from Classes where Class = ? and subclass = '';", connection, strID).ExecuteScalar().ToString());

								if (iCount == 0)
								{
									// Class rows use an empty Subclass, Parent 0 and IndentLevel
									// -1; the later passes find the class row by that empty
									// Subclass.
									CreateCommand("insert into Classes (Class, Subclass, Title, Parent, IndentLevel, Description) values (?, '', ?, 0, -1, '');", connection, strID, strTitle).ExecuteNonQuery();
								}
							}
							catch (Exception exception)
							{
								queueOutputMessages.Enqueue("Warning: Couldn't add class " + strID + ": " + exception.Message);
							}

							arrayListClasses.Add(strID);
						}
					}
				}
				catch (Exception exception)
				{
					queueOutputMessages.Enqueue("Error while parsing class page: " + exception.Message + ". Retry #" + i + "...");
					continue;
				}

				break;
			}

			queueOutputMessages.Enqueue("Indexed " + arrayListClasses.Count + " classes.");
			return arrayListClasses;
		}

		/// <summary>
		/// Rebuilds one class's subclass rows from its schedule page and links each row to a parent
		/// by indent level. stackTrack holds the record ID of the latest row at each depth, so a
		/// row at indent n takes the top ID once the stack is cut to n entries.
		/// </summary>
		public void ParseSubclassPage(string strClassID, bool bOverrideFreshness, OleDbConnection connection)
		{
			int					iSubclassesFetched = 0;
			Stack				stackTrack = new Stack();
			// Stays -1 when the class row can't be read, and top-level subclasses then get Parent
			// -1.
			int					iClassRecordID = -1;

			try
			{
				iClassRecordID = int.Parse(CreateCommand("select ID from Classes where Class = ? and Subclass = '';", connection, strClassID).ExecuteScalar().ToString());
			}
			catch (Exception)
			{
			}

			for (int i = 1; i <= 5; i ++)
			{
				try
				{
					// The response is taken before the freshness check so its Last-Modified header
					// can be compared; the body is read only when the page is parsed.
					WebRequest				request	= WebRequest.Create(@"http://www.pelvaza.gov/go/classification/uspc" + strClassID.ToLower() + @"/sched" + strClassID.ToLower() + ".htm");
					request.Timeout = 60000;
					WebResponse				response = request.GetResponse();
					bool					bGoodToGo = true;

					if (! bOverrideFreshness)
					{
						OleDbDataReader			objOleDbDataReader = CreateCommand("select SubclassesLastModified from ClassDates where Class = ?;", connection, strClassID).ExecuteReader();

						if (objOleDbDataReader.Read())
						{
							string				strTimestamp = objOleDbDataReader.GetString(0);

							objOleDbDataReader.Close();

							// Plain string equality is the only freshness test, so any difference
							// in the header triggers a reparse.
							if (strTimestamp == response.Headers["Last-Modified"])
							{
								queueOutputMessages.Enqueue("Skipping Subclasses update for class " + strClassID + " (has not been updated since last parsed.)");
								bGoodToGo = false;
								response.Close();
							}
						}													
						else
						{
							objOleDbDataReader.Close();
						}
					}

					if (bGoodToGo)
					{
						Stream					objStream;
						string					strSource;
						MatchCollection			collectionMatches;

						// The date row and the subclass rows are cleared before parsing. A failure
						// partway through leaves no date row and only some subclass rows, and the
						// retry redoes the whole page.
						CreateCommand("delete from ClassDates where Class = ?;", connection, strClassID).ExecuteNonQuery();
						CreateCommand("delete from Classes where Class = ? and Subclass <> '';", connection, strClassID).ExecuteNonQuery();

						objStream = response.GetResponseStream();
						strSource = (new StreamReader(objStream, Encoding.ASCII)).ReadToEnd();
						response.Close();
						strSource = strSource.Replace("\r", " ").Replace("\n", " ").Replace("&nbsp;", " ").Replace("&quot;", "'");

						while (strSource.IndexOf("  ") != -1)
						{
							strSource = strSource.Replace("  ", " ");
						}

						collectionMatches = regexSubclasses.Matches(strSource);

						foreach (Match match in collectionMatches)
						{
							string				strTitle = match.Groups[1].Value.Trim();
							string				strID = "";
							int					iIndentLevel = 0;
							int					iParent = 0;
							Match				matchPart;

							// Only this row's text is searched, so the ID and indent belong to
							// this row.
							matchPart = regexSubclassID.Match(match.Value);

							if (matchPart.Success)
							{
								strID = matchPart.Groups[1].Value;
							}
							else
							{
								int					iCount;

								try
								{
									// Rows without an ID are named Unnumbered1, Unnumbered2 and so
									// on, counted from this class's rows, which the delete above
									// limits to this run.
									iCount = int.Parse(CreateCommand("select count(*) from Classes where Class = ? and Subclass like 'Unnumbered%';", connection, strClassID).ExecuteScalar().ToString());
									strID = "Unnumbered" + (iCount + 1);
								}
								catch (Exception)
								{
									queueOutputMessages.Enqueue("Warning: Couldn't formulate class number for unnumbered subclass in " + strClassID + ".");
								}
							}

							matchPart = regexSubclassIndent.Match(match.Value);

							if (matchPart.Success)
							{
								string				strIndentLevel = matchPart.Groups[1].Value.Trim();
								
								// An empty indent capture leaves the level at 0.
								if (strIndentLevel.Length > 0)
								{
									iIndentLevel = int.Parse(strIndentLevel);
								}
							}
							else
							{
								iIndentLevel = 0;
							}

							// Indent 0 rows hang off the class row and restart the chain of
							// parents.
							if (iIndentLevel == 0)
							{
								iParent = iClassRecordID;
								stackTrack.Clear();
							}
							else
							{
								// After rows at indents 0, 1 and 2, the stack holds three IDs; a
								// new row at indent 1 pops it to one entry and takes the indent 0
								// row's ID as its parent.
								while (iIndentLevel < stackTrack.Count)
								{
									stackTrack.Pop();
								}

								// A jump of more than one level, such as indent 3 with two
								// entries, only warns and leaves iParent at 0.
								if (stackTrack.Count < iIndentLevel)
								{
									queueOutputMessages.Enqueue("Warning: Encountered a stack problem with class " + strClassID + " " + strID + ".");
								}
								else
								{
									iParent = (int)stackTrack.Peek();
								}
							}
							
							try
							{
								int				iCount = int.Parse(CreateCommand("select count(*) from Classes where Class = ? and Subclass = ?;", connection, strClassID, strID).ExecuteScalar().ToString());

								if (iCount == 0)
								{	
									CreateCommand("insert into Classes (Class, Subclass, Title, Parent, IndentLevel, Description) values (?, ?, ?, ?, ?, '');", connection, strClassID, strID, strTitle, iParent, iIndentLevel).ExecuteNonQuery();
								}

								// Counted even when the row already existed and no insert ran.
								iSubclassesFetched++;
							}
							catch (Exception exception)
							{
								queueOutputMessages.Enqueue("Warning: Couldn't add subclass " + strID + " in class " + strClassID + ": " + exception.Message);
							}

							try
							{
								// The ID is read back rather than taken from the insert, so an
								// existing row works too. On failure -2 is pushed so the depth
								// stays in step, and that row's children get Parent -2.
								int				iRecordID = int.Parse(CreateCommand("select ID from Classes where Class = ? and Subclass = ?;", connection, strClassID, strID).ExecuteScalar().ToString());

								stackTrack.Push(iRecordID);
							}
							catch (Exception)
							{
								stackTrack.Push(-2);
							}
						}

						// The date is recorded once the whole page is parsed. A missing Last-Modified
						// header is stored as an empty string. It can then match a later response only
						// if that response also has a header equal to an empty string.
						CreateCommand("insert into ClassDates (Class, SubclassesLastModified, DescriptionsLastModified) values (?, ?, '');", connection, strClassID, response.Headers["Last-Modified"] ?? "").ExecuteNonQuery();
						queueOutputMessages.Enqueue("Added " + iSubclassesFetched + " subclasses in class " + strClassID + ".");
					}
				}
				catch (Exception exception)
				{
					queueOutputMessages.Enqueue("Error while parsing page for subclass " + strClassID + ": " + exception.Message + ". Retry #" + i + "...");
					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Writes the class description to the class row and each subclass description to its row,
		/// both from one definitions page. The freshness check reads the bOverrideFreshness field
		/// set by BeginSearch.
		/// </summary>
		public void ParseDescriptionPage(string strClassID, OleDbConnection connection)
		{
			int						iDescriptionsFetched = 0;

			for (int i = 1; i <= 5; i ++)
			{
				try
				{
					WebRequest				request	= WebRequest.Create(@"http://www.pelvaza.gov/go/classification/uspc" + strClassID.ToLower() + @"/defs" + strClassID.ToLower() + ".htm");
					request.Timeout = 60000;
					WebResponse				response = request.GetResponse();
					bool					bGoodToGo = true;

					if (! bOverrideFreshness)
					{
						OleDbDataReader			objOleDbDataReader = CreateCommand("select DescriptionsLastModified from ClassDates where Class = ?;", connection, strClassID).ExecuteReader();

						// No ClassDates row means the subclass pass has not finished for this
						// class, so descriptions are not tried; with bOverrideFreshness set, this
						// check is skipped.
						if (! objOleDbDataReader.Read())
						{
							queueOutputMessages.Enqueue("Can't update descriptions for class " + strClassID + ": subclasses haven't been fetched.");
							objOleDbDataReader.Close();
							bGoodToGo = false;
							response.Close();
						}
						else
						{							
							string				strTimestamp = objOleDbDataReader.GetString(0);

							objOleDbDataReader.Close();

							if (strTimestamp == response.Headers["Last-Modified"])
							{
								queueOutputMessages.Enqueue("Skipping Descriptions update for class " + strClassID + " (has not been updated since last parsed.)");
								bGoodToGo = false;
								response.Close();
							}
						}													
					}

					if (bGoodToGo)
					{
						Stream					objStream;
						string					strSource;
						Match					match;
						string					strDescription;
						Match					matchSection;
						MatchCollection			collectionMatches;

						objStream = response.GetResponseStream();
						strSource = (new StreamReader(objStream, Encoding.ASCII)).ReadToEnd();
						response.Close();
						strSource = strSource.Replace("\r", " ").Replace("\n", " ").Replace("&nbsp;", " ").Replace("&quot;", "'");

						while (strSource.IndexOf("  ") != -1)
						{
							strSource = strSource.Replace("  ", " ");
						}

						match = regexClassDescription.Match(strSource);
						// With no definition section found, Groups[1] is empty, and a class
						// description is written only if notes add text.
						strDescription = match.Groups[1].Value.Trim();

						// Each pass replaces every copy of the first tag found with a space until
						// none is left.
						while (regexHTML.IsMatch(strDescription))
						{
							strDescription = strDescription.Replace(regexHTML.Match(strDescription).Value, " ");
						}

						while (strDescription.IndexOf("  ") != -1)
						{
							strDescription = strDescription.Replace("  ", " ");
						}

						// When the notes section is missing, matchSection.Value is empty, and no
						// notes are appended.
						matchSection = regexClassDescriptionNotes.Match(strSource);
						collectionMatches = regexClassDescriptionNoteSet.Matches(matchSection.Value);

						foreach (Match matchNote in collectionMatches)
						{
							string				strNote = matchNote.Groups[1].Value.Trim();
							
							if (strNote.Length > 0)
							{
								strDescription = strDescription + " " + strNote;
							}
						}

						if (strDescription.Length > 0)
						{
							try
							{
								CreateCommand("update Classes set Description = ? where Class = ? and subclass = '';", connection, strDescription, strClassID).ExecuteNonQuery();
								iDescriptionsFetched++;
							}
							catch (Exception exception)
							{
								queueOutputMessages.Enqueue("Warning: Couldn't add the description of class " + strClassID + ": " + exception.Message);
							}
						}

						collectionMatches = regexSubclassDescriptions.Matches(strSource);

						foreach (Match matchSubclassDescription in collectionMatches)
						{
							string				strSubclass = matchSubclassDescription.Groups[1].Value.Trim();
							string				strSubclassDescription = matchSubclassDescription.Groups[2].Value.Trim();

							// Text that starts with an indent note is taken from after the next
							// size="-1"> marker; the +10 is that marker's length.
							if (strSubclassDescription.IndexOf("This subclass is indented under ") != -1 && strSubclassDescription.IndexOf("size=\"-1\">") != -1)
							{
								strSubclassDescription = strSubclassDescription.Substring(strSubclassDescription.IndexOf("size=\"-1\">") + 10).Trim();
							}

							// Cuts at the first tag only when it starts after position 1. For
							// example "ab<br>" becomes "ab", while text with a tag at 0 or 1 is
							// kept whole.
							if (strSubclassDescription.IndexOf("<") > 1)
							{
								strSubclassDescription = strSubclassDescription.Substring(0, strSubclassDescription.IndexOf("<"));
							}

							if ((strSubclassDescription.Length > 0) && (strSubclass.Length > 0))
							{
								try
								{
									// The subclass row must exist from ParseSubclassPage. If it
									// doesn't, the update changes nothing but still counts.
									CreateCommand("update Classes set Description = ? where Class = ? and subclass = ?;", connection, strSubclassDescription, strClassID, strSubclass).ExecuteNonQuery();
									iDescriptionsFetched++;
								}
								catch (Exception exception)
								{
									queueOutputMessages.Enqueue("Warning: Couldn't add the description of subclass " + strSubclass + " in class " + strClassID + ": " + exception.Message);
								}
							}
						}

						// The timestamp is recorded once the whole page is parsed, so a retry after a
						// failure does not take the page as unchanged.
						CreateCommand("update ClassDates set DescriptionsLastModified = ? where Class = ?;", connection, response.Headers["Last-Modified"] ?? "", strClassID).ExecuteNonQuery();
						queueOutputMessages.Enqueue("Added " + iDescriptionsFetched + " descriptions for class " + strClassID + ".");
					}
				}
				catch (Exception exception)
				{
					queueOutputMessages.Enqueue("Error while parsing description page for class " + strClassID + ": " + exception.Message + ". Retry #" + i + "...");
					continue;
				}

				break;
			}
		}
	}
}
