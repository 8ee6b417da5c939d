/*
 * Runs a TCP server on port 13764 that receives WLAN settings as XML wrapped in begin and end
 * markers. It stores them encrypted in the service's registry key and answers SUCCESS or FAILED.
 * DoWork binds the listener and serves one connection at a time, reading until the end marker
 * arrives and handing the text to CommandProcess. CommandProcess parses the first settings row for
 * DoPreset, which decrypts the stored install key and encrypts the new values with it.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Text; 
using System.IO;
using System.Xml;
using Microsoft.Win32;

using EncDec;

namespace WAService
{
	public class SettingListener
	{
		public const int SETTINGLISTENERPORTNUMBER=13764;

		private System.Net.Sockets.TcpListener myListener;

		/// <summary>
		/// Every log write in this class is gated by this flag, which only IsDebug sets.
		/// </summary>
		private bool bDebug=false;

		private WAService wa;

		/// <summary>
		/// Set by RequestStop from another thread and volatile so the accept loop sees the change.
		/// The loop checks it only after AcceptSocket returns, so a stop takes effect once the next
		/// connection arrives.
		/// </summary>
		private volatile bool _shouldStop;

		public bool IsDebug
		{
			set{ bDebug=value;}
		}


		//incoming command can not be larger than this
		private byte[] b=new Byte[5120];

		//console endpoint
		private string consoleEndpoint;
		/// <summary>
		/// constructor
		/// </summary>
		/// 

		public SettingListener(WAService wa)
		{
			this.wa=wa;
		}

		
		//stop listener
		public void RequestStop()
		{
			_shouldStop=true;
		}

		
		//thread runs mostly in this loop
		public void DoWork()
		{ 
			_shouldStop=false;

			try
			{   
				IPAddress localAddr = IPAddress.Any;

				#region create listen socket
				bool bListenSuccess=false;
				// There are three bind attempts in all: each failure decrements the count and
				// waits one second (3 to 2, 2 to 1, 1 to 0). At 0 the loop gives up and the thread
				// returns.
				int iRepeat=3;

				while(true)
				{
				    try
				    {
					    myListener=new TcpListener(localAddr,SETTINGLISTENERPORTNUMBER);		
					    myListener.Start();
						bListenSuccess=true;
				    }
				    catch(System.Exception)
				    {					
						 iRepeat--;
				    }
                   
					if(bListenSuccess || 0==iRepeat)
						break;

					Thread.Sleep(1000);
				}				
			
				if(bListenSuccess)
				{				
					if(bDebug)
					  WAService.WaLogWrite("TCP socket listening on port "+SETTINGLISTENERPORTNUMBER.ToString());

					if(bDebug)
					  WAService.WaLogWrite("Waiting for a connection.....");
				}
				else
				{
					if(bDebug)
					 WAService.WaLogWrite("Not able to open a TCP socket to listen on port "+SETTINGLISTENERPORTNUMBER.ToString());

					if(bDebug)
					  WAService.WaLogWrite("Exiting worker thread!");

					return;
				}
				#endregion

				while(!_shouldStop)
				{
					Socket s=myListener.AcceptSocket();
 
					if(bDebug)
					 WAService.WaLogWrite("Connection accepted from "+s.RemoteEndPoint);	 

					consoleEndpoint=s.RemoteEndPoint.ToString();

					// A Receive that waits more than 10 seconds throws a SocketException, which
					// the receive loop below turns into a timeout or disconnect error.
					s.ReceiveTimeout=10000;
				
					try
					{
						StringBuilder sb=new StringBuilder();
						string s1=System.String.Empty;

						int k=0;

						#region accept and get command

						while(true)
						{
							try 
							{
								k=0;
								b.Initialize();
								k=s.Receive(b);
							}  
							catch(SocketException)
							{
								// See if it was a timeout
								bool blockingState = true;
								blockingState  = s.Blocking;
								try
								{
									// A zero-byte non-blocking send probes the connection. It
									// succeeds, or fails with WSAEWOULDBLOCK, while the peer is
									// still connected; any other error marks the peer as gone.
									byte [] tmp = new byte[1];                
									s.Blocking = false;                                                               
									s.Send(tmp, 0, SocketFlags.None);
								}
								catch(SocketException e2)
								{
									// 10035 == WSAEWOULDBLOCK
									if(!e2.NativeErrorCode.Equals(10035))
										blockingState = false;                    
								}
								finally
								{
									s.Blocking = blockingState;    
								}
								if(!blockingState)
								{
									throw new Exception("Socket disconnected! Socket not alive!");
								}	
								else
								{
                                   throw new Exception("Socket timed out! nothing received.");
								} 								
							}

							if(k==0)
							{				
								throw new Exception("Socket disconnected! nothing received.");
							}

							for(int i=0;i<k;i++)
							{    
								// Each byte becomes one char with the same code value, so
								// multi-byte UTF-8 text is not decoded as such.
								sb.Append(Convert.ToChar(b[i]));
							}

							s1=sb.ToString();

							// Chunks are appended until the accumulated text ends with the end
							// marker, so one command may span several receives.
							if(s1.EndsWith("<EndWlanSettingStrings>",StringComparison.CurrentCulture))
								break;
						} 
						if(bDebug)
							WAService.WaLogWrite("Receiving command of length: "+s1.Length.ToString());

						sb.Remove(0,sb.Length);

						CommandProcess(s1,ref s);

						s.Disconnect(false);

						s.Close();

						#endregion

					}
					catch(Exception e3)
					{  

						if(bDebug)
						  WAService.WaLogWrite("Closing current connection, ready for the next...");
                    
						if(bDebug)
						 WAService.WaLogWrite("Exception message: "+e3.Message+" Stack information: "+e3.StackTrace.ToString());

						// A receive, parse or send error drops only this connection, and the
						// accept loop goes on to the next client.
						s.Close();

						s=null;                    
					}
				}

			}
			catch(Exception e)
			{
				if(bDebug)
				  WAService.WaLogWrite("Error..... "+e.StackTrace+e.Message+e.Source);

			}	

			finally
			{
				if(myListener !=null )
					myListener.Stop();
			}

		}
		//threading logic end---------------------------------------
		////////////////////////////////////////////////////////////


		#region process command here
		private bool CommandProcess(string comm,ref Socket s2)
		{
			if(comm.IndexOf("<BeginWlanSettingStrings>")==0 && comm.EndsWith(@"<EndWlanSettingStrings>"))
			{				
				// The begin marker is 25 characters, so for a message of 25+N+23 characters, e is
				// 25+N. The substring is then the N characters of XML between the markers.
				int s=@"<BeginWlanSettingStrings>".Length;
				int e=comm.LastIndexOf(@"<EndWlanSettingStrings>");
				string nextSettings=comm.Substring(s,e-s);

				DataSetWlanSettings dsSettings=new DataSetWlanSettings();
				DataSetWlanSettings.DTWlanSettingRow dw;
				bool bParsed=true;

				#region Parse Setting Strings
				try
				{
					XmlReaderSettings xmlSettings=new XmlReaderSettings();
					// Prohibiting DTDs and clearing the resolver stops the parser from processing
					// DTDs or resolving external resources named in the XML.
					xmlSettings.DtdProcessing=DtdProcessing.Prohibit;
					xmlSettings.XmlResolver=null;

					dsSettings.ReadXml(XmlReader.Create(new StringReader(nextSettings),xmlSettings)); 

					// A document with no setting rows returns false before any reply, so the
					// client sees the connection close without SUCCESS or FAILED.
					if(dsSettings.DTWlanSetting.Count ==0)
						return false;				

					dw=(DataSetWlanSettings.DTWlanSettingRow)dsSettings.DTWlanSetting.Rows[0];
				
					// Only the first row is used. An exception here, from a missing field or from
					// DoPreset, leads to the FAILED reply.
					this.DoPreset(dw.Key,dw.SSID,dw.SwitchTime,dw.MacAddress,nextSettings,dw.AuthType,dw.Cipher);

				}
				catch(Exception)
				{
					bParsed=false;
				}
				#endregion
			 
				if(bParsed)
				{
					if(bDebug)
					 WAService.WaLogWrite("Received correct setting string");

					string reply="SUCCESS";
					Byte[] a=Encoding.UTF8.GetBytes(@reply);

					s2.Send(a);


					//set time sync end point
					#region  set time sync end point
					if(!wa.TimeSyncSuccessful)
					{

						// For an endpoint written as address:port, pair[0] is the address part. It
						// is encrypted and saved as key19 while wa reports that time sync has not
						// succeeded.
						string[] pair=consoleEndpoint.Split(':');
						string tmpPhyiscalAddress=pair[0];

					    RegistryKey regkey=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WAService",true);	
				
			            string tmpKey=EncDec.EncDec.Encrypt(tmpPhyiscalAddress,"PLACEHOLDER_PASSPHRASE","PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_1",256);
						regkey.SetValue("key19",tmpKey,Microsoft.Win32.RegistryValueKind.String);

						regkey.Close();
					}	
					#endregion                
				

					return true;
				}
			}

			if(bDebug)
			 WAService.WaLogWrite("Received incorrect setting string");

			string nreply="FAILED";
			Byte[] na=Encoding.UTF8.GetBytes(@nreply);

			s2.Send(na);

			return false;

        
		}
		#endregion


		#region do preset local registry and waloginit
		private bool DoPreset(string newKey,string ssid,DateTime nextTime,string mac,string nextSettings,string auth,string cipher)
		{
		    if(bDebug)
			 WAService.WaLogWrite("Received next setting string of length : "+nextSettings.Length.ToString());


            RegistryKey regkey=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WAService",true);	
			
			// A missing key and a missing Password value both throw, which CommandProcess reports
			// to the client as FAILED.
			if(regkey==null)
				throw new Exception("registry does not exist!");

            string tempPwd=(string) regkey.GetValue("Password"); 
			string pwd=string.Empty;
			
			if(tempPwd==null)
			{
				regkey.Close();
				throw new Exception("registry value does not exist!");
			}			

			
		    // The install key stored by ProjectInstaller is decrypted first and then serves as the
		    // passphrase for every encrypted value written below.
		    pwd=EncDec.EncDec.Decrypt(tempPwd,@"PLACEHOLDER_PASSPHRASE",@"PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_1",256);  
		        
			string tKey=EncDec.EncDec.Encrypt(newKey,pwd,@"PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_1",256);         
            string tSSID=EncDec.EncDec.Encrypt(ssid,pwd,@"PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_2",256);

            string tTime=nextTime.ToString();  
			string stTime=EncDec.EncDec.Encrypt(tTime,pwd,@"PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_2",256);
            
			string savedSettings=EncDec.EncDec.Encrypt(nextSettings,pwd,@"PLACEHOLDER_SALT","SHA1",1,"PLACEHOLDER_IV_2",256);


            regkey.SetValue(@"key6",tKey,Microsoft.Win32.RegistryValueKind.String); 

            regkey.SetValue(@"key9",tSSID,Microsoft.Win32.RegistryValueKind.String); 

            regkey.SetValue(@"key11",stTime,Microsoft.Win32.RegistryValueKind.String); 

			regkey.SetValue(@"MacAddress",mac,Microsoft.Win32.RegistryValueKind.String); 

			regkey.SetValue(@"key17",savedSettings,Microsoft.Win32.RegistryValueKind.String); 

			regkey.SetValue(@"Authentication",auth,Microsoft.Win32.RegistryValueKind.String);

			regkey.SetValue(@"Cipher",cipher,Microsoft.Win32.RegistryValueKind.String);
            
			regkey.Close();

            return true;		

		}
		#endregion


	}
}
