/*
 * Keeps one music row per Url: Add reuses a stored row, and Update either refreshes that row's
 * play data or inserts a new one.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class MusicService : ABaseService<Music>, IMusicService
    {
        public override bool Add(Music music)
        {
            var m=GetEntity(m2 => m2.Url == music.Url);
            if (null == m)
                return base.Add(music);
			// The Url is already stored, so nothing is inserted: the caller's object takes the
			// stored row's Id and true is returned.
			music.Id = m.Id;
            return true;
        }
        /// <summary>
        /// 更新音乐，视情况可能会添加一条记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool Update(Music entity)
        {
            var m=GetEntity(m2 => m2.Url == entity.Url);
            if(null==m)
            {
                // No row exists for this Url, so PlayTime is stamped in ticks and this play is
                // counted before inserting through the overridden Add.
                entity.PlayTime = System.DateTime.Now.Ticks;
                ++entity.PlayCount;
                return Add(entity);
            }
            else
            {
                m.PlayUrl = entity.PlayUrl;
                m.PlayTime = System.DateTime.Now.Ticks;
                ++m.PlayCount;
                return base.Update(m);
            }
        }
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.MusicDAL;
        }
    }
}
