/*
 * Adds "Send with…" buttons to the Share tab of the Office Backstage view for the hosts listed in
 * SupportedApps (Excel, Word and PowerPoint). A click on either wired button disables both buttons
 * and asks OfficeDocumentCopyService for a copy of the active document. It then starts a helper
 * executable from the assembly directory with that path and waits for the helper to exit. Startup
 * completion is forwarded to ControllerSystemIOStatic.AddInStartup, and the COM registration hooks
 * delegate to the Add-in Express base class.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Access;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using Brirotro.CryptshareForOffice.Controllers;
using Brirotro.CryptshareForOffice.Helpers;
using Application = System.Windows.Forms.Application;

namespace Brirotro.CryptshareForOffice
{
    /// <summary>
    /// Guid and ProgId form the COM identity that registration writes and Office loads, so changing
    /// either registers a different add-in.
    /// </summary>
    [Guid("5B7D4886-45D4-48AE-B843-AC64E6612C37"), ProgId("csofficeshare.AddinModule")]
    public class AddinModule : ADXAddinModule
    {
        #region helping methods

        public AddinModule()
        {
            // Runs before InitializeComponent so that Windows Forms visual styles are on before
            // any image lists or controls are created.
            Application.EnableVisualStyles();
            InitializeComponent();
        }

        /// <summary>
        /// Creates the container lazily, so callers never get null even if InitializeComponent has
        /// not yet assigned it.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
                components = new Container();
            return components;
        }

        /// <summary>
        /// Invoked during COM registration of the assembly and handled entirely by the Add-in
        /// Express base class.
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }

        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        /// <summary>
        /// Yields null when the base module's current instance is not of this type.
        /// </summary>
        public static AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        /// <summary>
        /// Each host accessor is a safe cast, so it returns null unless Office is running that
        /// particular application.
        /// </summary>
        public Microsoft.Office.Interop.Access._Application AccessApp
        {
            get { return HostApplication as Microsoft.Office.Interop.Access._Application; }
        }

        public Microsoft.Office.Interop.Excel._Application ExcelApp
        {
            get { return HostApplication as Microsoft.Office.Interop.Excel._Application; }
        }

        public Microsoft.Office.Interop.Word._Application WordApp
        {
            get { return HostApplication as Microsoft.Office.Interop.Word._Application; }
        }

        public Microsoft.Office.Interop.PowerPoint._Application PowerPointApp
        {
            get { return HostApplication as Microsoft.Office.Interop.PowerPoint._Application; }
        }
        #endregion

        #region add-in events

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            ControllerSystemIOStatic.AddInStartup();
        }

        #endregion

        #region event handling

        private void adxBackstageRegularButtonSendWithCryptshare_OnClick(object sender, IRibbonControl control)
        {
            try
            {
                // Both wired buttons stay disabled until the helper exits or an exception is
                // caught.
                SetSendWithCryptshareButtonActivityStatus(false);

                // The path is quoted so that spaces survive as one argument; C:\My Docs\a.docx
                // becomes "C:\My Docs\a.docx". A null result interpolates to a bare pair of
                // quotes.
                var fileFullPath =
                    $"\"{OfficeDocumentCopyService.CopyOfficeDocument()}\"";

                // Strips the added quotes to test the real path, so a null or empty copy result
                // skips the launch but still re-enables the buttons.
                if (!string.IsNullOrEmpty(fileFullPath.Trim('"')))
                {
                    var processStartInfo =
                        new ProcessStartInfo(
                            $"{ControllerSystemIOStatic.GetAssemblyDirectory}\\Brirotro.VelneDor.exe");
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // Arguments are the quoted document path followed by the literal flag true.
                    processStartInfo.Arguments = $"{fileFullPath} true";

                    using (var process = Process.Start(processStartInfo))
                    {
                        // Process.Start can return null, hence the null-conditional. WaitForExit
                        // blocks this click handler until the helper finishes.
                        process?.WaitForExit();
                    }
                }

                SetSendWithCryptshareButtonActivityStatus(true);
            }
            catch (Exception exception)
            {
                // Re-enabling here keeps a failed copy or launch from leaving both buttons
                // disabled for the rest of the session.
                SetSendWithCryptshareButtonActivityStatus(true);
                MessageBox.Show(exception.Message, @"EXCEPTION", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Only these two buttons have OnClick wired to the send handler, so only they are toggled.
        /// </summary>
        private void SetSendWithCryptshareButtonActivityStatus(bool state)
        {
            adxBackstageRegularButton1_sendWithCryptshare.Enabled = state;
            adxBackstageRegularButton2_sendWithCryptshare.Enabled = state;
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            // Disposes everything created with the components container, which includes every
            // image list and Backstage control built in InitializeComponent.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.imageListCryptshareRibbon = new System.Windows.Forms.ImageList(this.components);
            this.adxBackstageRegularButton2 = new AddinExpress.MSO.ADXBackstageRegularButton(this.components);
            this.adxBackstageTaskFormGroupTask2 = new AddinExpress.MSO.ADXBackstageTaskFormGroupTask(this.components);
            this.adxBackstageGroup2 = new AddinExpress.MSO.ADXBackstageGroup(this.components);
            this.adxBackstageRegularButton3 = new AddinExpress.MSO.ADXBackstageRegularButton(this.components);
            this.adxBackstageTaskFormGroupTask1 = new AddinExpress.MSO.ADXBackstageTaskFormGroupTask(this.components);
            this.adxBackstageTaskFormGroupTask3 = new AddinExpress.MSO.ADXBackstageTaskFormGroupTask(this.components);
            this.adxBackstageGroup3 = new AddinExpress.MSO.ADXBackstageGroup(this.components);
            this.adxBackstageTaskFormGroupCategory2 = new AddinExpress.MSO.ADXBackstageTaskFormGroupCategory(this.components);
            this.adxBackstageView1 = new AddinExpress.MSO.ADXBackstageView(this.components);
            this.adxBackstageTab1 = new AddinExpress.MSO.ADXBackstageTab(this.components);
            this.adxBackstageTaskFormGroup1 = new AddinExpress.MSO.ADXBackstageTaskFormGroup(this.components);
            this.adxBackstageTaskFormGroupCategory1 = new AddinExpress.MSO.ADXBackstageTaskFormGroupCategory(this.components);
            this.adxBackstageTaskFormGroupTask4 = new AddinExpress.MSO.ADXBackstageTaskFormGroupTask(this.components);
            this.adxBackstageGroup1 = new AddinExpress.MSO.ADXBackstageGroup(this.components);
            this.adxBackstageRegularButton2_sendWithCryptshare = new AddinExpress.MSO.ADXBackstageRegularButton(this.components);
            this.imageListCryptshareRibbonSmall = new System.Windows.Forms.ImageList(this.components);
            this.adxBackstageLayoutContainer2 = new AddinExpress.MSO.ADXBackstageLayoutContainer(this.components);
            this.adxBackstageImageControl1 = new AddinExpress.MSO.ADXBackstageImageControl(this.components);
            this.imageListBulletPoint = new System.Windows.Forms.ImageList(this.components);
            this.adxBackstageLabelControl2_bulletPointTwo = new AddinExpress.MSO.ADXBackstageLabelControl(this.components);
            this.adxBackstageLayoutContainer1 = new AddinExpress.MSO.ADXBackstageLayoutContainer(this.components);
            this.adxBackstageImageControl_bulletPoint = new AddinExpress.MSO.ADXBackstageImageControl(this.components);
            this.adxBackstageLabelControl2_bulletPointOne = new AddinExpress.MSO.ADXBackstageLabelControl(this.components);
            this.adxBackstageTaskFormGroup_Button = new AddinExpress.MSO.ADXBackstageTaskFormGroupTask(this.components);
            this.adxBackstageGroup4 = new AddinExpress.MSO.ADXBackstageGroup(this.components);
            this.adxBackstageRegularButton1_sendWithCryptshare = new AddinExpress.MSO.ADXBackstageRegularButton(this.components);
            this.adxBackstageLayoutContainer3 = new AddinExpress.MSO.ADXBackstageLayoutContainer(this.components);
            this.adxBackstageImageControl2 = new AddinExpress.MSO.ADXBackstageImageControl(this.components);
            this.adxBackstageLabelControl1_bulletPointOne = new AddinExpress.MSO.ADXBackstageLabelControl(this.components);
            this.adxBackstageLayoutContainer4 = new AddinExpress.MSO.ADXBackstageLayoutContainer(this.components);
            this.adxBackstageImageControl3 = new AddinExpress.MSO.ADXBackstageImageControl(this.components);
            this.adxBackstageLabelControl1_bulletPointTwo = new AddinExpress.MSO.ADXBackstageLabelControl(this.components);
            // 
            // imageListCryptshareRibbon
            // 
            this.imageListCryptshareRibbon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCryptshareRibbon.ImageStream")));
            this.imageListCryptshareRibbon.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListCryptshareRibbon.Images.SetKeyName(0, "cryptshare_letter_128x128.png");
            this.imageListCryptshareRibbon.Images.SetKeyName(1, "cryptshare_letter_128x128.png");
            this.imageListCryptshareRibbon.Images.SetKeyName(2, "Cryptshare_Logo_64x64_gray.png");
            this.imageListCryptshareRibbon.Images.SetKeyName(3, "cryptshare_letter_64x64_gray.png");
            // 
            // adxBackstageRegularButton2
            // 
            this.adxBackstageRegularButton2.Caption = "Send with Cryptshare";
            this.adxBackstageRegularButton2.Id = "adxBackstageRegularButton_ee4267cb39ac468e9313ddf7c5639e16";
            this.adxBackstageRegularButton2.ImageList = this.imageListCryptshareRibbon;
            this.adxBackstageRegularButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageRegularButton2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(524288L));
            // 
            // adxBackstageTaskFormGroupTask2
            // 
            this.adxBackstageTaskFormGroupTask2.Caption = "Cryptshare";
            this.adxBackstageTaskFormGroupTask2.Controls.Add(this.adxBackstageGroup2);
            this.adxBackstageTaskFormGroupTask2.Id = "adxBackstageTaskFormGroupTask_473698e3571745ce83720a4657e965e9";
            this.adxBackstageTaskFormGroupTask2.ImageList = this.imageListCryptshareRibbon;
            this.adxBackstageTaskFormGroupTask2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageTaskFormGroupTask2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageGroup2
            // 
            this.adxBackstageGroup2.Id = "adxBackstageGroup_6135fb0250744b02a87fa7114d675aa1";
            this.adxBackstageGroup2.PrimaryItem.Add(this.adxBackstageRegularButton3);
            this.adxBackstageGroup2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageRegularButton3
            // 
            this.adxBackstageRegularButton3.Caption = "Send with Cryptshare";
            this.adxBackstageRegularButton3.Id = "adxBackstageRegularButton_0ec124830b664994bb5c7e10a9cb11c6";
            this.adxBackstageRegularButton3.ImageList = this.imageListCryptshareRibbon;
            this.adxBackstageRegularButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageRegularButton3.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTaskFormGroupTask1
            // 
            this.adxBackstageTaskFormGroupTask1.Id = "adxBackstageTaskFormGroupTask_f8b60bf0210c43e281abd36eaad35a8d";
            this.adxBackstageTaskFormGroupTask1.IdMso = "SendUsingEmail";
            this.adxBackstageTaskFormGroupTask1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageTaskFormGroupTask1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTaskFormGroupTask3
            // 
            this.adxBackstageTaskFormGroupTask3.Caption = "adxBackstageTaskFormGroupTask3";
            this.adxBackstageTaskFormGroupTask3.Controls.Add(this.adxBackstageGroup3);
            this.adxBackstageTaskFormGroupTask3.Id = "adxBackstageTaskFormGroupTask_bfacf8b6e1e14c92837cce4add58c101";
            this.adxBackstageTaskFormGroupTask3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageTaskFormGroupTask3.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageGroup3
            // 
            this.adxBackstageGroup3.Caption = "adxBackstageGroup3";
            this.adxBackstageGroup3.Id = "adxBackstageGroup_e31bc512a23a4d0da56f43ac10219929";
            this.adxBackstageGroup3.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTaskFormGroupCategory2
            // 
            this.adxBackstageTaskFormGroupCategory2.Caption = "adxBackstageTaskFormGroupCategory2";
            this.adxBackstageTaskFormGroupCategory2.Controls.Add(this.adxBackstageTaskFormGroupTask3);
            this.adxBackstageTaskFormGroupCategory2.Id = "adxBackstageTaskFormGroupCategory_cabb4edd454c450583bf7d41c8f3fa07";
            this.adxBackstageTaskFormGroupCategory2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageView1
            // 
            this.adxBackstageView1.Controls.Add(this.adxBackstageTab1);
            this.adxBackstageView1.Id = "adxBackstageView_a1cfd3c8a1874dcaaa9aac7f277d1cb2";
            this.adxBackstageView1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTab1
            // 
            this.adxBackstageTab1.FirstColumn.Add(this.adxBackstageTaskFormGroup1);
            this.adxBackstageTab1.Id = "adxBackstageTab_4934fb362a5e44c082ee01a3514cf17c";
            this.adxBackstageTab1.IdMso = "TabShare";
            this.adxBackstageTab1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTaskFormGroup1
            // 
            this.adxBackstageTaskFormGroup1.Controls.Add(this.adxBackstageTaskFormGroupCategory1);
            this.adxBackstageTaskFormGroup1.Id = "adxBackstageTaskFormGroup_a4e148ea356348e0b8764d21c8afe39f";
            this.adxBackstageTaskFormGroup1.IdMso = "GroupShare";
            this.adxBackstageTaskFormGroup1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTaskFormGroupCategory1
            // 
            this.adxBackstageTaskFormGroupCategory1.Controls.Add(this.adxBackstageTaskFormGroupTask4);
            this.adxBackstageTaskFormGroupCategory1.Controls.Add(this.adxBackstageTaskFormGroup_Button);
            this.adxBackstageTaskFormGroupCategory1.Id = "adxBackstageTaskFormGroupCategory_746ae5ac10d24f8fb68cf80c2005b9be";
            this.adxBackstageTaskFormGroupCategory1.IdMso = "Share";
            this.adxBackstageTaskFormGroupCategory1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTaskFormGroupTask4
            // 
            this.adxBackstageTaskFormGroupTask4.Controls.Add(this.adxBackstageGroup1);
            this.adxBackstageTaskFormGroupTask4.Id = "adxBackstageTaskFormGroupTask_f8b60bf0210c43e281abd36eaad35a8d";
            this.adxBackstageTaskFormGroupTask4.IdMso = "SendUsingEmail";
            this.adxBackstageTaskFormGroupTask4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageTaskFormGroupTask4.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageGroup1
            // 
            this.adxBackstageGroup1.Id = "adxBackstageGroup_c57298f782234e82bd814ca005640ff2";
            this.adxBackstageGroup1.InsertBeforeIdMso = "GroupSendAsAttachment";
            this.adxBackstageGroup1.PrimaryItem.Add(this.adxBackstageRegularButton2_sendWithCryptshare);
            this.adxBackstageGroup1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            this.adxBackstageGroup1.ShowCaption = false;
            this.adxBackstageGroup1.TopItems.Add(this.adxBackstageLayoutContainer2);
            this.adxBackstageGroup1.TopItems.Add(this.adxBackstageLayoutContainer1);
            // 
            // adxBackstageRegularButton2_sendWithCryptshare
            // 
            this.adxBackstageRegularButton2_sendWithCryptshare.Caption = "Send with Cryptshare";
            this.adxBackstageRegularButton2_sendWithCryptshare.Id = "adxBackstageRegularButton_ee4267cb39ac468e9313ddf7c5639e16";
            this.adxBackstageRegularButton2_sendWithCryptshare.Image = 0;
            this.adxBackstageRegularButton2_sendWithCryptshare.ImageList = this.imageListCryptshareRibbonSmall;
            this.adxBackstageRegularButton2_sendWithCryptshare.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageRegularButton2_sendWithCryptshare.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            this.adxBackstageRegularButton2_sendWithCryptshare.OnClick += new AddinExpress.MSO.ADXRibbonOnClick_EventHandler(this.adxBackstageRegularButtonSendWithCryptshare_OnClick);
            // 
            // imageListCryptshareRibbonSmall
            // 
            this.imageListCryptshareRibbonSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCryptshareRibbonSmall.ImageStream")));
            this.imageListCryptshareRibbonSmall.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListCryptshareRibbonSmall.Images.SetKeyName(0, "cryptshare_letter_64x64.png");
            this.imageListCryptshareRibbonSmall.Images.SetKeyName(1, "cryptshare_letter_64x64.png");
            // 
            // adxBackstageLayoutContainer2
            // 
            this.adxBackstageLayoutContainer2.ChildrenLayout = ((AddinExpress.MSO.ADXBackstageChildrenAlignmentStyle)(0));
            this.adxBackstageLayoutContainer2.Controls.Add(this.adxBackstageImageControl1);
            this.adxBackstageLayoutContainer2.Controls.Add(this.adxBackstageLabelControl2_bulletPointTwo);
            this.adxBackstageLayoutContainer2.Expand = ((AddinExpress.MSO.ADXBackstageControlExpandStyle)(0));
            this.adxBackstageLayoutContainer2.Id = "adxBackstageLayoutContainer_9ea125f46eb342549d94743dbf8197bc";
            this.adxBackstageLayoutContainer2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageImageControl1
            // 
            this.adxBackstageImageControl1.Id = "adxBackstageImageControl_0df5cb0959f946488e0790abf1584ac9";
            this.adxBackstageImageControl1.Image = 0;
            this.adxBackstageImageControl1.ImageList = this.imageListBulletPoint;
            this.adxBackstageImageControl1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageImageControl1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // imageListBulletPoint
            // 
            this.imageListBulletPoint.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBulletPoint.ImageStream")));
            this.imageListBulletPoint.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListBulletPoint.Images.SetKeyName(0, "bullet_point_24x12.png");
            // 
            // adxBackstageLabelControl2_bulletPointTwo
            // 
            this.adxBackstageLabelControl2_bulletPointTwo.Caption = "adxBackstageLabelControl1";
            this.adxBackstageLabelControl2_bulletPointTwo.Id = "adxBackstageLabelControl_616dc5d2f48a495ebc351c90ace15f14";
            this.adxBackstageLabelControl2_bulletPointTwo.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageLayoutContainer1
            // 
            this.adxBackstageLayoutContainer1.ChildrenLayout = ((AddinExpress.MSO.ADXBackstageChildrenAlignmentStyle)(0));
            this.adxBackstageLayoutContainer1.Controls.Add(this.adxBackstageImageControl_bulletPoint);
            this.adxBackstageLayoutContainer1.Controls.Add(this.adxBackstageLabelControl2_bulletPointOne);
            this.adxBackstageLayoutContainer1.Expand = ((AddinExpress.MSO.ADXBackstageControlExpandStyle)(0));
            this.adxBackstageLayoutContainer1.Id = "adxBackstageLayoutContainer_f1a717f7e7d24e848fc12fcb09c9af72";
            this.adxBackstageLayoutContainer1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageImageControl_bulletPoint
            // 
            this.adxBackstageImageControl_bulletPoint.Id = "adxBackstageImageControl_604bffc298904c57b7b5336d7d657a56";
            this.adxBackstageImageControl_bulletPoint.Image = 0;
            this.adxBackstageImageControl_bulletPoint.ImageList = this.imageListBulletPoint;
            this.adxBackstageImageControl_bulletPoint.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageImageControl_bulletPoint.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageLabelControl2_bulletPointOne
            // 
            this.adxBackstageLabelControl2_bulletPointOne.Caption = "Send file encrypted to an email recipient";
            this.adxBackstageLabelControl2_bulletPointOne.Id = "adxBackstageLabelControl_e95205897c3b401082c75509dffa51e5";
            this.adxBackstageLabelControl2_bulletPointOne.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageTaskFormGroup_Button
            // 
            this.adxBackstageTaskFormGroup_Button.Caption = "Secure and large e-mail";
            this.adxBackstageTaskFormGroup_Button.Controls.Add(this.adxBackstageGroup4);
            this.adxBackstageTaskFormGroup_Button.Id = "adxBackstageTaskFormGroupTask_aa2cdf1c3ed34a2ab3518c642bf908b8";
            this.adxBackstageTaskFormGroup_Button.Image = 0;
            this.adxBackstageTaskFormGroup_Button.ImageList = this.imageListCryptshareRibbon;
            this.adxBackstageTaskFormGroup_Button.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageTaskFormGroup_Button.InsertBeforeIdMso = "SendUsingEmail";
            this.adxBackstageTaskFormGroup_Button.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageGroup4
            // 
            this.adxBackstageGroup4.Caption = "asdasd";
            this.adxBackstageGroup4.Id = "adxBackstageGroup_413ea5a35157448aab47e802a041291b";
            this.adxBackstageGroup4.PrimaryItem.Add(this.adxBackstageRegularButton1_sendWithCryptshare);
            this.adxBackstageGroup4.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            this.adxBackstageGroup4.ShowCaption = false;
            this.adxBackstageGroup4.TopItems.Add(this.adxBackstageLayoutContainer3);
            this.adxBackstageGroup4.TopItems.Add(this.adxBackstageLayoutContainer4);
            // 
            // adxBackstageRegularButton1_sendWithCryptshare
            // 
            this.adxBackstageRegularButton1_sendWithCryptshare.Caption = "Send with Cryptshare";
            this.adxBackstageRegularButton1_sendWithCryptshare.Id = "adxBackstageRegularButton_eb3197409d2f431f84acda8399462856";
            this.adxBackstageRegularButton1_sendWithCryptshare.Image = 0;
            this.adxBackstageRegularButton1_sendWithCryptshare.ImageList = this.imageListCryptshareRibbonSmall;
            this.adxBackstageRegularButton1_sendWithCryptshare.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageRegularButton1_sendWithCryptshare.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            this.adxBackstageRegularButton1_sendWithCryptshare.OnClick += new AddinExpress.MSO.ADXRibbonOnClick_EventHandler(this.adxBackstageRegularButtonSendWithCryptshare_OnClick);
            // 
            // adxBackstageLayoutContainer3
            // 
            this.adxBackstageLayoutContainer3.ChildrenLayout = ((AddinExpress.MSO.ADXBackstageChildrenAlignmentStyle)(0));
            this.adxBackstageLayoutContainer3.Controls.Add(this.adxBackstageImageControl2);
            this.adxBackstageLayoutContainer3.Controls.Add(this.adxBackstageLabelControl1_bulletPointOne);
            this.adxBackstageLayoutContainer3.Expand = ((AddinExpress.MSO.ADXBackstageControlExpandStyle)(0));
            this.adxBackstageLayoutContainer3.Id = "adxBackstageLayoutContainer_2a774a80aed54dd7a6c115b9620aeb5e";
            this.adxBackstageLayoutContainer3.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageImageControl2
            // 
            this.adxBackstageImageControl2.Id = "adxBackstageImageControl_c168ad02f39042d4a8b52a1045534205";
            this.adxBackstageImageControl2.Image = 0;
            this.adxBackstageImageControl2.ImageList = this.imageListBulletPoint;
            this.adxBackstageImageControl2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageImageControl2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageLabelControl1_bulletPointOne
            // 
            this.adxBackstageLabelControl1_bulletPointOne.Caption = "Send file encrypted to an email recipient";
            this.adxBackstageLabelControl1_bulletPointOne.Id = "adxBackstageLabelControl_9d799f3b7ab944df820a31c18660a5ac";
            this.adxBackstageLabelControl1_bulletPointOne.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageLayoutContainer4
            // 
            this.adxBackstageLayoutContainer4.ChildrenLayout = ((AddinExpress.MSO.ADXBackstageChildrenAlignmentStyle)(0));
            this.adxBackstageLayoutContainer4.Controls.Add(this.adxBackstageImageControl3);
            this.adxBackstageLayoutContainer4.Controls.Add(this.adxBackstageLabelControl1_bulletPointTwo);
            this.adxBackstageLayoutContainer4.Expand = ((AddinExpress.MSO.ADXBackstageControlExpandStyle)(0));
            this.adxBackstageLayoutContainer4.Id = "adxBackstageLayoutContainer_7510c5671dc0463890b09a2e76b97bf5";
            this.adxBackstageLayoutContainer4.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageImageControl3
            // 
            this.adxBackstageImageControl3.Id = "adxBackstageImageControl_a7dfc42bbed74b5ba4d13d61e2b4ac80";
            this.adxBackstageImageControl3.Image = 0;
            this.adxBackstageImageControl3.ImageList = this.imageListBulletPoint;
            this.adxBackstageImageControl3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageImageControl3.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // adxBackstageLabelControl1_bulletPointTwo
            // 
            this.adxBackstageLabelControl1_bulletPointTwo.Caption = "adxBackstageLabelControl1";
            this.adxBackstageLabelControl1_bulletPointTwo.Id = "adxBackstageLabelControl_3e7449a3905642d592d120163eb1be36";
            this.adxBackstageLabelControl1_bulletPointTwo.Ribbons = ((AddinExpress.MSO.ADXRibbons)(64969244672L));
            // 
            // AddinModule
            // 
            this.AddinName = "Cryptshare Office 365 Integration";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord | AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint;
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
        }

        /// <summary>
        /// Owner of every designer-created component, and the container returned by GetContainer.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ImageList imageListCryptshareRibbon;
        private AddinExpress.MSO.ADXBackstageRegularButton adxBackstageRegularButton2;
        private AddinExpress.MSO.ADXBackstageTaskFormGroupTask adxBackstageTaskFormGroupTask2;
        private AddinExpress.MSO.ADXBackstageGroup adxBackstageGroup2;
        private AddinExpress.MSO.ADXBackstageRegularButton adxBackstageRegularButton3;
        private AddinExpress.MSO.ADXBackstageTaskFormGroupTask adxBackstageTaskFormGroupTask1;
        private AddinExpress.MSO.ADXBackstageTaskFormGroupTask adxBackstageTaskFormGroupTask3;
        private AddinExpress.MSO.ADXBackstageGroup adxBackstageGroup3;
        private AddinExpress.MSO.ADXBackstageTaskFormGroupCategory adxBackstageTaskFormGroupCategory2;
        private AddinExpress.MSO.ADXBackstageView adxBackstageView1;
        private AddinExpress.MSO.ADXBackstageTab adxBackstageTab1;
        private AddinExpress.MSO.ADXBackstageTaskFormGroup adxBackstageTaskFormGroup1;
        private AddinExpress.MSO.ADXBackstageTaskFormGroupCategory adxBackstageTaskFormGroupCategory1;
        private AddinExpress.MSO.ADXBackstageTaskFormGroupTask adxBackstageTaskFormGroupTask4;
        private AddinExpress.MSO.ADXBackstageGroup adxBackstageGroup1;
        private AddinExpress.MSO.ADXBackstageGroup adxBackstageGroup4;
        /// <summary>
        /// These two buttons live in different Backstage groups, the task group and the Share
        /// category's e-mail group, and share the same click handler.
        /// </summary>
        internal AddinExpress.MSO.ADXBackstageRegularButton adxBackstageRegularButton1_sendWithCryptshare;
        internal AddinExpress.MSO.ADXBackstageRegularButton adxBackstageRegularButton2_sendWithCryptshare;
        internal AddinExpress.MSO.ADXBackstageLabelControl adxBackstageLabelControl2_bulletPointOne;
        internal AddinExpress.MSO.ADXBackstageLabelControl adxBackstageLabelControl1_bulletPointOne;
        public AddinExpress.MSO.ADXBackstageTaskFormGroupTask adxBackstageTaskFormGroup_Button;
        public AddinExpress.MSO.ADXBackstageLabelControl adxBackstageLabelControl1_bulletPointTwo;
        public AddinExpress.MSO.ADXBackstageLabelControl adxBackstageLabelControl2_bulletPointTwo;
        private AddinExpress.MSO.ADXBackstageLayoutContainer adxBackstageLayoutContainer2;
        private AddinExpress.MSO.ADXBackstageImageControl adxBackstageImageControl1;
        private AddinExpress.MSO.ADXBackstageLayoutContainer adxBackstageLayoutContainer1;
        private AddinExpress.MSO.ADXBackstageImageControl adxBackstageImageControl_bulletPoint;
        public System.Windows.Forms.ImageList imageListBulletPoint;
        private AddinExpress.MSO.ADXBackstageLayoutContainer adxBackstageLayoutContainer3;
        private AddinExpress.MSO.ADXBackstageImageControl adxBackstageImageControl2;
        private AddinExpress.MSO.ADXBackstageLayoutContainer adxBackstageLayoutContainer4;
        private AddinExpress.MSO.ADXBackstageImageControl adxBackstageImageControl3;
        public System.Windows.Forms.ImageList imageListCryptshareRibbonSmall;
        #endregion
    }
}
