/*
 * Builds a selection panel for forming a channel group and reads the choice back. Setup must run
 * first: it fills pnl with one GroupBox per SMU, each holding a WrapPanel of CheckBoxes tagged
 * with their Channel. The check and unCheck handlers then keep the selection within one SMU's box
 * by disabling and re-enabling the other boxes' CheckBoxes. GetSelectedChannels walks the same pnl
 * tree and returns the Channel tags of the ticked boxes. Area and IsSameArea are plain bindable
 * values with no logic here.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using telvoTro.Globals;

namespace telvoTro.ViewModels
{
    public class CreateGroupVM : ObservableObject
    {
        /// <summary>
        /// Shared tree that Setup fills and that GetSelectedChannels and both handlers walk; each
        /// GroupBox's Content is a WrapPanel whose children are all CheckBoxes, and the handlers'
        /// casts rely on that.
        /// </summary>
        public StackPanel pnl = new StackPanel();

        #region properties
        private double area = 1;
        public double Area
        {
            get { return area; }

            set
            {
                SetProperty(ref area, value);
            }
        }
        private bool isSameArea = true;
        public bool IsSameArea
        {
            get { return isSameArea; }
            set
            {
                SetProperty(ref isSameArea, value);
            }
        }

        #endregion

        public void Setup()
        {
            for(int i=0; i< Declarations.SMUs.Count; i++)
            {
                // The SMU itself goes into Tag and its colour is used as the border, so each box
                // shows which instrument its channels belong to.
                GroupBox gb = new GroupBox() { Header = Declarations.SMUs[i].Name , BorderBrush = Declarations.SMUs[i].SMUcolor , Tag = Declarations.SMUs[i]};
                WrapPanel wp = new WrapPanel();
                gb.Content = wp;
                for(int j=0; j< Declarations.Channels.Count; j++)
                {
                    Channel ch = Declarations.Channels[j];
                    // SMUindex is compared with i + 1, so channel indices count SMUs from one: a
                    // channel with SMUindex 2 lands in the box built for Declarations.SMUs[1].
                    if (ch.SMUindex == i + 1)
                    {
                        // The Channel goes into Tag; GetSelectedChannels and unCheck read the
                        // channel back from there.
                        CheckBox cb = new CheckBox() { Content = ch.lblOwner.Content, Tag = ch, Margin = new Thickness(5,5,5,5) };
                        wp.Children.Add(cb);
                        
                        cb.Checked += new RoutedEventHandler(check);
                        cb.Unchecked += new RoutedEventHandler(unCheck);
                        // A channel whose GroupIndex is anything other than "-", or whose
                        // start/stop text reads "Stop", is shown but cannot be ticked; unCheck
                        // applies the same rule when it re-enables boxes.
                        if (ch.GroupIndex != "-") cb.IsEnabled = false;
                        if (ch.BtnStartStopText == "Stop") cb.IsEnabled = false;
                    }
                }
                pnl.Children.Add(gb);
            }
        }
        /// <summary>
        /// Returns the ticked channels in panel order: SMU box by SMU box, then left to right
        /// within each WrapPanel. The list is empty when nothing is ticked.
        /// </summary>
        public List<Channel> GetSelectedChannels()
        {
            List<Channel> selectedChannels = new List<Channel>();
            for(int i=0; i< pnl.Children.Count; i++)
            {
                if (pnl.Children[i].GetType() == typeof(GroupBox))
                {
                    GroupBox gb = (GroupBox)pnl.Children[i];
                    WrapPanel wp = (WrapPanel)gb.Content;
                    for(int j=0; j< wp.Children.Count; j++)
                    {
                        CheckBox cb = (CheckBox)wp.Children[j];
                        if (cb.IsChecked == true)
                        {
                            selectedChannels.Add((Channel)cb.Tag);
                        }
                    }
                }
            }
            return selectedChannels;
        }
        /// <summary>
        /// Runs on every tick. For each ticked box it disables every unticked box in all other SMU
        /// boxes, so only the SMU holding a ticked channel stays selectable. For example, ticking a
        /// channel under SMU 1 greys out the free boxes of SMU 2 and SMU 3. It never re-enables
        /// anything; that is left to unCheck.
        /// </summary>
        private void check(object sender, EventArgs e)
        {
            //set the out of group channels to disable
            for(int i=0; i< pnl.Children.Count; i++)
            {
                if (pnl.Children[i].GetType() == typeof(GroupBox))
                {
                    GroupBox gb = (GroupBox)pnl.Children[i];
                    WrapPanel wp = (WrapPanel)gb.Content;
                    for(int j=0; j< wp.Children.Count; j++)
                    {
                        CheckBox cb = (CheckBox)wp.Children[j];
                        if(cb.IsChecked==true)
                        {
                            for(int k=0; k< pnl.Children.Count; k++)
                            {
                                if (pnl.Children[k].GetType() == typeof(GroupBox))
                                {
                                    GroupBox gb2 = (GroupBox)pnl.Children[k];
                                    if(gb!=gb2)
                                    {
                                        WrapPanel wp2 = (WrapPanel)gb2.Content;
                                        for(int l=0; l< wp2.Children.Count; l++)
                                        {
                                            CheckBox cb2 = (CheckBox)wp2.Children[l];
                                            if(cb2.IsChecked==false)
                                            {
                                                cb2.IsEnabled = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Restores selectability only once no box anywhere is ticked. Unticking one of two ticked
        /// channels on the same SMU leaves the other SMUs disabled.
        /// </summary>
        private void unCheck(object sender, EventArgs e)
        {
            bool isAllUnChecked = true;
            foreach(GroupBox gb in pnl.Children)
            {
                WrapPanel wp = (WrapPanel)gb.Content;
                foreach(CheckBox cb in wp.Children)
                {
                    if(cb.IsChecked==true)
                    {
                        isAllUnChecked = false;
                    }
                }
            }
            if(isAllUnChecked)
            {
                foreach(GroupBox gb in pnl.Children)
                {
                    WrapPanel wp = (WrapPanel)gb.Content;
                    foreach(CheckBox cb in wp.Children)
                    {
                        Channel ch = (Channel)cb.Tag;
                        // Same eligibility rule as Setup, so channels already grouped or running
                        // stay disabled.
                        if (ch.GroupIndex == "-" && ch.BtnStartStopText != "Stop") cb.IsEnabled = true;
                    }
                }
            }
        }
    }
}
