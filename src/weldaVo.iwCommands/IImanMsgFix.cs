namespace weldaVo.iwCommands
{
    /// <summary>
    /// The native library that corrects the message class of a filed e-mail (.msg) file.
    /// </summary>
    public interface IImanMsgFix
    {
        bool LoadFile(string name, bool flag);

        string GetContentType();

        string GetMessageClass();

        bool SetMessageClass(string msgclass);

        void SaveChanges();

        void Detach();

        void IMANMAPIInitialize();

        void IMANMAPIUninitialize();
    }
}
