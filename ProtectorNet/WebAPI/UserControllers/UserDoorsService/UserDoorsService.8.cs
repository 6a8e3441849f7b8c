/*
 * Plain data carriers for the user doors endpoints, describing visitor link requests and the
 * partition, site, reader, elevator and floor structure shown to a user. Several of them nest: a
 * PartitionSiteReader holds SiteAndReaderTemplates, each holding ReaderTemplates, and an
 * ElevatorTemplate holds its reader, partition and floor list.
 */
using System.Collections.Generic;


namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService;

/// <summary>
/// Request for a visitor link on one reader; StartDate and EndDate stay strings, and this class
/// does no parsing or validation.
/// </summary>
public class VisitorLinkRequest
{
    public int ReaderId { get; set; }
    public string StartDate { get; set; }
    public string EndDate { get; set; }
    public int NumOfUses { get; set; }
    /// <summary>
    /// constructor for visitor link request
    /// </summary>
    public VisitorLinkRequest()
    {

    }
}


/// <summary>
/// Pairs a site with the partition it belongs to, by id and name.
/// </summary>
public class SiteAndDeployment
{
    public SiteAndDeployment(
        int siteId,
        string siteName,
        int partitionId,
        string partitionName
        )
    {
        this.SiteId = siteId;
        this.SiteName = siteName;
        this.PartitionId = partitionId;
        this.PartitionName = partitionName;
    }
    public int SiteId { get; set; }
    public string SiteName { get; set; }
    public int PartitionId { get; set; }
    public string PartitionName { get; set; }
}

public class PartitionTemplate
{
    public string Partition { get; set; }
    public int Id { get; set; }
    public PartitionTemplate(string partition, int id)
    {
        this.Partition = partition;
        this.Id = id;
    }
}
public class FloorTemplate
{

    public int FloorId { get; set; }
    public string FloorName { get; set; }
    public int ElevatorId { get; set; }
    public string ElevatorName { get; set; }

    public FloorTemplate(int floorId, string floorName, int elevatorId, string elevatorName)
    {
        this.FloorId = floorId;
        this.FloorName = floorName;
        this.ElevatorId = elevatorId;
        this.ElevatorName = elevatorName;
    }
}

public class ElevatorTemplate
{
    public int Id { get; set; }
    public string Name { get; set; }
    public ReaderTemplate ReaderTemplate { get; set; }
    public PartitionTemplate PartitionTemplate { get; set; }
    public List<FloorTemplate> Floors { get; set; }

    /// <summary>
    /// Takes name before id, unlike PartitionTemplate, which takes the name first and then the id,
    /// but with differently named parameters.
    /// </summary>
    public ElevatorTemplate (string name, int id, ReaderTemplate readerTemplate, PartitionTemplate partition, List<FloorTemplate> floors )
    {
        this.Id = id;
        this.Name = name;
        this.ReaderTemplate = readerTemplate;
        this.PartitionTemplate = partition;
        // Floors ends up as the caller's list itself, not a copy: the new empty list is discarded
        // at once, and a null argument leaves Floors null.
        this.Floors = new List<FloorTemplate>();
        this.Floors = floors;
    }

}
public class ReaderTemplate 
{
    /// <summary>
    /// Four int parameters follow two strings, so swapping id, parentPanelSiteId, hasVisitorAccess
    /// or parentPartitionId still compiles; check argument order at call sites.
    /// </summary>
    public ReaderTemplate(string name, string siteName, int id, int parentPanelSiteId,int hasVisitorAccess, int parentPartitionId)
    {
        this.Name = name;
        this.SiteName = siteName;
        this.Id = id;
        this.ParentPanelSiteId = parentPanelSiteId;
        this.HasVisitorAccess = hasVisitorAccess;
        this.ParentPartitionId = parentPartitionId;
    }
    public string Name { get; set; }
    public string SiteName { get; set; }
    public int Id { get; set; }
    public int ParentPanelSiteId { get; set; }
    public int HasVisitorAccess { get; set; }
    public int ParentPartitionId { get; set; }
}

public class PartitionSiteReader
{
    public int PartitionId { get; set; }
    public string Partition { get; set; }
    public List<SiteAndReaderTemplate> SiteAndReaderTemplates { get; set; }


    /// <summary>
    /// Starts with exactly one site entry; grouping further sites under this partition means
    /// appending to SiteAndReaderTemplates.
    /// </summary>
    public PartitionSiteReader(
       string partition,
       int partitionId,
       SiteAndReaderTemplate siteAndReaderTemplate
     
        )
    {
        this.Partition = partition;
        this.PartitionId = partitionId;
        this.SiteAndReaderTemplates = new List<SiteAndReaderTemplate>() { siteAndReaderTemplate };
    }
}

public class SiteAndReaderTemplate
{
    public string Site { get; set; }
    public string Partition { get; set; }
    public int SiteId { get; set; }
    public int PartitionId { get; set; }
    public List<ReaderTemplate> Readers { get; set; }

    /// <summary>
    /// Starts Readers with the single given reader, so a null reader leaves one null entry in the
    /// list.
    /// </summary>
    public SiteAndReaderTemplate(
        string site,
        string partition,
        int siteId,
        int partitionId,
        ReaderTemplate reader
        )
    {
        this.Site = site;
        this.SiteId = siteId;
        this.Partition = partition;
        this.PartitionId = partitionId;
        this.Readers = new List<ReaderTemplate>() { reader};
    }

  
}
