using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Common.Animations
{
    /// <summary>
    /// Builds one storyboard on one element. Each added animation starts at the current offset, so
    /// animations added one after another run side by side; Wait and Hold move the offset on. The
    /// storyboard begins at Start or any of its other names.
    /// </summary>
    public sealed class StoryboardBuilder
    {
        private readonly Storyboard m_Storyboard = new Storyboard();
        private readonly FrameworkElement m_Target;
        private readonly FrameworkElement m_Owner;
        private readonly FrameworkTemplate m_Template;
        private readonly bool m_IsControllable;
        private readonly HandoffBehavior m_Handoff;
        private TimeSpan m_Offset = TimeSpan.Zero;

        internal StoryboardBuilder(FrameworkElement target, FrameworkElement owner, FrameworkTemplate template, bool isControllable, HandoffBehavior handoff, EventHandler completed)
        {
            this.m_Target = target;
            this.m_Owner = owner;
            this.m_Template = template;
            this.m_IsControllable = isControllable;
            this.m_Handoff = handoff;
            if (completed != null)
                this.m_Storyboard.Completed += completed;
        }

        private StoryboardBuilder Add(AnimationTimeline animation, DependencyProperty property)
        {
            animation.BeginTime = this.m_Offset;
            Storyboard.SetTarget(animation, this.m_Target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            this.m_Storyboard.Children.Add(animation);
            return this;
        }

        /// <summary>
        /// Animates the opacity to the given value.
        /// </summary>
        public StoryboardBuilder AddDoubleAnimation(int duration, double opacity, IEasingFunction ease, FillBehavior fill)
        {
            return this.Add(new DoubleAnimation(opacity, TimeSpan.FromMilliseconds(duration)) { EasingFunction = ease, FillBehavior = fill }, UIElement.OpacityProperty);
        }

        public StoryboardBuilder FadeTo(int duration, double opacity, FillBehavior fill)
        {
            return this.AddDoubleAnimation(duration, opacity, null, fill);
        }

        public StoryboardBuilder FadeOut(int duration, double opacity)
        {
            return this.FadeTo(duration, opacity, FillBehavior.HoldEnd);
        }

        /// <summary>
        /// Animates the margin; a null side keeps its current value.
        /// </summary>
        public StoryboardBuilder Animate(Duration duration, double left, double? top, double? right, double? bottom, IEasingFunction ease, FillBehavior fill)
        {
            Thickness margin = this.m_Target.Margin;
            Thickness to = new Thickness(left, top ?? margin.Top, right ?? margin.Right, bottom ?? margin.Bottom);
            return this.Add(new ThicknessAnimation(to, duration) { EasingFunction = ease, FillBehavior = fill }, FrameworkElement.MarginProperty);
        }

        /// <summary>
        /// Animates the size; a negative width or height leaves that one alone.
        /// </summary>
        public StoryboardBuilder Animate(Duration duration, double width, double height, IEasingFunction ease, FillBehavior fill)
        {
            if (width >= 0)
                this.Add(new DoubleAnimation(double.IsNaN(this.m_Target.Width) ? this.m_Target.ActualWidth : this.m_Target.Width, width, duration) { EasingFunction = ease, FillBehavior = fill }, FrameworkElement.WidthProperty);
            if (height >= 0)
                this.Add(new DoubleAnimation(double.IsNaN(this.m_Target.Height) ? this.m_Target.ActualHeight : this.m_Target.Height, height, duration) { EasingFunction = ease, FillBehavior = fill }, FrameworkElement.HeightProperty);
            return this;
        }

        public StoryboardBuilder MarginTo(int duration, double left, double top, double right, double bottom, IEasingFunction ease, FillBehavior fill)
        {
            return this.Animate(new Duration(TimeSpan.FromMilliseconds(duration)), left, top, right, bottom, ease, fill);
        }

        public StoryboardBuilder AddTranslateYAnimation(int duration, double left, double top, double right, double bottom, IEasingFunction ease, FillBehavior fill)
        {
            return this.MarginTo(duration, left, top, right, bottom, ease, fill);
        }

        public StoryboardBuilder SlideAnimation(int duration, double left, double top, double right, double bottom)
        {
            return this.MarginTo(duration, left, top, right, bottom, null, FillBehavior.HoldEnd);
        }

        /// <summary>
        /// Animations added after this start the given time later.
        /// </summary>
        public StoryboardBuilder Wait(int duration, FillBehavior fill)
        {
            this.m_Offset += TimeSpan.FromMilliseconds(duration);
            this.m_Storyboard.FillBehavior = fill;
            return this;
        }

        public StoryboardBuilder Hold(int duration)
        {
            return this.Wait(duration, FillBehavior.HoldEnd);
        }

        /// <summary>
        /// Delays the whole storyboard, wherever it stands in the chain.
        /// </summary>
        public StoryboardBuilder BeginTime(int delay, FillBehavior fill)
        {
            this.m_Storyboard.BeginTime = TimeSpan.FromMilliseconds(delay);
            this.m_Storyboard.FillBehavior = fill;
            return this;
        }

        public Storyboard Start(EventHandler completed)
        {
            if (completed != null)
                this.m_Storyboard.Completed += completed;
            this.m_Storyboard.Begin(this.m_Owner, this.m_Template, this.m_Handoff, this.m_IsControllable);
            return this.m_Storyboard;
        }

        public Storyboard Play(EventHandler completed)
        {
            return this.Start(completed);
        }

        public Storyboard PlayOnce(EventHandler completed)
        {
            return this.Start(completed);
        }

        public Storyboard OnCompleted(EventHandler completed)
        {
            return this.Start(completed);
        }

        public Storyboard OnComplete(EventHandler completed)
        {
            return this.Start(completed);
        }
    }
}
