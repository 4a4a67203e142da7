/*
 * Static helpers for hashing several values at once, reading the call stack, slicing arrays,
 * checking enum values and command-line flags, comparing and printing DataTables, and reaching the
 * innermost exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Solrovia.Utilities
{
    [SuppressMessage("Microsoft.Naming",  "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public static class Utilities
    {
        /// code as in EffectiveJava, chapter 3 
        public static int AggregateHashCodeFor(params object[] values)
        {
            // Each element's hash, or 1 for null, times 379 is XORed into the running value, since
            // * binds tighter than ^. The result does not depend on order, an empty list gives 0,
            // and equal elements cancel: {null} gives 379, {null, null} gives 0.
            return values.Aggregate(0, (current, value) => (value == null ? 1 : value.GetHashCode()) * 379 ^ current);
        }

        /// <summary>
        /// Same fold as the params overload, for any sequence.
        /// </summary>
        public static int AggregateHashCodeFor(IEnumerable<object> values)
        {
            return values.Aggregate(0, (current, value) => (value == null ? 1 : value.GetHashCode()) * 379 ^ current);
        }

        public static bool IsUnitTestRunning()
        {
            var st = new StackTrace(true);
            var stackFrames = st.GetFrames();
            // True when any frame on the current stack belongs to a method named RunSingleTest.
            return stackFrames != null && stackFrames.Any(sf => sf.GetMethod().Name == "RunSingleTest");
        }

        public static T[] SubArray<T>(this T[] array, int offset = 0, int size = 0)
        {
            // A size of 0 means everything from offset to the end, e.g. length 10, offset 3 gives
            // 7 items, so an empty result can't be asked for this way.
            if (size == 0)
                size = array.Length - offset;

            T[] result = new T[size];
            Array.Copy(array, offset, result, 0, size);
            return result;
        }
        /// <summary>
        /// Will return map like this:  frameName1|frameName2|..|frameNameN from the call stack
        /// </summary>
        /// <returns></returns>
        public static string StackToString(string separator = "|")
        {
            var st = new StackTrace(true);
            var stackFrames = st.GetFrames();
            if (stackFrames != null && stackFrames.Length > 1)
            {
                IList<string> frameNames = new List<string>();

                // Loop excluding the current method [0] and main method (bottom frame of call stack)
                int end;
                // end is the first frame without file information; it and the frames below it are
                // dropped along with frame 0.
                for (end = 0; end < stackFrames.Length; end++)
                {
                    if (stackFrames[end].GetFileName() == null)
                        break;
                }
                for (int i = 1; i < end; i++)
                {
                    StackFrame frame = stackFrames[i];
                    frameNames.Add(stackFrameToString(frame));
                }

                return string.Join(separator, frameNames);
            }
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            // Frame 1 is the caller; NoInlining keeps this method as its own frame 0.
            var st = new StackTrace();
            var sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }

        public static bool EnumHasValue<T>(T value)
        {
            // Only declared members match, so a combination of flag values that is not itself a
            // member gives false.
            return Enum.GetValues(typeof(T)).OfType<T>().Contains(value);
        }

        public static bool ContainsArgument(this string[] args, string value)
        {
            // Case-insensitive with invariant culture; null args gives false.
            return args != null && args.FirstOrDefault(arg => arg.Equals(value,StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        public static bool TablesContentEquals(DataTable table1, DataTable table2)
        {
            // The same reference, including two nulls, counts as equal.
            if (table1 == table2)
                return true;

            if (table1.Columns.Count != table2.Columns.Count)
                return false;

            for (int iCol = 0; iCol < table1.Columns.Count; iCol++)
            {
                var column1 = table1.Columns[iCol];
                var column2 = table2.Columns[iCol];
                // Columns must match by position, with case-sensitive names and the same type.
                if (column1.ColumnName != column2.ColumnName)
                    return false;

                if (column1.DataType != column2.DataType)
                    return false;
            }

            if (table1.Rows.Count != table2.Rows.Count)
                return false;

            for (int iRow = 0; iRow < table1.Rows.Count; iRow++)
            {
                var row1 = table1.Rows[iRow];
                var row2 = table2.Rows[iRow];
                for (int iCol = 0; iCol < table1.Columns.Count; iCol++)
                {
                    // Cells are compared with Equals on their boxed values, row by row, so row
                    // order matters.
                    if (!row1[iCol].Equals(row2[iCol]))
                        return false;
                }
            }

            return true;
        }

        public static string TableToString(DataTable table)
        {
            StringBuilder sb = new StringBuilder();
            // Rows are joined with "||" and cells with "|": a 2x2 table gives "a|b||c|d", an empty
            // table an empty string.
            for (int iRow = 0; iRow < table.Rows.Count; iRow++)
            {
                if (iRow != 0)
                    sb.Append("||");

                for (int iCol = 0; iCol < table.Columns.Count; iCol++)
                {
                    if (iCol != 0)
                        sb.Append("|");

                    sb.Append(table.Rows[iRow][iCol]);
                }
            }

            return sb.ToString();
        }

        public static string InnermostExceptionMessage(this Exception ex)
        {
            // Recurses down the InnerException chain and returns the message of the last
            // exception in it.
            var inner = ex.InnerException;
            if (inner == null)
                return ex.Message;
            else
                return inner.InnermostExceptionMessage();
        }

        #region helper methods
        private static string stackFrameToString(StackFrame frame)
        {
            string functionName = "";
            // With no ReflectedType the name starts with the dot; output looks like
            // "Namespace.Type.Method:line", with 0 when no line is known.
            var reflectedType = frame.GetMethod().ReflectedType;
            if (reflectedType != null)
                functionName = reflectedType.FullName;
            functionName += ".";
            functionName += frame.GetMethod().Name;

            return string.Format("{0}:{1}", functionName, frame.GetFileLineNumber());
        }
        #endregion
    }
}
