/*
 * Message box icons; Stop and Hand alias Error (16), Exclamation aliases Warning (48), and
 * Asterisk aliases Information (64).
 */
namespace Client.Components.Utilities;

public enum MessageBoxIcon
{
    None = 0,
    Stop = Error,
    Error = 16, // 0x00000010
    Hand = Error,
    Question = 32, // 0x00000020
    Exclamation = Warning,
    Warning = 48, // 0x00000030
    Asterisk = Information,
    Information = 64, // 0x00000040
    Success = 128
}
