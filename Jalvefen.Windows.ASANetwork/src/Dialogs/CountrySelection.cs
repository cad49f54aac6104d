/*
 * Presents a dialog where the user picks a country and a language for the ASA Network report,
 * using lists supplied by ASALocalizationHelper. The constructor binds both combo boxes and clears
 * their selection. A shared SelectedIndexChanged handler re-evaluates the confirm button whenever
 * either choice changes. On confirm, the language is applied before the country, each change is
 * logged, and the form closes with DialogResult.OK.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using NLog;
using Jalvefen.Windows.ASANetwork.Helpers;
using Jalvefen.Windows.ASANetwork.Properties;

#endregion

namespace Jalvefen.Windows.ASANetwork.Dialogs
{
	public class CountrySelection : Form
	{
		private IContainer	components;
		private ComboBox	CB_ASAReportCountry;
		private Label		LBL_ASARerportCountrySelectionDescription;
		private Button		BTN_Confirm;
		private PictureBox	PB_ASAReportCountry;
		private PictureBox	PB_ASAReportLanguage;
		private ComboBox	CB_ASAReportLanguage;
		private Label		LBL_ASAReportLanguageDescription;

		private readonly Logger	logger	=	LogManager.GetCurrentClassLogger();

		public CountrySelection()
		{
			this.InitializeComponent();
			this.CB_ASAReportCountry.DataSource		=	ASALocalizationHelper.AvailableASAReportCountries.ToList();
			this.CB_ASAReportCountry.DisplayMember	=	"DisplayName";
			// Binding a data source selects the first item, so clearing it makes the user choose
			// explicitly.
			this.CB_ASAReportCountry.SelectedIndex	=	-1;
			this.CB_ASAReportLanguage.DataSource		=	ASALocalizationHelper.AvailableASAReportLanguages.ToList();
			this.CB_ASAReportLanguage.DisplayMember	=	"DisplayName";
			this.CB_ASAReportLanguage.SelectedIndex	=	-1;
		}

		private void BTN_Confirm_Click(object sender, EventArgs e)
		{
			// A null SelectedItem fails the type pattern, so an empty choice shows a warning and
			// returns before either setting is changed.
			if (!(this.CB_ASAReportCountry.SelectedItem is System.Globalization.RegionInfo SelectedCountry))
			{
				MessageBox.Show(Resources.COUNTRY_SELECTION_EMPTY_TEXT, "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (!(this.CB_ASAReportLanguage.SelectedItem is System.Globalization.CultureInfo SelectedLanguage))
			{
			    MessageBox.Show(Resources.LANGUAGE_SELECTION_EMPTY_TEXT, "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			    return;
			}

			// Logs the stored code from Settings against the newly chosen value.
			this.logger?.Info($"Modifying language for the ASA Network report from '{Settings.Default.ASAReportLanguageCode}' to '{SelectedLanguage}'.");
			ASALocalizationHelper.SetASAReportLanguage(SelectedLanguage);

			this.logger?.Info($"Modifying country for the ASA Network report from '{Settings.Default.ASAReportCountryCode}' to '{SelectedCountry}'.");
			ASALocalizationHelper.SetASAReportCountry(SelectedCountry);

			this.DialogResult	=	DialogResult.OK;
			this.Close();
		}

		private void CB_ASAReportSetting_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Both combo boxes route here, so confirm is enabled only while each has a selection.
			this.BTN_Confirm.Enabled	=	(this.CB_ASAReportCountry.SelectedIndex != -1) && (this.CB_ASAReportLanguage.SelectedIndex != -1);
		}

		protected override void Dispose(bool disposing)
		{
			// The designer container may never have been created, hence the null check.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager	resources	=	new ComponentResourceManager(typeof(CountrySelection));
			this.CB_ASAReportCountry						=	new ComboBox();
			this.LBL_ASARerportCountrySelectionDescription	=	new Label();
			this.BTN_Confirm								=	new Button();
			this.PB_ASAReportCountry						=	new PictureBox();
			this.PB_ASAReportLanguage						=	new PictureBox();
			this.CB_ASAReportLanguage						=	new ComboBox();
			this.LBL_ASAReportLanguageDescription			=	new Label();
			((ISupportInitialize)this.PB_ASAReportCountry).BeginInit();
			((ISupportInitialize)this.PB_ASAReportLanguage).BeginInit();
			this.SuspendLayout();

			resources.ApplyResources(this.CB_ASAReportCountry, "CB_ASAReportCountry");
			this.CB_ASAReportCountry.DropDownStyle		=	ComboBoxStyle.DropDownList;
			this.CB_ASAReportCountry.FormattingEnabled	=	true;
			this.CB_ASAReportCountry.Name				=	"CB_ASAReportCountry";
			this.CB_ASAReportCountry.SelectedIndexChanged	+=	new EventHandler(this.CB_ASAReportSetting_SelectedIndexChanged);

			resources.ApplyResources(this.LBL_ASARerportCountrySelectionDescription, "LBL_ASARerportCountrySelectionDescription");
			this.LBL_ASARerportCountrySelectionDescription.Name	=	"LBL_ASARerportCountrySelectionDescription";

			resources.ApplyResources(this.BTN_Confirm, "BTN_Confirm");
			this.BTN_Confirm.Name					=	"BTN_Confirm";
			this.BTN_Confirm.UseVisualStyleBackColor	=	true;
			this.BTN_Confirm.Click					+=	new EventHandler(this.BTN_Confirm_Click);

			resources.ApplyResources(this.PB_ASAReportCountry, "PB_ASAReportCountry");
			this.PB_ASAReportCountry.Name		=	"PB_ASAReportCountry";
			this.PB_ASAReportCountry.TabStop	=	false;

			resources.ApplyResources(this.PB_ASAReportLanguage, "PB_ASAReportLanguage");
			this.PB_ASAReportLanguage.Image		=	Resources.cambia_lingua;
			this.PB_ASAReportLanguage.Name		=	"PB_ASAReportLanguage";
			this.PB_ASAReportLanguage.TabStop	=	false;

			resources.ApplyResources(this.CB_ASAReportLanguage, "CB_ASAReportLanguage");
			this.CB_ASAReportLanguage.DropDownStyle		=	ComboBoxStyle.DropDownList;
			this.CB_ASAReportLanguage.FormattingEnabled	=	true;
			this.CB_ASAReportLanguage.Name				=	"CB_ASAReportLanguage";
			this.CB_ASAReportLanguage.SelectedIndexChanged	+=	new EventHandler(this.CB_ASAReportSetting_SelectedIndexChanged);

			resources.ApplyResources(this.LBL_ASAReportLanguageDescription, "LBL_ASAReportLanguageDescription");
			this.LBL_ASAReportLanguageDescription.Name	=	"LBL_ASAReportLanguageDescription";

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode	=	AutoScaleMode.Font;
			this.Controls.Add(this.LBL_ASAReportLanguageDescription);
			this.Controls.Add(this.PB_ASAReportLanguage);
			this.Controls.Add(this.CB_ASAReportLanguage);
			this.Controls.Add(this.PB_ASAReportCountry);
			this.Controls.Add(this.BTN_Confirm);
			this.Controls.Add(this.LBL_ASARerportCountrySelectionDescription);
			this.Controls.Add(this.CB_ASAReportCountry);
			this.FormBorderStyle	=	FormBorderStyle.FixedToolWindow;
			this.Name				=	"CountrySelection";
			((ISupportInitialize)this.PB_ASAReportCountry).EndInit();
			((ISupportInitialize)this.PB_ASAReportLanguage).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
