/*
 * Access for the song-sheet-to-music link rows that overrides the lambda GetEntities so each link
 * comes back with its SongSheet and Music.
 */
using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    public class Music_SongSheetDAL : ABaseDAL<Music_SongSheet>, IMusic_SongSheetDAL
    {

        /// <summary>
        /// The join matches ms.SongSheetId to ss.Id and ms.MusicId to m.Id. PetaPoco splits each
        /// row among the three types, and the lambda filters the result in memory before ToList
        /// runs inside the using blocks.
        /// </summary>
        public override List<Music_SongSheet> GetEntities(Expression<Func<Music_SongSheet, bool>> whereLambda)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select ms.* ,ss.*,m.* FROM ");
                    sb.Append(" Music_SongSheets ms LEFT OUTER JOIN SongSheets ss,Musics m ");
                    sb.Append(" On ms.SongSheetId=ss.Id AND ms.MusicId=m.Id ");
                    var query = db.Query<Music_SongSheet, SongSheet, Music>(sb.ToString()).AsQueryable();
                    return query.Where(whereLambda).ToList();
                }
            }
        }
    }
}
