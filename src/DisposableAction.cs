/*
 * Wraps an action that runs on the first Dispose; later calls do nothing, as does a null action.
 */
using System;

namespace Solrovia.Utilities
{
    public sealed class DisposableAction : IDisposable
    {
        private System.Action action;

        /// <summary>
        /// Provide an action that will be executed once upon <see cref="Dispose"/>.
        /// </summary>
        public DisposableAction(System.Action action)
        {
            this.action = action;
        }
        /// <summary>
        /// Will invoke the action provided in the constructor (once only).
        /// </summary>
        public void Dispose()
        {
            if (this.action != null)
            {
                // The field is cleared only after the action returns, so if it throws, a later
                // Dispose runs it again.
                this.action();
                this.action = null;
            }
        }
    }
}
