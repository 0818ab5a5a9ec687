/*
 * Shows a modal message popup with an optional icon and up to three buttons, and lets callers
 * await the DialogResult that ends it. Each Show variant stores the text, title, button set and
 * icon in fields. It maps the button set to label and result pairs and the icon to an image path,
 * sets the popup's dismiss options, shows the popup and awaits WaitAsync from the DialogComponent
 * base. The wait ends through EndWait, which clicked calls when a footer button is pressed and
 * PopupClosing calls when the popup is dismissed some other way. The fields are shared by all
 * calls, so each new Show overwrites the previous message's state.
 */
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.IO;
using System.Threading.Tasks;

namespace Client.Components.General
{
    public partial class MessageBox : DialogComponent<DialogResult>
    {
        [Inject] private IStringLocalizer<Resource> Localizer { get; set; } = default!;
        [Inject] private PermissionManager? permissionManager { get; set; } = default!;
        [Inject] private NavigationManager? Navigation { get; set; } = default!;
        [Inject] private ShortcutManager? ShortcutManager { get; set; } = default!;
        [Inject] private LoadingManager LoadingManager { get; set; } = default!;

        private SizeMode buttonSize => SizeMode.Medium;
        private string Text { get; set; } = string.Empty;
        private string Title { get; set; } = string.Empty;
        private MessageBoxButtons Buttons { get; set; }
        private MessageBoxIcon Icon { get; set; }
        private string IconString { get; set; } = string.Empty;
        private Popup popup;
        /// <summary>
        /// Bound two-way to the popup's Visible parameter, so it follows the popup's own visibility
        /// changes.
        /// </summary>
        private bool HasShow = false;

        (string, DialogResult) button1 { get; set; }
        (string, DialogResult)? button2 { get; set; } = null;

        (string, DialogResult)? button3 { get; set; } = null;

        DialogResult OutRes = DialogResult.None;
        /// <summary>
        /// Button labels, paired with their DialogResult in Show; Retry and TryAgain hold the same
        /// label text.
        /// </summary>
        private static string Ok = "Tamam";
        private static string Cancel = "İptal";
        private static string Abort = "Durdur";
        private static string Retry = "Yeniden Dene";
        private static string Ignore = "Yoksay";
        private static string Yes = "Evet";
        private static string No = "Hayır";
        private static string Continue = "Devam";
        private static string TryAgain = "Yeniden Dene";

        /// <summary>
        /// Labels used only by the CopySendMail button set and ShowCariLink; Whatsapp appears only
        /// in ShowCariLink.
        /// </summary>
        private static string Copy = "Kopyala";
        private static string SendMail = "Mail Gönder";
        private static string Whatsapp = "Whatsapp'tan Gönder";

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Popup>(0);
            __builder.AddComponentParameter(1, "ShowFooter", true);
            __builder.AddComponentParameter(2, "ZIndex", 99999999);
            __builder.AddComponentParameter(3, "CssClass", "popup-layout-border");
            // Routes every dismissal to PopupClosing, which picks the result when no button
            // decided it.
            __builder.AddComponentParameter(4, "Closing", EventCallback.Factory.Create<PopupClosingEventArgs>(this, PopupClosing));
            __builder.AddComponentParameter(5, "HeaderCssClass", "rounded-bottom rounded-3");
            __builder.AddComponentParameter(6, "HeaderText", Title);
            __builder.AddComponentParameter(7, "Visible", HasShow);
            __builder.AddComponentParameter(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => { HasShow = __value; }));
            __builder.AddAttribute(9, "Body", (RenderFragment<IPopupElementInfo>)((DevExpress.Blazor.IPopupElementInfo context) => {
                return (__builder2) => {
                    __builder2.OpenElement(10, "div");
                    __builder2.AddAttribute(11, "class", "row py-2");
                    if (Icon != MessageBoxIcon.None)
                    {
                        __builder2.OpenElement(12, "div");
                        __builder2.AddAttribute(13, "class", "col-2 d-flex justify-content-center");
                        __builder2.OpenElement(14, "img");
                        __builder2.AddAttribute(15, "class", "ms-3 mb-1 mt-2");
                        // IconString is chosen in Show or ShowCariLink from the Icon value.
                        __builder2.AddAttribute(16, "src", IconString);
                        __builder2.AddAttribute(17, "height", "30");
                        __builder2.AddAttribute(18, "width", "30");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.OpenElement(19, "div");
                    // In the twelve-column Bootstrap grid the icon takes two columns and the text
                    // ten; with no icon the text spans all twelve.
                    __builder2.AddAttribute(20, "class", Icon == MessageBoxIcon.None ? "col-12" : "col-10");
                    __builder2.OpenElement(21, "span");
                    __builder2.AddAttribute(22, "class", "popup-textarea-content p-1 pe-2 fs-5");
                    __builder2.AddAttribute(23, "style", "white-space: normal; overflow-wrap: break-word; word-break: break-word;");
                    // Text is added as a MarkupString, so any HTML in it is rendered as markup
                    // rather than shown literally.
                    __builder2.AddContent(24, (MarkupString)Text);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                };
            }));
            __builder.AddAttribute(25, "FooterTemplate", (RenderFragment<IPopupElementInfo>)((DevExpress.Blazor.IPopupElementInfo context) => {
                return (__builder2) => {
                    __builder2.OpenComponent<DxButton>(26);
                    __builder2.AddComponentParameter(27, "CssClass", "ms-2");
                    __builder2.AddComponentParameter(28, "SizeMode", buttonSize);
                    // The first button is styled Primary and the optional second and third
                    // Secondary; the second and third are drawn only when their tuple has a value.
                    __builder2.AddComponentParameter(29, "RenderStyle", ButtonRenderStyle.Primary);
                    __builder2.AddComponentParameter(30, "Text", button1.Item1);
                    __builder2.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await clicked(button1.Item2); }));
                    __builder2.CloseComponent();
                    if (button2.HasValue)
                    {
                        __builder2.OpenComponent<DxButton>(32);
                        __builder2.AddComponentParameter(33, "CssClass", "ms-2");
                        __builder2.AddComponentParameter(34, "SizeMode", buttonSize);
                        __builder2.AddComponentParameter(35, "RenderStyle", ButtonRenderStyle.Secondary);
                        __builder2.AddComponentParameter(36, "Text", button2.Value.Item1);
                        __builder2.AddComponentParameter(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await clicked(button2.Value.Item2); }));
                        __builder2.CloseComponent();
                    }
                    if (button3.HasValue)
                    {
                        __builder2.OpenComponent<DxButton>(38);
                        __builder2.AddComponentParameter(39, "CssClass", "ms-2");
                        __builder2.AddComponentParameter(40, "SizeMode", buttonSize);
                        __builder2.AddComponentParameter(41, "RenderStyle", ButtonRenderStyle.Secondary);
                        __builder2.AddComponentParameter(42, "Text", button3.Value.Item1);
                        __builder2.AddComponentParameter(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await clicked(button3.Value.Item2); }));
                        __builder2.CloseComponent();
                    }
                };
            }));
            __builder.AddComponentReferenceCapture(44, __value => { popup = (Popup)__value; });
            __builder.CloseComponent();
        }

        private async Task clicked(DialogResult res)
        {
            // Closes the popup first, then resolves the awaited result with the pressed button's
            // DialogResult.
            await popup?.Close();
            EndWait(res);
        }

        /// <summary>
        /// These shortcuts fix the button set and icon: warning, error (Stop icon), info and
        /// success use a single OK button, and question uses Yes/No; each has its own fixed default
        /// title.
        /// </summary>
        public async Task<DialogResult> ShowWarning(string text, string title = "Uyarı")
        {
            return await Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        public async Task<DialogResult> ShowError(string text, string title = "Hata")
        {
            return await Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        public async Task<DialogResult> ShowInfo(string text, string title = "Bilgi")
        {
            return await Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public async Task<DialogResult> ShowQuestion(string text, string title = "Soru")
        {
            return await Show(text, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public async Task<DialogResult> ShowSuccess(string text, string title = "Başarılı")
        {
            return await Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Success);
        }

        /// <summary>
        /// These overloads fill in defaults on the way to the four-argument Show: an empty title,
        /// the OK button set and no icon.
        /// </summary>
        public async Task<DialogResult> Show(string text)
        {
            return await Show(text, "", MessageBoxButtons.OK);
        }
        public async Task<DialogResult> Show(string text, string title)
        {
            return await Show(text, title, MessageBoxButtons.OK);
        }
        public async Task<DialogResult> Show(string text, string title, MessageBoxButtons buttons)
        {
            return await Show(text, title, buttons, MessageBoxIcon.None);
        }

        public async Task<DialogResult> Show(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Text = text;
            Title = title;
            Buttons = buttons;
            Icon = icon;
            // Starts from a single OK button with no second or third; OK and any button set not
            // matched below keep this. The branches then overwrite the pairs. Example: YesNo gives
            // Yes paired with DialogResult.Yes and No paired with DialogResult.No, with button3
            // left null.
            button1 = (Ok, DialogResult.OK);
            button2 = null;
            button3 = null;
            if (Buttons == MessageBoxButtons.OKCancel)
            {
                button2 = (Cancel, DialogResult.Cancel);
            }
            else if (Buttons == MessageBoxButtons.AbortRetryIgnore)
            {
                button1 = (Abort, DialogResult.Abort);
                button2 = (Retry, DialogResult.Retry);
                button3 = (Ignore, DialogResult.Ignore);
            }
            else if (Buttons == MessageBoxButtons.YesNoCancel)
            {
                button1 = (Yes, DialogResult.Yes);
                button2 = (No, DialogResult.No);
                button3 = (Cancel, DialogResult.Cancel);
            }
            else if (Buttons == MessageBoxButtons.YesNo)
            {
                button1 = (Yes, DialogResult.Yes);
                button2 = (No, DialogResult.No);
            }
            else if (Buttons == MessageBoxButtons.RetryCancel)
            {
                button1 = (Retry, DialogResult.Retry);
                button2 = (Cancel, DialogResult.Cancel);
            }
            else if (Buttons == MessageBoxButtons.CancelTryContinue)
            {
                button1 = (Cancel, DialogResult.Cancel);
                button2 = (TryAgain, DialogResult.TryAgain);
                button3 = (Continue, DialogResult.Continue);
            }
            else if (Buttons == MessageBoxButtons.CopySendMail)
            {
                button1 = (Copy, DialogResult.Copy);
                button2 = (SendMail, DialogResult.SendMail);
            }

            // Error, Stop and Hand share one image, Warning and Exclamation another, and
            // Information and Asterisk a third; for None the body draws no image at all.
            if (icon == MessageBoxIcon.Error || icon == MessageBoxIcon.Stop || icon == MessageBoxIcon.Hand) IconString = "/assets/images/messagebox-error.png";
            else if (icon == MessageBoxIcon.Question) IconString = "/assets/images/messagebox-question.png";
            else if (icon == MessageBoxIcon.Warning || icon == MessageBoxIcon.Exclamation) IconString = "/assets/images/messagebox-warning.png";
            else if (icon == MessageBoxIcon.Information || icon == MessageBoxIcon.Asterisk) IconString = "/assets/images/messagebox-information.png";
            else if (icon == MessageBoxIcon.Success) IconString = "/assets/images/messagebox-success.png";

            if (popup != null)
            {
                // AbortRetryIgnore and YesNo turn off Escape, outside click and the close button,
                // and PopupClosing assigns no result for these two sets, so a button press is what
                // ends the wait. Every other set can be dismissed, and PopupClosing maps that
                // dismissal to OK or Cancel.
                if (buttons == MessageBoxButtons.AbortRetryIgnore || buttons == MessageBoxButtons.YesNo)
                {
                    popup.CloseOnEscape = false;
                    popup.CloseOnOutsideClick = false;
                    popup.ShowCloseButton = false;
                }
                else
                {
                    popup.CloseOnEscape = true;
                    popup.CloseOnOutsideClick = true;
                    popup.ShowCloseButton = true;
                }
                // The popup is shown through InvokeAsync so the call runs on the component's
                // dispatcher even when Show is called from outside a render or event handler.
                await InvokeAsync(async () => { await popup.Show(); });
            }

            // Completes only once EndWait runs, from a button click or from PopupClosing.
            return await WaitAsync();
        }

        /// <summary>
        /// Works like Show with CopySendMail, but adds a third Whatsapp button and uses the
        /// information image. Because Buttons is CopySendMail, dismissing without pressing a button
        /// yields Cancel.
        /// </summary>
        public async Task<DialogResult> ShowCariLink(string text, string title = "Cari Takip Linki")
        {
            Text = text;
            Title = title;
            Buttons = MessageBoxButtons.CopySendMail;
            Icon = MessageBoxIcon.Information;
            button1 = (Copy, DialogResult.Copy);
            button2 = (SendMail, DialogResult.SendMail);
            button3 = (Whatsapp, DialogResult.Whatsapp);
            IconString = "/assets/images/messagebox-information.png";

            if (popup != null)
            {
                popup.CloseOnEscape = true;
                popup.CloseOnOutsideClick = true;
                popup.ShowCloseButton = true;
                await InvokeAsync(async () => { await popup.Show(); });
            }

            return await WaitAsync();
        }

        private void PopupClosing(PopupClosingEventArgs e)
        {
            // A button's own close is programmatic and has already chosen the result.
            if (e.CloseReason == PopupCloseReason.Programmatically)
                return;
            // Example: ShowInfo uses OK, so pressing Escape ends the wait with DialogResult.OK,
            // while ShowCariLink uses CopySendMail, so the same action gives Cancel.
            if (Buttons == MessageBoxButtons.OK)
            {
                EndWait(DialogResult.OK);
            }
            else if (Buttons == MessageBoxButtons.OKCancel || Buttons == MessageBoxButtons.YesNoCancel ||
            Buttons == MessageBoxButtons.RetryCancel || Buttons == MessageBoxButtons.CancelTryContinue ||
            Buttons == MessageBoxButtons.CopySendMail)
            {
                EndWait(DialogResult.Cancel);
            }
        }
    }
}
