/*
 * Turns progress from several sub-steps into one overall percentage passed to a handler. Each
 * child made by Get maps its own reports onto a slice of the parent's range and raises the
 * parent's ProgressChanged event. The parent's OnProgressChanged then forwards the mapped value to
 * the parent's handler. Count must be set before the first parameterless Get, because the slice
 * width is derived from it.
 */
using Interfaces.Core;
using System;

namespace Core
{
    public class CumulatedProgress : ICumulatedProgress
    {
        private Action<int> _handler;
        private int _index;

        public CumulatedProgress(Action<int> handler)
        {
            _handler = handler;
            ProgressChanged += OnProgressChanged;
        }

        public CumulatedProgress(int count, Action<int> handler)
        {
            Count = count;
            _handler = handler;
            ProgressChanged += OnProgressChanged;
        }

        public event EventHandler<int> ProgressChanged;

        public int Count { get; set; }

        /// <summary>
        /// Integer division sets the width of each slice. Count 4 gives 25. Count 3 gives 33, so
        /// the last slice ends at 99, not 100. A Count of 0, which is the default after the
        /// one-argument constructor, makes this throw DivideByZeroException, and a Count above 100
        /// gives slices of width 0.
        /// </summary>
        private int Fraction => 100 / Count;

        public void Report(int value)
        {
            ProgressChanged?.Invoke(this, value);
        }

        public IProgress<int> Get()
        {
            // Each call hands out the next slice and advances _index. With Count 4, the first call
            // covers 0–25 and the second covers 25–50. Calls beyond Count yield slices above 100.
            var index = _index;
            var cumulatedProgress = Get(index * Fraction, (index + 1) * Fraction);
            _index++;
            return cumulatedProgress;
        }

        /// <summary>
        /// The child holds no reference to the parent except through this closure. A child report p
        /// runs through Map and is raised as the parent's event, so it reaches the parent's
        /// handler.
        /// </summary>
        public ICumulatedProgress Get(int minVal, int maxVal)
        {
            Action<int> handler = p =>
            {
                ProgressChanged?.Invoke(this, Map(p, minVal, maxVal));
            };
            return new CumulatedProgress(handler);
        }
        
        private int Map(int value, int minVal, int maxVal)
        {
            // Scales a 0–100 value into the range and truncates the result. With value 50, minVal
            // 25 and maxVal 50: 50 * 0.25 + 25 = 37.5, which becomes 37.
            return (int) ((value * ((maxVal - minVal) / 100.0)) + minVal);
        }

        private void OnProgressChanged(object obj, int value)
        {
            _handler.Invoke(value);
        }

        /// <summary>
        /// After this, ProgressChanged may be null, and a child's reports are then ignored.
        /// </summary>
        public void Dispose()
        {
            ProgressChanged -= OnProgressChanged;
        }
    }
}
