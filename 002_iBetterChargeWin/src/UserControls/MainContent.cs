/*
 * Switches the shown tab panel in two animated steps: the old panel's snapshot element fades and
 * slides out, then the new one fades and slides in from the other side. A request made during an
 * animation is queued in tabsToChange and replayed on the UI thread by ApplyPendingTab, which
 * keeps only the latest. The shared AnimationCancellation object decides whether the second step
 * animates or snaps into place.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using Common.UI.Controls;
using iBetterChargeWin;
using Common.Animations;

namespace iBetterChargeWin.UserControls
{
	/// <summary>
	/// Interaction logic for MainContent.xaml
	/// </summary>
	public sealed partial class MainContent : Grid
	{
		/// <summary>
		/// Length in milliseconds of each fade-and-slide step.
		/// </summary>
		private const int DURATION = 200;

		/// <summary>
		/// Animation member
		/// </summary>
		private IEasingFunction easeFunction = new QuarticEase() { EasingMode = EasingMode.EaseOut };
		/// <summary>
		/// Horize offset value for animation
		/// </summary>
		private int offset = -30;
		/// <summary>
		/// Tabs waiting to be shown
		/// </summary>
		private List<TabsEnum> tabsToChange = new List<TabsEnum>();
		/// <summary>
		/// Animation cancelation value
		/// </summary>
		private AnimationCancellation animationCancelationObj = new AnimationCancellation();

		public MainContent()
		{
			InitializeComponent();

			animationCancelationObj.Reset();
			// The first switch shows General coming from Null, so the hide step lasts only 10 ms.
			ChangeTab(TabsEnum.Null, TabsEnum.General);
		}

		public TabsEnum CurrentTab { get; set; }

		public void ChangeTab(TabsEnum oldTab, TabsEnum newTab)
		{
			animationCancelationObj.SetNewValue();

			// Value is false while an earlier switch is still animating.
			if (!animationCancelationObj.Value)
			{
				tabsToChange.Add(newTab);

				// The wait runs on a pool thread so the UI thread stays free to finish the running
				// animation; the lambda reads the animationCancelationObj field when it runs, not
				// when it is queued.
				ThreadPool.QueueUserWorkItem((data) =>
					{
						animationCancelationObj.WaitingRemove();
						// Invoke returns to the UI thread because ApplyPendingTab and ChangeTab
						// touch UI elements and the shared list.
						this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(ApplyPendingTab));
					});
				return;
			}

			// Each switch gets a new object, and the Completed handlers below read the field, so
			// they see whichever object is current when they fire.
			animationCancelationObj = new AnimationCancellation();
			CurrentTab = newTab;
			RenderSnapshotElement oldSnapshotControl = null, newSnapshotControl = null;
			switch (oldTab)
			{
				case TabsEnum.Null:
					oldSnapshotControl = nullPanelSnapshoter;
					break;
				case TabsEnum.General:
					oldSnapshotControl = generalPanelSnapshoter;
					break;
				case TabsEnum.Settings:
					oldSnapshotControl = settingsPanelSnapshoter;
					break;
				case TabsEnum.Ignored:
					oldSnapshotControl = ignoredPanelSnapshoter;
					break;
				default:
					break;
			}

			switch (newTab)
			{
				case TabsEnum.Null:
					newSnapshotControl = nullPanelSnapshoter;
					break;
				case TabsEnum.General:
					newSnapshotControl = generalPanelSnapshoter;
					break;
				case TabsEnum.Settings:
					newSnapshotControl = settingsPanelSnapshoter;
					break;
				case TabsEnum.Ignored:
					newSnapshotControl = ignoredPanelSnapshoter;
					break;
				default:
					break;
			}

			// Moving to a higher tab value sends the old panel to -30 while the new one starts at
			// +30 and moves to 0; a lower value mirrors this. This depends on the declaration
			// order of TabsEnum.
			int newOffset = offset;
			if (newTab < oldTab)
			{
				newOffset = -offset;
			}

			oldSnapshotControl.IsSnapshot = true;
			// Coming from Null, the hide step takes 10 ms instead of DURATION, so the first panel
			// appears almost at once.
			Storyboard hideStoryboard = CreateStoryboard(oldSnapshotControl, oldTab != TabsEnum.Null ? DURATION : 10, 0.0, newOffset);
			hideStoryboard.Completed += (sender, e) =>
				{
					oldSnapshotControl.Visibility = Visibility.Collapsed;
					oldSnapshotControl.IsSnapshot = false;

					// When canceled, the new panel is put straight into its final state with no
					// second animation.
					if (animationCancelationObj.IsCanceled)
					{
						newSnapshotControl.Opacity = 1.0;
						GetTranslateTransform(newSnapshotControl).X = 0.0;
						newSnapshotControl.IsSnapshot = false;
						newSnapshotControl.Visibility = Visibility.Visible;
						animationCancelationObj.Reset();
						return;
					}

					newSnapshotControl.IsSnapshot = true;
					newSnapshotControl.Opacity = 0.0;
					newSnapshotControl.Visibility = Visibility.Visible;
					GetTranslateTransform(newSnapshotControl).X = -newOffset;
					if (newSnapshotControl is IAnimatableElement)
					{
						// Elements that animate themselves have their offset cleared at Render
						// priority and then run their own appear animation, which is told whether
						// this is the first show.
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
						{
							GetTranslateTransform(newSnapshotControl).X = 0.0;
							((IAnimatableElement)newSnapshotControl).AnimateAppear(oldTab == TabsEnum.Null);
						}));
						return;
					}

					Storyboard showStoryboard = CreateStoryboard(newSnapshotControl, DURATION, 1.0, 0.0);
					showStoryboard.Completed += (s, args) =>
						{
							newSnapshotControl.IsSnapshot = false;
							// Reset runs only after the show step finishes, which marks the switch
							// as done.
							animationCancelationObj.Reset();
						};
					// SnapshotAndReplace starts from the current animated values and replaces any
					// running animation on the same properties.
					showStoryboard.Begin(this, HandoffBehavior.SnapshotAndReplace);
				};
			hideStoryboard.Begin(this, HandoffBehavior.SnapshotAndReplace);
		}

		public void AnimateAppear(TabsEnum tab)
		{
		}

		public void AnimateDisppear(TabsEnum tab)
		{
		}
		public bool AnimateOnlyChild()
		{
			return true;
		}

		private void DevicesPanel_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Passes General as the old tab whatever CurrentTab is.
			ChangeTab(TabsEnum.General, TabsEnum.Ignored);
		}

		/// <summary>
		/// Builds a storyboard that fades the element and slides it horizontally
		/// </summary>
		private Storyboard CreateStoryboard(FrameworkElement target, int duration, double opacityTo, double offsetTo)
		{
			// This call comes first so the RenderTransform property path used by the offset
			// animation resolves to a TranslateTransform.
			TranslateTransform transform = GetTranslateTransform(target);

			DoubleAnimation opacityAnimation = new DoubleAnimation()
				{
					To = opacityTo,
					Duration = new Duration(TimeSpan.FromMilliseconds(duration)),
					EasingFunction = easeFunction,
					FillBehavior = FillBehavior.Stop
				};
			// FillBehavior.Stop drops the animated value at the end, so the final value is stored
			// as a local value here; without it the opacity would jump back.
			opacityAnimation.Completed += (sender, e) => target.Opacity = opacityTo;
			Storyboard.SetTarget(opacityAnimation, target);
			Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

			DoubleAnimation offsetAnimation = new DoubleAnimation()
				{
					To = offsetTo,
					Duration = new Duration(TimeSpan.FromMilliseconds(duration)),
					EasingFunction = easeFunction,
					FillBehavior = FillBehavior.Stop
				};
			offsetAnimation.Completed += (sender, e) => transform.X = offsetTo;
			Storyboard.SetTarget(offsetAnimation, target);
			Storyboard.SetTargetProperty(offsetAnimation, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));

			Storyboard storyboard = new Storyboard();
			storyboard.Children.Add(opacityAnimation);
			storyboard.Children.Add(offsetAnimation);
			return storyboard;
		}

		private static TranslateTransform GetTranslateTransform(FrameworkElement element)
		{
			// Any other kind of RenderTransform is replaced by a new TranslateTransform, and its
			// effect is lost.
			TranslateTransform transform = element.RenderTransform as TranslateTransform;
			if (transform == null)
			{
				transform = new TranslateTransform();
				element.RenderTransform = transform;
			}

			return transform;
		}

		private void ApplyPendingTab()
		{
			if (tabsToChange.Count > 0)
			{
				// Only the most recent request is used; earlier queued ones are dropped.
				TabsEnum newTab = tabsToChange[tabsToChange.Count - 1];
				tabsToChange.Clear();

				// Skips a switch to the tab that is already shown.
				if (CurrentTab != newTab)
				{
					ChangeTab(CurrentTab, newTab);
				}
			}
		}
	}
}
