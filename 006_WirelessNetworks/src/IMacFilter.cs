using System;

namespace WirelessNetworks
{
    /// <summary>
    /// Block and forward are separate capabilities, each with its own in-use flag.
    /// </summary>
    public interface IMacFilter
    {
        /// <summary>
        /// Mac Filter can block, not forward.
        /// </summary>
        Boolean CanDoMACBlock { get; }

        /// <summary>
        /// Mac Filter can forward, not block.
        /// </summary>
        Boolean CanDoMACForward { get; }
        
        /// <summary>
        /// using block function.
        /// </summary>
        Boolean IsUsingMACFiltering { get; }

        /// <summary>
        /// using forward function.
        /// </summary>
        Boolean IsUsingMACFilterForwarding { get; }

        /// <summary>
        /// Add and Drop return Boolean to report success; UpdateMacFilterForwarding is a separate
        /// step.
        /// </summary>
        MACList ForwardList { get; }

        Boolean AddMacFilterForwardToList(MACAddress macAddress);
        void UpdateMacFilterForwarding();
        Boolean DropMacFilterForwardFromList(MACAddress macAddress);
        void DisableMacFForwarding();
    }
}
