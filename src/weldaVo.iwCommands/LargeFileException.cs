/*
 * Declares a serializable exception type that adds no members beyond a parameterless constructor.
 */
using System;

namespace weldaVo.iwCommands
{

    [Serializable()]
    public class LargeFileException : Exception
    {
        /// <summary>
        /// Passes no message, so Exception supplies its default text.
        /// </summary>
        public LargeFileException() 
            : base()
        {
        }
    }
}
