/*
 * Holds one popup component registered at runtime and forwards show and hide calls to it, doing
 * nothing until one has been registered.
 */
using Client.Components.General;

namespace Client.Services
{
    public class LoadingManager
    {
        public void SetLoadingPopup(Popup popup) =>
        this.popup = popup;

        /// <summary>
        /// Lets callers check whether a popup has been registered yet.
        /// </summary>
        public bool IsPopupNull() => popup == null;
        private Popup? popup { get; set; }

        public async Task Show()
        {
            if(popup != null)
                await popup.Show();
        }


        public async Task Hide()
        {
            if (popup != null)
                await popup.Close();
        }
    }
}
