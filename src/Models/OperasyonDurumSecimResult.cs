/*
 * Holds a string Value with its Aciklama text, both plain settable properties.
 */
namespace Client.Components.Models;
public class OperasyonDurumSecimResult
{
    public string Aciklama { get; set; }
    public string Value { get; set; }
}
