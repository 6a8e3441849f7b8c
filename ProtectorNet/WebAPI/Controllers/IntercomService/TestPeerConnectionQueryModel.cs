/*
 * Request and response shapes for a peer-connection test; the Required attribute makes model
 * validation reject a null or empty Offer.
 */
using ProtectorNet.Cameras.Common.Recording;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

public class TestPeerConnectionRequest
{
    [Required]
    public string Offer { get; set; }
}
public class TestPeerConnectionAnswer
{
    public string Answer { get; set; }
    public IntercomCheckReason Reason { get; set; }
}
