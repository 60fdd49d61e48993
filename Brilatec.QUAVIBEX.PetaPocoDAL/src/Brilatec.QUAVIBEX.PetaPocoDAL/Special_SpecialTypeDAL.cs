/*
 * Overrides the paged query for Special_SpecialType so that each row also carries its SpecialType
 * and Special. It builds one joined SELECT, maps each row into the three types with PetaPoco, then
 * counts and pages the results in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System.Data;

namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// Special_SpecialTypeDAL
    /// </summary>
    public class Special_SpecialTypeDAL : ABaseDAL<Special_SpecialType>, ISpecial_SpecialTypeDAL
    {
        /// <summary>
        /// The WHERE and ORDER BY fragments are appended verbatim, so they must use the ss, st and
        /// s aliases. pageIndex is 1-based: with pageSize 10 and pageIndex 3, rows 21 to 30 are
        /// returned.
        /// </summary>
        public override List<Special_SpecialType> GetPageEntities(out int total, int pageSize, int pageIndex, string strWHERE, string strORDERBY)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (var db = new Database(conn))
                {
                    conn.Open();
                    StringBuilder builder = new StringBuilder();
                    builder.Append("select ss.* ,st.*,s.* FROM ");
                    builder.Append(" Special_SpecialTypes ss LEFT OUTER JOIN SpecialTypes st,Specials s ");
                    builder.Append(" On ss.SpecialTypeId=st.Id AND ss.SpecialId=s.Id ");
                    if (!string.IsNullOrEmpty(strWHERE))
                    {
                        builder.Append(" WHERE " + strWHERE);
                    }
                    if (!string.IsNullOrEmpty(strORDERBY))
                    {
                        builder.Append(" ORDER BY " + strORDERBY);
                    }

                    // The column groups ss.*, st.* and s.* map in that order to
                    // Special_SpecialType, SpecialType and Special.
                    var query = db.Query<Special_SpecialType, SpecialType, Special>(builder.ToString()).AsQueryable();
                    total = query.Count();
                    // total counts every matching row, and paging happens after fetching. Both are
                    // evaluated before the using blocks close, while the connection is still open.
                    return query.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }
            }
        }
    }
}
