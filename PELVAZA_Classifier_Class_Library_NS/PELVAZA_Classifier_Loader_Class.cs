using System;
using System.Collections;
using System.Data.OleDb;
using System.Windows.Forms;

namespace PELVAZA_Classifier_Class_Library_NS
{
	/// <summary>
	/// Reads the Classes table for the explorer. Load runs on the host's thread of choice; the host
	/// polls iRowsRead of iTotalRows and reads bSuccess when it ends.
	/// </summary>
	public class PELVAZA_Classifier_Loader_Class
	{
		// Key "Class" for a class row, "Class/Subclass" for a subclass row.
		public Hashtable	hashClasses = new Hashtable();
		// One node per class row, in class order.
		public ArrayList	arrayTreeNodes = new ArrayList();
		public bool			bSuccess = false;
		public int			iTotalRows = 0;
		public int			iRowsRead = 0;
		private string		strDatabase;
		private Hashtable	hashIDs = new Hashtable();

		public PELVAZA_Classifier_Loader_Class(string strDatabase)
		{
			this.strDatabase = strDatabase;
		}

		public void Load()
		{
			ArrayList			arrayRows = new ArrayList();

			try
			{
				OleDbConnection		connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strDatabase + ";User Id=Admin;Password=;");
				connection.Open();

				iTotalRows = int.Parse(new OleDbCommand("select count(*) from Classes;", connection).ExecuteScalar().ToString());

				OleDbDataReader		reader = new OleDbCommand("select ID, Parent, Class, Subclass, Title, Description from Classes order by Class, ID;", connection).ExecuteReader();

				while (reader.Read())
				{
					PatentClass			patentClass = new PatentClass();

					patentClass.iID = reader.GetInt32(0);
					patentClass.iParent = reader.GetInt32(1);
					patentClass.strClass = reader.GetString(2);
					patentClass.strSubclass = reader.GetString(3);
					patentClass.strTitle = reader.GetString(4);
					patentClass.strDescription = reader.GetString(5);

					hashClasses[Key(patentClass.strClass, patentClass.strSubclass)] = patentClass;
					hashIDs[patentClass.iID] = patentClass;
					arrayRows.Add(patentClass);
					iRowsRead ++;
				}

				reader.Close();
				connection.Close();
			}
			catch (Exception)
			{
				return;
			}

			// Each row is linked to the row whose ID is its Parent; class rows have none.
			foreach (PatentClass patentClass in arrayRows)
			{
				PatentClass			parent = (PatentClass)hashIDs[patentClass.iParent];

				if (parent != null)
				{
					parent.arrayChildren.Add(patentClass);
				}
			}

			foreach (PatentClass patentClass in arrayRows)
			{
				if (patentClass.strSubclass == "")
				{
					InsertNodeUpward(patentClass);
					arrayTreeNodes.Add(patentClass.treeNode);
				}
			}

			bSuccess = true;
		}

		private static string Key(string strClass, string strSubclass)
		{
			return strClass + (strSubclass == "" ? "" : "/" + strSubclass);
		}

		public void InsertNodeUpward(string strClass, string strSubclass)
		{
			PatentClass			patentClass = (PatentClass)hashClasses[Key(strClass, strSubclass)];

			if (patentClass != null)
			{
				InsertNodeUpward(patentClass);
			}
		}

		/// <summary>
		/// Gives the entry its node, holding nodes for its direct children so that it can be expanded,
		/// and hangs it under its parent's node, and so on up to the class node.
		/// </summary>
		private void InsertNodeUpward(PatentClass patentClass)
		{
			PatentClass			parent = (PatentClass)hashIDs[patentClass.iParent];

			if (patentClass.treeNode == null)
			{
				patentClass.treeNode = new TreeNode(Key(patentClass.strClass, patentClass.strSubclass) + ": " + patentClass.strTitle);
			}

			foreach (PatentClass child in patentClass.arrayChildren)
			{
				if (child.treeNode == null)
				{
					child.treeNode = new TreeNode(Key(child.strClass, child.strSubclass) + ": " + child.strTitle);
				}

				if (child.treeNode.Parent == null)
				{
					patentClass.treeNode.Nodes.Add(child.treeNode);
				}
			}

			if (parent != null)
			{
				InsertNodeUpward(parent);
			}
		}
	}
}
