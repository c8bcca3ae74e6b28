/*
 * A dialog page that reports the user's choice through the Complete event. Ok comes from the OK
 * button or from finishing the entry, and it first copies the entry text into FolderName; Cancel
 * leaves FolderName as it was.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FTP_Manager.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateFolderPage : ContentPage
    {
        public enum ButtonType { Cancel, Ok }
        /// <summary>
        /// Each handler raises this only when a subscriber is attached. With none, pressing a
        /// button only updates FolderName.
        /// </summary>
        public event Action<ButtonType> Complete;
        public string FolderName { get; set; }


        public CreateFolderPage()
        {
            InitializeComponent();
        }


        private void entryFolderName_Complete(object sender, EventArgs e)
        {
            FolderName = entryFolderName.Text;

            if(Complete != null)
                Complete(ButtonType.Ok);

        }

        private void buttonCancel_Clicked(object sender, EventArgs e)
        {
            if(Complete != null)
                Complete(ButtonType.Cancel);
        }

        private void buttonOk_Clicked(object sender, EventArgs e)
        {
            FolderName = entryFolderName.Text;

            if(Complete != null)
                Complete(ButtonType.Ok);

        }
    }
}
