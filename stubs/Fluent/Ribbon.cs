// Stand-in for the Fluent.Ribbon package (not served here): only the members SolarCellTest uses,
// built on WPF's own TabControl, GroupBox, Button and ComboBox.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    public class RibbonWindow : Window
    {
    }

    /// <summary>Shows its tab items; the selected tab shows its groups.</summary>
    public class Ribbon : TabControl
    {
        public event SelectionChangedEventHandler SelectedTabChanged;

        public int SelectedTabIndex
        {
            get => SelectedIndex;
            set => SelectedIndex = value;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedTabChanged?.Invoke(this, e);
        }
    }

    /// <summary>A tab whose content is its groups, side by side.</summary>
    [ContentProperty(nameof(Groups))]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Content = panel;
        }

        public UIElementCollection Groups => panel.Children;
    }

    /// <summary>A headed box whose controls stand side by side.</summary>
    [ContentProperty(nameof(Items))]
    public class RibbonGroupBox : GroupBox
    {
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonGroupBox()
        {
            Content = panel;
        }

        public UIElementCollection Items => panel.Children;
    }

    /// <summary>A button whose Header is its caption.</summary>
    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(Button),
            new PropertyMetadata(null, (d, e) => ((Button)d).Content = e.NewValue));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }
}
