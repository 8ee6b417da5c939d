/*
 * Describes one radio: channel, frequency, power, band and radio type, plus flags for power
 * switching and automatic channel choice.
 */
using System;

namespace WirelessNetworks
{
    public interface IRadio
    {
        Boolean CanSwitchOnOffWirelessPower { get; }
        Boolean CanAutoSwitchChannel { get; }
        int Frequency { get; set; }
        /// <summary>
        /// An int here, while SupportedChannels lists channels as strings.
        /// </summary>
        int ChannelNumber { get; set; }
        PowerStatus WirelessPower { get; set; }
        WirelessBand BandInUse { get; }
        RadioTypes TypeOfRadio { get; set; }
        /// <summary>
        ///     all available channels
        /// </summary>
        String[] SupportedChannels { get; }
    }
}
