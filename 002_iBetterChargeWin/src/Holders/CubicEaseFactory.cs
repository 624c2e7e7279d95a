using System.Windows;

namespace Holders
{
    public sealed class CubicEaseFactory : AnimationEasingBase
    {
        protected override double EaseInCore(double normalizedTime)
        {
            return normalizedTime * normalizedTime * normalizedTime;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new CubicEaseFactory();
        }
    }
}
