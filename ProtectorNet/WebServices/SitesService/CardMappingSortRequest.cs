/*
 * Pairs a card mapping id with its requested position in the ordering.
 */
namespace ProtectorNet.WebServices.SitesService;

public class CardMappingSortRequest
{
    public int Id { get; set; }

    public int Index { get; set; }
}
