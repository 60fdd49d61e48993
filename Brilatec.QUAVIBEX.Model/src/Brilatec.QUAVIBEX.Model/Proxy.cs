/*
 * Stores a proxy address in the Proxys table with an in-use flag and a failure counter. Nothing in
 * this class changes the counter or the flag; callers set both.
 */
using System;
using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 代理
    /// </summary>
    [Serializable]
    [TableName("Proxys")]
    [PrimaryKey("Id")]
    public class Proxy : IEntity
    {
        public Proxy()
        {
        }

        private long _id;
        private string _proxyip;
        private bool _isuse;
        private int _failurecount;

        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string ProxyIP
        {
            get { return _proxyip; }
            set { _proxyip = value; }
        }

        public bool IsUse
        {
            get { return _isuse; }
            set { _isuse = value; }
        }

        public int FailureCount
        {
            get { return _failurecount; }
            set { _failurecount = value; }
        }
    }
}
