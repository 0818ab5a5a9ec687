/*
 * Button sets a message box can show, numbered 0 to 7; OK is the default value.
 */
namespace Client.Components.Utilities;

public enum MessageBoxButtons
{
    OK = 0,
    OKCancel = 1,
    AbortRetryIgnore = 2,
    YesNoCancel = 3,
    YesNo = 4,
    RetryCancel = 5,
    CancelTryContinue = 6,
    CopySendMail = 7
}
