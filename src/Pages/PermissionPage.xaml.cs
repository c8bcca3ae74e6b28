/*
 * Asks the user for a permission value, such as the three-digit form hinted by the placeholder,
 * and hands it back through the Permission property. The caller subscribes to Complete and, on Ok,
 * reads Permission. Pressing Change or finishing the entry stores the typed text there first,
 * while Cancel leaves it unchanged. Permission is never written into the entry, so the field
 * starts empty whatever the property holds.
 */
namespace FTP_Manager.Pages {
    using System;
    using System.Reflection;
    using Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\PermissionPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class PermissionPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Set by InitializeComponent; the handlers copy its Text as typed, and the Numeric
        /// keyboard only suggests digits.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Entry entryPermission;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Button buttonCancel;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Button buttonOk;
        
        /// <summary>
        /// Current permission
        /// </summary>
        public string Permission {
            get;
            set;
        }
        
        /// <summary>
        /// Complete field
        /// </summary>
        public event Action<ButtonType> Complete;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public PermissionPage() {
            // Builds the form only; no earlier value is put into the entry.
            this.InitializeComponent();
        }
        
        /// <summary>
        /// When permission entered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void entryPermission_Complete(object sender, EventArgs e) {
            // Save it
            Permission = entryPermission.Text;
            // Complete
            if (Complete != null) {
                // Fires after Permission is set, so a handler already sees the new text.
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
                // Permission keeps its previous value.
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
            Permission = entryPermission.Text;
            // Complete
            if (Complete != null) {
                Complete(ButtonType.Ok);
            }
        }
        
        /// <summary>
        /// Builds the page the same way as the login form, with one numeric entry whose Completed
        /// event, and the two buttons' Clicked events, are wired to the handlers above.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null) {
                var resourceLoader = global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider(typeof(global::FTP_Manager.Pages.PermissionPage).GetTypeInfo().Assembly.GetName(), "Pages/PermissionPage.xaml");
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
            Label labelPermission = new Label();
            global::Xamarin.Forms.Entry entryPermission = new global::Xamarin.Forms.Entry();
            StackLayout stackLayoutButtons = new StackLayout();
            Button buttonCancel = new Button();
            Button buttonOk = new Button();
            StackLayout stackLayoutContent = new StackLayout();
            StackLayout stackLayoutPage = new StackLayout();
            StackLayout stackLayoutFields = new StackLayout();
            global::Xamarin.Forms.Internals.NameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("entryPermission", entryPermission);
            if (entryPermission.StyleId == null) {
                entryPermission.StyleId = "entryPermission";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("buttonCancel", buttonCancel);
            if (buttonCancel.StyleId == null) {
                buttonCancel.StyleId = "buttonCancel";
            }
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("buttonOk", buttonOk);
            if (buttonOk.StyleId == null) {
                buttonOk.StyleId = "buttonOk";
            }
            this.entryPermission = entryPermission;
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
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(xmlNamespaceResolver, typeof(global::FTP_Manager.Pages.PermissionPage).GetTypeInfo().Assembly));
            serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(7, 129)));
            labelTitle.SetValue(Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)fontSizeConverter).ConvertFromInvariantString("18", serviceProvider));
            labelTitle.SetValue(Label.TextProperty, "Change permission");
            labelTitle.SetValue(Label.TextColorProperty, Color.White);
            stackLayoutPage.Children.Add(labelTitle);
            stackLayoutContent.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new Thickness(5D));
            labelPermission.SetValue(View.MarginProperty, new Thickness(3D, 0D, 0D, 0D));
            labelPermission.SetValue(Label.TextProperty, "Permission:");
            stackLayoutFields.Children.Add(labelPermission);
            entryPermission.SetValue(InputView.IsSpellCheckEnabledProperty, false);
            entryPermission.SetValue(Entry.PlaceholderProperty, "For example 777");
            entryPermission.SetValue(InputView.KeyboardProperty, new global::Xamarin.Forms.KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));
            entryPermission.Completed += new System.EventHandler(this.entryPermission_Complete);
            stackLayoutFields.Children.Add(entryPermission);
            stackLayoutContent.Children.Add(stackLayoutFields);
            stackLayoutButtons.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            buttonCancel.SetValue(Button.TextProperty, "Cancel");
            buttonCancel.Clicked += new System.EventHandler(this.buttonCancel_Clicked);
            stackLayoutButtons.Children.Add(buttonCancel);
            buttonOk.SetValue(Button.TextProperty, "Change");
            buttonOk.Clicked += new System.EventHandler(this.buttonOk_Clicked);
            stackLayoutButtons.Children.Add(buttonOk);
            stackLayoutContent.Children.Add(stackLayoutButtons);
            stackLayoutPage.Children.Add(stackLayoutContent);
            this.Content = stackLayoutPage;
        }
        
        /// <summary>
        /// Fills the three fields by x:Name after loading the XAML; each name must match for the
        /// handlers to reach the entry.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PermissionPage));
            this.entryPermission = this.FindByName<global::Xamarin.Forms.Entry>("entryPermission");
            this.buttonCancel = this.FindByName<global::Xamarin.Forms.Button>("buttonCancel");
            this.buttonOk = this.FindByName<global::Xamarin.Forms.Button>("buttonOk");
        }
        
        /// <summary>
        /// Type of action
        /// </summary>
        public enum ButtonType {
            
            /// <summary>
            /// Cancel is 0 and Ok is 1; this enum is a separate type from the login page's enum of
            /// the same name.
            /// </summary>
            Cancel,
            
            Ok,
        }
    }
}
