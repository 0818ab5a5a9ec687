/*
 * Runs a popup dialog where the user picks one entry from a supplied list and enters a value, then
 * hands the choice back to whoever awaited it. Show resets the fields, stores the list, opens the
 * popup and waits on the base dialog. Close or Cancel then closes the popup and completes that
 * wait.
 */
using QUAVINEXModels.Models.Api;
using Client.Components.Models;
using DevExpress.Blazor;

namespace Client.Components.General
{
    public partial class QuavinexOperasyonDurumSecimleri : DialogComponent<OperasyonDurumSecimResult>
    {
        protected virtual UretimGerekceModel Selected { get; set; }
        protected virtual string Value { get; set; }
        private DxComboBox<UretimGerekceModel, UretimGerekceModel> comboBox;
        private Popup popup;
        MessageBox MessageBox;
        SizeMode buttonSize => SizeMode.Medium;
        protected virtual async Task ClosePopup()
        {
            if (popup is not null)
                await popup.Close();
        }
        protected virtual List<UretimGerekceModel> Secimler { get; set; } = new();

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (comboBox != null)
                {
                    // Preselects the first entry only on the first render.
                    comboBox.Value = Secimler.First();
                }
                await InvokeAsync(() =>
                    StateHasChanged()
                );
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        public virtual async Task Cancel()
        {
            await ClosePopup();
            // A null result tells the awaiting Show caller that the dialog was cancelled.
            base.EndWait(null);
        }

        public virtual async Task Close()
        {
            // With nothing selected, an empty model is used, so a missing Value falls back to its
            // varsayilan_deger.
            if (Selected is null)
            {
                Selected = new();
            }
            if (Value is null)
            {
                Value = Selected.varsayilan_deger;
            }
            // A nonzero zorunlu with an empty Value shows a warning and returns, so the popup
            // stays open and the wait stays pending.
            if (Selected.zorunlu != 0 && string.IsNullOrEmpty(Value))
            {
                await MessageBox?.ShowWarning("Zorunlu bir gerekçedir, lütfen açıklama kısmını doldurmalısınız.", "Uyarı");
                return;
            }
            await ClosePopup();
            base.EndWait(new OperasyonDurumSecimResult
            {
                Aciklama = (Selected ?? new()).aciklama,
                Value = Value
            });
        }

        public virtual async Task<OperasyonDurumSecimResult> Show(List<UretimGerekceModel> secimler)
        {
            // Clearing both fields keeps an earlier Show's choice out of this result.
            Selected = null;
            Value = null;
            Secimler = secimler;
            await popup?.Show();
            return await base.WaitAsync();
        }
    }
}
