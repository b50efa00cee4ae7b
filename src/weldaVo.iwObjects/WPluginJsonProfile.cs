/*
 * Data contracts for a JSON list of app-extension profiles. WPluginJsonProfiles wraps the array
 * found under "data", and each WPluginJsonProfile maps one entry's fields by the JSON names given
 * in its attributes. The setters are protected, so outside code fills these objects only through
 * data-contract deserialization, which can assign non-public setters.
 */
using System;
using System.Runtime.Serialization;

using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    [DataContract]
    public class WPluginJsonProfiles
    {
        [DataMember(Name = "data")]
        public WPluginJsonProfile[] Data { get; protected set; }
    }

    [DataContract]
    public class WPluginJsonProfile
    {
        [DataMember(Name = "app-extensions-id")]
        public string Id { get; protected set; }

        [DataMember(Name = "name")]
        public string Name { get; protected set; }

        [DataMember(Name = "publisher")]
        public string Publisher { get; protected set; }

        [DataMember(Name = "organization")]
        public string Organization { get; protected set; }

        [DataMember(Name = "website")]
        public string Website { get; protected set; }

        /// <summary>
        /// Version is an int, so the JSON value has to be a whole number to load.
        /// </summary>
        [DataMember(Name = "version")]
        public int Version { get; protected set; }

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "scope")]
        public string Scope { get; protected set; }

        [DataMember(Name = "status ")]
        public string Status { get; protected set; }

        [DataMember(Name = "last_file_updated_date")]
        public DateTime LastFileUpdatedDate { get; protected set; }

        [DataMember(Name = "download_url")]
        public string DownloadUrl { get; protected set; }
    }

}
