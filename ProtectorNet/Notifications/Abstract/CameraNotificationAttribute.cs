/*
 * Attribute used once per field that holds a camera metadata string and is inherited.
 */
using System;

namespace ProtectorNet.Notifications.Abstract
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class CameraNotificationAttribute : Attribute
    {
        public string Metadata { get; set; }

        public CameraNotificationAttribute(string metadata)
        {
            Metadata = metadata;
        }
    }
}
