/*
 * Defines one BSS: its SSID, broadcast flag, security state and the radios it runs on. The Can
 * flags report which features this BSS supports, so callers check them before changing settings.
 */
using System;
using System.Collections;

namespace WirelessNetworks
{
    /// <summary>
    /// The base interface for all Bss.
    /// </summary>
    public interface IApBss
    {
        Boolean CanDoSSIDHiding { get; }
        Boolean CanDoWPA { get; }
        Boolean CanDoRadiusSettings { get; }
        Boolean CapableOfVlan { get; }

        String SSID { get; set;}
        EncryptionType EncryptionState { get; }
        AuthenticationType AuthType { get; }

        /// <summary>
        /// Unlike EncryptionState and AuthType, this and SSID are settable directly.
        /// </summary>
        Boolean IsSSIDBroadcasting { get; set;}
        Boolean Is8021XEnabled { get; }

        WEPKey WepKeyValue { get; }
        WPAPSKKey WpaPskKeyValue { get; }

        ArrayList RadiosUsed { get; }

        void UseRadio(IRadio radio);
        void RemoveRadio(IRadio radio);

        Boolean SetNoEncryption();

        /// <summary>
        /// Security changes only go through SetNoEncryption or SetWpaPsk, each returning a Boolean.
        /// </summary>
        Boolean SetWpaPsk(WPAPSKKey key, PSKMode pskmode, CipherMode cipher);
    }
}
