/*
 * Response model for looking up a notification actor, carrying a ResponseStatus and a nested
 * ActorResult with an id and name; the parameterless constructor leaves both properties null.
 */
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    public class LookupNotificationActorResponse
    {
        public LookupNotificationActorResponse()
        { }
        public LookupNotificationActorResponse(int id, string name)
        {
            Result = new ActorResult()
            {
                Id = id,
                Name = name
            };
        }

        /// <summary>
        /// Fills Result from an id alone, with Name set to Generic.Deleted instead of left null.
        /// </summary>
        public LookupNotificationActorResponse(int id)
        {
            Result = new ActorResult()
            {
                Id = id,
                Name = Generic.Deleted
            };
        }
        public ResponseStatus ResponseStatus { get; set; }

        public ActorResult Result { get; set; }

        public class ActorResult
        {
            public int Id { get; set; }

            public string Name { get; set; }
        }
    }
}
