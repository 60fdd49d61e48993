/*
 * Adds news items keyed by Url, first trimming rows whose QUAVIBEXTypeId is below 1, and turns a
 * repeated Url into a refresh of the stored row.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class NewsItemService : ABaseService<NewsItem>, INewsItemService
    {
        public override bool Add(NewsItem entity)
        {
			int count = Count(" QUAVIBEXTypeId<1");
			if (count > 1000)
			{
				// The subquery yields the 1001st largest BrowserTimes among those rows, so all
				// rows at or below it go, leaving about the newest 1000.
				Delete(" QUAVIBEXTypeId<1 AND BrowserTimes<=(SELECT BrowserTimes FROM NewsItems WHERE QUAVIBEXTypeId<1 ORDER BY BrowserTimes Desc LIMIT 100 Offset 1000)");
			}
			var n = GetEntity(item => item.Url == entity.Url);
            if (null == n)
            {
                entity.BrowserTimes=System.DateTime.Now.Ticks;
                return base.Add(entity);
            }
            else
            {
				n.BrowserTimes = System.DateTime.Now.Ticks;
				// Only a positive type replaces the stored one.
				if(entity.QUAVIBEXTypeId>0)
				{
					n.QUAVIBEXTypeId = entity.QUAVIBEXTypeId;
				}
				return Update(n);
            }
        }
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.NewsItemDAL;
        }
    }
}
