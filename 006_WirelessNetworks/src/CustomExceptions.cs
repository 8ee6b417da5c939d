global using CustomExceptions;  // the drivers name these exceptions unqualified from namespace WirelessNetworks
using System;

namespace CustomExceptions
{
    /// <summary>
    /// A device member was used before Open() or after Close().
    /// </summary>
    public class CDeviceInvalidAccessException : Exception
    {
        public CDeviceInvalidAccessException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The device answers ping but not its web pages, so a setting can not be read or changed.
    /// </summary>
    public class CDeviceWebAccessException : Exception
    {
        public CDeviceWebAccessException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A device page or a setting was not as expected.
    /// </summary>
    public class CDeviceCfgException : Exception
    {
        public CDeviceCfgException(string message)
            : base(message)
        {
        }
    }
}
