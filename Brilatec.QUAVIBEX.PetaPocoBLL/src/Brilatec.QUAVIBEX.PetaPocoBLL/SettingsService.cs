/*
 * Stores key/value settings and upgrades the database schema in steps. CheckDataBaseVersion reads
 * the version kept under _versionName and, when it is below _dataBaseVersion, has
 * UpdateDataBaseVersion run each newer step's SettingsDAL migration in order. The version key is
 * written after each step. Step 12 also seeds book sources read from an embedded JSON resource.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using SharpSpider;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class SettingsService : ABaseService<Settings>, ISettingsService
    {
		/// <summary>
		/// Target schema version; raising it needs a matching case in UpdateDataBaseVersion, or
		/// that step runs nothing.
		/// </summary>
		static int _dataBaseVersion = 18;
		static string _versionName = "_dataBaseVersion";
		
		public bool CheckDataBaseVersion()
		{
			int oldDataBaseVersion = 0;
			Settings versionSetting = null;
			try
			{
				// Any exception from the lookup is swallowed, leaving the version at 0 so every
				// step from 1 runs.
				versionSetting = GetEntity(s => s.key == _versionName);
			}
			catch
			{
			}
			if (null != versionSetting)
			{
				// A missing, blank or non-numeric value also counts as version 0.
				oldDataBaseVersion = int.TryParse(versionSetting.value?.Trim() ?? "", out int v) ? v : 0;
			}
			bool ret = true;
			// A stored version above the target returns false and changes nothing; an equal one
			// returns true with no work.
			if (oldDataBaseVersion>_dataBaseVersion)
			{
				ret = false;
			}
			else if (oldDataBaseVersion<_dataBaseVersion)
				UpdateDataBaseVersion(oldDataBaseVersion, _dataBaseVersion);
			return ret;
		}
		public void Vacuum()
		{
			this.DbSession.SettingsDAL.Vacuum();
		}
		/// <summary>
		/// Reads the embedded BookSources.json line by line, joins the lines with no separator and
		/// deserializes the text into BookSource objects with Spider.JsonToObject.
		/// </summary>
		private List<BookSource> GetBookSource()
		{
			StringBuilder sb = new StringBuilder();
			using (var sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Brilatec.QUAVIBEX.PetaPocoBLL.BookSources.json")))
			{
				string text;
				while ((text = sr.ReadLine()) != null)
				{
					sb.Append(text);
				}
			}
			return Spider.JsonToObject<List<BookSource>>(sb.ToString());
		}
		/// <summary>
		/// Runs the fourth SettingsDAL migration, adds a default SpecialType with Source 3, writes
		/// version 5 and returns 3 for the caller's listType.
		/// </summary>
		private short AddVoiceTABLE()
		{
			//添加"声音"表
			this.DbSession.SettingsDAL.UpdateDataBase4();
			//添加与"声音"相关的数据
			const short SourceVOICE = 3;
			SpecialType NewListType = new SpecialType();
			NewListType.Name = "我喜欢";
			NewListType.Source = SourceVOICE;
			this.DbSession.SpecialTypeDAL.Add(NewListType);
			Update(_versionName,"5");
			return SourceVOICE;
		}
		/// <summary>
		/// 更新数据库版本
		/// </summary>
		/// <param name="srcVersion"></param>
		/// <param name="DestVersion"></param>
		/// <returns></returns>
		public bool UpdateDataBaseVersion(int srcVersion,int DestVersion)
		{
			// Runs every step from one past srcVersion up to DestVersion; for example, going from
			// 10 to 18 runs 11 through 18. Each step records its version, so the stored key marks
			// the last step that finished.
			for (int i = srcVersion + 1; i <= DestVersion;++i)
			{
				switch (i)
				{
					case 1:
						this.DbSession.SettingsDAL.UpdateDataBase1();
						Update(_versionName,"1");
						break;
					case 2://我的收藏
						this.DbSession.SettingsDAL.UpdateDataBase2();
						short listType = 1;
						this.DbSession.QUAVIBEXTypeDAL.Add(new QUAVIBEXType()
						{
							TypeName = "我的收藏",
							Source = listType
						});
						Update(_versionName,"2");
						break;
					case 3:
						this.DbSession.SettingsDAL.UpdateDataBase3();
						// listType was declared in case 2, but a switch shares one scope, so later
						// cases only reassign it.
						listType = 2;
						this.DbSession.QUAVIBEXTypeDAL.Add(new QUAVIBEXType()
						{
							TypeName = "歌单",
							Source = listType
						});
						this.DbSession.SongSheetDAL.Add(new SongSheet()
						{
							Name="我喜欢",
							IsUserAdd=true
						});
						Update(_versionName,"3");
						break;
					case 5:
						//添加声音
						listType = AddVoiceTABLE();
						Update(_versionName,"5");
						break;
					case 6:
						this.DbSession.SettingsDAL.UpdateDataBase6();
						Update(_versionName,"6");
						break;
					case 7:
						this.DbSession.SettingsDAL.UpdateDataBase7();
						Update(_versionName,"7");
						break;
					case 8:
						this.DbSession.SettingsDAL.UpdateDataBase8();
						Update(_versionName,"8");
						break;
					case 9:
						this.DbSession.SettingsDAL.UpdateDataBase9();
						Update(_versionName,"9");
						break;
					case 10:
						this.DbSession.SettingsDAL.UpdateDataBase10();
						Update(_versionName,"10");
						break;
					case 11:
						this.DbSession.SettingsDAL.UpdateDataBase11();
						Update(_versionName,"11");
						break;
					case 12:
						//添加书源组
						var bookSources = GetBookSource();
						// quavibexType.Id is read after Add, so the DAL's Add must fill in the new
						// row's Id before the sources are linked.
						QUAVIBEXType quavibexType = new QUAVIBEXType();
						quavibexType.TypeName = "精选源";
						quavibexType.Source = 4;
						this.DbSession.QUAVIBEXTypeDAL.Add(quavibexType);
						BookSourceService bookSourceService = new BookSourceService();
						foreach (var bookSource in bookSources)
						{
							bookSource.TypeID = quavibexType.Id;
							bookSource.enable = true;
						}
						this.DbSession.SettingsDAL.UpdateDataBase15();//书源表要先有第15、17版的列
						this.DbSession.SettingsDAL.UpdateDataBase17();
						bookSourceService.Add(bookSources);
						Update(_versionName,"12");
						break;
					case 13:
						this.DbSession.SettingsDAL.UpdateDataBase13();
						Update(_versionName,"13");
						break;
					case 14:
						this.DbSession.SettingsDAL.UpdateDataBase14();
						Update(_versionName,"14");
						break;
					case 15:
						this.DbSession.SettingsDAL.UpdateDataBase15();
						Update(_versionName,"15");
						break;
					case 16:
						this.DbSession.SettingsDAL.UpdateDataBase16();
						Update(_versionName,"16");
						break;
					case 17:
						this.DbSession.SettingsDAL.UpdateDataBase17();
						Update(_versionName,"17");
						break;
					case 18:
						this.DbSession.SettingsDAL.UpdateDataBase18();
						Update(_versionName,"18");
						break;
				}
			}
			return true;
		}
		/// <summary>
		/// Upserts one setting: a missing key gets a new row and an existing one gets its value
		/// overwritten; returns true regardless of what the inner calls return.
		/// </summary>
		public bool Update(string key, string v)
		{
			var entity = GetEntity(s => s.key == key);
			if (null == entity)
			{
				this.Add(new Settings() { key = key, value = v });
			}
			else
			{
				entity.value = v;
				this.Update(entity);
			}
			return true;
		}
		/// <summary>
		/// A missing key with a non-empty default stores and returns that default; a missing key
		/// with a null or empty default returns null and writes nothing.
		/// </summary>
		public string GetValue(string key,string defaultValue=null)
		{
			var entity = GetEntity(s => s.key == key);
			if(null==entity && !string.IsNullOrEmpty(defaultValue))
			{
				this.Add(new Settings() { key = key, value = defaultValue });
				return defaultValue;
			}
			else
			{
				if (entity != null)
					return entity.value;
			}
			return null;
		}
		protected override void SetCurrentDAL()
		{
			this.CurrentDAL = this.DbSession.SettingsDAL;
		}
	}
}
