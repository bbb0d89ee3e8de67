/*
 * The status of SailPlay answers and the gender codes. The status is read through a converter that
 * counts only the string "ok" as success.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Clients.SailPlay.Enums
{
    /// <summary>SailPlay's "status" of an answer: "ok" or "error".</summary>
    [JsonConverter(typeof(ResponceStatusConverter))]
    public enum ResponceStatus
    {
        /// <summary>
        /// Error is the default value, so an answer with no "status" field also counts as an error.
        /// </summary>
        Error,
        Success
    }

    public enum Gender
    {
        /// <summary>
        /// These numbers are what is sent, because the sender formats enum values as integers.
        /// </summary>
        Male = 1,
        Female = 2
    }

    internal sealed class ResponceStatusConverter : JsonConverter<ResponceStatus>
    {
        public override ResponceStatus Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options) =>
            reader.TokenType == JsonTokenType.String && reader.GetString() == "ok" ? ResponceStatus.Success : ResponceStatus.Error;

        public override void Write(Utf8JsonWriter writer, ResponceStatus value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value == ResponceStatus.Success ? "ok" : "error");
    }
}
