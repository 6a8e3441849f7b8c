/*
 * Deployment subtype that adds an account number, a paid flag and feature selections, with the
 * FeatureSelection flag enum.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class LocalDeployment : Deployment
    {
        public int AccountNumber { get; set; }
        public FeatureSelection FeatureSelection { get; private set; }
        public int Features { get; private set; }
        public bool Paid { get; set; }
    }

    /// <summary>
    /// Each member is a distinct bit, so selections combine with |. For example, Essentials |
    /// MultiCardFormat is 1 + 16 = 17, and HasFlag(MultiCardFormat) on that value is true.
    /// </summary>
    [Flags]
    public enum FeatureSelection
    {
        NoFeatures = 0,
        Essentials = 1,
        Small = 2,
        Mid = 4,
        Enterprise = 8,
        MultiCardFormat = 16,
        Additional5Partitions = 32,
        Additional10Partitions = 64,
        Additional20Partitions = 128,
        Large = 256
    }
}
