/*
 * Declares the FilterCondition and FilterOperator enums; their members take the default values
 * from 0 upward in the order declared.
 */
using ProtectorNet.ModelBinder;

namespace ProtectorNet.WebAPI.Common
{
    public enum FilterCondition
    {
        And,
        Or
    }

    public enum FilterOperator
    {
        EQ,
        CO,
        LT,
        LTE,
        GT,
        GTE
    }
}
