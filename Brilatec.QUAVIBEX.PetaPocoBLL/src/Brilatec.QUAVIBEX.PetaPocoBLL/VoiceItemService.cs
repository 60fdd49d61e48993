/*
 * Replaces a Special's voice items by deleting its old rows, either all of them or one PageIndex,
 * and then inserting the new list after tagging each item with the Special's Id.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
using System.Collections.Generic;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class VoiceItemService : ABaseService<VoiceItem>, IVoiceItemService
    {
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.VoiceItemDAL;
        }
		public bool Update(long specialId, List<VoiceItem> vs)
		{
			Delete($" SpecialId={specialId}");
			return Add(specialId, vs);
		}
		public bool Update(long specialId,int PageIndex, List<VoiceItem> vs)
		{
			Delete($" SpecialId={specialId} AND PageIndex={PageIndex}");
			return Add(specialId, vs);
		}
		public bool Add(long specialId, List<VoiceItem> vs)
		{
			// Every item's SpecialId is overwritten, so the list's own SpecialId values are
			// ignored.
			foreach (VoiceItem v in vs)
			{
				v.SpecialId = specialId;
			}
			return this.Add(vs);
		}
	}
}
