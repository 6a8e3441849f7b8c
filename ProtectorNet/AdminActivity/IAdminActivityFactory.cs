/*
 * Declares the contract for building and saving administrative activity records. The Create
 * overloads build an AdministrativeActivity for a target actor, optionally with a child actor and
 * a callback that adds custom changes. Their string parameters are later placed into {ParamN}
 * placeholders by the message generator. The documentation allows Create to be called repeatedly
 * before a record is saved. SaveLinked stores a record for an entity and its related entities
 * asynchronously and returns an int. GenerateChanges compares two objects property by property to
 * produce the same AdminActivityChange type that the message generator reads back from JSON.
 */
using ProtectorNet.Db;
using ProtectorNet.CommonActors;

namespace ProtectorNet.AdminActivity
{
    /// <summary>
    /// Every member except GenerateChanges takes the administrator's database context, and the type
    /// constraints require the target and child to be reference types that implement IActor.
    /// </summary>
    public interface IAdminActivityFactory
    {
        /// <summary>
        /// Create a Administrative Activity object 
        /// This method can be called multiple times until one is saved!
        /// Many to one relations constists on one master and up to three details childs
        /// </summary>
        /// <param name="db">Database context of the Administrator</param>
        /// <param name="targetEntity">Main entity affected with the action (actor with double primary key)</param>
        /// <param name="activityType">Type of action executed</param>
        AdministrativeActivity Create<T>(MainDatabaseContext db, T targetEntity, ActivityType activityType, params string[] activityParams) where T : class, IActor;

        /// <summary>
        /// Create a Administrative Activity object 
        /// This method can be called multiple times until one is saved!
        /// Many to one relations constists on one master and up to three details childs
        /// </summary>
        /// <param name="db">Database context of the Administrator</param>
        /// <param name="target">Main entity affected with the action (actor with double primary key)</param>
        /// <param name="type">Type of action executed</param>
        AdministrativeActivity Create<T>(MainDatabaseContext db, T target, ActivityType type, Action<List<AdminActivityChange>> customChanges, params string[] activityParams) where T : class, IActor;

        /// <summary>
        /// Create a Administrative Activity object 
        /// This method can be called multiple times until one is saved!
        /// Many to one relations constists on one master and up to three details childs
        /// </summary>
        /// <param name="db">Database context of the Administrator</param>
        /// <param name="targetEntity">Main entity affected with the action (actor with double primary key)</param>
        /// <param name="activityType">Type of action executed</param>
        /// <param name="childEntity">Provide this entity if includes double primary key, otherwise it is ignored</param>
        AdministrativeActivity Create<T, R>(MainDatabaseContext db, T targetEntity, ActivityType activityType, R childEntity, params string[] activityParams) where T : class, IActor
            where R : class, IActor;

        /// <summary>
        /// Save administrative log for entity, considering related entities.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="targetEntity"></param>
        Task<int> SaveLinked<T>(MainDatabaseContext db,  T targetEntity, ActivityType activityType, params string[] activityParams) where T : class, IActor;

        /// <summary>
        /// Generate a list of changes including old-new values in two tuple based on comparison of both objects properties
        /// </summary>
        List<AdminActivityChange> GenerateChanges<T>(T oldTarget, T newTarget);
    }
}
