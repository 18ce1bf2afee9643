/*
 * Checks the SQL text that BfDalUtils builds from an entity type's properties and their BfDalField
 * attributes by comparing each statement with an exact expected string. The three nested entity
 * types cover a single primary key with order and ignored members, a type with no attributes, and
 * a type whose two primary keys follow an unmarked property.
 */
using Xunit;

namespace Evvonex.DalUtils {
    public class BfDalTests {
        public class Order {
            [BfDalField(BfDalFieldUsage.PrimaryKey)]
            public int Id { get; set; }
            [BfDalField(BfDalFieldUsage.OrderKey)]
            public string Name { get; set; }
            [BfDalField(BfDalFieldUsage.IgnoreKey)]
            public string Memo { get; set; }
            /// <summary>
            /// Although unmarked, it appears in none of the expected statements.
            /// </summary>
            public Order Parent { get; set; }
        }

        public class Log {
            public int Code { get; set; }
            public string Title { get; set; }
        }

        public class Line {
            public int Seq { get; set; }
            [BfDalField(BfDalFieldUsage.PrimaryKey)]
            public int A { get; set; }
            [BfDalField(BfDalFieldUsage.PrimaryKey)]
            public int B { get; set; }
        }

        [Fact]
        public void BuildsAllStatementsKeyedOnFirstPrimaryKey() {
            var dal = new BfDalUtils(typeof(Order));
            // Each optional condition sits in a comment tagged {NotNull ...} and ends in AND, and
            // the trailing 1=1 closes that last AND.
            const string where = "/*{NotNull Id} Id = :Id AND *//*{NotNull Name} Name = :Name AND */";
            Assert.Equal($" SELECT * FROM Order WHERE {where} 1=1 ORDER BY Name", dal.SQL_SELECT);
            Assert.Equal($" SELECT COUNT(1) FROM Order WHERE {where} 1=1", dal.SQL_SELECT_CNT);
            Assert.Equal("INSERT INTO Order (/*{NotNull Name} Name,*/Id) VALUES(/*{NotNull Name} :Name,*/:Id)", dal.SQL_INSERT);
            // The Id=Id self-assignment ends the SET list after the optional Name clause's
            // trailing comma.
            Assert.Equal("UPDATE Order SET /*{NotNull Name} Name = :Name,*/Id=Id WHERE Id=:Id", dal.SQL_UPDATE);
            // Unlike SQL_UPDATE, it sets Name unconditionally, with no NotNull tag.
            Assert.Equal("UPDATE Order SET Name=:Name,Id=Id WHERE Id=:Id", dal.SQL_UPDATE_ALL);
            Assert.Equal("DELETE FROM Order WHERE Id=:Id", dal.SQL_DELETE);
        }

        [Fact]
        public void KeysOnFirstPropertyWithoutPrimaryKey() {
            var dal = new BfDalUtils(typeof(Log));
            // Without a PrimaryKey attribute, Code, the first declared property, becomes the key
            // in WHERE and the INSERT's last column.
            Assert.Equal("UPDATE Log SET /*{NotNull Title} Title = :Title,*/Code=Code WHERE Code=:Code", dal.SQL_UPDATE);
            Assert.Equal("INSERT INTO Log (/*{NotNull Title} Title,*/Code) VALUES(/*{NotNull Title} :Title,*/:Code)", dal.SQL_INSERT);
            Assert.Equal("DELETE FROM Log WHERE Code=:Code", dal.SQL_DELETE);
        }

        [Fact]
        public void SetsFirstPropertyWhenPrimaryKeysFollowIt() {
            var dal = new BfDalUtils(typeof(Line));
            // Both keys join the WHERE with AND, and Seq is the only optional column.
            Assert.Equal("UPDATE Line SET /*{NotNull Seq} Seq = :Seq,*/A=A,B=B WHERE A=:A AND B=:B", dal.SQL_UPDATE);
            Assert.Equal("INSERT INTO Line (/*{NotNull Seq} Seq,*/A,B) VALUES(/*{NotNull Seq} :Seq,*/:A,:B)", dal.SQL_INSERT);
        }
    }
}
