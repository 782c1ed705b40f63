using System;
using System.Collections;
using System.Windows.Forms;

namespace PELVAZA_Classifier_Class_Library_NS
{
	/// <summary>
	/// One row of the Classes table: a class (Subclass "") or one of its subclasses.
	/// </summary>
	public class PatentClass
	{
		public int			iID;
		public int			iParent;
		public string		strClass;
		public string		strSubclass;
		public string		strTitle;
		public string		strDescription;
		// Made when the entry is first shown, by PELVAZA_Classifier_Loader_Class.InsertNodeUpward.
		public TreeNode		treeNode = null;
		// The entries whose Parent is this row's ID, in table order.
		public ArrayList	arrayChildren = new ArrayList();
	}
}
