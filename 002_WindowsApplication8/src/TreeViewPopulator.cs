using System.Windows.Forms;


namespace WindowsApplication8
{
	/// <summary>
	/// An indexed tree node is used to encapsulate a tree 
	/// node with its associated database table index
	/// </summary>
	public class IndexedTreeNode : TreeNode 
	{
		public int tableIndex;
		public bool isDBItem;
		public bool isReportItem;
		public bool isUserItem;
		public bool isUserGroupItem;

		public IndexedTreeNode(string nodeText, int index, bool isFromDb) : base(nodeText)
        {
            tableIndex = index;
			isDBItem = isFromDb;
			isReportItem = false;
			isUserItem=false;
			isUserGroupItem=false;
        }
	}

	/// <summary>
	/// Create a treeview from a datatable.  The datatable is defined with a heiarchical relationship
	/// through a parent and child columns.  To create the tree, start at the root node, which has -1
	/// in the parent column.  Start by assigning all records with a parent column equal to -1 in the
	/// dataset to the treenodes beneath sthe root noot who's text value is in the "text" column.  Then, 
	/// take the "child" column -- which has an integer value, and use that value as thee parent column
	/// id in the database.  Recursively repeat the process
	/// </summary>
	public class PopulateTreeFromDataset
	{
		// Given a datatable and associated parent / child / root node descriptions,
		// build a new treeview to reflect the tree structure rooted by the root text string, and return it
		public static TreeView Populate(string rootNodeText, System.Data.DataTable inDataTable, string nameOfParentColumn,
			string nameOfKeyColumn, string nameOfTextColumn)
		{
			TreeView externalTree = new TreeView();

			// Root is not a database item; its -1 key matches top-level rows.
			IndexedTreeNode rootNode = new IndexedTreeNode(rootNodeText,-1,false);
		
			rootNode.tableIndex = -1;

			BuildTreeNodes(rootNode, externalTree, nameOfParentColumn , nameOfKeyColumn, inDataTable, nameOfTextColumn);
			externalTree.Nodes.Add(rootNode);

			return externalTree;
		}

		public static void _deleted(TreeView externalTree, IndexedTreeNode inRootNode, System.Data.DataTable inDataTable, string nameOfParentColumn,
			string nameOfKeyColumn, string nameOfTextColumn)
		{}

		// Given a datatable and associated parent / child / root node descriptions,
		// populate the given treeview and node according 
		public static void Populate(TreeView externalTree, IndexedTreeNode inRootNode, System.Data.DataTable inDataTable, string nameOfParentColumn,
			string nameOfKeyColumn, string nameOfTextColumn)
		{   
			// Forcing -1 makes the given node stand for the root, so only rows whose parent column
			// is -1 attach directly under it, whatever index it carried before.
			inRootNode.tableIndex = -1;

			BuildTreeNodes(inRootNode, externalTree, nameOfParentColumn , nameOfKeyColumn, inDataTable, nameOfTextColumn);
		}

		// Recursive routine to iterate through the DataTable 
		// and add all it's nodes to the tree
		private static void BuildTreeNodes(IndexedTreeNode baseNode, TreeView treeView,
			string parentColumn, string keyColumn, System.Data.DataTable table, string textColumn )
		{
			

			// Every level rescans the whole table, so building n nodes costs about n squared row
			// checks; children appear in table row order.
			foreach (System.Data.DataRow row in table.Rows)
			{
				// The casts to int throw if the column holds DBNull or a non-int type; -1 as
				// parent marks a top-level record. A row whose parent chain loops back on itself
				// recurses until the stack overflows.
				if ((int)( row[parentColumn] ) == baseNode.tableIndex)
				{
					IndexedTreeNode childNode = new IndexedTreeNode((string)row[textColumn],
						(int)row[keyColumn],true);

					// Both image indexes are set so the node keeps the same icon when selected.
					childNode.SelectedImageIndex = 6;
					childNode.ImageIndex = 6;
					// The child is attached before recursing, so its own children are added
					// beneath it already in place.
					baseNode.Nodes.Add(childNode);

					BuildTreeNodes(childNode, treeView, parentColumn, keyColumn, table,  textColumn);
				}
			}
		}
	}
}
