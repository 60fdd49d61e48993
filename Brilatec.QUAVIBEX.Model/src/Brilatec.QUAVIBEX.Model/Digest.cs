/*
 * Stores a saved excerpt of text in the Digests table, with the book and chapter names it came
 * from and an optional creation time; ToString returns the excerpt for list display.
 */
using System;
using PetaPoco;
namespace Brilatec.QUAVIBEX.Model
{
	/// <summary>
	/// 摘抄
	/// </summary>
	[TableName("Digests")]
	[PrimaryKey("Id")]
	public class Digest:IEntity
	{

		/// <summary>
		/// Id
		/// </summary>
		public long Id { get; set; }

		/// <summary>
		/// 摘抄内容
		/// </summary>
		public string Text { get; set; }

        public string BookName { get; set; }

        public string ChapterName { get; set; }

		public DateTime? CreatedTime { get; set; }

	    public override string ToString()
	    {
	        return Text;
	    }
	}
}
