/*
 * Builds a standalone storyboard, a live animation set, from selected key frames of another
 * storyboard. FromStoryboard groups the frames by property into new Animations and shifts their
 * times so the earliest frame is at zero. It then lets AnimationHelper update neighbour links and
 * durations. NameLocal resolves a localized display name.
 */
using A5Model.Properties;
using Animator.Classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Animator.Model
{
    [Serializable]
    public class LiveAnimationSet : Storyboard
    {
        private LiveAnimationSetCollection collection;

        /// <summary>
        /// Private, so code outside the class builds sets through FromStoryboard.
        /// </summary>
        private LiveAnimationSet()
        {
        }

        public LiveAnimationSetCollection Collection
        {
            get
            {
                return this.collection;
            }
            set
            {
                if (this.collection == value)
                    return;
                this.collection = value;
                this.FirePropertyChanged("Collection");
            }
        }

        public static LiveAnimationSet FromStoryboard(Storyboard sb, List<KeyFrame> includedKeyFrames)
        {
            LiveAnimationSet liveAnimationSet = new LiveAnimationSet();
            liveAnimationSet.Name = Strings.NewLiveAni;
            if (includedKeyFrames.Count > 0)
            {
                // Example: frames at 2 s and 3.5 s become 0 s and 1.5 s. An empty list leaves the
                // set with no animations.
                TimeSpan firstKeyFrameTime = includedKeyFrames.Select(frame => frame.KeyTime).Min();
                // Maps each source property to the single new Animation that collects its frames.
                Dictionary<AnimatableProperty, Animation> dictionary = new Dictionary<AnimatableProperty, Animation>();
                foreach (KeyFrame includedKeyFrame in includedKeyFrames)
                {
                    Animation setAnimation;
                    if (!dictionary.ContainsKey(includedKeyFrame.Animation.Property))
                    {
                        Animation newAnimation = new Animation();
                        newAnimation.Property = includedKeyFrame.Animation.Property;
                        newAnimation.Storyboard = liveAnimationSet;
                        liveAnimationSet.Animations.Add(newAnimation);
                        setAnimation = newAnimation;
                        dictionary.Add(includedKeyFrame.Animation.Property, setAnimation);
                    }
                    else
                        setAnimation = dictionary[includedKeyFrame.Animation.Property];
                    KeyFrame keyFrame = new KeyFrame();
                    keyFrame.Animation = setAnimation;
                    keyFrame.KeyTime = includedKeyFrame.KeyTime - firstKeyFrameTime;
                    // Bézier points are cloned so that editing the set does not move the source
                    // path; other values are shared by reference.
                    if (includedKeyFrame.KeyValue != null && setAnimation.Property.PropName == "Bézier")
                        keyFrame.KeyValue = ((BezierPoint)includedKeyFrame.KeyValue).Clone();
                    else
                        keyFrame.KeyValue = includedKeyFrame.KeyValue;
                    setAnimation.KeyFrames.Add(keyFrame);
                    // Runs after each add, so neighbour links are updated as frames arrive;
                    // durations are adjusted once all frames are in.
                    AnimationHelper.AdjustPrevNextKeys(keyFrame, setAnimation);
                }
            }
            foreach (Animation animation in liveAnimationSet.Animations)
                AnimationHelper.AdjustDuration(animation);
            return liveAnimationSet;
        }

        public string Key { get; set; }

        public string NameLocal
        {
            get
            {
                // Falls back to Name when Key is empty or names no non-empty resource string.
                if (string.IsNullOrEmpty(this.Key))
                    return this.Name;
                string str = Strings.ResourceManager.GetString(this.Key) ?? "";
                if (str == "")
                    return this.Name;
                return str;
            }
        }
    }
}
