/*
 * Declares a disposable int progress reporter that raises change events and can hand out child
 * reporters for a given minimum and maximum.
 */
using System;

namespace Interfaces.Core
{
    public interface ICumulatedProgress : IProgress<int>, IDisposable
    {
        event EventHandler<int> ProgressChanged;
        int Count { get; set; }

        /// <summary>
        /// The range overload returns another ICumulatedProgress, so it can be split again, while
        /// the parameterless Get returns a plain IProgress&lt;int&gt;.
        /// </summary>
        ICumulatedProgress Get(int minVal, int maxVal);
        IProgress<int> Get();
    }
}
