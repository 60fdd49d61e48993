/*
 * Book source service whose records each have five companion rule rows: book info, content,
 * explore, table of contents and search. Inserting, updating and deleting a source also applies
 * the same operation to those rule tables. AddOrUpdate replaces sources by URL: it deletes any
 * stored source with a matching URL together with its rules, then adds the whole list again.
 * GetFillBookSource loads the rule rows back onto a source object by BookSourceID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    /// <summary>
    /// 图书来源后台逻辑处理
    /// </summary>
    public class BookSourceService : ABaseService<BookSource>, IBookSourceService
    {
        /// <summary>
        /// 添加的时候要判断
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool Add(BookSource entity)
        {
            // base.Add always returns true, so the id check below decides success instead. If the
            // insert leaves BookSourceID at 0, no rule rows are written and the result is false.
            base.Add(entity);
            if (entity.BookSourceID == 0) return false;
            DbSession.RulebookinfoDAL.Add(entity.ruleBookInfo);
            DbSession.RulecontentDAL.Add(entity.ruleContent);
            DbSession.RuleexploreDAL.Add(entity.ruleExplore);
            DbSession.RuletocDAL.Add(entity.ruleToc);
            DbSession.RulesearchDAL.Add(entity.ruleSearch);
            return true;
        }

        public override bool Add(List<BookSource> entitys)
        {
            // A null list returns false. Otherwise the method returns true whatever the inserts
            // report.
            if (entitys == null) return false;
            base.Add(entitys);
            List<Rulebookinfo> ruleBookInfoList = new List<Rulebookinfo>();
            List<Rulecontent> ruleContentList = new List<Rulecontent>();
            List<Rulesearch> ruleSearchList = new List<Rulesearch>();
            List<Ruletoc> ruleTocList = new List<Ruletoc>();
            List<Ruleexplore> ruleExploreList = new List<Ruleexplore>();
            foreach (BookSource item in entitys)
            {
                // A missing rule object is replaced by an empty one, so every source contributes
                // exactly one row to each rule table.
                if (item.ruleBookInfo == null) item.ruleBookInfo = new Rulebookinfo();
                if (item.ruleContent == null) item.ruleContent = new Rulecontent();
                if (item.ruleExplore == null) item.ruleExplore= new Ruleexplore();
                if (item.ruleToc == null) item.ruleToc = new Ruletoc();
                if (item.ruleSearch == null) item.ruleSearch = new Rulesearch();
                item.BookSourceID = item.BookSourceID;//保持书源和规则的ID一致
                ruleBookInfoList.Add(item.ruleBookInfo);
                ruleContentList.Add(item.ruleContent);
                ruleSearchList.Add(item.ruleSearch);
                ruleTocList.Add(item.ruleToc);
                ruleExploreList.Add(item.ruleExplore);
            }
            // Rules are inserted table by table as bulk lists, after all the sources have been
            // inserted.
            DbSession.RulebookinfoDAL.Add(ruleBookInfoList);
            DbSession.RulecontentDAL.Add(ruleContentList);
            DbSession.RuleexploreDAL.Add(ruleExploreList);
            DbSession.RulesearchDAL.Add(ruleSearchList);
            DbSession.RuletocDAL.Add(ruleTocList);
            return true;
        }

        /// <summary>
        /// 更新的时候会自动将规则表进行更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool Update(BookSource entity)
        {
            // The DAL results are not inspected; after the source and all five rule rows have been
            // sent to their DALs, the result is always true.
            base.Update(entity);
            DbSession.RulebookinfoDAL.Update(entity.ruleBookInfo);
            DbSession.RulecontentDAL.Update(entity.ruleContent);
            DbSession.RuleexploreDAL.Update(entity.ruleExplore);
            DbSession.RuletocDAL.Update(entity.ruleToc);
            DbSession.RulesearchDAL.Update(entity.ruleSearch);
            return true;
        }

        /// <summary>
        /// 增加或者更新书籍列表,不带规则
        /// </summary>
        /// <param name="entitys"></param>
        public bool AddOrUpdate(List<BookSource> entitys)
        {
            // entitys must not be null, and an empty list returns false.
            if (entitys.Count < 1) return false;
            List<string> list = new List<string>();
            foreach (BookSource item in entitys)
            {
                // Every imported source is switched to enabled before it is saved.
                item.enable = true;//页面导入后置为启用状态
                // One equality test per source, with quotes doubled. The URLs a and b'x give "
                // bookSourceUrl='a'  OR  bookSourceUrl='b''x' ".
                list.Add(string.Format(" bookSourceUrl='{0}' ", (item.bookSourceUrl ?? "").Replace("'", "''")));
            }
            List<BookSource> sourceList = GetEntities(string.Join(" OR ", list.ToArray()));
            if (sourceList.Count == 0)
            {
                // No stored source shares a URL, so the list is inserted as is.
                return Add(entitys);
            }
            else
            {
                list.Clear();
                foreach (var item in sourceList)
                {
                    // The stored matches are deleted by their own BookSourceID values. The same OR
                    // condition then clears the source table and all five rule tables.
                    list.Add(string.Format(" BookSourceID={0} ", item.BookSourceID));
                }
                var where = string.Join(" OR ", list.ToArray());
                DbSession.BookSourceDAL.Delete(where);
                DbSession.RulebookinfoDAL.Delete(where);
                DbSession.RulecontentDAL.Delete(where);
                DbSession.RuleexploreDAL.Delete(where);
                DbSession.RulesearchDAL.Delete(where);
                DbSession.RuletocDAL.Delete(where);
                // The whole incoming list is inserted again, including sources that had no stored
                // match.
                return  Add(entitys);
            }
               
        }

        /// <summary>
        /// 删除书源的时候会删除对应的规则
        /// </summary>
        /// <param name="entitys"></param>
        public bool DeleteWithRules(List<BookSource> entitys)
        {
            // A null or empty list returns false without deleting anything.
            if (entitys == null || entitys.Count == 0) return false;
            List<string> list = new List<string>();
            foreach (BookSource item in entitys)
            {
                list.Add(string.Format(" BookSourceID={0} ", item.BookSourceID));
            }
            // For example, ids 3 and 7 give " BookSourceID=3  OR  BookSourceID=7 ". This condition
            // is applied to the source table and to each of the rule tables.
            var where = string.Join(" OR ", list.ToArray());
            DbSession.BookSourceDAL.Delete(where);
            DbSession.RulebookinfoDAL.Delete(where);
            DbSession.RulecontentDAL.Delete(where);
            DbSession.RuleexploreDAL.Delete(where);
            DbSession.RulesearchDAL.Delete(where);
            DbSession.RuletocDAL.Delete(where);
            return true;
        }

        public void  GetFillBookSource(BookSource bookSource)
        {
            // Each rule property gets the first row with this BookSourceID, or null when that
            // table has none.
            bookSource.ruleBookInfo = DbSession.RulebookinfoDAL.GetEntities(r => r.BookSourceID == bookSource.BookSourceID).FirstOrDefault();
            bookSource.ruleContent = DbSession.RulecontentDAL.GetEntities(r => r.BookSourceID == bookSource.BookSourceID).FirstOrDefault();
            bookSource.ruleExplore = DbSession.RuleexploreDAL.GetEntities(r => r.BookSourceID == bookSource.BookSourceID).FirstOrDefault();
            bookSource.ruleSearch = DbSession.RulesearchDAL.GetEntities(r => r.BookSourceID == bookSource.BookSourceID).FirstOrDefault();
            bookSource.ruleToc = DbSession.RuletocDAL.GetEntities(r => r.BookSourceID == bookSource.BookSourceID).FirstOrDefault();
        }

        protected override void SetCurrentDAL()
        {
            // Runs from the base constructor and binds the book source DAL for the inherited
            // operations.
            CurrentDAL = DbSession.BookSourceDAL;
        }
    }
}
