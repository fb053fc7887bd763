/*
 * Holds the JSON shapes exchanged with the web side. Classes deriving from Message are what
 * InvokeCommand deserializes incoming actions into, matched by property name; the others, mostly
 * with lowercase JsonProperty names, are serialized as the detail of outgoing Dispatch events.
 */
using System.IO;
using Newtonsoft.Json;

namespace Thread.Xamarin.ViewModels
{
    public class Message : IActionData
    {
        public string Action { get; set; }
    }

    public class PwaInfo : Message
    {
        public string Version { get; set; }
    }
    
    public class ViewDocumentMessage : Message
    {
        public string Url { get; set; }
        public string Description { get; set; }
        public string Authorization { get; set; }
        public string Organization { get; set; }
        /// <summary>
        /// MainViewModel fills this with the downloaded and converted document before passing the
        /// message to DocViewerViewModel.
        /// </summary>
        public Stream PdfStream { get; set; }
    }
    
    public class NavigateMessage : Message
    {
        public string Url { get; set; }
    }

    public class UserInfoMessage : Message
    {
        public string UserName { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }

        public string OrgId { get; set; }
        public string OrgName { get; set; }

        public string OrgType { get; set; }

        public string Role { get; set; }
    }
    
    public class XamarinInfo
    {
        [JsonProperty("build")]
        public string Build { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }
    }

    public class XamarinUserInfo
    {
        [JsonProperty("access_token")]
        public string Access_Token { get; set; }

        [JsonProperty("organization")]
        public string Organization { get; set; }

        [JsonProperty("expired")]
        public bool Expired { get; set; }
    }

    public class XamarinRefreshTokenMessage
    {
        [JsonProperty("access_token")]
        public string Access_Token { get; set; }
    }

    /// <summary>
    /// One shape serves all four cache actions: clear uses only MessageId, get and remove also use
    /// Key, and put also uses Value.
    /// </summary>
    public class KvCacheMessage : Message
    {
        public string MessageId { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class KvCacheResponse : Message
    {
        public string MessageId { get; set; }
    }

    /// <summary>
    /// Sent once per piece of a cached value; Chunk counts from zero up to Chunks minus one, and
    /// Chunks defaults to 1 for a value sent in one piece.
    /// </summary>
    public class KvCacheChunkedResponse : Message
    {
        public string MessageId { get; set; }
        public int Chunk { get; set; }
        public int Chunks { get; set; } = 1;
        public string Value { get; set; }
    }

    public class XamarinOnlineMessage : Message
    {
        [JsonProperty("online")]
        public bool Online { get; set; }
    }
    
    public class ViewDocumentResult
    {
        [JsonProperty("result")]
        public bool Result { get; set; }
    }

    public class EnterPinCodeResult
    {
        [JsonProperty("result")]
        public bool Result { get; set; }
    }
}
