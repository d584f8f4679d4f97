// Stand-in for DevExpress XtraEditors, which no registry serves: the editors that frmUnknown's
// designer code uses, built on plain Windows Forms controls.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Unlike DevExpress, which also has Default and Vertical, this stub has only None and
    /// Horizontal.
    /// </summary>
    public enum LabelAutoSizeMode { None, Horizontal }

    public class XtraForm : Form
    {
        private readonly AppearanceObject m_appearance = new AppearanceObject();

        public AppearanceObject Appearance
        {
            get { return m_appearance; }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            if (m_appearance.Options.UseBackColor) BackColor = m_appearance.BackColor;
            base.OnLoad(e);
        }
    }

    public class AppearanceObject
    {
        private readonly AppearanceOptions m_options = new AppearanceOptions();

        public Color BackColor { get; set; }

        public AppearanceOptions Options
        {
            get { return m_options; }
        }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
    }

    public class LabelControl : Label
    {
        public LabelAutoSizeMode AutoSizeMode
        {
            get { return AutoSize ? LabelAutoSizeMode.Horizontal : LabelAutoSizeMode.None; }
            set { AutoSize = value == LabelAutoSizeMode.Horizontal; }
        }
    }

    public class TextEdit : TextBox
    {
        private readonly RepositoryItemTextEdit m_properties;

        public TextEdit()
        {
            m_properties = new RepositoryItemTextEdit(this);
        }

        public event System.EventHandler EditValueChanged;

        public RepositoryItemTextEdit Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// Reading gives back the text, so a value set comes back as its string form, not the
        /// object DevExpress keeps.
        /// </summary>
        public object EditValue
        {
            get { return Text; }
            set { Text = System.Convert.ToString(value); }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            if (EditValueChanged != null) EditValueChanged(this, e);
        }
    }

    /// <summary>
    /// The editor's settings; ReadOnly is the box's own.
    /// </summary>
    public class RepositoryItemTextEdit : ISupportInitialize
    {
        private readonly TextBox m_editor;

        public RepositoryItemTextEdit(TextBox editor)
        {
            m_editor = editor;
        }

        public bool ReadOnly
        {
            get { return m_editor.ReadOnly; }
            set { m_editor.ReadOnly = value; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class SimpleButton : Button
    {
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}
