// Stands in for Microsoft.WindowsAzure.MobileServices.IMobileServiceTableQuery (the Microsoft.Azure.Mobile.Client
// package): a query on a sync table, run on the rows of its local table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> Take(int count);

        Task<IEnumerable<T>> ToEnumerableAsync();
    }

    internal class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        private readonly Func<IEnumerable<T>> items;

        internal MobileServiceTableQuery(Func<IEnumerable<T>> items)
        {
            this.items = items;
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            // The predicate is compiled and run in memory, so any expression works here. The
            // package translates it into a query and throws NotSupportedException for expressions
            // it cannot translate.
            var test = predicate.Compile();
            return new MobileServiceTableQuery<T>(() => items().Where(test));
        }

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var key = keySelector.Compile();
            return new MobileServiceTableQuery<T>(() => items().OrderByDescending(key));
        }

        public IMobileServiceTableQuery<T> Take(int count)
        {
            return new MobileServiceTableQuery<T>(() => items().Take(count));
        }

        public Task<IEnumerable<T>> ToEnumerableAsync()
        {
            return Task.FromResult<IEnumerable<T>>(items().ToList());
        }
    }
}
