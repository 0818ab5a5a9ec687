/*
 * Exercises the component helpers directly, without rendering: keyed text encryption, SHA-256 hex
 * hashing, a permission set, a keyboard shortcut filter, property access by name, flag tests and
 * configuration lookups. Some helpers keep static state, so a test sets what it relies on before
 * asserting.
 */
using BYMModels.Models.BaseBussinesModels.ResultModels;
using Client.Components.Models;
using Client.Components.Utilities;
using MD5 = Client.Components.Utilities.MD5;
using Microsoft.Extensions.Configuration;

namespace Client.Components.Tests;

public class UtilitiesTests
{
    [Fact]
    public void MD5_encrypts_and_decrypts_with_the_same_key_only()
    {
        string secret = MD5.TextToMD5("{\"tabs\":[1,2]}", "user-1");

        Assert.NotEqual("{\"tabs\":[1,2]}", secret);
        Assert.Equal("{\"tabs\":[1,2]}", MD5.MD5ToText(secret, "user-1"));
        // Decrypting with another key must fail by throwing rather than return wrong text.
        Assert.ThrowsAny<Exception>(() => MD5.MD5ToText(secret, "user-2"));
        // Empty text stays empty instead of being encrypted.
        Assert.Equal("", MD5.TextToMD5("", "user-1"));
    }

    [Fact]
    public void SHA256Hasher_gives_the_hex_digest()
    {
        Assert.Equal("2cf24dba5fb0a30e26e83b2ac5b9e29e1b161e5c1fa7425e73043362938b9824", SHA256Hasher.Encrypt("hello"));
    }

    [Fact]
    public void PermissionManager_denies_everything_until_initialized()
    {
        var manager = new PermissionManager();
        Assert.False(manager.HasPermission("stok.ekle"));

        // The menu list holds one default entry, and the checks below depend only on the name
        // list.
        manager.Initialize(new List<MenuYetki> { new() }, new List<string> { "stok.ekle", "stok.sil" });

        Assert.True(manager.HasPermission("stok.ekle"));
        // Any succeeds because stok.sil is granted even though cari.ekle is not; All fails on that
        // same missing cari.ekle.
        Assert.True(manager.HasAnyPermission("cari.ekle", "stok.sil"));
        Assert.False(manager.HasAllPermissions("stok.ekle", "cari.ekle"));

        // Clear returns the manager to its uninitialized deny-all state.
        manager.Clear();
        Assert.False(manager.HasPermission("stok.ekle"));
    }

    [Fact]
    public void ShortcutManager_forwards_only_filtered_combinations()
    {
        var manager = new ShortcutManager();
        var pressed = new List<ShortcutEventArgs>();
        manager.Pressed += (_, e) => pressed.Add(e);

        // The filter is registered statically, not on this instance, yet this instance's Pressed
        // event is still governed by it.
        ShortcutManager.AddFilter("F2", ctrlKey: true, shiftKey: true);
        manager.Trigger("f2", true, false, true);
        manager.Trigger("F2", true, true, false);
        manager.Trigger("F3", false, false, false);

        // Of the three triggers, only the one with Ctrl and Shift held and Alt released gets
        // through; F3 has no filter at all.
        var only = Assert.Single(pressed);
        Assert.True(only.CtrlKey && only.ShiftKey && !only.AltKey);
    }

    [Fact]
    public void DynamicPropertyHelper_reads_and_parses_by_name()
    {
        var model = new StokTestModel { stok_kodu = "A1" };

        var count = new DynamicPropertyHelper<StokTestModel>(model, nameof(StokTestModel.stok_id));
        // The string is parsed to the property's int type before it is set.
        count.SetValue("42");
        Assert.Equal(42, model.stok_id);
        Assert.Equal("A1", new DynamicPropertyHelper<StokTestModel>(model, nameof(StokTestModel.stok_kodu)).GetValue());
        // An unknown property name fails in the constructor, before any read or write.
        Assert.Throws<ArgumentException>(() => new DynamicPropertyHelper<StokTestModel>(model, "yok"));
    }

    [Fact]
    public void EnumHelper_finds_a_flag_only_when_all_its_bits_are_set()
    {
        Assert.True((FileAttributes.ReadOnly | FileAttributes.Hidden).FindFromEnum(FileAttributes.Hidden));
        // ReadOnly alone lacks the Hidden bit, so the combined flag is not found.
        Assert.False(FileAttributes.ReadOnly.FindFromEnum(FileAttributes.ReadOnly | FileAttributes.Hidden));
    }

    [Fact]
    public void ComponentConfigManager_reads_the_excel_limit_from_the_configuration()
    {
        // A fresh empty configuration resets the static manager, and a missing limit reads as 0.
        ComponentConfigManager.SetConfig(new ConfigurationManager());
        Assert.Equal(0, ComponentConfigManager.ExcelMaxSize);

        ComponentConfigManager.Set("Custom:FileImport:ExcelMaxSize", "4096");
        Assert.Equal(4096, ComponentConfigManager.ExcelMaxSize);
        // A missing key comes back as an empty string rather than null.
        Assert.Equal("", ComponentConfigManager.Get("Custom:Yok"));
    }
}
