/*
 * Shows an About dialog filled in from the licence, status and settings of the CD object passed to
 * the constructor. The constructor runs InitializeComponent first to create the controls. It then
 * tries to load an "Info" image from the executable's folder to replace the logo and tint the
 * panels, and writes licence text into the labels. Seat and portal counts treat 1 and int.MaxValue
 * as special cases. Clicking the support link opens its text through the shell, and clicking the
 * support-email label pops up a menu that copies that label's text.
 */
namespace A {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    public class AboutForm : Form {
        /// <summary>
        /// Kept from the constructor so the link handler can use License.ShortName as its message
        /// box caption.
        /// </summary>
        private CD server;
        private IContainer components;
        private Label labelUpdateServerCaption;
        private Label labelUpdateServer;
        private GroupBox groupBoxLicense;
        private Label labelLicencedToCaption;
        private Label labelLicenceExpiresCaption;
        private Label labelLicencedTo;
        private Label labelLicenceExpires;
        private GroupBox groupBoxBottomLine;
        private GroupBox groupBoxTopLine;
        private GroupBox groupBoxProduct;
        private Label labelLicenceStatusCaption;
        private Label labelLicenceStatus;
        private LinkLabel linkLabelSupport;
        private Button buttonOk;
        private Label labelSupportEmail;
        private Label labelWebSite;
        private Label labelServerAddress;
        private Label labelServerAddressCaption;
        private Label labelSupportEmailCaption;
        private Label labelCopyright;
        private GroupBox groupBoxConnection;
        private Label labelVersion;
        private Label labelProductName;
        private Label labelWebSiteCaption;
        private Label labelCopyrightCaption;
        private Label labelVersionCaption;
        private Label labelProductCaption;
        private PictureBox pictureBoxLogo;
        private ContextMenuStrip contextMenuEmail;
        private ToolStripMenuItem menuItemCopyEmail;

        public AboutForm(CD server) {
            // Taken before anything else as the fallback expiry, so a failed parse below makes the
            // "expires on" text show the moment the form was built.
            long expiryTicks = DateTime.Now.Ticks;
            // Must come first, because every label assigned below is created here; moving it later
            // would throw a NullReferenceException.
            InitializeComponent();
            String folder = new FileInfo(Application.ExecutablePath).DirectoryName;
            // Any load failure is swallowed inside LoadBackground, so a missing file keeps the
            // designer's logo and colours.
            LoadBackground(Path.Combine(folder, "Info"));
            this.server = server;
            Text = Text + " " + server.License.ProductName;
            labelProductName.Text = server.License.ProductName;
            labelVersion.Text = server.Status.Title + " (" + server.Status.Text + ")";
            labelCopyright.Text = this.LegalCopyright;
            labelServerAddress.Text = "-";
            // An empty Organization leaves the placeholder dash in place.
            if (server.License.Organization != "") {
                labelServerAddress.Text = server.License.Organization;
            }
            labelWebSite.Text = server.License.Name;
            labelUpdateServer.Text = server.License.Email;
            labelSupportEmail.Text = server.License.Edition;
            // int.MaxValue stands for no limit. For example, MaxGateways 5 with MaxConnectors 1
            // gives "5 Seats Allocated, 1 Portal Permitted".
            if (server.License.MaxGateways == 1) {
                labelLicenceStatus.Text = "" + "Seat Allocated";
            } else if (server.License.MaxGateways != int.MaxValue) {
                labelLicenceStatus.Text = "" + server.License.MaxGateways + " Seats Allocated";
            } else {
                labelLicenceStatus.Text = "" + "Unlimited Use";
            }
            // Appends to the seat text built just above, so this block must stay after it.
            if (server.License.MaxConnectors == 1) {
                labelLicenceStatus.Text = labelLicenceStatus.Text + ", " + "1 Portal Permitted";
            } else if (server.License.MaxConnectors != int.MaxValue) {
                labelLicenceStatus.Text = labelLicenceStatus.Text + ", " + server.License.MaxConnectors + " Virtual Portals";
            } else {
                labelLicenceStatus.Text = labelLicenceStatus.Text + ", " + "Unlimited Virtual Portals";
            }
            // Evaluation licences show a fixed caption instead of the value in server.License.Edition.
            if (server.License.Type == CD.LicenseType.Evaluation) {
                labelLicencedTo.Text = "" + "Evaluation Licence";
            } else {
                labelLicencedTo.Text = server.License.Edition;
            }
            String expiry = server.License.Expiry;
            DateTime maxDate = DateTime.MaxValue;
            long maxTicks = maxDate.Ticks;
            // Expiry is held as a tick count in text form; the text of DateTime.MaxValue.Ticks
            // means no expiry, and the constructor stops here.
            if (expiry == maxTicks.ToString()) {
                labelLicenceExpires.Text = "" + "License does not expire";
                return;
            }
            DateTime now = DateTime.Now;
            long nowTicks = now.Ticks;
            // Compares the current ticks and the expiry as strings, not numbers; if the current
            // text sorts first, the licence is shown as still running.
            if (String.Compare(nowTicks.ToString(), server.License.Expiry) < 0) {
                try {
                    // A parse failure is swallowed and leaves expiryTicks at the construction-time
                    // value.
                    expiryTicks = long.Parse(server.License.Expiry);
                } catch {}
                DateTime expiryDate = new DateTime(expiryTicks);
                // The date pattern comes from server.Settings.DateFormat, so the shown format follows that
                // setting rather than the current culture's default.
                labelLicenceExpires.Text = "" + "License expires on " + expiryDate.ToString(server.Settings.DateFormat);
                return;
            }
            // Reached when the current tick text sorts equal to or after the expiry text.
            labelLicenceExpires.Text = "" + "License has expired";
        }

        public string LegalCopyright {
            get {
                object[] attributes = CV.A().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyCopyrightAttribute) attributes[0]).Copyright;
            }
        }

        /// <summary>
        /// The whole body is wrapped, so a missing file or unreadable image leaves the designer
        /// settings unchanged.
        /// </summary>
        private void LoadBackground(String path) {
            try {
                Bitmap bitmap = new Bitmap(path);
                // The colour of one pixel in the top row becomes the background of the logo and
                // two group boxes, so they blend with the image.
                Color backColor = bitmap.GetPixel(bitmap.Height - 1, 0);
                pictureBoxLogo.Image = (Image) bitmap.Clone();
                pictureBoxLogo.BackColor = backColor;
                groupBoxConnection.BackColor = backColor;
                groupBoxProduct.BackColor = backColor;
            } catch {}
        }

        private void linkLabelSupport_LinkClicked(Object sender, LinkLabelLinkClickedEventArgs args) {
            try {
                // Hands the link text to the shell. A Win32Exception, raised when no program can
                // open it, shows a warning instead.
                Process.Start(linkLabelSupport.Text);
            } catch (Win32Exception) {
                MessageBox.Show("" + "There is no any programme assigned to start URL addresses. Would you like to windows find a one for you.", server.License.ShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void menuItemCopyEmail_Click(Object sender, EventArgs args) {
            // Skips an empty label, since Clipboard.SetText rejects null or empty text.
            if (!String.IsNullOrEmpty(labelSupportEmail.Text)) {
                Clipboard.SetText(labelSupportEmail.Text);
            }
        }

        private void labelSupportEmail_MouseClick(Object sender, MouseEventArgs args) {
            // Opens the copy menu just below the label, at the horizontal position of the click.
            contextMenuEmail.Show(labelSupportEmail, args.X, labelSupportEmail.Height);
        }

        /// <summary>
        /// Disposing components also disposes contextMenuEmail, which was created inside that
        /// container.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, places them in three group boxes and wires up the handlers.
        /// buttonOk is both the accept and the cancel button, so Enter and Escape both close the
        /// dialog with OK.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutForm));
            pictureBoxLogo = new PictureBox();
            groupBoxConnection = new GroupBox();
            labelUpdateServer = new Label();
            labelUpdateServerCaption = new Label();
            labelWebSite = new Label();
            labelWebSiteCaption = new Label();
            labelServerAddress = new Label();
            labelServerAddressCaption = new Label();
            labelLicenceExpires = new Label();
            labelLicencedTo = new Label();
            labelLicenceExpiresCaption = new Label();
            labelLicencedToCaption = new Label();
            labelLicenceStatus = new Label();
            labelLicenceStatusCaption = new Label();
            labelSupportEmail = new Label();
            labelSupportEmailCaption = new Label();
            buttonOk = new Button();
            linkLabelSupport = new LinkLabel();
            groupBoxProduct = new GroupBox();
            labelCopyright = new Label();
            labelCopyrightCaption = new Label();
            labelVersion = new Label();
            labelVersionCaption = new Label();
            labelProductName = new Label();
            labelProductCaption = new Label();
            groupBoxTopLine = new GroupBox();
            groupBoxBottomLine = new GroupBox();
            groupBoxLicense = new GroupBox();
            contextMenuEmail = new ContextMenuStrip(components);
            menuItemCopyEmail = new ToolStripMenuItem();
            ((ISupportInitialize) pictureBoxLogo).BeginInit();
            groupBoxConnection.SuspendLayout();
            groupBoxProduct.SuspendLayout();
            groupBoxLicense.SuspendLayout();
            contextMenuEmail.SuspendLayout();
            SuspendLayout();
            pictureBoxLogo.BackColor = Color.FromArgb(249, 239, 232);
            pictureBoxLogo.Image = (Image) resources.GetObject("pictureBoxLogo.Image");
            pictureBoxLogo.Location = new Point(0, 0);
            pictureBoxLogo.Margin = new Padding(4);
            pictureBoxLogo.Name = "pictureBoxLogo";
            pictureBoxLogo.Size = new Size(548, 388);
            pictureBoxLogo.TabIndex = 0;
            pictureBoxLogo.TabStop = false;
            groupBoxConnection.BackColor = Color.FromArgb(249, 239, 232);
            groupBoxConnection.Controls.Add(labelUpdateServer);
            groupBoxConnection.Controls.Add(labelUpdateServerCaption);
            groupBoxConnection.Controls.Add(labelWebSite);
            groupBoxConnection.Controls.Add(labelWebSiteCaption);
            groupBoxConnection.Controls.Add(labelServerAddress);
            groupBoxConnection.Controls.Add(labelServerAddressCaption);
            groupBoxConnection.Location = new Point(8, 171);
            groupBoxConnection.Margin = new Padding(4);
            groupBoxConnection.Name = "groupBoxConnection";
            groupBoxConnection.Padding = new Padding(4);
            groupBoxConnection.Size = new Size(532, 89);
            groupBoxConnection.TabIndex = 2;
            groupBoxConnection.TabStop = false;
            groupBoxConnection.Text = "" + "Connection";
            labelUpdateServer.Location = new Point(149, 59);
            labelUpdateServer.Margin = new Padding(4, 0, 4, 0);
            labelUpdateServer.Name = "labelUpdateServer";
            labelUpdateServer.Size = new Size(375, 20);
            labelUpdateServer.TabIndex = 5;
            labelUpdateServer.Text = "-";
            labelUpdateServerCaption.Location = new Point(8, 59);
            labelUpdateServerCaption.Margin = new Padding(4, 0, 4, 0);
            labelUpdateServerCaption.Name = "labelUpdateServerCaption";
            labelUpdateServerCaption.Size = new Size(133, 20);
            labelUpdateServerCaption.TabIndex = 4;
            labelUpdateServerCaption.Text = "" + "Software Update Server";
            labelWebSite.BackColor = Color.Transparent;
            labelWebSite.Location = new Point(149, 39);
            labelWebSite.Margin = new Padding(4, 0, 4, 0);
            labelWebSite.Name = "labelWebSite";
            labelWebSite.Size = new Size(375, 20);
            labelWebSite.TabIndex = 3;
            labelWebSite.Text = "-";
            labelWebSiteCaption.BackColor = Color.Transparent;
            labelWebSiteCaption.Location = new Point(8, 39);
            labelWebSiteCaption.Margin = new Padding(4, 0, 4, 0);
            labelWebSiteCaption.Name = "labelWebSiteCaption";
            labelWebSiteCaption.Size = new Size(115, 20);
            labelWebSiteCaption.TabIndex = 2;
            labelWebSiteCaption.Text = "" + "Website";
            labelServerAddress.BackColor = Color.Transparent;
            labelServerAddress.Location = new Point(149, 20);
            labelServerAddress.Margin = new Padding(4, 0, 4, 0);
            labelServerAddress.Name = "labelServerAddress";
            labelServerAddress.Size = new Size(375, 20);
            labelServerAddress.TabIndex = 1;
            labelServerAddress.Text = "-";
            labelServerAddressCaption.BackColor = Color.Transparent;
            labelServerAddressCaption.Location = new Point(8, 20);
            labelServerAddressCaption.Margin = new Padding(4, 0, 4, 0);
            labelServerAddressCaption.Name = "labelServerAddressCaption";
            labelServerAddressCaption.Size = new Size(115, 20);
            labelServerAddressCaption.TabIndex = 0;
            labelServerAddressCaption.Text = "" + "Server";
            labelLicenceExpires.Location = new Point(149, 79);
            labelLicenceExpires.Margin = new Padding(4, 0, 4, 0);
            labelLicenceExpires.Name = "labelLicenceExpires";
            labelLicenceExpires.Size = new Size(375, 20);
            labelLicenceExpires.TabIndex = 0;
            labelLicenceExpires.Text = "-";
            labelLicencedTo.Location = new Point(149, 59);
            labelLicencedTo.Margin = new Padding(4, 0, 4, 0);
            labelLicencedTo.Name = "labelLicencedTo";
            labelLicencedTo.Size = new Size(375, 20);
            labelLicencedTo.TabIndex = 5;
            labelLicencedTo.Text = "-";
            labelLicenceExpiresCaption.Location = new Point(8, 79);
            labelLicenceExpiresCaption.Margin = new Padding(4, 0, 4, 0);
            labelLicenceExpiresCaption.Name = "labelLicenceExpiresCaption";
            labelLicenceExpiresCaption.Size = new Size(155, 20);
            labelLicenceExpiresCaption.TabIndex = 6;
            labelLicenceExpiresCaption.Text = "Expires";
            labelLicencedToCaption.Location = new Point(8, 59);
            labelLicencedToCaption.Margin = new Padding(4, 0, 4, 0);
            labelLicencedToCaption.Name = "labelLicencedToCaption";
            labelLicencedToCaption.Size = new Size(155, 20);
            labelLicencedToCaption.TabIndex = 4;
            labelLicencedToCaption.Text = "" + "Licensed To";
            labelLicenceStatus.BackColor = Color.Transparent;
            labelLicenceStatus.Location = new Point(149, 39);
            labelLicenceStatus.Margin = new Padding(4, 0, 4, 0);
            labelLicenceStatus.Name = "labelLicenceStatus";
            labelLicenceStatus.Size = new Size(375, 20);
            labelLicenceStatus.TabIndex = 3;
            labelLicenceStatus.Text = "-";
            labelLicenceStatusCaption.BackColor = Color.Transparent;
            labelLicenceStatusCaption.Location = new Point(8, 39);
            labelLicenceStatusCaption.Margin = new Padding(4, 0, 4, 0);
            labelLicenceStatusCaption.Name = "labelLicenceStatusCaption";
            labelLicenceStatusCaption.Size = new Size(115, 20);
            labelLicenceStatusCaption.TabIndex = 2;
            labelLicenceStatusCaption.Text = "" + "Licence";
            labelSupportEmail.BackColor = Color.Transparent;
            labelSupportEmail.Location = new Point(149, 20);
            labelSupportEmail.Margin = new Padding(4, 0, 4, 0);
            labelSupportEmail.Name = "labelSupportEmail";
            labelSupportEmail.Size = new Size(375, 20);
            labelSupportEmail.TabIndex = 1;
            labelSupportEmail.Text = "-";
            labelSupportEmail.MouseClick += new MouseEventHandler(labelSupportEmail_MouseClick);
            labelSupportEmailCaption.BackColor = Color.Transparent;
            labelSupportEmailCaption.Location = new Point(8, 20);
            labelSupportEmailCaption.Margin = new Padding(4, 0, 4, 0);
            labelSupportEmailCaption.Name = "labelSupportEmailCaption";
            labelSupportEmailCaption.Size = new Size(115, 20);
            labelSupportEmailCaption.TabIndex = 0;
            labelSupportEmailCaption.Text = "" + "Support";
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(440, 395);
            buttonOk.Margin = new Padding(4);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(100, 28);
            buttonOk.TabIndex = 6;
            buttonOk.Text = "" + "OK";
            buttonOk.UseVisualStyleBackColor = true;
            linkLabelSupport.Location = new Point(24, 401);
            linkLabelSupport.Margin = new Padding(4, 0, 4, 0);
            linkLabelSupport.Name = "linkLabelSupport";
            linkLabelSupport.Size = new Size(408, 28);
            linkLabelSupport.TabIndex = 5;
            linkLabelSupport.TabStop = true;
            linkLabelSupport.Text = "www.vendor.example/support";
            linkLabelSupport.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelSupport_LinkClicked);
            groupBoxProduct.BackColor = Color.FromArgb(249, 239, 232);
            groupBoxProduct.Controls.Add(labelCopyright);
            groupBoxProduct.Controls.Add(labelCopyrightCaption);
            groupBoxProduct.Controls.Add(labelVersion);
            groupBoxProduct.Controls.Add(labelVersionCaption);
            groupBoxProduct.Controls.Add(labelProductName);
            groupBoxProduct.Controls.Add(labelProductCaption);
            groupBoxProduct.Location = new Point(8, 71);
            groupBoxProduct.Margin = new Padding(4);
            groupBoxProduct.Name = "groupBoxProduct";
            groupBoxProduct.Padding = new Padding(4);
            groupBoxProduct.Size = new Size(532, 92);
            groupBoxProduct.TabIndex = 1;
            groupBoxProduct.TabStop = false;
            groupBoxProduct.Text = "" + "Product";
            labelCopyright.BackColor = Color.Transparent;
            labelCopyright.Location = new Point(149, 62);
            labelCopyright.Margin = new Padding(4, 0, 4, 0);
            labelCopyright.Name = "labelCopyright";
            labelCopyright.Size = new Size(375, 20);
            labelCopyright.TabIndex = 5;
            labelCopyright.Text = "-";
            labelCopyrightCaption.BackColor = Color.Transparent;
            labelCopyrightCaption.Location = new Point(8, 59);
            labelCopyrightCaption.Margin = new Padding(4, 0, 4, 0);
            labelCopyrightCaption.Name = "labelCopyrightCaption";
            labelCopyrightCaption.Size = new Size(113, 20);
            labelCopyrightCaption.TabIndex = 4;
            labelCopyrightCaption.Text = "" + "Copyright";
            labelVersion.BackColor = Color.Transparent;
            labelVersion.Location = new Point(149, 39);
            labelVersion.Margin = new Padding(4, 0, 4, 0);
            labelVersion.Name = "labelVersion";
            labelVersion.Size = new Size(375, 20);
            labelVersion.TabIndex = 3;
            labelVersion.Text = "-";
            labelVersionCaption.BackColor = Color.Transparent;
            labelVersionCaption.Location = new Point(8, 39);
            labelVersionCaption.Margin = new Padding(4, 0, 4, 0);
            labelVersionCaption.Name = "labelVersionCaption";
            labelVersionCaption.Size = new Size(113, 20);
            labelVersionCaption.TabIndex = 2;
            labelVersionCaption.Text = "" + "Version";
            labelProductName.BackColor = Color.Transparent;
            labelProductName.Location = new Point(149, 20);
            labelProductName.Margin = new Padding(4, 0, 4, 0);
            labelProductName.Name = "labelProductName";
            labelProductName.Size = new Size(375, 20);
            labelProductName.TabIndex = 1;
            labelProductName.Text = "-";
            labelProductCaption.BackColor = Color.Transparent;
            labelProductCaption.Location = new Point(8, 20);
            labelProductCaption.Margin = new Padding(4, 0, 4, 0);
            labelProductCaption.Name = "labelProductCaption";
            labelProductCaption.Size = new Size(113, 20);
            labelProductCaption.TabIndex = 0;
            labelProductCaption.Text = "" + "Product";
            groupBoxTopLine.Location = new Point(-1, 62);
            groupBoxTopLine.Margin = new Padding(4);
            groupBoxTopLine.Name = "groupBox1";
            groupBoxTopLine.Padding = new Padding(4);
            groupBoxTopLine.Size = new Size(600, 2);
            groupBoxTopLine.TabIndex = 0;
            groupBoxTopLine.TabStop = false;
            groupBoxTopLine.Text = "groupBox1";
            groupBoxBottomLine.Location = new Point(0, 385);
            groupBoxBottomLine.Margin = new Padding(4);
            groupBoxBottomLine.Name = "groupBox2";
            groupBoxBottomLine.Padding = new Padding(4);
            groupBoxBottomLine.Size = new Size(600, 2);
            groupBoxBottomLine.TabIndex = 4;
            groupBoxBottomLine.TabStop = false;
            groupBoxBottomLine.Text = "groupBox2";
            groupBoxLicense.BackColor = Color.FromArgb(249, 239, 232);
            groupBoxLicense.Controls.Add(labelLicenceExpires);
            groupBoxLicense.Controls.Add(labelSupportEmailCaption);
            groupBoxLicense.Controls.Add(labelLicencedTo);
            groupBoxLicense.Controls.Add(labelSupportEmail);
            groupBoxLicense.Controls.Add(labelLicenceExpiresCaption);
            groupBoxLicense.Controls.Add(labelLicenceStatusCaption);
            groupBoxLicense.Controls.Add(labelLicencedToCaption);
            groupBoxLicense.Controls.Add(labelLicenceStatus);
            groupBoxLicense.Location = new Point(8, 267);
            groupBoxLicense.Margin = new Padding(4);
            groupBoxLicense.Name = "groupBoxLicense";
            groupBoxLicense.Padding = new Padding(4);
            groupBoxLicense.Size = new Size(532, 111);
            groupBoxLicense.TabIndex = 3;
            groupBoxLicense.TabStop = false;
            groupBoxLicense.Text = "" + "License";
            contextMenuEmail.Items.AddRange(new ToolStripItem[] {menuItemCopyEmail});
            contextMenuEmail.Name = "contextMenuEmail";
            contextMenuEmail.Size = new Size(207, 50);
            menuItemCopyEmail.Name = "menuItemCopyEmail";
            menuItemCopyEmail.Size = new Size(206, 24);
            menuItemCopyEmail.Text = "" + "Copy Support Email";
            menuItemCopyEmail.Click += new EventHandler(menuItemCopyEmail_Click);
            base.AcceptButton = buttonOk;
            base.AutoScaleDimensions = new SizeF(8f, 16f);
            base.AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            CancelButton = buttonOk;
            base.ClientSize = new Size(548, 428);
            base.Controls.Add(groupBoxLicense);
            base.Controls.Add(groupBoxBottomLine);
            base.Controls.Add(groupBoxTopLine);
            base.Controls.Add(groupBoxProduct);
            base.Controls.Add(linkLabelSupport);
            base.Controls.Add(buttonOk);
            base.Controls.Add(groupBoxConnection);
            base.Controls.Add(pictureBoxLogo);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Margin = new Padding(4);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "AboutForm";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            base.Text = "" + "About";
            ((ISupportInitialize) pictureBoxLogo).EndInit();
            groupBoxConnection.ResumeLayout(false);
            groupBoxProduct.ResumeLayout(false);
            groupBoxLicense.ResumeLayout(false);
            contextMenuEmail.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
