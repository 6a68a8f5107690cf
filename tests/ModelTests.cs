/*
 * Tests the animation model: interpolation of keyframe values, easing, keyframe creation and
 * order, Bézier paths, record and normal mode edits, undo and the generated script text. Most
 * tests start from LeftAnimation, which animates Left from 0 at 0 s to 100 at 2 s, and query
 * values through Storyboard.GetPropertyValue with properties taken from the AnimatableProperties
 * singleton. The undo test uses the history shared by the whole process.
 */
using System;
using Animator.Classes;
using Animator.Model;
using MonitoredUndo;
using Xunit;

namespace Animator.Tests
{
    /// <summary>
    /// The document model of 001 (A5Core): keyframe values, keyframe creation, undo, script text.
    /// Scene and Project can't be loaded here (PresentationCore), so these tests stay with
    /// Storyboard, Animation, KeyFrame, Element and JavaScriptFunction.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Properties come from the shared AnimatableProperties instance by name, the same objects
        /// the storyboard compares against.
        /// </summary>
        static AnimatableProperty Prop(string name)
        {
            return AnimatableProperties.Instance.GetPropertyByName(name);
        }

        /// <summary>A storyboard with an element whose Left runs from 0 at 0 s to 100 at 2 s.</summary>
        static Storyboard LeftAnimation(out Element element, out Animation animation)
        {
            // The element's own Left of 10 differs from both keyframe values, so a test can tell
            // the animated value from the element's own.
            var storyboard = new Storyboard { IsMainStoryboard = true };
            element = new Element { Left = 10 };
            animation = AnimationHelper.GetOrCreateAnimation(storyboard, element, "Left");
            AnimationHelper.GetOrCreateKeyFrame(animation, TimeSpan.Zero).KeyValue = 0.0;
            AnimationHelper.GetOrCreateKeyFrame(animation, TimeSpan.FromSeconds(2)).KeyValue = 100.0;
            return storyboard;
        }

        [Fact]
        public void GetPropertyValue_InterpolatesBetweenKeyFrames()
        {
            var storyboard = LeftAnimation(out Element element, out Animation animation);

            // At 1 s, half of the way from 0 to 100 is 50; the comparison uses 6 decimal places.
            Assert.Equal(50.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(1), element, Prop("Left")), 6);
            // After the last keyframe its value holds.
            Assert.Equal(100.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(5), element, Prop("Left")), 6);
            // Not animated: the element's own value.
            Assert.Equal(100.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(1), element, Prop("Width")), 6);
        }

        [Fact]
        public void GetPropertyValue_FollowsTheTimingFunctionOfTheLaterKeyFrame()
        {
            var storyboard = LeftAnimation(out Element element, out Animation animation);
            // KeyFrames[1] is the frame at 2 s; its timing function governs the segment from 0 s
            // to 2 s.
            animation.KeyFrames[1].TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);

            // cubic-bezier(0.42, 0, 0.58, 1) at a quarter of the time is about 12.9 % of the way.
            double value = (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(0.5), element, Prop("Left"));
            Assert.InRange(value, 12.8, 13.0);
        }

        [Fact]
        public void GetPropertyValue_ReadsCustomEasingPointsWithYDownwards()
        {
            var storyboard = LeftAnimation(out Element element, out Animation animation);
            // Ease In Cubic as the editor stores it (1000 grid, y downwards): cubic-bezier(0.55, 0.05, 0.675, 0.19).
            animation.KeyFrames[1].TimingFunction = new EasingItem("Ease In Cubic", new System.Drawing.Point(550, 950), new System.Drawing.Point(675, 810));

            // An ease-in at a quarter of the time is well short of a quarter of the way (about 3.7 %).
            double value = (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(0.5), element, Prop("Left"));
            Assert.InRange(value, 3.5, 4.0);
        }

        [Fact]
        public void GetPropertyValue_KeyFrameWithoutValueHoldsTheValueReached()
        {
            var storyboard = LeftAnimation(out Element element, out Animation animation);
            // A frame without value at 2 s holds the value of 0 s; Left moves on from there to 3 s.
            AnimationHelper.GetOrCreateKeyFrame(animation, TimeSpan.FromSeconds(2)).KeyValue = null;
            AnimationHelper.GetOrCreateKeyFrame(animation, TimeSpan.FromSeconds(3)).KeyValue = 100.0;

            // At 1 s, the segment from 0 s to 2 s holds 0; at 2.5 s, halfway from 2 s (0) to 3 s
            // (100) gives 50.
            Assert.Equal(0.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(1), element, Prop("Left")), 6);
            Assert.Equal(50.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(2.5), element, Prop("Left")), 6);
        }

        [Fact]
        public void GetPropertyValue_PropertyWithoutTransitionChangesAtItsKeyFrame()
        {
            var storyboard = new Storyboard();
            var element = new Element();
            // Visible has no transition: before the frame at 2 s it keeps its default true, and
            // from 2 s on it is false.
            var animation = AnimationHelper.GetOrCreateAnimation(storyboard, element, "Visible");
            AnimationHelper.GetOrCreateKeyFrame(animation, TimeSpan.FromSeconds(2)).KeyValue = false;

            Assert.Equal(true, storyboard.GetPropertyValue(TimeSpan.FromSeconds(1.9), element, Prop("Visible")));
            Assert.Equal(false, storyboard.GetPropertyValue(TimeSpan.FromSeconds(2), element, Prop("Visible")));
        }

        [Fact]
        public void GetOrCreateKeyFrame_KeepsOrderAndDurations()
        {
            var storyboard = new Storyboard();
            var element = new Element();
            var left = AnimationHelper.GetOrCreateAnimation(storyboard, element, "Left");
            var top = AnimationHelper.GetOrCreateAnimation(storyboard, element, "Top");

            // The keyframes are created out of order, 3 s before 1 s; the asserts below check that
            // they are kept sorted, that asking again for 3 s returns the same object, and that
            // each frame knows the time of the one before it.
            var late = AnimationHelper.GetOrCreateKeyFrame(left, TimeSpan.FromSeconds(3));
            var early = AnimationHelper.GetOrCreateKeyFrame(left, TimeSpan.FromSeconds(1));
            AnimationHelper.GetOrCreateKeyFrame(top, TimeSpan.FromSeconds(2));

            Assert.Same(early, left.KeyFrames[0]);
            Assert.Same(late, AnimationHelper.GetOrCreateKeyFrame(left, TimeSpan.FromSeconds(3)));
            Assert.Equal(TimeSpan.FromSeconds(1), late.PrevKeyTime);
            Assert.Equal(TimeSpan.FromSeconds(3), left.Duration);
            // The storyboard lasts as long as its longest animation: Left ends at 3 s and Top at 2
            // s.
            Assert.Equal(TimeSpan.FromSeconds(3), storyboard.Duration);
        }

        [Fact]
        public void GetOrCreateAnimation_StartValueBecomesHiddenStartKeyFrame()
        {
            var storyboard = new Storyboard();
            var element = new Element();
            // The start value 0 becomes a hidden keyframe at index 0, so at 0.5 s Opacity is
            // halfway from 0 to 1.
            var opacity = AnimationHelper.GetOrCreateAnimation(storyboard, element, "Opacity", true, 0.0);
            AnimationHelper.GetOrCreateKeyFrame(opacity, TimeSpan.FromSeconds(1)).KeyValue = 1.0;

            Assert.True(opacity.KeyFrames[0].IsHiddenSbStart);
            Assert.Equal(0.5, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(0.5), element, Prop("Opacity")), 6);
        }

        [Fact]
        public void GetResolvedPosition_FollowsTheBezierPath()
        {
            var storyboard = new Storyboard();
            var element = new Element { Left = 7, Top = 7 };
            var bezier = AnimationHelper.GetOrCreateAnimation(storyboard, element, AnimationHelper.BEZIERPOINT);
            var start = new BezierPoint();
            start.SetValuesRaw(0, 0, 0, 0, 0, 50);
            var end = new BezierPoint();
            end.SetValuesRaw(100, 0, 100, 50, 100, 0);
            AnimationHelper.GetOrCreateKeyFrame(bezier, TimeSpan.Zero).KeyValue = start;
            AnimationHelper.GetOrCreateKeyFrame(bezier, TimeSpan.FromSeconds(2)).KeyValue = end;

            // Both expected values are for 1 s, the middle of the 0 s to 2 s path.
            var pos = storyboard.GetResolvedPosition(TimeSpan.FromSeconds(1), element, true, true);
            Assert.Equal(50.0, pos.X, 6);
            Assert.Equal(37.5, pos.Y, 6);
            // Without resolving, Left is the element's own value.
            Assert.Equal(7.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(1), element, Prop("Left")), 6);
        }

        [Fact]
        public void SetValueInRecordMode_MovesFromTheStartValueToTheNewKeyFrame()
        {
            var storyboard = new Storyboard { IsMainStoryboard = true };
            var element = new Element { Top = 10 };

            // Record mode leaves the element's Top at 10 and animates from it to 50 at 1 s: at 0.5
            // s it is 30, and after the keyframe 50 holds.
            AnimationHelper.SetValueInRecordMode(storyboard, element, "Top", 50.0, TimeSpan.FromSeconds(1));

            Assert.Equal(10.0, element.Top);
            Assert.Equal(30.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(0.5), element, Prop("Top")), 6);
            Assert.Equal(50.0, (double)storyboard.GetPropertyValue(TimeSpan.FromSeconds(3), element, Prop("Top")), 6);
        }

        [Fact]
        public void SetValueInNormalMode_XYWH_ShiftsElementAndKeyFrames()
        {
            var storyboard = LeftAnimation(out Element element, out Animation animation);

            // Setting Left to 60 at 2 s, where the animation reads 100, shifts everything by −40:
            // the element goes from 10 to −30 and the keyframes from 0 and 100 to −40 and 60.
            AnimationHelper.SetValueInNormalMode_Sonderlocke_XYWH(storyboard, element, "Left", 60.0, TimeSpan.FromSeconds(2));

            Assert.Equal(-30.0, element.Left);
            Assert.Equal(-40.0, (double)animation.KeyFrames[0].KeyValue);
            Assert.Equal(60.0, (double)animation.KeyFrames[1].KeyValue);
        }

        [Fact]
        public void PropertyChange_IsUndoneAndRedone()
        {
            // The history is shared by every test; the second Clear drops whatever creating the
            // element recorded, so Undo reverts only the change to 42.
            UndoRoot root = UndoService.Current[MyUndoRoot.Instance];
            root.Clear();
            var element = new Element { Left = 5 };
            root.Clear();

            element.Left = 42;
            root.Undo();
            Assert.Equal(5, element.Left);
            root.Redo();
            Assert.Equal(42, element.Left);
        }

        [Fact]
        public void WriteFunctionText_WrapsTheBodyOnce()
        {
            var function = new JavaScriptFunction { Name = "foo", Text = "WA.x();" };

            // The body's "WA." prefix is replaced by the given name, and the body is wrapped once
            // in a named function, with a tab indent and CRLF line ends.
            Assert.Equal("foo : function() {\r\n\tProj.x();\r\n}\r\n", function.WriteFunctionText("Proj"));

            var globals = new JavaScriptFunction { Name = "Globals", IsGlobalsSection = true, Text = "var a = 1;" };
            // A globals section gets no wrapper, only a tab indent and a blank line after it.
            Assert.Equal("\tvar a = 1;\r\n\r\n", globals.WriteFunctionText("Proj"));
        }
    }
}
