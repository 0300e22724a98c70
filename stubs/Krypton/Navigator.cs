// Stand-in for the Krypton navigator: a TabControl with the settings the connection dialog's
// designer sets, which are kept but not drawn.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    public enum BarItemSizing { Individual }

    public enum ButtonDisplayLogic { None }

    public enum CloseButtonAction { None }

    public enum ButtonDisplay { Hide }

    public class NavigatorBar
    {
        public Size ItemMinimumSize { get; set; }
        public BarItemSizing ItemSizing { get; set; }
        public TabBorderStyle TabBorderStyle { get; set; }
    }

    public class NavigatorButton
    {
        public ButtonDisplayLogic ButtonDisplayLogic { get; set; }
        public CloseButtonAction CloseButtonAction { get; set; }
        public ButtonDisplay CloseButtonDisplay { get; set; }
    }

    /// <summary>
    /// The real Krypton navigator is its own control rather than a TabControl. Deriving from
    /// TabControl here is what lets the tests find it as TabControl and use TabPages and
    /// SelectedIndex.
    /// </summary>
    public class KryptonNavigator : TabControl, ISupportInitialize
    {
        public NavigatorBar Bar { get; } = new NavigatorBar();

        public NavigatorButton Button { get; } = new NavigatorButton();

        /// <summary>
        /// The pages are the tab control's own pages.
        /// </summary>
        public TabPageCollection Pages { get { return TabPages; } }

        public PaletteBackStyle PageBackStyle { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonPage : TabPage, ISupportInitialize
    {
        public Size AutoHiddenSlideSize { get; set; }
        public int Flags { get; set; }
        public bool LastVisibleSet { get; set; }
        public string ToolTipTitle { get; set; }
        public string UniqueName { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
