/*
 * Builds the generated SQL statements for the Customer entity from its property attributes and
 * prints each one to the console, from the plain and counting SELECTs through INSERT and both
 * UPDATE forms to DELETE.
 */
using System;

namespace Evvonex.DalUtils {
    public class Customer {
        [BfDalField(BfDalFieldUsage.PrimaryKey)]
        public int Id { get; set; }
        [BfDalField(BfDalFieldUsage.OrderKey)]
        public string Name { get; set; }
        public decimal Balance { get; set; }
        /// <summary>
        /// Marked IgnoreKey, like Memo in the tests, which appears in none of the expected
        /// statements.
        /// </summary>
        [BfDalField(BfDalFieldUsage.IgnoreKey)]
        public string Note { get; set; }
    }

    class Program {
        static void Main() {
            var dal = new BfDalUtils(typeof(Customer));
            Console.WriteLine(dal.SQL_SELECT);
            Console.WriteLine(dal.SQL_SELECT_CNT);
            Console.WriteLine(dal.SQL_INSERT);
            Console.WriteLine(dal.SQL_UPDATE);
            Console.WriteLine(dal.SQL_UPDATE_ALL);
            Console.WriteLine(dal.SQL_DELETE);
        }
    }
}
