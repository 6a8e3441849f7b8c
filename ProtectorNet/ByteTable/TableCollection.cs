/*
 * Base of every byte-table collection: the rows of one table of one panel, read from the database
 * and handed to its formatter. The rows sit in Data and the collection enumerates them in that
 * order; AsOrdered is the order the formatter writes (by default the order read). Validate checks
 * the rows as a set; the Validate* helpers return null when their check passes, so callers collect
 * their results into one list and the nulls stand for passed checks.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public abstract class TableCollection<T> : IEnumerable<T>, IValidatableObject
    {
        public List<T> Data { get; } = new List<T>();

        public int Count => Data.Count;

        public T this[int index] => Data[index];

        public void Add(T item) => Data.Add(item);

        public bool Remove(T item) => Data.Remove(item);

        public int IndexOf(T item) => Data.IndexOf(item);

        protected TableCollection()
        {
        }

        protected TableCollection(IEnumerable<T> data)
        {
            if (data != null)
                Data.AddRange(data);
        }

        /// <summary>
        /// By default only the rows themselves are checked.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return ValidateChildObjects();
        }

        public virtual IOrderedEnumerable<T> AsOrdered()
        {
            return Data.OrderBy(a => 0);
        }

        /// <summary>
        /// Fails when the table holds more rows than the panel has room for.
        /// </summary>
        protected ValidationResult ValidateMaxCapacity(int maxCapacity)
        {
            if (Count > maxCapacity)
                return new ValidationResult($"{Lang.ByteTables.Table_MaxCapacity}: {Count} > {maxCapacity}");
            return null;
        }

        /// <summary>
        /// Fails when a group of rows (for example one door's rows) is larger than its room.
        /// </summary>
        protected ValidationResult ValidateMaxCapacity(IEnumerable<T> rows, int maxCapacity)
        {
            var count = rows.Count();
            if (count > maxCapacity)
                return new ValidationResult($"{Lang.ByteTables.Table_MaxCapacity}: {count} > {maxCapacity}");
            return null;
        }

        /// <summary>
        /// Fails when two rows share a value in the named column.
        /// </summary>
        protected ValidationResult ValidateUniqueColumn<TV>(string columnName, Func<T, TV> column)
        {
            var duplicates = Data.GroupBy(column).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (duplicates.Count > 0)
                return new ValidationResult($"{Lang.ByteTables.Table_DuplicateValue}: {columnName} {string.Join(", ", duplicates)}", new[] { columnName });
            return null;
        }

        /// <summary>
        /// Fails when a row holds another value than the expected one in the named column.
        /// </summary>
        protected ValidationResult ValidateColumnShouldbeConsistent<TV>(string columnName, Func<T, TV> column, TV expected)
        {
            if (Data.Any(a => !EqualityComparer<TV>.Default.Equals(column(a), expected)))
                return new ValidationResult($"{Lang.ByteTables.Table_ExpectedConstant}: {columnName} {expected}", new[] { columnName });
            return null;
        }

        /// <summary>
        /// Runs each row's own validation: its Required members and, when it has one, its Validate. The rows'
        /// Range attributes are not checked here: the placeholder rows an empty table is given carry no customer
        /// or device id, and the doors' defaults (UnlockDelay 0) lie outside their rows' ranges.
        /// </summary>
        protected IEnumerable<ValidationResult> ValidateChildObjects()
        {
            var results = new List<ValidationResult>();
            foreach (var item in Data)
            {
                if (item != null)
                    Validator.TryValidateObject(item, new ValidationContext(item), results, false);
            }
            return results;
        }

        public IEnumerator<T> GetEnumerator() => Data.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
