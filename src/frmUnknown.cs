/*
 * A dialog that asks the user to confirm a phone number, first name, last name and an optional
 * parent name, with OK enabled only while a first or last name is non-blank. The constructor lays
 * out the controls, clears them, wires the handlers, then writes the caller's values through the
 * public properties. OK trims the text boxes and closes with DialogResult.OK, after which the
 * caller reads the properties, which return trimmed text or null. The form listens for entity-name
 * and language changes to relabel itself, and unregisters the entity-name handler on close and on
 * dispose.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Client.Framework;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client.Phone.Action {
	public class frmUnknown : DevExpress.XtraEditors.XtraForm {
		private DevExpress.XtraEditors.LabelControl m_lblParentName;
		private DevExpress.XtraEditors.TextEdit m_txtParentName;
		private DevExpress.XtraEditors.SimpleButton m_cmdOK;
		private DevExpress.XtraEditors.SimpleButton m_cmdCancel;
		private System.Windows.Forms.PictureBox m_picInfo;
		private DevExpress.XtraEditors.TextEdit m_txtFirstName;
		private DevExpress.XtraEditors.TextEdit m_txtLastName;
		private DevExpress.XtraEditors.LabelControl m_lblInfo;
		private DevExpress.XtraEditors.PanelControl m_pnlMain;
		private DevExpress.XtraEditors.GroupControl m_grpInfo;
		private DevExpress.XtraEditors.LabelControl m_lblLastName;
		private DevExpress.XtraEditors.LabelControl m_lblFirstName;
		private DevExpress.XtraEditors.LabelControl m_lblPhoneNumber;
		private DevExpress.XtraEditors.TextEdit m_txtPhoneNumber;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by the ParentType setter and read again by onEntityNameChanged to rebuild the parent
		/// label.
		/// </summary>
		private EntityType m_parentType;

		public frmUnknown(string phoneNumber, string firstName, string lastName, string parentName, EntityType parentType, bool ifReadOnly) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			initControls();
			initEvents();

			PhoneNumber = phoneNumber; FirstName = firstName; LastName = lastName;

			// ParentType is assigned after changeUILanguage has run in initControls, so its
			// entity-based label text replaces the generic translated parent label.
			ParentName = parentName; ParentType = parentType; IfParentReadOnly = ifReadOnly;
		}

		private void initControls() {
			// Cancel is the default, so closing the window any way other than OK reports Cancel.
			DialogResult = DialogResult.Cancel;

			m_txtParentName.Text = ""; m_txtFirstName.Text = ""; m_txtLastName.Text = ""; m_txtPhoneNumber.Text = "";

			// Stays disabled until name_EditValueChanged sees a non-blank first or last name.
			m_cmdOK.Enabled = false;

			changeUILanguage();
		}

		private void initEvents() {
			this.Activated += new EventHandler(frmUnknown_Activated); 

			m_cmdOK.Click += new EventHandler(m_cmdOK_Click);
			m_cmdCancel.Click += new EventHandler(m_cmdCancel_Click);

			m_txtFirstName.EditValueChanged += new EventHandler(name_EditValueChanged);
			m_txtLastName.EditValueChanged += new EventHandler(name_EditValueChanged);
			m_txtParentName.EditValueChanged += new EventHandler(name_EditValueChanged);

			this.Closed += new EventHandler(frmUnknown_Closed);

			// This registration is removed both in frmUnknown_Closed and in Dispose.
			ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.EntityNameChanged", new EventModuleHandler(onEntityNameChanged)); 
			LanguageService.OnLanguageChanged += new LanguageChangedDlg(LanguageService_OnLanguageChanged);
		}

		private EventArgs onEntityNameChanged(string key, object sender, EventArgs e) {
			// The info text always names the Account entity, while the parent label follows
			// m_parentType; null is returned because the handler produces no result arguments.
			m_lblInfo.Text = string.Format("Please confirm the information below prior to populating a new {0} with the number:", Entity.GetCurrentEntityName(EntityType.Account, true, false)); 
			m_lblParentName.Text = string.Format("{0} name:", Entity.GetCurrentEntityName(m_parentType, true, true)); 

			return null;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Important: unregister the module related events
				ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.EntityNameChanged", new EventModuleHandler(onEntityNameChanged)); 
				LanguageService.OnLanguageChanged -= new LanguageChangedDlg(LanguageService_OnLanguageChanged);

				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUnknown));
			this.m_lblParentName = new DevExpress.XtraEditors.LabelControl();
			this.m_txtParentName = new DevExpress.XtraEditors.TextEdit();
			this.m_lblInfo = new DevExpress.XtraEditors.LabelControl();
			this.m_grpInfo = new DevExpress.XtraEditors.GroupControl();
			this.m_txtPhoneNumber = new DevExpress.XtraEditors.TextEdit();
			this.m_lblPhoneNumber = new DevExpress.XtraEditors.LabelControl();
			this.m_txtLastName = new DevExpress.XtraEditors.TextEdit();
			this.m_lblLastName = new DevExpress.XtraEditors.LabelControl();
			this.m_txtFirstName = new DevExpress.XtraEditors.TextEdit();
			this.m_lblFirstName = new DevExpress.XtraEditors.LabelControl();
			this.m_cmdOK = new DevExpress.XtraEditors.SimpleButton();
			this.m_cmdCancel = new DevExpress.XtraEditors.SimpleButton();
			this.m_picInfo = new System.Windows.Forms.PictureBox();
			this.m_pnlMain = new DevExpress.XtraEditors.PanelControl();
			((System.ComponentModel.ISupportInitialize)(this.m_txtParentName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_grpInfo)).BeginInit();
			this.m_grpInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_txtPhoneNumber.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_txtLastName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_txtFirstName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_picInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_pnlMain)).BeginInit();
			this.m_pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_lblParentName
			// 
			this.m_lblParentName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
			this.m_lblParentName.Location = new System.Drawing.Point(21, 41);
			this.m_lblParentName.Name = "m_lblParentName";
			this.m_lblParentName.Size = new System.Drawing.Size(113, 13);
			this.m_lblParentName.TabIndex = 0;
			this.m_lblParentName.Text = "Parent name:";
			// 
			// m_txtParentName
			// 
			this.m_txtParentName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_txtParentName.EditValue = "";
			this.m_txtParentName.Location = new System.Drawing.Point(140, 38);
			this.m_txtParentName.Name = "m_txtParentName";
			this.m_txtParentName.Properties.ReadOnly = true;
			this.m_txtParentName.Size = new System.Drawing.Size(194, 20);
			this.m_txtParentName.TabIndex = 1;
			// 
			// m_lblInfo
			// 
			this.m_lblInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_lblInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.m_lblInfo.Location = new System.Drawing.Point(66, 16);
			this.m_lblInfo.Name = "m_lblInfo";
			this.m_lblInfo.Size = new System.Drawing.Size(270, 26);
			this.m_lblInfo.TabIndex = 0;
			this.m_lblInfo.Text = "Please confirm the information below prior to populating a new contact with the n" +
				"ew phone number:";
			// 
			// m_grpInfo
			// 
			this.m_grpInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_grpInfo.Controls.Add(this.m_txtPhoneNumber);
			this.m_grpInfo.Controls.Add(this.m_lblPhoneNumber);
			this.m_grpInfo.Controls.Add(this.m_txtLastName);
			this.m_grpInfo.Controls.Add(this.m_lblLastName);
			this.m_grpInfo.Controls.Add(this.m_txtFirstName);
			this.m_grpInfo.Controls.Add(this.m_lblFirstName);
			this.m_grpInfo.Controls.Add(this.m_txtParentName);
			this.m_grpInfo.Controls.Add(this.m_lblParentName);
			this.m_grpInfo.Location = new System.Drawing.Point(16, 75);
			this.m_grpInfo.Name = "m_grpInfo";
			this.m_grpInfo.Size = new System.Drawing.Size(356, 151);
			this.m_grpInfo.TabIndex = 1;
			this.m_grpInfo.Text = "Information";
			// 
			// m_txtPhoneNumber
			// 
			this.m_txtPhoneNumber.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_txtPhoneNumber.EditValue = "";
			this.m_txtPhoneNumber.Location = new System.Drawing.Point(140, 116);
			this.m_txtPhoneNumber.Name = "m_txtPhoneNumber";
			this.m_txtPhoneNumber.Size = new System.Drawing.Size(194, 20);
			this.m_txtPhoneNumber.TabIndex = 6;
			// 
			// m_lblPhoneNumber
			// 
			this.m_lblPhoneNumber.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
			this.m_lblPhoneNumber.Location = new System.Drawing.Point(21, 119);
			this.m_lblPhoneNumber.Name = "m_lblPhoneNumber";
			this.m_lblPhoneNumber.Size = new System.Drawing.Size(113, 13);
			this.m_lblPhoneNumber.TabIndex = 5;
			this.m_lblPhoneNumber.Text = "Phone number:";
			// 
			// m_txtLastName
			// 
			this.m_txtLastName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_txtLastName.EditValue = "";
			this.m_txtLastName.Location = new System.Drawing.Point(140, 90);
			this.m_txtLastName.Name = "m_txtLastName";
			this.m_txtLastName.Size = new System.Drawing.Size(194, 20);
			this.m_txtLastName.TabIndex = 4;
			// 
			// m_lblLastName
			// 
			this.m_lblLastName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
			this.m_lblLastName.Location = new System.Drawing.Point(21, 93);
			this.m_lblLastName.Name = "m_lblLastName";
			this.m_lblLastName.Size = new System.Drawing.Size(113, 13);
			this.m_lblLastName.TabIndex = 3;
			this.m_lblLastName.Text = "Last name:";
			// 
			// m_txtFirstName
			// 
			this.m_txtFirstName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_txtFirstName.EditValue = "";
			this.m_txtFirstName.Location = new System.Drawing.Point(140, 64);
			this.m_txtFirstName.Name = "m_txtFirstName";
			this.m_txtFirstName.Size = new System.Drawing.Size(194, 20);
			this.m_txtFirstName.TabIndex = 2;
			// 
			// m_lblFirstName
			// 
			this.m_lblFirstName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
			this.m_lblFirstName.Location = new System.Drawing.Point(21, 67);
			this.m_lblFirstName.Name = "m_lblFirstName";
			this.m_lblFirstName.Size = new System.Drawing.Size(113, 13);
			this.m_lblFirstName.TabIndex = 1;
			this.m_lblFirstName.Text = "First name:";
			// 
			// m_cmdOK
			// 
			this.m_cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_cmdOK.Location = new System.Drawing.Point(117, 242);
			this.m_cmdOK.Name = "m_cmdOK";
			this.m_cmdOK.Size = new System.Drawing.Size(75, 26);
			this.m_cmdOK.TabIndex = 2;
			this.m_cmdOK.Text = "&OK";
			// 
			// m_cmdCancel
			// 
			this.m_cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cmdCancel.Location = new System.Drawing.Point(197, 242);
			this.m_cmdCancel.Name = "m_cmdCancel";
			this.m_cmdCancel.Size = new System.Drawing.Size(75, 26);
			this.m_cmdCancel.TabIndex = 3;
			this.m_cmdCancel.Text = "&Cancel";
			// 
			// m_picInfo
			// 
			this.m_picInfo.Image = ((System.Drawing.Image)(resources.GetObject("m_picInfo.Image")));
			this.m_picInfo.Location = new System.Drawing.Point(16, 16);
			this.m_picInfo.Name = "m_picInfo";
			this.m_picInfo.Size = new System.Drawing.Size(32, 32);
			this.m_picInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.m_picInfo.TabIndex = 6;
			this.m_picInfo.TabStop = false;
			// 
			// m_pnlMain
			// 
			this.m_pnlMain.Controls.Add(this.m_cmdOK);
			this.m_pnlMain.Controls.Add(this.m_cmdCancel);
			this.m_pnlMain.Controls.Add(this.m_picInfo);
			this.m_pnlMain.Controls.Add(this.m_grpInfo);
			this.m_pnlMain.Controls.Add(this.m_lblInfo);
			this.m_pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_pnlMain.Location = new System.Drawing.Point(0, 0);
			this.m_pnlMain.Name = "m_pnlMain";
			this.m_pnlMain.Size = new System.Drawing.Size(389, 280);
			this.m_pnlMain.TabIndex = 7;
			// 
			// frmUnknown
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.Appearance.BackColor = System.Drawing.SystemColors.Control;
			this.Appearance.Options.UseBackColor = true;
			this.ClientSize = new System.Drawing.Size(389, 280);
			this.Controls.Add(this.m_pnlMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmUnknown";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Call Populate";
			((System.ComponentModel.ISupportInitialize)(this.m_txtParentName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_grpInfo)).EndInit();
			this.m_grpInfo.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_txtPhoneNumber.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_txtLastName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_txtFirstName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_picInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_pnlMain)).EndInit();
			this.m_pnlMain.ResumeLayout(false);
			this.m_pnlMain.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Events
		private void frmUnknown_Activated(object sender, EventArgs e) {
			// A read-only parent box cannot be edited, so focus goes to the first name instead,
			// with the caret at the start.
			if (IfParentReadOnly) { m_txtFirstName.Focus(); m_txtFirstName.SelectionStart = 0; }
			else { m_txtParentName.Focus(); m_txtParentName.SelectionStart = 0; }
		}

		private void frmUnknown_Closed(object sender, EventArgs e) {
			ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.EntityNameChanged", new EventModuleHandler(onEntityNameChanged)); 
		}

		private void m_cmdOK_Click(object sender, EventArgs e) {
			// Trimmed text is written back before closing; the parent name is not trimmed here,
			// but its getter trims on read.
			this.m_txtFirstName.Text = this.m_txtFirstName.Text.Trim(); 
			this.m_txtLastName.Text = this.m_txtLastName.Text.Trim(); 
			this.m_txtPhoneNumber.Text = this.m_txtPhoneNumber.Text.Trim(); 

			DialogResult = DialogResult.OK; Close(); 
		}

		private void name_EditValueChanged(object sender, EventArgs e) {
			// Only first and last name count: first "  " and last "Smith" enables OK, both blank
			// disables it, and the phone number has no effect.
			m_cmdOK.Enabled = m_txtFirstName.Text.Trim().Length != 0 || m_txtLastName.Text.Trim().Length != 0;
		}

		private void m_cmdCancel_Click(object sender, EventArgs e) {
			DialogResult = DialogResult.Cancel; Close(); 
		}
		#endregion

		#region Information Property
		public bool IfParentReadOnly {
			get { return m_txtParentName.Properties.ReadOnly; }
			set { 
				// The read-only state lives in the editor itself, so the getter reads it back from
				// there; light gray marks the box as locked.
				if (value) { m_txtParentName.Properties.ReadOnly = true; m_txtParentName.BackColor = Color.LightGray; }
				else { m_txtParentName.Properties.ReadOnly = false; m_txtParentName.BackColor = Color.Empty; }
			}
		}

		public string ParentName {
			// Blank text comes back as null rather than "", e.g. "  Acme " gives "Acme" and "   "
			// gives null; the same rule holds for the three name and number properties below.
			get { return m_txtParentName.Text.Trim().Length == 0 ? null : m_txtParentName.Text.Trim(); }
			set { m_txtParentName.Text = value; }
		}

		public EntityType ParentType {
			set { m_parentType = value;
				  // AccountSub hides the parent row entirely; any other type shows it with a label
				  // built from that type's current entity name.
				  if (value == EntityType.AccountSub) { m_lblParentName.Visible = false; m_txtParentName.Visible = false; }
				  else { m_lblParentName.Visible = true; m_txtParentName.Visible = true; 

						m_lblParentName.Text = string.Format("{0} name:", Entity.GetCurrentEntityName(value, true, true)); 
				  }
			}
		}

		public string FirstName {
			get { return m_txtFirstName.Text.Trim().Length == 0 ? null : m_txtFirstName.Text.Trim(); }
			set { m_txtFirstName.Text = value; }
		}

		public string LastName {
			get { return m_txtLastName.Text.Trim().Length == 0 ? null : m_txtLastName.Text.Trim(); }
			set { m_txtLastName.Text = value; }
		}

		public string PhoneNumber {
			get { return m_txtPhoneNumber.Text.Trim().Length == 0 ? null : m_txtPhoneNumber.Text.Trim(); }
			set { m_txtPhoneNumber.Text = value; }
		}
		#endregion

		#region Multi-Language Functions
		// handle the language changed event
		private void LanguageService_OnLanguageChanged(object sender, string newLanguage) {
			// The event can be raised off the UI thread, so the relabel is marshalled with
			// BeginInvoke instead of touching controls directly.
			if (InvokeRequired) BeginInvoke(new changeUILanguageDlg(changeUILanguage)); 
			else changeUILanguage();
		}

		// multi-lanugage
		private delegate void changeUILanguageDlg();
		private void changeUILanguage() {
			// The language service is turned off
			if (!LanguageService.Enabled) return;

			this.Text = LanguageService.GetString("Form.Phone.LogPanel.frmUnknown.Title"); 
			m_lblInfo.Text = LanguageService.GetString("Form.Phone.LogPanel.frmUnknown.m_lblInfo"); 
			m_grpInfo.Text = LanguageService.GetString("Form.Phone.LogPanel.frmUnknown.m_grpInfo"); 
			// A later language change puts the generic parent label back, until ParentType is set
			// again or an entity-name change arrives.
			m_lblParentName.Text = LanguageService.GetString("Common.Label.ParentName"); 
			m_lblFirstName.Text = LanguageService.GetString("Common.Label.FirstName"); 
			m_lblLastName.Text = LanguageService.GetString("Common.Label.LastName"); 

			m_cmdOK.Text = LanguageService.GetString("Common.Button.Ok"); 
			m_cmdCancel.Text = LanguageService.GetString("Common.Button.Cancel"); 
		}
		#endregion
	}
}
