using System;
using System.Linq;

namespace Helpers.Compare
{
    /// <summary>
    /// Compares two trees by node Name, level by level and in order.
    /// </summary>
    public class TreeViewCompare
    {
        // Compare two tree views of same type
        private static bool CompareRecursiveTree(System.Windows.Forms.TreeNode tn1, System.Windows.Forms.TreeNode tn2)
        {
            // Only the shorter child list is walked, so extra children on either side do not
            // count. A node with no children matches any node.
            for (int i = 0, lim = Math.Min(tn1.Nodes.Count, tn2.Nodes.Count); i < lim; i++)
            {
                if (!tn1.Nodes[i].Name.Equals(tn2.Nodes[i].Name))
                {
                    return false;
                }
                else
                {
                    if (!CompareRecursiveTree(tn1.Nodes[i], tn2.Nodes[i]))
                    {
                        return false;
                    }
                }

            }
            return true;
        }

        public static bool CompareTreeViews(System.Windows.Forms.TreeView tv1, System.Windows.Forms.TreeView tv2)
        {
            // Extra root nodes are ignored the same way, so an empty TreeView equals any TreeView.
            for (int i = 0, lim = Math.Min(tv1.Nodes.Count, tv2.Nodes.Count); i < lim; i++)
            {
                if (!CompareRecursiveTree(tv1.Nodes[i], tv2.Nodes[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
