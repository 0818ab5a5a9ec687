/*
 * Wraps one message box component, which must be registered through SetMessageBox before any call
 * has a visible effect. Until then, the void-style calls return without showing anything.
 */
using Client.Components.General;
using Client.Components.Utilities;

namespace Client.Services
{
    public class MessageBoxManager
    {
        MessageBox? MessageBox { get; set; }

        public void SetMessageBox(MessageBox messageBox) =>
            MessageBox = messageBox;

        public async Task Show(string message)
        {
            if (MessageBox != null)
                await MessageBox.Show(message);
        }

        /// <summary>
        /// The title is fixed here, so every error dialog opened through this manager gets the same
        /// heading.
        /// </summary>
        public async Task ShowError(string message)
        {
            if (MessageBox != null)
                await MessageBox.ShowError(message, "Hata");
        }

        /// <summary>
        /// With no box registered, this returns DialogResult.None, so callers get None instead of a
        /// user's choice.
        /// </summary>
        public async Task<DialogResult> ShowQuestion(string text, string title = "Soru")
        {
            if(MessageBox != null)
                return await MessageBox.ShowQuestion(text, title);
            else return DialogResult.None;
        }

    }
}
