// Stand-in for the Krypton toolkit: only the types and members that the connection dialog uses.
// Each control hands on to the matching Windows Forms control; the palette keeps the values the
// designer sets but draws nothing.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public enum PaletteModeManager { Custom }

    [System.Flags]
    public enum PaletteDrawBorders { Top = 1, Bottom = 2, Left = 4, Right = 8 }

    public enum TabBorderStyle { RoundedEqualSmall }

    public enum PaletteBackStyle { ControlClient }

    public enum LabelStyle { NormalControl }

    /// <summary>
    /// Text values of a control; setting Text sets the owner's Text.
    /// </summary>
    public class ContentValues
    {
        private readonly Control a_oOwner;

        public ContentValues(Control p_oOwner) { a_oOwner = p_oOwner; }

        public string Text { get { return a_oOwner.Text; } set { a_oOwner.Text = value; } }
    }

    /// <summary>
    /// A plain Form here, whereas the real KryptonForm draws its own title bar and border.
    /// </summary>
    public class KryptonForm : Form { }

    public class KryptonPanel : Panel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonButton : Button
    {
        public KryptonButton() { Values = new ContentValues(this); }

        public ContentValues Values { get; private set; }
    }

    public class KryptonLabel : Label
    {
        public KryptonLabel() { Values = new ContentValues(this); }

        public ContentValues Values { get; private set; }
    }

    public class KryptonCheckBox : CheckBox
    {
        public KryptonCheckBox() { Values = new ContentValues(this); }

        public ContentValues Values { get; private set; }

        public LabelStyle LabelStyle { get; set; }
    }

    public class KryptonComboBox : ComboBox, ISupportInitialize
    {
        /// <summary>
        /// Kept only; the stand-in always draws the plain combo box.
        /// </summary>
        public bool AlwaysActive { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonTextBox : TextBox
    {
        public bool AlwaysActive { get; set; }
    }

    public static class KryptonMessageBox
    {
        public static DialogResult Show(string p_osText, string p_osCaption, MessageBoxButtons p_enButtons, MessageBoxIcon p_enIcon)
        {
            // Shows the plain Windows Forms message box, whereas the real Krypton box is drawn in
            // the Krypton style.
            return MessageBox.Show(p_osText, p_osCaption, p_enButtons, p_enIcon);
        }
    }

    public class KryptonManager : Component
    {
        public KryptonManager(IContainer p_oContainer) { p_oContainer.Add(this); }

        /// <summary>
        /// Only stored here; in Krypton, a custom global palette restyles every Krypton control,
        /// which this stub never does.
        /// </summary>
        public KryptonPalette GlobalPalette { get; set; }

        public PaletteModeManager GlobalPaletteMode { get; set; }
    }

    #region Palette values

    public class PaletteText
    {
        public Font Font { get; set; }
        public Color Color1 { get; set; }
    }

    public class PaletteBorder
    {
        public PaletteDrawBorders DrawBorders { get; set; }
        public int Rounding { get; set; }
        public Color Color1 { get; set; }
    }

    public class PaletteContent
    {
        public PaletteText ShortText { get; } = new PaletteText();
        public PaletteText LongText { get; } = new PaletteText();
    }

    public class PaletteState
    {
        public PaletteBorder Border { get; } = new PaletteBorder();
        public PaletteContent Content { get; } = new PaletteContent();
    }

    public class PaletteStyle
    {
        public PaletteState StateCommon { get; } = new PaletteState();
        public PaletteState StateActive { get; } = new PaletteState();
    }

    public class PaletteHeaderStyles
    {
        public PaletteStyle HeaderPrimary { get; } = new PaletteStyle();
    }

    public class PaletteInputControlStyles
    {
        public PaletteStyle InputControlCommon { get; } = new PaletteStyle();
    }

    public class PaletteLabelStyle
    {
        public PaletteContent StateCommon { get; } = new PaletteContent();
    }

    public class PaletteLabelStyles
    {
        public PaletteLabelStyle LabelBoldControl { get; } = new PaletteLabelStyle();
    }

    public class KryptonPalette : Component
    {
        public KryptonPalette(IContainer p_oContainer) { p_oContainer.Add(this); }

        public PaletteStyle Common { get; } = new PaletteStyle();
        public PaletteHeaderStyles HeaderStyles { get; } = new PaletteHeaderStyles();
        public PaletteInputControlStyles InputControlStyles { get; } = new PaletteInputControlStyles();
        public PaletteLabelStyles LabelStyles { get; } = new PaletteLabelStyles();
    }

    #endregion
}
