/*
 * Holds the settings for the cloud lock service and its MQTT feed, read from JSON by the camelCase
 * names in the attributes. With System.Text.Json, any property missing from the JSON keeps the
 * default set here.
 */
using System.Text.Json.Serialization;

public sealed class DormaIntegrationConfig
{
    [JsonPropertyName("baseUrl")]
    public string BaseUrl { get; set; } = null;

    [JsonPropertyName("clientId")]
    public string ClientId { get; set; } = null;

    [JsonPropertyName("clientSecret")]
    public string ClientSecret { get; set; } = null;

    [JsonPropertyName("mqttHost")]
    public string MqttHost { get; set; }

    /// <summary>
    /// 8883 is the usual port for MQTT over TLS, which matches the TLS default below.
    /// </summary>
    [JsonPropertyName("mqttPort")]
    public int MqttPort { get; set; } = 8883;

    [JsonPropertyName("mqttUseTls")]
    public bool MqttUseTls { get; set; } = true;

    [JsonPropertyName("mqttUseClientCert")]
    public bool MqttUseClientCert { get; set; } = true;

    [JsonPropertyName("mqttUsername")]
    public string MqttUsername { get; set; }

    [JsonPropertyName("mqttPassword")]
    public string MqttPassword { get; set; }

    [JsonPropertyName("mqttCertSubject")]
    public string MqttCertSubject { get; set; } = "E-Plex MQTT Client";

    /// <summary>
    /// The MQTT # wildcard subscribes to every topic level under Gateway.
    /// </summary>
    [JsonPropertyName("mqttTopics")]
    public string[] MqttTopics { get; set; } = new[] { "Gateway/#" };

    // ---------------- SSL / CERT CONTROLS ----------------
    [JsonPropertyName("allowUntrustedCertificates")]
    public bool AllowUntrustedCertificates { get; set; } = true;
}
