/*
 * Shows a progress panel with a main processing label, an extra processing label and a cancel
 * button. Each plain property reads or writes a control directly, so it must be used on the UI
 * thread. Each Safe twin routes the same access through OnMainThread and blocks until it finishes,
 * which lets background work update the panel. Pressing cancel disables the button and raises
 * CancelButtonClick.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FTP_Manager.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoadingView : global::Xamarin.Forms.ContentView {
		
		public bool IsProcessingTextVisible {
			get {
				return labelProcessing.IsVisible;
			} 
			set {
				labelProcessing.IsVisible = value;
			} 
		}
		
		/// <summary>
		/// This is the pattern shared by every Safe property, for use from worker threads. res is
		/// written on the UI thread and read only after Wait returns, so the returned value is the
		/// label state when the queued action ran.
		/// </summary>
		public bool IsProcessingTextVisibleSafe {
			get {
				bool res = false;
				this.OnMainThread(() => { res = this.IsProcessingTextVisible; }).Wait();
				return res;
			} 
			set {
				this.OnMainThread(() => { this.IsProcessingTextVisible = value; }).Wait();
			} 
		}
		
		public bool IsProcessingExtraTextVisible {
			get {
				return labelProcessingExtra.IsVisible;
			} 
			set {
				labelProcessingExtra.IsVisible = value;
			} 
		}
		
		public bool IsProcessingExtraTextVisibleSafe {
			get {
				bool res = false;
				this.OnMainThread(() => { res = this.IsProcessingExtraTextVisible; }).Wait();
				return res;
			} 
			set {
				this.OnMainThread(() => { this.IsProcessingExtraTextVisible = value; }).Wait();
			} 
		}
		
		public bool IsCancelButtonVisible {
			get {
				return buttonCancel.IsVisible;
			} 
			set {
				buttonCancel.IsVisible = value;
			} 
		}
		
		public bool IsCancelButtonVisibleSafe {
			get {
				bool res = false;
				this.OnMainThread(() => { res = this.IsCancelButtonVisible; }).Wait();
				return res;
			} 
			set {
				this.OnMainThread(() => { this.IsCancelButtonVisible = value; }).Wait();
			} 
		}
		
		public bool IsCancelButtonEnable {
			get {
				return buttonCancel.IsEnabled;
			} 
			set {
				buttonCancel.IsEnabled = value;
			} 
		}
		
		public bool IsCancelButtonEnableSafe {
			get {
				bool res = false;
				this.OnMainThread(() => { res = this.IsCancelButtonEnable; }).Wait();
				return res;
			} 
			set {
				this.OnMainThread(() => { this.IsCancelButtonEnable = value; }).Wait();
			} 
		}
		
		public string ProcessingText {
			get {
				return labelProcessing.Text;
			} 
			set {
				labelProcessing.Text = value;
			} 
		}
		
		public string ProcessingTextSafe {
			get {
				string text = string.Empty;
				this.OnMainThread(() => { text = this.ProcessingText; }).Wait();
				return text;
			} 
			set {
				this.OnMainThread(() => { this.ProcessingText = value; }).Wait();
			} 
		}
		
		public string ProcessingExtraText {
			get {
				return labelProcessingExtra.Text;
			} 
			set {
				labelProcessingExtra.Text = value;
			} 
		}
		
		public string ProcessingExtraTextSafe {
			get {
				string text = string.Empty;
				this.OnMainThread(() => { text = this.ProcessingExtraText; }).Wait();
				return text;
			} 
			set {
				this.OnMainThread(() => { this.ProcessingExtraText = value; }).Wait();
			} 
		}
		
		public event EventHandler CancelButtonClick;
		
		/// <summary>
		/// Posts the action to the UI thread and returns a task that completes with true when the
		/// action finishes, or faults with the action's exception. A caller's Wait then rethrows
		/// that exception wrapped in an AggregateException.
		/// </summary>
		Task OnMainThread(Action action) {
			var taskCompletion = new TaskCompletionSource<bool>();
			Device.BeginInvokeOnMainThread(() => {
				try {
					action();
					taskCompletion.SetResult(true);
				}
				catch (Exception e) {
					taskCompletion.SetException(e);
				}
			});
			return taskCompletion.Task;
		}
		
		public LoadingView() {
			this.InitializeComponent();
			buttonCancel.Clicked += (s, e) => {
				// The button is disabled before the event is raised, so further taps do nothing
				// until a handler or IsCancelButtonEnable turns it back on.
				this.buttonCancel.IsEnabled = false;
				if (CancelButtonClick != null) {
					CancelButtonClick(this, new EventArgs());
				}
			};
		}
	}
}
