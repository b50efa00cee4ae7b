using System.Collections.Generic;
using System.Runtime.Serialization;

namespace weldaVo.Work.RestServices.WRestResponseContracts
{
    /// <summary>
    /// A file a page hands a command, as JSON: the local path, the id the page knows it by, and
    /// the name and folder it takes in an output (an archive).
    /// </summary>
    [DataContract]
    public class FilePathDetails
    {
        [DataMember(Name = "correlation_id")]
        public string CorrelationID { get; set; }

        [DataMember(Name = "file_path")]
        public string FilePath { get; set; }

        /// <summary>
        /// The output's name without its extension; the file's own name when empty.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "folder_name_in_zip")]
        public string FolderNameInZip { get; set; }
    }

    /// <summary>
    /// What an operation on a file (or on several, joined into one output) gave, as JSON for the
    /// page: the input, the output, success and the error when it failed.
    /// </summary>
    [DataContract]
    public class OperationResult
    {
        [DataMember(Name = "correlation_id")]
        public string CorrelationID { get; set; }

        /// <summary>
        /// The files an output joins (an archive), by their ids.
        /// </summary>
        [DataMember(Name = "correlation_ids")]
        public List<string> CorrelationIDs { get; set; }

        [DataMember(Name = "input_path")]
        public string InputPath { get; set; }

        [DataMember(Name = "output_path")]
        public string OutputPath { get; set; }

        [DataMember(Name = "success")]
        public bool? Success { get; set; }

        [DataMember(Name = "error")]
        public string Error { get; set; }
    }
}
