// Stand-in for the .NET setup engine's System.Configuration.Install.Installer on Windows (Mono's does nothing):
// Install and Uninstall walk the child installers with the installer's Context, and Install raises AfterInstall,
// as the setup engine does. Only the members the project's installers and stubs/windows/InstallUtil use.
using System.Collections;
using System.ComponentModel;

namespace System.Configuration.Install
{
    public delegate void InstallEventHandler(object sender, InstallEventArgs e);

    public class InstallEventArgs : EventArgs
    {
    }

    public class Installer : Component
    {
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
            foreach (Installer installer in installers)
            {
                installer.Context = context;
                installer.Install(stateSaver);
            }
            if (AfterInstall != null)
                AfterInstall(this, new InstallEventArgs());
        }

        public virtual void Uninstall(IDictionary savedState)
        {
            foreach (Installer installer in installers)
            {
                installer.Context = context;
                installer.Uninstall(savedState);
            }
        }
    }

    public class InstallerCollection : CollectionBase
    {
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
