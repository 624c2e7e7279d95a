using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Common.Animations
{
    /// <summary>
    /// Entry points of StoryboardBuilder: target is the animated element, owner the element that
    /// begins the storyboard.
    /// </summary>
    public static class AnimationApplier
    {
        public static StoryboardBuilder Create(FrameworkElement target, FrameworkElement owner, FrameworkTemplate template, bool isControllable, HandoffBehavior handoff, EventHandler completed)
        {
            return new StoryboardBuilder(target, owner, template, isControllable, handoff, completed);
        }

        public static StoryboardBuilder BeginStoryboard(this FrameworkElement target, FrameworkElement owner, FrameworkTemplate template = null, bool isControllable = false, HandoffBehavior handoff = HandoffBehavior.SnapshotAndReplace, EventHandler completed = null)
        {
            return Create(target, owner, template, isControllable, handoff, completed);
        }

        public static StoryboardBuilder CreateStoryboard(this FrameworkElement target, FrameworkElement owner)
        {
            return Create(target, owner, null, false, HandoffBehavior.SnapshotAndReplace, null);
        }
    }
}
