/*
 * Plain data shapes with no logic or validation: a partition with id, name, description and a list
 * of sites, where each site carries the same three fields.
 */
using Newtonsoft.Json;
using ProtectorNet.Db;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.PartitionsService
{
    public class PartitionWrapper
    {

        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public List<PartitionSiteWrapper> Sites { get; set; }


    }

    public class PartitionSiteWrapper
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

    }


}
