using Client.Components.General;
using Client.Components.Models;
using Client.Components.Utilities;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;

namespace Client.Components.Interface;
public interface ITabLayoutPage : IDisposable
{
    ITabLayoutPage? Parent { get; set; }
    Guid GUID { get; set; }
    string Title { get; set; }
    string Id { get ; set ; }
    bool SinglePage { get; }
    TabPageFooterType FooterType { get; set; }

    /// <summary>
    /// Gerekli durumlarda bu alan ile Footer alanında gösterilecek buton tipleri kontrol edilir.
    /// </summary>
    TabLayoutFooterButtonType IgnoreFooterButtons { get; set; }

    string PageParametersHash => SHA256Hasher.Encrypt(JsonConvert.SerializeObject(PageParameters)) ;
    /// <summary>
    /// Geçirilen page parametreleri
    /// </summary>
    Dictionary<string,object> PageParameters { get; set; }

    bool FromPopup { get; set; }
    RenderFragment<TabPageLayoutFooterCreatingContext>? FooterFragment { get; set; }

    #region Popuptan seçim yapıldığında çağrılacak

    /// <summary>
    /// Popup'tan seçim yapıldğında PopupTabContainer tarafından OnItemSelected fonksiyonu çağrılır.
    /// Gerekl işlemler OnItemSelected fonksiyonu ile yapılabilir.
    /// Ana sayfa bu fonksiyonu bir fonksiyon ataması yapabilir.
    /// Bu atanan fonksiyonlar OnPopupItemSelected fonksiyonu ile çağrılır.
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    /// <param name="data"></param>
    /// <returns></returns>
    public Task OnPopupItemSelected<TData>(TData data) =>
        Task.Delay(0);

    public Task ClearPopupSelectedFunctions() =>
        Task.Delay(0);


    #endregion

    #region Page utilities
    public Task OnCreatingPage(TabLayoutCreatingPageEventArgs e) => Task.Delay(0);
    public Task OnClosingPage(TabLayoutClosingPageEventArgs e) => Task.Delay(0);
    public Task OnClosingAnyPage(TabLayoutClosingAnyPageEventArgs e) => Task.Delay(0);
    public Task OnRefreshPage(TabLayoutRefreshPageEventArgs e) => Task.Delay(0);
    public Task OnSelectedInTab(TabLayoutSelectedEventArgs e) => Task.Delay(0);
    public Task OnFooterButtonClicked(TabLayoutFooterButtonClickedEvent e) => Task.Delay(0);

    /// <summary>
    /// Durumda <see cref="ITabLayoutPage.SinglePage"/> olmalı. Aksi hal bu event normal olarak çağrılacaktır.
    /// Tab layout içerisinde tek bir page opsiyon bu page kullanılmak isteniliyorsa bu event'i bu método ile handle etmek gerekir.
    /// Page her açıldığında bu method çağrılacaktır. 
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    public Task OnSinglePageAlreadyOpenOpened(TabLayoutCreatingPageEventArgs e) => Task.Delay(0);

    #endregion
}
