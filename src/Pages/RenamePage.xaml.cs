using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FTP_Manager.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenamePage : ContentPage
    {
        public string OldName
        {
            get
            {
                // The old-name entry is input-transparent, so this text changes only through this
                // setter.
                return entryOldName.Text;
            }
            set
            {
                entryOldName.Text = value;
            }
        }

        /// <summary>
        /// Set only when the user confirms. Cancel leaves the previous value in place.
        /// </summary>
        public string NewName { get; set; }

        /// <summary>
        /// Событие вызывается при подтверждении или отмене переименования.
        /// </summary>
        public event Action<ButtonType> Complete;

        public RenamePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Очищает страницу.
        /// </summary>
        public void Clear()
        {
            // Only the new-name entry is emptied. OldName and the NewName property keep their
            // values.
            entryNewName.Text = String.Empty;
        }

        /// <summary>
        /// Нажатие на "Enter / Return" на клавиатуре.
        /// </summary>
        /// <param name="sender"><see cref="Entry"/></param>
        /// <param name="e"></param>
        private void entryNewName_Complete(object sender, EventArgs e)
        {
            NewName = entryNewName.Text;

            // NewName is stored before Complete fires, so a handler can read it. Enter and the
            // Rename button both report Ok.
            Complete?.Invoke(ButtonType.Ok);
        }

        /// <summary>
        /// Нажатие на кнопку "Cancel".
        /// </summary>
        /// <param name="sender"><see cref="Button"/></param>
        /// <param name="e"></param>
        private void buttonCancel_Clicked(object sender, EventArgs e)
        {
            // NewName is not touched, so a Cancel handler must not rely on it.
            Complete?.Invoke(ButtonType.Cancel);
        }

        /// <summary>
        /// Нажатие на кнопку "OK".
        /// </summary>
        /// <param name="sender"><see cref="Button"/></param>
        /// <param name="e"></param>
        private void buttonOk_Clicked(object sender, EventArgs e)
        {
            NewName = entryNewName.Text;

            Complete?.Invoke(ButtonType.Ok);
        }

        public enum ButtonType
        {
            Cancel,
            Ok
        }
    }
}
