/*
 * Runs looping spin-and-jump and side-to-side animations, and one-off button colour fades, on MAUI
 * elements. The looping ones are committed on the page at the top of the main page's navigation
 * stack under a caller-chosen name. The matching end method must use the same name while that same
 * page is still on top: it aborts until the page reports the animation stopped, then eases the
 * element back with 250 ms tweens. Colour fades run on the button itself and report completion
 * through a task.
 */
namespace Core.Classes
{
    public static class ZenAnimation
    {
        /// <summary>
        /// Rate is milliseconds per frame, so 16 gives about 60 fps. With the default 1200 ms, the
        /// element rises to peakOfJump in the first 240 ms and bounces down over the remaining 960
        /// ms while turning a full 360 degrees. When repeat is true, each loop restarts at 0
        /// degrees, which looks the same as 360.
        /// </summary>
        public static void BeginSpinAndJumpAnimation(VisualElement objectToAnimate, string animationName,
                                                     uint animationLength = 1200, uint animationRate = 16,
                                                     double peakOfJump = -50, bool clockwise = true, bool repeat = true)
        {
            var length = animationLength; // Length of the full animation in milliseconds
            var rate = animationRate; // 60fps
            var spinSegment = clockwise ? 360 : -360; // Full spin in degrees
            var jumpSegment = peakOfJump; // Negative for upward movement
            var defaultPosition = 0.0;

            var animation = new Microsoft.Maui.Controls.Animation();

            // Rotation: one full spin in the chosen direction
            animation.Add(0, 1, new Microsoft.Maui.Controls.Animation(v => objectToAnimate.Rotation = v, defaultPosition, spinSegment, easing: Easing.SinInOut));

            // Jump: rise in the first 20% of the animation, then bounce back down to resting position over the remaining 80%
            animation.Add(0, 0.2, new Microsoft.Maui.Controls.Animation(v => objectToAnimate.TranslationY = v, defaultPosition, jumpSegment, easing: Easing.Linear));
            animation.Add(0.2, 1, new Microsoft.Maui.Controls.Animation(v => objectToAnimate.TranslationY = v, jumpSegment, defaultPosition, easing: Easing.BounceOut));

            animation.Commit(Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last(), animationName, rate, length,
            easing: null,
            finished: null,
            repeat: () => repeat);
        }

        public static async Task EndSpinAndJumpAnimation(VisualElement objectToEndAnimation, string animationName)
        {
            try
            {
                // Abort is repeated until AnimationIsRunning on the top page turns false; any
                // exception from reaching the page is swallowed so the reset below still runs.
                do
                {
                    Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last().AbortAnimation(animationName);
                }
                while (Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last().AnimationIsRunning(animationName));
                //Ensures animation has really been stopped before continuing to rotate back.
            }
            catch (Exception)
            {
                
            }
        
            // RotateTo(360) turns from the current angle, so an element stopped at 90 degrees
            // turns 270 more, while an anticlockwise run stopped at -90 turns 450. Rotation is
            // left at 360, not 0.
            await Task.WhenAll(
                objectToEndAnimation.RotateTo(360, 250, Easing.SinInOut),
                objectToEndAnimation.TranslateTo(0, 0, 250)
            );
        }

        public static Task<bool> ChangeButtonBackgroundColorTo(Button button, Color newColor, uint length = 250,
                                                              Easing easing = null)
        {
            var source = Task.FromResult(false);

            // If a fade is already running under this name, the call returns false at once, so
            // overlapping requests are dropped rather than queued.
            if (button.AnimationIsRunning("ChangeButtonBackgroundColorTo"))
                return source;

            Color fromColor = button.BackgroundColor;

            // With no current colour there is nothing to blend from, so the new colour is set
            // directly and the result is false.
            if (fromColor is null)
            {
                button.BackgroundColor = newColor;
                return source;
            }

            try
            {
                // Each RGBA channel is interpolated linearly by t: going from red (1,0,0,1) to
                // blue (0,0,1,1), t = 0.5 gives (0.5,0,0.5,1).
                var transform = new Func<Double, Color>((t) =>
                                Microsoft.Maui.Graphics.Color.FromRgba(fromColor.Red + t * (newColor.Red - fromColor.Red),
                                                                       fromColor.Green + t * (newColor.Green - fromColor.Green),
                                                                       fromColor.Blue + t * (newColor.Blue - fromColor.Blue),
                                                                       fromColor.Alpha + t * (newColor.Alpha - fromColor.Alpha)));

                source = ButtonColorAnimation(button, "ChangeButtonBackgroundColorTo", transform, length, easing);
            }
            catch (Exception)
            {
                // On failure the final colour is applied without animation and the result stays
                // false.
                button.BackgroundColor = newColor;
            }

            return source;
        }

        /// <summary>
        /// The returned task completes with the flag from the finished callback, which is true when
        /// the animation was cancelled rather than run to its end; frames are 16 ms apart.
        /// </summary>
        private static Task<bool> ButtonColorAnimation(Button button, string name, Func<Double, Color> transform, uint length,
                                                      Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<Boolean>();

            button.Animate(name, (t) => transform(t), color => button.BackgroundColor = color, 16, length, easing,
            (v, c) => taskCompletionSource.SetResult(c));

            return taskCompletionSource.Task;
        }

        public static void LeftToRightAnimationStart(VisualElement visualElement, string animationName)
        {
            if (visualElement is null)
                return;

            double screenDensity = DeviceDisplay.MainDisplayInfo.Density;
            // Travel distance is the display width in pixels over density minus the element width
            // over density. For example, 1080 px at density 2.625 with Width 105 gives 411.4 - 40
            // = 371.4.
            double startTranslationX = (DeviceDisplay.Current.MainDisplayInfo.Width / screenDensity) - (visualElement.Width / screenDensity);
            visualElement.IsVisible = true;

            var animation = new Microsoft.Maui.Controls.Animation();
            // Over each repeating 4000 ms cycle, ScaleX goes to 1 in the first 40 ms and the
            // element slides right for 2000 ms. ScaleX then flips to -1 at the midpoint and the
            // element slides back mirrored.
            animation.Add(0.0, 0.01, new Microsoft.Maui.Controls.Animation(v => visualElement.ScaleX = v, -1.0, 1.0, easing: Easing.Linear));
            animation.Add(0.0, 0.5, new Microsoft.Maui.Controls.Animation(v => visualElement.TranslationX = v, 0.0, startTranslationX, easing: Easing.Linear));
            animation.Add(0.5, 0.51, new Microsoft.Maui.Controls.Animation(v => visualElement.ScaleX = v, 1.0, -1.0, easing: Easing.Linear));
            animation.Add(0.5, 1.0, new Microsoft.Maui.Controls.Animation(v => visualElement.TranslationX = v, startTranslationX, 0.0, easing: Easing.Linear));

            animation.Commit(Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last(), animationName,
                16, 4000, Easing.Linear, null, () => true);
        }

        public static async Task LeftToRightAnimationEnd(VisualElement visualElement, string animationName)
        {
            if (visualElement is null)
                return;

            visualElement.IsVisible = false;

            double screenDensity = DeviceDisplay.MainDisplayInfo.Density;

            try
            {
                do
                {
                    Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last().AbortAnimation(animationName);
                }
                while (Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last().AnimationIsRunning(animationName));
                //Ensures animation has really been stopped before continuing to move back.
            }
            catch (Exception)
            {
                
            }
            
            // Slides to an x equal to the display height in device-independent units and restores
            // ScaleX to 1, both over 250 ms.
            await Task.WhenAll(
                visualElement.TranslateTo(DeviceDisplay.Current.MainDisplayInfo.Height / screenDensity, 0, 250),
                visualElement.ScaleXTo(1, 250)
            );
        }

        /// <summary>
        /// Only cancels animations owned by this element; those committed on the top page by the
        /// methods above keep running.
        /// </summary>
        public static void EndAnimation(VisualElement visualElement)
        {
            visualElement.CancelAnimations();
        }
    }
}
