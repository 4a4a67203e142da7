/*
 * Reports progress through Pulse, exposes cancellation, and shows or closes a progress display.
 */
using System;

namespace Solrovia.Utilities
{
    public interface IProgressMessage
    {
        void Pulse(Func<int> valueGetter);
        bool Canceled { get; }
        void ShowProgress();
        void CloseProgress();
    }
}
