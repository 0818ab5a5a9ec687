/*
 * Input kinds for an input group, numbered explicitly and without gaps from 0 (String) to 18.
 */
namespace Client.Components.Models;

public enum InputGroupType
{
    String = 0,
    Int = 1,
    IntWithoutFormat = 2,
    Double = 3,
    Percentage = 4,
    Currency = 5,
    Date = 6,
    Time = 7,
    DateTime = 8,
    Custom = 9,
    BelgeKod = 10,
    BelgeNo = 11,
    StringWithoutSpace = 12,
    AllowAll = 13,
    Vkn = 14,
    Tckn = 15,
    Iban = 16,
    TelefonNumarasi = 17,
    PostaKodu = 18
}
