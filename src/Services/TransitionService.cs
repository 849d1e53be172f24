/*
 * Replaces one visible control with another, either at once or through a timed animation.
 * PlayAsync chooses the path from the transition type. Fade and dissolve run opposite opacity
 * animations on both controls together. The four slide types move the incoming control in from one
 * edge of its parent panel while the outgoing control stays still. None and unknown types only
 * swap visibility. Whatever path runs, PlayAsync ends with the outgoing control hidden and the
 * incoming one shown.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using StageFlow.Models;

namespace StageFlow.Services;

public sealed class TransitionService
{
    public async Task PlayAsync(
        Control outgoing,
        Control incoming,
        TransitionSettings settings)
    {
        // With no transition the swap is immediate and nothing is awaited.
        if (settings.Type == TransitionType.None)
        {
            outgoing.IsVisible = false;
            incoming.IsVisible = true;
            return;
        }

        // The lower bound keeps zero or negative durations from reaching the animation: 0 or -2
        // become 0.05 s, while 1.5 stays 1.5 s.
        var duration = TimeSpan.FromSeconds(Math.Max(0.05, settings.Duration));

        // The incoming control must be visible while it animates. The outgoing control stays
        // visible until the final swap below.
        incoming.IsVisible = true;

        switch (settings.Type)
        {
            case TransitionType.Fade:
            case TransitionType.Dissolve:

                await FadeAsync(
                    outgoing,
                    incoming,
                    duration);

                break;

            // -1 on X gives a start offset of minus one panel width, so the control begins off the
            // left side and moves right to 0. SlideRight mirrors this with +1.
            case TransitionType.SlideLeft:

                await SlideAsync(
                    outgoing,
                    incoming,
                    duration,
                    -1,
                    0);

                break;

            case TransitionType.SlideRight:

                await SlideAsync(
                    outgoing,
                    incoming,
                    duration,
                    1,
                    0);

                break;

            // Negative Y is upward, so SlideUp starts one panel height above and moves down.
            // SlideDown starts below.
            case TransitionType.SlideUp:

                await SlideAsync(
                    outgoing,
                    incoming,
                    duration,
                    0,
                    -1);

                break;

            case TransitionType.SlideDown:

                await SlideAsync(
                    outgoing,
                    incoming,
                    duration,
                    0,
                    1);

                break;

            // Unknown types behave like None.
            default:

                outgoing.IsVisible = false;
                incoming.IsVisible = true;

                break;
        }

        // Runs after every branch, so each path ends in the same visible state once its animation
        // has finished.
        outgoing.IsVisible = false;
        incoming.IsVisible = true;
    }

    private static async Task FadeAsync(
        Control outgoing,
        Control incoming,
        TimeSpan duration)
    {
        // Starting at 0 keeps the incoming control from showing at full opacity before the first
        // key frame applies.
        incoming.Opacity = 0;

        var fadeIn = new Animation
        {
            Duration = duration,

            Children =
            {
                new KeyFrame
                {
                    Cue = new Cue(0),

                    Setters =
                    {
                        new Setter(
                            Visual.OpacityProperty,
                            0d)
                    }
                },

                new KeyFrame
                {
                    Cue = new Cue(1),

                    Setters =
                    {
                        new Setter(
                            Visual.OpacityProperty,
                            1d)
                    }
                }
            }
        };

        var fadeOut = new Animation
        {
            Duration = duration,

            Children =
            {
                new KeyFrame
                {
                    Cue = new Cue(0),

                    Setters =
                    {
                        new Setter(
                            Visual.OpacityProperty,
                            1d)
                    }
                },

                new KeyFrame
                {
                    Cue = new Cue(1),

                    Setters =
                    {
                        new Setter(
                            Visual.OpacityProperty,
                            0d)
                    }
                }
            }
        };

        incoming.IsVisible = true;

        // Both animations share one duration and run together, so the method returns only after
        // both have finished.
        await Task.WhenAll(
            fadeOut.RunAsync(outgoing),
            fadeIn.RunAsync(incoming));

        // Opacity is set to 1 explicitly, so the incoming control ends fully opaque whatever value
        // the animation leaves behind.
        incoming.Opacity = 1;
    }

    private static async Task SlideAsync(
        Control outgoing,
        Control incoming,
        TimeSpan duration,
        double directionX,
        double directionY)
    {
        // The parent panel's size sets the travel distance. Without a Panel parent the controls
        // are swapped with no animation.
        if (incoming.Parent is not Panel panel)
        {
            outgoing.IsVisible = false;
            incoming.IsVisible = true;

            return;
        }

        var width = panel.Bounds.Width;
        var height = panel.Bounds.Height;

        // A panel not yet laid out reports 0. For example, a zero width becomes 1920, so
        // SlideRight then starts at X = 1920.
        if (width <= 0)
            width = 1920;

        if (height <= 0)
            height = 1080;

        var offsetX = directionX * width;

        var offsetY = directionY * height;

        // The offset is applied before the control is shown, so its first rendered frame is
        // already off to the side. The animation's TranslateTransform setters then move it back
        // toward 0.
        incoming.RenderTransform = new TranslateTransform
        {
            X = offsetX,
            Y = offsetY
        };

        incoming.IsVisible = true;

        var animation = new Animation
        {
            Duration = duration,

            Children =
            {
                new KeyFrame
                {
                    Cue = new Cue(0),

                    Setters =
                    {
                        new Setter(
                            TranslateTransform.XProperty,
                            offsetX),

                        new Setter(
                            TranslateTransform.YProperty,
                            offsetY)
                    }
                },

                new KeyFrame
                {
                    Cue = new Cue(1),

                    Setters =
                    {
                        new Setter(
                            TranslateTransform.XProperty,
                            0d),

                        new Setter(
                            TranslateTransform.YProperty,
                            0d)
                    }
                }
            }
        };

        await animation.RunAsync(incoming);

        // Removing the transform afterwards leaves the control at its layout position with no
        // translation left over.
        incoming.RenderTransform = null;
    }
}
