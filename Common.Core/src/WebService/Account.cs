/*
 * A saved account record of login, password, server address and type, serialized under upper-case
 * JSON keys such as LOGIN and PASSWORD.
 */
using System;
using Newtonsoft.Json;

namespace Common.Core.WebService
{
    public class Account
    {
        [JsonProperty("LOGIN")]
        public string Login { get; set; }

        [JsonProperty("PASSWORD")]
        public string Password { get; set; }

        [JsonProperty("SERVERURL")]
        public string ServerUrl { get; set; }

        [JsonProperty("TYPE")]
        public Int32 Type { get; set; }
    }
}
