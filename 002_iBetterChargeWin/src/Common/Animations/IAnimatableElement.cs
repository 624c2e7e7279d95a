/*
 * Contract for elements that animate in, optionally from the right, and animate out.
 */
namespace Common.Animations
{
    public interface IAnimatableElement
    {
        void AnimateAppear(bool fromRight = false);
        void AnimateDisppear();
    }
}
