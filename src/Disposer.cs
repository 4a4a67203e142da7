/*
 * Disposes a variable through a reference and resets it to its default value, returning whether
 * that happened.
 */
using System;

namespace Solrovia.Utilities
{
    public static class Disposer
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#",
        Justification = "This class isn't used much, and not willing to change design.")]        
        public static bool DisposeAndSetToNull<T>(ref T obj, bool rethrowException)
        {
            // A null or non-disposable value gives false and is left as it is.
            var disposable = obj as IDisposable;

            if (disposable != null)
            {
                try
                {
                    disposable.Dispose();
                    obj = default(T);
                    return true;
                }
                catch
                {
                    // If Dispose threw, obj keeps its value; the exception is rethrown only on
                    // request, else the method falls through to false.
                    if (rethrowException)
                        throw;
                }
            }

            return false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#",
        Justification = "This class isn't used much, and not willing to change design.")]        
        public static bool DisposeAndSetToNull<T>(ref T obj)
        {
            // Any exception from Dispose is swallowed.
            return DisposeAndSetToNull(ref obj, false);
        }
    }
}
