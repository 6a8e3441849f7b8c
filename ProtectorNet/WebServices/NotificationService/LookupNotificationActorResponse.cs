/*
 * Returns the id and name of the actor behind a notification, along with a response status. When
 * only an id is known, the constructors fill the name with the localized "deleted" text.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    public class LookupNotificationActorResponse
    {
        /// <summary>
        /// Leaves Result and ResponseStatus null, so callers must check Result before reading Id or
        /// Name.
        /// </summary>
        public LookupNotificationActorResponse() { }

        public LookupNotificationActorResponse(int id, string name)
        {
            this.Result = new ActorResult { Id = id, Name = name };
        }

        /// <summary>
        /// Id keeps the given value, but Name comes from ProtectorNet.Lang.Generic.Deleted, not
        /// from stored data.
        /// </summary>
        public LookupNotificationActorResponse(int id)
        {
            this.Result = new ActorResult { Id = id, Name = ProtectorNet.Lang.Generic.Deleted };
        }

        /// <summary>
        /// Response status
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        public ActorResult Result { get; set; }

        public class ActorResult
        {
            /// <summary>
            /// Actor ID
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Actor name
            /// </summary>
            public string Name { get; set; }
        }
    }
}
