using System;
using System.Collections.Generic;

namespace Brivizo
{
    /// <summary>
    /// Work that runs in steps: each step of <see cref="Start"/> does a share of it.
    /// </summary>
    public interface IResumable
    {
        /// <summary>
        /// Runs the work; every yield ends one step.
        /// </summary>
        IEnumerable<int> Start();

        /// <summary>
        /// How much is done, from 0 to 1.
        /// </summary>
        double Progress { get; }

        /// <summary>
        /// True once the work is done.
        /// </summary>
        bool Completed { get; }
    }

    /// <summary>
    /// Runs resumable work one step per <see cref="Tick"/>.
    /// </summary>
    public abstract class Resumable
    {
        readonly IResumable work;
        IEnumerator<int> steps;
        bool finished;

        /// <summary>
        /// Wraps the work.
        /// </summary>
        protected Resumable(IResumable work)
        {
            this.work = work;
        }

        /// <summary>
        /// Runs one step. Returns false once the work has ended, after raising the finish event.
        /// </summary>
        public bool Tick()
        {
            if (finished)
                return false;
            if (steps == null)
                steps = work.Start().GetEnumerator();
            if (steps.MoveNext())
                return true;
            finished = true;
            steps.Dispose();
            Finish();
            return false;
        }

        /// <summary>
        /// Called once when the work ends.
        /// </summary>
        protected abstract void Finish();
    }

    /// <summary>
    /// Runs a <typeparamref name="T"/> one step per <see cref="Resumable.Tick"/>.
    /// </summary>
    public class Resumable<T> : Resumable where T : IResumable
    {
        /// <summary>
        /// Wraps the work.
        /// </summary>
        public Resumable(T value)
            : base(value)
        {
            Value = value;
        }

        /// <summary>
        /// The work being run.
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// Raised once when the work ends.
        /// </summary>
        public event Action<Resumable<T>> OnFinish;

        /// <inheritdoc/>
        protected override void Finish()
        {
            OnFinish?.Invoke(this);
        }
    }
}
