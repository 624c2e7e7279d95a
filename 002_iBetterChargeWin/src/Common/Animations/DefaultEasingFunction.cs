using System.Windows;
using System.Windows.Media.Animation;

namespace Common.Animations
{
    /// <summary>
    /// Linear: the value moves at an even pace.
    /// </summary>
    public sealed class DefaultEasingFunction : EasingFunctionBase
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
