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
            // Child lists of different length differ; otherwise each pair is compared in order.
            if (tn1.Nodes.Count != tn2.Nodes.Count)
                return false;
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
            // Root lists are compared the same way as child lists: count, Name, then the subtree.
            if (tv1.Nodes.Count != tv2.Nodes.Count)
                return false;
            for (int i = 0, lim = Math.Min(tv1.Nodes.Count, tv2.Nodes.Count); i < lim; i++)
            {
                if (!tv1.Nodes[i].Name.Equals(tv2.Nodes[i].Name) || !CompareRecursiveTree(tv1.Nodes[i], tv2.Nodes[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
