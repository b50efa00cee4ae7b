namespace weldaVo.Work.Tools.Host
{
    /// <summary>
    /// A host's session with a document server; IWHostSession2 adds what the commands read.
    /// </summary>
    public interface IWHostSession
    {
    }

    /// <summary>
    /// A session that talks to the server over HTTP.
    /// </summary>
    public interface IWHttpSession
    {
    }

    /// <summary>
    /// The extended HTTP session contract.
    /// </summary>
    public interface IWHttpSessionEx
    {
    }
}
