using System;
using System.Runtime.InteropServices;

// The native types of the Windows Native Wifi API (wlanapi.h, windot11.h) that WlanCfgApi uses,
// with the Windows layouts and values.

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    /// <summary>
    /// The GUID takes 16 bytes in all: 4 for Data1, 2 each for Data2 and Data3, and 8 here.
    /// </summary>
    public fixed byte Data4[8];
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _DOT11_SSID
{
    public uint uSSIDLength;
    /// <summary>
    /// Only the first uSSIDLength of these 32 bytes belong to the SSID.
    /// </summary>
    public fixed byte ucSSID[32];
}

public enum _DOT11_BSS_TYPE
{
    dot11_BSS_type_infrastructure = 1,
}

public enum _DOT11_AUTH_ALGORITHM : uint
{
}

public enum _DOT11_CIPHER_ALGORITHM : uint
{
}

public enum _WLAN_INTERFACE_STATE
{
    wlan_interface_state_not_ready = 0,
    wlan_interface_state_connected = 1,
}

// WlanCfgApi only holds pointers to these two (and allocates the statistics by size), so no fields are laid out.
public struct _WLAN_BSS_LIST
{
}

public struct WLAN_STATISTICS
{
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _WLAN_INTERFACE_INFO
{
    public _GUID InterfaceGuid;
    /// <summary>
    /// A C# char is 2 bytes, so this is a buffer of 256 UTF-16 units.
    /// </summary>
    public fixed char strInterfaceDescription[256];
    public _WLAN_INTERFACE_STATE isState;
}

[StructLayout(LayoutKind.Sequential)]
public struct _WLAN_INTERFACE_INFO_LIST
{
    public uint dwNumberOfItems;
    public uint dwIndex;
    /// <summary>
    /// Copying this struct keeps only the first entry, so the others have to be read through a
    /// pointer to this field.
    /// </summary>
    public _WLAN_INTERFACE_INFO InterfaceInfo; // the first of dwNumberOfItems entries
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _WLAN_PROFILE_INFO
{
    public fixed char strProfileName[256];
    public uint dwFlags;
}

[StructLayout(LayoutKind.Sequential)]
public struct _WLAN_PROFILE_INFO_LIST
{
    public uint dwNumberOfItems;
    public uint dwIndex;
    public _WLAN_PROFILE_INFO ProfileInfo; // the first of dwNumberOfItems entries
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _WLAN_ASSOCIATION_ATTRIBUTES
{
    public _DOT11_SSID dot11Ssid;
    public _DOT11_BSS_TYPE dot11BssType;
    public fixed byte dot11Bssid[6];
    public uint dot11PhyType;
    public uint uDot11PhyIndex;
    public uint wlanSignalQuality;
    public uint ulRxRate;
    public uint ulTxRate;
}

[StructLayout(LayoutKind.Sequential)]
public struct _WLAN_SECURITY_ATTRIBUTES
{
    /// <summary>
    /// These are int, not bool, so each field stays 4 bytes and the struct stays blittable. Any
    /// nonzero value means true.
    /// </summary>
    public int bSecurityEnabled;
    public int bOneXEnabled;
    public _DOT11_AUTH_ALGORITHM dot11AuthAlgorithm;
    public _DOT11_CIPHER_ALGORITHM dot11CipherAlgorithm;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _WLAN_CONNECTION_ATTRIBUTES
{
    public _WLAN_INTERFACE_STATE isState;
    public _WLAN_CONNECTION_MODE wlanConnectionMode;
    public fixed char strProfileName[256];
    public _WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
    public _WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;
}

public enum _WLAN_CONNECTION_MODE
{
    wlan_connection_mode_profile = 0,
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _WLAN_CONNECTION_PARAMETERS
{
    public _WLAN_CONNECTION_MODE wlanConnectionMode;
    /// <summary>
    /// A raw pointer to a UTF-16 string. It must stay valid for as long as the native call uses it.
    /// </summary>
    public char* strProfile;
    public _DOT11_SSID* pDot11Ssid;
    public void* pDesiredBssidList;
    public _DOT11_BSS_TYPE dot11BssType;
    public uint dwFlags;
}

public enum _WLAN_INTF_OPCODE
{
    wlan_intf_opcode_interface_state = 6,
    wlan_intf_opcode_current_connection = 7,
}
