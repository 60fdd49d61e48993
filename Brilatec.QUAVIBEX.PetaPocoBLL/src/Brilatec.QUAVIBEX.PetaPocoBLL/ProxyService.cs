/*
 * Pools proxies: Add refuses a known ProxyIP, GetEntity leases an unused one by flagging it, and
 * Update() prunes the pool and resets the flags.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class ProxyService : ABaseService<Proxy>, IProxyService
    {
		public bool Update()
		{
			// Rows with FailureCount above 2 go first; the result is true only for a positive
			// count from the flag update.
			CurrentDAL.Delete(" FailureCount>2 ");
			return CurrentDAL.Update(" IsUSE=0 ", " IsUSE=1") > 0;
		}
		public Proxy GetEntity()
		{
			var p = GetEntity(ipool => ipool.IsUse == false);
			if (p != null)
			{
				p.IsUse = true;
				Update(p);
			}
			return p;
		}
		public override bool Add(Proxy entity)
		{
			if (Exists(p => p.ProxyIP == entity.ProxyIP))
			{
				return false;
			}
			return base.Add(entity);
		}
		protected override void SetCurrentDAL()
		{
			this.CurrentDAL = this.DbSession.ProxyDAL;
		}
	}
}
