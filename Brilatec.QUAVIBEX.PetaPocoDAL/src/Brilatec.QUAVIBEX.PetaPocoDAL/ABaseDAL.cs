/*
 * Generic data access that gives each entity type the same insert, read, count, update, delete and
 * paging operations over PetaPoco. Every synchronous method takes a connection from
 * Config.Connection, wraps it in a PetaPoco Database, opens it, runs its statement and disposes
 * both when the using blocks end. The class holds no fields of its own. Table name and primary key
 * come from PetaPoco's mapping data for T. The string overloads paste caller SQL fragments after
 * WHERE, SET or ORDER BY, while the lambda overloads fetch the whole table and filter, sort and
 * page in memory.
 */
using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// Subclasses only fix T; they override the virtual read methods when a query must join other
    /// tables, as BookDAL does.
    /// </summary>
    public abstract class ABaseDAL<T> : IBaseDAL<T> where T : class, new()
    {
        /// <summary>
        /// Inserts the rows one by one inside a single transaction, so either all are stored or
        /// none. On success it returns the list's count. On any exception, including a null list,
        /// the transaction is aborted, the failure is logged with T's name and 0 is returned
        /// instead of throwing. An empty list commits nothing and also returns 0.
        /// </summary>
        public int Add(List<T> entitys)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    // The connection is opened before BeginTransaction so the transaction runs on
                    // this open connection.
                    conn.Open();
                    db.BeginTransaction();
                    try
                    {
                        for (int i = 0; i < entitys.Count; i++)
                        {
                            db.Insert(entitys[i]);
                        }
                        db.CompleteTransaction();
                        return entitys.Count;
                    }
                    catch (Exception ex)
                    {
                        // A failing abort is swallowed so the original exception is still logged
                        // and the method still returns 0.
                        try { db.AbortTransaction(); } catch { }
                        EvteNex.Common.TraceLog.WriteException("批量写库失败（已回滚）" + typeof(T).Name, ex);
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns 1 whenever Insert does not throw; unlike the list overload, exceptions reach the
        /// caller.
        /// </summary>
        public int Add(T entity)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    db.Insert(entity);
                    return 1;
                }
            }
        }

        /// <summary>
        /// The SELECT carries no WHERE; the predicate runs in memory over every fetched row, and
        /// Count must finish inside the using blocks while the connection is open.
        /// </summary>
        public int Count(Expression<Func<T, bool>> whereLambda)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    // PocoData.ForType reads T's mapping to get the table name and primary-key
                    // column used to build the SQL.
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    var query = db.Query<T>("SELECT * FROM " + pd.TableInfo.TableName).AsQueryable();
                    return query.Where(whereLambda).Count();
                }
            }
        }

        /// <summary>
        /// Deletes by the primary key held in the given entity and returns PetaPoco's affected-row
        /// count.
        /// </summary>
        public int Delete(T entity)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    return db.Delete(entity);
                }
            }
        }

        /// <summary>
        /// strWHERE is placed verbatim after WHERE, so it must be a full condition without the
        /// keyword, e.g. "Id=5".
        /// </summary>
        public int Delete(string strWHERE)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    return db.Execute("DELETE FROM " + pd.TableInfo.TableName + " WHERE " + strWHERE);
                }
            }
        }

        /// <summary>
        /// 获取记录条数
        /// </summary>
        /// <param name="strWHERE">WHERE语句,可以为null</param>
        /// <returns></returns>
        public virtual int Count(string strWHERE)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    StringBuilder sb = new StringBuilder();
                    sb.Append("SELECT COUNT(1) FROM " + pd.TableInfo.TableName);
                    if (!string.IsNullOrEmpty(strWHERE))//如果不为空
                    {
                        sb.Append(" WHERE " + strWHERE);
                    }
                    return db.ExecuteScalar<int>(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Passes null as the poco and id as the primary-key value, so the row is matched only on
        /// T's key column; returns rows affected, 0 when no row has that id.
        /// </summary>
        public int Delete(int id)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    return db.Delete(pd.TableInfo.TableName, pd.TableInfo.PrimaryKey, null, id);
                }
            }

        }

        /// <summary>
        /// Deletes each id inside one transaction. The return is the number of ids supplied, not
        /// rows removed, so an id with no row still counts. Any exception rolls back, is logged and
        /// yields 0, as in the list Add.
        /// </summary>
        public int DeleteListByIds(List<int> idList)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    db.BeginTransaction();
                    try
                    {
                        // The mapping is looked up once, before the loop, and reused for every id.
                        var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                        foreach (int id in idList)
                        {
                            db.Delete(pd.TableInfo.TableName, pd.TableInfo.PrimaryKey, null, id);
                        }
                        db.CompleteTransaction();
                        return idList.Count;
                    }
                    catch (Exception ex)
                    {
                        try { db.AbortTransaction(); } catch { }
                        EvteNex.Common.TraceLog.WriteException("批量写库失败（已回滚）" + typeof(T).Name, ex);
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// 获取实体集合
        /// </summary>
        /// <param name="whereLambda">查询条件拉姆达表达式</param>
        public virtual List<T> GetEntities(Expression<Func<T, bool>> whereLambda)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    // PetaPoco's Query reads rows lazily, so ToList must run here, before the
                    // connection is disposed.
                    var query = db.Query<T>("SELECT * FROM " + pd.TableInfo.TableName).AsQueryable();
                    return query.Where(whereLambda).ToList();
                }
            }
        }

        /// <summary>
        /// 获取实体集合
        /// </summary>
        /// <param name="strWHERE">查询条件SQL语句WHERE部分，不有带WHERE本身</param>
        public virtual List<T> GetEntities(string strWHERE)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    // A null or empty strWHERE selects the whole table.
                    var query = db.Query<T>("SELECT * FROM " + pd.TableInfo.TableName + (string.IsNullOrEmpty(strWHERE) ? "" : " WHERE " + strWHERE)).AsQueryable();
                    return query.ToList();
                }
            }
        }

        /// <summary>
        /// 获取实体集合
        /// </summary>
        /// <param name="whereLambda">查询条件拉姆达表达式</param>
        /// <param name="orderLambda">排序条件拉姆达表达式</param>
        ///  <param name="isAsc">是否按升序排序</param>
        public virtual List<T> GetEntities<S>(Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    // Filtering comes first and sorting is then applied in memory with the key
                    // selector.
                    var query = db.Query<T>("SELECT * FROM " + pd.TableInfo.TableName).AsQueryable().Where(whereLambda);
                    if (isAsc)
                    {
                        query = query.OrderBy(orderLambda);
                    }
                    else
                    {
                        query = query.OrderByDescending(orderLambda);
                    }
                    return query.ToList();
                }
            }
        }

        /// <summary>
        /// 获取分页实体集合
        /// </summary>
        /// <param name="total">总条数</param>
        /// <param name="pageSize">每页多少条</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="whereLambda">查询条件拉姆达表达式</param>
        /// <param name="orderLambda">排序条件拉姆达表达式</param>
        /// <param name="isAsc">是否按升序排序</param>
        /// <returns></returns>
        public virtual List<T> GetPageEntities<S>(out int total, int pageSize, int pageIndex, Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    var query = db.Query<T>("SELECT * FROM " + pd.TableInfo.TableName).AsQueryable().Where(whereLambda);
                    // total is taken after filtering but before paging, so it counts every match.
                    // Counting and the final ToList each enumerate the query, so the SELECT runs
                    // twice.
                    total = query.Count();
                    if (isAsc)
                    {
                        query = query.OrderBy(orderLambda);
                    }
                    else
                    {
                        query = query.OrderByDescending(orderLambda);
                    }
                    // pageIndex is 1-based. With pageSize 10 and pageIndex 3, 20 rows are skipped
                    // and rows 21 to 30 are returned. A pageIndex of 0 or less gives a negative
                    // skip, which LINQ treats as 0, so the first page comes back.
                    return query.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }
            }
        }

        /// <summary>
        /// WHERE and ORDER BY go into the SQL, but counting and paging run in memory over the full
        /// ordered result, with the same 1-based paging as the lambda overload.
        /// </summary>
        public virtual List<T> GetPageEntities(out int total, int pageSize, int pageIndex, string strWHERE, string strORDERBY)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    StringBuilder sb = new StringBuilder();
                    sb.Append("SELECT * FROM " + pd.TableInfo.TableName);
                    if (!string.IsNullOrEmpty(strWHERE))
                    {
                        sb.Append(" WHERE " + strWHERE);
                    }
                    if (!string.IsNullOrEmpty(strORDERBY))
                    {
                        sb.Append(" ORDER BY " + strORDERBY);
                    }
                    var query = db.Query<T>(sb.ToString()).AsQueryable();
                    total = query.Count();
                    return query.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }
            }
        }

        public int Update(T entity)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (var db = new Database(conn))
                {
                    conn.Open();
                    return db.Update(entity);
                }
            }
        }

        /// <summary>
        /// strUpdate is the SET list, e.g. "Name='x'", and strWHERE the condition without the
        /// keyword; returns rows affected.
        /// </summary>
        public virtual int Update(string strUpdate, string strWHERE)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    var pd = PocoData.ForType(typeof(T), db._defaultMapper);
                    return db.Execute(string.Format("UPDATE {0} SET {1} WHERE {2}", pd.TableInfo.TableName, strUpdate, strWHERE));
                }
            }
        }

        #region 异步方法
        /// <summary>
        /// Each async method runs its synchronous counterpart through Task.Run on a thread-pool
        /// thread. Exceptions surface when the task is awaited, while the batch methods still yield
        /// 0 on failure.
        /// </summary>
        public Task<int> AddAsync(T entity)
        {
            return Task.Run<int>(() => Add(entity));
        }

        public Task<int> AddAsync(List<T> entitys)
        {
            return Task.Run<int>(() => Add(entitys));
        }

        public Task<int> DeleteAsync(T entity)
        {
            return Task.Run<int>(() => Delete(entity));
        }

        public Task<int> DeleteAsync(int id)
        {
            return Task.Run<int>(() => Delete(id));
        }

        public Task<int> DeleteAsync(string strWHERE)
        {
            return Task.Run<int>(() => Delete(strWHERE));
        }

        public Task<int> DeleteListByIdsAsync(List<int> idList)
        {
            return Task.Run<int>(() => DeleteListByIds(idList));
        }

        public Task<int> CountAsync(string strWHERE)
        {
            return Task.Run<int>(() => Count(strWHERE));
        }

        public Task<int> CountAsync(Expression<Func<T, bool>> whereLambda)
        {
            return Task.Run<int>(() => Count(whereLambda));
        }

        public Task<int> UpdateAsync(T entity)
        {
            return Task.Run<int>(() => Update(entity));
        }
        public Task<int> UpdateAsync(string strUpdate, string strWHERE)
        {
            return Task.Run<int>(() => Update(strUpdate, strWHERE));
        }

        public Task<List<T>> GetEntitiesAsync(Expression<Func<T, bool>> whereLambda)
        {
            return Task.Run<List<T>>(() => GetEntities(whereLambda));
        }

        public Task<List<T>> GetEntitiesAsync(string strWHERE)
        {
            return Task.Run<List<T>>(() => GetEntities(strWHERE));
        }

        public Task<List<T>> GetEntitiesAsync<S>(Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            return Task.Run<List<T>>(() => GetEntities<S>(whereLambda, orderLambda, isAsc));
        }

        /// <summary>
        /// Packs the page and the count into a PageEntities, since an out parameter cannot be
        /// returned through a Task.
        /// </summary>
        public Task<PageEntities<T>> GetPageEntitiesAsync<S>(int pageSize, int pageIndex, Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            return Task.Run<PageEntities<T>>(() =>
            {
                int total = 0;
                List<T> list = GetPageEntities<S>(out total, pageSize, pageIndex, whereLambda, orderLambda, isAsc);
                return new PageEntities<T>() { Items = list, Total = total };
            });
        }

        public Task<PageEntities<T>> GetPageEntitiesAsync(int pageSize, int pageIndex, string strWHERE, string strORDERBY)
        {
            return Task.Run<PageEntities<T>>(() =>
            {
                int total = 0;
                // total starts at 0 only to satisfy definite assignment; the call always
                // overwrites it.
                List<T> list = GetPageEntities(out total, pageSize, pageIndex, strWHERE, strORDERBY);
                return new PageEntities<T>() { Items = list, Total = total };
            });
        }
        #endregion
    }
}
