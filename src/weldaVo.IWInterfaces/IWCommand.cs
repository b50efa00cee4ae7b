using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A named object passed between a host and a command.
    /// </summary>
    public interface IWContextItem
    {
        string Name { get; }

        object Object { get; set; }
    }

    /// <summary>
    /// The context items a host hands to a command and reads back after Execute.
    /// </summary>
    public interface IWContextItems : IEnumerable
    {
        int Count { get; }

        /// <summary>
        /// Adds the object under the name, replacing an item of the same name.
        /// </summary>
        void Add(string name, object obj);

        /// <summary>
        /// The object of the named item, or null.
        /// </summary>
        object ObjectByName(string name);

        IWContextItem ItemByName(string name);

        void RemoveByName(string name);

        /// <summary>
        /// Makes the items those of the other collection, and only those.
        /// </summary>
        void Replace(IWContextItems items);
    }

    /// <summary>
    /// A command that a host creates by its ProgId, gives context items and executes.
    /// </summary>
    public interface IWCommand
    {
        string Name { get; set; }

        IWCommandType CommandType { get; set; }

        IWContextItems ContextItems { get; set; }

        IWCommandExecuteStatus CommandExecuteStatus { get; set; }

        bool IsUIVisible { get; set; }

        /// <summary>
        /// How many objects the command lets the user select.
        /// </summary>
        IWEnumSelectionType SelectionType { get; set; }

        /// <summary>
        /// The client options the command runs with.
        /// </summary>
        IWOptions Options { get; set; }

        ArrayList AcceptedContextItems { get; }

        ArrayList ReturnedContextItems { get; }

        long Execute();

        /// <summary>
        /// Takes the context items the command is to run with; 0 on success.
        /// </summary>
        long Initialize(IWContextItems context);
    }
}
