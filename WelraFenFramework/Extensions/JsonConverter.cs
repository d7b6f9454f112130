using Newtonsoft.Json;

namespace WelraFenFramework.Extensions
{
    /// <summary>
    /// The JSON settings shared by every API and model (de)serialisation of the plug-in.
    /// </summary>
    public static class JsonConverter
    {
        public static JsonSerializerSettings Settings { get; } = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        };
    }
}
