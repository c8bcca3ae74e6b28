namespace FTP_Manager.Pages {
    using System;
    using System.Reflection;
    using Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\LoginPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class LoginPage : global::Xamarin.Forms.ContentPage {
        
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
                return LoginPage.Load();
            }
            set {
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
            this.InitializeComponent();
            // Load credentials
            System.Net.NetworkCredential credential = Credential;
            entryLogin.Text = credential.UserName;
            entryPassword.Text = credential.Password;
        }
        
        /// <summary>
        /// Convery string to Base64
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        static string Base64Encode(string text) {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }
        
        /// <summary>
        /// Convert Base64 to string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        static string Base64Decode(string text) {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
        
        /// <summary>
        /// Loads saved credentials from settings
        /// </summary>
        /// <returns></returns>
        public static System.Net.NetworkCredential Load() {
            System.Net.NetworkCredential result = new System.Net.NetworkCredential();
            // Load UserName
            if (Application.Current.Properties.ContainsKey("Login")) {
                result.UserName = LoginPage.Base64Decode(Application.Current.Properties["Login"].ToString());
            }
            else {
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
            if ((Complete != null)) {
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
            if ((Complete != null)) {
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
            if ((Complete != null)) {
                Complete(ButtonType.Ok);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            if ((global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null)) {
                var resourceLoader = global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider(typeof(global::FTP_Manager.Pages.LoginPage).GetTypeInfo().Assembly.GetName(), "Pages/LoginPage.xaml");
                if ((resourceLoader != null)) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null)) {
                var resourceLoader = global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType());
                if ((resourceLoader != null)) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            Label __label1 = new Label();
            Label __label2 = new Label();
            global::Xamarin.Forms.Entry entryLogin = new global::Xamarin.Forms.Entry();
            Label __label3 = new Label();
            global::Xamarin.Forms.Entry entryPassword = new global::Xamarin.Forms.Entry();
            StackLayout __stackLayout1 = new StackLayout();
            Button buttonCancel = new Button();
            Button buttonOk = new Button();
            StackLayout __stackLayout2 = new StackLayout();
            StackLayout __stackLayout3 = new StackLayout();
            StackLayout __stackLayout4 = new StackLayout();
            global::FTP_Manager.Pages.LoginPage loginPage = this;
            global::Xamarin.Forms.Internals.NameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(loginPage, nameScope);
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("entryLogin", entryLogin);
            if ((entryLogin.StyleId == null)) {
                entryLogin.StyleId = "entryLogin";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("entryPassword", entryPassword);
            if ((entryPassword.StyleId == null)) {
                entryPassword.StyleId = "entryPassword";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("buttonCancel", buttonCancel);
            if ((buttonCancel.StyleId == null)) {
                buttonCancel.StyleId = "buttonCancel";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("buttonOk", buttonOk);
            if ((buttonOk.StyleId == null)) {
                buttonOk.StyleId = "buttonOk";
            }
            this.entryLogin = entryLogin;
            this.entryPassword = entryPassword;
            this.buttonCancel = buttonCancel;
            this.buttonOk = buttonOk;
            __label1.SetValue(VisualElement.BackgroundColorProperty, new Color(0.250980406999588D, 0.250980406999588D, 0.250980406999588D, 1D));
            __label1.SetValue(VisualElement.HeightRequestProperty, 40D);
            __label1.SetValue(Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
            __label1.SetValue(Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
            global::Xamarin.Forms.Label __parentObject1 = __label1;
            global::Xamarin.Forms.BindableProperty __parentPropertyKey1 = Label.FontSizeProperty;
            global::Xamarin.Forms.FontSizeConverter __fontSizeConverter1 = new global::Xamarin.Forms.FontSizeConverter();
            string __parentPropertyValue = "18";
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __parentObject = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __parentObject0 = __parentObject;
            global::System.Type __parentPropertyKey = typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget);
            object[] __parentRootObjects = new object[3];
            __parentRootObjects[0] = __label1;
            __parentRootObjects[1] = __stackLayout3;
            __parentRootObjects[2] = loginPage;
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __parentPropertyValue0 = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(__parentRootObjects, Label.FontSizeProperty, nameScope);
            object __parentObject1_1 = __parentPropertyValue0;
            __parentObject0.Add(__parentPropertyKey, __parentPropertyValue0);
            __parentObject.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __parentObject1_1);
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __parentObject1_0 = __parentObject;
            global::System.Type __parentPropertyKey0 = typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver xmlNamespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            xmlNamespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
            xmlNamespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __parentObject1_0.Add(__parentPropertyKey0, new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(xmlNamespaceResolver, typeof(global::FTP_Manager.Pages.LoginPage).GetTypeInfo().Assembly));
            __parentObject.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(7, 129)));
            __label1.SetValue(__parentPropertyKey1, ((global::Xamarin.Forms.IExtendedTypeConverter)__fontSizeConverter1).ConvertFromInvariantString(__parentPropertyValue, __parentObject));
            __label1.SetValue(Label.TextProperty, "Login");
            __label1.SetValue(Label.TextColorProperty, Color.White);
            __stackLayout3.Children.Add(__label1);
            __stackLayout2.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(5D));
            __label2.SetValue(View.MarginProperty, new Thickness(3D, 0D, 0D, 0D));
            __label2.SetValue(Label.TextProperty, "Login:");
            __stackLayout4.Children.Add(__label2);
            entryLogin.SetValue(InputView.IsSpellCheckEnabledProperty, false);
            __stackLayout4.Children.Add(entryLogin);
            __label3.SetValue(View.MarginProperty, new Thickness(3D, 0D, 0D, 0D));
            __label3.SetValue(Label.TextProperty, "Password:");
            __stackLayout4.Children.Add(__label3);
            entryPassword.SetValue(InputView.IsSpellCheckEnabledProperty, false);
            entryPassword.SetValue(Entry.IsPasswordProperty, true);
            entryPassword.Completed += new System.EventHandler(this.entryPassword_Complete);
            __stackLayout4.Children.Add(entryPassword);
            __stackLayout2.Children.Add(__stackLayout4);
            __stackLayout1.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            buttonCancel.SetValue(Button.TextProperty, "Cancel");
            buttonCancel.Clicked += new System.EventHandler(this.buttonCancel_Clicked);
            __stackLayout1.Children.Add(buttonCancel);
            buttonOk.SetValue(Button.TextProperty, "Save");
            buttonOk.Clicked += new System.EventHandler(this.buttonOk_Clicked);
            __stackLayout1.Children.Add(buttonOk);
            __stackLayout2.Children.Add(__stackLayout1);
            __stackLayout3.Children.Add(__stackLayout2);
            ((Xamarin.Forms.ContentPage)(loginPage)).Content = __stackLayout3;
        }
        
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
            
            Cancel,
            
            Ok,
        }
    }
}
