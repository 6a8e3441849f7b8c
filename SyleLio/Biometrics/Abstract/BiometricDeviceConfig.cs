/*
 * Stores one reader's configuration. Settings starts null until assigned, and its untyped values
 * need casting when read.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.Biometrics.Abstract
{
    public class BiometricDeviceConfig
    {
        public int Id { get; set; }
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public DateTime? LastUpdated { get; set; }
        public int IntegrationId { get; set; }

        public Dictionary<string, object> Settings { get; set; }

    }
}
