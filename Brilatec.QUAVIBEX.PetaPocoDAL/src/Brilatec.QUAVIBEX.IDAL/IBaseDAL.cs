/*
 * Data-access contract shared by every entity. For most operations it offers one overload taking a
 * LINQ predicate over T and another taking raw SQL condition text. Paged reads also return the
 * total count through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Brilatec.QUAVIBEX.IDAL
{
    /// <summary>
    /// 数据访问基础接口
    /// </summary>
    public interface IBaseDAL<T> where T : class, new()
    {
        int Add(T entity);
        int Add(List<T> entitys);
        int Count(Expression<Func<T, bool>> whereLambda);
        int Count(string strWHERE);
        int Delete(T entity);
        /// <summary>
        /// The strWHERE, strORDERBY and strUpdate overloads take SQL text as it stands. The caller
        /// must build it for the table behind T.
        /// </summary>
        int Delete(string strWHERE);
        int Delete(int id);
        int DeleteListByIds(List<int> idList);
        List<T> GetEntities(Expression<Func<T, bool>> whereLambda);
        List<T> GetEntities(string strWHERE);
        List<T> GetEntities<S>(Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc);
        /// <summary>
        /// total gives the full number of matching rows rather than only the rows on the page.
        /// pageSize and pageIndex choose which slice the returned list holds.
        /// </summary>
        List<T> GetPageEntities<S>(out int total, int pageSize, int pageIndex, Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc);
        List<T> GetPageEntities(out int total, int pageSize, int pageIndex, string strWHERE, string strORDERBY);
        int Update(T entity);
        int Update(string strUpdate, string strWHERE);
    }
}
