using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A message that one program of the product sends another over a named pipe, as one line of
    /// JSON. TypeFullName tells the receiver which class to read it as.
    /// </summary>
    [DataContract]
    public class WIPCMessage
    {
        public WIPCMessage()
        {
            TypeFullName = GetType().FullName;
        }

        [DataMember(Name = "type_full_name")]
        public string TypeFullName { get; set; }
    }

    /// <summary>
    /// Sends a message to the program of this user that listens on a pipe: the pipe is the name
    /// followed by "." and the user's name, since each user runs a program of their own.
    /// </summary>
    public class WIPCClient<T> where T : WIPCMessage
    {
        /// <summary>
        /// How long a send waits for the listener, in milliseconds.
        /// </summary>
        public const int ConnectTimeout = 500;

        /// <summary>
        /// Throws TimeoutException when nothing listens on the pipe.
        /// </summary>
        public static void Send(string pipeName, T message)
        {
            SendTo($"{pipeName}.{Environment.UserName}", message);
        }

        protected static void SendTo(string pipe, T message)
        {
            var json = new MemoryStream();
            new DataContractJsonSerializer(message.GetType()).WriteObject(json, message);
            json.WriteByte((byte)'\n');
            using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.Out))
            {
                client.Connect(ConnectTimeout);
                json.WriteTo(client);
                client.Flush();
            }
        }
    }

    /// <summary>
    /// Sends a message to the one program of the machine (a service) that listens on the pipe of
    /// that name.
    /// </summary>
    public class WIPCLocalMachineClient<T> : WIPCClient<T> where T : WIPCMessage
    {
        public static new void Send(string pipeName, T message)
        {
            SendTo(pipeName, message);
        }
    }
}
