using System.Windows.Media.Animation;

namespace Holders
{
    /// <summary>
    /// Base of the program's easing functions; EasingMode comes from EasingFunctionBase.
    /// </summary>
    public abstract class AnimationEasingBase : EasingFunctionBase
    {
    }
}
