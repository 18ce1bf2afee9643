/*
 * Builds SQL statement strings from a class's public instance properties by reflection, using the
 * class name as the table name. A property attribute marks columns as primary key, sort key or
 * excluded. The BfDalUtils constructor reads that attribute while looping over the properties and
 * fills builders for the WHERE, SET, column and value lists. It then trims those lists and formats
 * them into read-only select, count, insert, update and delete texts whose parameters are
 * colon-prefixed property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Evvonex.DalUtils {
    /// <summary>
    /// Values are distinct bits tested with HasFlag, so they combine: PrimaryKey | OrderKey (3)
    /// marks a key column that also sorts.
    /// </summary>
    public enum BfDalFieldUsage {
        None = 0,
        PrimaryKey = 1,
        OrderKey = 2,
        IgnoreKey = 4,
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class BfDalFieldAttribute : Attribute {
        public BfDalFieldAttribute(BfDalFieldUsage usage) {
            Usage = usage;
        }
        public BfDalFieldUsage Usage { get; }
    }

    public class BfDalUtils {
        const string selFmt = " SELECT * FROM {0} WHERE {1} 1=1 {2}";
        const string selCntFmt = " SELECT COUNT(1) FROM {0} WHERE {1} 1=1";
        const string InsertFmt = "INSERT INTO {0} ({1}) VALUES({2})";
        const string UpdateFmt = "UPDATE {0} SET {1} WHERE {2}";
        const string DeleteFmt = "DELETE FROM {0} WHERE {1}";
        const string WhereFmt = "/*{{NotNull {0}}} {0} = :{0} AND */";
        const string SetFmt = "/*{{NotNull {0}}} {0} = :{0},*/";
        const string ColFmt = "/*{{NotNull {0}}} {0},*/";
        const string ValueFmt = "/*{{NotNull {0}}} :{0},*/";
        public string SQL_SELECT { get; private set; }
        public string SQL_SELECT_CNT { get; private set; }
        public string SQL_INSERT { get; private set; }
        public string SQL_UPDATE { get; private set; }
        public string SQL_UPDATE_ALL { get; private set; }
        public string SQL_DELETE { get; private set; }

        /// <summary>
        /// Throws if the type has no public instance properties, because properties[0] is read
        /// unconditionally; that first property is the fallback key when none is marked PrimaryKey.
        /// </summary>
        public BfDalUtils(Type t) {
            List<string> keys = new List<string>();
            StringBuilder where = new StringBuilder();
            StringBuilder sets = new StringBuilder();
            StringBuilder setsAll = new StringBuilder();
            StringBuilder cols = new StringBuilder();
            StringBuilder vals = new StringBuilder();
            StringBuilder orders = new StringBuilder();
            // 可能主键是db sequence
            StringBuilder keyWhere = new StringBuilder();
            bool isKeySeq = false;

            string tblName = t.Name;
            var properties = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var prop in properties) {
                // Only value types, strings and byte arrays become columns.
                if (!prop.PropertyType.IsValueType && prop.PropertyType != typeof(string) && prop.PropertyType != typeof(byte[]) && prop.PropertyType != typeof(decimal))
                    continue;

                bool isKey = false;
                var ats = prop.GetCustomAttributes(typeof(BfDalFieldAttribute), true);
                if (ats.Length > 0) {
                    BfDalFieldAttribute ba = ats[0] as BfDalFieldAttribute;
                    if (ba.Usage.HasFlag(BfDalFieldUsage.IgnoreKey))
                        continue;
                    if (ba.Usage.HasFlag(BfDalFieldUsage.PrimaryKey)) {
                        // Records that the first property is itself a key, so the branch below
                        // does not also add it as an optional column.
                        if (prop == properties[0]) {
                            isKeySeq = true;
                        }
                        keys.Add(prop.Name);
                        isKey = true;
                    }
                    if (ba.Usage.HasFlag(BfDalFieldUsage.OrderKey)) {
                        orders.Append($"{prop.Name},");
                    }
                }
                where.Append(string.Format(WhereFmt, prop.Name));
                // Keys and the first property are held back here and appended after the loop.
                if (!isKey && prop != properties[0]) {
                    sets.Append(string.Format(SetFmt, prop.Name));
                    setsAll.Append($"{prop.Name}=:{prop.Name},");
                    cols.Append(string.Format(ColFmt, prop.Name));
                    vals.Append(string.Format(ValueFmt, prop.Name));
                }
            }
            // With no marked key, the first property becomes the key: it is matched in keyWhere
            // and written as a self-assignment in SET, so updates leave it unchanged.
            if (keys.Count == 0) {
                keyWhere.Append($"{properties[0].Name}=:{properties[0].Name}");
                sets.Append($"{properties[0].Name}={properties[0].Name},");
                setsAll.Append($"{properties[0].Name}={properties[0].Name},");
                cols.Append($"{properties[0].Name},");
                vals.Append($":{properties[0].Name},");
            }
            else {
                if (!isKeySeq) {
                    //主键需要更新时
                    sets.Append(string.Format(SetFmt, properties[0].Name));
                    setsAll.Append($"{properties[0].Name}=:{properties[0].Name},");
                    cols.Append(string.Format(ColFmt, properties[0].Name));
                    vals.Append(string.Format(ValueFmt, properties[0].Name));
                }
                // With keys Id and Code, keyWhere becomes "Id=:Id AND Code=:Code AND " and SET
                // gains "Id=Id,Code=Code,".
                foreach (var item in keys) {
                    keyWhere.Append($"{item}=:{item} AND ");
                    sets.Append($"{item}={item},");
                    setsAll.Append($"{item}={item},");
                    cols.Append($"{item},");
                    vals.Append($":{item},");
                }
            }
            // Key entries are appended last in both branches, so removing the final character
            // drops their trailing comma.
            if (cols.Length > 0) cols.Remove(cols.Length - 1, 1);
            if (vals.Length > 0) vals.Remove(vals.Length - 1, 1);
            if (sets.Length > 0) sets.Remove(sets.Length - 1, 1);
            if (setsAll.Length > 0) setsAll.Remove(setsAll.Length - 1, 1);
            // Strips the final " AND "; the single fallback condition has none.
            if (keys.Count > 0) keyWhere.Remove(keyWhere.Length - 5, 5);  // 去掉AND
            if (orders.Length > 0) {
                orders.Insert(0, "ORDER BY ");
                orders.Remove(orders.Length - 1, 1);
            }

            // With OrderKey on Name and Age, orders becomes "ORDER BY Name,Age".
            SQL_SELECT = string.Format(selFmt, tblName, where, orders);
            SQL_SELECT_CNT = string.Format(selCntFmt, tblName, where);
            SQL_INSERT = string.Format(InsertFmt, tblName, cols, vals);
            SQL_UPDATE = string.Format(UpdateFmt, tblName, sets, keyWhere);
            // Unlike SQL_UPDATE, this assigns every non-key column without NotNull fragments.
            SQL_UPDATE_ALL = string.Format(UpdateFmt, tblName, setsAll, keyWhere);
            SQL_DELETE = string.Format(DeleteFmt, tblName, keyWhere);
        }
    }
}
