/*
 * Stands in for the LINQ to SQL Table<T> (System.Data.Linq): a queryable table of one DataContext with
 * InsertOnSubmit, DeleteOnSubmit and DeleteAllOnSubmit. Queries run as LINQ to Objects over the rows the
 * context holds. As a database would, First and Single inside a query's lambdas (sub-queries) give null on no
 * rows instead of throwing; at the top of a query they throw as usual.
 */
namespace System.Data.Linq
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    internal interface ITableRows
    {
        IQueryable Rows();
    }

    public sealed class Table<TEntity> : IQueryable<TEntity>, ITableRows where TEntity : class
    {
        private readonly DataContext context;
        private readonly QueryProvider provider;

        internal Table(DataContext context)
        {
            this.context = context;
            provider = new QueryProvider();
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return Expression.Constant(this); }
        }

        public IQueryProvider Provider
        {
            get { return provider; }
        }

        public void InsertOnSubmit(TEntity entity)
        {
            // Nothing is checked for null here. LINQ to SQL's InsertOnSubmit throws
            // ArgumentNullException for a null entity, but this stub leaves a null entity to
            // DataContext.Insert.
            context.Insert(entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            context.Delete(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            foreach (TSubEntity entity in entities.ToList())
                context.Delete(entity);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return ((IEnumerable<TEntity>)context.Rows<TEntity>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IQueryable ITableRows.Rows()
        {
            return context.Rows<TEntity>().AsQueryable();
        }
    }

    internal sealed class Query<T> : IOrderedQueryable<T>
    {
        private readonly QueryProvider provider;
        private readonly Expression expression;

        public Query(QueryProvider provider, Expression expression)
        {
            this.provider = provider;
            this.expression = expression;
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return expression; }
        }

        public IQueryProvider Provider
        {
            get { return provider; }
        }

        /// <summary>
        /// Each enumeration rewrites the tree again, so it sees the context's rows as they are at
        /// that moment. Comparisons run as C# does them, so string equality here is ordinal and
        /// case-sensitive. LINQ to SQL instead leaves such comparisons to the database's collation.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)new EnumerableQuery<T>(QueryRewriter.Rewrite(expression))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal sealed class QueryProvider : IQueryProvider
    {
        private static readonly MethodInfo executeMethod = typeof(QueryProvider).GetMethods().First(m => m.Name == "Execute" && m.IsGenericMethod);

        public IQueryable<T> CreateQuery<T>(Expression expression)
        {
            return new Query<T>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            Type element = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(element), this, expression);
        }

        /// <summary>
        /// Scalar results such as Sum, Count or Any are computed by LINQ to Objects. For example,
        /// Sum over no rows of an int column gives 0 here. LINQ to SQL gets NULL back from the
        /// database for that case and throws InvalidOperationException.
        /// </summary>
        public TResult Execute<TResult>(Expression expression)
        {
            return ((IQueryProvider)new EnumerableQuery<TResult>(Expression.Constant(new TResult[0]))).Execute<TResult>(QueryRewriter.Rewrite(expression));
        }

        public object Execute(Expression expression)
        {
            return executeMethod.MakeGenericMethod(expression.Type).Invoke(this, new object[] { expression });
        }
    }

    /// <summary>Puts each table's current rows in place of the table and lets sub-query First/Single give null.</summary>
    internal sealed class QueryRewriter : ExpressionVisitor
    {
        private int depth;

        public static Expression Rewrite(Expression expression)
        {
            return new QueryRewriter().Visit(expression);
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            ITableRows table = node.Value as ITableRows;
            return table != null ? Expression.Constant(table.Rows()) : base.VisitConstant(node);
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            depth++;
            try
            {
                return base.VisitLambda(node);
            }
            finally
            {
                depth--;
            }
        }

        protected override Expression VisitUnary(UnaryExpression node)
        {
            MethodCallExpression call = node.Operand as MethodCallExpression;
            if (depth > 0 && node.NodeType == ExpressionType.Convert && IsFirst(call) && Nullable.GetUnderlyingType(node.Type) == call.Type)
            {
                List<Expression> arguments = call.Arguments.Select(a => Visit(StripQuotes(a))).ToList();
                MethodInfo method = typeof(QueryRewriter).GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                    .First(m => m.Name == "FirstOrNull" && m.GetParameters().Length == arguments.Count);
                return Expression.Call(method.MakeGenericMethod(call.Type), arguments);
            }
            return base.VisitUnary(node);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (depth > 0 && IsFirst(node) && !node.Type.IsValueType)
            {
                MethodInfo method = node.Method.DeclaringType.GetMethods()
                    .First(m => m.Name == node.Method.Name + "OrDefault" && m.GetParameters().Length == node.Arguments.Count)
                    .MakeGenericMethod(node.Method.GetGenericArguments());
                return Expression.Call(method, node.Arguments.Select(Visit));
            }
            return base.VisitMethodCall(node);
        }

        private static bool IsFirst(MethodCallExpression call)
        {
            return call != null && (call.Method.DeclaringType == typeof(Queryable) || call.Method.DeclaringType == typeof(Enumerable))
                && (call.Method.Name == "First" || call.Method.Name == "Single");
        }

        private static Expression StripQuotes(Expression expression)
        {
            return expression.NodeType == ExpressionType.Quote ? ((UnaryExpression)expression).Operand : expression;
        }

        private static T? FirstOrNull<T>(IEnumerable<T> source) where T : struct
        {
            foreach (T item in source)
                return item;
            return null;
        }

        private static T? FirstOrNull<T>(IEnumerable<T> source, Func<T, bool> predicate) where T : struct
        {
            return FirstOrNull(source.Where(predicate));
        }
    }
}
