/*
 * Registers the service to run as LocalSystem with automatic start. After installation it prompts
 * for a key, which it encrypts into the service's registry key. AfterInstall keeps showing the
 * Password dialog until it yields a non-empty key or reports a cancel; on a cancel it throws to
 * stop the installation. It then writes the encrypted key and machine name and resets the other
 * stored values to empty or zero.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace WAService
{
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
			// 
			// serviceInstaller1
			// 
			this.serviceInstaller1.Description = "Wireless LAN Easy Client Service";
			this.serviceInstaller1.ServiceName = "WAService";
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.serviceProcessInstaller1,
																					  this.serviceInstaller1});

		}
		#endregion

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		private void serviceInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{			
		    // Opens the service's key for writing and creates it if it is missing, so every later
		    // SetValue has a key to write to.
		    Microsoft.Win32.RegistryKey regkey=
				Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WAService",true);	
			
			if(regkey==null) 
				regkey=Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\WAService"); 


			System.Console.WriteLine("open registry");

			string tempPwd=(string) regkey.GetValue("Password"); 
			string pwd=string.Empty;

			bool succeed=false;
			// A dialog closed after a failed OK press has Cancelled false and an empty PASSWORD,
			// so the loop shows a fresh dialog.
			while(!succeed)
			{
				Password pd=new Password();
				pd.ShowDialog();      
				if(pd.PASSWORD != string.Empty)
				{
					pwd=pd.PASSWORD;
					succeed=true;
					break;
				}
				if(pd.Cancelled)
					throw new System.Exception("No key was entered, the installation is cancelled.");
			}
		
			if(succeed == true)
			{
				// The key is encrypted with fixed arguments. SettingListener.DoPreset decrypts it
				// with the same arguments and uses it as the passphrase for the network values it
				// stores.
				string tempKey=EncDec.EncDec.Encrypt(pwd,"PLACEHOLDER_PASSPHRASE","PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_1",256);
				regkey.SetValue("Password",tempKey,Microsoft.Win32.RegistryValueKind.String);

				regkey.SetValue("UserName",EncDec.EncDec.Encrypt(System.Environment.MachineName,"PLACEHOLDER_PASSPHRASE","PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_1",256),Microsoft.Win32.RegistryValueKind.String);

				regkey.SetValue("ARQ",0,Microsoft.Win32.RegistryValueKind.DWord);
			
				regkey.SetValue("key3",string.Empty,Microsoft.Win32.RegistryValueKind.String);

				regkey.SetValue("key6",string.Empty,Microsoft.Win32.RegistryValueKind.String);

				regkey.SetValue("key11",string.Empty,Microsoft.Win32.RegistryValueKind.String);

				regkey.SetValue("MacAddress",string.Empty,Microsoft.Win32.RegistryValueKind.String);

				regkey.SetValue("key17",string.Empty,Microsoft.Win32.RegistryValueKind.String);
			}

			regkey.Close();		
	  
		}

	}
}
