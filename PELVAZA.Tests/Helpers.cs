using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using PELVAZA_Classifier_Class_Library_NS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELVAZA_Tests
{
	/// <summary>
	/// What the tests share: a new database from the shipped schema, and the forms' private
	/// members, reached as their own handlers reach them.
	/// </summary>
	public static class Helpers
	{
		public const string		strDatabaseName = "Patent Classification Database.mdb";

		public static string Root()
		{
			string				strDirectory = AppDomain.CurrentDomain.BaseDirectory;

			while (! File.Exists(Path.Combine(strDirectory, "Patent Classification Database.sql")))
			{
				strDirectory = Path.GetDirectoryName(strDirectory.TrimEnd('/'));
			}

			return strDirectory;
		}

		/// <summary>
		/// Makes a new working directory holding an empty database, as the README makes one, and
		/// moves into it, so that files the programs write land there.
		/// </summary>
		public static string NewDatabase()
		{
			string				strDirectory = Path.Combine(Path.GetTempPath(), "pelvaza-" + Guid.NewGuid().ToString("N"));
			string				strDatabase = Path.Combine(strDirectory, strDatabaseName);

			Directory.CreateDirectory(strDirectory);
			Environment.CurrentDirectory = strDirectory;
			Execute(strDatabase, File.ReadAllText(Path.Combine(Root(), "Patent Classification Database.sql")));
			return strDatabase;
		}

		public static void Execute(string strDatabase, string strSQL)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + strDatabase))
			{
				connection.Open();
				new SqliteCommand(strSQL, connection).ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Rows of a query, each column as text ("" for null).
		/// </summary>
		public static List<string> Rows(string strDatabase, string strSQL)
		{
			List<string>		listRows = new List<string>();

			using (SqliteConnection connection = new SqliteConnection("Data Source=" + strDatabase))
			{
				connection.Open();
				SqliteDataReader	reader = new SqliteCommand(strSQL, connection).ExecuteReader();

				while (reader.Read())
				{
					string[]			astrColumns = new string[reader.FieldCount];

					for (int i = 0; i < reader.FieldCount; i ++)
					{
						astrColumns[i] = reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString();
					}

					listRows.Add(string.Join("|", astrColumns));
				}

				reader.Close();
			}

			return listRows;
		}

		/// <summary>
		/// The given columns of one class's or subclass's row.
		/// </summary>
		public static string Row(string strDatabase, string strClass, string strSubclass, string strColumns)
		{
			return string.Join(";", Rows(strDatabase, "select " + strColumns + " from Classes where Class = '" + strClass + "' and Subclass = '" + strSubclass + "';"));
		}

		/// <summary>
		/// Both builders' rule: the sample's class rows (Subclass strClassSubclass), and subclasses
		/// 1 (level 0) under the class, 2 (1) under 1, 3 (2) under 2, 4 (1) under 1, 5 (0) under
		/// the class.
		/// </summary>
		public static void AssertClassesAndParentsAlongIndentLevels(string strDatabase, string strClassSubclass)
		{
			Assert.Equal(new[] { "101|PRINTING|0|-1", "102|AMMUNITION AND EXPLOSIVES|0|-1", "104|RAILWAYS|0|-1" }, Rows(strDatabase, "select Class, Title, Parent, IndentLevel from Classes where Subclass = '" + strClassSubclass + "' order by Class;"));
			string				strClassID = Row(strDatabase, "101", strClassSubclass, "ID");
			Assert.Equal(strClassID + "|0", Row(strDatabase, "101", "1", "Parent, IndentLevel"));
			Assert.Equal(Row(strDatabase, "101", "1", "ID") + "|1", Row(strDatabase, "101", "2", "Parent, IndentLevel"));
			Assert.Equal(Row(strDatabase, "101", "2", "ID") + "|2", Row(strDatabase, "101", "3", "Parent, IndentLevel"));
			Assert.Equal(Row(strDatabase, "101", "1", "ID") + "|1", Row(strDatabase, "101", "4", "Parent, IndentLevel"));
			Assert.Equal(strClassID + "|0|PLATEN PRESSES", Row(strDatabase, "101", "5", "Parent, IndentLevel, Title"));
		}

		/// <summary>
		/// Fills the database in the working directory as ZenmeDex does, with one crawl of the
		/// stand-in site.
		/// </summary>
		public static void Crawl()
		{
			PELVAZA_Classifier_Builder_Service_Configurator_Dialog dialog = new PELVAZA_Classifier_Builder_Service_Configurator_Dialog(Environment.CurrentDirectory);

			dialog.Show();
			Click(dialog, "btnStart_Click");
			Assert.True(WaitUntil(() => ((Button)Get(dialog, "btnStart")).Enabled));
			dialog.Close();
		}

		public static object Get(object objectForm, string strField)
		{
			return objectForm.GetType().GetField(strField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(objectForm);
		}

		public static object Call(object objectForm, string strMethod, params object[] aobjectArguments)
		{
			return objectForm.GetType().GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(objectForm, aobjectArguments);
		}

		/// <summary>
		/// Clicks a button through its form's own handler.
		/// </summary>
		public static void Click(object objectForm, string strHandler)
		{
			Call(objectForm, strHandler, objectForm, EventArgs.Empty);
		}

		/// <summary>
		/// Waits, up to a minute, with the forms' messages handled meanwhile, as a running program's.
		/// </summary>
		public static bool WaitUntil(Func<bool> condition)
		{
			for (int i = 0; i < 600 && ! condition(); i ++)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}

			return condition();
		}
	}
}
