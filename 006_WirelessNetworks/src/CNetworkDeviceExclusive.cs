namespace WirelessNetworks
{
    /// <summary>
    /// These are device details that are read only under exclusive access. They throw while the
    /// device is closed, offline or online.
    /// </summary>
    public class CNetworkDeviceExclusive : CNetworkDevice
    {
        public CNetworkDeviceExclusive()
        {
        }

        public CNetworkDeviceExclusive(string ip)
            : base(ip)
        {
        }

        #region Public Properties

        /*
         * IP Address
        */
        public override string IPAddress
        {
            get
            {
                // The address is stored and returned unchecked, whatever the status.
                return ipAddress;
            }
            set
            {
                ipAddress = value;
            }
        }

        /*
         * MAC Address
        */
        public override string MacAddress
        {
            // The checks run in a fixed order: Closed comes first, then OffLine or OnLine. An
            // empty value yields placeholder text and is never returned as an empty string, so
            // callers can show the result directly.
            get
            {
                // if the device is not opened, throw an exception
                if (status == NetworkDeviceStatus.Closed)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC address: Device not opened.");
                // if the device is offline or online, it is not accessible
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC address not updated: Device not accessible.");
                // if we haven't got the MAC address, we return text
                if (macAddress.Length == 0)
                    return "Unknown MAC Address";
                // Reached only when the status is none of Closed, OffLine or OnLine, so the device
                // must have been opened and granted exclusive access before the MAC address can be
                // read.
                return macAddress;
            }
        }

        /*
         * User name
        */
        public override string UserName
        {
            get
            {
                // The login values are plain get and set with no status check, so they can be set
                // before the device is opened.
                return username;
            }
            set
            {
                username = value;
            }
        }

        /*
         * Password access to http server
        */
        public override string PassWord
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /*
         * Device status
        */
        public override NetworkDeviceStatus Status
        {
            // The status has no public setter, so it only changes through members that can assign
            // the status field.
            get
            {
                return status;
            }
        }

        /*
         * Vendor name
        */
        public override string VendorName
        {
            get
            {
                // if the device is not opened, throw an exception
                if (status == NetworkDeviceStatus.Closed)
                    throw new CDeviceInvalidAccessException("Invalid access to Vendor name: Device not opened.");
                // if the device is offline or online, it is not accessible
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Vendor name not updated: Device not accessible.");
                // if we haven't got the Vendor name, we return text
                if (vendorName.Length == 0)
                    return "Unknown Vendor Name";
                // This has the same gate as MacAddress. A closed device raises
                // CDeviceInvalidAccessException, while an offline or online device raises
                // CDeviceWebAccessException.
                return vendorName;
            }
        }

        /*
         * Model name
        */
        public override string ModelName
        {
            get
            {
                // if the device is not opened, throw an exception
                if (status == NetworkDeviceStatus.Closed)
                    throw new CDeviceInvalidAccessException("Invalid access to Model name: Device not opened.");
                // if the device is offline or online, it is not accessible
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Model name not updated: Device not accessible.");
                // if we haven't got the Model name, we return text
                if (modelName.Length == 0)
                    return "Unknown Model name";
                // This has the same gate as MacAddress, so both exception types can come out of a
                // simple property read.
                return modelName;
            }
        }

        /*
         * Firmware version
        */
        public override string Firmware
        {
            get
            {
                // if the device is not opened, throw an exception
                if (status == NetworkDeviceStatus.Closed)
                    throw new CDeviceInvalidAccessException("Invalid access to Firmware version information: Device not opened.");
                // if the device is offline or online, it is not accessible
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Firmware version information not updated: Device not accessible.");
                // if we haven't got the Firmware version info, we return text
                if (firmwareVersion.Length == 0)
                    return "Unknown Firmware version information";
                // This has the same gate as MacAddress. Any status other than Closed, OffLine or
                // OnLine returns the stored firmware version, or placeholder text when it is
                // empty.
                return firmwareVersion;
            }
        }

        #endregion

        #region Public functions

        /*
         * Check if the device is available via http server access
        */
        public override void CheckDeviceHttpAccess()
        {
        }

        /*
         * Obtain device information, if it is available
        */
        public override void GetDeviceInfo()
        {
        }

        #endregion
    }
}
