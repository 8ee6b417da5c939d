// Stand-in for the .NET setup engine's System.Configuration.Install.Installer on Windows (Mono's does nothing):
// Install, Commit, Rollback and Uninstall walk the child installers with the installer's Context and raise
// AfterInstall, as the setup engine does. Only the members the project's installers and stubs/windows/InstallUtil
// use.
using System.Collections;
using System.ComponentModel;

namespace System.Configuration.Install
{
    public delegate void InstallEventHandler(object sender, InstallEventArgs e);

    public class InstallEventArgs : EventArgs
    {
        private IDictionary savedState;

        public InstallEventArgs(IDictionary savedState)
        {
            this.savedState = savedState;
        }

        public IDictionary SavedState
        {
            get { return savedState; }
        }
    }

    public class Installer : Component
    {
        // Each child installer keeps its own saved state, nested under this key of its parent's.
        private const string ChildStates = "InstallerChildStates";

        private InstallerCollection installers;
        private InstallContext context;

        public event InstallEventHandler AfterInstall;

        public Installer()
        {
            installers = new InstallerCollection();
        }

        public InstallerCollection Installers
        {
            get { return installers; }
        }

        public InstallContext Context
        {
            get { return context; }
            set { context = value; }
        }

        public virtual void Install(IDictionary stateSaver)
        {
            IDictionary[] states = new IDictionary[installers.Count];
            stateSaver[ChildStates] = states;
            for (int i = 0; i < installers.Count; i++)
            {
                states[i] = new Hashtable();
                installers[i].Context = context;
                installers[i].Install(states[i]);
            }
            OnAfterInstall(stateSaver);
        }

        public virtual void Commit(IDictionary savedState)
        {
            IDictionary[] states = ChildStatesOf(savedState);
            for (int i = 0; i < installers.Count; i++)
            {
                installers[i].Context = context;
                installers[i].Commit(states[i]);
            }
        }

        // Children are undone in the reverse order of their installation.
        public virtual void Rollback(IDictionary savedState)
        {
            IDictionary[] states = ChildStatesOf(savedState);
            for (int i = installers.Count - 1; i >= 0; i--)
            {
                installers[i].Context = context;
                installers[i].Rollback(states[i]);
            }
        }

        public virtual void Uninstall(IDictionary savedState)
        {
            IDictionary[] states = ChildStatesOf(savedState);
            for (int i = installers.Count - 1; i >= 0; i--)
            {
                installers[i].Context = context;
                installers[i].Uninstall(states[i]);
            }
        }

        protected virtual void OnAfterInstall(IDictionary savedState)
        {
            if (AfterInstall != null)
                AfterInstall(this, new InstallEventArgs(savedState));
        }

        // An uninstall without the state of the install (or a child added since) starts from empty states.
        private IDictionary[] ChildStatesOf(IDictionary savedState)
        {
            IDictionary[] states = savedState == null ? null : savedState[ChildStates] as IDictionary[];
            IDictionary[] result = new IDictionary[installers.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = states != null && i < states.Length && states[i] != null ? states[i] : new Hashtable();
            return result;
        }
    }

    public class InstallerCollection : CollectionBase
    {
        public Installer this[int index]
        {
            get { return (Installer)List[index]; }
        }

        public int Add(Installer value)
        {
            return List.Add(value);
        }

        public void AddRange(Installer[] value)
        {
            foreach (Installer installer in value)
                Add(installer);
        }
    }
}
