using System;

namespace ACPlus.GUI
{
    /// <summary>
    /// A container that's split into specified horizontal splits.
    /// </summary>
    internal class HorizontalSplit : Container
    {
        Container[] _contents;
        double[] _percentages;
        int _fixedTotal;

        /// <summary>
        /// Creates a new horizontal split using the specified bounds and percentages.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <param name="percentages">A list of percentages (out of 1) of the width of this container to use for the splits.</param>
        public HorizontalSplit(string name, int left, int top, int right, int bottom, params double[] percentages)
            : base(name, left, top, right, bottom)
        {
            if (percentages.Length < 1)
            {
                throw new ArgumentException("Must have at least one split");
            }
            double totalSplit = 0.0;
            for (int i = 0; i < percentages.Length; i++)
            {
                if (percentages[i] == 0)
                {
                    // A zero split is rejected because it would be neither a weight nor a fixed
                    // width.
                    throw new ArgumentException("Cannot have a split with 0 width.");
                }
                if (percentages[i] > 0)
                {
                    totalSplit += percentages[i];
                }
            }

            _contents = new Container[percentages.Length];
            _percentages = new double[percentages.Length];

            for (int i = 0; i < percentages.Length; i++)
            {
                // Positive values are weights normalized over the positive total. Negative values
                // are fixed pixel widths and stay negative. For example, (0.5, 1.5, -40) gives 0.25,
                // 0.75 and a fixed 40 px.
                if (percentages[i] > 0)
                    _percentages[i] = percentages[i] / totalSplit;
                else
                {
                    _percentages[i] = Math.Round(percentages[i], 0);
                    _fixedTotal -= (int)_percentages[i];
                }
                _contents[i] = new Container(name + "_" + i.ToString(), 0, 0, 0, 0);
                // base.Add is called directly because this class's Add override always throws. The
                // children are fixed once constructed.
                base.Add(_contents[i]);
            }
        }

        /// <summary>
        /// Adding elements directly to the container is not allowed.  Instead, use the indexer to obtain
        /// a child container and add elements to that.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="toAdd"></param>
        /// <returns></returns>
        public override T Add<T>(T toAdd)
        {
            throw new OperationCanceledException("Cannot add directly to a HorizontalSplit container.");
        }

        /// <summary>
        /// Individual children may not be removed from a HorizontalSplit container.
        /// </summary>
        /// <param name="toRemove"></param>
        public override void Remove(Element toRemove)
        {
            throw new OperationCanceledException("Cannot remove an element from a HorizontalSplit container directly.");
        }

        protected override void RecalculatePosition()
        {
            base.RecalculatePosition();
            if (_contents.Length == 1)
            {
                _contents[0].Left = 0;
                _contents[0].Right = 0;
                return;
            }
            int splitLeft = 0;
            // Weights share the width left after fixed splits. With a width of 240 and the example
            // above, 200 px is split into 50 and 150, then 40 px follows.
            int fractional = Position.Width - _fixedTotal;
            for (int split = 0; split < _contents.Length; split++)
            {
                _contents[split].Left = splitLeft;
                // Positive values are fractions, so a lone weight of 1 takes all the width left;
                // negative values are pixel widths.
                if (_percentages[split] > 0)
                    splitLeft += (int)Math.Round((fractional * _percentages[split]), 0);
                else
                    splitLeft -= (int)_percentages[split];
                // The last split gets Right = 0, so it reaches the edge and absorbs any rounding.
                _contents[split].Right = split == _contents.Length - 1 ? 0 : splitLeft;
            }
        }

        /// <summary>
        /// Gets a container that holds the child split at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>The <see cref="Container"/> at the specified index, or null if not valid.</returns>
        public Container this[int index]
        {
            get 
            {
                if (index < 0 || index >= _contents.Length)
                {
                    return null;
                }
                return _contents[index];
            }
        }

        /// <summary>
        /// Sets the splits to new values.
        /// </summary>
        /// <param name="splits"></param>
        public void SetSplit(params double[] splits)
        {
            if (splits.Length != _percentages.Length)
            {
                throw new ArgumentException("Can't modify number of splits.", "splits");
            }
            // Normalized as the constructor does: weights over the positive total, negative values
            // as fixed pixel widths.
            double totalSplit = 0.0;
            foreach (double split in splits)
                if (split > 0) totalSplit += split;
            _percentages = new double[splits.Length];
            _fixedTotal = 0;
            for (int i = 0; i < splits.Length; i++)
            {
                _percentages[i] = splits[i] > 0 ? splits[i] / totalSplit : Math.Round(splits[i], 0);
                if (splits[i] < 0) _fixedTotal -= (int)_percentages[i];
            }
            // Sets Invalid so the layout can be recalculated with the new values.
            Invalid = true;
        }
    }
}
