/*
 * Groups child items of type T under a categorized, named Id; Nodes starts as an empty list.
 */
using ProtectorNet.StatusManager.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

public class StatusNode<T>
{
    public StatusEntityCategory Type { get; set; }
    public int Id { get; set; }
    public string Name { get; set; }
    public List<T> Nodes { get; set; } = new();
}
