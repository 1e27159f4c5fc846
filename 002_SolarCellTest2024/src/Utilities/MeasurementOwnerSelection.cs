/*
 * Keeps track of which channel or group is currently selected. It paints that owner's label light
 * blue, paints the rest of its kind light gray, and raises the matching selection event. Choosing
 * one kind clears the other, so at most one of SelectedChannel and SelectedGroup is set after a
 * selection.
 */
using System;
using System.Windows.Media;
using telvoTro.ViewModels;

namespace telvoTro.Utilities
{
    /// <summary>
    /// This class selects the currentry selected measurement owner and makes others unselected
    /// </summary>
    public static class MeasurementOwnerSelection
    {
        public static Channel SelectedChannel { get; set; }
        public static Group SelectedGroup { get; set; }

        public static EventHandler ChannelSelectionChanged;
        public static EventHandler GroupSelectionChanged;
        public static EventHandler DataloggerSelectionChanged;

        /// <summary>
        /// Matches the exact runtime type, so a subclass of Channel or Group, or any other owner
        /// type, changes nothing and raises no event.
        /// </summary>
        public static void SelectMeasurementOwner(IMeasurementOwner owner)
        {
            if (owner.GetType() == typeof(Channel))
            {
                Channel ch = (Channel)owner;
                SelectedChannel = ch;
                SelectedGroup = null;

                // Only channel labels are repainted here; group labels keep their last colors, and
                // the group branch likewise leaves channel labels alone.
                foreach (var c in Globals.Declarations.Channels)
                {
                    if (c == ch)
                    {
                        c.lblOwner.Background = Brushes.LightBlue;
                    }
                    else
                    {
                        c.lblOwner.Background = Brushes.LightGray;
                    }
                }

                ChannelSelectionChanged?.Invoke(null, EventArgs.Empty);
            }
            else if (owner.GetType() == typeof(Group))
            {
                Group gr = (Group)owner;
                SelectedGroup = gr;
                SelectedChannel = null;
                foreach (var g in Globals.Declarations.Groups)
                {
                    if (g == gr)
                    {
                        g.lblOwner.Background = Brushes.LightBlue;
                    }
                    else
                    {
                        g.lblOwner.Background = Brushes.LightGray;
                    }
                }

                GroupSelectionChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
