/*
 * Builds a panel with one clickable label per declared group and collects the groups the user
 * clicks into a removal list. Setup must run before the panel is shown, and each click turns its
 * label red and adds that group to the list at most once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using telvoTro.Globals;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace telvoTro.ViewModels
{
    public class RemoveGroupVM : ObservableObject
    {
        public StackPanel pnl = new StackPanel();
        public List<Group> GroupsToRemove = new List<Group>();

        public void Setup()
        {
            foreach (var group in Declarations.Groups)
            {
                // Tag carries the group, so the click handler can get it back without a lookup.
                Label lbl = new Label() { Width = 180, Height = 60, Background = Brushes.LightGray, Margin = new Thickness(5, 0, 5, 5), 
                    HorizontalContentAlignment = HorizontalAlignment.Center, Content = group.FullName, Tag=group};
                pnl.Children.Add(lbl);
                lbl.MouseDown += lbl_mouseDown;
            }
        }

        private void lbl_mouseDown(object sender, System.EventArgs e)
        {
            var lbl = (Label)sender;
            lbl.Foreground = Brushes.White;
            lbl.Background = Brushes.Red;
            var g = (Group)lbl.Tag;
            // The Contains check stops a second click on the same label from adding its group
            // again.
            if (!GroupsToRemove.Contains(g))
            {
                GroupsToRemove.Add(g);
            }
        }
    }
}
