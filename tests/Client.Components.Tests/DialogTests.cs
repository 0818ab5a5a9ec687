/*
 * bUnit tests that render the app's dialog, loading, toast and progress components and drive them
 * as a user would. A dialog test starts a Show call through the component's dispatcher without
 * awaiting it, waits in Waiting until the dialog has subscribed for its answer, clicks a button
 * and then awaits the started task within the shared Wait timeout. Waiting finds that moment
 * through reflection on the private Closing field of the DialogComponent base, so renaming that
 * field or class breaks every test that calls it. The texts in the asserts must match the
 * components' labels exactly.
 */
using System.Reflection;
using Bunit;
using Client.Components.General;
using Client.Components.Models;
using Client.Components.Utilities;
using Client.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using QUAVINEXModels.Models.Api;

namespace Client.Components.Tests;

public class DialogTests : ExampleContext
{
    /// <summary>
    /// Upper bound for the polling in Waiting and for each WaitAsync on a started dialog task;
    /// WaitAsync throws TimeoutException once it passes, so a dialog that never answers fails the
    /// test instead of hanging it.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Returns once the dialog listens for its answer, as a user's click always comes later; a close
    /// fired before that is lost, because the dialog subscribes only after its popup is shown.
    /// </summary>
    static async Task Waiting(object dialog)
    {
        // Climbs from the concrete component type to DialogComponent or its one-parameter generic
        // form, which reflection names DialogComponent`1, because GetField with NonPublic does not
        // return private fields declared on a base class.
        var type = dialog.GetType();
        while (type.Name is not ("DialogComponent" or "DialogComponent`1")) type = type.BaseType!;
        var handler = type.GetField("Closing", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var until = DateTime.Now + Wait;
        // Polls every 10 ms until Closing holds a handler, and fails the test if it is still null
        // once Wait has passed.
        while (handler.GetValue(dialog) == null)
        {
            Assert.True(DateTime.Now < until, "the dialog never waited for an answer");
            await Task.Delay(10);
        }
    }

    [Fact]
    public async Task Popup_ShowWait_lasts_until_Close()
    {
        // Body is given as markup, so the InnerHtml check below shows that it is rendered as HTML
        // rather than as encoded text.
        var cut = Render<Popup>(p => p.Add(x => x.HeaderText, "Başlık").Add(x => x.Body, _ => "<b>içerik</b>"));

        // Started through the renderer's dispatcher and left unawaited, so the test can inspect
        // and close the popup while ShowWait is still pending.
        var wait = cut.InvokeAsync(() => cut.Instance.ShowWait());
        cut.WaitForAssertion(() => Assert.Contains("<b>içerik</b>", cut.Find(".modal-body").InnerHtml));
        await Waiting(cut.Instance);
        // Pausing before the check lets a ShowWait that returned early show up as completed.
        await Task.Delay(100);
        Assert.False(wait.IsCompleted);

        await cut.Instance.Close();
        await wait.WaitAsync(Wait);
        Assert.Empty(cut.FindAll(".dxbl-popup"));
    }

    [Fact]
    public async Task Dialogs_left_open_hold_no_pool_thread_while_they_wait()
    {
        // Each kind is opened as many times as the pool's minimum plus 20. With a minimum of 8
        // that is 28 popups and 28 message boxes, 56 dialogs, and the assert allows fewer than 14
        // newly busy threads.
        ThreadPool.GetMinThreads(out int open, out _);
        open += 20;
        // Available threads are the maximum minus those in use, so free - left counts the threads
        // taken while the dialogs wait.
        ThreadPool.GetAvailableThreads(out int free, out _);
        for (int i = 0; i < open; i++)
        {
            var popup = Render<Popup>();
            _ = popup.InvokeAsync(() => popup.Instance.ShowWait());
            await Waiting(popup.Instance);
            var box = Render<MessageBox>();
            _ = box.InvokeAsync(() => box.Instance.Show("Kaydedilsin mi?", "Soru", MessageBoxButtons.OKCancel));
            await Waiting(box.Instance);
        }
        await Task.Run(() => { });

        ThreadPool.GetAvailableThreads(out int left, out _);
        Assert.True(free - left < open / 2, $"{free - left} pool threads taken by {2 * open} open dialogs");
    }

    [Fact]
    public async Task MessageBoxManager_ShowQuestion_returns_the_button_clicked()
    {
        // The manager comes from the test's services, and its question appears in the rendered
        // MessageBoxModal, whose inner MessageBox is the one Waiting must watch.
        var cut = Render<MessageBoxModal>();
        var manager = Services.GetRequiredService<MessageBoxManager>();

        var answer = cut.InvokeAsync(() => manager.ShowQuestion("Stok <b>silinsin</b> mi?"));
        await Waiting(cut.FindComponent<MessageBox>().Instance);
        // The question keeps its markup, shows the question image and has no close button, so only
        // a footer button can answer it.
        Assert.Contains("Stok <b>silinsin</b> mi?", cut.Find(".modal-body").InnerHtml);
        Assert.Equal("/assets/images/messagebox-question.png", cut.Find(".modal-body img").GetAttribute("src"));
        Assert.Empty(cut.FindAll(".btn-close"));
        Act(() => cut.FindAll(".modal-footer button").Single(b => b.TextContent == "Hayır").Click());

        Assert.Equal(DialogResult.No, await answer.WaitAsync(Wait));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxbl-popup")));
    }

    [Fact]
    public async Task MessageBox_returns_the_clicked_button_and_Cancel_on_close()
    {
        var cut = Render<MessageBox>();

        var answer = cut.InvokeAsync(() => cut.Instance.Show("Kaydedilsin mi?", "Soru", MessageBoxButtons.OKCancel));
        await Waiting(cut.Instance);
        // For OKCancel the first footer button is OK, so this click must give DialogResult.OK.
        Act(() => cut.Find(".modal-footer button").Click());
        Assert.Equal(DialogResult.OK, await answer.WaitAsync(Wait));

        // The same instance is shown again after it has answered, and closing it with the X yields
        // Cancel, for ShowCariLink as well.
        answer = cut.InvokeAsync(() => cut.Instance.Show("Kaydedilsin mi?", "Soru", MessageBoxButtons.OKCancel));
        await Waiting(cut.Instance);
        Act(() => cut.Find(".btn-close").Click());
        Assert.Equal(DialogResult.Cancel, await answer.WaitAsync(Wait));

        answer = cut.InvokeAsync(() => cut.Instance.ShowCariLink("https://example.com/cari/1"));
        await Waiting(cut.Instance);
        Act(() => cut.Find(".btn-close").Click());
        Assert.Equal(DialogResult.Cancel, await answer.WaitAsync(Wait));
    }

    [Fact]
    public async Task BootstrapModal_ShowMessage_waits_for_Okudum_anladim()
    {
        var cut = Render<BootstrapModal>();

        var wait = cut.InvokeAsync(() => cut.Instance.ShowMessage("Fiyatlar değişti"));
        await Waiting(cut.Instance);
        Assert.Contains("Fiyatlar değişti", cut.Find(".modal-body").TextContent);
        Assert.Contains("BİLGİLENDİRME", cut.Find(".modal-header").TextContent);
        // With no close button, only the footer button can end the message, and the pause below
        // shows that ShowMessage is still waiting for it.
        Assert.Empty(cut.FindAll(".btn-close"));
        await Task.Delay(100);
        Assert.False(wait.IsCompleted);

        Act(() => cut.Find(".modal-footer button").Click());
        await wait.WaitAsync(Wait);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxbl-popup")));
    }

    [Fact]
    public async Task LoadingManager_shows_and_hides_the_LoadingModal()
    {
        var cut = Render<LoadingModal>();
        var manager = Services.GetRequiredService<LoadingManager>();

        // The manager calls are awaited directly, not through cut.InvokeAsync, and
        // WaitForAssertion allows for the render arriving after the call returns.
        await manager.Show();
        cut.WaitForAssertion(() => Assert.Contains("Yükleniyor", cut.Find(".bg-loading-modal .dxbl-loading-panel").TextContent));

        await manager.Hide();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxbl-popup")));
    }

    [Fact]
    public void LoadingPanelComponent_forces_a_shaded_blocking_overlay()
    {
        // Shading and blocking are switched off and another text is passed, yet the overlay must
        // still be shaded, catch pointer events, sit at z-index 10 and read Yükleniyor.
        var cut = Render<LoadingPanelComponent>(p => p.Add(x => x.Visible, true).Add(x => x.ApplyBackgroundShading, false)
            .Add(x => x.IsContentBlocked, false).Add(x => x.Text, "başka"));

        var overlay = cut.Find(".dxbl-loading-panel > div");
        Assert.Contains("background:rgba(0,0,0,.25)", overlay.GetAttribute("style"));
        Assert.Contains("pointer-events:auto", overlay.GetAttribute("style"));
        Assert.Contains("z-index:10", overlay.GetAttribute("style"));
        Assert.Equal("Yükleniyor", overlay.TextContent.Trim());
    }

    [Fact]
    public async Task ToastProvider_ShowError_shows_a_themed_toast_on_Toasts()
    {
        // The mocked theme call answers "dark", which the toast must carry in data-bs-theme.
        JSInterop.Setup<string>("KTThemeMode.getMode").SetResult("dark");
        // The name matters because the stub toast service delivers a toast only to providers whose
        // Name equals its ProviderName.
        var cut = Render<ToastProvider>(p => p.Add(x => x.Name, "Toasts"));

        await cut.InvokeAsync(() => cut.Instance.ShowError("Kayıt <b>silinemedi</b>"));

        var toast = cut.WaitForElement(".toast");
        // The stub provider builds text-bg-danger by lowercasing the toast's RenderStyle, so
        // ShowError must use the Danger style.
        Assert.Contains("text-bg-danger", toast.ClassName);
        Assert.Equal("dark", toast.GetAttribute("data-bs-theme"));
        Assert.Contains("<b>silinemedi</b>", toast.QuerySelector("h4").InnerHtml);
    }

    [Fact]
    public async Task ProgressBar_SetValue_steps_up_to_the_target_and_drops_at_once()
    {
        var cut = Render<ProgressBar>();
        int renders = cut.RenderCount;

        // Going up to 4 must add exactly four renders, one per step, while the drop to 1 below is
        // checked only for its final value.
        await cut.InvokeAsync(() => cut.Instance.SetValue(4));
        Assert.Equal("4", cut.Find("[role=progressbar]").GetAttribute("aria-valuenow"));
        Assert.Equal(renders + 4, cut.RenderCount);

        await cut.InvokeAsync(() => cut.Instance.SetValue(1));
        Assert.Equal("1", cut.Find("[role=progressbar]").GetAttribute("aria-valuenow"));
    }

    [Fact]
    public async Task QuavinexOperasyonDurumSecimleri_returns_the_reason_or_null()
    {
        // Arıza is the reason with a String value type, and the text typed for it comes back as
        // Value next to its aciklama.
        var gerekceler = new List<UretimGerekceModel>
        {
            new() { aciklama = "Bakım" },
            new() { aciklama = "Arıza", tur = (short)UretimGerekceDegerTurleri.String },
        };
        var cut = Render<QuavinexOperasyonDurumSecimleri>();

        var result = cut.InvokeAsync(() => cut.Instance.Show(gerekceler));
        await Waiting(cut.Instance);
        Act(() => cut.Find(".dxbl-combobox .dropdown-toggle").Click());
        Act(() => cut.FindAll(".dropdown-item").Single(li => li.TextContent == "Arıza").Click());
        Act(() => cut.Find(".modal-body .dxbl-text-edit input").Change("motor yandı"));
        Act(() => cut.FindAll(".modal-footer button").Single(b => b.TextContent == "Tamam").Click());

        var secim = await result.WaitAsync(Wait);
        Assert.Equal(("Arıza", "motor yandı"), (secim.Aciklama, secim.Value));

        // Cancelling a second Show on the same instance yields null instead of a selection.
        result = cut.InvokeAsync(() => cut.Instance.Show(gerekceler));
        await Waiting(cut.Instance);
        Act(() => cut.FindAll(".modal-footer button").Single(b => b.TextContent == "İptal").Click());
        Assert.Null(await result.WaitAsync(Wait));
    }

    [Fact]
    public async Task QuavinexOperasyonDurumSecimleri_refuses_a_required_explanation_typed_and_cleared()
    {
        var gerekceler = new List<UretimGerekceModel> { new() { aciklama = "Arıza", tur = (short)UretimGerekceDegerTurleri.String, zorunlu = 1 } };
        var cut = Render<QuavinexOperasyonDurumSecimleri>();

        var result = cut.InvokeAsync(() => cut.Instance.Show(gerekceler));
        await Waiting(cut.Instance);
        Act(() => cut.Find(".dxbl-combobox .dropdown-toggle").Click());
        Act(() => cut.FindAll(".dropdown-item").Single(li => li.TextContent == "Arıza").Click());
        // Typing and then clearing checks that an emptied field counts as missing, not only one
        // that was never touched.
        Act(() => cut.Find(".modal-body .dxbl-text-edit input").Change("motor yandı"));
        Act(() => cut.Find(".modal-body .dxbl-text-edit input").Change(""));
        Act(() => cut.FindAll(".modal-footer button").Single(b => b.TextContent == "Tamam").Click());

        // The warning appears and the Show task stays pending, so Tamam leaves the dialog open
        // while the required explanation is missing.
        cut.WaitForAssertion(() => Assert.Contains("Zorunlu bir gerekçedir", cut.Markup));
        Assert.False(result.IsCompleted);
    }
}
