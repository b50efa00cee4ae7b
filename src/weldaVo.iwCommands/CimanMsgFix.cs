/*
 * Forwards each IImanMsgFix call unchanged to static NativeMethods and holds no state of its own,
 * so every call acts on whatever message NativeMethods currently holds. CFixMessage drives the
 * calls in order: initialize, load, read or set the class, save, detach, uninitialize.
 */
namespace weldaVo.iwCommands
{
    public class CimanMsgFix : IImanMsgFix
    {

        public bool LoadFile(string name, bool flag)
        {
            return NativeMethods.LoadFile(name, flag);
        }

        public string GetContentType()
        {
            return NativeMethods.GetContentType();
        }

        public string GetMessageClass()
        {
            return NativeMethods.GetMessageClass();
        }

        public bool SetMessageClass(string msgclass)
        {
            return NativeMethods.SetMessageClass(msgclass);
        }

        public void SaveChanges()
        {
            NativeMethods.SaveChanges();
        }

        public void Detach()
        {
            NativeMethods.Detach();
        }

        public void IMANMAPIInitialize()
        {
            NativeMethods.IMANMAPIInitialize();
        }

        public void IMANMAPIUninitialize()
        {
            NativeMethods.IMANMAPIUninitialize();
        }
    }
}
