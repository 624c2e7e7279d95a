using System.Windows;

namespace Holders
{
    /// <summary>
    /// Linear: the value moves at an even pace.
    /// </summary>
    public sealed class DefaultEasingFunction : AnimationEasingBase
    {
        protected override double EaseInCore(double normalizedTime)
        {
            return normalizedTime;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new DefaultEasingFunction();
        }
    }
}
