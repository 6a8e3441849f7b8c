/*
 * Declares empty marker types: RecurringStrategy with none, weekly and monthly subtypes, and
 * ScheduleStrategy with room and APG subtypes; none of them carries state or behavior.
 */
namespace ProtectorNet.Db.Visitor;

public class VisitMethod
{
    public VisitMethod() { }
}

public class RecurringStrategy { public RecurringStrategy() { } }

public class NoneRecurringStrategy : RecurringStrategy
{
    public NoneRecurringStrategy() { }
}

public class WeeklyRecurringStrategy : RecurringStrategy
{
    public WeeklyRecurringStrategy() { }
}

public class MonthlyRecurringStrategy : RecurringStrategy
{
    public MonthlyRecurringStrategy() { }
}

public class ScheduleStrategy
{ public ScheduleStrategy() { } }
public class RoomStrategy :ScheduleStrategy
{ public RoomStrategy() { } }

public class APGStrategy:ScheduleStrategy
{ public APGStrategy() { } }
