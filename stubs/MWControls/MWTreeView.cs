// Stand-in for MWControls.MWTreeView, a multi-select tree view (a third-party control that cannot be had):
// called members only, written from the console's callers. A click selects one node; a click with Ctrl held
// adds the node to the selection or takes it out.
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using MWCommon;

namespace MWControls
{
    public class MWTreeView : TreeView
    {
        /// <summary>
        /// Icon positions in the console's image list that the console asks for by name.
        /// </summary>
        public enum ImageIndices
        {
            AP = 2
        }

        public delegate void SelectionChangedHandler(object treeView, Hashtable selNodes);

        /// <summary>
        /// Raised after the selection changed, with SelNodes.
        /// </summary>
        public event SelectionChangedHandler OnSelectedNodesChange;

        // the selected nodes: TreeNode -> MWTreeNodeWrapper
        private Hashtable selNodes = new Hashtable();
        private TreeNode selNode;

        public Hashtable SelNodes
        {
            get { return selNodes; }
            set
            {
                foreach (MWTreeNodeWrapper wrapper in selNodes.Values)
                    Highlight(wrapper.Node, false);
                selNodes = value;
                if (selNodes != null)
                    foreach (MWTreeNodeWrapper wrapper in selNodes.Values)
                        Highlight(wrapper.Node, true);
            }
        }

        /// <summary>
        /// The node selected last.
        /// </summary>
        public TreeNode SelNode
        {
            get { return selNode; }
        }

        /// <summary>
        /// Level of a node counted from 1 at a root node.
        /// </summary>
        public static int GetTreeNodeLevel(TreeNode node)
        {
            int level = 0;
            for (TreeNode n = node; n != null; n = n.Parent)
                level++;
            return level;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Node != null)
            {
                if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                    Toggle(e.Node);
                else
                    SelectOnly(e.Node);
            }
            base.OnAfterSelect(e);
            SelectionChanged();
        }

        // a Ctrl+click on the node that is already the selected one selects no new node, so it is handled here
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Button == MouseButtons.Left && e.Node == SelectedNode
                && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                Toggle(e.Node);
                SelectionChanged();
            }
        }

        private void SelectOnly(TreeNode node)
        {
            if (selNodes == null)
                selNodes = new Hashtable();
            foreach (MWTreeNodeWrapper wrapper in selNodes.Values)
                Highlight(wrapper.Node, false);
            selNodes.Clear();
            Add(node);
        }

        private void Toggle(TreeNode node)
        {
            if (selNodes == null)
                selNodes = new Hashtable();
            if (selNodes.ContainsKey(node))
            {
                selNodes.Remove(node);
                Highlight(node, false);
                if (selNode == node)
                    selNode = null;
            }
            else
                Add(node);
        }

        private void Add(TreeNode node)
        {
            selNodes[node] = new MWTreeNodeWrapper(node);
            Highlight(node, true);
            selNode = node;
        }

        private void Highlight(TreeNode node, bool selected)
        {
            node.BackColor = selected ? SystemColors.Highlight : Color.Empty;
            node.ForeColor = selected ? SystemColors.HighlightText : Color.Empty;
        }

        private void SelectionChanged()
        {
            if (OnSelectedNodesChange != null)
                OnSelectedNodesChange(this, selNodes);
        }
    }
}
