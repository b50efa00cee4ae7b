namespace iwForms
{
    /// <summary>
    /// Who shows the open form: the open command (Wizard), or Outlook to pick documents to attach
    /// to a mail, which tells its own plug-ins about the form.
    /// </summary>
    public enum OpenFormCallerType
    {
        Wizard,
        OutlookAttachDocument,
    }
}
