/*
 * Sends a snapshot image to an external detection server over HTTP and turns the corner-based
 * boxes it returns into DetectedObject records. Start stores the engine configuration whose
 * Address every request uses, so it must run before DetectObjects.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db.VMS;

namespace ProtectorNet.Cameras.Analytics;

public class DeepstackAnalytics : IAnalyticsEngine
{
    private AnalyticsEngine? _engine;

    private readonly HttpClient _httpClient = new();

    public DeepstackAnalytics()
    {}

    public void Start(AnalyticsEngine engine)
    {
        _engine = engine;
    }

    public async Task<List<DetectedObject>> DetectObjects(SnapshotResponse snapshot)
    {
        var predictions = await ApiCall<VisionDetectionResponse>("/v1/vision/detection", new MultipartFormDataContent
        {
            {
                new ByteArrayContent(Convert.FromBase64String(snapshot.Snapshot)), "image", "snapshot.jpg"
            }
        });
        return (predictions.Predictions ?? new List<DeepstackPredicition>()).Select(e => new DetectedObject
        {
            Left = e.Left,
            Top = e.Top,
            Width = e.Right - e.Left,
            Height = e.Bottom - e.Top,
            Confidence = e.Confidence,
            Label = e.Label
        }).ToList();
    }

    private async Task<T> ApiCall<T>(string route, HttpContent content)
    {
        //call api via httpclient post and get string back
        var httpRes = await _httpClient.PostAsync(_engine!.Address + route, content);
        httpRes.EnsureSuccessStatusCode();
        var jsonOutput = await httpRes.Content.ReadAsStringAsync();

        // and parse json response
        return JsonConvert.DeserializeObject<T>(jsonOutput) ?? throw new Exception("Failed to deserialize Deepstack response " + jsonOutput);
    }
}

[DataContract]
public class VisionDetectionResponse
{
    [DataMember(Name = "success")] public bool Success { get; set; }
    [DataMember(Name = "predictions")] public List<DeepstackPredicition> Predictions { get; set; }
}

[DataContract]
public class DeepstackPredicition
{
    [DataMember(Name = "confidence")] public float Confidence { get; set; }
    [DataMember(Name = "label")] public string Label { get; set; }
    [DataMember(Name = "x_min")] public int Left { get; set; }
    [DataMember(Name = "y_min")] public int Top { get; set; }
    [DataMember(Name = "x_max")] public int Right { get; set; }
    [DataMember(Name = "y_max")] public int Bottom { get; set; }
}
