// Stand-in for MWCommon.MWTreeNodeWrapper, the entry of a multi-select tree view's selection (a third-party
// control that cannot be had): called members only, written from the console's callers.
using System.Windows.Forms;

namespace MWCommon
{
    /// <summary>
    /// One selected node of an MWTreeView. It keeps the node's image indices as they were when the node was
    /// selected; the console changes them on the wrapper and on the node together.
    /// </summary>
    public class MWTreeNodeWrapper
    {
        private TreeNode node;
        private int imageIndex;
        private int selectedImageIndex;

        public MWTreeNodeWrapper(TreeNode node)
        {
            this.node = node;
            imageIndex = node.ImageIndex;
            selectedImageIndex = node.SelectedImageIndex;
        }

        public TreeNode Node
        {
            get { return node; }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; }
        }

        public int SelectedImageIndex
        {
            get { return selectedImageIndex; }
            set { selectedImageIndex = value; }
        }

        // two wrappers of one node stand for the same selected node
        public override bool Equals(object obj)
        {
            MWTreeNodeWrapper other = obj as MWTreeNodeWrapper;
            return other != null && other.node == node;
        }

        public override int GetHashCode()
        {
            return node.GetHashCode();
        }
    }
}
