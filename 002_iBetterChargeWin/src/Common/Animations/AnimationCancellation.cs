using System.Threading;

namespace Common.Animations
{
    /// <summary>
    /// Stands for one running animation. A new one is running until Reset; a request made while it
    /// runs (SetNewValue) is refused through Value and cancels it, and WaitingRemove blocks until
    /// Reset.
    /// </summary>
    public sealed class AnimationCancellation
    {
        private readonly ManualResetEvent m_Finished = new ManualResetEvent(false);

        /// <summary>
        /// True when the last SetNewValue came while no animation was running.
        /// </summary>
        public bool Value { get; private set; }

        public bool IsCanceled { get; private set; }

        public void SetNewValue()
        {
            this.Value = this.m_Finished.WaitOne(0);
            this.IsCanceled = !this.Value;
        }

        public void Reset()
        {
            this.IsCanceled = false;
            this.m_Finished.Set();
        }

        public void WaitingRemove()
        {
            this.m_Finished.WaitOne();
        }
    }
}
