/*
 * Stores one configuration entry as a key and value string pair in the Settings table, keyed by
 * Id.
 */
using System;
using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 配置
    /// </summary>
    [Serializable]
    [TableName("Settings")]
    [PrimaryKey("Id")]
    public class Settings : IEntity
    {
        public Settings()
        {
        }

        private long _id;
        private string _key;
        private string _value;

        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string value
        {
            get { return _value; }
            // Inside this setter, value is the setter's implicit parameter, not the property, so
            // the line stores the new value and does not read the property itself.
            set { _value = value; }
        }
    }
}
