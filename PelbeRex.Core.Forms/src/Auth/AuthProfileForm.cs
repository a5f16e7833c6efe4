/*
 * Shows the signed-in account's name, email, edition, licence dates and avatar, all read from
 * AuthState when Initialize runs, and lets the user sign out or remove a legacy licence.
 * Initialize picks one of three date layouts: a renewal date, an expiry date, or no date with the
 * edition and status labels moved up. The sign-out button first checks for unsaved changes, then
 * shows a confirmation that depends on the licence kind. Only when both pass does it close the
 * form with DialogResult OK for the caller to act on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core.Forms.Auth
{
    /// <summary>
    /// Profile dialog for the signed-in account. Call Initialize after construction and before
    /// showing; until then the labels keep their designer placeholder text.
    /// </summary>
    internal class AuthProfileForm : Form
    {
        /// <summary>
        /// Set only by Initialize and read only by CheckForUnsavedChanges.
        /// </summary>
        private Library m_Library;

        private System.ComponentModel.IContainer components = null;
        private BasePanel m_PanelMain;
        private PictureBox m_PictureBoxBanner;
        private PictureBox m_PictureBoxAvatar;
        private Label m_LabelExpiresOrRenews;
        private Label m_LabelEdition;
        private Label m_LabelEmail;
        private Label m_LabelName;
        private Label m_LabelActive;
        private LinkLabel m_RenewLinkLabel;
        private Button m_ButtonSignOut;

        public AuthProfileForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The library is kept only so sign-out can ask about unsaved changes; null skips that
        /// prompt.
        /// </summary>
        public void Initialize(Library library)
        {
            m_Library = library;

            m_LabelName.Text = AuthState.GetUsername();
            m_LabelEmail.Text = AuthState.GetEmail();

            // For an edition of "Pro" on a trial licence this reads "Pro Edition (Trial)"; a
            // non-trial licence gets no suffix.
            m_LabelEdition.Text =
                AuthState.GetLicenseEdition() + " Edition" +
                (AuthState.IsTrialLicense() ? " (Trial)" : "");

            // Cleared first so no designer placeholder date stays on screen whichever branch runs
            // below.
            m_LabelExpiresOrRenews.Text = "";

            // Show remove license button
            if (AuthState.UsingLegacyLicense)
            {
                // The longer caption needs a wider button; moving left by 20 keeps the right edge
                // at 344, the same as 264 + 75 for "Sign Out".
                m_ButtonSignOut.Text = "Remove License";
                m_ButtonSignOut.Width = 100;
                m_ButtonSignOut.Location = new Point(244, 12);
            }

            // Show renew date
            if (AuthState.LicenseHasRenewalData() && !AuthState.IsLicenseFreeTier())
            {
                // Renewal data wins over expiry data when both exist, and free-tier licences show
                // neither.
                string dateString = AuthState.GetLicenseRenewsOn();
                m_LabelExpiresOrRenews.Text = "Renews on " + dateString;

                m_LabelActive.Text = "Active";
            }

            // Show expiry date
            else if (AuthState.HasExpiryData() && !AuthState.IsLicenseFreeTier())
            {
                string dateString = AuthState.GetLicenseExpiresOn();
                // Read once so the date prefix and the status label below always agree.
                bool expired = AuthState.LicenseIsExpired();
                m_LabelExpiresOrRenews.Text = (expired ? "Expired on " : "Expires on ") + dateString;

                m_LabelActive.Text = expired ? "Expired" : "Active";
            }
            else
            {
                // Hide expiry date label and shift edition &
                // active label up to give a cleaner look

                m_LabelExpiresOrRenews.Visible = false;

                // Takes the hidden label's slot at y 140 so no blank row sits between the avatar
                // and the renew link.
                m_LabelEdition.Location = new Point(17, 140);
                m_LabelActive.Location = new Point(298, 140);
            }

            // Load profile image
            if (AuthState.GetProfileImage() != null)
            {
                // 65 by 65 matches the avatar PictureBox size set in InitializeComponent.
                m_PictureBoxAvatar.Image = ProfileAvatar.CreateRectangle(AuthState.GetProfileImage(), 65, 65);
            }
            else
            {
                // With no profile image the avatar is drawn from the username initial at the same
                // size.
                m_PictureBoxAvatar.Image = ProfileAvatar.CreateRectangle(AuthState.GetUsernameInitial(), 65, 65, null);
            }
        }

        /// <summary>
        /// Returns false only when the user declines; with no library or no changes it returns true
        /// without asking.
        /// </summary>
        private bool CheckForUnsavedChanges()
        {
            // The short-circuit keeps HasChanges from being called when Initialize was given no
            // library.
            if (m_Library != null && m_Library.HasChanges())
            {
                DialogResult actionResult = CoreFormsShared.ApplicationMessageBox("The current Library will be saved. Continue?", MessageBoxButtons.YesNo);

                if (actionResult == DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        private void RenewLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Initialize never hides this link, so it is offered in every date layout, including
            // the free-tier one.
            CoreFormsShared.LoadWebPage("https://www.vendor.example/profile-update/");
        }

        private void ButtonSignOut_Click(object sender, EventArgs e)
        {
            // Check for unsaved changes
            if (!CheckForUnsavedChanges())
            {
                return;
            }

            // Confirm appropriately
            if (AuthState.UsingLegacyLicense)
            {
                // Legacy licences get their own prompt naming the file deletion; any answer but No
                // goes on to close the form.
                if (CoreFormsShared.ApplicationMessageBox("Confirm remove Legacy License", "Are you sure you want to delete your legacy license file, and sign out of PelbeRex?", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }
            }
            else
            {
                // Other licences use the shared sign-out confirmation; a false result leaves the
                // form open.
                if (!Shared.ConfirmSignOut())
                {
                    return;
                }
            }

            // Setting DialogResult to OK tells the caller to sign out or remove the licence;
            // cancelling any prompt leaves the form open.
            DialogResult = DialogResult.OK;

            // Close runs after DialogResult is set, so a modal caller receives OK.
            Close();
        }

        /// <summary>
        /// Designer components are released only on an explicit dispose, then the base form is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: every control sits on a panel docked to fill the 359 by 199 client
        /// area. Initialize later overrides the sign-out button's caption, width and position and
        /// the edition and status label positions set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_PanelMain = new BasePanel();
            this.m_ButtonSignOut = new Button();
            this.m_RenewLinkLabel = new LinkLabel();
            this.m_LabelActive = new Label();
            this.m_PictureBoxBanner = new PictureBox();
            this.m_PictureBoxAvatar = new PictureBox();
            this.m_LabelExpiresOrRenews = new Label();
            this.m_LabelEdition = new Label();
            this.m_LabelEmail = new Label();
            this.m_LabelName = new Label();
            this.m_PanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxBanner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxAvatar)).BeginInit();
            this.SuspendLayout();
            //
            // PanelMain
            //
            this.m_PanelMain.BorderColor = Color.FromArgb(198, 197, 216);
            this.m_PanelMain.Controls.Add(this.m_ButtonSignOut);
            this.m_PanelMain.Controls.Add(this.m_RenewLinkLabel);
            this.m_PanelMain.Controls.Add(this.m_LabelActive);
            this.m_PanelMain.Controls.Add(this.m_PictureBoxBanner);
            this.m_PanelMain.Controls.Add(this.m_PictureBoxAvatar);
            this.m_PanelMain.Controls.Add(this.m_LabelExpiresOrRenews);
            this.m_PanelMain.Controls.Add(this.m_LabelEdition);
            this.m_PanelMain.Controls.Add(this.m_LabelEmail);
            this.m_PanelMain.Controls.Add(this.m_LabelName);
            this.m_PanelMain.Dock = DockStyle.Fill;
            this.m_PanelMain.Location = new Point(0, 0);
            this.m_PanelMain.Name = "PanelMain";
            this.m_PanelMain.Padding = new Padding(1);
            this.m_PanelMain.PaintBottomBorder = false;
            this.m_PanelMain.PaintLeftBorder = false;
            this.m_PanelMain.PaintRightBorder = false;
            this.m_PanelMain.PaintTopBorder = false;
            this.m_PanelMain.Size = new Size(359, 199);
            this.m_PanelMain.TabIndex = 20;
            //
            // ButtonSignOut
            //
            this.m_ButtonSignOut.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_ButtonSignOut.FlatStyle = FlatStyle.Flat;
            this.m_ButtonSignOut.ForeColor = Color.Gray;
            this.m_ButtonSignOut.Location = new Point(264, 12);
            this.m_ButtonSignOut.Name = "ButtonSignOut";
            this.m_ButtonSignOut.Size = new Size(75, 23);
            this.m_ButtonSignOut.TabIndex = 31;
            this.m_ButtonSignOut.Text = "Sign Out";
            this.m_ButtonSignOut.UseVisualStyleBackColor = true;
            this.m_ButtonSignOut.Click += new EventHandler(this.ButtonSignOut_Click);
            //
            // RenewLinkLabel
            //
            this.m_RenewLinkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_RenewLinkLabel.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.m_RenewLinkLabel.LinkArea = new LinkArea(0, 100);
            this.m_RenewLinkLabel.Location = new Point(17, 169);
            this.m_RenewLinkLabel.Margin = new Padding(0);
            this.m_RenewLinkLabel.Name = "RenewLinkLabel";
            this.m_RenewLinkLabel.Size = new Size(162, 27);
            this.m_RenewLinkLabel.TabIndex = 30;
            this.m_RenewLinkLabel.TabStop = true;
            this.m_RenewLinkLabel.Text = "Update subscription";
            this.m_RenewLinkLabel.UseCompatibleTextRendering = true;
            this.m_RenewLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.RenewLinkLabel_LinkClicked);
            //
            // LabelActive
            //
            this.m_LabelActive.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_LabelActive.AutoSize = true;
            this.m_LabelActive.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelActive.ForeColor = Color.Gray;
            this.m_LabelActive.Location = new Point(298, 125);
            this.m_LabelActive.Name = "LabelActive";
            this.m_LabelActive.Size = new Size(37, 13);
            this.m_LabelActive.TabIndex = 28;
            this.m_LabelActive.Text = "Active";
            //
            // PictureBoxBanner
            //
            this.m_PictureBoxBanner.Image = Properties.Resources.PelbeRexLogo24;
            this.m_PictureBoxBanner.Location = new Point(19, 12);
            this.m_PictureBoxBanner.Name = "PictureBoxBanner";
            this.m_PictureBoxBanner.Size = new Size(117, 23);
            this.m_PictureBoxBanner.TabIndex = 26;
            this.m_PictureBoxBanner.TabStop = false;
            //
            // PictureBoxAvatar
            //
            this.m_PictureBoxAvatar.Location = new Point(19, 47);
            this.m_PictureBoxAvatar.Name = "PictureBoxAvatar";
            this.m_PictureBoxAvatar.Size = new Size(65, 65);
            this.m_PictureBoxAvatar.TabIndex = 24;
            this.m_PictureBoxAvatar.TabStop = false;
            //
            // LabelExpiresOrRenews
            //
            this.m_LabelExpiresOrRenews.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_LabelExpiresOrRenews.AutoSize = true;
            this.m_LabelExpiresOrRenews.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelExpiresOrRenews.Location = new Point(17, 147);
            this.m_LabelExpiresOrRenews.Name = "LabelExpiresOrRenews";
            this.m_LabelExpiresOrRenews.Size = new Size(117, 13);
            this.m_LabelExpiresOrRenews.TabIndex = 23;
            this.m_LabelExpiresOrRenews.Text = "Expires on dd/mm/yyyy";
            //
            // LabelEdition
            //
            this.m_LabelEdition.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_LabelEdition.AutoSize = true;
            this.m_LabelEdition.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelEdition.Location = new Point(17, 125);
            this.m_LabelEdition.Name = "LabelEdition";
            this.m_LabelEdition.Size = new Size(39, 13);
            this.m_LabelEdition.TabIndex = 22;
            this.m_LabelEdition.Text = "Edition";
            //
            // LabelEmail
            //
            this.m_LabelEmail.AutoSize = true;
            this.m_LabelEmail.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_LabelEmail.ForeColor = Color.Gray;
            this.m_LabelEmail.Location = new Point(93, 83);
            this.m_LabelEmail.Name = "LabelEmail";
            this.m_LabelEmail.Size = new Size(93, 13);
            this.m_LabelEmail.TabIndex = 21;
            this.m_LabelEmail.Text = "name@name.example";
            //
            // LabelName
            //
            this.m_LabelName.AutoSize = true;
            this.m_LabelName.Font = new Font("Microsoft Sans Serif", 16F, FontStyle.Bold);
            this.m_LabelName.Location = new Point(88, 52);
            this.m_LabelName.Name = "LabelName";
            this.m_LabelName.Size = new Size(237, 26);
            this.m_LabelName.TabIndex = 20;
            this.m_LabelName.Text = "FirstName LastName";
            //
            // AuthProfileForm
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(359, 199);
            this.Controls.Add(this.m_PanelMain);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthProfileForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Profile";
            this.m_PanelMain.ResumeLayout(false);
            this.m_PanelMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxBanner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_PictureBoxAvatar)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
