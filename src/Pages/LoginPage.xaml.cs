/*
 * Shows a login form whose two fields are filled from credentials kept in the application's
 * Properties dictionary, and writes them back there when the user confirms. Load and Save are
 * static, so other code can read or store the same credentials without creating the page; the
 * Credential property just forwards to them. Pressing Save or finishing the password entry stores
 * the fields and raises Complete with Ok. Cancel raises Complete with Cancel and stores nothing.
 * Whoever shows the page subscribes to Complete to learn the outcome.
 */
namespace FTP_Manager.Pages {
    using System;
    using System.Reflection;
    using Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\LoginPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class LoginPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Filled by InitializeComponent, either directly or by name lookup; the constructor reads
        /// the entries right after that call, so they must be set by then.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Entry entryLogin;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Entry entryPassword;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Button buttonCancel;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Button buttonOk;
        
        /// <summary>
        /// Credentials for authorization
        /// </summary>
        public System.Net.NetworkCredential Credential {
            get {
                // Reads the Properties dictionary afresh on every get, so a Save made elsewhere is
                // seen at once.
                return LoginPage.Load();
            }
            set {
                // Writes straight to the Properties dictionary; the entries on the page are not
                // updated.
                LoginPage.Save(value);
            }
        }
        
        /// <summary>
        /// Complete fields entry
        /// </summary>
        public event Action<ButtonType> Complete;
        
        /// <summary>
        /// Contructor
        /// </summary>
        public LoginPage() {
            // Must run first, since it creates the entries that the next lines fill.
            this.InitializeComponent();
            // Load credentials
            System.Net.NetworkCredential credential = Credential;
            // Shows the stored user name, or the default from Load when none is stored yet.
            entryLogin.Text = credential.UserName;
            entryPassword.Text = credential.Password;
        }
        
        /// <summary>
        /// Convery string to Base64
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        static string Base64Encode(string text) {
            // Encodes the UTF-8 bytes of the text; for example "ftp" gives bytes 0x66 0x74 0x70
            // and the Base64 string "ZnRw", and Base64Decode turns that back into "ftp".
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }
        
        /// <summary>
        /// Convert Base64 to string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        static string Base64Decode(string text) {
            // Throws FormatException if the stored value is not valid Base64, which would make
            // Load and so the constructor fail.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
        
        /// <summary>
        /// Loads saved credentials from settings
        /// </summary>
        /// <returns></returns>
        public static System.Net.NetworkCredential Load() {
            // Each key is checked on its own, so a stored login with no stored password still
            // yields the default password.
            System.Net.NetworkCredential result = new System.Net.NetworkCredential();
            // Load UserName
            if (Application.Current.Properties.ContainsKey("Login")) {
                result.UserName = LoginPage.Base64Decode(Application.Current.Properties["Login"].ToString());
            }
            else {
                // Default user name, used until Save has stored one.
                result.UserName = "ftp";
            }
            // Load Password
            if (Application.Current.Properties.ContainsKey("Password")) {
                result.Password = LoginPage.Base64Decode(Application.Current.Properties["Password"].ToString());
            }
            else {
                result.Password = "ftp@ftp.com";
            }
            return result;
        }
        
        /// <summary>
        /// Saves credentials to settings
        /// </summary>
        /// <param name="credential"></param>
        public static void Save(System.Net.NetworkCredential credential) {
            // Both keys are overwritten together, so after the first Save, Load no longer falls
            // back to either default.
            Application.Current.Properties["Login"] = Base64Encode(credential.UserName);
            Application.Current.Properties["Password"] = Base64Encode(credential.Password);
        }
        
        /// <summary>
        /// Password entered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void entryPassword_Complete(object sender, EventArgs e) {
            // Save it
            LoginPage.Save(new System.Net.NetworkCredential(entryLogin.Text, entryPassword.Text));
            // Complete
            if (Complete != null) {
                // Same outcome as pressing Save: finishing input on the password field confirms
                // the form.
                Complete(ButtonType.Ok);
            }
        }
        
        /// <summary>
        /// When cancel button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Clicked(object sender, EventArgs e) {
            // Complete
            if (Complete != null) {
                // The stored credentials are left unchanged.
                Complete(ButtonType.Cancel);
            }
        }
        
        /// <summary>
        /// When ok button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOk_Clicked(object sender, EventArgs e) {
            // Save it
            LoginPage.Save(new System.Net.NetworkCredential(entryLogin.Text, entryPassword.Text));
            // Complete
            if (Complete != null) {
                Complete(ButtonType.Ok);
            }
        }
        
        /// <summary>
        /// Builds the page. If a resource provider or XAML file provider returns something for this
        /// page, the XAML is loaded at runtime instead. Otherwise the same element tree is built
        /// directly, with names registered, fields assigned, and the Completed and Clicked events
        /// wired to the handlers above.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null) {
                var resourceLoader = global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider(typeof(global::FTP_Manager.Pages.LoginPage).GetTypeInfo().Assembly.GetName(), "Pages/LoginPage.xaml");
                if (resourceLoader != null) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) {
                var resourceLoader = global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType());
                if (resourceLoader != null) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            Label labelTitle = new Label();
            Label labelLogin = new Label();
            global::Xamarin.Forms.Entry entryLogin = new global::Xamarin.Forms.Entry();
            Label labelPassword = new Label();
            global::Xamarin.Forms.Entry entryPassword = new global::Xamarin.Forms.Entry();
            StackLayout stackLayoutButtons = new StackLayout();
            Button buttonCancel = new Button();
            Button buttonOk = new Button();
            StackLayout stackLayoutContent = new StackLayout();
            StackLayout stackLayoutPage = new StackLayout();
            StackLayout stackLayoutFields = new StackLayout();
            global::Xamarin.Forms.Internals.NameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("entryLogin", entryLogin);
            if (entryLogin.StyleId == null) {
                entryLogin.StyleId = "entryLogin";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("entryPassword", entryPassword);
            if (entryPassword.StyleId == null) {
                entryPassword.StyleId = "entryPassword";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("buttonCancel", buttonCancel);
            if (buttonCancel.StyleId == null) {
                buttonCancel.StyleId = "buttonCancel";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("buttonOk", buttonOk);
            if (buttonOk.StyleId == null) {
                buttonOk.StyleId = "buttonOk";
            }
            this.entryLogin = entryLogin;
            this.entryPassword = entryPassword;
            this.buttonCancel = buttonCancel;
            this.buttonOk = buttonOk;
            labelTitle.SetValue(VisualElement.BackgroundColorProperty, new Color(0.250980406999588D, 0.250980406999588D, 0.250980406999588D, 1D));
            labelTitle.SetValue(VisualElement.HeightRequestProperty, 40D);
            labelTitle.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
            labelTitle.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
            global::Xamarin.Forms.FontSizeConverter fontSizeConverter = new global::Xamarin.Forms.FontSizeConverter();
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider serviceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            object[] parentObjects = new object[3];
            parentObjects[0] = labelTitle;
            parentObjects[1] = stackLayoutPage;
            parentObjects[2] = this;
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider valueTargetProvider = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(parentObjects, Label.FontSizeProperty, nameScope);
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), valueTargetProvider);
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), valueTargetProvider);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver xmlNamespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            xmlNamespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
            xmlNamespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(xmlNamespaceResolver, typeof(global::FTP_Manager.Pages.LoginPage).GetTypeInfo().Assembly));
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(7, 129)));
            labelTitle.SetValue(Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)fontSizeConverter).ConvertFromInvariantString("18", serviceProvider));
            labelTitle.SetValue(Label.TextProperty, "Login");
            labelTitle.SetValue(Label.TextColorProperty, Color.White);
            stackLayoutPage.Children.Add(labelTitle);
            stackLayoutContent.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(5D));
            labelLogin.SetValue(View.MarginProperty, new Thickness(3D, 0D, 0D, 0D));
            labelLogin.SetValue(Label.TextProperty, "Login:");
            stackLayoutFields.Children.Add(labelLogin);
            entryLogin.SetValue(InputView.IsSpellCheckEnabledProperty, false);
            stackLayoutFields.Children.Add(entryLogin);
            labelPassword.SetValue(View.MarginProperty, new Thickness(3D, 0D, 0D, 0D));
            labelPassword.SetValue(Label.TextProperty, "Password:");
            stackLayoutFields.Children.Add(labelPassword);
            entryPassword.SetValue(InputView.IsSpellCheckEnabledProperty, false);
            entryPassword.SetValue(Entry.IsPasswordProperty, true);
            entryPassword.Completed += new System.EventHandler(this.entryPassword_Complete);
            stackLayoutFields.Children.Add(entryPassword);
            stackLayoutContent.Children.Add(stackLayoutFields);
            stackLayoutButtons.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            buttonCancel.SetValue(Button.TextProperty, "Cancel");
            buttonCancel.Clicked += new System.EventHandler(this.buttonCancel_Clicked);
            stackLayoutButtons.Children.Add(buttonCancel);
            buttonOk.SetValue(Button.TextProperty, "Save");
            buttonOk.Clicked += new System.EventHandler(this.buttonOk_Clicked);
            stackLayoutButtons.Children.Add(buttonOk);
            stackLayoutContent.Children.Add(stackLayoutButtons);
            stackLayoutPage.Children.Add(stackLayoutContent);
            this.Content = stackLayoutPage;
        }
        
        /// <summary>
        /// Loads the XAML, then fills the fields by x:Name; FindByName returns null for a name it
        /// cannot find, and the constructor would then fail on entryLogin.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LoginPage));
            this.entryLogin = this.FindByName<global::Xamarin.Forms.Entry>("entryLogin");
            this.entryPassword = this.FindByName<global::Xamarin.Forms.Entry>("entryPassword");
            this.buttonCancel = this.FindByName<global::Xamarin.Forms.Button>("buttonCancel");
            this.buttonOk = this.FindByName<global::Xamarin.Forms.Button>("buttonOk");
        }
        
        /// <summary>
        /// Type of action
        /// </summary>
        public enum ButtonType {
            
            /// <summary>
            /// Cancel is 0 and Ok is 1, by declaration order.
            /// </summary>
            Cancel,
            
            Ok,
        }
    }
}
