namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// The buttons a MessageDialog shows; the two prompt sets also ask for a PIN or a text answer.
    /// </summary>
    public enum MessageDialogButtons
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel,
        RetryCancel,
        RetryYes,
        OkCancelComfirmPin,
        OkCancelTextAnswer
    }
}
