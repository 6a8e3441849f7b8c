/*
 * Classifies access-control panels by their PanelModel string through a fluent vocabulary. Is,
 * IsNot or Has wraps a single panel, an IEnumerable or an IQueryable in a qualification object,
 * and a follow-on call such as Door, ODM or SupportForExpanders tests the model against one of the
 * string arrays below. Single panels yield a bool, enumerables a lazily filtered sequence, and
 * queryables a Where built from an expression tree. Negation is not stored as a flag: the private
 * HandleExpressionDirection helpers test the wrapper's runtime type and invert the result for the
 * IsNot wrappers. Has wrappers have no negated form.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public static class PanelModelHelpers
    {

        /// <summary>
        /// Models are matched by exact, case-sensitive string equality through Contains, and one
        /// model may sit in several lists. "PRS-IO-Master", for example, is in the PRS, IO,
        /// unmanaged-door, monitored-door and expander lists, so Is().PRS() and Is().IO() are both
        /// true for it while Is().Door() is false. Static readonly fixes only the array references;
        /// the elements stay writable, and every check reads them when it runs.
        /// </summary>
        public static readonly string[] PRS_TYPES = new string[] { "PRS-Door-Master", "PRS-IO-Master", "PRS-Door-Master-OSDP", "PRS-Elevator-Master" };
        /// <summary>
        /// Holds exactly DOOR_TYPES minus the two ODM models.
        /// </summary>
        public static readonly string[] MULTI_DOOR_TYPES = new string[] { "POE-TDM", "POE-Aperio-2D", "POE-Aperio-4D", "POE-Aperio-8D", "PRS-Door-Master", "PRS-Door-Master-OSDP" };

        public static readonly string[] ODM_TYPES = new string[] { "POE-ODM-X", "POE-ODM-M" };
        public static readonly string[] ODM_SERIES_TYPES = new string[] { "POE-ODM-X", "POE-ODM-M", "POE-TDM", "POE-Aperio-2D", "POE-Aperio-4D", "POE-Aperio-8D" };
        /// <summary>
        /// Union of ODM_SERIES_TYPES and PRS_DOOR_TYPES; no IO or elevator model is listed, so
        /// Door() is false for all of them.
        /// </summary>
        public static readonly string[] DOOR_TYPES = new string[] { "POE-ODM-X", "POE-ODM-M", "POE-TDM", "POE-Aperio-2D", "POE-Aperio-4D", "POE-Aperio-8D", "PRS-Door-Master", "PRS-Door-Master-OSDP" };
        public static readonly string[] IO_TYPES = new string[] { "PRS-IO-Master", "POE-IO-64" };
        public static readonly string[] ELEVATOR_TYPES = new string[] { "POE-Elevator-64", "PRS-Elevator-Master" };
        public static readonly string[] OSDP_TYPES = new string[] { "PRS-Door-Master-OSDP" };
        public static readonly string[] UNMANAGED_DOOR_TYPES = new string[] { "PRS-IO-Master" };
        public static readonly string[] MONITORED_DOOR_TYPES = new string[] { "PRS-IO-Master", "POE-IO-64" };
        public static readonly string[] PRS_DOOR_TYPES = new string[] { "PRS-Door-Master", "PRS-Door-Master-OSDP" };
        public static readonly string[] APERIO_TYPES = new string[] { "POE-Aperio-2D", "POE-Aperio-4D", "POE-Aperio-8D" };

        public static readonly string[] SUPPORT_EXPANDER_TYPES = new string[] { "POE-IO-64", "PRS-Door-Master", "PRS-Door-Master-OSDP", "PRS-IO-Master", "PRS-Elevator-Master" };


        /// <summary>
        /// Holds the same six models as ODM_SERIES_TYPES but as a separate array, so an edit to one
        /// changes only the checks that read that array (IndexMod versus ODMSeries).
        /// </summary>
        public static readonly string[] NEEDS_INDEX_MOD = new string[] { "POE-ODM-X", "POE-ODM-M", "POE-TDM", "POE-Aperio-2D", "POE-Aperio-4D", "POE-Aperio-8D" };

        /// <summary>
        /// Returns a fresh wrapper on every call and caches nothing; the wrapper's concrete type is
        /// what later decides whether the test is inverted.
        /// </summary>
        public static IPanelIsOrNotQualitification<T> Is<T>(this T panel) where T : IAmAPanel
        {
            return new PanelIsQualitification<T>(panel);
        }

        public static IPanelIsOrNotQualitification<T> IsNot<T>(this T panel) where T : IAmAPanel
        {
            return new PanelIsNotQualitification<T>(panel);
        }

        public static IPanelHasQualitification<T> Has<T>(this T panel) where T : IAmAPanel
        {
            return new PanelHasQualitification<T>(panel);
        }

        /// <summary>
        /// For a source whose static type is IQueryable&lt;T&gt;, overload resolution picks these
        /// over the IEnumerable&lt;T&gt; overloads, so filters stay expression trees for the query
        /// provider; a queryable typed as IEnumerable&lt;T&gt; gets the in-memory forms instead.
        /// </summary>
        public static IQueryablePanelIsOrNotQualitification<T> Is<T>(this IQueryable<T> query) where T : IAmAPanel
        {
            return new QueryablePanelIsQualitification<T>(query);
        }

        public static IQueryablePanelIsOrNotQualitification<T> IsNot<T>(this IQueryable<T> query) where T : IAmAPanel
        {
            return new QueryablePanelIsNotQualitification<T>(query);
        }

        public static IQueryablePanelHasQualitification<T> Has<T>(this IQueryable<T> query) where T : IAmAPanel
        {
            return new QueryablePanelHasQualitification<T>(query);
        }

        /// <summary>
        /// In-memory forms rely on Where, so filtering is deferred and the model test runs per
        /// element only when the result is enumerated.
        /// </summary>
        public static IEnumerablePanelIsOrNotQualitification<T> Is<T>(this IEnumerable<T> query) where T : IAmAPanel
        {
            return new EnumerablePanelIsQualitification<T>(query);
        }

        public static IEnumerablePanelIsOrNotQualitification<T> IsNot<T>(this IEnumerable<T> query) where T : IAmAPanel
        {
            return new EnumerablePanelIsNotQualitification<T>(query);
        }

        public static IEnumerablePanelHasQualitification<T> Has<T>(this IEnumerable<T> query) where T : IAmAPanel
        {
            return new EnumerablePanelHasQualitification<T>(query);
        }

        /// <summary>
        /// Single-panel checks read panel.Panel.PanelModel with no null guard, unlike the
        /// enumerable forms further down.
        /// </summary>
        public static bool PRS<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(PRS_TYPES.Contains(panel.Panel.PanelModel));
        }

        /// <summary>
        /// Has checks return the raw Contains result, because no Has wrapper can ask for the
        /// negated test.
        /// </summary>
        public static bool SupportForMultipleDoors<T>(this IPanelHasQualitification<T> panel) where T : IAmAPanel
        {
            return MULTI_DOOR_TYPES.Contains(panel.Panel.PanelModel);
        }

        public static bool SupportForExpanders<T>(this IPanelHasQualitification<T> panel) where T : IAmAPanel
        {
            return SUPPORT_EXPANDER_TYPES.Contains(panel.Panel.PanelModel);
        }

        public static bool SupportForOSDP<T>(this IPanelHasQualitification<T> panel) where T : IAmAPanel
        {
            return OSDP_TYPES.Contains(panel.Panel.PanelModel);
        }

        public static bool SupportForUnmanagedDoors<T>(this IPanelHasQualitification<T> panel) where T : IAmAPanel
        {
            return UNMANAGED_DOOR_TYPES.Contains(panel.Panel.PanelModel);
        }

        public static bool SupportForMonitoredDoors<T>(this IPanelHasQualitification<T> panel) where T : IAmAPanel
        {
            return MONITORED_DOOR_TYPES.Contains(panel.Panel.PanelModel);
        }

        public static bool IndexMod<T>(this IPanelHasQualitification<T> panel) where T : IAmAPanel
        {
            return NEEDS_INDEX_MOD.Contains(panel.Panel.PanelModel);
        }

        public static bool ODMSeries<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(ODM_SERIES_TYPES.Contains(panel.Panel.PanelModel));
        }

        public static bool ODM<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(ODM_TYPES.Contains(panel.Panel.PanelModel));
        }

        /// <summary>
        /// Single-model checks compare with == against one literal instead of a list, and are still
        /// exact and case-sensitive.
        /// </summary>
        public static bool TDM<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(panel.Panel.PanelModel == "POE-TDM");
        }

        public static bool Door<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(DOOR_TYPES.Contains(panel.Panel.PanelModel));
        }

        public static bool IO<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(IO_TYPES.Contains(panel.Panel.PanelModel));
        }

        public static bool PRSIO<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(panel.Panel.PanelModel == "PRS-IO-Master");
        }

        public static bool PRSDoor<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(PRS_DOOR_TYPES.Contains(panel.Panel.PanelModel));
        }
        public static bool IO64<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(panel.Panel.PanelModel == "POE-IO-64");
        }

        public static bool Elevator<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(ELEVATOR_TYPES.Contains(panel.Panel.PanelModel));
        }

        public static bool ELEV64<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(panel.Panel.PanelModel == "POE-Elevator-64");
        }

        public static bool Aperio<T>(this IPanelIsOrNotQualitification<T> panel) where T : IAmAPanel
        {
            return panel.HandleExpressionDirection(APERIO_TYPES.Contains(panel.Panel.PanelModel));
        }

        /// <summary>
        /// The null test sits inside the value passed to HandleExpressionDirection, so for IsNot a
        /// null element yields !false and is kept. Over [null, a "POE-IO-64" panel], IsNot().PRS()
        /// yields both elements while Is().PRS() yields neither.
        /// </summary>
        public static IEnumerable<T> PRS<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && PRS_TYPES.Contains(panel.PanelModel)));
        }

        /// <summary>
        /// Has forms drop null elements outright, since nothing inverts their test.
        /// </summary>
        public static IEnumerable<T> SupportForMultipleDoors<T>(this IEnumerablePanelHasQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => panel != null && MULTI_DOOR_TYPES.Contains(panel.PanelModel));
        }

        public static IEnumerable<T> SupportForUnmanagedDoors<T>(this IEnumerablePanelHasQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => panel != null && UNMANAGED_DOOR_TYPES.Contains(panel.PanelModel));
        }

        public static IEnumerable<T> ODMSeries<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && ODM_SERIES_TYPES.Contains(panel.PanelModel)));
        }

        public static IEnumerable<T> ODM<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && ODM_TYPES.Contains(panel.PanelModel)));
        }

        public static IEnumerable<T> Door<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && DOOR_TYPES.Contains(panel.PanelModel)));
        }

        public static IEnumerable<T> IO<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && IO_TYPES.Contains(panel.PanelModel)));
        }

        public static IEnumerable<T> IO64<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && panel.PanelModel == "POE-IO-64"));
        }

        public static IEnumerable<T> Elevator<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && ELEVATOR_TYPES.Contains(panel.PanelModel)));
        }

        public static IEnumerable<T> Aperio<T>(this IEnumerablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(panel => query.HandleExpressionDirection(panel != null && APERIO_TYPES.Contains(panel.PanelModel)));
        }

        /// <summary>
        /// Queryable predicates read p.PanelModel with no null guard on p, unlike the enumerable
        /// forms.
        /// </summary>
        public static IQueryable<T> PRS<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpressionDirection<T>(PRS_TYPES));
        }

        public static IQueryable<T> SupportForMultipleDoors<T>(this IQueryablePanelHasQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpression<T>(MULTI_DOOR_TYPES));
        }

        public static IQueryable<T> SupportForExpanders<T>(this IQueryablePanelHasQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpression<T>(SUPPORT_EXPANDER_TYPES));
        }

        public static IQueryable<T> ODMSeries<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpressionDirection<T>(ODM_SERIES_TYPES));
        }

        public static IQueryable<T> ODM<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpressionDirection<T>(ODM_TYPES));
        }

        public static IQueryable<T> Door<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpressionDirection<T>(DOOR_TYPES));
        }

        public static IQueryable<T> IO<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpressionDirection<T>(IO_TYPES));
        }
        public static IQueryable<T> IO64<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            // Uses the single-string overload of HandleExpressionDirection, which builds an
            // equality or inequality comparison instead of a Contains.
            return query.Query.Where(query.HandleExpressionDirection<T>("POE-IO-64"));
        }

        public static IQueryable<T> Elevator<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpressionDirection<T>(ELEVATOR_TYPES));
        }

        public static IQueryable<T> Aperio<T>(this IQueryablePanelIsOrNotQualitification<T> query) where T : IAmAPanel
        {
            return query.Query.Where(query.HandleExpressionDirection<T>(APERIO_TYPES));
        }

        /// <summary>
        /// The is-test on query is written inside the lambda, so it becomes a conditional in the
        /// expression tree, with query and the types array captured as closure values. It is not
        /// resolved once before the tree is built.
        /// </summary>
        private static Expression<Func<T, bool>> HandleExpressionDirection<T>(this IQueryablePanelIsOrNotQualitification<T> query, string[] types) where T : IAmAPanel
        {
            return p => query is QueryablePanelIsNotQualitification<T> ? !types.Contains(p.PanelModel) : types.Contains(p.PanelModel);
        }

        /// <summary>
        /// A Has predicate needs no direction, so the expression is a plain membership test on the
        /// captured array.
        /// </summary>
        private static Expression<Func<T, bool>> HandleExpression<T>(this IQueryablePanelHasQualitification<T> query, string[] types) where T : IAmAPanel
        {
            return p => types.Contains(p.PanelModel);
        }

        private static Expression<Func<T, bool>> HandleExpressionDirection<T>(this IQueryablePanelIsOrNotQualitification<T> query, string type) where T : IAmAPanel
        {
            return p => query is QueryablePanelIsNotQualitification<T> ? type != p.PanelModel : type == p.PanelModel;
        }

        /// <summary>
        /// Both bool forms key the inversion on the concrete Not wrapper type. Any other
        /// implementation of the interface is therefore treated as a positive test.
        /// </summary>
        private static bool HandleExpressionDirection<T>(this IEnumerablePanelIsOrNotQualitification<T> query, bool operation = true)  where T : IAmAPanel
        {
            return query is EnumerablePanelIsNotQualitification<T> ? !operation : operation;
        }
        private static bool HandleExpressionDirection<T>(this IPanelIsOrNotQualitification<T> panel, bool operation = true) where T : IAmAPanel
        {
            return panel is PanelIsNotQualitification<T> ? !operation : operation;
        }
    }
}
