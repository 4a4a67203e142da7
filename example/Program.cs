// Runs each job of Solrovia.Utilities on small input of its own and prints what the calls returned.
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Solrovia.Utilities;

// The hex text becomes bytes B3 40 FF. Find of the pair 40 FF reports index 1, and the hex string
// comes back in upper case as B340FF.
byte[] bytes = ByteArrayExtensions.ToByteArray("B340FF");
Console.WriteLine($"1. ToByteArray(\"B340FF\").ToHexString() = {bytes.ToHexString()}, AreContentsEqual = {bytes.AreContentsEqual(new byte[] { 0xB3, 0x40, 0xFF })}, Find(40 FF) = {bytes.Find(new byte[] { 0x40, 0xFF })}");

var field = new byte[2];
// Bit offsets count from the most significant bit. 13 is 001101, written at bits 4 to 9, so byte 0
// becomes 0000 0011 and byte 1 becomes 0100 0000, printed as 0340.
BinConverter.UintToBits(13, field, 0, 4, 6);
Console.WriteLine($"2. UintToBits(13, offset 4, 6 bits) = {field.ToHexString()}, BitsToUint back = {BinConverter.BitsToUint(field, 0, 4, 6)}");
// Byte 1, offset 4, five bits would need bits 12 to 16 of a 16-bit array, one bit past its end, so
// the call throws an ArgumentException.
try { BinConverter.BitsToUint(field, 1, 4, 5); }
catch (ArgumentException e) { Console.WriteLine($"   BitsToUint(byte 1, offset 4, 5 bits) of 2 bytes is caught: {e.GetType().Name}"); }

// ToHex(bytes, 1, 2) starts at index 1 and takes two bytes, giving 40FF. ToBin(bytes, 2) runs from
// index 2 to the end, giving 11111111. ToBinExact reads the same six bits written above, 001101.
Console.WriteLine($"3. ToHex(10) = {HexBinFormatter.ToHex(10)}, ToBin(5) = {HexBinFormatter.ToBin(5)}, ToHex(bytes, 1, 2) = {HexBinFormatter.ToHex(bytes, 1, 2)}, ToBin(bytes, 2) = {HexBinFormatter.ToBin(bytes, 2)}, ToBinExact(6 bits) = {HexBinFormatter.ToBinExact(field, 0, 4, 6)}");

// Each run gets a fresh temporary folder, which is deleted with all it holds at the end.
string folder = Directory.CreateTempSubdirectory("solrovia-example").FullName;
string[] files = { Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt") };
foreach (var file in files) File.WriteAllText(file, "contents of " + Path.GetFileName(file));
string zipPath = Path.Combine(folder, "files.zip");
// ShowProgress and CloseProgress bracket the zip call, and the archiver reports progress through
// Pulse in between.
var progress = new ConsoleProgress();
progress.ShowProgress();
CompressionTools.CreateZipArchive(zipPath, files, progress);
progress.CloseProgress();
// ZipFile.OpenRead lists the entries that were written, here named after the two source files.
using (var zip = ZipFile.OpenRead(zipPath))
    Console.WriteLine($"4. CreateZipArchive wrote {zipPath} with entries {string.Join(", ", zip.Entries.Select(e => e.FullName))}");

// Two hundred equal bytes compress to far fewer, and Decompress restores the full 200.
var packet = GZipCompressor.Compress(Encoding.UTF8.GetBytes(new string('z', 200)));
Console.WriteLine($"5. GZip Compress of 200 bytes = {packet.Data.Length} bytes, Decompress = {GZipCompressor.Decompress(packet).Length} bytes");

int runs = 0;
// The second Dispose does not run the action again, so runs ends at 1.
var action = new DisposableAction(() => runs++);
action.Dispose(); action.Dispose();
// MemoryStream is disposable, so DisposeAndSetToNull disposes it, returns true and leaves the
// variable null.
IDisposable disposable = new MemoryStream();
Console.WriteLine($"6. DisposableAction disposed twice ran {runs} time(s); DisposeAndSetToNull = {Disposer.DisposeAndSetToNull(ref disposable, true)}, left null = {disposable == null}");

var profiler = new Profiler();
Thread.Sleep(20);
// Accumulate adds the interval since the last mark under the id sleep, so Elapsed printed right
// after shows only the time since that call.
profiler.Accumulate("sleep");
Console.WriteLine($"7. Profiler Elapsed = {profiler.Elapsed()} ms, Accumulated = {profiler.Accumulated()}");

var profiler2 = new Profiler2();
// Each Measure scope counts one measurement under its id, so two scopes give a count of 2 for
// sleep.
using (profiler2.Measure("sleep")) Thread.Sleep(10);
using (profiler2.Measure("sleep")) Thread.Sleep(10);
Console.WriteLine($"8. Profiler2 Result = {profiler2.Result("sleep")}, TotalCount = {profiler2.TotalCount}, Accumulated = {profiler2.Accumulated}");

var queue = new QueueAndStack<string>(3);
// With capacity 3, adding d drops the oldest item a, leaving b, c, d. EnqueueAtStart then puts x
// at the head and drops d from the tail, giving x, b, c.
foreach (var s in new[] { "a", "b", "c", "d" }) queue.EnqueueAtEnd(s);
queue.EnqueueAtStart("x");
queue.TryPeek(out string head);
Console.WriteLine($"9. QueueAndStack(3) after EnqueueAtEnd a,b,c,d and EnqueueAtStart x: [{string.Join(", ", queue)}], Count = {queue.Count}, TryPeek = {head}");

// The prefix becomes part of the snap file name, which is matched below as snap-*-example-*.txt.
Snapper.Prefix = "example";
Snapper.Snap(Snapper.LoggingLevel.Info, "hello {0}\n", 1);
// Inside the Enable(false) scope Snap writes nothing, and disposing the scope turns writing back
// on.
using (Snapper.Enable(false)) Snapper.Snap(Snapper.LoggingLevel.Info, "not written\n");
// Path.Combine returns its second argument when that argument is rooted, as c:\tmp is on Windows.
// The newest matching file is the one just written.
string snapFile = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, @"c:\tmp"), "snap-*-example-*.txt").OrderBy(File.GetLastWriteTimeUtc).Last();
Console.WriteLine($"10. Snap wrote {snapFile}:\n    {File.ReadAllText(snapFile).TrimEnd()}");

// Once a SynchronizationContext is set, Snap passes its text to the logger given to SetLogger.
SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
Snapper.SetLogger((level, message) => Console.WriteLine($"11. SetLogger's logger got {level}: {message}"));
// A part with no newline is held back and joined with the next part, so the logger gets one
// message: two parts, one line.
Snapper.Snap(Snapper.LoggingLevel.Warning, "two parts, ");
Snapper.Snap(Snapper.LoggingLevel.Warning, "one line\n");

var table = new DataTable();
table.Columns.Add("name"); table.Columns.Add("size", typeof(int));
table.Rows.Add("a", 1); table.Rows.Add("b", 2);
// SubArray(1) keeps the bytes from index 1 on, so B3 40 FF gives 40FF.
Console.WriteLine($"12. AggregateHashCodeFor(null) = {Utilities.AggregateHashCodeFor((object)null)}, IsUnitTestRunning = {Utilities.IsUnitTestRunning()}, SubArray = {bytes.SubArray(1).ToHexString()}, GetCurrentMethod = {Utilities.GetCurrentMethod()}");
Console.WriteLine($"    StackToString = {Utilities.StackToString()}, EnumHasValue(Info) = {Utilities.EnumHasValue(Snapper.LoggingLevel.Info)}, ContainsArgument(-v) = {new[] { "-V" }.ContainsArgument("-v")}");
// A copy holds the same columns and rows in the same order, so TablesContentEquals is true.
// TableToString gives a|1||b|2, and InnermostExceptionMessage follows InnerException down to
// inner.
Console.WriteLine($"    TablesContentEquals(copy) = {Utilities.TablesContentEquals(table, table.Copy())}, TableToString = {Utilities.TableToString(table)}, InnermostExceptionMessage = {new Exception("outer", new Exception("inner")).InnermostExceptionMessage()}");

Directory.Delete(folder, true);

/// <summary>Prints progress to the console; it is never canceled.</summary>
class ConsoleProgress : IProgressMessage
{
    /// <summary>
    /// Pulse calls the getter to read the current count of zipped files and prints it.
    /// </summary>
    public void Pulse(Func<int> valueGetter) => Console.WriteLine($"   pulse: {valueGetter()} file(s) zipped");
    /// <summary>
    /// Canceled is always false.
    /// </summary>
    public bool Canceled => false;
    public void ShowProgress() => Console.WriteLine("   progress shown");
    public void CloseProgress() => Console.WriteLine("   progress closed");
}
