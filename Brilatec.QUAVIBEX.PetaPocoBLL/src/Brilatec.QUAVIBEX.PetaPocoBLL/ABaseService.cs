/*
 * Generic base for the business services. Every entity operation is forwarded to an IBaseDAL<T>
 * held in CurrentDAL, and each subclass binds that DAL in SetCurrentDAL, which the constructor
 * calls before any other member can run. Row counts from the DAL become booleans as "more than
 * zero", and the single-entity lookups build on the list queries by taking the first match. The
 * async members wrap the synchronous ones in Task.Run, so they run on a thread-pool thread and go
 * through any override a subclass provides. DbSession is fetched from DbSessionFactory on every
 * access and never stored in a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Brilatec.QUAVIBEX.DALFactory;
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System.Threading.Tasks;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    /// <summary>
    /// T must be a reference type with a parameterless constructor, so FirstOrDefault on a list of
    /// T yields null when nothing matches.
    /// </summary>
    public abstract class ABaseService<T> : IBaseService<T> where T : class, new()
    {

        /// <summary>
        /// 具体见各子类的实现
        /// </summary>
        protected abstract void SetCurrentDAL();//抽象方法，子类必须实现
        //提供每一个子类来实现 这样可以通用

        #region 子类必须依赖DAL
        protected IBaseDAL<T> CurrentDAL { set; get; }//给抽象类自己提供一个具体的属性（BLL类必须依赖于一个DAL类型）
        #endregion

        #region 一个泛型方法获取Dbsesion的方法，第一种方式避免了sqlserver数据库上下文无法释放的情况
        /// <summary>
        /// Each read calls DbSessionFactory.GetCurrentDbSession. Subclasses use it both to bind
        /// CurrentDAL and to reach the DALs of other tables.
        /// </summary>
        protected IDbSession DbSession
        {
            get { return DbSessionFactory.GetCurrentDbSession(); }

        }
        #endregion

        #region//构造函数调用虚方法进行初始化，基类构造函数先初始化，这样就实现了子类必须在基类实例化的时候就初始化泛型约束的DAL对象
        /// <summary>
        /// An override of SetCurrentDAL runs after the subclass's field initializers but before its
        /// constructor body. It therefore must not rely on anything that body sets.
        /// </summary>
        public ABaseService()
        {

            // Until this assigns CurrentDAL, every forwarding method below would dereference a
            // null DAL.
            SetCurrentDAL();//基类的构造感刚开始就调用自己的方法，让子类实例化DAL那么其他的方法通用了
        }
        #endregion

        #region 基本方法


        /// <summary>
        /// 是否存在该记录
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public virtual bool Exists(Expression<Func<T, bool>> p)
        {
            // Counts through the DAL directly rather than through Count(whereLambda). Any count
            // above zero gives true.
            return CurrentDAL.Count(p) > 0;
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual bool Add(T entity)
        {
            // The DAL's return value is not inspected here.
            CurrentDAL.Add(entity);
            // This base version reports true whenever the insert does not throw. Subclasses check
            // their own results.
            return true;
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual bool Delete(T entity)
        {
            // True only when the DAL reports at least one deleted row, so an entity that is
            // already gone gives false.
            return CurrentDAL.Delete(entity) > 0;
        }
        /// <summary>
        /// 删除随便的数据
        /// </summary>
        /// <param name="strWHERE"></param>
        /// <returns></returns>
        public virtual bool Delete(string strWHERE)
        {
            // strWHERE reaches the DAL as raw SQL condition text. Callers escape values
            // themselves, as the subclasses do by doubling single quotes.
            return CurrentDAL.Delete(strWHERE) > 0;
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        /// <param name="whereLambda"></param>
        /// <returns></returns>
        public virtual List<T> GetEntities(Expression<Func<T, bool>> whereLambda)
        {
            // Goes straight to the DAL. GetEntity below calls this through virtual dispatch, so an
            // override here also changes GetEntity.
            return CurrentDAL.GetEntities(whereLambda);
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        /// <param name="strWHERE"></param>
        /// <returns></returns>
        public virtual List<T> GetEntities(string strWHERE)
        {
            return CurrentDAL.GetEntities(strWHERE);
        }
        /// <summary>
        /// 使用Lambda表达式进行排序和过滤操作
        /// </summary>
        /// <param name="whereLambda"></param>
        /// <param name="orderLambda"></param>
        /// <param name="isAsc">是否升序</param>
        /// <returns></returns>
        public virtual List<T> GetEntities<S>(Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            return CurrentDAL.GetEntities(whereLambda, orderLambda, isAsc);
        }
        /// <summary>
        /// 使用Lambda表达式进行过滤、排序和分页
        /// </summary>
        /// <typeparam name="S"></typeparam>
        /// <param name="total"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="whereLambda"></param>
        /// <param name="orderLambda"></param>
        /// <param name="isAsc"></param>
        /// <returns></returns>
        public virtual List<T> GetPageEntities<S>(out int total, int pageSize, int pageIndex, Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            // total is written by the DAL as the full match count. The returned list holds only
            // the requested page.
            return CurrentDAL.GetPageEntities(out total, pageSize, pageIndex, whereLambda, orderLambda, isAsc);
        }
        public virtual List<T> GetPageEntities(out int total, int pageSize, int pageIndex, string strWHERE, string strORDERBY)
        {
            // Same paging as the lambda overload above, but the filter and the ordering are SQL
            // fragments passed through unchanged.
            return CurrentDAL.GetPageEntities(out total, pageSize, pageIndex, strWHERE, strORDERBY);
        }



        /// <summary>
        /// 修改一个实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual bool Update(T entity)
        {
            // True only when the DAL reports at least one updated row.
            return CurrentDAL.Update(entity) > 0;
        }
        /// <summary>
        /// 修改一批数据
        /// </summary>
        /// <param name="strUpdate">修改为什么?</param>
        /// <param name="strWHERE">范围是什么?</param>
        /// <returns></returns>
        public bool Update(string strUpdate, string strWHERE)
        {

            // strUpdate is the SET part and strWHERE the row range. Both go to the DAL as SQL
            // text, and the result is true when at least one row changed.
            return CurrentDAL.Update(strUpdate, strWHERE) > 0;
        }

        /// <summary>
        /// 按Id删除一条数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual bool Delete(int id)
        {
            return CurrentDAL.Delete(id) > 0;
        }
        /// <summary>
        /// 删除多条数据
        /// </summary>
        /// <param name="idList"></param>
        /// <returns></returns>
        public virtual int DeleteListByIds(List<int> idList)
        {
            // Returns the DAL's count of deleted rows unchanged. The explicit IBaseService<T>
            // version below turns the same call into a bool.
            return CurrentDAL.DeleteListByIds(idList);
        }

        /// <summary>
        /// 批量增加数据
        /// </summary>
        /// <param name="entitys"></param>
        /// <returns></returns>
        public virtual bool Add(List<T> entitys)
        {
            // True when the bulk insert reports at least one added row. An empty list therefore
            // gives false, as far as the DAL reports zero.
            return CurrentDAL.Add(entitys) > 0;
        }

        /// <summary>
        ///  得到满足条件的记录数
        /// </summary>
        /// <returns></returns>
        public int Count(string strWHERE)
        {
            return CurrentDAL.Count(strWHERE);
        }

        /// <summary>
        /// Callers that hold the service as IBaseService&lt;T&gt; reach this bool version. Callers
        /// that hold ABaseService&lt;T&gt; or a subclass get the int count instead.
        /// </summary>
        bool IBaseService<T>.DeleteListByIds(List<int> idList)
        {
            return CurrentDAL.DeleteListByIds(idList) > 0;
        }
        #endregion

        #region 个性化方法
        /// <summary>
        /// 得到得到满足条件的记录数
        /// </summary>
        /// <param name="whereLambda"></param>
        /// <returns></returns>
        public int Count(Expression<Func<T, bool>> whereLambda)
        {
            // Used by Exist and CountAsync, so all three share one counting path.
            return CurrentDAL.Count(whereLambda);
        }
        /// <summary>
        /// 是否存在满足条件的记录
        /// </summary>
        /// <param name="whereLambda"></param>
        /// <returns></returns>
        public bool Exist(Expression<Func<T, bool>> whereLambda)
        {
            // Delegates to Count, so a match count of 0 gives false and anything greater gives
            // true.
            return Count(whereLambda) > 0;
        }
        /// <summary>
        /// 根据匹配条件，得到一个实体
        /// </summary>
        /// <param name="whereLambda"></param>
        /// <returns></returns>
        public T GetEntity(Expression<Func<T, bool>> whereLambda)
        {
            // GetEntities is virtual, so subclass overrides apply. With no match the result is
            // null; with several matches, only the first in the DAL's order is returned.
            return GetEntities(whereLambda).FirstOrDefault();
        }
        /// <summary>
        /// 根据匹配条件，得到一个实体
        /// </summary>
        /// <param name="strWHERE">SQL条件,例如：PlanID=18 AND OperIDRecord=640</param>
        /// <returns></returns>
        public T GetEntity(string strWHERE)
        {
            // Same rule as the lambda overload above. strWHERE is plain SQL, so a value containing
            // a single quote must be doubled by the caller.
            return GetEntities(strWHERE).FirstOrDefault();
        }

        #endregion

        #region 异步方法
        public virtual Task<bool> AddAsync(T entity)
        {
            // Task.Run executes the virtual Add on the thread pool. For a subclass this is its own
            // Add, for example one that also inserts child rows.
            return Task.Run(() =>
            {
                return Add(entity);
            });
        }
        public virtual Task<bool> AddAsync(List<T> entitys)
        {
            return Task.Run(() =>
            {
                return Add(entitys);
            });
        }
        public virtual Task<bool> DeleteAsync(T entity)
        {
            return Task.Run(() =>
            {
                return Delete(entity);
            });
        }
        public virtual Task<bool> DeleteAsync(int id)
        {
            return Task.Run(() =>
            {
                return Delete(id);
            });
        }
        public virtual Task<bool> DeleteAsync(string strWHERE)
        {
            return Task.Run(() =>
            {
                return Delete(strWHERE);
            });
        }
        public virtual Task<bool> DeleteListByIdsAsync(List<int> idList)
        {
            return Task.Run(() =>
            {
                // Calls the public int DeleteListByIds and converts its count to bool here. It
                // does not go through the explicit interface version.
                return DeleteListByIds(idList) > 0;
            });
        }
        public Task<int> CountAsync(string strWHERE)
        {
            return Task.Run(() =>
            {
                return Count(strWHERE);
            });
        }
        public Task<int> CountAsync(Expression<Func<T, bool>> whereLambda)
        {
            return Task.Run(() =>
            {
                return Count(whereLambda);
            });
        }

        public virtual Task<bool> ExistsAsync(Expression<Func<T, bool>> p)
        {
            return Task.Run(() =>
            {
                return Exists(p);
            });
        }

        public virtual Task<bool> ExistAsync(Expression<Func<T, bool>> whereLambda)
        {
            return Task.Run(() =>
            {
                return Exist(whereLambda);
            });
        }

        public virtual Task<T> GetEntityAsync(Expression<Func<T, bool>> whereLambda)
        {
            return Task.Run(() =>
            {
                return GetEntity(whereLambda);
            });
        }

        public virtual Task<T> GetEntityAsync(string strWHERE)
        {
            return Task.Run(() =>
            {
                return GetEntity(strWHERE);
            });
        }
        public virtual Task<List<T>> GetEntitiesAsync(Expression<Func<T, bool>> whereLambda)
        {
            return Task.Run(() =>
            {
                return GetEntities(whereLambda);
            });
        }

        public virtual Task<List<T>> GetEntitiesAsync(string strWHERE)
        {
            return Task.Run(() =>
            {
                return GetEntities(strWHERE);
            });
        }

        public virtual Task<List<T>> GetEntitiesAsync<S>(Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            return Task.Run(() =>
            {
                return GetEntities(whereLambda, orderLambda, isAsc);
            });
        }

        public virtual Task<PageEntities<T>> GetPageEntitiesAsync<S>(int pageSize, int pageIndex, Expression<Func<T, bool>> whereLambda, Expression<Func<T, S>> orderLambda, bool isAsc)
        {
            return Task.Run(() =>
            {
                int total;
                // A Task cannot carry an out value, so total is collected in a local and returned
                // together with the list.
                var list = GetPageEntities(out total, pageSize, pageIndex, whereLambda, orderLambda, isAsc);
                // A null list from the DAL is replaced by an empty one, so Items is never null.
                // Total is whatever the DAL wrote.
                return new PageEntities<T>()
                {
                    Items = list ?? new List<T>(),
                    Total = total
                };
            });
        }

        public virtual Task<PageEntities<T>> GetPageEntitiesAsync(int pageSize, int pageIndex, string strWHERE, string strORDERBY)
        {
            return Task.Run(() =>
            {
                int total;
                // Same packing as the lambda overload, with the filter and ordering given as SQL
                // text.
                var list = GetPageEntities(out total, pageSize, pageIndex, strWHERE, strORDERBY);
                return new PageEntities<T>()
                {
                    Items = list ?? new List<T>(),
                    Total = total
                };
            });
        }

        public virtual Task<bool> UpdateAsync(T entity)
        {
            return Task.Run(() =>
            {
                return Update(entity);
            });
        }

        public virtual Task<bool> UpdateAsync(string strUpdate, string strWHERE)
        {
            return Task.Run(() =>
            {
                // Runs the non-virtual Update(string, string), so a subclass override of Update(T)
                // plays no part here.
                return Update(strUpdate, strWHERE);
            });
        }

        #endregion
    }
}
