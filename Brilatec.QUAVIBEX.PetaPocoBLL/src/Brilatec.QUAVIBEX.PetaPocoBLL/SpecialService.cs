/*
 * Flattens a Special's attached VoiceItem into its own PageIndex, CurrentIndex and VoiceId columns
 * before each insert or update, substituting an empty VoiceItem when none is attached.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class SpecialService : ABaseService<Special>, ISpecialService
    {
        public override bool Add(Special entity)
		{
			if (null == entity.VoiceItem) entity.VoiceItem = new VoiceItem();
			// Only Add forces Source to 3 and stamps PlayTime in ticks; Update keeps the caller's
			// values for both.
			entity.Source=3;
			entity.PlayTime = System.DateTime.Now.Ticks;
			entity.PageIndex=entity.VoiceItem.PageIndex;
			entity.CurrentIndex = entity.VoiceItem.CurrentIndex;
			entity.VoiceId = entity.VoiceItem.Id;
			return base.Add(entity);
		}
		public override bool Update(Special entity)
		{
			if (null == entity.VoiceItem) entity.VoiceItem = new VoiceItem();
			entity.PageIndex = entity.VoiceItem.PageIndex;
			entity.CurrentIndex = entity.VoiceItem.CurrentIndex;
			entity.VoiceId = entity.VoiceItem.Id;
			return base.Update(entity);
		}
		protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.SpecialDAL;
        }
    }
}
