using System;
using System.Collections;

namespace WirelessWizard
{
	/// <summary>
	/// Summary description for MenuStateManager.
	/// </summary>
	public class MenuStateMgr
	{
        /// <summary>
        /// Menus are kept in insertion order. Get returns the first one whose IsNodeType accepts
        /// the type, so with duplicates the earlier entry wins, and null means no match.
        /// </summary>
        private ArrayList listMenus = new ArrayList();
        
		public MenuStateMgr()
		{
		}

		/// <summary>
		/// Adds a ITreeNodeType menu to the list.
		/// </summary>
		public void Add(ITreeNodeType bs) //bs means BaseState
		{
            listMenus.Add(bs);
		}

		public virtual ITreeNodeType Get(Type tp)
		{
            ITreeNodeType ns = null;
            for (int i=0;i<listMenus.Count;i++)
            {
                ns = (ITreeNodeType)listMenus[i];
                if (ns.IsNodeType(tp))
                    return ns;
            }
            return null;
		}
	}
}
