/*
 * Displays a single message label. Message touches the label directly on the UI thread, while
 * MessageSafe marshals the same read or write there and blocks until it is done.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FTP_Manager.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessageView : global::Xamarin.Forms.ContentView {
		
		public string Message {
			get {
				return labelMessage.Text;
			} 
			set {
				labelMessage.Text = value;
			} 
		}
		
		public string MessageSafe {
			get {
				string text = string.Empty;
				this.OnMainThread (() => { text = this.Message; }).Wait ();
				return text;
			} 
			set {
				this.OnMainThread (() => { this.Message = value; }).Wait ();
			} 
		}
		
		/// <summary>
		/// Uses the same UI-thread marshaling as LoadingView: an exception in the action faults the
		/// returned task, so Wait in MessageSafe rethrows it.
		/// </summary>
		Task OnMainThread(Action action) {
			var taskCompletion = new TaskCompletionSource<bool> ();
			Device.BeginInvokeOnMainThread (() => {
				try {
					action ();
					taskCompletion.SetResult (true);
				}
				catch (Exception e) {
					taskCompletion.SetException (e);
				}
			});
			return taskCompletion.Task;
		}
		
		public MessageView() {
			this.InitializeComponent();
		}
	}
}
