/*
 * Main form that builds every screen once, registers each under a name in Screens, and opens on
 * the main screen. Every screen is constructed with this form, and screens such as AdjustInventory
 * measure text with its Graphics and list font in their constructors. For that reason
 * InitializeComponent runs before any screen is created. Losing activation disconnects the shared
 * scanner client; screen Show methods and Utils.MyMsgBox connect it again where they need it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Symbol.MT2000.UserInterface;
using Symbol.MT2000.ScannerServices;

using SIS.Properties;

namespace SIS
{
	public class MainForm : ListForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			// Required for Windows Form Designer support
            InitializeComponent();
            // Lets pending window messages run before the screens are built.
            Application.DoEvents();

            // Create menu screens
            Screens["Main"] = new MainScreen(this);
            // Each screen object lives for the life of the form and is reused on every visit.
            Screens["ro"] = new ROScreen(this);
            Screens["po"] = new POScreen(this);
            Screens["receiving"] = new Receiving(this);
            Screens["inventory"] = new Inventory(this);
            Screens["adjustinventory"] = new AdjustInventory(this);
            Screens["tools"] = new Tools(this);
            Screens["barcode"] = new Barcode(this);
            Screens["about"] = new About(this);
            Screens["options"] = new OptionsScreen(this);
            Screens["beepoptions"] = new BeepOptionsScreen(this);
            Screens["parameters"] = new ParametersScreen(this);
            Screens["batterystatus"] = new BatteryStatus(this);

            this.Activated += new EventHandler(FormActivated);
            this.Deactivate += new EventHandler(FormDeactivated);
            // The main screen is the first one shown.
            this.PushScreen(Screens["Main"]);
        }

        private void FormActivated(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Runs whenever the form loses activation, for example when another window takes focus.
        /// Utils.MyMsgBox restores a connection dropped this way while its box is shown.
        /// </summary>
        private void FormDeactivated(object sender, EventArgs e)
        {
            Program.scannerServicesClient.Disconnect();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.LeftSoftKeyText = "Menu";
            this.Name = "MainForm";
            this.RightSoftKeyText = "Close";
            this.TitleText = "Base App";
            this.ResumeLayout(false);
        }
		#endregion
	}
}
