// Stand-in for ComponentOne's WPF FlexGrid (deferred notifications), written from this code's calls; not the maker's code.
using System;

namespace C1.WPF.FlexGrid.Util.Collections
{
    /// <summary>Runs its action once, when disposed.</summary>
    internal sealed class DeferToken : IDisposable
    {
        private Action _onDispose;

        public DeferToken(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            Action a = _onDispose;
            _onDispose = null;
            a?.Invoke();
        }
    }
}
