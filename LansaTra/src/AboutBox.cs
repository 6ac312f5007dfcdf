/*
 * Fills the About dialog with product details and, when the accounting system is installed, its
 * version, company name and client ID, and opens the product web pages from its two links.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using LansaTra.AccpacAPI;
using LansaTra.Helpers;

namespace LansaTra
{
    partial class AboutBox : Form
    {
        #region public methods
        public AboutBox()
        {
            // The designer has to build the controls before any of them can be given text below.
            InitializeComponent();

            this.Text = String.Format("About {0}", Helper.AssemblyProduct);
            groProduct.Text = Helper.AssemblyProduct;
            lblBuildNumber.Text = Helper.BuildNumber;
            linkLatestFeatures.Text = String.Format("The Latest {0} Features", Helper.AssemblyTitle);
            lblCopyright.Text = Helper.AssemblyCopyright;

            AccpacConfig cfg = AccpacConfig.GetInstance();
            // When the system is not installed, the three system fields keep the empty text the
            // designer gave them.
            if (cfg.IsInstalled)
            {
                txtSystemManagerVersion.Text = cfg.GetVersionString("ENG");
                txtCompany.Text = cfg.ClientName;
                txtClientID.Text = cfg.ClientID;
            }
        }
        #endregion

        #region private methods
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void linkLatestFeatures_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The URL comes from the application settings and is handed to the shell, which opens
            // it with whatever handles that address.
            System.Diagnostics.Process.Start(LansaTra.Properties.Settings.Default.URLLatestFeatures);
        }

        private void linkCompany_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(LansaTra.Properties.Settings.Default.URLLansaTra);
        }
        #endregion
    }
}
