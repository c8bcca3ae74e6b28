/*
 * Stores the FTP app's settings in Application.Current.Properties as strings and parses them back
 * on every read. The read-only properties fall back to defaults when a key is missing: SSL/TLS on,
 * auto-connect on, hidden files off and FTPS mode Explicit. The constructor sets the switches and
 * picker from the stored values or those same defaults. Each control's handler writes its new
 * value back under the same key, so the getters see the change at once.
 */
using FluentFTP;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FTP_Manager.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsView : ContentView
	{
        /// <summary>
        /// A missing key reads as true through the short-circuiting OR, and only a stored "False"
        /// makes this false.
        /// </summary>
        public bool IsSslTlsEnabled
        {
            get => !Application.Current.Properties.ContainsKey("IsSslTlsEnabled")
                || bool.Parse(Application.Current.Properties["IsSslTlsEnabled"].ToString());
        }

        public bool IsShowHiddenFiles
        {
            get => Application.Current.Properties.ContainsKey("IsShowHiddenFiles")
                && bool.Parse(Application.Current.Properties["IsShowHiddenFiles"].ToString());
        }

        public bool IsAutoConnect
        {
            get => !Application.Current.Properties.ContainsKey("IsAutoConnect")
                || bool.Parse(Application.Current.Properties["IsAutoConnect"].ToString());
        }

        /// <summary>
        /// The stored value is an enum member name written by the picker handler, and Enum.Parse
        /// throws if it is not one.
        /// </summary>
        public FtpEncryptionMode FtpsMode
        {
            get => Application.Current.Properties.ContainsKey("FtpsMode")
                ? (FtpEncryptionMode)Enum.Parse(typeof(FtpEncryptionMode), Application.Current.Properties["FtpsMode"].ToString())
                : FtpEncryptionMode.Explicit;
        }

        public SettingsView ()
		{
            InitializeComponent();

            // These defaults match the getters' defaults, so the switches show the same values the
            // properties report.
            if (Application.Current.Properties.ContainsKey("IsAutoConnect"))
            {
                switchIsAutoConnect.IsToggled = bool.Parse(Application.Current.Properties["IsAutoConnect"].ToString());
            }
            else
            {
                switchIsAutoConnect.IsToggled = true;
            }

            if (Application.Current.Properties.ContainsKey("IsShowHiddenFiles"))
            {
                switchIsShowHiddenFile.IsToggled = bool.Parse(Application.Current.Properties["IsShowHiddenFiles"].ToString());
            }
            else
            {
                switchIsShowHiddenFile.IsToggled = false;
            }

            if (Application.Current.Properties.ContainsKey("IsSslTlsEnabled"))
            {
                switchIsSslTlsEnabled.IsToggled = bool.Parse(Application.Current.Properties["IsSslTlsEnabled"].ToString());
            }
            else
            {
                switchIsSslTlsEnabled.IsToggled = true;
            }
            // With nothing stored, FtpsMode is Explicit, so the picker selects the item
            // "Explicit".
            pickerFtpsMode.SelectedItem = Enum.GetName(typeof(FtpEncryptionMode), FtpsMode);
        }

        private void SwitchIsAutoConnect_Toggled(object sender, ToggledEventArgs e)
        {
            // bool.ToString gives "True" or "False", which bool.Parse in the getters reads back.
            Application.Current.Properties["IsAutoConnect"] = e.Value.ToString();
        }

        private void SwitchIsShowHiddenFile_Toggled(object sender, ToggledEventArgs e)
        {
            Application.Current.Properties["IsShowHiddenFiles"] = e.Value.ToString();
        }

        private void SwitchIsSslTlsEnabled_Toggled(object sender, ToggledEventArgs e)
        {
            Application.Current.Properties["IsSslTlsEnabled"] = e.Value.ToString();
        }

        private void PickerFtpsMode_SelectionIndexChanged(object sender, EventArgs e)
        {
            // Stores the picker's item text unchanged, and FtpsMode parses it as an enum member
            // name.
            Application.Current.Properties["FtpsMode"] = (string)pickerFtpsMode.SelectedItem;
        }
    }
}
