/*
 * Runs read queries and write operations against a list of access-point tree nodes collected
 * through AddAPNodes. Each Q or C method walks APnodes and casts every node's Tag to the device
 * interfaces it needs. It calls OnWorkChange with progress text for the node and then hands the
 * nodes back to the wizard through RemoveAPNodes. Read results go either to the Log or, in grid
 * mode, to rows of an AttributeValue dataset, as chosen by the constructor. Write operations take
 * their input from public fields that must be set before the call, such as ssidToSet, channelToSet
 * or profileToBePasted. Of all the methods, only APQuery raises APQueryEventWorkComplete, and it
 * does so when its pass ends.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using WirelessNetworks;
using MWCommon;
using PowerStatus = WirelessNetworks.PowerStatus;
using CustomExceptions;

namespace WirelessWizard
{
	public class APWorker
	{
		/// <summary>
		/// Wizard that takes back each processed node in RemoveAPNodes.
		/// </summary>
		private WWizard theWizard;
		/// <summary>
		/// Destination for log-mode output, and for the error messages of the Q methods in both
		/// modes.
		/// </summary>
		private Log mylog;
		/// <summary>
		/// True selects grid mode, in which Q methods add attribute rows instead of writing log
		/// lines. Only the four-argument constructor can set it to true.
		/// </summary>
		private bool returnValues;
		/// <summary>
		/// Dataset that AddAVtoDS appends to. APQuery writes here in both modes, while the other Q
		/// methods write here only when returnValues is true.
		/// </summary>
		private AttributeValue values;

		/// <summary>
		/// Backing delegate for APQueryEventWorkComplete. Handlers are added and removed under
		/// lock(this), but APQuery invokes q without taking that lock.
		/// </summary>
		private WorkCompletePostProcess q;
		public event WorkCompletePostProcess APQueryEventWorkComplete
		{
			add { lock(this) { q += value; } }
			remove { lock(this) { q -= value; } }
		}
		/// <summary>
		/// A public delegate field, not an event, so any caller can replace or clear it. Every call
		/// site checks it for null first and passes the TreeNode being worked on together with a
		/// progress message.
		/// </summary>
		public WorkItemChangeHandler OnWorkChange;

		/// <summary>
		/// Log-mode constructor: returnValues stays false, and a fresh AttributeValue is created so
		/// that APQuery, which always adds rows, has a dataset to write into.
		/// </summary>
		public APWorker(WWizard wz, Log	logging)
		{
			theWizard = wz;
			mylog = logging;
			returnValues = false;

			values = new AttributeValue();
		}

		/// <summary>
		/// When toGrid is false, values stays null. Any path that calls AddAVtoDS then throws a
		/// NullReferenceException, and in the Q* methods the catch logs it.
		/// </summary>
		public APWorker(WWizard wz, Log logging, bool toGrid, AttributeValue av)
		{
			theWizard	  = wz;
			mylog		  = logging;
			returnValues  = toGrid;

			// Grid mode keeps the caller's dataset as the target of AddAVtoDS. In log mode the av
			// argument is ignored.
			if (returnValues)
			{
				values = av;
			}
		}

		public delegate void WorkCompletePostProcess();
		public delegate void WorkItemChangeHandler(TreeNode apNode, WorkItemEventArgs workInfo);

		/// <summary>
		/// Work list shared by every Q and C method. Each element is cast to MWTreeNodeWrapper in
		/// the foreach loops, and its Node.Tag must implement whatever interfaces the running
		/// method casts to. A failed cast throws InvalidCastException into that method's outer
		/// catch and ends the pass.
		/// </summary>
		public ArrayList APnodes = new ArrayList();

		/// <summary>
		/// No duplicate check is made, so a node added twice is queried or configured twice in the
		/// next pass.
		/// </summary>
		public void AddAPNodes(MWTreeNodeWrapper node)
		{
			APnodes.Add(node);
		}

		/// <summary>
		/// Passes each node to theWizard.RemoveAPNodeFromWorkList. Every C method that touches
		/// APnodes calls this from its finally block, so the nodes go back even when the pass stops
		/// on an exception.
		/// </summary>
		private void RemoveAPNodes()
		{
			foreach(MWTreeNodeWrapper node in APnodes)
			{
				theWizard.RemoveAPNodeFromWorkList(node);
			}
		}

		/// <summary>
		/// Adds exactly one Attribute/Value row for each call and commits it at once with
		/// AcceptChanges. No row is replaced, so querying the same attribute twice leaves two rows;
		/// for example, two Qssid calls in grid mode give two "SSID String" rows.
		/// </summary>
		private void AddAVtoDS(string att, string val)
		{
			AttributeValue.DSAttrValueRow	attValRow	= values.DSAttrValue.NewDSAttrValueRow();
			attValRow.Attribute	= att;
			attValRow.Value		= val;
			values.DSAttrValue.AddDSAttrValueRow(attValRow);
			values.AcceptChanges();
		}

		/// <summary>
		/// Full property dump for each node. It opens the device, then writes IP, user name, vendor
		/// and model, followed by SSID, encryption, authentication, broadcast, 802.1X, channel,
		/// frequency and radio power rows. The same Tag object is cast to CNetworkDevice, IApBss
		/// and IRadio, so it must implement all three.
		/// </summary>
		public void APQuery()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Start querying all properties of AP ...");	
						OnWorkChange(node.Node, workInfo);

					}
					// Open runs unconditionally here, unlike in Qchannel, which first checks the
					// device status.
					CNetworkDevice	cnd		= (CNetworkDevice)node.Node.Tag;
					cnd.Open();
					string			ipAdd	= cnd.IPAddress;
					
					this.AddAVtoDS("Device IP Address", ipAdd);
					this.AddAVtoDS("Device Access Username", cnd.UserName);
					this.AddAVtoDS("Vendor Name", cnd.VendorName);
					this.AddAVtoDS("Device Model", cnd.ModelName);

					IApBss	ssid = (IApBss)node.Node.Tag;
					if(OnWorkChange != null)
					{	
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Start querying all properties of SSID ...");	
						OnWorkChange(node.Node, workInfo);

					}
					string	ssidString	= ssid.SSID;
					this.AddAVtoDS("SSID String", ssidString);

					EncryptionType	encType		= ssid.EncryptionState;
					// The enum's integer value indexes the converter's string array directly. A
					// value past the array's end throws IndexOutOfRangeException, which the outer
					// catch logs, ending the pass for all remaining nodes.
					string			encTypeString= EncryptionTypeStringConverter.EncryptionTypeInString[(int)encType];
					this.AddAVtoDS("Encryption Type", encTypeString);

					AuthenticationType	authType		= ssid.AuthType;
					string				authTypeString	= AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authType];
								
					this.AddAVtoDS("Authentication Type", authTypeString);

					// Rows for optional features are written only when the device reports the
					// capability, so the number of rows differs from one device to another.
					if(ssid.CanDoSSIDHiding)
					{
						bool	ssidBcast	= ssid.IsSSIDBroadcasting;
						this.AddAVtoDS("SSID Broadcasting", ssidBcast?"True":"False");
					}

					if(ssid.CanDoRadiusSettings)
					{
						bool	enabled8021x	= ssid.Is8021XEnabled;
						this.AddAVtoDS("802.1X Enabled", enabled8021x?"True":"False");
					}

					WirelessNetworks.IRadio	ap	= (WirelessNetworks.IRadio)node.Node.Tag;
					int		channel				= ap.ChannelNumber;
					// Any channel of zero or less is recorded as "Least Congested" in both rows. A
					// positive channel is recorded together with the frequency that
					// ChannelFrequencyConverter computes for it.
					if(channel > 0 )
					{
						int		freq		= ChannelFrequencyConverter.ChannelToFreqMHz(channel);
						this.AddAVtoDS("Channel Number", channel.ToString());
						this.AddAVtoDS("Frequency in MHz", freq.ToString());
					}
					else
					{
						this.AddAVtoDS("Channel Number", "Least Congested");
						this.AddAVtoDS("Frequency in MHz", "Least Congested");
					}
					
					if(ap.CanSwitchOnOffWirelessPower)
					{
						PowerStatus		powerStatus	= ap.WirelessPower;
						// CompareTo on an enum compares the underlying values, and 0 means equal.
						// A status outside On, Off and Unknown throws CDeviceCfgException, which
						// the outer catch logs, skipping every node that follows.
						if(powerStatus.CompareTo(PowerStatus.On) == 0)
							this.AddAVtoDS("Radio Powering", "On");
						else if(powerStatus.CompareTo(PowerStatus.Off) == 0)
							this.AddAVtoDS("Radio Powering", "Off");
						else if(powerStatus.CompareTo(PowerStatus.Unknown) == 0)
							this.AddAVtoDS("Radio Powering", "Unknown");
						else
							throw new CDeviceCfgException("Wireless power status parameter is not understood");
					}

					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying all properties of AP");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				// A failure on one node stops the loop, but the rows already added for earlier
				// nodes, and for the failing node up to that point, stay in the dataset.
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				// The nodes go back and the completion event fires on success and on failure
				// alike, so listeners are notified even after an error.
				RemoveAPNodes();
				if(q != null)
					q();
			}
		}

		/// <summary>
		/// The single-property queries all share one pattern. The first exception is logged
		/// as APQuery logs it and skips every remaining node. The node list is released only in log mode, so
		/// in grid mode the caller keeps ownership of the nodes and can run several queries over
		/// the same list.
		/// </summary>
		public void Qssid()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying SSID");		
						OnWorkChange(node.Node, workInfo);
					}
					string	ssidString	= ssid.SSID;
					// Log mode writes a sentence, while grid mode adds the same value under the
					// attribute name that APQuery uses.
					if(!returnValues)
					{
						mylog.Write("SSID of " + node.Node.Text + " is " + ssidString);
					}
					else
					{
						this.AddAVtoDS("SSID String", ssidString);
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying SSID");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}
		}
		
		public void Qchannel()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					WirelessNetworks.IRadio		ap = (WirelessNetworks.IRadio)node.Node.Tag;
					CNetworkDevice	cnd = (CNetworkDevice)node.Node.Tag;
					// The device is opened only when it is not already HttpAccessible, so a device
					// opened by an earlier call is not opened again.
					if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
						cnd.Open();

					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying Channel");	
						OnWorkChange(node.Node, workInfo);
					}

					// A channel of 0 is reported as auto. The frequency is read from the device
					// rather than converted, and only log mode prints it.
					int			channel		= ap.ChannelNumber;
					int			freqMHz		= ap.Frequency;
					string		ip          = cnd.IPAddress;
					if(!returnValues)
					{
						if(channel == 0)
						{
							mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " is using auto channel.");
						}
						else
						{
							mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " is using channel " + channel.ToString() + ", frequency " + freqMHz.ToString() + "MHz");
						}
					}
					else
					{
						// Grid mode records channel 0 as "Auto", whereas APQuery records a
						// non-positive channel as "Least Congested" under the same attribute name.
						if(channel == 0)
							this.AddAVtoDS("Channel Number", "Auto");
						else
							this.AddAVtoDS("Channel Number", channel.ToString());
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying Channel");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}
		}

		public void Qencryption()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying Encryption Status");	
						OnWorkChange(node.Node, workInfo);
					}
					EncryptionType	encType = ssid.EncryptionState;
					// Uses the same array lookup as APQuery, so an out-of-range enum value ends
					// the pass in the same way.
					string encTypeString= EncryptionTypeStringConverter.EncryptionTypeInString[(int)encType];
					if(!returnValues)
					{
						mylog.Write("SSID at " + node.Node.Text + " is using encryption type of: " + encTypeString);
					}
					else
					{
						this.AddAVtoDS("Encryption Type", encTypeString);
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying Encryption Status");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{ 
				if(!returnValues)
					RemoveAPNodes();
			}
		}

		public void Qauthentication()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying Authentication Type");	
						OnWorkChange(node.Node, workInfo);
					}
					AuthenticationType	authType= ssid.AuthType;
					// The enum is mapped to text by indexing AuthenticationTypeStringConverter's
					// array with its integer value.
					string				authTypeString = AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authType];
					if(!returnValues)
					{
						mylog.Write("SSID at " + node.Node.Text + " is using authentication type of:" + authTypeString);
					}
					else
					{
						this.AddAVtoDS("Authentication Type", authTypeString);
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying Authentication Type");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}
		}

		public void QssidBroadcast()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying SSID Broadcasting");	
						OnWorkChange(node.Node, workInfo);
					}
					// Devices without hiding support get a log line even in grid mode, and no
					// "SSID Broadcasting" row is added for them.
					bool	canDoHiding = ssid.CanDoSSIDHiding;
					if(canDoHiding)
					{
						// The variable hide holds IsSSIDBroadcasting, so a true value is reported
						// as broadcasting and stored as "True".
						bool	hide = ssid.IsSSIDBroadcasting;
						if(!returnValues)
						{
							if(hide)
							{
								mylog.Write("SSID at " + node.Node.Text + " is broadcasting SSID");
							}
							else
							{
								mylog.Write("SSID at " + node.Node.Text + " is not broadcasting SSID");
							}
						}
						else
						{
							if(hide)
								this.AddAVtoDS("SSID Broadcasting", "True");
							else
								this.AddAVtoDS("SSID Broadcasting", "False");
						}
					}
					else
					{
						mylog.Write("SSID at " + node.Node.Text + " does not support hiding SSID broadcasting.");
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying SSID Broadcasting");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}
		}

		public void Q8021x()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying Radius Settings");	
						OnWorkChange(node.Node, workInfo);
					}
					// When the device lacks RADIUS support, a log line is written in both modes
					// and no "802.1X Enabled" row is added.
					bool	canDoRadius = ssid.CanDoRadiusSettings;
					if(canDoRadius)
					{
						bool	enabled8021x	= ssid.Is8021XEnabled;
						if(!returnValues)
						{
							if(enabled8021x)
							{
								mylog.Write("802.1x at " + node.Node.Text + " is enabled");
							}
							else
							{
								mylog.Write("802.1x at " + node.Node.Text + " is disabled");
							}
						}
						else
						{
							if(enabled8021x)
								this.AddAVtoDS("802.1X Enabled", "True");
							else
								this.AddAVtoDS("802.1X Enabled", "False");
						}
					}
					else
					{
						mylog.Write("SSID at " + node.Node.Text + " does not support setting of 802.1x and radius server.");
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying Radius Settings");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}
		}

		public void QradioPower()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					WirelessNetworks.IRadio		ap = (WirelessNetworks.IRadio)node.Node.Tag;
					CNetworkDevice	cnd	= (CNetworkDevice)node.Node.Tag;
					// The device is always opened here before its IP address and radio properties
					// are read.
					cnd.Open();
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying Radio Power");	
						OnWorkChange(node.Node, workInfo);
					}
					
					string		ip			= cnd.IPAddress;
					bool		canSwitch	= ap.CanSwitchOnOffWirelessPower;
					if(canSwitch)
					{
						PowerStatus	powerStatus = ap.WirelessPower;
						// In both modes, a status other than the three known values throws
						// CDeviceCfgException, which the outer catch logs.
						if(!returnValues)
						{
							if(powerStatus.CompareTo(PowerStatus.On) == 0)
								mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " has wireless radio powered up");
							else if(powerStatus.CompareTo(PowerStatus.Off) == 0)
								mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " has wireless radio powered down");
							else if(powerStatus.CompareTo(PowerStatus.Unknown) == 0)
								mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " wireless radio power status is unknown.");
							else
								throw new CDeviceCfgException("Wireless power status parameter is not understood");
						}
						else
						{
							if(powerStatus.CompareTo(PowerStatus.On) == 0)
								this.AddAVtoDS("Radio Powering", "On");
							else if(powerStatus.CompareTo(PowerStatus.Off) == 0)
								this.AddAVtoDS("Radio Powering", "Off");
							else if(powerStatus.CompareTo(PowerStatus.Unknown) == 0)
								this.AddAVtoDS("Radio Powering", "Unknown");
							else
								throw new CDeviceCfgException("Wireless power status parameter is not understood");
						}
										
					}
					else
					{
						// This line is written to the log in grid mode as well.
						mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " does not support switching on/off radio power");
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying Radio Power");	
						OnWorkChange(node.Node, workInfo);
					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}

		}

		/// <summary>
		/// Writes to the log only, in both modes, and always releases the nodes in its finally
		/// block, unlike the other Q methods. Devices that support neither blocking nor forwarding
		/// get a single line saying so.
		/// </summary>
		public void QmacFilter()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IMacFilter	ap = (IMacFilter)node.Node.Tag;
					CNetworkDevice cnd = (CNetworkDevice)node.Node.Tag;
					if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
						cnd.Open();

					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Querying MAC Filtering");	
						OnWorkChange(node.Node, workInfo);
					}
					string		ip			= cnd.IPAddress;
					bool		canBlockMac	= ap.CanDoMACBlock;
					bool		canFwdMac	= ap.CanDoMACForward;
					// Forwarding versus blocking is read only when filtering is on:
					// IsUsingMACFilterForwarding true reports forwarding, false reports blocking.
					if(canBlockMac || canFwdMac)
					{
						bool	isUsingMACFilter= ap.IsUsingMACFiltering;
						if(isUsingMACFilter)
						{
							bool isUsingMACFilterForwarding = ap.IsUsingMACFilterForwarding;
							if(isUsingMACFilterForwarding)
							{
								mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " has MAC filter forwarding enabled");
							}
							else
							{
								mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " has MAC filter blocking enabled");
							}
						}
						else
						{
							mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " does not have MAC filtering enabled");
						}
					}
					else
					{
						mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " does not support either MAC blocking or forwarding");
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Querying MAC Filtering");	
						OnWorkChange(node.Node, workInfo);

					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				RemoveAPNodes();
			}

		}

		/// <summary>
		/// Opens each device and reports its IP address and user name. No OnWorkChange progress is
		/// raised here.
		/// </summary>
		public void QdeviceAccess()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					WirelessNetworks.CNetworkDevice ap = (WirelessNetworks.CNetworkDevice)node.Node.Tag;
					ap.Open();
					string	ip	= ap.IPAddress;
					if(!returnValues)
					{
						// The password is never read from the device; a fixed row of asterisks
						// stands in its place in the log line.
						mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " is using username: " 
							+ ap.UserName + " and password: " 
							+ "********" + " for HTTP access");
					}
					else
					{
						this.AddAVtoDS("Device IP Address", ip);
						this.AddAVtoDS("Device Access Username", ap.UserName);
					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}

		}

		public void QdeviceSpecific()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					WirelessNetworks.CNetworkDevice ap = (WirelessNetworks.CNetworkDevice)node.Node.Tag;
					ap.Open();
					// GetDeviceInfo runs before vendor, model and firmware are read. Firmware
					// appears only in the log line and gets no grid row.
					ap.GetDeviceInfo();
					string	ip	= ap.IPAddress;
					if(!returnValues)
					{
						mylog.Write("Access Point " + node.Node.Text + " at IP address " + ip + " is a device with vendor name: " 
							+ ap.VendorName + ", model name: " 
							+ ap.ModelName + " and firmware version: "
							+ ap.Firmware);
					}
					else
					{
						this.AddAVtoDS("Vendor Name", ap.VendorName);
						this.AddAVtoDS("Device Model", ap.ModelName);
					}
				}
			}
			catch(Exception ex)
			{
				mylog.Error("Exception in retrieving information. " + ex.Message);
			}
			finally
			{
				if(!returnValues)
					RemoveAPNodes();
			}

		}

		/// <summary>
		/// Target SSID for Cssid. It must be set before the call, and it is sent as is, including
		/// when it is empty.
		/// </summary>
		public string		ssidToSet = "";
		/// <summary>
		/// Write operations share one pattern. A CDeviceCfgException on a node is logged and that
		/// node is skipped without its finished event. Any other exception shows a message box and
		/// stops the remaining nodes. The finally block always releases the list. Cssid does not
		/// check whether the device is reachable first.
		/// </summary>
		public void Cssid()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					mylog.Write("Setting SSID of Access Point " + node.Node.Text + " to " + ssidToSet + ", please wait...");
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Setting SSID to " + ssidToSet);	
						OnWorkChange(node.Node, workInfo);

					}
					try
					{
						ssid.SSID	= ssidToSet;
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in setting SSID on Access Point " + node.Node.Text + ". SSID may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Setting SSID to " + ssidToSet);	
						OnWorkChange(node.Node, workInfo);

					}					
					mylog.Write("Finished setting SSID on Access Point " + node.Node.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in setting ssid: " + ex.Message,
					 "Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Target channel for CchannelFrequency, where 0 is described in the log as auto. The
		/// progress text still prints the raw number, for example "Setting Channel to 0".
		/// </summary>
		public int channelToSet = 0;
		public void CchannelFrequency()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					WirelessNetworks.IRadio		ap = (WirelessNetworks.IRadio)node.Node.Tag;
					CNetworkDevice cnd = (CNetworkDevice)node.Node.Tag;
					string		ip			= cnd.IPAddress;
					// Reachability check: an uninitialized device is opened, and any other state
					// that is not HttpAccessible is refreshed with UpdateDeviceInfo. The status is
					// then tested again, and a device that is still unreachable is skipped with a
					// log line and no progress events. The IP address used in messages is read
					// before this check.
					if(cnd.Status == NetworkDeviceStatus.NotInitialized)
						cnd.Open();
					else if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
						cnd.UpdateDeviceInfo();
					if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}

					mylog.Write("Setting channel of Access Point " + node.Node.Text + " at IP address " + ip + " to " + (channelToSet == 0 ? "auto" : channelToSet.ToString()) + ", please wait...");
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Setting Channel to " + channelToSet.ToString());	
						OnWorkChange(node.Node, workInfo);

					}
					try
					{
						// Assigning ChannelNumber is what writes the channel to the device. A
						// CDeviceCfgException from it skips only this node.
						ap.ChannelNumber	= channelToSet;
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in setting channel on Access Point " + node.Node.Text + " at IP address " + ip + ". Channel may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished Setting Channel to " + channelToSet.ToString());	
						OnWorkChange(node.Node, workInfo);

					}					
					mylog.Write("Finished setting channel on Access Point " + node.Node.Text + " at IP address " + ip);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in setting channel/frequency: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Calls SetNoEncryption on every node with no reachability check. Nodes that fail with
		/// CDeviceCfgException are logged and skipped.
		/// </summary>
		public void COpenNoEncryption()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					mylog.Write("Setting Open-system and no encryption on Access Point " + node.Node.Text);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Setting encryption mode to no encryption");	
						OnWorkChange(node.Node, workInfo);

					}
					try
					{
						ssid.SetNoEncryption();
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in setting no encryption on Access Point " + node.Node.Text + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished setting encryption mode to no encryption");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished setting no encryption on Access Point " + node.Node.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in setting no encryption: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Shows an alert and returns without touching APnodes, so the list is neither processed
		/// nor released.
		/// </summary>
		public void COpenWep()
		{
			MessageBox.Show("Do not suport WEP settings, nothing will be set!", "Alert", MessageBoxButtons.OK);
			return;
		}

		public WEPKey	wepKeyToSet;
		public WPAPSKKey wpaPskToSet;
		public RadiusServer radiusToSet;
		/// <summary>
		/// Defaults used by COpenTkipPsk when the caller does not override them: WPA2 PSK with both
		/// AES and TKIP ciphers.
		/// </summary>
		public PSKMode	pskModeToSet = PSKMode.WPA2PSK;
		public CipherMode cipherToSet = CipherMode.AESandTKIP;
		/// <summary>
		/// Applies wpaPskToSet with pskModeToSet and cipherToSet to each node's BSS through
		/// SetWpaPsk, following the shared write pattern and without a reachability check.
		/// </summary>
		public void COpenTkipPsk()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;
					mylog.Write("Setting up WPA Pre-shared key encryption on Access Point "+ node.Node.Text);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Setting encryption mode to WPA-PSK ");	
						OnWorkChange(node.Node, workInfo);

					}
					try
					{
						ssid.SetWpaPsk(wpaPskToSet, pskModeToSet, cipherToSet);
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in setting WPA Pre-shared key encryption on Access Point "+ node.Node.Text + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished setting encryption mode to WPA-PSK ");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished setting WPA-PSK encryption on Access Point "+ node.Node.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in setting tkip psk: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		public void COpenTkipRadius()
		{

		}

		public void COpenWepRadius()
		{

		}

		public void COpenWEP40OrTKIP()
		{

		}

		public void COpenAES()
		{

		}

		public void CDisableSSIDBroadcasting()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;

					mylog.Write("Disabling SSID broadcasting on Access Point " + node.Node.Text);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Disabling SSID broadcasting ");	
						OnWorkChange(node.Node, workInfo);

					}
					try
					{
						// Setting IsSSIDBroadcasting to false writes the hidden state to the
						// device. A CDeviceCfgException from it skips only this node.
						ssid.IsSSIDBroadcasting = false;
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in disabling ssid broadcasting on Access Point " + node.Node.Text + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished disabling SSID broadcasting ");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished disabling ssid broadcasting on Access Point " + node.Node.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in disabling ssid broadcasting: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		public void CEnableSSIDBroadcasting()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IApBss	ssid = (IApBss)node.Node.Tag;

					mylog.Write("Enabling SSID broadcasting on Access Point " + node.Node.Text);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Enabling SSID broadcasting ");	
						OnWorkChange(node.Node, workInfo);

					}
					try 
					{						
						// Setting the property to true turns broadcasting back on. The progress
						// and finished events frame this write, and the finished event is sent
						// only if the write succeeds.
						ssid.IsSSIDBroadcasting = true;
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in enabling ssid broadcasting on Access Point " + node.Node.Text + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished enabling SSID broadcasting ");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished enabling ssid broadcasting on Access Point " + node.Node.Text);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in setting ssid broadcasting: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Performs the reachability check before the change, then sets WirelessPower to Off. A
		/// device that fails is logged and the loop continues with the next node.
		/// </summary>
		public void CDisablePower()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					WirelessNetworks.IRadio		ap = (WirelessNetworks.IRadio)node.Node.Tag;
					CNetworkDevice cnd = (CNetworkDevice)node.Node.Tag;
					string		ip			= cnd.IPAddress;
					if(cnd.Status == NetworkDeviceStatus.NotInitialized)
						cnd.Open();
					else if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
						cnd.UpdateDeviceInfo();
					if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}

					mylog.Write("Powering off Access Point " + node.Node.Text + " at IP address " + ip);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Disabling radio power ");	
						OnWorkChange(node.Node, workInfo);

					}
					try 
					{						
						ap.WirelessPower = PowerStatus.Off;
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in powering off Access Point " + node.Node.Text + " at IP address " + ip + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished disabling radio power ");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished powering off Access Point " + node.Node.Text + " at IP address " + ip);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in disabling power: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Same flow as CDisablePower, but sets WirelessPower to On.
		/// </summary>
		public void CEnablePower()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					WirelessNetworks.IRadio		ap = (WirelessNetworks.IRadio)node.Node.Tag;
					CNetworkDevice cnd = (CNetworkDevice)node.Node.Tag;
					string		ip			= cnd.IPAddress;
					if(cnd.Status == NetworkDeviceStatus.NotInitialized)
						cnd.Open();
					else if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
						cnd.UpdateDeviceInfo();
					if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}

					mylog.Write("Powering on Access Point " + node.Node.Text + " at IP address " + ip);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Enabling radio power ");	
						OnWorkChange(node.Node, workInfo);

					}
					try 
					{						
						ap.WirelessPower = PowerStatus.On;
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in powering on Access Point " + node.Node.Text + " at IP address " + ip + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished enabling radio power ");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished powering on Access Point " + node.Node.Text + " at IP address " + ip );
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("exception in enabling power: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Turns filtering off through DisableMacFForwarding after the reachability check. The Tag
		/// must also cast to IAccessPoint and CNetworkDevice, or the whole pass stops in the outer
		/// catch.
		/// </summary>
		public void CDisableMacF()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IAccessPoint	ap0 = (IAccessPoint)node.Node.Tag;
					IMacFilter	ap2 = (IMacFilter)node.Node.Tag;
					CNetworkDevice cnd = (CNetworkDevice)node.Node.Tag;
					string		ip			= cnd.IPAddress;
					if(cnd.Status == NetworkDeviceStatus.NotInitialized)
						cnd.Open();
					else if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
						cnd.UpdateDeviceInfo();
					if(cnd.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}
					
					mylog.Write("Disabling MAC Filtering on Access Point "  + node.Node.Text + " at IP address " + ip);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Disabling MAC filtering ");	
						OnWorkChange(node.Node, workInfo);

					}
					try
					{
						ap2.DisableMacFForwarding();
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in Disabling MAC Filtering on Access Point " + node.Node.Text + " at IP address " + ip + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished disabling MAC filtering ");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished Disabling MAC Filtering on Access Point "  + node.Node.Text + " at IP address " + ip);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in disabling MAC filtering: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		public void CEnableMacFB()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IAccessPoint	ap0 = (IAccessPoint)node.Node.Tag;
					IApBss			ap1	= (IApBss)node.Node.Tag;
					CNetworkDevice ap = (CNetworkDevice)node.Node.Tag;
					string		ip			= ap.IPAddress;
					if(ap.Status == NetworkDeviceStatus.NotInitialized)
						ap.Open();
					else if(ap.Status != NetworkDeviceStatus.HttpAccessible)
						ap.UpdateDeviceInfo();
					if(ap.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}

					mylog.Write("Enabling MAC Filtering blocking mode on Access Point "  + node.Node.Text + " at IP address " + ip);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Enabling MAC filter blocking ");	
						OnWorkChange(node.Node, workInfo);

					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished enabling MAC filter blocking ");	
						OnWorkChange(node.Node, workInfo);

					}
					mylog.Write("Finished enabling MAC Filtering blocking mode on Access Point "  + node.Node.Text + " at IP address " + ip);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in enabling MAC filter blocking: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Address string for CaddMacToList. It is parsed into a MACAddress once, before any node
		/// is touched.
		/// </summary>
		public String			macAddressToAdd = "";
		public bool				bAddToBlockingList;
		public void CaddMacToList()
		{
			try
			{
				// The address is parsed once, inside the try, so a malformed address ends the
				// method through the catch below and the node list is still released.
				MACAddress macAddr = new MACAddress(macAddressToAdd);
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IAccessPoint	ap0 = (IAccessPoint)node.Node.Tag;
					IApBss			ap1 = (IApBss)node.Node.Tag;
					IMacFilter		ap2 = (IMacFilter)node.Node.Tag;
					CNetworkDevice ap0_1 = (CNetworkDevice)node.Node.Tag;
					string ip = ap0_1.IPAddress;
					if(ap0_1.Status == NetworkDeviceStatus.NotInitialized)
						ap0_1.Open();
					else if(ap0_1.Status != NetworkDeviceStatus.HttpAccessible)
						ap0_1.UpdateDeviceInfo();
					if(ap0_1.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}
					
					mylog.Write("Adding MAC address " + macAddressToAdd + " to MAC filter list on Access Point " + node.Node.Text + " at IP address " + ip);
					bool	bResult = false;
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Adding a MAC address to the MAC filter list ");	
						OnWorkChange(node.Node, workInfo);

					}
					try
					{
						if(bAddToBlockingList)
						{
							return;
						}
						else
						{
							// The address is added to the local forward list, and
							// UpdateMacFilterForwarding pushes the list to the device. The list is
							// then read back through ForwardList, and the presence of the address
							// decides whether success or failure is logged.
							ap2.AddMacFilterForwardToList(macAddr);
							ap2.UpdateMacFilterForwarding();
							MACList macFwdList = ap2.ForwardList;
							if(macFwdList.Contains(macAddr))
								bResult = true;
							else
								bResult = false;
						}
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in adding MAC address to MAC Filter list on Access Point " + node.Node.Text + " at IP address " + ip + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished adding a MAC address to the MAC filter list ");	
						OnWorkChange(node.Node, workInfo);

					}
					if(bResult)
						mylog.Write("Finished adding MAC address to MAC Filtering list on Access Point " + node.Node.Text + " at IP address " + ip);
					else
						mylog.Write("Unable to add MAC address to MAC Filtering list on Access Point " + node.Node.Text + " at IP address " + ip);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in adding MAC address to MAC filter list: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Collects the addresses found across all nodes in one pass. It is cleared at the start of
		/// every call, so results from earlier calls are discarded.
		/// </summary>
		public ArrayList existingMacList = new ArrayList();
		public void CCollectingMacAddressesFromLists()
		{
			existingMacList.Clear();
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IAccessPoint	ap0		= (IAccessPoint)node.Node.Tag;
					IMacFilter		ap2		= (IMacFilter)node.Node.Tag;	
					CNetworkDevice ap0_2 = (CNetworkDevice)node.Node.Tag;
					string ip = ap0_2.IPAddress;
					if(ap0_2.Status == NetworkDeviceStatus.NotInitialized)
						ap0_2.Open();
					else if(ap0_2.Status != NetworkDeviceStatus.HttpAccessible)
						ap0_2.UpdateDeviceInfo();
					if(ap0_2.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}
					
					mylog.Write("finding MAC addresses from MAC filter list on Access Point " + node.Node.Text + " at IP address " + ip);
					bool	bResult = false;
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Collecting MAC addresses ");	
						OnWorkChange(node.Node, workInfo);
					}
					try
					{			
						if(ap2.IsUsingMACFiltering)
						{
							MACList			macList;
							if(ap2.IsUsingMACFilterForwarding)
								macList = ap2.ForwardList;
							else
								return;
							bool bChk2;

							// Merges without duplicates by comparing each address with every
							// address already gathered. For example, one AP with A, B and another
							// with B, C give the list A, B, C. The cost grows with the product of
							// the two list sizes.
							foreach(MACAddress mac1 in macList.macs)
							{
								bChk2 = false;
								foreach(MACAddress mac2 in existingMacList)
								{
									if(mac1.CompareTo(mac2) == 0)
									{
										bChk2 = true;
									}								
								}
								if(!bChk2)
									existingMacList.Add(mac1);
							}
							bResult = true;
						}
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in collecting MAC addresses on Access Point " + node.Node.Text + " at IP address " + ip + ". AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished collecting MAC addresses ");	
						OnWorkChange(node.Node, workInfo);

					}
					if(bResult)
						mylog.Write("Finished collecting MAC addresses from MAC Filtering list on Access Point " + node.Node.Text + " at IP address " + ip);
					else
						mylog.Write("Finished collecting MAC addresses from MAC Filtering list on Access Point " + node.Node.Text + " at IP address " + ip);
				}

			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in collecting MAC addresses: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Addresses to remove, held as strings. Each string is parsed again for every node.
		/// </summary>
		public ArrayList macDropList = new ArrayList();
		public void CdropMacFromList()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					IAccessPoint	ap0 = (IAccessPoint)node.Node.Tag;
					IMacFilter		ap2 = (IMacFilter)node.Node.Tag;
					CNetworkDevice ap0_2 = (CNetworkDevice)node.Node.Tag;
					string ip = ap0_2.IPAddress;
					if(ap0_2.Status == NetworkDeviceStatus.NotInitialized)
						ap0_2.Open();
					else if(ap0_2.Status != NetworkDeviceStatus.HttpAccessible)
						ap0_2.UpdateDeviceInfo();
					if(ap0_2.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}
					
					mylog.Write("Dropping MAC addresses from MAC filter list on Access Point " + node.Node.Text + " at IP address " + ip);
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Dropping a MAC addresses from filter list ");	
						OnWorkChange(node.Node, workInfo);
					}
					if(ap2.IsUsingMACFiltering)
					{
						if(ap2.IsUsingMACFilterForwarding)
						{
							foreach(string mac in macDropList)
							{
								MACAddress	macAddr = new MACAddress(mac);
								bool		bResult = false;
								if(ap2.IsUsingMACFilterForwarding)
									bResult = ap2.DropMacFilterForwardFromList(macAddr);
								else
									return;
								if(bResult)
									mylog.Write("Successfully dropped MAC addresses from MAC filter list on Access Point " + node.Node.Text + " at IP address " + ip);
								else
									mylog.Write("Unable to drop MAC addresses from MAC filter list on Access Point " + node.Node.Text + " at IP address " + ip);
							}
							// The device is updated once per node, after all drops, and only when
							// there was at least one address to drop. Each individual drop result
							// is logged on its own line.
							if(macDropList.Count > 0)
								ap2.UpdateMacFilterForwarding();
						}
						else
						{
							return;
						}
						// The finished event is raised only for nodes that have filtering on, so a
						// node with filtering off gets a start event and no finished event.
						if(OnWorkChange != null)
						{
							WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished dropping a MAC addresses from filter list ");	
							OnWorkChange(node.Node, workInfo);

						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in dropping MAC addresses from MAC filter list: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Profile captured by CCopyProfile. The same object is reused through Clear on later
		/// copies instead of being replaced.
		/// </summary>
		public SSIDProfile profileCopied = null;
		/// <summary>
		/// Profile written by CApplyProfile. It must be set before the call, because every eligible
		/// node reads it.
		/// </summary>
		public SSIDProfile profileToBePasted;
		/// <summary>
		/// Pastes profileToBePasted onto every reachable device node. A CDeviceCfgException on one
		/// node is logged and the loop moves on to the next node.
		/// </summary>
		public void CApplyProfile()
		{
			try
			{
				foreach(MWTreeNodeWrapper node in APnodes)
				{
					// Applying a profile is for access point nodes only, so subnet and network-group
					// nodes, and any node whose Tag is not a device, are skipped. Every access point
					// node's Tag is a CNetworkDevice, and it is cast below to both IApBss and
					// CNetworkDevice.
					Type	t1		= typeof(CSubNetworks);
					Type	t2		= typeof(CMyNetworks);
					Type	t3		= typeof(CNetworkDevice);
					if(t1.IsInstanceOfType(node.Node.Tag) || t2.IsInstanceOfType(node.Node.Tag) || !t3.IsInstanceOfType(node.Node.Tag))
					{
						continue;
					}
					IApBss			ssid	= (IApBss)node.Node.Tag;
					CNetworkDevice cndx = (CNetworkDevice)node.Node.Tag;
					string		ip			= cndx.IPAddress;
					if(cndx.Status == NetworkDeviceStatus.NotInitialized)
						cndx.Open();
					else if(cndx.Status != NetworkDeviceStatus.HttpAccessible)
						cndx.UpdateDeviceInfo();
					if(cndx.Status != NetworkDeviceStatus.HttpAccessible)
					{
						mylog.Write("Nothing will be performed since the device is not accessible.");
						continue;
					}
					
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Applying profile ");	
						OnWorkChange(node.Node, workInfo);
					}				
					try
					{
						// The broadcast flag is always written first, even when no security change
						// follows. If this write throws CDeviceCfgException, the node is skipped
						// before any security setting is touched.
						ssid.IsSSIDBroadcasting = profileToBePasted.IsBroadcastingSSID;

						AuthenticationType	curAuthType = ssid.AuthType;
						EncryptionType		curEncType	= ssid.EncryptionState;
						
						// The security settings are written when the authentication type or the
						// encryption type differs from the profile, or when the profile carries a
						// WPA key, so a device with the same modes but a different key takes the
						// profile's key. Pasting a profile without a key onto a device that already
						// matches rewrites nothing but the broadcast flag.
						if(curAuthType.CompareTo(profileToBePasted.AuthType) != 0 || curEncType.CompareTo(profileToBePasted.EncType) != 0 || profileToBePasted.WPA_PSK_Key != null)
						{
							// An Open System profile with WEP only shows a modal message for each
							// node, which pauses the loop until it is closed, and nothing is
							// written.
							if(profileToBePasted.AuthType == AuthenticationType.OpenSystem)
							{
								if(profileToBePasted.EncType == EncryptionType.WEP40Only || profileToBePasted.EncType == EncryptionType.WEP128Only)
								{
									MessageBox.Show("No Support for configuration of WEP settings!");
								}
							}
							else if(profileToBePasted.AuthType == AuthenticationType.WPAPSK || profileToBePasted.AuthType == AuthenticationType.WPAPSK || profileToBePasted.AuthType == AuthenticationType.WPA2PSK)
							{
								// The defaults (wpa2 with automatic cipher) stand for wpa2_psk.
								// The PSK mode follows the authentication type, and the cipher
								// follows the encryption type on its own. For example,
								// wpa_tkip_psk with aes encryption gives PSKMode.WPAPSK with
								// CipherMode.AES.
								PSKMode		pskMode		  = PSKMode.WPA2PSK;
								CipherMode	pskCipherMode = CipherMode.AESandTKIP;
								if(profileToBePasted.AuthType == AuthenticationType.WPAPSK)
								{
									pskMode		= PSKMode.WPAPSK;
								}
								else if(profileToBePasted.AuthType == AuthenticationType.WPAPSK)
								{
									pskMode		= PSKMode.WPAPSK;
								}
								// Any encryption type other than TKIPOnly or AESCCMP leaves the
								// cipher at AESandTKIP.
								if(profileToBePasted.EncType == EncryptionType.TKIPOnly)
								{
									pskCipherMode = CipherMode.TKIP;
								}
								else if(profileToBePasted.EncType == EncryptionType.AESCCMP)
								{
									pskCipherMode = CipherMode.AES;
								}

								ssid.SetWpaPsk(profileToBePasted.WPA_PSK_Key, pskMode, pskCipherMode);
							}
							// Open System with TKIPOnly is not written; an alert is shown for each
							// node instead.
							if(profileToBePasted.AuthType == AuthenticationType.OpenSystem && profileToBePasted.EncType == EncryptionType.TKIPOnly)
							{
								MessageBox.Show("Can not set profile using Radius server!", "Alert", MessageBoxButtons.OK);
							}
							// Only the combination of Open System with no encryption clears the
							// device's security through SetNoEncryption.
							if(profileToBePasted.AuthType == AuthenticationType.OpenSystem && profileToBePasted.EncType == EncryptionType.NoEncryption)
							{
								ssid.SetNoEncryption();
							}
						}
					}
					catch(CDeviceCfgException ex)
					{
						mylog.Write("There is an exception in pasting profile on Access Point " + node.Node.Text + " at IP address " + ip + ". The AP may not be set correctly, please check! Exception message: " + ex.Message);
						continue;			
					}
					if(OnWorkChange != null)
					{
						WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished applying profile ");	
						OnWorkChange(node.Node, workInfo);

					}				
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in applying profile: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
		}

		/// <summary>
		/// Single node, and the object to attach to it, used by CCopyProfile and COpenNewAP in
		/// place of APnodes.
		/// </summary>
		public TreeNode	nodeToWorkOn;
		public object	objectToWorkOn;
		/// <summary>
		/// Reads one device's SSID settings into profileCopied. The cast on the next line is
		/// outside the try block, so a Tag that is not an IApBss throws to the caller. The finished
		/// event is raised after the finally block even when an exception was shown. RemoveAPNodes
		/// runs here too, although the method never reads APnodes.
		/// </summary>
		public void CCopyProfile()
		{
			IApBss		ssid	= (IApBss)nodeToWorkOn.Tag;
			if(OnWorkChange != null)
			{
				WorkItemEventArgs	workInfo = new WorkItemEventArgs("Substracting profile ");	
				OnWorkChange(nodeToWorkOn, workInfo);

			}
			try
			{
				
				// The first copy creates the profile; later copies clear and refill the same
				// instance.
				if(profileCopied == null)
					profileCopied = new SSIDProfile();
				else
					profileCopied.Clear();
				profileCopied.SSID	= ssid.SSID;
						
				profileCopied.AuthType	= ssid.AuthType;
				profileCopied.EncType	= ssid.EncryptionState;
				profileCopied.IsBroadcastingSSID = ssid.IsSSIDBroadcasting;
						
				// A key is captured for WPA-PSK and WPA2-PSK with TKIP, AES or both. For any other
				// type, only SSID, modes and the broadcast flag are copied.
				if(ssid.AuthType.CompareTo(AuthenticationType.OpenSystem) == 0)
				{
					if(ssid.EncryptionState.CompareTo(EncryptionType.WEP40Only)==0 || ssid.EncryptionState.CompareTo(EncryptionType.WEP128Only)==0)
					{
						MessageBox.Show("No support for WEP configurations!");
					}
				}
				else if(ssid.AuthType.CompareTo(AuthenticationType.WPAPSK)==0 || ssid.AuthType.CompareTo(AuthenticationType.WPA2PSK)==0)
				{
					// For WPA-PSK and WPA2-PSK ...
					if(ssid.EncryptionState.CompareTo(EncryptionType.TKIPOnly)==0 || ssid.EncryptionState.CompareTo(EncryptionType.AESCCMP)==0 || ssid.EncryptionState.CompareTo(EncryptionType.TKIPOrAESCCMP)==0)
					{
						// UseWPA_PSK_TKIP is set to true for all three cipher cases, AES-only
						// included, and the key value is read from the device.
						profileCopied.UseWPA_PSK_TKIP = true;
						profileCopied.WPA_PSK_Key		= ssid.WpaPskKeyValue;
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in copying profile: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
			finally
			{
				RemoveAPNodes();
			}
			if(OnWorkChange != null)
			{
				WorkItemEventArgs	workInfo = new WorkItemEventArgs("Finished substracting profile ");	
				OnWorkChange(nodeToWorkOn, workInfo);

			}
		}

		/// <summary>
		/// Attaches objectToWorkOn to nodeToWorkOn and opens it as a device. The Tag is assigned
		/// before Open, so the node keeps the object even when Open throws. Image index 3 is
		/// changed to 2 only when Open returns without an exception. APnodes is not used.
		/// </summary>
		public void COpenNewAP()
		{
			try
			{
				nodeToWorkOn.Tag			= objectToWorkOn;
				WirelessNetworks.CNetworkDevice	xcnd = (CNetworkDevice)objectToWorkOn;
				xcnd.Open();
				if(nodeToWorkOn.ImageIndex == 3 || nodeToWorkOn.SelectedImageIndex == 3)
				{
					nodeToWorkOn.ImageIndex	= 2;
					nodeToWorkOn.SelectedImageIndex = 2;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("exception in opening a new AP: " + ex.Message,
					"Exception",MessageBoxButtons.OK);
			}
		}

	}
}
