using System;

namespace WirelessWizard
{
    /// <summary>
    /// A menu state kept by MenuStateMgr for one kind of tree node.
    /// </summary>
    public interface ITreeNodeType
    {
        bool IsNodeType(Type tp);
    }
}
