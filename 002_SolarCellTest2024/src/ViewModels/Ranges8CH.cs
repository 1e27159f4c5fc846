/*
 * Holds one channel's range settings for the eight-channel unit: voltage and current range label
 * lists taken from shared declarations, the chosen index into each list, a current limit and a
 * channel name. Each settable value raises a change notification for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using telvoTro.Globals;
using System.Collections.Generic;

namespace telvoTro.ViewModels
{
    public class Ranges8CH : ObservableObject
    {
        public List<string> VoltageRanges { get; set; } = Declarations.VoltageRanges_8CH;
        public List<string> CurrentRanges { get; set; } = Declarations.CurrentRanges_8CH;

        private double currentLimit = 40;
        public double CurrentLimit
        {
            get => currentLimit;
            set => SetProperty(ref currentLimit, value);
        }

        /// <summary>
        /// Both indices start at 0, the first entry of their list; nothing here checks them against
        /// the list length.
        /// </summary>
        private int voltageRangeIndex = 0;
        public int VoltageRangeIndex
        {
            get => voltageRangeIndex;
            set => SetProperty(ref voltageRangeIndex, value);
        }

        private int currentRangeIndex = 0;
        public int CurrentRangeIndex
        {
            get => currentRangeIndex;
            set => SetProperty(ref currentRangeIndex, value);
        }

        private string channelName = "";

        public string ChannelName
        {
            get => channelName;
            set => SetProperty(ref channelName, value);
        }

    }
}
