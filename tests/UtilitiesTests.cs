/*
 * Checks the static helpers of Utilities: an order-independent hash over several values, helpers
 * that read the call stack, array slicing, enum and command-line checks, positional comparison and
 * printing of DataTable contents, and walking an exception's inner chain. Small fixtures build
 * what the helpers need: a flags enum, a non-inlined wrapper that adds one stack frame, and a
 * table builder that turns alternating name and size cells into rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using Solrovia.Utilities;
using Xunit;

namespace Solrovia.Utilities.Tests
{
    public class UtilitiesTests
    {
        [Flags]
        private enum Options { A = 1, B = 2 }

        /// <summary>
        /// NoInlining keeps this wrapper as a real stack frame; the test expects IsUnitTestRunning
        /// to return true when it is called through this wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool RunSingleTest() => Utilities.IsUnitTestRunning();

        private static DataTable table(params object[] cells)
        {
            var result = new DataTable();
            result.Columns.Add("name");
            result.Columns.Add("size", typeof(int));
            // Cells are read in pairs, name then size, one row per pair.
            for (int i = 0; i < cells.Length; i += 2)
                result.Rows.Add(cells[i], cells[i + 1]);
            return result;
        }

        [Fact]
        public void AggregateHashCodeIgnoresOrderAndCancelsPairs()
        {
            // A lone null hashes to the fixed value 379, yet two nulls give 0, so equal
            // contributions cancel in pairs.
            Assert.Equal(379, Utilities.AggregateHashCodeFor((object)null));
            Assert.Equal(0, Utilities.AggregateHashCodeFor(null, null));
            // Argument order does not matter, and a list gives the same hash as the same values
            // passed one by one.
            Assert.Equal(Utilities.AggregateHashCodeFor(1, "x"), Utilities.AggregateHashCodeFor(new List<object> { "x", 1 }));
            // An empty set of values hashes to 0.
            Assert.Equal(0, Utilities.AggregateHashCodeFor(new object[0]));
        }

        [Fact]
        public void StackHelpersReadTheCallers()
        {
            // Called straight from the test method, IsUnitTestRunning returns false.
            Assert.False(Utilities.IsUnitTestRunning());
            Assert.True(RunSingleTest());
            Assert.Equal(nameof(StackHelpersReadTheCallers), Utilities.GetCurrentMethod());
            // StackToString begins with the calling method as the full type name, a dot, the
            // method name and a colon.
            Assert.StartsWith(typeof(UtilitiesTests).FullName + "." + nameof(StackHelpersReadTheCallers) + ":", Utilities.StackToString());
        }

        [Fact]
        public void ArrayEnumAndArgumentHelpers()
        {
            var items = new[] { 0, 1, 2, 3, 4 };
            Assert.Equal(new[] { 3, 4 }, items.SubArray(3));
            // SubArray(start, length) takes two items from index 1.
            Assert.Equal(new[] { 1, 2 }, items.SubArray(1, 2));
            Assert.True(Utilities.EnumHasValue(Options.B));
            // A combination of flags is not itself a defined value, so it is rejected.
            Assert.False(Utilities.EnumHasValue(Options.A | Options.B));
            // Matching ignores case, so -verbose finds -Verbose, and a null array gives false.
            Assert.True(new[] { "-x", "-Verbose" }.ContainsArgument("-verbose"));
            Assert.False(((string[])null).ContainsArgument("-x"));
        }

        [Fact]
        public void TablesCompareAndPrintByPosition()
        {
            var first = table("a", 1, "b", 2);
            Assert.True(Utilities.TablesContentEquals(first, table("a", 1, "b", 2)));
            Assert.True(Utilities.TablesContentEquals(null, null));
            // The same rows in another order are unequal, because rows are compared by position.
            Assert.False(Utilities.TablesContentEquals(first, table("b", 2, "a", 1)));
            Assert.False(Utilities.TablesContentEquals(first, table("a", 1)));
            var renamed = table("a", 1, "b", 2);
            renamed.Columns[0].ColumnName = "Name";
            // Column names count and are compared with case, so name and Name differ.
            Assert.False(Utilities.TablesContentEquals(first, renamed));
            // In this output the cells of a row are separated by a bar and the rows by a double
            // bar.
            Assert.Equal("a|1||b|2", Utilities.TableToString(first));
            Assert.Equal(string.Empty, Utilities.TableToString(table()));
        }

        [Fact]
        public void InnermostExceptionMessageFollowsTheChain()
        {
            var ex = new Exception("outer", new InvalidOperationException("middle", new ArgumentException("inner")));
            // Over a three-level chain the deepest InnerException's message is returned, and an
            // exception with no inner one gives its own message.
            Assert.Equal("inner", ex.InnermostExceptionMessage());
            Assert.Equal("alone", new Exception("alone").InnermostExceptionMessage());
        }
    }
}
