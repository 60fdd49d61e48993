/*
 * Stores one site's page-parsing rule in WebPageParseDatas. The rule holds a URLHead, the title,
 * expected lengths and regex strings for book and chapter URLs, a minimum chapter count, a
 * charge-book URL and several flags. The int? fields are nullable, so an unset value is stored as
 * NULL rather than 0. ToString returns URLHead for list display.
 */
using System;
using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 网页解析器数据:判断能否解析或者可解析的网址规则.
    /// </summary>
    [Serializable]
    [TableName("WebPageParseDatas")]
    [PrimaryKey("Id")]
    public class WebPageParseData:IEntity
    {
        public WebPageParseData()
        {

        }
        private long _id;
        private bool _isfail;
        private string _urlhead;
        private string _title;
        /// <summary>
        /// The three int? lengths and counts are null when not set. Code reading them must check
        /// HasValue before using the number.
        /// </summary>
        private int? _bookurllength;
        private string _bookurlstartregex;
        private int? _chapterurllength;
        private string _chapterurlendregex;
        private string _chargebookurl;
        private int? _parseminchaptercount;
        private bool _isendhtml;

        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public bool IsFail
        {
            get { return _isfail; }
            set { _isfail = value; }
        }

        public string URLHead
        {
            get { return _urlhead; }
            set { _urlhead = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public int? bookUrlLength
        {
            get { return _bookurllength; }
            set { _bookurllength = value; }
        }

        public string bookUrlStartRegex
        {
            get { return _bookurlstartregex; }
            set { _bookurlstartregex = value; }
        }

        public int? chapterUrlLength
        {
            get { return _chapterurllength; }
            set { _chapterurllength = value; }
        }

        public string chapterUrlEndRegex
        {
            get { return _chapterurlendregex; }
            set { _chapterurlendregex = value; }
        }

        public string chargeBookUrl
        {
            get { return _chargebookurl; }
            set { _chargebookurl = value; }
        }

        public int? parseMinChapterCount
        {
            get { return _parseminchaptercount; }
            set { _parseminchaptercount = value; }
        }

        public bool isEndHtml
        {
            get { return _isendhtml; }
            set { _isendhtml = value; }
        }

        /// <summary>
        /// Unlike the other members, this one is an auto-property with no backing field, but it is
        /// still stored as a column.
        /// </summary>
        public bool isNotStartUrl { get; set; }

        /// <summary>
        /// Returns null when URLHead has not been set.
        /// </summary>
        public override string ToString()
        {
            return URLHead;
        }
    }
}
