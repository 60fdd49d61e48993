/*
 * Creates a single DbSession on the first call and returns that same instance on every later call.
 */
using Brilatec.QUAVIBEX.IDAL;

namespace Brilatec.QUAVIBEX.DALFactory
{
	/// <summary>
	/// 数据会话层工厂
	/// </summary>
	public static class DbSessionFactory
	{
		private static IDbSession _dbSession;

		/// <summary>
		/// 获取当前数据会话层
		/// </summary>
		/// <returns></returns>
		public static IDbSession GetCurrentDbSession()
		{
			if (_dbSession == null)
			{
				_dbSession = new DbSession();
			}
			return _dbSession;
		}
	}
}
