/*
 * Wraps a XAML-compiled content view and exposes its fileSystemView element through a read-only
 * property.
 */
using Xamarin.Forms.Xaml;
namespace FTP_Manager.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FtpView : global::Xamarin.Forms.ContentView {
		
		public global::Xamarin.Forms.FileSystemView FileSystemView {
			get {
				return fileSystemView;
			} 
		}
		
		public FtpView() {
			this.InitializeComponent();
		}
	}
}
